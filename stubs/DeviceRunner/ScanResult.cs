// Stand-in for the scanner driver's scan result code, returned by the stand-in DeviceRunner.DoScan.
namespace DocumentCaptureCore
{
    public enum ScanResult
    {
        Success,
        Canceled,
        Error
    }
}
