using System;
using System.Drawing.Imaging;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// Writes an image line by line, top-down, in the layout IImageReader reads.
    /// </summary>
    public interface IImageWriter : IDisposable
    {
        bool WriteLine(byte[] buffer);
        int Stride { get; }
        PixelFormat PixelFormat { get; }
        int Width { get; }
        int Height { get; }
        int Dpi { get; }
    }
}
