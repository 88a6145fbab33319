namespace Mivolix.DocumentCapture.Action
{
    /// <summary>
    /// The longest side an image is scaled down to before upload; Original uploads it as it is.
    /// The action names the sizes Size_*, its settings UI Pixel*: both name the same values.
    /// </summary>
    public enum ImageSize
    {
        Original,
        Size_2048,
        Size_1600,
        Size_1024,
        Size_800,
        Pixel2048 = Size_2048,
        Pixel1600 = Size_1600,
        Pixel1024 = Size_1024,
        Pixel800 = Size_800
    }
}
