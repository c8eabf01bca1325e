// Stand-in for Plugin.Connectivity (Xam.Plugin.Connectivity), which NuGet does not serve here:
// IsReachable pings the host for real.
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static PingConnectivity Current { get; } = new PingConnectivity();
    }

    public class PingConnectivity
    {
        public async Task<bool> IsReachable(string host, int msTimeout)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    PingReply reply = await ping.SendPingAsync(host, msTimeout);
                    return reply.Status == IPStatus.Success;
                }
            }
            catch (PingException)
            {
                return false;
            }
        }
    }
}
