using System;
using System.Globalization;
using System.IO;

namespace DocumentCapture
{
    /// <summary>
    /// The folders and files where the program and the device runner keep their data.
    /// </summary>
    internal static class SpecialPath
    {
        /// <summary>
        /// The user's data folder; it is created when it does not exist yet.
        /// </summary>
        public static string PhotoScanDataFolder
        {
            get
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Document Capture");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// The folder of the program itself, which holds the built-in .plg files.
        /// </summary>
        public static string AppInfoFolder
        {
            get { return Path.GetDirectoryName(typeof(SpecialPath).Assembly.Location); }
        }

        public static string ActionExtensionsDir
        {
            get { return Path.Combine(AppInfoFolder, "Actions"); }
        }

        public static string EventInfoDir
        {
            get { return Path.Combine(AppInfoFolder, "Events"); }
        }

        /// <summary>
        /// Written by DeviceRunner.exe /E: [AllMivolixDS] count, name0 ...
        /// </summary>
        public static string DeviceListFile
        {
            get { return Path.Combine(DeviceDataFolder, "DeviceList.ini"); }
        }

        /// <summary>
        /// Written by DeviceRunner.exe /M: one [device name] section per device, with its ModelID.
        /// </summary>
        public static string DeviceInfoFile
        {
            get { return Path.Combine(DeviceDataFolder, "DeviceInfo.ini"); }
        }

        /// <summary>
        /// Written by DeviceRunner.exe /P: one [device name] section per device.
        /// </summary>
        public static string ScannerCapabilityFile
        {
            get { return Path.Combine(DeviceDataFolder, "ScannerCapability.ini"); }
        }

        public static string EventMappingFile
        {
            get { return Path.Combine(PhotoScanDataFolder, "EventMapping.ini"); }
        }

        /// <summary>
        /// The folder of one scanner model, which holds its AppInfo1 and actions folders.
        /// </summary>
        public static string GetDeviceDirectory(DeviceInfo device)
        {
            return Path.Combine(DeviceDataFolder, "Model" + device.ModelId.ToString("X4", CultureInfo.InvariantCulture));
        }

        private static string DeviceDataFolder
        {
            get { return Path.Combine(PhotoScanDataFolder, "Devices"); }
        }
    }
}
