using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FormsHost;
using PrileFen;
using PrileFen.Helpers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrileFen.Tests
{
    /// <summary>
    /// The app on FormsHost against the service stand-in, started once for all tests; each test launches
    /// a new App with settings of its own.
    /// </summary>
    public static class AppOnHost
    {
        public static readonly LayerCalcService.Service Service;
        private static StringWriter _objLog = new StringWriter();

        static AppOnHost()
        {
            Environment.SetEnvironmentVariable("PRILEFEN_SETTINGS", Path.Combine(Path.GetTempPath(), "prilefen-tests-" + Environment.ProcessId + ".json"));
            TcpListener objFree = new TcpListener(IPAddress.Loopback, 0);
            objFree.Start();
            int intPort = ((IPEndPoint)objFree.LocalEndpoint).Port;
            objFree.Stop();
            Service = new LayerCalcService.Service(Path.Combine(AppContext.BaseDirectory, "data.json"));
            Service.Start(intPort);
            Host.Output = TextWriter.Synchronized(_objLog);
        }

        /// <summary>
        /// A new App as the tablet starts it, with the service URL set (or not) and no machine chosen.
        /// </summary>
        public static App Launch(bool blnWithService = true, int intMachineId = 0)
        {
            Settings.ServiceURL = blnWithService ? Service.Url : "";
            Settings.MachineId = intMachineId;
            Settings.Language = "en-US";
            Settings.ProductionOrderPosLabelPrinter = "";
            _objLog = new StringWriter();
            Host.Output = TextWriter.Synchronized(_objLog);
            return Host.Launch();
        }

        /// <summary>
        /// What the device said since the launch: alerts, sounds, shares, crashes.
        /// </summary>
        public static string Log
        {
            get
            {
                lock (Host.Output)
                {
                    return _objLog.ToString();
                }
            }
        }

        public static string Run(string strCommand)
        {
            return Host.Execute(strCommand);
        }

        public static string Screen
        {
            get { return Host.Execute("show"); }
        }

        public static T Ui<T>(Func<T> func)
        {
            return Host.Invoke(func);
        }

        /// <summary>
        /// Lets the main loop run until the condition holds on it.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string strWhat, double dblSeconds = 10)
        {
            Stopwatch objWatch = Stopwatch.StartNew();
            while (!Host.Invoke(condition))
            {
                Assert.True(objWatch.Elapsed.TotalSeconds < dblSeconds, "timed out waiting for " + strWhat + "\n" + Screen + "\n" + Log);
                Thread.Sleep(50);
            }
        }

        public static void WaitForScreen(string strText, double dblSeconds = 10)
        {
            WaitFor(() => Host.Execute("show").Contains(strText), strText, dblSeconds);
        }
    }
}
