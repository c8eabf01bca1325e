/*
 * Acts as the central worker behind a machine-side production app. It talks to an HTTP service for
 * order positions, machines, printers, users, stop reasons, sessions and licence data. Every
 * service call is an `async void` method that posts a JSON body to `Settings.ServiceURL` plus an
 * endpoint name. Results reach callers only through the events declared here, never as return
 * values, and failures are caught and turned into GUI messages. Mutable state is shared by all
 * methods: the current machine, order position, session id, team, shifts, stop reasons and two
 * one-second timers. Callers need a machine and a team leader before `LoginSession` can open a
 * session, and several actions check `IsSessionAvailable` first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using PrileFen.VMs;
using Plugin.Settings;
using Plugin.DeviceInfo;
using PrileFen.Helpers;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using PrileFen.Properties;
using Plugin.Connectivity;
using Xamarin.Essentials;

namespace PrileFen
{
    /// <summary>
    /// Signatures of the events the manager raises. Most message handlers pair an error flag with
    /// display text. The licence handler carries four such flag/text pairs, one per field shown on
    /// the info screen.
    /// </summary>
    public delegate void GuiMessageHandler(bool blnIsError, string strMessage);
    public delegate void LicenceIsValidHandler(bool blnLicenceIsValid);
    public delegate void SettingsButtonChangedHandler(bool blnSettingsActive);
    public delegate void StopReasonsFoundHandler();
    public delegate void StopReasonBarcodeScanHandler();
    public delegate void StopReasonTimerHandler();
    public delegate void PingSqlServerMessageHandler(bool blnIsError, string strMessage);
    public delegate void InternetStatusMessageHandler(bool blnIsError, string strMessage);
    public delegate void CurrentMachineLoadedHandler();
    public delegate void WifiStatusMessageHandler(int intWifiStatus, string strDescription);
    public delegate void ServiceVersionMessageHandler(bool blnIsError, string strServiceVersion);
    public delegate void ServiceStatusMessageHandler(bool blnIsError, string strMsg);
    public delegate void LicenceInfoMessageHandler(bool blnLicenceNumberError, string strLicenceNumber, bool blnLicenceStatusError, string strLicenceStatus, bool blnLicenceDateError, string strLicenceExpiryDate, bool blnTimeLeftError, string strTimeLeft);
    public delegate void UserLoadedHandler();
    public delegate void LogoutSuccessfulHandler();
    public delegate void LoginSuccessfulHandler();
    public delegate void CheckLoginHandler();
    public delegate void PrintersFoundHandler(List<string> objPrinters);
    public delegate void NoPrintersFoundHandler();
    public delegate void MachinesFoundHandler(List<MachineVm> objMachines);
    public delegate void OrderPositionsFoundHandler(List<GalrevikProdOrderPosVm> objOrderPositions);
    public delegate void NoOrderPositionsFoundHandler();
    public delegate void MachineLoadedHandler();
    public delegate void OrderPosChangedHandler();
    public delegate void OrderPosValuesChangedHandler();
    public delegate void CheckMenuHandler();

    /// <summary>
    /// Holds the whole app state in one instance and shares a single `HttpClient` across all
    /// service calls. It implements `INotifyPropertyChanged`, but the shown code raises
    /// `PropertyChanged` only through `OnPropertyChanged`.
    /// </summary>
    public class LayerCalcMgr : INotifyPropertyChanged
    {
        #region Objects

        /// <summary>
        /// A single client is reused by every request method, so the timeout and buffer limits set
        /// in the constructor apply to all of them.
        /// </summary>
        HttpClient client;

        #endregion

        #region Variables

        #region Shared-Variables

        public event GuiMessageHandler GuiMessage;
        public event LicenceIsValidHandler LicenceIsValid;
        public event SettingsButtonChangedHandler SettingsButtonChanged;
        public event StopReasonsFoundHandler StopReasonsFound;
        public event StopReasonBarcodeScanHandler StopReasonScan;
        public event StopReasonTimerHandler StopReasonTimeUp;
        public event PingSqlServerMessageHandler PingSqlServerMessage;
        public event InternetStatusMessageHandler InternetStatusMessage;
        public event WifiStatusMessageHandler WifiStatusMessage;
        public event ServiceVersionMessageHandler ServiceVersionMessage;
        public event ServiceStatusMessageHandler ServiceStatusMessage;
        public event LicenceInfoMessageHandler LicenceInfoMessage;
        public event UserLoadedHandler UserLoaded;
        public event LogoutSuccessfulHandler LogoutSuccessful;
        public event LoginSuccessfulHandler LoginSuccessful;
        public event CheckLoginHandler CheckLogin;
        public event PrintersFoundHandler PrintersFound;
        public event NoPrintersFoundHandler NoPrintersFound;
        public event MachinesFoundHandler MachinesFound;
        public event OrderPositionsFoundHandler OrderPositionsFound;
        public event NoOrderPositionsFoundHandler NoOrderPositionsFound;
        public event PropertyChangedEventHandler PropertyChanged;
        public event MachineLoadedHandler MachineLoaded;
        public event OrderPosChangedHandler OrderPosChanged;
        public event OrderPosValuesChangedHandler OrderPosValuesChanged;
        public event CurrentMachineLoadedHandler CurrentMachineLoaded;
        public event CheckMenuHandler CheckMenu;

        #endregion

        /// <summary>
        /// Starts with a not-found text and is replaced by whatever string
        /// `GetServiceConnectionStatus` gets back from the service.
        /// </summary>
        public string _strConsignmentPartner = Resources.NotFound;
        /// <summary>
        /// Appended as a two-digit field (`ToString("00")`) to the plaintext that `checkLicence`
        /// and `GetLicenceInfo` encode for the licence endpoints.
        /// </summary>
        int _intLicenceIdent = 74;
        /// <summary>
        /// Countdown for the settings button in GUI-timer ticks. Each tick lowers it by one and
        /// shows the remaining count, so the first message reads 10 and the last reads 0.
        /// </summary>
        int _intSettingsTimerSeconds = 11;

        /// <summary>
        /// Set to the current time whenever `ResetStopReasonTimer` restarts the stop-reason count
        /// for an available machine.
        /// </summary>
        System.DateTime _dtLastActionTime = System.DateTime.MinValue;

        /// <summary>
        /// Backing field for `HasLicence`. It changes only through the property setter, so
        /// listeners are notified each time.
        /// </summary>
        bool _blnHasLicence;
        int _intSessionId;
        /// <summary>
        /// True from `scanning()` until `scanned()` has handled the barcode, which lets the UI know
        /// a scan is in progress.
        /// </summary>
        bool _blnInBarcodeScanning;

        /// <summary>
        /// Ticks once per second for the whole lifetime of the manager and drives message expiry,
        /// the settings countdown and the `CheckLogin` event.
        /// </summary>
        TPTimer _objGuiMessageTimer;
        /// <summary>
        /// Ticks left before the current GUI message is cleared. `ShowMessage` resets it to 4 on
        /// every call.
        /// </summary>
        int _intGuiMessageTimerSeconds;

        /// <summary>
        /// Created stopped. It only counts while a caller has run `BeginStopReasonTimer`.
        /// </summary>
        TPTimer _objStopReasonTimer;
        /// <summary>
        /// Seconds counted since the last reset. It is compared against the current machine's
        /// `StopReasonTimeOutSeconds`.
        /// </summary>
        int _intStopReasonTimerSeconds;

        List<UserVm> _objUsers = new List<UserVm>();
        List<ShiftVm> _objShifts = new List<ShiftVm>();

        List<StopReasonVm> _objStopReasons = new List<StopReasonVm>();

        /// <summary>
        /// The reason chosen by `SelectedStopReason`. Its Id (or 0 when null) is sent by
        /// `UpdateStopInstance`.
        /// </summary>
        StopReasonVm _objCurrentStopReason;
        /// <summary>
        /// Zero means no stop instance exists yet. After `UpdateStopInstance` succeeds it holds the
        /// id the service returned, so later updates target the same record.
        /// </summary>
        int _intCurrentStopInstanceId;

        /// <summary>
        /// The order position last returned by `SearchOrderPos`. It is null when none is loaded or
        /// after `cancelOrderPos`.
        /// </summary>
        GalrevikProdOrderPosVm _objGalrevikOrderPos;
        MachineVm _objCurrentMachine;

        /// <summary>
        /// A pending order-position id set via `OrderPosToLoadOnce`. It is consumed and cleared by
        /// `CheckOrderToLoadOnce`.
        /// </summary>
        int _intOrderPosToLoadOnce;

        /// <summary>
        /// Copied into `Settings.MinServiceVersion` at construction so `GetMinimumServiceVersion`
        /// can report it.
        /// </summary>
        const string _strMinServiceVersion = "165.01";

        #endregion
        #region Constructor

        /// <summary>
        /// Sets up the shared HTTP client, both timers, the minimum service version and the
        /// resource culture. Only the GUI-message timer is started here.
        /// </summary>
        public LayerCalcMgr()
        {
            client = new System.Net.Http.HttpClient();
            // Sets a 15 000 ms timeout, so each request fails after 15 seconds. The resulting
            // exception lands in the caller's catch block as a service error message.
            client.Timeout = new System.TimeSpan(0, 0, 0, 0, 15000);
            // Limits any buffered response body to 2 560 000 bytes. Larger replies make the read
            // throw, and the calling method shows that as a service error.
            client.MaxResponseContentBufferSize = 2560000;

            _objGuiMessageTimer = new TPTimer(TimeSpan.FromSeconds(1), _objGuiMessageTimer_Elapsed);
            // Starts the one-second GUI tick at once, so message clearing and `CheckLogin` run
            // from construction onward.
            StartOrStopTimer(true);

            // Built but not started, so no stop-reason time-out can fire until
            // `BeginStopReasonTimer` is called.
            _objStopReasonTimer = new TPTimer(TimeSpan.FromSeconds(1), _objStopReasonTimer_Elapsed);

            // Copying the constant into settings gives other code one stored value to compare a
            // service version against.
            Settings.MinServiceVersion = _strMinServiceVersion;

            // An invalid or empty `Settings.Language` makes `CultureInfo` throw. The catch leaves
            // `Resources.Culture` as it was, so texts fall back to the automatic language.
            try
            {
                Resources.Culture = new System.Globalization.CultureInfo(Settings.Language);
            }
            catch (Exception)
            {
                //Nothing to do --> Language is set automatically
            }
        }


        #endregion
        #region Dependency Injection

        #region Timer

        /// <summary>
        /// Starts or stops only the GUI-message timer and checks `IsRunning` first, so repeated
        /// calls with the same flag do nothing.
        /// </summary>
        public void StartOrStopTimer(bool blnStart)
        {
            if (_objGuiMessageTimer != null)
            {
                if (blnStart && _objGuiMessageTimer.IsRunning == false)
                {
                    _objGuiMessageTimer.Start();
                }
                else if (blnStart == false && _objGuiMessageTimer.IsRunning)
                {
                    _objGuiMessageTimer.Stop();
                }
            }
        }

        #endregion

        #region View handling

        /// <summary>
        /// Every message resets the expiry countdown to 4 ticks and is passed to the UI through
        /// `GuiMessage`. An empty text is used as the way to clear the display.
        /// </summary>
        public void ShowMessage(bool blnIsError, string strMessage)
        {
            _intGuiMessageTimerSeconds = 4;

            if (GuiMessage != null)
            {
                GuiMessage(blnIsError, strMessage);
            }
        }

        /// <summary>
        /// Ends the settings countdown at once, tells the UI the settings button is inactive and
        /// clears the countdown text.
        /// </summary>
        public void StopSettingsTimer()
        {
            _intSettingsTimerSeconds = 0;

            if (SettingsButtonChanged != null)
            {
                SettingsButtonChanged(false);
            }

            ShowMessage(false, "");
        }

        /// <summary>
        /// Runs every second. When the message countdown has reached 0 it clears the message, and
        /// because `ShowMessage` sets the countdown back to 4, a clear repeats every fifth tick.
        /// While the settings countdown is above 0, each tick shows a new countdown text that
        /// resets the message timer, so the message is not cleared until the countdown ends.
        /// Example: settings at 11 gives messages 10, 9, …, 0, and the screen clears five ticks
        /// after the 0.
        /// </summary>
        private void _objGuiMessageTimer_Elapsed()
        {
            if (_intGuiMessageTimerSeconds <= 0)
            {
                ShowMessage(false, "");
            }
            else
            {
                // The settings countdown is only advanced inside this branch, which holds whenever
                // a message is pending, and the countdown messages themselves keep one pending.
                _intGuiMessageTimerSeconds--;

                if (_intSettingsTimerSeconds > 0)
                {
                    _intSettingsTimerSeconds--;
                    ShowMessage(false, string.Format(Resources.SettingsDisabledInXSeconds, _intSettingsTimerSeconds.ToString()));
                }
            }

            // Raised on every tick whatever the message state, so subscribers get a
            // once-per-second login check.
            if (CheckLogin != null)
            {
                CheckLogin();
            }
        }

        #endregion

        #region Stop-Reason time

        /// <summary>
        /// Counts seconds only when a machine with a non-zero Id is loaded and its time-out is
        /// non-zero. With a time-out of 30 the counter climbs to 31, and from then on every tick
        /// raises `StopReasonTimeUp` until `ResetStopReasonTimer` sets it back to 0.
        /// </summary>
        private void _objStopReasonTimer_Elapsed()
        {
            if (IsCurrentMachineAvailable() == true)
            {
                // A time-out of 0 switches the automatic stop-reason prompt off for that machine.
                if (_objCurrentMachine.StopReasonTimeOutSeconds != 0)
                {
                    // Strictly greater, so the event first fires one tick after the counter equals
                    // the time-out.
                    if (_intStopReasonTimerSeconds > _objCurrentMachine.StopReasonTimeOutSeconds)
                    {
                        StopReasonTimeUp();
                    }
                    else
                    {
                        // The counter stops increasing once the limit is passed, so it stays at
                        // time-out + 1 while the event repeats.
                        _intStopReasonTimerSeconds ++;
                    }
                }
            }
        }

        /// <summary>
        /// Stops the ticks without touching the counter, so `BeginStopReasonTimer` resumes from the
        /// same count.
        /// </summary>
        public void PauseStopReasonTimer()
        {
            if (_objStopReasonTimer != null)
            {
                _objStopReasonTimer.Stop();
            }
        }

        /// <summary>
        /// Starts the ticks. Whether the timer fires for an already running timer depends on
        /// `TPTimer`.
        /// </summary>
        public void BeginStopReasonTimer()
        {
            if (_objStopReasonTimer != null)
            {
                _objStopReasonTimer.Start();
            }
        }

        /// <summary>
        /// Zeroes the counter and records the action time, but only when a machine is loaded.
        /// Without a machine the count is left unchanged.
        /// </summary>
        public void ResetStopReasonTimer()
        {
            if (_objStopReasonTimer != null)
            {
                if (IsCurrentMachineAvailable() == true)
                {
                    _intStopReasonTimerSeconds = 0;
                    _dtLastActionTime = DateTime.Now;
                }
            }
        }
        #endregion

        #region Spcial functions

        /// <summary>
        /// True once the settings countdown has run out or been stopped with `StopSettingsTimer`.
        /// </summary>
        public bool SettingsTimerFinished
        {
            get
            {
                return _intSettingsTimerSeconds <= 0;
            }
        }

        /// <summary>
        /// Turns the stored id into a `%PT%` barcode and searches for it. Example: id 512 becomes
        /// `%PT%512`.
        /// </summary>
        public void CheckOrderToLoadOnce()
        {
            if (_intOrderPosToLoadOnce != 0)
            {
                string strScanned = "%PT%" + _intOrderPosToLoadOnce.ToString();
                // Cleared before the search starts, so the position is requested only once even if
                // this method is called again while the request is running.
                _intOrderPosToLoadOnce = 0;
                searchPosition(strScanned);
            }
        }

        /// <summary>
        /// Write-only. A value stays pending until the next `CheckOrderToLoadOnce` call; 0 means
        /// nothing to load.
        /// </summary>
        public int OrderPosToLoadOnce
        {
            set
            {
                _intOrderPosToLoadOnce = value;
            }
        }

        #endregion

        #endregion
        #region Properties

        public void init()
        {
        }

        #region Licence

        /// <summary>
        /// The setter raises `LicenceIsValid` on every assignment, even when the value does not
        /// change, so each `checkLicence` run notifies listeners.
        /// </summary>
        public bool HasLicence
        {
            get
            {
                return _blnHasLicence;
            }
            set
            {
                _blnHasLicence = value;

                if (LicenceIsValid != null)
                {
                    LicenceIsValid(_blnHasLicence);
                }
            }
        }

        #endregion
        #region users

        public List<UserVm> Users
        {
            get
            {
                return _objUsers;
            }
        }

        #endregion
        #region Shifts
        public List<ShiftVm> Shifts
        {
            get
            {
                return _objShifts;
            }
        }

        #endregion

        #region Barcode-Scan-process

        /// <summary>
        /// Read-only view of the scan flag set by `scanning()` and cleared at the end of
        /// `scanned()`.
        /// </summary>
        public bool InBarcodeScanning
        {
            get
            {
                return _blnInBarcodeScanning;
            }
        }

        /// <summary>
        /// A printer counts as available only when the setting names a real printer. An empty value
        /// and the `&lt;&lt;no printer&gt;&gt;` placeholder that `InstalledPrinters` puts at the
        /// top of its list both count as none.
        /// </summary>
        public bool PrinterAvailable()
        {
            bool blnPrinterAvailable = false;

            if (Settings.ProductionOrderPosLabelPrinter != "" && Settings.ProductionOrderPosLabelPrinter != "<<no printer>>")
            {
                blnPrinterAvailable = true;
            }

            return blnPrinterAvailable;
        }
        public GalrevikProdOrderPosVm GalrevikOrderPos
        {
            get
            {
                return _objGalrevikOrderPos;
            }
        }

        /// <summary>
        /// The setter replaces the machine directly without raising any event, unlike
        /// `loadMachineById`, which raises `CurrentMachineLoaded`.
        /// </summary>
        public MachineVm Machine
        {
            get
            {
                return _objCurrentMachine;
            }
            set
            {
                _objCurrentMachine = value;
            }
        }

        #endregion

        #endregion

        #region Functions

        #region General Functionality
        #region Barcode scanning

        /// <summary>
        /// Marks the start of a scan. The flag stays set until `scanned` finishes.
        /// </summary>
        public void scanning()
        {
            _blnInBarcodeScanning = true;
        }

        /// <summary>
        /// Shows scanner status as a non-error message in the form device name, colon, text.
        /// </summary>
        public void scanInfo(string strDevice, string strMessage)
        {
            ShowMessage(false, strDevice + ": " + strMessage);
        }

        public void scannerBatteryLevelChanged(byte bytLevel)
        {
        }

        /// <summary>
        /// Clears any old message, then needs an open session. Barcodes starting with `%PT%` or
        /// `%PS%` go to `searchPosition`. Any other barcode leads to an error message whose text
        /// depends on whether an order position is loaded and whether that order is disabled. The
        /// scan flag is cleared in every case.
        /// </summary>
        public void scanned(string strBarcode)
                {
                    ShowMessage(false, "");

                    // Without a session id every barcode is rejected with a login request, and
                    // nothing is sent to the service.
                    if (IsSessionAvailable() == true)
                    {
                        // Both prefixes take the same route. The service receives the whole
                        // barcode, prefix included, as the search text.
                        if (strBarcode.StartsWith("%PT%"))
                        {
                            searchPosition(strBarcode);
                        }
                        else if (strBarcode.StartsWith("%PS%"))
                        {
                            searchPosition(strBarcode);
                        }
                        else if (_objGalrevikOrderPos == null)
                        {
                            ShowMessage(true, Resources.NoActiveOrderPleaseScanFirst);
                        }
                        else if (_objGalrevikOrderPos != null && _objGalrevikOrderPos.OrderIsDisabled == true)
                        {
                            ShowMessage(true, Resources.OrderIsDisabled);
                        }
                        else
                        {
                            ShowMessage(true, String.Format(Resources.BarcodeNotFound, strBarcode));
                        }
                    }
                    else
                    {
                        ShowMessage(true, Resources.PleaseLogin);
                    }

                    // `searchPosition` is `async void` and only starts here, so the flag is
                    // cleared before the search result arrives.
                    _blnInBarcodeScanning = false;
                }

        #endregion

        #region Printer
        /// <summary>
        /// Asks the service for the printer names and hands them to `PrintersFound`. A non-success
        /// status raises no event and shows no message.
        /// </summary>
        public async void InstalledPrinters()
        {
            try
            {
                // An empty JSON object is the whole request body; the endpoint needs no
                // parameters.
                var content = new StringContent(JsonConvert.SerializeObject(new JObject(
                )), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                List<string> printers = null;
                response = await client.PostAsync(Settings.ServiceURL + "InstalledPrinters", content);

                if (response.IsSuccessStatusCode)
                {
                    printers = JsonConvert.DeserializeObject<List<string>>(await response.Content.ReadAsStringAsync());
                    if (printers == null)
                    {
                        printers = new List<string>();
                    }
                    // The placeholder is inserted at index 0, so the list always has at least one
                    // entry and the user can pick "no printer". `PrinterAvailable` treats that
                    // same text as no printer.
                    printers.Insert(0, "<<no printer>>");
                    if (printers != null)
                    {
                        if (PrintersFound != null)
                        {
                            PrintersFound(printers);
                        }
                    }
                    else
                    {
                        if (NoPrintersFound != null)
                        {
                            NoPrintersFound();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors are shown as non-error messages. The text joins the exception message
                // and, when present, the inner exception message.
                ShowMessage(false, Resources.ServiceError + ": " + ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""));
            }
        }

        #endregion
        #region MVVM related

        /// <summary>
        /// Raises `PropertyChanged` with the given name when anyone is subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region OrderPosition related

        /// <summary>
        /// Drops the loaded order position and raises both order events, so listeners redraw with
        /// no active order.
        /// </summary>
        public void cancelOrderPos()
        {
            _objGalrevikOrderPos = null;

            if(OrderPosChanged != null)
            {
                OrderPosChanged();
            }

            if(OrderPosValuesChanged != null)
            {
                OrderPosValuesChanged();
            }
        }

        /// <summary>
        /// Posts the session id, the search text and a fixed scanned flag to `SearchOrderPos`. On
        /// success the reply replaces the current position and both order events fire. A
        /// non-success status leaves the previous position and raises nothing.
        /// </summary>
        public async void searchPosition(string strBarcode)
        {
            try
            {
                // `_intSessionId` is sent as it stands. `CheckOrderToLoadOnce` can call this
                // without a session, and then 0 is sent.
                var content = new StringContent(JsonConvert.SerializeObject(new JObject(
                        new JProperty("intSessionId", _intSessionId),
                        new JProperty("strSearch", strBarcode),
                        new JProperty("blnScanned", true)
                )), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                response = await client.PostAsync(Settings.ServiceURL + "SearchOrderPos", content);

                if (response.IsSuccessStatusCode)
                {
                    // A JSON `null` reply deserialises to null, which clears the current position
                    // just as `cancelOrderPos` does, and both events still fire.
                    var res = JsonConvert.DeserializeObject<GalrevikProdOrderPosVm>(await response.Content.ReadAsStringAsync());
                    _objGalrevikOrderPos = res;
                    if (OrderPosChanged != null)
                    {
                        OrderPosChanged();
                    }

                    if (OrderPosValuesChanged != null)
                    {
                        OrderPosValuesChanged();
                    }
                }
            }
            catch (System.Exception ex)
            {
                ShowMessage(false, Resources.ServiceError + ": " + ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""));
            }
        }

        /// <summary>
        /// Asks for the planned positions of the current machine. An empty list raises
        /// `NoOrderPositionsFound`, otherwise the list goes to `OrderPositionsFound`. It needs
        /// `_objCurrentMachine` to be set; without it reading its Id throws inside the try, and the
        /// error is shown as a service message.
        /// </summary>
        public async void searchPlannedPositions()
        {
            try
            {
                // The session id and machine id together select which positions the service
                // returns.
                var content = new StringContent(JsonConvert.SerializeObject(new JObject(
                        new JProperty("intSessionId", _intSessionId),
                        new JProperty("intMachineId", _objCurrentMachine.Id)
                )), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                response = await client.PostAsync(Settings.ServiceURL + "PlannedOrderPos", content);

                if (response.IsSuccessStatusCode)
                {
                    var res = JsonConvert.DeserializeObject<List<GalrevikProdOrderPosVm>>(await response.Content.ReadAsStringAsync());

                    // Both outcomes are reported through separate events, so a subscriber can show
                    // an empty state without checking the list.
                    if (res.Count == 0)
                    {
                        if (NoOrderPositionsFound != null)
                        {
                            NoOrderPositionsFound();
                        }
                    }
                    else
                    {
                        if (OrderPositionsFound != null)
                        {
                            OrderPositionsFound(res);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ShowMessage(false, Resources.ServiceError + ": " + ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""));
            }
        }

        #endregion

        #region Machines
        /// <summary>
        /// Loads the machine whose id is stored in `Settings.MachineId` and makes it the current
        /// machine. Subscribers learn of it through `CurrentMachineLoaded`. A null reply keeps the
        /// old machine and shows a not-found error.
        /// </summary>
        public async void loadMachineById()
        {
            try
            {
                // The id comes from persisted settings, not from `_objCurrentMachine`, so this
                // works before any machine is loaded.
                var content = new StringContent(JsonConvert.SerializeObject(new JObject(
                        new JProperty("intMachineId", Settings.MachineId)
                )), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                response = await client.PostAsync(Settings.ServiceURL + "GetMachineById", content);

                if (response.IsSuccessStatusCode)
                {
                    var machine = JsonConvert.DeserializeObject<MachineVm>(await response.Content.ReadAsStringAsync());

                    // Only a non-null machine replaces the current one, so a missing machine never
                    // clears an already loaded one.
                    if (machine != null)
                    {
                        _objCurrentMachine = machine;

                        if (CurrentMachineLoaded != null)
                        {
                            CurrentMachineLoaded();
                        }
                    }
                    else
                    {
                        ShowMessage(true, Resources.MachineNotFound);
                    }
                }
            }
            catch (System.Exception ex)
            {
                ShowMessage(false, Resources.ServiceError + ": " + ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""));
            }
        }

        /// <summary>
        /// Fetches the list of selectable machines from the `GetCalculators` endpoint and passes it
        /// unchanged to `MachinesFound`. It does not change `_objCurrentMachine`.
        /// </summary>
        public async void loadMachines()
        {
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(new JObject(
                )), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                response = await client.PostAsync(Settings.ServiceURL + "GetCalculators", content);

                if (response.IsSuccessStatusCode)
                {
                    var res = JsonConvert.DeserializeObject<List<MachineVm>>(await response.Content.ReadAsStringAsync());

                    if (MachinesFound != null)
                    {
                        MachinesFound(res);
                    }
                }
            }
            catch (System.Exception ex)
            {
                ShowMessage(false, Resources.ServiceError + ": " + ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""));
            }
        }

        #endregion

        #region Info-tags

        /// <summary>
        /// Tests general internet access by checking whether a fixed public host is reachable
        /// within 10 000 ms. The result goes to `InternetStatusMessage` with the error flag set on
        /// failure.
        /// </summary>
        public async void GetInternetConnectionStatus()
        {
            if (await CrossConnectivity.Current.IsReachable("www.google.com", 10000))
            {
                if (InternetStatusMessage != null)
                {
                    InternetStatusMessage(false, Resources.SuccessfulConnection);
                }
            }
            else
            {
                if (InternetStatusMessage != null)
                {
                    InternetStatusMessage(true, Resources.ConnectionFailure);
                }
            }
        }

        /// <summary>
        /// Checks whether the host part of the service URL is reachable within 10 seconds and
        /// reports the result through `PingSqlServerMessage`. If no host can be extracted, it
        /// reports a connection failure without trying.
        /// </summary>
        public async void PingSQLServer()
        {
            bool serverIsReachable = false;
            string strServiceurl = Settings.ServiceURL;

            string[] strServiceURLSplit = strServiceurl.Split(new[] { "//", ":" }, StringSplitOptions.RemoveEmptyEntries);
            // A URL that yields fewer than two pieces gives no host, and the reachability call is
            // skipped.
            string strServiceURI = strServiceURLSplit.Length > 1 ? strServiceURLSplit[1] : null;

            if (strServiceURI != null)
            {
                serverIsReachable = await CrossConnectivity.Current.IsReachable(strServiceURI, 10000);
            }

            if (serverIsReachable == true)
            {
                if (PingSqlServerMessage != null)
                {
                    PingSqlServerMessage(false, Resources.SuccessfulConnection);
                }
            }
            else
            {
                if (PingSqlServerMessage != null)
                {
                    PingSqlServerMessage(true, Resources.ConnectionFailure);
                }
            }
        }

        /// <summary>
        /// Reads the platform network-access state and sends its numeric value with a localised
        /// description. If reading it throws, 0 is sent with the generic error text.
        /// </summary>
        public void GetWifiConnectionStatus()
        {
            bool msgHandeled = false;
            try
            {
                NetworkAccess networkAccess = Connectivity.NetworkAccess;
                string strWifiStatusDescription = "";
                // The number sent is the enum value cast to int, so subscribers get the raw
                // `NetworkAccess` value next to the text. A value not matched below keeps an empty
                // description.
                int wifiStatus = (int)networkAccess;
                if (networkAccess == NetworkAccess.Unknown)
                {
                    strWifiStatusDescription = Resources.UnknownConnectionStatus;
                }
                else if (networkAccess == NetworkAccess.None)
                {
                    strWifiStatusDescription = Resources.NoInternetOrWiFiAccess;
                }
                else if (networkAccess == NetworkAccess.Local)
                {
                    strWifiStatusDescription = Resources.ConnectedToWiFiNoInternetAccess;
                }
                else if (networkAccess == NetworkAccess.ConstrainedInternet)
                {
                    strWifiStatusDescription = Resources.PleaseSignIntoConnectedWiFi;
                }
                else if (networkAccess == NetworkAccess.Internet)
                {
                    strWifiStatusDescription = Resources.ConnectedToInternet;
                }

                if (WifiStatusMessage != null)
                {
                    WifiStatusMessage(wifiStatus, strWifiStatusDescription);
                    msgHandeled = true;
                }

            }
            catch (System.Exception)
            {
                if (WifiStatusMessage != null)
                {
                    WifiStatusMessage(0, Resources.Error);
                    msgHandeled = true;
                }
            }

            if (msgHandeled == false)
            {
                if (WifiStatusMessage != null)
                {
                    WifiStatusMessage(0, Resources.Error);
                }
            }

        }


        /// <summary>
        /// Asks `GetSysInfo` for the `Version` key and reports it through `ServiceVersionMessage`.
        /// An exception reports the error text, and a non-success status is caught by the flag
        /// check after the try and reported as a plain service error.
        /// </summary>
        public async void GetServiceVersionNumber()
        {
            bool blnServiceMessageHandled = false;
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(new JObject(
                        new JProperty("strKey", "Version")
                )), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                // `GetSysInfo` is the same endpoint used for the server time and other keys; only
                // the `strKey` value selects what comes back.
                response = await client.PostAsync(Settings.ServiceURL + "GetSysInfo", content);
                string strVersionInfo = "";

                if (response.IsSuccessStatusCode)
                {
                    strVersionInfo = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());
                    if (ServiceVersionMessage != null)
                    {
                        ServiceVersionMessage(false, strVersionInfo);
                    }

                    blnServiceMessageHandled = true;
                }
            }
            catch (System.Exception ex)
            {
                if (ServiceVersionMessage != null)
                {
                    ServiceVersionMessage(true, Resources.ServiceError + ": " + ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""));
                }

                blnServiceMessageHandled = true;
            }

            // This branch covers the case where the request completed but the status was not a
            // success, so the UI still gets an error entry.
            if (blnServiceMessageHandled == false)
            {
                if (ServiceVersionMessage != null)
                {
                    ServiceVersionMessage(true, Resources.ServiceError);
                }
            }

        }

        /// <summary>
        /// Uses a successful `GetSysInfo` call as the service connection test and keeps the
        /// returned value in `_strConsignmentPartner`. As in `GetServiceVersionNumber`, a
        /// non-success status falls through to a plain service error report.
        /// </summary>
        public async void GetServiceConnectionStatus()
        {
            bool blnServiceStatusMessagehandled = false;
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(new JObject(
                        new JProperty("strKey", "KommissionsPartnerId")
                )), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                response = await client.PostAsync(Settings.ServiceURL + "GetSysInfo", content);
                if (response.IsSuccessStatusCode)
                {
                    // The stored partner text is replaced only on success. On failure it keeps its
                    // earlier value or the initial not-found text.
                    _strConsignmentPartner = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());
                    if (ServiceStatusMessage != null)
                    {
                        ServiceStatusMessage(false, Resources.SuccessfulConnection);
                    }

                    blnServiceStatusMessagehandled = true;
                }
            }
            catch (System.Exception ex)
            {
                if (ServiceStatusMessage != null)
                {
                    ServiceStatusMessage(true, Resources.ServiceError + ": " + ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""));
                }

                blnServiceStatusMessagehandled = true;
            }

            if (blnServiceStatusMessagehandled == false)
            {
                if (ServiceStatusMessage != null)
                {
                    ServiceStatusMessage(true, Resources.ServiceError);
                }
            }
        }

        /// <summary>
        /// Collects licence number, status, expiry date and days left for the info screen. Every
        /// field starts as a service error with its error flag set, and each flag is cleared only
        /// once its value has been read. `LicenceInfoMessage` is raised exactly once at the end,
        /// whether the calls succeeded, failed or threw.
        /// </summary>
        public async void GetLicenceInfo()
        {
            string strLicenceNumber = Resources.ServiceError;
            string strLicenceStatus = Resources.ServiceError;
            string strLicenceExpiryDate = Resources.ServiceError;
            string strLicenceTimeLeft = Resources.ServiceError;

            bool blnLicenceNumberError = true;
            bool blnLicenceStatusError = true;
            bool blnLicenceDateError = true;
            bool blnTimeLeftError = true;

            // Stays at its minimum value unless a full 26-character reply is decoded.
            DateTime dtExpiryDate = DateTime.MinValue;

            bool blnIsAvailable = false;
            bool blnIsExpired = true;

            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(new JObject(
                        new JProperty("strKey", "DateTimeFormatted")
                )), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                response = await client.PostAsync(Settings.ServiceURL + "GetSysInfo", content);
                string strServerDateTime = "";

                if (response.IsSuccessStatusCode)
                {
                    strServerDateTime = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());
                }

                UTF8Encoding objEncoding = new UTF8Encoding();
                // The plaintext is the device id padded to 40 characters, then 30 spaces, then the
                // server time text, then the two-digit ident, so its width before the time text is
                // fixed at 70 characters.
                string strDecrypted = FillString(CurrentDevice, 40, ' ');
                strDecrypted += FillString("", 30, ' ');
                strDecrypted += strServerDateTime;

                // Uses the same ident and layout as `checkLicence`; only the endpoint differs
                // (`ValidateLicenseAllInfo`).
                strDecrypted += _intLicenceIdent.ToString("00");

                // The whole plaintext is byte-shifted and Base64-encoded by `easyEnCrypt`, and the
                // reply is undone with `easyDeCrypt`, which is its inverse.
                strDecrypted = easyEnCrypt(strDecrypted);

                content = new StringContent(JsonConvert.SerializeObject(new JObject(
                        new JProperty("strKey", strDecrypted)
                )), System.Text.Encoding.UTF8, "application/json");
                response = null;
                response = await client.PostAsync(Settings.ServiceURL + "ValidateLicenseAllInfo", content);

                string strResult = "";
                if (response.IsSuccessStatusCode)
                {
                    strResult = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());

                    strResult = easyDeCrypt(strResult);

                    // A decoded reply is 26 characters: 14 for a timestamp, 1 availability flag, 8
                    // for the expiry date and 3 for the licence number. Any other length,
                    // including the empty string from a failed decode, leaves every field in its
                    // error state.
                    if(strResult != null && strResult.Length == 26)
                    {
                        string strFullDateFormat = "yyyyMMddHHmmss";
                        // The timestamp is parsed so malformed replies throw into the catch. Its
                        // value is not used further in this method.
                        DateTime serverDate = DateTime.ParseExact(strResult.Substring(0, 14), strFullDateFormat, null);

                        // Characters 23 to 25 hold the licence number, and its error flag is
                        // cleared at once, before the date checks.
                        strLicenceNumber = strResult.Substring(23, 3);

                        blnLicenceNumberError = false;

                        // A `1` at index 14 means available; any other character means
                        // unavailable.
                        blnIsAvailable = (strResult.Substring(14, 1) == "1" ? true : false);

                        string strDateOnly = "yyyyMMdd";
                        // Characters 15 to 22 hold the expiry date as `yyyyMMdd`, and it is shown
                        // in the device's short date format.
                        string strExpiryDate = strResult.Substring(15, 8);

                        dtExpiryDate = DateTime.ParseExact(strExpiryDate, strDateOnly, null);

                        strLicenceExpiryDate = dtExpiryDate.ToShortDateString();

                        content = new StringContent(JsonConvert.SerializeObject(new JObject(
                                new JProperty("strKey", "DateTimeFormatted")
                        )), System.Text.Encoding.UTF8, "application/json");
                        response = null;
                        response = await client.PostAsync(Settings.ServiceURL + "GetSysInfo", content);
                        string strDateTimeNow = "";

                        if (response.IsSuccessStatusCode)
                        {
                            strDateTimeNow = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());

                            DateTime? dtServerNow = null;

                            // The server time is parsed only when at least 14 characters came
                            // back. Otherwise days left stays an error and the licence counts as
                            // expired.
                            if (strDateTimeNow.Length >= strFullDateFormat.Length)
                            {
                                dtServerNow = DateTime.ParseExact(strDateTimeNow, strFullDateFormat, null);
                            }

                            if (dtServerNow != null)
                            {
                                // Days left are measured against the server clock, not the device
                                // clock, so changing the device time has no effect.
                                TimeSpan diff = dtExpiryDate - (DateTime)dtServerNow;
                                double dblVal = diff.TotalDays;

                                // More than 365 days left is shown as a fixed text instead of a
                                // number.
                                if (dblVal > 365)
                                {
                                    strLicenceTimeLeft = Resources.MoreThanOneYear;
                                }
                                else
                                {
                                    // Subtracting the remainder of division by 1 drops the
                                    // fraction toward zero. Example: 12.7 gives 12, and -3.4 gives
                                    // -3.
                                    strLicenceTimeLeft = ((dblVal - (dblVal % 1)).ToString());
                                }

                                // Only a positive remainder clears the expiry and days-left error
                                // flags. At 0 or below the number is still shown but flagged as an
                                // error.
                                if (dblVal > 0)
                                {
                                    blnIsExpired = false;
                                    blnTimeLeftError = false;
                                    blnLicenceDateError = false;
                                }
                                else
                                {
                                    blnIsExpired = true;
                                }
                            }
                        }

                        // Availability and expiry together choose one of four status texts, and
                        // only available plus not expired clears the status error flag.
                        if ((blnIsAvailable == true) && blnIsExpired == true)
                        {
                            strLicenceStatus = Resources.Expired;
                        }
                        else if ((blnIsAvailable == true) && blnIsExpired == false)
                        {
                            strLicenceStatus = Resources.Valid;
                            blnLicenceStatusError = false;
                        }
                        else if ((blnIsAvailable == false) && blnIsExpired == true)
                        {
                            strLicenceStatus = Resources.UnavailableAndExpired;
                        }
                        else if ((blnIsAvailable == false) && blnIsExpired == false)
                        {
                            strLicenceStatus = Resources.LicenceUnavailable;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ShowMessage(true, Resources.ServiceError + ": " + ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""));
            }

            // Raised after the catch, so even after an exception the UI receives the current mix
            // of filled and error fields.
            if (LicenceInfoMessage != null)
            {
                LicenceInfoMessage(blnLicenceNumberError, strLicenceNumber, blnLicenceStatusError, strLicenceStatus, blnLicenceDateError, strLicenceExpiryDate, blnTimeLeftError, strLicenceTimeLeft);
            }
        }

        public string GetDeviceName()
        {
            return CurrentDevice;
        }

        public string GetMinimumServiceVersion()
        {
            return Settings.MinServiceVersion;
        }
        #endregion

        #region Stop-Reasons

        /// <summary>
        /// Replaces the stop-reason list with the service's list and raises `StopReasonsFound`.
        /// After an exception it waits 5 seconds and raises the event anyway, so listeners continue
        /// with the list they already had.
        /// </summary>
        public async void LoadStopReasons()
        {
            try
            {
                List<StopReasonVm> objStops = new List<StopReasonVm>();

                var content = new StringContent(JsonConvert.SerializeObject(new JObject(
                )), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                response = await client.PostAsync(Settings.ServiceURL + "GetStopReasonsByMachineEnum", content);

                if (response.IsSuccessStatusCode)
                {
                    objStops = JsonConvert.DeserializeObject<List<StopReasonVm>>(await response.Content.ReadAsStringAsync());
                    // The list is replaced, not merged, so every selection flag on the old reasons
                    // is lost and `_objCurrentStopReason` may point to an object no longer in the
                    // list.
                    _objStopReasons = objStops;

                    if (StopReasonsFound != null)
                    {
                        StopReasonsFound();
                    }
                }
            }
            catch (System.Exception ex)
            {
                ShowMessage(true, Resources.ServiceError + ": " + ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""));
                // The delay gives the error message time to stay on screen before listeners react
                // to the event.
                await Task.Delay(5000);
                if (StopReasonsFound != null)
                {
                    StopReasonsFound();
                }
            }
        }

        /// <summary>
        /// Creates or updates the current stop instance on the service, depending on
        /// `_intCurrentStopInstanceId`. It also sends the chosen reason (0 when none), whether the
        /// timer triggered it and the session. The returned id is stored so the next call updates
        /// the same instance.
        /// </summary>
        public async void UpdateStopInstance(bool blnTimerExpired)
        {
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(new JObject(
                        new JProperty("intStopId", _intCurrentStopInstanceId),
                        new JProperty("intStopReasonId", (_objCurrentStopReason != null ? _objCurrentStopReason.Id : 0)),
                        new JProperty("blnAutomatic", blnTimerExpired),
                        new JProperty("intSessionId", _intSessionId)
                )), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                response = await client.PostAsync(Settings.ServiceURL + "UpdateStopInstance", content);

                if (response.IsSuccessStatusCode)
                {
                    var res = JsonConvert.DeserializeObject<Int32>(await response.Content.ReadAsStringAsync());
                    // Storing the returned id is what links later updates to this stop. A reply of
                    // 0 means the next call starts a new one.
                    _intCurrentStopInstanceId = res;
                }
            }
            catch (System.Exception ex)
            {
                ShowMessage(true, Resources.ServiceError + ": " + ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""));
            }
        }

        /// <summary>
        /// Only zeroes the stop instance id, so the next `UpdateStopInstance` starts a new instance
        /// while the selected reason stays.
        /// </summary>
        public void ResetForNewStopInstance(bool blnTimerExpired)
        {
            _intCurrentStopInstanceId = 0;
        }

        /// <summary>
        /// Zeroes the instance id and also deselects every reason and clears
        /// `_objCurrentStopReason`, unlike `ResetForNewStopInstance`.
        /// </summary>
        public void ClearStopInstance()
        {
            _intCurrentStopInstanceId = 0;
            DeselectAllStopReasons();
        }

        /// <summary>
        /// Checks whether the number after the first four characters matches a loaded stop reason's
        /// Id. Example: `XXXX12` looks for Id 12. Barcodes of four characters or fewer always give
        /// false.
        /// </summary>
        public bool StopReasonBarcodeExists(string strBarcode)
        {
            bool blnStopReasonExists = false;

            int intLength = strBarcode.Length;
            
            int intSearch = 0;

            StopReasonVm objSearched = null;
           
            if (intLength > 4)
            {
                // A non-numeric tail leaves `intSearch` at 0, so it matches a reason only if one
                // has Id 0.
                int.TryParse(strBarcode.Substring(4, strBarcode.Length - 4), out intSearch);
                for (int s  = 0 ; s < _objStopReasons.Count; s++)
                {
                    if (_objStopReasons[s].Id == intSearch)
                    {
                        objSearched = _objStopReasons[s];
                        // Setting the index to the count ends the loop after the first match.
                        s = _objStopReasons.Count;//break
                    }
                }

                if (objSearched != null)
                {
                    blnStopReasonExists = true;
                }
            }

            return blnStopReasonExists;
        }

        /// <summary>
        /// True only when exactly one reason is selected. Zero or two or more give false.
        /// </summary>
        public bool StopReasonOnlyOneSelected()
        {
            bool blnOnlyOneSelected = false;

            int intSelectCount = 0;

            for (int r = 0; r < _objStopReasons.Count; r++)
            {
                if(_objStopReasons[r].IsSelected == true)
                {
                    intSelectCount ++;
                }
            }

            if (intSelectCount == 1)
            {
                blnOnlyOneSelected = true;
            }

            return blnOnlyOneSelected;
        }

        /// <summary>
        /// Returns the first selected reason in list order, or null when none is selected.
        /// </summary>
        public StopReasonVm StopReasonSingleSelected()
        {
            StopReasonVm objStopReasonSelected = null;

            for (int s = 0; s < _objStopReasons.Count; s++)
            {
                if (_objStopReasons[s].IsSelected == true)
                {
                    objStopReasonSelected = _objStopReasons[s];
                    s = _objStopReasons.Count;
                }
            }

            return objStopReasonSelected;
        }

        /// <summary>
        /// Same number parsing as `StopReasonBarcodeExists` but without the length check: the
        /// barcode must have at least four characters, or `Substring` throws. A non-numeric tail
        /// looks for Id 0, and no match returns null.
        /// </summary>
        public StopReasonVm StopReasonBarcodeReturn(string strBarcode)
        {
            int intScannedBarcode = 0;

            int.TryParse(strBarcode.Substring(4, strBarcode.Length - 4), out intScannedBarcode);

            
            return _objStopReasons.Where(o => o.Id == intScannedBarcode).FirstOrDefault();
        }

        /// <summary>
        /// Also clears `_objCurrentStopReason`, so after this call `UpdateStopInstance` sends
        /// reason Id 0.
        /// </summary>
        public void DeselectAllStopReasons()
        {
            _objCurrentStopReason = null;
            if(_objStopReasons != null && _objStopReasons.Count > 0)
            {
                foreach (StopReasonVm s in _objStopReasons)
                {
                    s.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Keeps at most one reason selected: it clears every flag, then marks the given reason and
        /// makes it current. Null just clears the selection. The reason is marked even if it is not
        /// in `_objStopReasons`.
        /// </summary>
        public void SelectedStopReason(StopReasonVm objStopReason)
        {
            if (objStopReason != null)
            {
                DeselectAllStopReasons();
                objStopReason.IsSelected = true;
                _objCurrentStopReason = objStopReason;
                return;
            }
            else if (objStopReason == null)
            {
                DeselectAllStopReasons();
            }
        }

        /// <summary>
        /// True when at least one reason carries the selected flag; it does not check that only one
        /// does.
        /// </summary>
        public bool IsStopReasonSelected()
        {
            bool blnStopReasonSelected = false;

            if (_objStopReasons != null)
            {
                if (_objStopReasons.Where(o => o.IsSelected == true).Count() >= 1)
                {
                    blnStopReasonSelected = true;
                }
            }

            return blnStopReasonSelected;
        }

        #endregion

        #region Log-File
        /// <summary>
        /// Writes the given lines to a text file named from the app name and test time, then opens
        /// the platform share dialog with it. Platform services are looked up through
        /// `DependencyService`, so `IFileMgr` and `IShare` must be registered.
        /// </summary>
        public async void ShareAppInfo(List<string> strInfo, DateTime dtTestTime)
        {
            try
            {
                //Develop prefix for filename
                string strShareFileName = "";
                // Both name parts go through `Tools.NormaliseForFileName`, and the timestamp uses
                // `yyyyMMddHHmmss` so each test time gets its own name.
                strShareFileName += Tools.NormaliseForFileName("Tp" + Resources.AppName + "_");
                strShareFileName += Tools.NormaliseForFileName(dtTestTime.ToString("yyyyMMddHHmmss")) + ".txt";

                // Old `.txt` files are deleted from the share folder first, so only the file
                // written now is left there.
                DependencyService.Get<IFileMgr>().DeleteFilesInShareFolder(".txt");

                string strFile = DependencyService.Get<IFileMgr>().SaveFileToShareFolder(strInfo, strShareFileName);

                List<string> filesToShare = new List<string>();
                filesToShare.Add(strFile);

                if (filesToShare.Count > 0)
                {
                    // The share dialog uses the same localised text for title and subject.
                    await DependencyService.Get<IShare>().Show(Resources.Share, Resources.Share, filesToShare);
                }
            }
            catch (System.Exception err)
            {
                ShowMessage(true, err.Message);
            }
        }

        #endregion

        #region Users (Team)

        /// <summary>
        /// Merges the service's user list into `_objUsers` by Id instead of replacing it, so
        /// existing users keep their leader and member flags. Users missing from the reply are
        /// removed. If no leader is left afterwards, every flag is cleared.
        /// </summary>
        public async void loadUsers()
        {
            try
            {
                List <UserVm> objUsers = new List<UserVm>();

                var content = new StringContent(JsonConvert.SerializeObject(new JObject(
                )), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                response = await client.PostAsync(Settings.ServiceURL + "GetUsers", content);

                if (response.IsSuccessStatusCode)
                {
                    objUsers = JsonConvert.DeserializeObject<List<UserVm>>(await response.Content.ReadAsStringAsync());

                    if(_objUsers == null)
                    {
                        _objUsers = new List<UserVm>();
                    }

                    // Every existing user is first marked unsynchronized; only those found in the
                    // reply are marked again, which is what the later removal relies on.
                    foreach (UserVm objExMember in _objUsers)
                    {
                        objExMember.IsSynchronized = false;
                    }

                    // Matching by Id keeps the same `UserVm` objects, so bound views and team
                    // flags survive a reload.
                    foreach (UserVm objUser in objUsers)
                    {
                        var objExMember = _objUsers.Where(o => o.Id == objUser.Id).FirstOrDefault();
                        if (objExMember != null)
                        {
                            // Only login and long name are taken from the service; team flags stay
                            // local.
                            objExMember.Login = objUser.Login;
                            objExMember.LongName = objUser.LongName;
                            objExMember.IsSynchronized = true;
                        }
                        else
                        {
                            // New users join with no team role.
                            UserVm objNewMember = new UserVm();
                            objNewMember.Id = objUser.Id;
                            objNewMember.Login = objUser.Login;
                            objNewMember.LongName = objUser.LongName;
                            objNewMember.IsLeader = false;
                            objNewMember.IsMember = false;
                            objNewMember.IsSynchronized = true;
                            _objUsers.Add(objNewMember);
                        }
                    }

                    //Cleanup removed users
                    _objUsers.RemoveAll(o => o.IsSynchronized == false);

                    //Check if a leader is chosen
                    if (checkTeam() == false)
                    {
                        // A team without a leader is reset as a whole, so no members are left
                        // without a leader.
                        foreach (UserVm m in _objUsers)
                        {
                            m.IsLeader = false;
                            m.IsMember = false;
                        }
                    }
                }

                // Raised whenever no exception occurs, even when the status was not a success and
                // the list was left unchanged.
                if (UserLoaded != null)
                {
                    UserLoaded();
                }
            }
            catch (System.Exception ex)
            {
                ShowMessage(false, Resources.ServiceError + ": " + ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""));
            }
        }

        /// <summary>
        /// A team exists when at least one user is a leader; members alone do not count.
        /// </summary>
        private bool checkTeam()
        {
            bool blnTeamAvailable = false;
            if (_objUsers != null )
            {
                if(_objUsers.Where(o => o.IsLeader == true).Count() >= 1)
                {
                    blnTeamAvailable = true;
                }
            }

            return blnTeamAvailable;
        }

        public bool IsCurrentTeamAvailable()
        {
            return checkTeam();
        }

        /// <summary>
        /// A machine counts as loaded only with a non-zero Id, so a `MachineVm` with Id 0 is
        /// treated like none.
        /// </summary>
        public bool IsCurrentMachineAvailable()
        {
            return (_objCurrentMachine != null ? _objCurrentMachine.Id : 0) != 0;
        }

        /// <summary>
        /// Returns the machine's own control flag, or false when no machine is loaded.
        /// </summary>
        public bool IsMachineControlled()
        {
            if (_objCurrentMachine == null)
            {
                return false;
            }
            else
            {
                return _objCurrentMachine.MachineControlEnabled;
            }
        }

        /// <summary>
        /// A session exists while the id from `LoginSession` is non-zero. `LogoutSession` sets it
        /// back to 0.
        /// </summary>
        public bool IsSessionAvailable()
        {
            return _intSessionId != 0;
        }

        /// <summary>
        /// Clears every leader and member flag without reloading users.
        /// </summary>
        public void resetTeam()
        {
            if (_objUsers != null)
            {
                foreach (UserVm m in _objUsers)
                {
                    m.IsMember = false;
                    m.IsLeader = false;
                }
            }
        }

        /// <summary>
        /// Cycles a user's team role on each click. Clicking the leader dissolves the whole team.
        /// Clicking a member removes it and makes it leader if no leader exists. Clicking anyone
        /// else makes them leader if none exists, otherwise a member. Example: first click on A
        /// makes A leader, then a click on B makes B a member.
        /// </summary>
        public void UserClicked(UserVm objUser)
        {
            if (objUser != null)
            {
                if (_objUsers != null)
                {
                    var objClicked = _objUsers.Where(o => o.Id == objUser.Id).FirstOrDefault();
                    if (objClicked != null)
                    {
                        // Clearing everyone when the leader is clicked keeps the rule that members
                        // never stay without a leader.
                        if (objClicked.IsLeader == true)
                        {
                            //Unselect team
                            foreach (UserVm m in _objUsers)
                            {
                                m.IsMember = false;
                                m.IsLeader = false;
                            }
                        }
                        else if(objClicked.IsMember == true)
                        {
                            // After removing the membership, a team with no leader gets this user
                            // as leader, so the click never leaves members without a leader.
                            objClicked.IsMember = false;
                            if (_objUsers.Where(o => o.IsLeader == true).FirstOrDefault() == null)
                            {
                                objClicked.IsLeader = true;
                            }
                        }
                        else//IsMember == false and not IsLeader
                        {
                            // The first user picked becomes leader and every later pick becomes a
                            // member.
                            if (_objUsers.Where(o => o.IsLeader == true).FirstOrDefault() == null)
                            {
                                objClicked.IsLeader = true;
                            }
                            else
                            {
                                objClicked.IsMember = true;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Shifts

        /// <summary>
        /// Builds three fixed shifts numbered 1 to 3 with the first selected, but only when the
        /// list is null or empty, so later calls keep the user's choice.
        /// </summary>
        public void loadShifts()
        {
            // Runs only when the list is missing or empty, so a selection already made is not
            // lost.
            if (_objShifts == null || _objShifts.Count == 0)
            {
                _objShifts = new List<ShiftVm>();
                ShiftVm objFirstShift = new ShiftVm();
                objFirstShift.No = 1;
                objFirstShift.Shift = Resources.Shift + " I";
                objFirstShift.IsSelected = true;
                _objShifts.Add(objFirstShift);

                ShiftVm objSecondShift = new ShiftVm();
                objSecondShift.No = 2;
                objSecondShift.Shift = Resources.Shift + " II";
                objSecondShift.IsSelected = false;
                _objShifts.Add(objSecondShift);

                ShiftVm objThirdShift = new ShiftVm();
                objThirdShift.No = 3;
                objThirdShift.Shift = Resources.Shift + " III";
                objThirdShift.IsSelected = false;
                _objShifts.Add(objThirdShift);
            }
        }

        /// <summary>
        /// Works like radio buttons: clicking an unselected shift selects it alone. Clicking the
        /// selected one does nothing, so one shift always stays selected.
        /// </summary>
        public void ShiftClicked(ShiftVm objShift)
        {
            if (objShift != null)
            {
                if (_objShifts != null)
                {
                    var objClicked = _objShifts.Where(o => o.No == objShift.No).FirstOrDefault();
                    if (objClicked != null)
                    {
                        // Matching is by shift number, so a different `ShiftVm` object with the
                        // same number selects the stored one.
                        if(objClicked.IsSelected == false)
                        {
                            foreach (ShiftVm objS in _objShifts)
                            {
                                objS.IsSelected = false;
                            }

                            objClicked.IsSelected = true;
                        }
                    }
                }
            }
        }
        #endregion


        #endregion
        #region Interface functions
        /// <summary>
        /// Builds a one-line team summary: the selected shift, the leader logins, then member
        /// logins in brackets. Example: `Shift I: u1 (u2,u3)`. Each part is left out when empty.
        /// </summary>
        public string InfoText
        {
            get
            {
                string strValue = "";
                if (_objShifts != null)
                {
                    var selected = _objShifts.Where(o => o.IsSelected == true).FirstOrDefault();

                    if (selected != null)
                    {
                        strValue += selected.Shift + ": ";
                    }
                }

                if( _objUsers != null)
                {
                    //Leader
                    var leaders = _objUsers.Where(o => o.IsLeader == true).ToList();
                    // Each login is followed by a comma and the last comma is cut off, so two
                    // leaders read `u1,u4`.
                    if(leaders != null && leaders.Count > 0)
                    {
                        foreach (UserVm l in leaders)
                        {
                            strValue += l.Login + ",";
                        }
                        // Removes the trailing comma added by the loop.
                        strValue = strValue.Substring(0, strValue.Length - 1);
                    }
                }

                if (_objUsers != null)
                {
                    //Members
                    var members = _objUsers.Where(o => o.IsMember == true).ToList();
                    // Members use the same comma trimming inside the brackets.
                    if (members != null && members.Count > 0)
                    {
                        strValue += " (";
                        foreach (UserVm m in members)
                        {
                            strValue += m.Login + ",";
                        }
                        strValue = strValue.Substring(0, strValue.Length - 1);
                        strValue += ")";
                    }
                }

                return strValue;
            }
        }

        #region Login/Logout-Session

        /// <summary>
        /// Opens a session for the current machine, team and shift. It sends nothing unless a
        /// machine and a leader exist. A non-zero session id from the service is stored and
        /// `LoginSuccessful` is raised; a zero id is stored but raises nothing.
        /// </summary>
        public async void LoginSession()
        {
            try
            {
                // Both checks must hold; otherwise the method returns silently with no message.
                if (IsCurrentMachineAvailable() == true && IsCurrentTeamAvailable() == true)
                {
                    JObject o = new JObject();
                    UserVm objLeader = _objUsers.Where(D => D.IsLeader == true).FirstOrDefault();
                    List<UserVm> objMembers = _objUsers.Where(D => D.IsMember == true).ToList<UserVm>();
                    ShiftVm objShift = _objShifts.Where(D => D.IsSelected == true).FirstOrDefault();

                    o["intUserId"] = (objLeader != null ? objLeader.Id : 0);
                    // Member ids are joined with semicolons, for example `5;9`. No members gives
                    // an empty string.
                    o["strMemberIds"] = (objMembers != null ? string.Join(";", objMembers.Select(D => D.Id.ToString()).ToList<string>()) : "");

                    o["intMachineId"] = (_objCurrentMachine != null ? _objCurrentMachine.Id : 0);
                    o["intShiftNo"] = (objShift != null ? objShift.No : 0);

                    var content = new StringContent(JsonConvert.SerializeObject(o), System.Text.Encoding.UTF8, "application/json");
                    HttpResponseMessage response = null;
                    response = await client.PostAsync(Settings.ServiceURL + "LoginTeamForSession", content);

                    if (response.IsSuccessStatusCode)
                    {
                        // The session id is stored even when it is 0, which leaves
                        // `IsSessionAvailable` false.
                        _intSessionId = JsonConvert.DeserializeObject<int>(await response.Content.ReadAsStringAsync());

                        if (_intSessionId != 0)
                        {
                            if(LoginSuccessful != null)
                            {
                                LoginSuccessful();
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ShowMessage(false, Resources.ServiceError + ": " + ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""));
            }
        }

        /// <summary>
        /// Ends the current session on the service. The local id is cleared and `LogoutSuccessful`
        /// raised only when the service answers `true`, so a refused logout keeps the session.
        /// </summary>
        public async void LogoutSession()
        {
            try
            {
                if (IsSessionAvailable() == true)
                {
                    JObject o = new JObject();

                    o["intSessionId"] = _intSessionId;

                    var content = new StringContent(JsonConvert.SerializeObject(o), System.Text.Encoding.UTF8, "application/json");
                    HttpResponseMessage response = null;
                    response = await client.PostAsync(Settings.ServiceURL + "LogoutForSession", content);

                    if (response.IsSuccessStatusCode)
                    {
                        // The reply body is a JSON boolean telling whether the service closed the
                        // session.
                        var blnLogout = JsonConvert.DeserializeObject<bool>(await response.Content.ReadAsStringAsync());

                        if (blnLogout == true)
                        {
                            _intSessionId = 0;
                            if (LogoutSuccessful != null)
                            {
                                LogoutSuccessful();
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ShowMessage(false, Resources.ServiceError + ": " + ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""));
            }
        }
        #endregion

        #endregion

        #region Licence-functions
        /// <summary>
        /// Fetches the server time and sends an encoded device/time key to `ValidateLicense`. It
        /// decodes the 15-character reply and fetches the server time again. Whatever happens, the
        /// result ends in `HasLicence`, so `LicenceIsValid` always fires.
        /// </summary>
        public async void checkLicence()
        {
            bool blnIsValid = false;

            // The wait text is shown at once and is cleared later by the GUI timer or replaced by
            // the result message.
            ShowMessage(false, Resources.PleaseWaitCheckingLicence);

            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(new JObject(
                        new JProperty("strKey", "DateTimeFormatted")
                )), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                response = await client.PostAsync(Settings.ServiceURL + "GetSysInfo", content);
                string strResult = "";

                if (response.IsSuccessStatusCode)
                {
                    strResult = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());
                }

                UTF8Encoding objEncoding = new UTF8Encoding();
                // Same 70-character prefix, server time and two-digit ident as in
                // `GetLicenceInfo`.
                string strDecrypted = FillString(CurrentDevice, 40, ' ');
                strDecrypted += FillString("", 30, ' ');
                strDecrypted += strResult;

                strDecrypted += _intLicenceIdent.ToString("00");

                strDecrypted = easyEnCrypt(strDecrypted);

                content = new StringContent(JsonConvert.SerializeObject(new JObject(
                        new JProperty("strKey", strDecrypted)
                )), System.Text.Encoding.UTF8, "application/json");
                response = null;
                response = await client.PostAsync(Settings.ServiceURL + "ValidateLicense", content);

                strResult = "";
                if (response.IsSuccessStatusCode)
                {
                    strResult = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());
                }

                strResult = easyDeCrypt(strResult);
                // The reply is a 14-digit timestamp plus one flag character. Any other length,
                // including an empty reply, leaves the licence invalid.
                if (strResult.Length == 15)
                {
                    blnIsValid = (strResult.Substring(14, 1) == "1" ? true : false);

                    string formatString = "yyyyMMddHHmmss";

                    string value = strResult.Substring(0, 14);
                    // The licence timestamp is parsed so it can be compared with a fresh server
                    // time below.
                    DateTime objDT = DateTime.ParseExact(value, formatString, null);

                    content = new StringContent(JsonConvert.SerializeObject(new JObject(
                            new JProperty("strKey", "DateTimeFormatted")
                    )), System.Text.Encoding.UTF8, "application/json");
                    response = null;
                    response = await client.PostAsync(Settings.ServiceURL + "GetSysInfo", content);
                    string strDateTimeNow = "";

                    if (response.IsSuccessStatusCode)
                    {
                        strDateTimeNow = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());
                    }

                    // This time is not length-checked. An empty or short reply makes `ParseExact`
                    // throw, which is caught and leaves the licence invalid.
                    DateTime dtDateTimeNow = DateTime.ParseExact(strDateTimeNow, formatString, null);

                    // Check if valid time (within 2 minutes) to avoid easy clock update outside of the app
                    if ((blnIsValid == true) && (objDT.AddMinutes(2) > dtDateTimeNow))
                    {
                        blnIsValid = true;
                    }
                    else
                    {
                        blnIsValid = false;
                    }
                }

                if (blnIsValid == false)
                {
                    ShowMessage(false, Resources.LicenceNotValid);
                }
            }
            catch (System.Exception ex)
            {
                ShowMessage(false, Resources.ServiceError + ": " + ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""));
            }

            // Set after the catch, so an exception still publishes an invalid licence.
            HasLicence = blnIsValid;
        }
        #endregion

        #region Helper functions

        /// <summary>
        /// The device id, cut to 40 characters and upper-cased, which fits the 40-character field
        /// that `FillString` pads in the licence key.
        /// </summary>
        private string CurrentDevice
        {
            get
            {
                string currentDevice = "unknown";
                currentDevice = CrossDeviceInfo.Current.Id;

                if(currentDevice.Length > 40)
                {
                    currentDevice = currentDevice.Substring(0, 40);
                }

                return currentDevice.ToUpper();
            }
        }

        /// <summary>
        /// Cuts or pads a string to exactly `intLength` characters, with null treated as empty.
        /// Example: `("ABC", 5, 'x')` gives `ABCxx`, and `("ABCDEF", 4, 'x')` gives `ABCD`.
        /// </summary>
        private string FillString(string strValue, int intLength, char chrFill)
        {
            int intDiff = 0;
            string strT = "";

            if (strValue == null)
            {
                strValue = "";
            }

            // Longer input is cut from the right, so the result never exceeds the requested width.
            if (strValue.Length > intLength)
            {
                strT = strValue.Substring(0, intLength);
            }
            else
            {
                strT = strValue;
            }

            // After trimming, the difference is 0 or more, so padding only ever adds characters.
            intDiff = intLength - strT.Length;

            if (intDiff > 0)
            {
                strT = strT + new string(chrFill, intDiff);
            }

            return strT;
        }

        /// <summary>
        /// Inverse of `easyEnCrypt`: it Base64-decodes, adds 1 to bytes at even positions and
        /// subtracts 1 at odd positions, with wrap-around, then reads the result as UTF-8. Input
        /// that is not valid Base64 returns an empty string.
        /// </summary>
        private string easyDeCrypt(string strEncrypted)
        {
            string strDecrypted = "";

            try
            {
                UTF8Encoding objEncoding = new UTF8Encoding();
                // Invalid Base64 throws here and the catch leaves the result empty, which the
                // length checks in the callers treat as a failed reply.
                byte[] bytBase64 = Convert.FromBase64String(strEncrypted);
                
                for (int i = 0; i < bytBase64.Length; i++)
                {
                    // Even positions go up and odd positions go down, undoing the opposite shift
                    // made when encoding. Example: 64, 67 becomes 65, 66, that is `AB`.
                    if (i % 2 == 0)//Modulo: Determine Even / Odd
                    {
                        if (bytBase64[i] < 255)
                        {
                            bytBase64[i] = (byte)(bytBase64[i] + 1);
                        }
                        else
                        {
                            bytBase64[i] = 0;
                        }
                    }
                    else
                    {
                        if (bytBase64[i] > 0)
                        {
                            bytBase64[i] = (byte)(bytBase64[i] - 1);
                        }
                        else
                        {
                            bytBase64[i] = 255;
                        }
                    }
                }
                // The shifted bytes are read as UTF-8. Multi-byte characters were shifted byte by
                // byte, so only the exact encoded sequence decodes back to the original text.
                strDecrypted = objEncoding.GetString(bytBase64, 0, bytBase64.Length);
            }
            catch (Exception)
            {
                //Should never happen --> Maybe when a new decryption method is used
            }

            return strDecrypted;
        }

        /// <summary>
        /// Turns text into UTF-8 bytes, subtracts 1 at even positions and adds 1 at odd positions
        /// with wrap-around (0 becomes 255 and 255 becomes 0), and returns Base64. Example: `AB` is
        /// 65, 66, which becomes 64, 67 and then `QEM=`.
        /// </summary>
        private string easyEnCrypt(string strDecrypted)
        {
            string strEncrypted = "";
            UTF8Encoding objEncoding = new UTF8Encoding();

            try
            {
                // The shift works on UTF-8 bytes, not on characters, so a non-ASCII device id is
                // shifted per byte.
                byte[] bytText = objEncoding.GetBytes(strDecrypted);
                for (int i = 0; i < bytText.Length; i++)
                {
                    if (i % 2 == 0)//Modulo: Determine Even / Odd
                    {
                        if (bytText[i] > 0)
                        {
                            bytText[i] = (byte)(bytText[i] - 1);
                        }
                        else
                        {
                            bytText[i] = 255;
                        }
                    }
                    else
                    {
                        if (bytText[i] < 255)
                        {
                            bytText[i] = (byte)(bytText[i] + 1);
                        }
                        else
                        {
                            bytText[i] = 0;
                        }
                    }
                }
                // Base64 turns the shifted bytes, which may not be valid text, into a string that
                // can be sent as a JSON value.
                strEncrypted = System.Convert.ToBase64String(bytText);
            }
            catch (Exception )
            {
                //Should never happen --> Maybe when a new decryption method is used
            }

            return strEncrypted;
        }

        #endregion

        #endregion
    }
}
