namespace DocumentCapture
{
    /// <summary>
    /// A recognition filter (barcode or OCR) applied to the pages before a save.
    /// </summary>
    public interface IImageFilterSetting
    {
    }

    /// <summary>
    /// Barcode filter made from a barcode naming item.
    /// </summary>
    public class BarcodeFilterSetting : IImageFilterSetting
    {
        public object BarcodeSettings { get; set; }
    }

    /// <summary>
    /// OCR filter made from an OCR naming item.
    /// </summary>
    public class OcrFilterSetting : IImageFilterSetting
    {
        public object OcrSettings { get; set; }
    }
}
