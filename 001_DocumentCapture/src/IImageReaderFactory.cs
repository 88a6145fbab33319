using Mivolix.Imaging.IO;

namespace Mivolix.Imaging
{
    /// <summary>
    /// Opens a line reader on a database item; null when the file is not one it reads.
    /// </summary>
    public interface IImageReaderFactory
    {
        IImageReader Create(IImageFile file);
    }
}
