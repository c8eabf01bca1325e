/*
 * Builds a status page in code that shows device, app version, database, service, internet and
 * licence diagnostics, and refreshes them on request through a shared manager object. Each refresh
 * first sets the matching labels to a "working" text, then asks the manager for a check; the
 * manager answers by raising events whose handlers write the text and a red or black colour.
 * Handlers are attached while the page is visible and detached when it disappears. Tapping a
 * caption or value opens an alert with that pair, and the share button turns the current label
 * texts into a list of lines for the manager to send.
 */
using System;
using System.Collections.Generic;
using Plugin.Connectivity;
using Syncfusion.XForms.PopupLayout;
using PrileFen.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PrileFen.Properties;
using ImageButton = Xamarin.Forms.ImageButton;

namespace PrileFen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsAppInfoPage : ContentPage
    {
        /// <summary>
        /// Timestamp of the last share summary, set in strInfoToEmail and handed to ShareAppInfo so
        /// the listed time and the shared time match.
        /// </summary>
        DateTime _dtTestTime = DateTime.MinValue;
        SfPopupLayout popupLayout = new SfPopupLayout();
        private LayerCalcMgr _objMgr = null;
        private TimeSpan? _tsTimeLeft = null;
        private int _intMillisecondsSlept = 0;
        private int _intStatusReplies = 0;
        private int _intStatusCount = 4;
        private string _strLastEntryText = "";

        #region Members

        private Label txtDeviceNameLabel;
        private Label txtDeviceName;
        private Label txtAppVersionNumberLabel;
        private Label txtAppVersionNumber;
        private Label txtMinServiceNumberLabel;
        private Label txtMinServiceNumber;
        private Label txtSQLServerStatusLabel;
        private Label txtSQLServerStatus;
        private ImageButton btnSQLServerPing;
        private Label txtCurrentServiceNumberLabel;
        private Label txtCurrentServiceNumber;
        private ImageButton btnServicePing;
        private Label txtServiceStatusLabel;
        private Label txtServiceStatus;
        private Label txtInternetStatusLabel;
        private Label txtInternetStatus;
        private ImageButton btnGoogleDotComPing;
        private Label txtLicenceNumberLabel;
        private Label txtLicenceNumber;
        private Label txtLicenceStatusLabel;
        private Label txtLicenceStatus;
        private ImageButton btnLicencePing;
        private Label txtLicenceExpiryDateLabel;
        private Label txtLicenceExpiryDate;
        private Label txtTimeLeftLabel;
        private Label txtTimeLeft;

        #endregion

        /// <summary>
        /// Returning true consumes the hardware back button, so the page is left only through the
        /// OK button's PopAsync; the navigation bar back button is also hidden in the constructor.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// The page needs a manager to do anything useful; with a null manager every check button
        /// only shows the working text and the device fields read NotFound.
        /// </summary>
        public SettingsAppInfoPage(LayerCalcMgr objMgr)
        {
            // Must run first because it creates every label and button field that the rest of the
            // page, including the VersionNumber getter, dereferences.
            InitializeComponent();

            NavigationPage.SetHasBackButton(this, false);
            _objMgr = objMgr;
            Title = Properties.Resources.ApplicationStatusInfo;

            Appearing += SettingsAppInfoPage_Appearing;
            Disappearing += SettingsAppInfoPage_Disappearing;

            // Set after the layout exists so the VersionNumber binding on txtAppVersionNumber
            // resolves only once that label has been created.
            BindingContext = this;
        }

        /// <summary>
        /// Subscribing here and unsubscribing in Disappearing keeps each handler attached at most
        /// once per visible period, so returning to the page does not add duplicates. No check is
        /// started here; the status labels stay as they are until a ping button is pressed.
        /// </summary>
        private void SettingsAppInfoPage_Appearing(object sender, EventArgs e)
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

        private void SettingsAppInfoPage_Disappearing(object sender, EventArgs e)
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
        /// All single-result handlers follow one pattern: red text when the manager flags an error,
        /// black otherwise, then the reply counter is bumped.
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
        /// One event carries four results, each with its own error flag, so each licence label is
        /// coloured independently; it counts as a single reply.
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
        /// Counts replies received; PingAll resets it to zero, while single pings add to the
        /// existing count.
        /// </summary>
        private void IncrementStatusReplies()
        {
            _intStatusReplies++;
        }

        /// <summary>
        /// Fills the two values the manager returns synchronously; the working text is replaced at
        /// once when a manager exists, or by NotFound when it does not.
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
        /// Read through the binding set up in InitializeComponent. The label is made red first and
        /// turned black only after VersionTracking answers, so a thrown exception leaves NotFound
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
        /// <summary>
        /// Leaves the page; the back-button override means this is the way out.
        /// </summary>
        private async void btnOk_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Produces the share text as lines of "caption: value", for example a caption "Device"
        /// with value "X" gives "Device: X", with "---" lines between the groups. It reads whatever
        /// the labels show at that moment, so values still at the working text are shared as such.
        /// </summary>
        private List<string> strInfoToEmail()
        {
            List<string> strList = new List<string>();


            // Captured here and reused by the caller for ShareAppInfo, so this method must run
            // before that call.
            _dtTestTime = DateTime.Now;
            string sep = ": ";
            string delim = "---";
            string strDateTimeLabel = "Test Date And Time";

            strList.Add(Properties.Resources.MiveLio + Properties.Resources.AppName + sep + Properties.Resources.ApplicationStatusInfo);

            string strCustomer = Properties.Resources.NotFound;
            if (_objMgr != null)
            {
                // Customer line falls back to NotFound when there is no manager.
                strCustomer = _objMgr._strConsignmentPartner;
            }
            strList.Add(Properties.Resources.Customer + sep + strCustomer);
            strList.Add(strDateTimeLabel + sep + _dtTestTime.ToString());
            strList.Add(delim);
            strList.Add(txtDeviceNameLabel.Text + sep + txtDeviceName.Text);
            strList.Add(txtAppVersionNumberLabel.Text + sep + txtAppVersionNumber.Text);
            strList.Add(delim);
            strList.Add(txtSQLServerStatusLabel.Text + sep + txtSQLServerStatus.Text);
            strList.Add(delim);
            // The service URL comes from Settings rather than from a label, so it is listed even
            // though the page does not display it.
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
        /// <summary>
        /// Builds the summary first because that also sets _dtTestTime; without a manager the
        /// summary is built but nothing is shared.
        /// </summary>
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
        /// Resets the reply counter, then starts all checks; the service check triggers two manager
        /// calls, so one round expects five events in total (version, service status, internet,
        /// licence, database).
        /// </summary>
        private void PingAll()
        {
            _intStatusReplies = 0;
            PingService();
            PingGoogleDotCom();
            PingLicence();
            PingSQLServer();
        }
        /// <summary>
        /// Text and colour are reset before the request so a previous red error does not linger
        /// while the new check runs.
        /// </summary>
        private void PingSQLServer()
        {

            txtSQLServerStatus.Text = Properties.Resources.WorkingDotDotDot;
            txtSQLServerStatus.TextColor = Color.Black;

            if (_objMgr != null)
            {
                _objMgr.PingSQLServer();
            }
        }
        /// <summary>
        /// All four licence labels are reset together because the single LicenceInfoMessage reply
        /// rewrites all four.
        /// </summary>
        private void PingLicence()
        {
            txtLicenceNumber.Text = Properties.Resources.WorkingDotDotDot;
            txtLicenceNumber.TextColor = Color.Black;

            txtLicenceStatus.Text = Properties.Resources.WorkingDotDotDot;
            txtLicenceStatus.TextColor = Color.Black;

            txtTimeLeft.Text = Properties.Resources.WorkingDotDotDot;
            txtTimeLeft.TextColor = Color.Black;

            txtLicenceExpiryDate.Text = Properties.Resources.WorkingDotDotDot;
            txtLicenceExpiryDate.TextColor = Color.Black;

            if (_objMgr != null)
            {
                _objMgr.GetLicenceInfo();
            }
        }

        /// <summary>
        /// Two independent requests: the version reply goes to txtCurrentServiceNumber and the
        /// status reply to txtServiceStatus, in whatever order they arrive.
        /// </summary>
        private void PingService()
        {
            txtServiceStatus.Text = Properties.Resources.WorkingDotDotDot;
            txtServiceStatus.TextColor = Color.Black;

            txtCurrentServiceNumber.Text = Properties.Resources.WorkingDotDotDot;
            txtCurrentServiceNumber.TextColor = Color.Black;

            if (_objMgr != null)
            {
                _objMgr.GetServiceVersionNumber();
                _objMgr.GetServiceConnectionStatus();
            }
        }
        /// <summary>
        /// Only the text is reset here; the colour from the previous InternetStatusMessage stays
        /// until the next reply sets it.
        /// </summary>
        private void PingGoogleDotCom()
        {
            txtInternetStatus.Text = Properties.Resources.WorkingDotDotDot;
            if (_objMgr != null)
            {
                _objMgr.GetInternetConnectionStatus();
            }
        }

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
        /// Shared by every tappable caption and value label. Either label of a pair opens the same
        /// alert, with the caption as title and the value as body. A sender that matches no pair
        /// still opens an alert with empty title and body, and any exception is swallowed so a tap
        /// never crashes the page.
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
                    // Labels with null text are ignored, so no alert is shown for them.
                    if (sender is Label && ((Label)sender).Text != null)
                    {
                        if (sender == txtDeviceNameLabel || sender == txtDeviceName)
                        {
                            title = txtDeviceNameLabel.Text;
                            body = txtDeviceName.Text;
                        }
                        else if (sender == txtAppVersionNumberLabel || sender == txtAppVersionNumber)
                        {
                            title = txtAppVersionNumberLabel.Text;
                            body = txtAppVersionNumber.Text;
                        }
                        else if (sender == txtServiceStatusLabel || sender == txtServiceStatus)
                        {
                            title = txtServiceStatusLabel.Text;
                            body = txtServiceStatus.Text;
                        }
                        else if (sender == txtCurrentServiceNumberLabel
                                || sender == txtCurrentServiceNumber)
                        {
                            title = txtCurrentServiceNumberLabel.Text;
                            body = txtCurrentServiceNumber.Text;
                        }
                        else if (sender == txtMinServiceNumberLabel || sender == txtMinServiceNumber)
                        {
                            title = txtMinServiceNumberLabel.Text;
                            body = txtMinServiceNumber.Text;
                        }
                        else if (sender == txtInternetStatusLabel || sender == txtInternetStatus)
                        {
                            title = txtInternetStatusLabel.Text;
                            body = txtInternetStatus.Text;
                        }
                        else if (sender == txtSQLServerStatusLabel || sender == txtSQLServerStatus)
                        {
                            title = txtSQLServerStatusLabel.Text;
                            body = txtSQLServerStatus.Text;
                        }
                        else if (sender == txtLicenceNumberLabel || sender == txtLicenceNumber)
                        {
                            title = txtLicenceNumberLabel.Text;
                            body = txtLicenceNumber.Text;
                        }
                        else if (sender == txtLicenceStatusLabel || sender == txtLicenceStatus)
                        {
                            title = txtLicenceStatusLabel.Text;
                            body = txtLicenceStatus.Text;
                        }
                        else if (sender == txtTimeLeftLabel || sender == txtTimeLeft)
                        {
                            title = txtTimeLeftLabel.Text;
                            body = txtTimeLeft.Text;
                        }
                        else if (sender == txtLicenceExpiryDateLabel || sender == txtLicenceExpiryDate)
                        {
                            title = txtLicenceExpiryDateLabel.Text;
                            body = txtLicenceExpiryDate.Text;
                        }

                        // The cancel text is always "OK", whichever pair matched.
                        DisplayInfoPopup(title, body, cancel);
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// async void so the tap handler can fire and forget; the try block catches exceptions
        /// thrown when DisplayAlert is called or awaited here, since nothing awaits this method.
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

        #region Layout

        /// <summary>
        /// Lays the page out as an eight-column star grid with a scrolling body, a 4-unit spacer
        /// row and a footer. The body has seven caption/value row pairs, 14 rows in all; each ping
        /// button sits in column 7 and spans both rows of its pair. The minimum service version
        /// pair is created hidden over columns 3 to 7 of the app version rows. Footer buttons go in
        /// columns 0, 3 and 7 for ping-all, share and OK. Resource keys must exist in the
        /// application resources, and the casts expect a GridLength or Style.
        /// </summary>
        private void InitializeComponent()
        {
            Padding = ForPlatform(new Thickness(5), new Thickness(5));

            Grid pageGrid = new Grid();
            AddStarColumns(pageGrid, 8);
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4) });
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)FindResource("DefFooterHeight") });

            Grid infoGrid = new Grid();
            AddStarColumns(infoGrid, 8);
            for (int pair = 0; pair < 7; pair++)
            {
                infoGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)FindResource("DefCaptionHeight") });
                infoGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)FindResource("DefValueHeight") });
            }

            txtDeviceNameLabel = AddCaptionLabel(infoGrid, "DeviceName", 0, 0, 8, true);
            txtDeviceName = AddValueLabel(infoGrid, 1, 0, 8, true);

            txtAppVersionNumberLabel = AddCaptionLabel(infoGrid, "AppVersion", 2, 0, 8, true);
            txtAppVersionNumber = AddValueLabel(infoGrid, 3, 0, 8, true);
            txtAppVersionNumber.SetBinding(Label.TextProperty, "VersionNumber");

            txtMinServiceNumberLabel = AddCaptionLabel(infoGrid, "MinServiceVersion", 2, 3, 5, false);
            txtMinServiceNumberLabel.IsVisible = false;
            txtMinServiceNumber = AddValueLabel(infoGrid, 3, 3, 5, false);
            txtMinServiceNumber.IsVisible = false;

            txtSQLServerStatusLabel = AddCaptionLabel(infoGrid, "CheckServerConnection", 4, 0, 7, true);
            txtSQLServerStatus = AddValueLabel(infoGrid, 5, 0, 7, true);
            btnSQLServerPing = AddImageButton(infoGrid, "Umlagern.png", 4, 7, 2, BtnSQLServerPing_Clicked);

            txtCurrentServiceNumberLabel = AddCaptionLabel(infoGrid, "CurrentServiceVersion", 6, 4, 3, true);
            txtCurrentServiceNumber = AddValueLabel(infoGrid, 7, 4, 3, true);
            btnServicePing = AddImageButton(infoGrid, "Umlagern.png", 6, 7, 2, BtnServicePing_Clicked);

            txtServiceStatusLabel = AddCaptionLabel(infoGrid, "CheckServiceStatus", 6, 0, 4, true);
            txtServiceStatus = AddValueLabel(infoGrid, 7, 0, 4, true);

            txtInternetStatusLabel = AddCaptionLabel(infoGrid, "CheckInternetConnection", 8, 0, 7, true);
            txtInternetStatus = AddValueLabel(infoGrid, 9, 0, 7, true);
            btnGoogleDotComPing = AddImageButton(infoGrid, "Umlagern.png", 8, 7, 2, BtnGoogleDotComPing_Clicked);

            txtLicenceNumberLabel = AddCaptionLabel(infoGrid, "LicenceNo", 10, 0, 3, true);
            txtLicenceNumber = AddValueLabel(infoGrid, 11, 0, 3, true);

            txtLicenceStatusLabel = AddCaptionLabel(infoGrid, "CheckLicenceStatus", 10, 3, 4, true);
            txtLicenceStatus = AddValueLabel(infoGrid, 11, 3, 4, true);
            btnLicencePing = AddImageButton(infoGrid, "Umlagern.png", 10, 7, 2, BtnLicencePing_Clicked);

            txtLicenceExpiryDateLabel = AddCaptionLabel(infoGrid, "ExpiryDate", 12, 0, 3, true);
            txtLicenceExpiryDate = AddValueLabel(infoGrid, 13, 0, 3, true);

            txtTimeLeftLabel = AddCaptionLabel(infoGrid, "DaysLeft", 12, 3, 5, true);
            txtTimeLeft = AddValueLabel(infoGrid, 13, 3, 5, true);

            ScrollView scrollView = new ScrollView { Content = infoGrid };
            PlaceInGrid(pageGrid, scrollView, 0, 0, 8);

            AddImageButton(pageGrid, "Umlagern.png", 2, 0, 1, btnPingAll_Clicked);
            AddImageButton(pageGrid, "Share.png", 2, 3, 1, btnEmailInfo_Clicked);
            AddImageButton(pageGrid, "Fertig.png", 2, 7, 1, btnOk_Clicked);

            Content = pageGrid;
        }

        /// <summary>
        /// Adds count equal-width columns, so with 8 each column gets one eighth of the width.
        /// </summary>
        private static void AddStarColumns(Grid grid, int count)
        {
            for (int i = 0; i < count; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }
        }

        /// <summary>
        /// Looks up the application-wide dictionary rather than the page's own resources.
        /// </summary>
        private static object FindResource(string key)
        {
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Picks per platform from the runtime platform string. iOS and Android get the first value
        /// and "WinPhone" the second. Any other platform gets default(T), so there the padding is a
        /// zero Thickness and button images are null.
        /// </summary>
        private static T ForPlatform<T>(T mobileValue, T winPhoneValue)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                case Device.Android:
                    return mobileValue;
                case "WinPhone":
                    return winPhoneValue;
                default:
                    return default(T);
            }
        }

        /// <summary>
        /// Sets row, column and column span before adding the view; the row span, when needed, is
        /// set by the caller.
        /// </summary>
        private static void PlaceInGrid(Grid grid, View view, int row, int column, int columnSpan)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            Grid.SetColumnSpan(view, columnSpan);
            grid.Children.Add(view);
        }

        /// <summary>
        /// Single-tap recogniser routed to the shared TapGestureRecognizer_Tapped, which tells
        /// labels apart by reference.
        /// </summary>
        private void AddTapHandler(View view)
        {
            TapGestureRecognizer tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += TapGestureRecognizer_Tapped;
            view.GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// Caption text comes from a TranslateExtension keyed by textKey; only tappable captions
        /// get the tap handler.
        /// </summary>
        private Label AddCaptionLabel(Grid grid, string textKey, int row, int column, int columnSpan, bool tappable)
        {
            Label label = new Label
            {
                Text = (string)new TranslateExtension { Text = textKey }.ProvideValue(null),
                Style = (Style)FindResource("LabelCaption")
            };
            if (tappable)
            {
                AddTapHandler(label);
            }
            PlaceInGrid(grid, label, row, column, columnSpan);
            return label;
        }

        /// <summary>
        /// Starts empty; the text is filled later by ShowLabels, the bindings or the manager
        /// events.
        /// </summary>
        private Label AddValueLabel(Grid grid, int row, int column, int columnSpan, bool tappable)
        {
            Label label = new Label
            {
                Text = "",
                Style = (Style)FindResource("LabelReadOnly")
            };
            if (tappable)
            {
                AddTapHandler(label);
            }
            PlaceInGrid(grid, label, row, column, columnSpan);
            return label;
        }

        /// <summary>
        /// The rowSpan argument sets rows only; the column span is always 1. On the WinPhone branch
        /// the image path is prefixed with "../images/".
        /// </summary>
        private ImageButton AddImageButton(Grid grid, string imageFile, int row, int column, int rowSpan, EventHandler clicked)
        {
            ImageButton button = new ImageButton
            {
                BackgroundColor = Color.Transparent,
                Source = ForPlatform(ImageSource.FromFile(imageFile), ImageSource.FromFile("../images/" + imageFile))
            };
            button.Clicked += clicked;
            // A row span of 1 or less leaves the grid default of one row, which is what the footer
            // buttons use.
            if (rowSpan > 1)
            {
                Grid.SetRowSpan(button, rowSpan);
            }
            PlaceInGrid(grid, button, row, column, 1);
            return button;
        }

        #endregion
    }
}
