using System.Drawing;
using System.Drawing.Imaging;
using Mivolix.Imaging.IO;

namespace DocumentCapture
{
    /// <summary>
    /// Creates an open writer; the caller disposes it. The effects pass an empty file name and
    /// leave the choice of file to the factory.
    /// </summary>
    public interface IImageWriterFactory
    {
        IImageWriter CreateFileWriter(string fileName, int width, int height, PixelFormat format, int horizontalDPI, int verticalDPI, Color[] palette);
    }
}
