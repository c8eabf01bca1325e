// Part of the FormsHost stand-in for the Android device: the speaker and the share sheet are the
// device's, so they say here what they would play or share.
using System.Collections.Generic;
using System.Threading.Tasks;
using PrileFen;
using Xamarin.Forms;

[assembly: Dependency(typeof(FormsHost.Speaker))]
[assembly: Dependency(typeof(FormsHost.ShareSheet))]
namespace FormsHost
{
    public class Speaker : IAudio
    {
        public void PlayAudioFile(string strFileName)
        {
            Host.Say("sound: " + strFileName);
        }
    }

    public class ShareSheet : IShare
    {
        public Task Show(string strTitle, string strMessage, List<string> strFiles)
        {
            Host.Say("share: " + strTitle + ": " + string.Join(", ", strFiles));
            return Task.CompletedTask;
        }
    }
}
