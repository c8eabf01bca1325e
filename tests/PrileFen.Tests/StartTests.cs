using FormsHost;
using Xunit;
using static PrileFen.Tests.AppOnHost;

namespace PrileFen.Tests
{
    /// <summary>
    /// The app starts on the host and checks its licence.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void Without_a_service_url_the_licence_check_shows_the_service_error()
        {
            Launch(blnWithService: false);

            // With an empty URL the check reports a service error on the main page rather than
            // crashing.
            WaitForScreen("Service error:");
            Assert.StartsWith("== Galrevik layer calculator", Screen);
            Assert.Contains("button btnSettings\n", Screen);
            Assert.DoesNotContain("crash", Log);
        }

        [Fact]
        public void The_licence_server_refuses_so_the_licence_stays_closed()
        {
            Launch();
            LayerCalcMgr objMgr = Ui(() => ((LayerCalcPage)Host.CurrentPage).BindingContext as LayerCalcMgr);

            WaitForScreen("Licence not valid");
            Assert.False(objMgr.HasLicence);
            Run("wait 12");
            // After the host's wait 12 the main page is still shown: the closed licence does not
            // navigate away.
            Assert.StartsWith("== Galrevik layer calculator", Screen);
        }
    }
}
