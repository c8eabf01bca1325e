// Stand-in for Syncfusion's licence registration, which NuGet does not serve here. It makes no key,
// checks none and unlocks nothing: the app's own licence check (LayerCalcMgr.checkLicence) stays in force.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
