using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// Reads an image line by line. Lines are top-down in GDI+ layout: 24bpp is B, G, R;
    /// 32bpp is B, G, R, A; indexed formats hold palette indices (1bpp packed MSB first).
    /// </summary>
    public interface IImageReader : IDisposable
    {
        int Width { get; }
        int Height { get; }
        int HorizontalResolution { get; }
        int VerticalResolution { get; }
        PixelFormat PixelFormat { get; }
        Color[] Palette { get; }
        int Stride { get; }
        /// <summary>Reads the next line into buffer; false when no line is left.</summary>
        bool ReadLine(byte[] buffer);
        void SeekToBegin();
        Bitmap CreateBitmap();
        string FileName { get; }
        object GetProperty(string keyword);
    }
}
