namespace DocumentCapture
{
    /// <summary>
    /// One scanner driver from the device list file.
    /// </summary>
    internal class DriverProperty
    {
        public string Name { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
    }
}
