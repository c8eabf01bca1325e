/*
 * Keeps a "share" folder under the app's local data for export files. Callers clear old files by
 * extension, write line lists there, and pass the returned paths to the share service. The folder
 * is created on every access, so both methods work on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

[assembly: Dependency(typeof(PrileFen.Droid.FileMgr))]
namespace PrileFen.Droid
{
    /// <summary>
    /// The share folder under the app's local data; files written here are handed to IShare.
    /// </summary>
    public class FileMgr : IFileMgr
    {
        private string ShareFolder
        {
            get
            {
                string strFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "share");
                Directory.CreateDirectory(strFolder);
                return strFolder;
            }
        }

        public void DeleteFilesInShareFolder(string strExtension)
        {
            // The pattern is "*" plus the extension, so ".csv" matches every file ending in .csv,
            // and an empty extension matches every file.
            foreach (string strFile in Directory.GetFiles(ShareFolder, "*" + strExtension))
            {
                File.Delete(strFile);
            }
        }

        public string SaveFileToShareFolder(List<string> strLines, string strFileName)
        {
            string strFile = Path.Combine(ShareFolder, strFileName);
            // A file with the same name is overwritten.
            File.WriteAllLines(strFile, strLines);
            return strFile;
        }
    }
}
