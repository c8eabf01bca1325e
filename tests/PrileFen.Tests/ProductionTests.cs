using Xunit;
using static PrileFen.Tests.AppOnHost;

namespace PrileFen.Tests
{
    /// <summary>
    /// The production side, with a machine chosen on the settings page.
    /// </summary>
    public class ProductionTests
    {
        /// <summary>
        /// Launches and picks the machine in row intRow; the row text is awaited so that the list
        /// has arrived from the service before the pick.
        /// </summary>
        private static void ChooseMachine(int intRow)
        {
            Launch();
            // The launch's licence check answers first, so that it cannot land over a later message.
            WaitForScreen("Licence not valid");
            Run("tap btnSettings");
            Run("tap btnMachine");
            WaitForScreen(intRow + ": LC");
            Run("pick lvMachines " + intRow);
            Run("tap btnOk_Clicked");
            // Returning to the main page starts its licence check again, so its answer is awaited
            // here as well.
            WaitForScreen("Licence not valid");
        }

        /// <summary>
        /// Logs in the first listed user alone at the given machine row; the logout button shows
        /// that the session is open.
        /// </summary>
        private static void LogIn(int intMachineRow = 0)
        {
            ChooseMachine(intMachineRow);
            Run("tap btnLogin");
            WaitForScreen("0: anna | Anna Berg");
            Run("pick lvUsers 0");
            Run("tap btnOk");
            WaitForScreen("button btnLogout");
            // Back on the main page, its licence check runs again and shows its answer.
            WaitForScreen("Licence not valid");
        }

        [Fact]
        public void Login_page_builds_the_team_and_logs_it_in()
        {
            ChooseMachine(0);
            Run("tap btnLogin");
            WaitForScreen("2: cara | Cara Lenz");
            // Before any pick the info line holds only the shift's label, and OK stays disabled.
            Assert.Contains("label lblInfo \"Shift I: \"", Screen);
            Assert.Contains("button btnOk (disabled)", Screen);

            Run("pick lvShifts 2");
            Run("pick lvUsers 1");
            Run("pick lvUsers 0");
            Run("pick lvUsers 2");
            // The first picked user leads and later ones follow in brackets in pick order: ben,
            // then anna and cara.
            Assert.Contains("label lblInfo \"Shift III: ben (anna,cara)\"", Screen);
            Run("pick lvUsers 0");
            Assert.Contains("label lblInfo \"Shift III: ben (cara)\"", Screen);
            Run("pick lvUsers 1");
            // Unpicking the leader empties the team: cara goes too, since picking her next makes
            // her the sole member rather than removing her.
            Assert.Contains("label lblInfo \"Shift III: \"", Screen);
            Assert.Contains("button btnOk (disabled)", Screen);

            Run("pick lvUsers 2");
            Run("tap btnOk");
            WaitForScreen("== Galrevik layer calculator - Shift III: cara");
            Assert.Contains("button btnLogout\nbutton btnOrderPosSelection\n", Screen);
            Assert.DoesNotContain("btnLogin", Screen);
        }

        [Fact]
        public void Logout_ends_the_session_and_shows_login_again()
        {
            LogIn();
            Run("tap btnLogout");
            // Logout disables the order position button again, and a later scan is refused with
            // the log-in message.
            WaitForScreen("button btnLogin\nbutton btnOrderPosSelection (disabled)");
            Run("scan %PT%5002");
            WaitForScreen("(red) \"Please log in\"");
        }

        [Fact]
        public void Order_position_selection_loads_the_tapped_position()
        {
            LogIn();
            Run("tap btnOrderPosSelection");
            WaitForScreen("== Production order");
            Assert.Contains("0: 12/14/2026 06:00 | 12/14/2026 08:00 | FA-24017 | Oak", Screen);
            Run("tap btnCancel");
            Assert.Contains("label txtOrderNoValue \"\"", Screen);

            Run("tap btnOrderPosSelection");
            WaitForScreen("== Production order");
            Run("pick lvOrderPos 1");
            // The tapped row is loaded through the service, so the position number is awaited
            // before the other fields are read.
            WaitForScreen("label txtOrderPosNoValue \"2\"");
            Assert.Contains("label txtOrderNoValue \"FA-24017\"", Screen);
            Assert.Contains("label txtOrderPosAreaValue \"20.00\"", Screen);
            Assert.Contains("label txtOrderPosRemarkValue \"Edges sanded\"", Screen);
        }

