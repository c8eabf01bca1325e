/*
 * Walks the settings pages from the main page and checks what they show and what lands in
 * Settings. Lists that load are awaited before a pick, and each pick is read back from Settings at
 * once. Walk reaches the Xamarin.Forms elements directly where the screen text is not enough.
 */
using System.IO;
using System.Linq;
using FormsHost;
using Xamarin.Forms;
using PrileFen.Helpers;
using Xunit;
using static PrileFen.Tests.AppOnHost;

namespace PrileFen.Tests
{
    /// <summary>
    /// The settings side, from the main page's btnSettings.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void Service_url_is_saved_on_completed_and_unfocused_and_the_main_page_then_reaches_the_service()
        {
            Launch(blnWithService: false);
            Run("tap btnSettings");
            Assert.StartsWith("== Settings", Screen);

            // The typed URL is in Settings right away, before any OK.
            Run("type txtServiceURL " + Service.Url);
            Assert.Equal(Service.Url, Settings.ServiceURL);

            Ui(() =>
            {
                // The page's single entry is reached directly; setting Text, then focusing and
                // unfocusing it through the renderer, checks that losing focus alone stores the
                // value.
                Entry objEntry = Walk<Entry>(Host.CurrentPage).Single();
                objEntry.Text = "http://127.0.0.1:1/";
                ((IVisualElementController)objEntry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                ((IVisualElementController)objEntry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                return 0;
            });
            Assert.Equal("http://127.0.0.1:1/", Settings.ServiceURL);

            Run("type txtServiceURL " + Service.Url);
            // With the working URL back in place, OK returns to the main page, whose licence check
            // now reaches the service.
            Run("tap btnOk_Clicked");
            Assert.StartsWith("== Galrevik layer calculator", Screen);
            WaitForScreen("Licence not valid");
        }

        [Fact]
        public void Language_selection_switches_the_texts_of_pages_built_afterwards()
        {
            Launch();
            Run("tap btnSettings");
            Run("tap btnLanguage");
            // Languages are listed by their English display names, German first.
            Assert.Contains("0: German (Germany)\n  1: English (United States)", Screen);

            Run("pick lvLanguages 0");
            // A pick stores the language at once and returns to Settings, whose heading, built
            // before, stays English; only the printer page opened afterwards shows German.
            Assert.Equal("de-DE", Settings.Language);
            Assert.StartsWith("== Settings", Screen);
            Run("tap btnPrinter");
            Assert.StartsWith("== Drucker", Screen);
            Run("tap btnCancel");

            Run("tap btnLanguage");
            Run("tap btnCancel_Clicked");
            Assert.Equal("de-DE", Settings.Language);
            Run("tap btnLanguage");
            Run("pick lvLanguages 1");
            Run("tap btnPrinter");
            Assert.StartsWith("== Printer", Screen);
        }

        [Fact]
        public void Printer_selection_stores_the_tapped_printer_and_drops_one_that_is_gone()
        {
            Launch();
            // A printer name that the list will not contain, set before the list loads.
            Settings.ProductionOrderPosLabelPrinter = "Printer that is gone";
            Run("tap btnSettings");
            Run("tap btnPrinter");
            WaitForScreen("0: <<no printer>>\n  1: Label printer hall 1\n  2: Label printer hall 2");
            // As soon as the list loads, the unknown name is replaced by the first entry, without
            // any pick.
            Assert.Equal("<<no printer>>", Settings.ProductionOrderPosLabelPrinter);

            Run("pick lvPrinters 2");
            Assert.Equal("Label printer hall 2", Settings.ProductionOrderPosLabelPrinter);
            Assert.Contains("label txtPrinter \"Label printer hall 2\"", Screen);

            Run("tap btnPrinter");
            WaitForScreen("2: Label printer hall 2");
            Run("tap btnCancel");
            Assert.Equal("Label printer hall 2", Settings.ProductionOrderPosLabelPrinter);
        }

        [Fact]
        public void Machine_selection_stores_the_machine_and_enables_login()
        {
            Launch();
            WaitForScreen("Licence not valid");
            // Login stays disabled while MachineId is 0, as Launch sets it.
            Assert.Contains("button btnLogin (disabled)", Screen);
            Run("tap btnSettings");
            Run("tap btnMachine");
            WaitForScreen("0: LC1\n  1: LC2");
            Run("tap btnCancel");
            Assert.Equal(0, Settings.MachineId);

            Run("tap btnMachine");
            WaitForScreen("1: LC2");
            Run("pick lvMachines 1");
            // The stored value is the machine's id, 2 for LC2 in row 1, not the row index.
            Assert.Equal(2, Settings.MachineId);
            Assert.Contains("label txtMachine \"LC2\"", Screen);

            Run("tap btnOk_Clicked");
            Assert.Contains("button btnLogin\n", Screen);
        }

        [Fact]
        public void App_info_page_shows_the_checks_shares_its_report_and_opens_a_label()
        {
            Launch();
            Run("tap btnSettings");
            Run("tap btnInfo");
            Assert.StartsWith("== Application status info", Screen);
            // The app version is not found on this host and is shown in red.
            Assert.Contains("label txtAppVersionNumber (red) \"not found\"", Screen);
            // Exactly one label holds 165.01, since Single throws otherwise.
            Assert.Equal("165.01", Ui(() => Walk<Label>(Host.CurrentPage).Single(l => l.Text == "165.01").Text));

            Run("tap btnPingAll_Clicked");
            WaitForScreen("label txtCurrentServiceNumber \"165.02\"");
            WaitForScreen("label txtSQLServerStatus \"Successful connection\"");
            WaitForScreen("label txtServiceStatus \"Successful connection\"");
            WaitForScreen("label txtLicenceStatus (red) \"Unavailable and expired\"");
            WaitForScreen("label txtLicenceNumber \"000\"");
            WaitForScreen("label txtInternetStatus (red) \"Connection failure\"", 15);
            Assert.Equal("165.01", Ui(() => Walk<Label>(Host.CurrentPage).Single(l => l.Text == "165.01").Text));

            Run("tap btnEmailInfo_Clicked");
            WaitFor(() => Log.Contains("share: Share: "), "the share sheet");
            // The log line ends with the path of the shared report file.
            string strFile = Log.Split("share: Share: ")[1].Trim();
            Assert.Matches(@"TpPrileFen_\d{14}\.txt$", strFile);
            string strReport = File.ReadAllText(strFile);
            Assert.Contains("Customer: Sawmill Nordholz", strReport);
            Assert.Contains("Licence status: Unavailable and expired", strReport);

            Run("tap txtServiceStatusLabel");
            // Tapping a status label opens an alert with that status and an OK button.
            WaitFor(() => Log.Contains("alert: Service status: Successful connection [OK]"), "the alert");
        }

        /// <summary>
        /// Every descendant of the given type, for checks the screen text cannot make, such as
        /// counting labels with one text.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<T> Walk<T>(Element objElement)
        {
            return objElement.Descendants().OfType<T>();
        }
    }
}
