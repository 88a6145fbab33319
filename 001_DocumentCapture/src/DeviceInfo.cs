namespace DocumentCapture
{
    /// <summary>
    /// A scanner as the device info file describes it.
    /// </summary>
    internal class DeviceInfo
    {
        public DriverProperty DriverInfo { get; set; }
        public ScannerCapability Capability { get; set; }
        public bool PSUSupport { get; set; }
        public int ModelId { get; private set; }
        public ScannerEventType EventType { get; private set; }

        /// <summary>
        /// Reads the [deviceName] section; a missing ModelID gives 0.
        /// </summary>
        public static DeviceInfo Create(string deviceName, IniDocument doc)
        {
            DeviceInfo info = new DeviceInfo();
            info.ModelId = doc.GetValueAsInt(deviceName, "ModelID", 0);
            info.EventType = (ScannerEventType)doc.GetValueAsInt(deviceName, "EventType", (int)ScannerEventType.None);
            return info;
        }
    }
}