        [Fact]
        public void No_planned_position_only_plays_the_error_sound()
        {
            // At machine row 2 the button only logs the error sound, and the main page stays.
            LogIn(2);
            Run("tap btnOrderPosSelection");
            WaitFor(() => Log.Contains("sound: SadSound.wav"), "the error sound");
            Assert.StartsWith("== Galrevik layer calculator", Screen);
        }

        [Fact]
        public void Scans_load_positions_or_say_why_not()
        {
            LogIn();
            Run("scan XYZ");
            WaitForScreen("(red) \"No active order, please scan first\"");
            Run("scan %PS%5003");
            // A disabled order is still loaded and shown with its number, but with the red
            // message.
            WaitForScreen("(red) \"Order is disabled\"");
            Assert.Contains("label txtOrderNoValue \"FA-24020\"", Screen);
            Run("scan XYZ");
            WaitForScreen("(red) \"Order is disabled\"");
            Run("scan %PT%5001");
            WaitForScreen("label txtOrderNoValue \"FA-24017\"");
            Run("scan XYZ");
            WaitForScreen("(red) \"Barcode XYZ not found\"");
            Run("scaninfo Scanner1 Battery low");
            // Scanner info goes to the info line at once, as scanner name, colon and text.
            Assert.Contains("label lblInfo \"Scanner1: Battery low\"", Screen);
        }

        [Fact]
        public void Layer_width_gives_shrinkage_and_remaining_width()
        {
            LogIn();
            Assert.Contains("entry txtWidth01 \"\" (disabled)", Screen);
            Run("scan %PT%5002");
            WaitForScreen("entry txtWidth01 \"\"\n");
            Run("type txtWidth01 300");
            Run("type txtWidth02 400");
            Assert.Contains("label txtShrinkageMm \"4.00\"\nlabel txtWidthRemain \"304\"", Screen);
            Run("type txtWidth12 304");
            Assert.Contains("label txtShrinkageMm \"6.00\"\nlabel txtWidthRemain \"2\"", Screen);

            Run("tap btnFertig");
            // btnFertig clears the widths but keeps the position, so the entries stay enabled and
            // the full width of 1,000 returns.
            Assert.Contains("entry txtWidth01 \"\"\n", Screen);
            Assert.Contains("label txtShrinkageMm \"\"\nlabel txtWidthRemain \"1,000\"", Screen);

            Run("type txtWidth03 500");
            Run("tap btnCancel");
            // btnCancel drops the position as well: entries are disabled and order number and
            // remaining width are emptied.
            Assert.Contains("entry txtWidth03 \"\" (disabled)", Screen);
            Assert.Contains("label txtOrderNoValue \"\"", Screen);
            Assert.Contains("label txtWidthRemain \"\"", Screen);
        }

        [Fact]
        public void An_error_shows_red_with_the_sound_and_the_message_timer_clears_it()
        {
            ChooseMachine(0);
            Run("scan %PT%5002");
            WaitForScreen("label lblInfo (red) \"Please log in\"");
            WaitFor(() => Log.Contains("sound: SadSound.wav"), "the error sound");
            WaitForScreen("label lblInfo \"\"", 8);

            // Asking to start the timer that the manager already runs keeps it running.
            LayerCalcMgr objMgr = Ui(() => new LayerCalcMgr());
            // Keeps the text of the last GuiMessage: null until one is raised, and empty once the
            // timer has cleared it.
            string strMessage = null;
            objMgr.GuiMessage += (blnIsError, strText) => strMessage = strText;
            Ui(() => { objMgr.StopSettingsTimer(); objMgr.StartOrStopTimer(true); objMgr.ShowMessage(true, "Error"); return 0; });
            WaitFor(() => strMessage == "", "the message timer", 8);
        }
    }
}
