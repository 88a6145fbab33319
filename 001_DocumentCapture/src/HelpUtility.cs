using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// Opens the help shipped beside the exe (Help/index.html) in the default browser.
    /// </summary>
    internal static class HelpUtility
    {
        /// <summary>
        /// Opens the help page at the topic's anchor ("topic" + id). Nothing happens where no
        /// browser or help file is available.
        /// </summary>
        public static void ShowHelp(IWin32Window owner, int topicId)
        {
            try
            {
                string dir = Path.GetDirectoryName(typeof(HelpUtility).Assembly.Location);
                string file = Path.Combine(Path.Combine(dir, "Help"), "index.html");
                if (!File.Exists(file))
                {
                    return;
                }
                string url = new Uri(file).AbsoluteUri + "#topic" + topicId.ToString(System.Globalization.CultureInfo.InvariantCulture);
                ProcessStartInfo info = new ProcessStartInfo(url);
                info.UseShellExecute = true;
                Process.Start(info);
            }
            catch (Exception)
            {
            }
        }
    }
}
