using System.IO;
using Xamarin.Forms;

namespace PrileFen.Helpers
{
    public static class Tools
    {
        /// <summary>
        /// The image file as the XAML's OnPlatform names it: "../images/" on WinPhone, the bare name
        /// elsewhere.
        /// </summary>
        public static ImageSource ImagePathOnPlatform(string strFile)
        {
            return ImageSource.FromFile(Device.RuntimePlatform == "WinPhone" ? "../images/" + strFile : strFile);
        }

        /// <summary>
        /// Replaces every character a file name may not hold with "_".
        /// </summary>
        public static string NormaliseForFileName(string strText)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                strText = strText.Replace(c, '_');
            }

            return strText;
        }
    }
}
