// Stand-in for the scanner driver's in-process scan call, DeviceRunner.DoScan. No scanner is
// attached here: the "paper" is the image files in the folder named by the environment variable
// DOCUMENTCAPTURE_FEEDER, fed in name order, one page per file. Each page is written as a PNG that
// keeps the image's resolution (a pHYs chunk) into the program's temp folder.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace DocumentCaptureCore
{
    public static class DeviceRunner
    {
        /// <summary>The one scanner the stand-in reports.</summary>
        public const string DeviceName = "Document Capture Stand-in Scanner";
        public const int ModelId = 0x0DC1;
        public const string FeederVariable = "DOCUMENTCAPTURE_FEEDER";

        static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".jpe", ".bmp", ".tif", ".tiff", ".gif" };
        static uint[] crcTable;

        /// <summary>
        /// Scans every page in the feeder and returns the PNG files written, in feed order; an empty
        /// list (never null) when the feeder is missing or empty. The three flags are not used.
        /// </summary>
        public static List<string> DoScan(IntPtr ownerWindow, string driverName, string scanSettingFile,
            bool option1, bool option2, bool option3, out ScanResult result)
        {
            List<string> pages = new List<string>();
            result = ScanResult.Error;
            if (driverName != DeviceName || !ReadsScanSetting(scanSettingFile))
            {
                return pages;
            }
            result = ScanResult.Canceled;
            string feeder = Environment.GetEnvironmentVariable(FeederVariable);
            if (string.IsNullOrEmpty(feeder) || !Directory.Exists(feeder))
            {
                return pages;
            }
            List<string> files = new List<string>();
            foreach (string file in Directory.GetFiles(feeder))
            {
                if (Array.IndexOf(ImageExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0)
                {
                    files.Add(file);
                }
            }
            files.Sort(StringComparer.OrdinalIgnoreCase);

            string outputDir = GetTempDirectory();
            Directory.CreateDirectory(outputDir);
            foreach (string file in files)
            {
                string page = GetFreePageName(outputDir);
                using (Image image = Image.FromFile(file))
                {
                    WritePng(image, page);
                }
                pages.Add(page);
            }
            if (pages.Count > 0)
            {
                result = ScanResult.Success;
            }
            return pages;
        }

        /// <summary>The settings file is an INI file with a [ScanSetting] section.</summary>
        static bool ReadsScanSetting(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim() == "[ScanSetting]")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The same folder as the program's ProjectUtility.GetTempDirectory.</summary>
        static string GetTempDirectory()
        {
            return Path.Combine(Path.GetTempPath(), "Document Capture");
        }

        static string GetFreePageName(string dir)
        {
            for (int i = 1; ; i++)
            {
                string path = Path.Combine(dir, "Scan" + i.ToString("D4") + ".png");
                if (!File.Exists(path))
                {
                    return path;
                }
            }
        }

        /// <summary>
        /// Saves the image as PNG with a pHYs chunk right after IHDR, because libgdiplus drops the
        /// resolution. A resolution the image lacks is written as 96 dpi.
        /// </summary>
        static void WritePng(Image image, string path)
        {
            float dpiX = image.HorizontalResolution > 0 ? image.HorizontalResolution : 96;
            float dpiY = image.VerticalResolution > 0 ? image.VerticalResolution : 96;
            byte[] png;
            using (MemoryStream ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                png = ms.ToArray();
            }
            byte[] phys = new byte[9];
            PutInt(phys, 0, (uint)Math.Round(dpiX / 0.0254));
            PutInt(phys, 4, (uint)Math.Round(dpiY / 0.0254));
            phys[8] = 1; // unit: metre

            using (FileStream fs = File.Create(path))
            {
                const int HeaderEnd = 8 + 25; // signature + IHDR chunk
                fs.Write(png, 0, HeaderEnd);
                WriteChunk(fs, "pHYs", phys);
                for (int pos = HeaderEnd; pos < png.Length; )
                {
                    int length = 12 + (int)GetInt(png, pos);
                    // A pHYs chunk the encoder wrote itself is dropped; only one is allowed.
                    if (Encoding.ASCII.GetString(png, pos + 4, 4) != "pHYs")
                    {
                        fs.Write(png, pos, length);
                    }
                    pos += length;
                }
            }
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] chunk = new byte[12 + data.Length];
            PutInt(chunk, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            Buffer.BlockCopy(data, 0, chunk, 8, data.Length);
            PutInt(chunk, 8 + data.Length, Crc(chunk, 4, 4 + data.Length));
            s.Write(chunk, 0, chunk.Length);
        }

        static uint Crc(byte[] buffer, int offset, int count)
        {
            if (crcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                crcTable = table;
            }
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc = crcTable[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFF;
        }

        static void PutInt(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        static uint GetInt(byte[] buffer, int offset)
        {
            return (uint)(buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3]);
        }
    }
}
