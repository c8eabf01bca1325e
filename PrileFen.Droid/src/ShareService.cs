/*
 * This is the Android side of IShare: it wraps each path in a ShareFile and opens the system share
 * sheet for all the files in one request.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(PrileFen.Droid.ShareService))]
namespace PrileFen.Droid
{
    /// <summary>
    /// Hands files to Android's share sheet through Xamarin.Essentials.
    /// </summary>
    public class ShareService : IShare
    {
        public Task Show(string strTitle, string strMessage, List<string> strFiles)
        {
            return Share.RequestAsync(new ShareMultipleFilesRequest
            {
                Title = strTitle,
                Files = strFiles.Select(f => new ShareFile(f)).ToList()
            });
        }
    }
}
