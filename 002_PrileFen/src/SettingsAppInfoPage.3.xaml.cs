using Plugin.DeviceInfo;
using Plugin.Settings;
using PrileFen.VMs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrileFen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsAppInfoPage : ContentPage
    {
        /// <summary>
        /// Shows device, version, service, internet and licence status on the information page.
        /// </summary>
        public SettingsAppInfoPage()
        {
            InitializeComponent();
        }
    }
}
