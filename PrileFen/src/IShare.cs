using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrileFen
{
    /// <summary>
    /// Hands files to the platform's share sheet; implemented by the host.
    /// </summary>
    public interface IShare
    {
        Task Show(string strTitle, string strMessage, List<string> strFiles);
    }
}
