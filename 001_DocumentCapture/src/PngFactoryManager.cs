using DocumentCapture;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// Holds the writer factory the program encodes PNG files with.
    /// </summary>
    public sealed class PngFactoryManager
    {
        static readonly PngFactoryManager instance = new PngFactoryManager();

        PngFactoryManager()
        {
        }

        public static PngFactoryManager Instance
        {
            get { return instance; }
        }

        public IImageWriterFactory Factory { get; set; }
    }
}
