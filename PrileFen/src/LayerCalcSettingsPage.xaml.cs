/*
 * Settings page for the layer calculation screens. Each time it appears it refills its fields from
 * the stored settings and the shared manager. Its buttons push selection pages that get the same
 * manager, so choices made there show when this page reappears. Only the OK button leaves the
 * page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using PrileFen.Helpers;
using PrileFen.Properties;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrileFen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LayerCalcSettingsPage : ContentPage
    {
        public LayerCalcSettingsPage(LayerCalcMgr objMgr)
        {
            InitializeComponent();

            // The hardware back key is also disabled in OnBackButtonPressed, so OK is the only
            // exit.
            NavigationPage.SetHasBackButton(this, false);

            _objMgr = objMgr;

            Title = Properties.Resources.Settings;

            // Allow binding
            BindingContext = this;

            // Fields are refreshed on Appearing, not once here, so values changed on pushed pages
            // show after they pop.
            this.Appearing += LayerCalcSettingsPage_Appearing;
        }

        LayerCalcMgr _objMgr = null;

        private void LayerCalcSettingsPage_Appearing(object sender, EventArgs e)
        {
            // Settings.Language must hold a culture name that CultureInfo accepts, or this throws.
            txtLanguage.Text = new System.Globalization.CultureInfo(Settings.Language).DisplayName;
            txtServiceURL.Text = Settings.ServiceURL;
            // Shows an empty string until a machine has been chosen.
            txtMachine.Text = _objMgr.Machine != null ? _objMgr.Machine.ShortName : "";
            txtPrinter.Text = Settings.ProductionOrderPosLabelPrinter;
        }
                
        void txtServiceURLCompleted(object sender, EventArgs e)
        {
            // Saved only when the entry fires Completed, not on each keystroke.
            Settings.ServiceURL = ((Entry)sender).Text;
        }

        async void btnOk_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void btnLanguage_Clicked(object sender, EventArgs e)
        {
            // The language list offers just German and US English.
            await Navigation.PushAsync(new LayerCalcLanguageSelectionPage(new List<CultureInfo> { new CultureInfo("de-DE"), new CultureInfo("en-US") }));
        }

        async void btnPrinter_Clicked(object sender, EventArgs e)
        {
            if (_objMgr != null)
            {
                await Navigation.PushAsync(new LayerCalcPrinterSelectionPage(_objMgr));
            }
        }

        async void btnMachine_Clicked(object sender, EventArgs e)
        {
            if (_objMgr != null)
            {
                await Navigation.PushAsync(new LayerCalcMachineSelectionPage(_objMgr));
            }
        }

        async void BtnInfo_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsAppInfoPage(_objMgr));
        }

        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
