using System.Collections.Generic;

namespace PrileFen
{
    /// <summary>
    /// Files in the platform's share folder; implemented by the host.
    /// </summary>
    public interface IFileMgr
    {
        void DeleteFilesInShareFolder(string strExtension);

        /// <summary>
        /// Writes the lines and returns the file's path.
        /// </summary>
        string SaveFileToShareFolder(List<string> strLines, string strFileName);
    }
}
