namespace PrileFen
{
    /// <summary>
    /// Plays a sound file of the platform; implemented by the host.
    /// </summary>
    public interface IAudio
    {
        void PlayAudioFile(string strFileName);
    }
}
