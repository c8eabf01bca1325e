/*
 * Sets up the Xamarin.Forms application by registering the Syncfusion license, creating one
 * LayerCalcMgr and passing it to the first page inside a NavigationPage. Its public scanner
 * methods forward barcode, device-message and battery events to that same manager, and do nothing
 * while the manager is null.
 */
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace PrileFen
{
    public partial class App : Application
    {
        private LayerCalcMgr _objMgr;
        
        public App()
        {
            // Registration comes before InitializeComponent and before any page is built, so
            // Syncfusion controls are created after licensing.
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
            
            InitializeComponent();

            // Built before the page because LayerCalcPage's constructor takes it; this one
            // instance also receives every scanner callback below.
            _objMgr = new LayerCalcMgr();

            MainPage = new NavigationPage(new LayerCalcPage(_objMgr));
        }

        public void BarcodeScanning()
        {
            if (_objMgr != null)
            {
                _objMgr.scanning();
            }
        }

        public void BarcodeScanned(string strBarcode)
        {
            if (_objMgr != null)
            {
                _objMgr.scanned(strBarcode);
            }
        }

        public void ScannerInfo(string strDevice, string strMessage)
        {
            if (_objMgr != null)
            {
                _objMgr.scanInfo(strDevice, strMessage);
            }
        }

        public void ScannerBatteryLevel(byte bytLevel)
        {
            if (_objMgr != null)
            {
                _objMgr.scannerBatteryLevelChanged(bytLevel);
            }
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
