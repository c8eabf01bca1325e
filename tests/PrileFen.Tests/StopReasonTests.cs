using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using FormsHost;
using Newtonsoft.Json.Linq;
using PrileFen.Helpers;
using PrileFen.VMs;
using Xunit;
using static PrileFen.Tests.AppOnHost;

namespace PrileFen.Tests
{
    /// <summary>
    /// The manager's stop-reason calls, with a session at machine LC1 (3 seconds to a stop reason) and its stop reasons loaded.
    /// </summary>
    public class StopReasonTests
    {
        private static LayerCalcMgr LoggedInManager()
        {
            Launch();
            LayerCalcMgr objMgr = Ui(() => new LayerCalcMgr());
            // Handlers go on before the loads start, so no answer can arrive unseen.
            objMgr.MachinesFound += objMachines => objMgr.Machine = objMachines.First(m => m.ShortName == "LC1");
            objMgr.UserLoaded += () => objMgr.UserClicked(objMgr.Users[0]);
            Ui(() => { objMgr.loadMachines(); objMgr.loadUsers(); return 0; });
            // LoginSession needs both machine and team, so both are awaited first.
            WaitFor(() => objMgr.IsCurrentMachineAvailable() && objMgr.IsCurrentTeamAvailable(), "machine and team");
            Ui(() => { objMgr.LoginSession(); return 0; });
            WaitFor(objMgr.IsSessionAvailable, "the session");
            bool blnFound = false;
            objMgr.StopReasonsFound += () => blnFound = true;
            Ui(() => { objMgr.LoadStopReasons(); return 0; });
            WaitFor(() => blnFound, "the stop reasons");
            return objMgr;
        }

        [Fact]
        public void Stop_reasons_load_and_one_is_selected_and_found_by_its_barcode()
        {
            LayerCalcMgr objMgr = LoggedInManager();

            Assert.True(objMgr.StopReasonBarcodeExists("%SR%2"));
            Assert.False(objMgr.StopReasonBarcodeExists("%SR%9"));
            // Only %SR% followed by an existing id matches; an unknown id or no id does not.
            Assert.False(objMgr.StopReasonBarcodeExists("%SR%"));
            StopReasonVm objReason = objMgr.StopReasonBarcodeReturn("%SR%2");
            Assert.Equal("Blade change", objReason.Description);

            Assert.False(objMgr.IsStopReasonSelected());
            objMgr.SelectedStopReason(objMgr.StopReasonBarcodeReturn("%SR%1"));
            // Selecting a second reason replaces the first, so only the last one counts.
            objMgr.SelectedStopReason(objReason);
            Assert.True(objMgr.StopReasonOnlyOneSelected());
            Assert.Same(objReason, objMgr.StopReasonSingleSelected());

            objMgr.ClearStopInstance();
            Assert.False(objMgr.IsStopReasonSelected());
            Assert.Null(objMgr.StopReasonSingleSelected());
        }

        [Fact]
        public void Update_stop_instance_keeps_the_id_the_service_returns_and_sends_the_selected_reason()
        {
            LayerCalcMgr objMgr = LoggedInManager();
            FieldInfo objInstanceId = typeof(LayerCalcMgr).GetField("_intCurrentStopInstanceId", BindingFlags.Instance | BindingFlags.NonPublic);
            var objReceived = (Dictionary<int, JObject>)typeof(LayerCalcService.Service).GetField("_objStopInstances", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Service);
            // The stop reason id that the service received for the manager's current instance.
            Func<int> ReasonReceived = () => (int)objReceived[(int)objInstanceId.GetValue(objMgr)]["intStopReasonId"];

            objMgr.SelectedStopReason(objMgr.StopReasonBarcodeReturn("%SR%2"));
            // With no instance yet, the update creates one; its id arrives with the service's
            // reply.
            Ui(() => { objMgr.UpdateStopInstance(true); return 0; });
            WaitFor(() => (int)objInstanceId.GetValue(objMgr) != 0, "a stop instance id");
            int intFirst = (int)objInstanceId.GetValue(objMgr);
            Assert.Equal(2, ReasonReceived());

            Ui(() => { objMgr.UpdateStopInstance(false); return 0; });
            // An update with an id in hand keeps it; there is no event to wait for, so a fixed
            // pause is used.
            Thread.Sleep(500);
            Assert.Equal(intFirst, (int)objInstanceId.GetValue(objMgr));

            // After this reset the next update creates a new instance, with a higher id.
            objMgr.ResetForNewStopInstance(false);
            Ui(() => { objMgr.UpdateStopInstance(false); return 0; });
            WaitFor(() => (int)objInstanceId.GetValue(objMgr) > intFirst, "a new stop instance id");

            objMgr.ClearStopInstance();
            Ui(() => { objMgr.UpdateStopInstance(false); return 0; });
            WaitFor(() => (int)objInstanceId.GetValue(objMgr) > intFirst + 1, "a stop instance id after the clear");
            // After the clear a new instance is created and sent with reason 0, as no reason is
            // selected.
            Assert.Equal(0, ReasonReceived());
        }

        [Fact]
        public void Stop_reason_timer_raises_time_up_after_the_machines_seconds_and_not_while_paused()
        {
            LayerCalcMgr objMgr = LoggedInManager();
            int intTimeUps = 0;
            objMgr.StopReasonTimeUp += () => intTimeUps++;

            Ui(() => { objMgr.BeginStopReasonTimer(); return 0; });
            Thread.Sleep(2500);
            Ui(() => { objMgr.PauseStopReasonTimer(); return 0; });
            // 2.5 s plus 4 s would pass the 3 seconds if a pause kept counting.
            Thread.Sleep(4000);
            Assert.Equal(0, Ui(() => intTimeUps));

            Ui(() => { objMgr.ResetStopReasonTimer(); objMgr.BeginStopReasonTimer(); return 0; });
            Thread.Sleep(3500);
            // Reset starts the count anew: had the earlier 2.5 s been kept, 6 s would have passed
            // by now.
            Assert.Equal(0, Ui(() => intTimeUps));
            WaitFor(() => intTimeUps > 0, "StopReasonTimeUp", 3);
            Ui(() => { objMgr.PauseStopReasonTimer(); return 0; });
        }
    }
}
