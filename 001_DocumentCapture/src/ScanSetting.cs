using DocumentCapture;

namespace DocumentCaptureCore
{
    /// <summary>
    /// The settings of one scan, handed to DeviceRunner.DoScan as an INI file.
    /// </summary>
    internal class ScanSetting
    {
        private const string Section = "ScanSetting";

        /// <summary>
        /// Whether the scanner driver shows its own settings window.
        /// </summary>
        public bool DriverUIVisible { get; set; }

        public void Save(string path)
        {
            IniDocument doc = new IniDocument();
            doc.SetValueAsInt(Section, "DriverUIVisible", this.DriverUIVisible ? 1 : 0);
            doc.Save(path);
        }
    }
}
