namespace DocumentCapture
{
    /// <summary>
    /// What a scanner can do, from its section of the capability file.
    /// </summary>
    internal class ScannerCapability
    {
        public ScannerCapability()
        {
        }

        public ScannerCapability(string capabilityIniPath, string deviceName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(capabilityIniPath);
            this.SupportCustomUI = doc.GetValueAsInt(deviceName, "SupportCustomUI", 0) != 0;
        }

        public bool SupportCustomUI { get; private set; }
    }
}
