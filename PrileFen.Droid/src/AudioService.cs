/*
 * Plays a packaged sound once and returns without waiting; each call builds its own MediaPlayer
 * from the asset's descriptor and releases it when playback completes.
 */
using Android.Content.Res;
using Android.Media;
using Xamarin.Forms;

[assembly: Dependency(typeof(PrileFen.Droid.AudioService))]
namespace PrileFen.Droid
{
    /// <summary>
    /// Plays a sound from the app's assets.
    /// </summary>
    public class AudioService : IAudio
    {
        public void PlayAudioFile(string strFileName)
        {
            MediaPlayer objPlayer = new MediaPlayer();
            using (AssetFileDescriptor objFile = Android.App.Application.Context.Assets.OpenFd(strFileName))
            {
                // The offset and length are needed because an asset lies inside the APK, so the
                // descriptor covers the whole package file.
                objPlayer.SetDataSource(objFile.FileDescriptor, objFile.StartOffset, objFile.Length);
            }

            objPlayer.Completion += (s, e) => objPlayer.Release();
            objPlayer.Prepare();
            objPlayer.Start();
        }
    }
}
