using System;
using System.Collections.Generic;
using Plugin.Connectivity;
using Syncfusion.XForms.PopupLayout;
using PrileFen.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrileFen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsAppInfoPage : ContentPage
    {
        DateTime _dtTestTime = DateTime.MinValue;
        SfPopupLayout popupLayout = new SfPopupLayout();
        private LayerCalcMgr _objMgr = null;
        private TimeSpan? _tsTimeLeft = null;
        private int _intMillisecondsSlept = 0;
        private int _intStatusReplies = 0;
        private int _intStatusCount = 4;
        private string _strLastEntryText = "";

        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows the hardware back button; the page is left only through the
            // OK button, which pops it from the navigation stack.
            return true;
        }

        public SettingsAppInfoPage(LayerCalcMgr objMgr)
        {
            InitializeComponent();

            NavigationPage.SetHasBackButton(this, false);
            _objMgr = objMgr;
            Title = Properties.Resources.ApplicationStatusInfo;

            // Manager events are attached on Appearing and detached on Disappearing so replies
            // arriving after the page is hidden do not update its labels, and re-showing the page
            // does not add duplicate handlers.
            Appearing += SettingsPage_Appearing;
            Disappearing += SettingsPage_Disappearing;

            // Binding to the page itself is what lets the XAML read the VersionNumber property.
            BindingContext = this;
        }

        /// <summary>
        /// Subscribes before ShowLabels so any reply raised while the page is visible reaches these
        /// handlers.
        /// </summary>
        private void SettingsPage_Appearing(object sender, EventArgs e)
        {
            if (_objMgr != null)
            {
                _objMgr.PingSqlServerMessage += _objMgr_PingSqlServerMessage;
                _objMgr.InternetStatusMessage += _objMgr_InternetStatusMessage;
                _objMgr.ServiceVersionMessage += _objMgr_ServiceVersionMessage;
                _objMgr.ServiceStatusMessage += _objMgr_ServiceStatusMessage;
                _objMgr.LicenceInfoMessage += _objMgr_LicenceInfoMessage;
                ShowLabels();
             }
        }

        private void SettingsPage_Disappearing(object sender, EventArgs e)
        {
            if (_objMgr != null)
            {
                _objMgr.PingSqlServerMessage -= _objMgr_PingSqlServerMessage;
                _objMgr.InternetStatusMessage -= _objMgr_InternetStatusMessage;
                _objMgr.ServiceVersionMessage -= _objMgr_ServiceVersionMessage;
                _objMgr.ServiceStatusMessage -= _objMgr_ServiceStatusMessage;
                _objMgr.LicenceInfoMessage -= _objMgr_LicenceInfoMessage;
            }
        }

        /// <summary>
        /// Each status handler sets colour before text: red marks an error reply, black a normal
        /// one, and every reply counts toward _intStatusReplies.
        /// </summary>
        private void _objMgr_PingSqlServerMessage(bool blnError, string strMessage)
        {
            txtSQLServerStatus.TextColor = blnError ? Color.Red : Color.Black;
            txtSQLServerStatus.Text = strMessage;

            IncrementStatusReplies();
        }

        private async void _objMgr_InternetStatusMessage(bool blnError, string strMessage)
        {
            txtInternetStatus.TextColor = blnError ? Color.Red : Color.Black;
            txtInternetStatus.Text = strMessage;

            IncrementStatusReplies();
        }

        private void _objMgr_WifiStatusMessage(int intAccessStatus, string strMessage)
        {
        }

        private async void _objMgr_ServiceVersionMessage(bool blnError, string strMessage)
        {
            txtCurrentServiceNumber.TextColor = blnError ? Color.Red : Color.Black;
            txtCurrentServiceNumber.Text = strMessage;

            IncrementStatusReplies();
        }

        private async void _objMgr_ServiceStatusMessage(bool blnError, string strMessage)
        {
            txtServiceStatus.TextColor = blnError ? Color.Red : Color.Black;
            txtServiceStatus.Text = strMessage;

            IncrementStatusReplies();
        }

        /// <summary>
        /// One licence reply carries four fields, each with its own error flag, and counts as a
        /// single status reply.
        /// </summary>
        private async void _objMgr_LicenceInfoMessage(bool blnNumberError, string strLicenceNumber, bool blnStatusError, string strLicenceStatus
                                                    , bool blnExpiryError, string strExpiryDate, bool blnTimeLeftError, string strTimeLeft)
        {
            txtLicenceNumber.TextColor = blnNumberError ? Color.Red : Color.Black;
            txtLicenceNumber.Text = strLicenceNumber;

            txtLicenceStatus.TextColor = blnStatusError ? Color.Red : Color.Black;
            txtLicenceStatus.Text = strLicenceStatus;

            txtLicenceExpiryDate.TextColor = blnExpiryError ? Color.Red : Color.Black;
            txtLicenceExpiryDate.Text = strExpiryDate;

            txtTimeLeft.TextColor = blnTimeLeftError ? Color.Red : Color.Black;
            txtTimeLeft.Text = strTimeLeft;

            IncrementStatusReplies();
        }
        /// <summary>
        /// Counts replies since the last PingAll reset; only PingAll sets it back to zero, so
        /// single-item pings keep adding to the running total.
        /// </summary>
        private void IncrementStatusReplies()
        {
            _intStatusReplies++;
        }

        /// <summary>
        /// The Working text is overwritten straight away in both branches, since the manager calls
        /// here return synchronously.
        /// </summary>
        private void ShowLabels()
        {
            txtMinServiceNumber.Text = Properties.Resources.WorkingDotDotDot;
            if (_objMgr != null)
            {
                txtMinServiceNumber.Text = _objMgr.GetMinimumServiceVersion();
                txtDeviceName.Text = _objMgr.GetDeviceName();
            }
            else
            {
                txtMinServiceNumber.Text = Properties.Resources.NotFound;
                txtDeviceName.Text = Properties.Resources.NotFound;
            }
        }

        /// <summary>
        /// Reading this property also recolours the version label: it starts red and turns black
        /// only if VersionTracking returns without throwing, so a failure leaves the NotFound text
        /// shown in red.
        /// </summary>
        public string VersionNumber
        {
            get
            {
                string strVersion = Properties.Resources.NotFound;
                txtAppVersionNumber.TextColor = Color.Red;
                try
                {
                    strVersion = VersionTracking.CurrentVersion;
                    txtAppVersionNumber.TextColor = Color.Black;
                }
                catch (Exception)
                {
                }
                return strVersion;
            }
        }



        private void btnPingAll_Clicked(object sender, EventArgs e)
        {
            PingAll();
        }
        private async void btnOk_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Builds the shared report line by line as "label: value", with "---" lines between
        /// groups. The test time is stamped here and handed to the share call with the same list,
        /// so the report and the share use one timestamp.
        /// </summary>
        private List<string> strInfoToEmail()
        {
            List<string> strList = new List<string>();


            _dtTestTime = DateTime.Now;
            string sep = ": ";
            string delim = "---";
            string strDateTimeLabel = "Test Date And Time";

            strList.Add(Properties.Resources.MiveLio + Properties.Resources.AppName + sep + Properties.Resources.ApplicationStatusInfo);

            string strCustomer = Properties.Resources.NotFound;
            if (_objMgr != null)
            {
                // Customer falls back to NotFound only when there is no manager; whatever the
                // manager holds is used as it is.
                strCustomer = _objMgr._strConsignmentPartner;
            }
            strList.Add(Properties.Resources.Customer + sep + strCustomer);
            strList.Add(strDateTimeLabel + sep + _dtTestTime.ToString());
            strList.Add(delim);
            // Values are copied from the labels as currently displayed, so a check still in
            // progress is reported as the Working text.
            strList.Add(txtDeviceNameLabel.Text + sep + txtDeviceName.Text);
            strList.Add(txtAppVersionNumberLabel.Text + sep + txtAppVersionNumber.Text);
            strList.Add(delim);
            strList.Add(txtSQLServerStatusLabel.Text + sep + txtSQLServerStatus.Text);
            strList.Add(delim);
            // The service URL comes from stored settings rather than from a label, so it appears
            // even when no service check has run.
            strList.Add(Properties.Resources.ServiceURL + sep + Settings.ServiceURL);
            strList.Add(txtCurrentServiceNumberLabel.Text + sep + txtCurrentServiceNumber.Text);
            strList.Add(txtServiceStatusLabel.Text + sep + txtServiceStatus.Text);
            strList.Add(delim);
            strList.Add(txtInternetStatusLabel.Text + sep + txtInternetStatus.Text);
            strList.Add(delim);
            strList.Add(txtLicenceNumberLabel.Text + sep + txtLicenceNumber.Text);
            strList.Add(txtLicenceStatusLabel.Text + sep + txtLicenceStatus.Text);
            strList.Add(txtLicenceExpiryDateLabel.Text + sep + txtLicenceExpiryDate.Text);

            return strList;
        }
        private async void btnEmailInfo_Clicked(object sender, EventArgs e)
        {
            List<string> strList = strInfoToEmail();

            if (_objMgr != null)
            {
                _objMgr.ShareAppInfo(strList, _dtTestTime);
            }
        }
        private void BtnLicencePing_Clicked(object sender, EventArgs e)
        {
            PingLicence();
        }

        private void BtnGoogleDotComPing_Clicked(object sender, EventArgs e)
        {
            PingGoogleDotCom();
        }
        private void BtnSQLServerPing_Clicked(object sender, EventArgs e)
        {
            PingSQLServer();
        }
        private void BtnServicePing_Clicked(object sender, EventArgs e)
        {
            PingService();
        }


        /// <summary>
        /// Resets the reply count before starting the checks; the four calls go out one after
        /// another and their replies may come back in any order.
        /// </summary>
        private void PingAll()
        {
            _intStatusReplies = 0;
            PingService();
            PingGoogleDotCom();
            PingLicence();
            PingSQLServer();
        }
        private void PingSQLServer()
        {

            // The chained assignment also resets the minimum service version label to Working, and
            // nothing in this method sets it back.
            txtSQLServerStatus.Text = txtMinServiceNumber.Text = Properties.Resources.WorkingDotDotDot;
            txtSQLServerStatus.TextColor = Color.Black;

            if (_objMgr != null)
            {
                _objMgr.PingSQLServer();
            }
        }
        private void PingLicence()
        {
            // Every chained assignment here also writes Working into the minimum service version
            // label.
            txtLicenceNumber.Text = txtMinServiceNumber.Text = Properties.Resources.WorkingDotDotDot;
            txtLicenceNumber.TextColor = Color.Black;

            txtLicenceStatus.Text = txtMinServiceNumber.Text = Properties.Resources.WorkingDotDotDot;
            txtLicenceStatus.TextColor = Color.Black;

            txtTimeLeft.Text = txtMinServiceNumber.Text = Properties.Resources.WorkingDotDotDot;
            txtTimeLeft.TextColor = Color.Black;

            txtLicenceExpiryDate.Text = txtMinServiceNumber.Text = Properties.Resources.WorkingDotDotDot;
            txtLicenceExpiryDate.TextColor = Color.Black;

            // Labels switch to Working before the request, so a reply that comes back during the
            // call still overwrites them.
            if (_objMgr != null)
            {
                _objMgr.GetLicenceInfo();
            }
        }

        private void PingService()
        {
            txtServiceStatus.Text = txtMinServiceNumber.Text = Properties.Resources.WorkingDotDotDot;
            txtServiceStatus.TextColor = Color.Black;

            txtCurrentServiceNumber.Text = Properties.Resources.WorkingDotDotDot;
            txtCurrentServiceNumber.TextColor = Color.Black;

            if (_objMgr != null)
            {
                // Version and connection status are requested separately and answered through two
                // different events.
                _objMgr.GetServiceVersionNumber();
                _objMgr.GetServiceConnectionStatus();
            }
        }
        /// <summary>
        /// Unlike the other checks, this one does not reset the text colour, so an earlier red
        /// result stays red while Working is shown.
        /// </summary>
        private void PingGoogleDotCom()
        {
            txtInternetStatus.Text = Properties.Resources.WorkingDotDotDot;
            if (_objMgr != null)
            {
                _objMgr.GetInternetConnectionStatus();
            }
        }

        /// <summary>
        /// When the entry has text, it is replaced with the last saved text; a null Text is left as
        /// it is.
        /// </summary>
        private void HandleEntryFinished(Entry objEntry)
        {
            if (objEntry != null)
            {
                if(objEntry.Text != null)
                { 
                    objEntry.Text = _strLastEntryText;
                }
            }
        }

        /// <summary>
        /// Both a caption label and its value label open the same popup showing the full value,
        /// which helps when a long value is clipped on screen. A label that matches no pair still
        /// opens a popup, with an empty title and body.
        /// </summary>
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    string body = "";
                    string title = "";
                    string cancel = "OK";
                    // Labels whose Text is null open no popup at all.
                    if (sender is Label && ((Label)sender).Text != null)
                    {
                        if ((Label)sender == txtDeviceNameLabel || (Label)sender == txtDeviceName)
                        {
                            title = txtDeviceNameLabel.Text;
                            body = txtDeviceName.Text;
                        }
                        else if ((Label)sender == txtAppVersionNumberLabel || (Label)sender == txtAppVersionNumber)
                        {
                            title = txtAppVersionNumberLabel.Text;
                            body = txtAppVersionNumber.Text;
                        }
                        else if ((Label)sender == txtServiceStatusLabel || (Label)sender == txtServiceStatus)
                        {
                            title = txtServiceStatusLabel.Text;
                            body = txtServiceStatus.Text;
                        }
                        else if ((Label)sender == txtCurrentServiceNumberLabel
                                || (Label)sender == txtCurrentServiceNumber)
                        {
                            title = txtCurrentServiceNumberLabel.Text;
                            body = txtCurrentServiceNumber.Text;
                        }
                        else if ((Label)sender == txtMinServiceNumberLabel || (Label)sender == txtMinServiceNumber)
                        {
                            title = txtMinServiceNumberLabel.Text;
                            body = txtMinServiceNumber.Text;
                        }
                        else if ((Label)sender == txtInternetStatusLabel || (Label)sender == txtInternetStatus)
                        {
                            title = txtInternetStatusLabel.Text;
                            body = txtInternetStatus.Text;
                        }
                        else if ((Label)sender == txtSQLServerStatusLabel || (Label)sender == txtSQLServerStatus)
                        {
                            title = txtSQLServerStatusLabel.Text;
                            body = txtSQLServerStatus.Text;
                        }
                        else if ((Label)sender == txtLicenceNumberLabel || (Label)sender == txtLicenceNumber)
                        {
                            title = txtLicenceNumberLabel.Text;
                            body = txtLicenceNumber.Text;
                        }
                        else if ((Label)sender == txtLicenceStatusLabel || (Label)sender == txtLicenceStatus)
                        {
                            title = txtLicenceStatusLabel.Text;
                            body = txtLicenceStatus.Text;
                        }
                        else if ((Label)sender == txtTimeLeftLabel || (Label)sender == txtTimeLeft)
                        {
                            title = txtTimeLeftLabel.Text;
                            body = txtTimeLeft.Text;
                        }
                        else if ((Label)sender == txtLicenceExpiryDateLabel || (Label)sender == txtLicenceExpiryDate)
                        {
                            title = txtLicenceExpiryDateLabel.Text;
                            body = txtLicenceExpiryDate.Text;
                        }

                        // Any exception raised while building or showing the popup is swallowed,
                        // so a tap can never crash the page.
                        DisplayInfoPopup(title, body, cancel);
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Declared async void so tap handlers can start it without awaiting; the try/catch stops
        /// exceptions from escaping to the synchronisation context.
        /// </summary>
        async void DisplayInfoPopup(string strPopupHeader, string strPopupText, string strPopupExitButtonText)
        {
            try
            {
                await DisplayAlert(strPopupHeader, strPopupText, strPopupExitButtonText);
            }
            catch (Exception)
            {
            }
        }
    }
}
