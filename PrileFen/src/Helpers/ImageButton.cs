using Xamarin.Forms;

namespace PrileFen.Helpers
{
    /// <summary>
    /// A Button showing its Image; distinct from Xamarin.Forms.ImageButton.
    /// </summary>
    public class ImageButton : Button
    {
    }
}
