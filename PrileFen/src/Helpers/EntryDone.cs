/*
 * Subclasses Xamarin.Forms Entry without adding any members of its own.
 */
using Xamarin.Forms;

namespace PrileFen.Helpers
{
    public class EntryDone : Entry
    {
    }
}
