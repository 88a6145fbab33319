namespace DocumentCapture
{
    /// <summary>
    /// File format of a save. MultiTiff and MultiPng write every page into one file; MultiPng is
    /// the multi-page PDF.
    /// </summary>
    public enum SaveFormat
    {
        Bmp,
        Jpeg,
        Tiff,
        MultiTiff,
        Png,
        MultiPng
    }
}
