using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Mivolix.PhotoScan.IO;

namespace DocumentCapture
{
    /// <summary>
    /// Temporary files and file-name helpers shared by the main window and the editors.
    /// </summary>
    internal static class ProjectUtility
    {
        const string TempFolderName = "Document Capture";
        const string DefaultDateFormat = "yyyyMMdd";
        // Characters Windows forbids in file names; the platform's own list is added to them.
        static readonly char[] WindowsInvalidChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        /// <summary>
        /// The program's own folder under the system temp folder; MainForm empties it at start.
        /// </summary>
        public static string GetTempDirectory()
        {
            return Path.Combine(Path.GetTempPath(), TempFolderName);
        }

        /// <summary>
        /// A new path in the temp folder that does not exist yet, ending in <paramref name="ext"/> (".png").
        /// </summary>
        public static string GetTempFileName(string ext)
        {
            string dir = GetTempDirectory();
            Directory.CreateDirectory(dir);
            string path;
            do
            {
                path = Path.Combine(dir, Guid.NewGuid().ToString("N") + ext);
            }
            while (File.Exists(path));
            return path;
        }

        /// <summary>
        /// The name with every character not allowed in a file name (and control characters) replaced by '_'.
        /// </summary>
        public static string GetValidFileName(string name)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            StringBuilder result = new StringBuilder(name);
            for (int i = 0; i < result.Length; i++)
            {
                char c = result[i];
                if (char.IsControl(c) || Array.IndexOf(invalid, c) >= 0 || Array.IndexOf(WindowsInvalidChars, c) >= 0)
                {
                    result[i] = '_';
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Date format of the default naming scheme; it holds no character invalid in a file name.
        /// </summary>
        public static string GetDefaultDateFormat()
        {
            return DefaultDateFormat;
        }

        /// <summary>
        /// Saves the bitmap as PNG (24bpp, or 32bpp with alpha) keeping its resolution, which
        /// System.Drawing under Mono does not write.
        /// </summary>
        public static void SaveAsPng(Bitmap bmp, string fileName)
        {
            PixelFormat format = Image.IsAlphaPixelFormat(bmp.PixelFormat) ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb;
            BitmapData bits = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, format);
            try
            {
                using (PngWriter writer = new PngWriter())
                {
                    writer.OpenStream(fileName, bmp.Width, bmp.Height, (int)Math.Round(bmp.HorizontalResolution), format, null);
                    byte[] line = new byte[Math.Abs(bits.Stride)];
                    for (int y = 0; y < bmp.Height; y++)
                    {
                        Marshal.Copy(new IntPtr(bits.Scan0.ToInt64() + (long)y * bits.Stride), line, 0, line.Length);
                        writer.WriteLine(line);
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(bits);
            }
        }
    }
}
