// Stand-in for the layer calculator's web service (POST <url><Name>, JSON body, JSON answer), its
// database and its licence server, none of which can be had here. Answers are computed from the request
// and the data file beside it (data.json). The licence server part always refuses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LayerCalcService
{
    public class Service
    {
        private readonly JObject _objData;
        private readonly HttpListener _objListener = new HttpListener();
        private readonly Dictionary<int, int> _objOpenSessions = new Dictionary<int, int>();
        private readonly Dictionary<int, JObject> _objStopInstances = new Dictionary<int, JObject>();
        private int _intLastSessionId;
        private int _intLastStopInstanceId;

        public Service(string strDataFile)
        {
            _objData = JObject.Parse(File.ReadAllText(strDataFile));
        }

        /// <summary>
        /// The service URL the app is given: http://127.0.0.1:PORT/
        /// </summary>
        public string Url { get; private set; }

        public static void Main(string[] args)
        {
            Service objService = new Service(Path.Combine(AppContext.BaseDirectory, "data.json"));
            objService.Start(args.Length > 0 ? int.Parse(args[0]) : 5080);
            Console.WriteLine("LayerCalcService stand-in at " + objService.Url);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int intPort)
        {
            Url = "http://127.0.0.1:" + intPort + "/";
            _objListener.Prefixes.Add(Url);
            _objListener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _objListener.Close();
        }

        private void Listen()
        {
            while (_objListener.IsListening)
            {
                HttpListenerContext objContext;
                try
                {
                    objContext = _objListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                string strBody = new StreamReader(objContext.Request.InputStream).ReadToEnd();
                string strName = objContext.Request.Url.AbsolutePath.Trim('/');
                byte[] bytAnswer;
                lock (this)
                {
                    JToken objAnswer = Answer(strName, strBody == "" ? new JObject() : JObject.Parse(strBody));
                    objContext.Response.StatusCode = objAnswer == null ? 404 : 200;
                    bytAnswer = Encoding.UTF8.GetBytes(objAnswer == null ? "" : objAnswer.ToString(Formatting.None));
                }

                objContext.Response.ContentType = "application/json";
                objContext.Response.OutputStream.Write(bytAnswer, 0, bytAnswer.Length);
                objContext.Response.Close();
            }
        }

        private JToken Answer(string strName, JObject o)
        {
            string strNow = DateTime.Now.ToString("yyyyMMddHHmmss");
            switch (strName)
            {
                case "GetSysInfo":
                    switch ((string)o["strKey"])
                    {
                        case "DateTimeFormatted": return strNow;
                        case "Version": return _objData["Version"];
                        case "KommissionsPartnerId": return _objData["KommissionsPartnerId"];
                        default: return "";
                    }
                case "GetCalculators":
                    return _objData["Machines"];
                case "GetMachineById":
                    return Machine((int)o["intMachineId"]) ?? JValue.CreateNull();
                case "GetUsers":
                    return _objData["Users"];
                case "InstalledPrinters":
                    return _objData["Printers"];
                case "GetStopReasonsByMachineEnum":
                    return _objData["StopReasons"];
                case "LoginTeamForSession":
                    return Login((int)o["intUserId"], (int)o["intMachineId"]);
                case "LogoutForSession":
                    return _objOpenSessions.Remove((int)o["intSessionId"]);
                case "PlannedOrderPos":
                    return new JArray(IsOpen(o) ? Positions().Where(p => (int)p["MachineId"] == (int)o["intMachineId"]).OrderBy(p => (string)p["PlannedFromJson"]) : Enumerable.Empty<JToken>());
                case "SearchOrderPos":
                    return Search(o) ?? JValue.CreateNull();
                case "UpdateStopInstance":
                    return UpdateStopInstance(o);
                case "ValidateLicense":
                    return ShiftForApp(strNow + "0");
                case "ValidateLicenseAllInfo":
                    return ShiftForApp(strNow + "0" + DateTime.Now.ToString("yyyyMMdd") + "000");
                default:
                    return null;
            }
        }

        private IEnumerable<JToken> Positions()
        {
            return _objData["OrderPositions"];
        }

        private JToken Machine(int intMachineId)
        {
            return _objData["Machines"].FirstOrDefault(m => (int)m["Id"] == intMachineId);
        }

        private bool IsOpen(JObject o)
        {
            return _objOpenSessions.ContainsKey((int)o["intSessionId"]);
        }

        private int Login(int intLeaderId, int intMachineId)
        {
            if (Machine(intMachineId) == null || !_objData["Users"].Any(u => (int)u["Id"] == intLeaderId))
            {
                return 0;
            }

            _objOpenSessions[++_intLastSessionId] = intMachineId;
            return _intLastSessionId;
        }

        /// <summary>
        /// "%PT%" or "%PS%" followed by the position's id.
        /// </summary>
        private JToken Search(JObject o)
        {
            string strSearch = (string)o["strSearch"] ?? "";
            if (!IsOpen(o) || !(strSearch.StartsWith("%PT%") || strSearch.StartsWith("%PS%")) || !int.TryParse(strSearch.Substring(4), out int intPosId))
            {
                return null;
            }

            return Positions().FirstOrDefault(p => (int)p["PosId"] == intPosId);
        }

        private int UpdateStopInstance(JObject o)
        {
            int intStopId = (int)o["intStopId"];
            if (intStopId == 0)
            {
                intStopId = ++_intLastStopInstanceId;
            }
            else if (!_objStopInstances.ContainsKey(intStopId))
            {
                return 0;
            }

            _objStopInstances[intStopId] = o;
            return intStopId;
        }

        /// <summary>
        /// The licence exchange's byte shift, so that the app's easyDeCrypt reads the answer.
        /// </summary>
        private static string ShiftForApp(string strAnswer)
        {
            byte[] bytAnswer = Encoding.UTF8.GetBytes(strAnswer);
            for (int i = 0; i < bytAnswer.Length; i++)
            {
                bytAnswer[i] = (byte)(i % 2 == 0 ? bytAnswer[i] - 1 : bytAnswer[i] + 1);
            }

            return Convert.ToBase64String(bytAnswer);
        }
    }
}
