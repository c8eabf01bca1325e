// Stand-in for Syncfusion's SfPopupLayout, which NuGet does not serve here. The app only creates one;
// its alerts go through Page.DisplayAlert.
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public class SfPopupLayout : ContentView
    {
    }
}
