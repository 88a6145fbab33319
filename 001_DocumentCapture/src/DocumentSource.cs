namespace DocumentCapture
{
    /// <summary>Where the scanner takes the paper from.</summary>
    internal enum DocumentSource
    {
        Flatbed,
        ADF,
        Auto,
        DuplexADF,
        Stitching,
        SingleCarrierSheet,
        DoubleCarrierSheet
    }
}
