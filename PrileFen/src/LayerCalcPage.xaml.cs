/*
 * Shows the production order position selected in a shared LayerCalcMgr and turns up to twelve
 * entered widths into a remaining width and a total shrinkage. The page subscribes to the
 * manager's events when it appears and unsubscribes when it disappears, so while a pushed login,
 * settings or selection page covers it, those events do not reach this page. Manager events fill
 * the order fields, refresh button states through checkButtons or push other pages. Each
 * appearance and each change of order position clears the width entries and recalculates through
 * ReCalcWidth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrileFen.Helpers;
using PrileFen.VMs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrileFen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LayerCalcPage : ContentPage
    {
        private DateTime _datNextMessage = DateTime.Now;
        private LayerCalcMgr _objMgr;
        /// <summary>
        /// Holds Settings.MachineId as it was when the settings page was opened, and 0 otherwise.
        /// Example: settings opened on machine 3 and machine 5 chosen there; on return 5 differs
        /// from 3 and 3 is not 0, so the machine is reloaded once and the field goes back to 0.
        /// </summary>
        private int _intLastMachineId;
        /// <summary>
        /// Returning true marks the hardware back press as handled, so it does not pop this page;
        /// with the bar's back button hidden in the constructor, the page is left only through its
        /// own navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        public LayerCalcPage(LayerCalcMgr objMgr)
        {
            InitializeComponent();

            NavigationPage.SetHasBackButton(this, false);

            _objMgr = objMgr;

            this.BindingContext = _objMgr;

            this.Title = Properties.Resources.GalrevikLayerCalc;

            // Cancel stays disabled until OrderPosChanged shows a position.
            btnCancel.IsEnabled = false;
            btnSettings.IsEnabled = true;

            // Wired once here; the manager's handlers are attached in Appearing and removed in
            // Disappearing, so each visit adds exactly one set and no handler is attached twice.
            Appearing += LayerCalcPage_Appearing;
            Disappearing += LayerCalcPage_Disappearing;
        }

        /// <summary>
        /// Runs on first display and again each time a pushed page is popped back to this one. The
        /// handlers are attached before init() so that events raised synchronously by init or
        /// checkLicence already reach the page.
        /// </summary>
        private async void LayerCalcPage_Appearing(object sender, EventArgs e)
        {
            await CheckVersionError();

            // Delegates
            _objMgr.GuiMessage += _objMgr_GuiMessage;
            _objMgr.LicenceIsValid += _objMgr_LicenceIsValid;
            _objMgr.LogoutSuccessful += _objMgr_LogoutSuccessful;
            _objMgr.OrderPosChanged += _objMgr_OrderPosChanged;
            _objMgr.CurrentMachineLoaded += _objMgr_CurrentMachineLoaded;
            _objMgr.CheckLogin += _objMgr_CheckLogin;
            _objMgr.SettingsButtonChanged += _objMgr_SettingsButtonChanged;
            _objMgr.CheckMenu += _objMgr_CheckMenu;
            _objMgr.OrderPositionsFound += _objMgr_OrderPositionsFound;
            _objMgr.NoOrderPositionsFound += _objMgr_NoOrderPositionsFound;

            _objMgr.init();
            if (_objMgr != null)
            {
                // Appends " - " and the info text only when it is not empty, e.g. InfoText "M1"
                // gives the title followed by " - M1".
                this.Title = Properties.Resources.GalrevikLayerCalc + (_objMgr.InfoText != "" ? " - " + _objMgr.InfoText : "");
                // Without a licence, checkLicence is started and a valid result arrives through
                // LicenceIsValid, which loads the machine; with a licence the machine is reloaded
                // only if the settings page changed it.
                if (_objMgr.HasLicence == false)
                {
                    _objMgr.checkLicence();
                }
                else
                {
                    _objMgr.ShowMessage(false, "");
                    if (Settings.MachineId != _intLastMachineId && _intLastMachineId != 0)
                    {
                        _objMgr.loadMachineById();
                        _intLastMachineId = 0;
                    }
                }
                // Called on every appearance, whichever licence branch ran.
                _objMgr.CheckOrderToLoadOnce();
            }

            // Clears all twelve width entries, so values typed before leaving the page do not
            // survive a return.
            ReCalcWidth(true);

            checkButtons();
        }
        public async Task<ErrorItem> CheckVersionError()
        {
            return null;
        }

        /// <summary>
        /// Errors turn the label red and play the sad sound inside Task.Run, off the UI thread;
        /// other messages turn it black. The message text is set in both cases.
        /// </summary>
        private async void _objMgr_GuiMessage(bool blnIsError, string strMessage)
        {
            if (blnIsError == true)
            {
                lblInfo.TextColor = Color.Red;

                await Task.Run(() =>
                {
                    DependencyService.Get<IAudio>().PlayAudioFile("SadSound.wav");
                });
            }
            else
            {
                lblInfo.TextColor = Color.Black;
                lblInfo.Text = strMessage;
            }

            // Immer String setzen
            lblInfo.Text = strMessage;
        }

        private void LayerCalcPage_Disappearing(object sender, EventArgs e)
        {
            // Delegates
            _objMgr.GuiMessage -= _objMgr_GuiMessage;
            _objMgr.LicenceIsValid -= _objMgr_LicenceIsValid;
            _objMgr.LogoutSuccessful -= _objMgr_LogoutSuccessful;
            _objMgr.OrderPosChanged -= _objMgr_OrderPosChanged;
            _objMgr.CurrentMachineLoaded -= _objMgr_CurrentMachineLoaded;
            _objMgr.CheckLogin -= _objMgr_CheckLogin;
            _objMgr.SettingsButtonChanged -= _objMgr_SettingsButtonChanged;
            _objMgr.CheckMenu -= _objMgr_CheckMenu;
            _objMgr.OrderPositionsFound -= _objMgr_OrderPositionsFound;
            _objMgr.NoOrderPositionsFound -= _objMgr_NoOrderPositionsFound;
        }

        /// <summary>
        /// Pushes the login page only when a licence exists, no session is active and the settings
        /// timer has finished. The check that this page is the last one on the navigation stack
        /// keeps the login page from being pushed over another pushed page or pushed twice.
        /// </summary>
        private async void checkLogin()
        {
            if (_objMgr != null && _objMgr.HasLicence == true && _objMgr.IsSessionAvailable() == false && _objMgr.SettingsTimerFinished == true)
            {
                btnSettings.IsEnabled = false;
                if (Navigation.NavigationStack.LastOrDefault() == this)
                    await Navigation.PushAsync(new LayerCalcLoginPage(_objMgr));
            }
        }
        /// <summary>
        /// Copies the manager's current position into the display fields: counts and millimetres
        /// use "N0" (whole numbers with group separators), the area uses "N2". A disabled order
        /// still has its fields filled, with an error message shown as well. Without a position
        /// every field is cleared and Cancel is disabled.
        /// </summary>
        private void _objMgr_OrderPosChanged()
        {
            if (_objMgr != null && _objMgr.GalrevikOrderPos != null)
            {
                if (_objMgr.GalrevikOrderPos.OrderIsDisabled == true)
                {
                    _objMgr.ShowMessage(true, Properties.Resources.OrderIsDisabled);
                }

                txtOrderNoValue.Text = _objMgr.GalrevikOrderPos.OrderNo;
                txtOrderPosNoValue.Text = _objMgr.GalrevikOrderPos.PosNo.ToString("N0");
                txtOrderPosLengthValue.Text = _objMgr.GalrevikOrderPos.LengthMm.ToString("N0");
                txtOrderPosWidthValue.Text = _objMgr.GalrevikOrderPos.WidthMm.ToString("N0");
                txtOrderPosQuantityValue.Text = _objMgr.GalrevikOrderPos.GalrevikQty.ToString("N0");
                txtOrderPosAreaValue.Text = _objMgr.GalrevikOrderPos.Area.ToString("N2");
                txtOrderPosRemarkValue.Text = _objMgr.GalrevikOrderPos.Description;
                txtArticleNoValue.Text = _objMgr.GalrevikOrderPos.ArticleNo;
                txtArticleSpecieValue.Text = _objMgr.GalrevikOrderPos.Specie;
                txtArticleQualityValue.Text = _objMgr.GalrevikOrderPos.Quality;
                txtArticleJoinStructureValue.Text = _objMgr.GalrevikOrderPos.JoinStructure;
                txtArticleStructureValue.Text = _objMgr.GalrevikOrderPos.VeneerStructure;
                txtShrinkageMm.Text = "";

                btnCancel.IsEnabled = true;
            }
            else
            {
                txtOrderNoValue.Text = "";
                txtOrderPosNoValue.Text = "";
                txtOrderPosLengthValue.Text = "";
                txtOrderPosWidthValue.Text = "";
                txtOrderPosQuantityValue.Text = "";
                txtOrderPosAreaValue.Text = "";
                txtOrderPosRemarkValue.Text = "";
                txtArticleNoValue.Text = "";
                txtArticleSpecieValue.Text = "";
                txtArticleQualityValue.Text = "";
                txtArticleJoinStructureValue.Text = "";
                txtArticleStructureValue.Text = "";
                txtShrinkageMm.Text = "";
                btnCancel.IsEnabled = false;
            }

            // Resets the width entries so widths from the previous position are not applied to the
            // new one.
            ReCalcWidth(true);

            checkButtons();
        }
        private void _objMgr_CheckMenu()
        {
            checkButtons();
        }
        private void _objMgr_SettingsButtonChanged(bool blnEnabled)
        {
            btnSettings.IsEnabled = blnEnabled;
        }
        private void _objMgr_CurrentMachineLoaded()
        {
            // Buttons are refreshed here only when no current machine is available or it is not
            // machine-controlled.
            if (_objMgr.IsCurrentMachineAvailable() == false || _objMgr.IsMachineControlled() == false)
            {
                checkButtons();
            }
        }
        private void _objMgr_CheckLogin()
        {
            checkLogin();
        }
        private void _objMgr_LogoutSuccessful()
        {
            checkButtons();
            checkLogin();
        }
        private void _objMgr_LicenceIsValid(bool blnValid)
        {
            // An invalid licence gets no handling in this page.
            if (blnValid == true)
            {
                _objMgr.ShowMessage(false, "");
                _objMgr.loadMachineById();
            }
        }
        /// <summary>
        /// Ignored while a barcode scan is running. The machine id is stored before the push so the
        /// next Appearing can detect a change, and Settings is disabled only after PushAsync has
        /// completed.
        /// </summary>
        private async void btnSettings_Clicked(object sender, EventArgs e)
        {
            if (_objMgr != null && _objMgr.InBarcodeScanning == false)
            {
                _objMgr.StopSettingsTimer();

                _intLastMachineId = Settings.MachineId;

                await Navigation.PushAsync(new LayerCalcSettingsPage(_objMgr));

                btnSettings.IsEnabled = false;
            }
        }
        /// <summary>
        /// Settings is disabled before the login page is pushed; the settings timer is stopped
        /// after the push completes.
        /// </summary>
        private async void btnLogin_Clicked(object sender, EventArgs e)
        {
            if (_objMgr != null && _objMgr.InBarcodeScanning == false)
            {
                btnSettings.IsEnabled = false;

                await Navigation.PushAsync(new LayerCalcLoginPage(_objMgr));

                _objMgr.StopSettingsTimer();
            }
        }
        private void btnLogout_Clicked(object sender, EventArgs e)
        {
            if (_objMgr != null && _objMgr.InBarcodeScanning == false)
            {
                _objMgr.LogoutSession();

                // After logout checkLogin may push the login page at once, if the licence and
                // timer conditions hold.
                checkLogin();
            }
        }
        /// <summary>
        /// With a session, Logout is shown and order selection enabled; without one, Login is shown
        /// and enabled only when a current machine is available. Fertig is enabled only with a
        /// session and a selected position, so it stays off with no session or a null manager.
        /// </summary>
        private void checkButtons()
        {
            bool blnOrderSelected = false;

            if (_objMgr != null)
            {
                if (_objMgr.IsSessionAvailable())
                {
                    blnOrderSelected = (_objMgr.GalrevikOrderPos != null);
                    btnLogin.IsVisible = false;
                    btnLogout.IsVisible = true;
                    btnOrderPosSelection.IsEnabled = true;
                }
                else
                {
                    btnLogin.IsVisible = true;
                    btnLogout.IsVisible = false;
                    btnLogin.IsEnabled = _objMgr.IsCurrentMachineAvailable();
                    btnOrderPosSelection.IsEnabled = false;
                }
            }
            else
            {
                btnLogin.IsVisible = false;
                btnLogout.IsVisible = false;
                btnOrderPosSelection.IsEnabled = false;
            }

            btnFertig.IsEnabled = blnOrderSelected;
        }
        private void btnCancel_Clicked(object sender, EventArgs e)
        {
            if (_objMgr != null)
            {
                _objMgr.cancelOrderPos();
            }
        }
        /// <summary>
        /// Remaining width = WidthMm minus the sum of the filled entries plus ShrinkagePerJoinMm
        /// times the number of filled entries. Example: WidthMm 1000, shrink 0.4, entries "300",
        /// "300", "abc": three are counted, 1000 − 600 − 0 = 400, shrink 1.2, shrinkage shows
        /// "1.20" and remaining "401" (culture formatting).
        /// </summary>
        private void ReCalcWidth(bool blnReset)
        {
            bool blnEnable = false;
            decimal decValue;
            decimal decWidth = 0;
            decimal decShrink = 0;
            int intCount = 0;

            // Without a position, width and shrink stay 0 and every entry is disabled.
            if (_objMgr != null && _objMgr.GalrevikOrderPos != null)
            {
                blnEnable = true;
                decWidth = _objMgr.GalrevikOrderPos.WidthMm;
                decShrink = _objMgr.GalrevikOrderPos.ShrinkagePerJoinMm;
            }

            this.txtWidth01.IsEnabled = blnEnable;
            this.txtWidth02.IsEnabled = blnEnable;
            this.txtWidth03.IsEnabled = blnEnable;
            this.txtWidth04.IsEnabled = blnEnable;
            this.txtWidth05.IsEnabled = blnEnable;
            this.txtWidth06.IsEnabled = blnEnable;
            this.txtWidth07.IsEnabled = blnEnable;
            this.txtWidth08.IsEnabled = blnEnable;
            this.txtWidth09.IsEnabled = blnEnable;
            this.txtWidth10.IsEnabled = blnEnable;
            this.txtWidth11.IsEnabled = blnEnable;
            this.txtWidth12.IsEnabled = blnEnable;

            // True when the page appears, the position changes or Fertig is pressed; false for
            // typing, which keeps the entries.
            if (blnReset == true)
            {
                this.txtWidth01.Text = "";
                this.txtWidth02.Text = "";
                this.txtWidth03.Text = "";
                this.txtWidth04.Text = "";
                this.txtWidth05.Text = "";
                this.txtWidth06.Text = "";
                this.txtWidth07.Text = "";
                this.txtWidth08.Text = "";
                this.txtWidth09.Text = "";
                this.txtWidth10.Text = "";
                this.txtWidth11.Text = "";
                this.txtWidth12.Text = "";
            }

            // An entry counts as a join as soon as it has any text; text that TryParse rejects
            // (current culture) leaves decValue at 0, so it adds shrinkage but subtracts no width.
            if (txtWidth01.Text.Length > 0)
            {
                intCount++;
                decValue = 0;
                decimal.TryParse(txtWidth01.Text, out decValue);
                decWidth = decWidth - decValue;
            }
            if (txtWidth02.Text.Length > 0)
            {
                intCount++;
                decValue = 0;
                decimal.TryParse(txtWidth02.Text, out decValue);
                decWidth = decWidth - decValue;
            }
            if (txtWidth03.Text.Length > 0)
            {
                intCount++;
                decValue = 0;
                decimal.TryParse(txtWidth03.Text, out decValue);
                decWidth = decWidth - decValue;
            }
            if (txtWidth04.Text.Length > 0)
            {
                intCount++;
                decValue = 0;
                decimal.TryParse(txtWidth04.Text, out decValue);
                decWidth = decWidth - decValue;
            }
            if (txtWidth05.Text.Length > 0)
            {
                intCount++;
                decValue = 0;
                decimal.TryParse(txtWidth05.Text, out decValue);
                decWidth = decWidth - decValue;
            }
            if (txtWidth06.Text.Length > 0)
            {
                intCount++;
                decValue = 0;
                decimal.TryParse(txtWidth06.Text, out decValue);
                decWidth = decWidth - decValue;
            }
            if (txtWidth07.Text.Length > 0)
            {
                intCount++;
                decValue = 0;
                decimal.TryParse(txtWidth07.Text, out decValue);
                decWidth = decWidth - decValue;
            }
            if (txtWidth08.Text.Length > 0)
            {
                intCount++;
                decValue = 0;
                decimal.TryParse(txtWidth08.Text, out decValue);
                decWidth = decWidth - decValue;
            }
            if (txtWidth09.Text.Length > 0)
            {
                intCount++;
                decValue = 0;
                decimal.TryParse(txtWidth09.Text, out decValue);
                decWidth = decWidth - decValue;
            }
            if (txtWidth10.Text.Length > 0)
            {
                intCount++;
                decValue = 0;
                decimal.TryParse(txtWidth10.Text, out decValue);
                decWidth = decWidth - decValue;
            }
            if (txtWidth11.Text.Length > 0)
            {
                intCount++;
                decValue = 0;
                decimal.TryParse(txtWidth11.Text, out decValue);
                decWidth = decWidth - decValue;
            }
            if (txtWidth12.Text.Length > 0)
            {
                intCount++;
                decValue = 0;
                decimal.TryParse(txtWidth12.Text, out decValue);
                decWidth = decWidth - decValue;
            }

            decimal decCalculatedShrink;
            // No filled entries means no shrinkage, even if the position defines one.
            if (intCount == 0)
            {
                decCalculatedShrink = 0;
            }
            else
            {
                decCalculatedShrink = decShrink * intCount;
            }

            // A zero shrinkage shows an empty field rather than "0.00".
            if (decCalculatedShrink != 0)
            {
                txtShrinkageMm.Text = decCalculatedShrink.ToString("N2");
            }
            else
            {
                txtShrinkageMm.Text = "";
            }

            // A result of exactly 0 shows an empty field; overshooting the width gives a negative
            // number with its sign.
            if ((decWidth + decCalculatedShrink) != 0)
            {
                txtWidthRemain.Text = (decWidth + decCalculatedShrink).ToString("N0");
            }
            else
            {
                txtWidthRemain.Text = "";
            }
        }

        /// <summary>
        /// Recalculates on each change of any width entry without clearing the others.
        /// </summary>
        private void txtWidth_TextChanged(object sender, TextChangedEventArgs e)
        {
            ReCalcWidth(false);
        }

        /// <summary>
        /// Ignored during a barcode scan; otherwise it clears the width entries and the derived
        /// values for a new calculation.
        /// </summary>
        private void btnFertig_Clicked(object sender, EventArgs e)
        {
            if (_objMgr != null && _objMgr.InBarcodeScanning == false)
            {
                ReCalcWidth(true);
            }
        }

        /// <summary>
        /// The search result comes back through OrderPositionsFound or NoOrderPositionsFound.
        /// </summary>
        private void btnOrderPosSelection_Clicked(object sender, EventArgs e)
        {
            if (_objMgr != null && _objMgr.InBarcodeScanning == false)
            {
                _objMgr.searchPlannedPositions();
            }
        }

        /// <summary>
        /// Pushes the selection page with the found list, unless a barcode scan has started in the
        /// meantime.
        /// </summary>
        private async void _objMgr_OrderPositionsFound(List<GalrevikProdOrderPosVm> objPositions)
        {
            if (_objMgr != null && _objMgr.InBarcodeScanning == false)
            {
                LayerCalcOrderPosSelectionPage objOrderPosSelection = new LayerCalcOrderPosSelectionPage(_objMgr, objPositions);

                await Navigation.PushAsync(objOrderPosSelection);
            }
        }
        /// <summary>
        /// Signals an empty search with the sad sound alone; no message text is set here.
        /// </summary>
        private async void _objMgr_NoOrderPositionsFound()
        {
            await Task.Run(() =>
            {
                DependencyService.Get<IAudio>().PlayAudioFile("SadSound.wav");
            });
        }
    }
}
