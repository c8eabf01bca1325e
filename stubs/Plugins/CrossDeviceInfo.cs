// Stand-in for Plugin.DeviceInfo (Xam.Plugin.DeviceInfo), which NuGet does not serve here: the id of
// this machine (/etc/machine-id, else its name) in place of the tablet's.
using System;
using System.IO;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static MachineDeviceInfo Current { get; } = new MachineDeviceInfo();
    }

    public class MachineDeviceInfo
    {
        public string Id
        {
            get
            {
                return File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
            }
        }
    }
}
