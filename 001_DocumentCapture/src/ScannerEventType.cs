namespace DocumentCapture
{
    /// <summary>
    /// How a scanner's button events are handled. With Stan the scanner works on its own and
    /// the program neither scans nor loads files.
    /// </summary>
    internal enum ScannerEventType
    {
        None,
        Stan,
        Job
    }
}
