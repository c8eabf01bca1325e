using System;
using System.Linq;
using System.Text;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using PrileFen.Properties;
using Plugin.Settings;

namespace PrileFen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsAppInfoPage : ContentPage
    {
        #region Members

        private Label txtDeviceNameLabel;
        private Label txtDeviceName;
        private Label txtAppVersionNumberLabel;
        private Label txtAppVersionNumber;
        private Label txtMinServiceNumberLabel;
        private Label txtMinServiceNumber;
        private Label txtSQLServerStatusLabel;
        private Label txtSQLServerStatus;
        private ImageButton btnWifiPing;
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

        #region Methods

        #region Constructor

        public SettingsAppInfoPage()
        {
            InitializeComponent();
        }

        #endregion

        #region Layout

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
            btnWifiPing = AddImageButton(infoGrid, "Umlagern.png", 4, 7, 2, BtnSQLServerPing_Clicked);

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

        private static void AddStarColumns(Grid grid, int count)
        {
            for (int i = 0; i < count; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }
        }

        /// <summary>
        /// This throws if the key is missing from the application resources, so every key used here
        /// must be defined before the page is built.
        /// </summary>
        private static object FindResource(string key)
        {
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Only iOS and Android get the mobile value and only "WinPhone" gets the second one. Every
        /// other platform receives default(T), which means a zero Thickness for padding and a null
        /// image source for buttons.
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

        private static void PlaceInGrid(Grid grid, View view, int row, int column, int columnSpan)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            Grid.SetColumnSpan(view, columnSpan);
            grid.Children.Add(view);
        }

        private void AddTapHandler(View view)
        {
            TapGestureRecognizer tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += TapGestureRecognizer_Tapped;
            view.GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// The caption text is resolved once, at build time, from the translation key, so a
        /// language change does not update an open page.
        /// </summary>
        private Label AddCaptionLabel(Grid grid, string textKey, int row, int column, int columnSpan, bool tappable)
        {
            Label label = new Label
            {
                Text = (string)((IMarkupExtension)new TranslateExtension { Text = textKey }).ProvideValue(null),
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
        /// Value labels start empty. Only the app version is filled through a binding to
        /// "VersionNumber", which depends on the page's BindingContext.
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
        /// Status buttons pass a rowSpan of 2 so one button covers a caption row and its value row.
        /// Footer buttons pass 1, which leaves the grid's default span in place.
        /// </summary>
        private ImageButton AddImageButton(Grid grid, string imageFile, int row, int column, int rowSpan, EventHandler clicked)
        {
            ImageButton button = new ImageButton
            {
                BackgroundColor = Color.Transparent,
                Source = ForPlatform(ImageSource.FromFile(imageFile), ImageSource.FromFile("../images/" + imageFile))
            };
            button.Clicked += clicked;
            if (rowSpan > 1)
            {
                Grid.SetRowSpan(button, rowSpan);
            }
            PlaceInGrid(grid, button, row, column, 1);
            return button;
        }

        #endregion

        #endregion

        #region Events

        #region Event Handlers

        private void btnEmailInfo_Clicked(object sender, EventArgs e)
        {
            StringBuilder strDevice = new StringBuilder();
            // The report is built as one "key:value" line per item, so support can scan or parse
            // it line by line.
            strDevice.AppendLine($"deviceModel:{DeviceInfo.Model}");
            strDevice.AppendLine($"deviceOSVersion:{DeviceInfo.Version.ToString()}");
            strDevice.AppendLine($"deviceName:{((Settings)App.CurrentApp.Settings).DeviceName}");
            strDevice.AppendLine($"deviceSerial:{((Settings)App.CurrentApp.Settings).CurrentDeviceSerialNo()}");
            strDevice.AppendLine($"deviceIP:{txtCurrentServiceNumber.Text}");
            strDevice.AppendLine($"deviceNetwork:{((Settings)App.CurrentApp.Settings).SSID}");
            strDevice.AppendLine($"servicePingSuccessCount:{((Settings)App.CurrentApp.Settings).AppServicePingSuccessCount.ToString()}");
            strDevice.AppendLine($"refusedPingCount:{((Settings)App.CurrentApp.Settings).AppServicePingRefusedCount.ToString()}");
            strDevice.AppendLine($"timedOutPingCount:{((Settings)App.CurrentApp.Settings).AppServicePingTimedOutCount.ToString()}");
            
            strDevice.AppendLine($"appName:{((Settings)App.CurrentApp.Settings).CurrentAppName}");
            strDevice.AppendLine($"appVersion:{((Settings)App.CurrentApp.Settings).CurrentAppVersion}");
            strDevice.AppendLine($"appServiceVersion:{((Settings)App.CurrentApp.Settings).CurrentServiceVersion}");
            strDevice.AppendLine($"appServiceMinVersion:{((Settings)App.CurrentApp.Settings).CurrentServiceMinVersion}");
            strDevice.AppendLine($"appActivationDate:{((Settings)App.CurrentApp.Settings).CurrentActivationDate}");
            strDevice.AppendLine($"appUserID:{((Settings)App.CurrentApp.Settings).UserID}");
            strDevice.AppendLine($"appLicenceNo:{((Settings)App.CurrentApp.Settings).LicenceNo}");

            strDevice.AppendLine($"appUserEMailAddress:{((Settings)App.CurrentApp.Settings).UserEMailAddress}");
            
            // The timestamp uses a fixed day-first format, for example 05.03.2024 14:07:09, so the
            // mailed report reads the same regardless of device culture.
            strDevice.AppendLine($"{AppResources.EMailSendTimeLogged}:{DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss")}");
                
            // The value labels are stripped of their recognizers before the mail is sent and then
            // given exactly one new one each. Clearing first keeps a label from holding two
            // recognizers, where a single tap would toggle the ping mode twice and leave it
            // unchanged. Caption labels are not touched and keep the recognizer added at build
            // time.
            txtDeviceName.GestureRecognizers.Clear();
            txtAppVersionNumber.GestureRecognizers.Clear();
            txtMinServiceNumber.GestureRecognizers.Clear();
            txtCurrentServiceNumber.GestureRecognizers.Clear();
            txtSQLServerStatus.GestureRecognizers.Clear();
            txtServiceStatus.GestureRecognizers.Clear();
            txtInternetStatus.GestureRecognizers.Clear();
            txtLicenceNumber.GestureRecognizers.Clear();
            txtLicenceStatus.GestureRecognizers.Clear();
            txtLicenceExpiryDate.GestureRecognizers.Clear();
            txtTimeLeft.GestureRecognizers.Clear();

            // The subject line is the localized prefix, a dot, then the device name cleaned of
            // characters invalid in file paths, with "Device" passed as the fallback argument.
            MiscHelper.EMailHelper.SendEMail(string.Concat(AppResources.EMailInfoSubLine, ".", clsString.RemoveInvalidFilePathCharacters(((Settings)App.CurrentApp.Settings).DeviceName, "Device")),
                                    strDevice.ToString(),
                                    EmailHelper.standardsuppportemailaddress);

            // These replacements call the same toggle through a Command instead of the Tapped
            // event. The observable effect per tap is one toggle, as before.
            txtDeviceName.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command((s) => TapGestureRecognizer_Tapped(s, null)), CommandParameter = "Top" });
            txtAppVersionNumber.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command((s) => TapGestureRecognizer_Tapped(s, null)), CommandParameter = "Top" });
            txtMinServiceNumber.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command((s) => TapGestureRecognizer_Tapped(s, null)), CommandParameter = "Top" });
            txtCurrentServiceNumber.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command((s) => TapGestureRecognizer_Tapped(s, null)), CommandParameter = "Top" });
            txtSQLServerStatus.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command((s) => TapGestureRecognizer_Tapped(s, null)), CommandParameter = "Top" });
            txtServiceStatus.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command((s) => TapGestureRecognizer_Tapped(s, null)), CommandParameter = "Top" });
            txtInternetStatus.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command((s) => TapGestureRecognizer_Tapped(s, null)), CommandParameter = "Top" });
            txtLicenceNumber.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command((s) => TapGestureRecognizer_Tapped(s, null)), CommandParameter = "Top" });
            txtLicenceStatus.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command((s) => TapGestureRecognizer_Tapped(s, null)), CommandParameter = "Top" });
            txtLicenceExpiryDate.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command((s) => TapGestureRecognizer_Tapped(s, null)), CommandParameter = "Top" });
            txtTimeLeft.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command((s) => TapGestureRecognizer_Tapped(s, null)), CommandParameter = "Top" });
        }

        private void btnOk_Clicked(object sender, EventArgs e)
        {
            App.gotoMainPage_From(this, true, 0);
        }

        /// <summary>
        /// Every tappable label on the page routes here, so a tap on any caption or value flips the
        /// backend ping mode. The handler ignores both sender and args, which lets the
        /// Command-based recognizers pass the "Top" parameter and a null EventArgs without
        /// affecting the result.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // This toggles between two states only: EachTime becomes FirstTimeOnly, and any other
            // stored value, including FirstTimeOnly, becomes EachTime.
            if (((Settings)(App.CurrentApp.Settings)).AppServicePingOptions == clsServicePingOptionsApp.EachTime)
            {
                ((Settings)(App.CurrentApp.Settings)).AppServicePingOptions = clsServicePingOptionsApp.FirstTimeOnly;
            }
            else
            {
                ((Settings)(App.CurrentApp.Settings)).AppServicePingOptions = clsServicePingOptionsApp.EachTime;
            }
        }

        #endregion
        #region Command Handlers

        /// <summary>
        /// Each check disables the whole form for its duration and re-enables it afterwards, so no
        /// second check or navigation can start in between.
        /// </summary>
        private void btnPingAll_Clicked(object sender, EventArgs e)
        {
            EnableAllControlsOnForm(false);

            EnableAllControlsOnForm(true);
        }
        
        private void BtnServicePing_Clicked(object sender, EventArgs e)
        {
            EnableAllControlsOnForm(false);

            EnableAllControlsOnForm(true);
        }

        private void BtnGoogleDotComPing_Clicked(object sender, EventArgs e)
        {
            EnableAllControlsOnForm(false);

            EnableAllControlsOnForm(true);
        }

        private void BtnLicencePing_Clicked(object sender, EventArgs e)
        {
            EnableAllControlsOnForm(false);

            EnableAllControlsOnForm(true);
        }

        private void BtnSQLServerPing_Clicked(object sender, EventArgs e)
        {
            EnableAllControlsOnForm(false);

            EnableAllControlsOnForm(true);
        }
        
        
        #endregion
        #endregion

    }
}
