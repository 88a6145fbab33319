namespace DocumentCapture
{
    /// <summary>
    /// Colour mode of a scan.
    /// </summary>
    public enum ImageType
    {
        BW,
        Color,
        Gray,
        Auto
    }
}
