// Stand-in for DeviceRunner.exe, the scanner driver's helper process. No scanner is attached here:
// it answers the two queries the program waits on with one stand-in scanner (/E device list,
// /M model info) and exits 0 for every other switch. The scan itself is DeviceRunner.DoScan.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace DocumentCaptureCore
{
    static class Program
    {
        static int Main(string[] args)
        {
            string device = GetValue(args, "/DS:");
            string file = GetValue(args, "/F:");
            if (args.Length == 0 || file == null)
            {
                return 0;
            }
            if (args[0] == "/E")
            {
                File.WriteAllText(file, "[AllMivolixDS]\r\ncount=1\r\nname0=" + DeviceRunner.DeviceName + "\r\n");
                return 0;
            }
            if (args[0] == "/M")
            {
                // Only the stand-in scanner is known; for any other name nothing is written.
                if (device != DeviceRunner.DeviceName)
                {
                    return 1;
                }
                List<string> lines = RemoveSection(file, device);
                lines.Add("[" + device + "]");
                lines.Add("ModelID=" + DeviceRunner.ModelId.ToString(CultureInfo.InvariantCulture));
                lines.Add("EventType=0");
                File.WriteAllLines(file, lines.ToArray());
            }
            return 0;
        }

        static string GetValue(string[] args, string prefix)
        {
            foreach (string arg in args)
            {
                if (arg.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return arg.Substring(prefix.Length).Trim('"');
                }
            }
            return null;
        }

        /// <summary>The lines of the INI file without the given section, so other devices stay.</summary>
        static List<string> RemoveSection(string file, string section)
        {
            List<string> lines = new List<string>();
            if (!File.Exists(file))
            {
                return lines;
            }
            bool skip = false;
            foreach (string line in File.ReadAllLines(file))
            {
                string text = line.Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    skip = text == "[" + section + "]";
                }
                if (!skip)
                {
                    lines.Add(line);
                }
            }
            return lines;
        }
    }
}
