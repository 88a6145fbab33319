using System.Drawing;
using Mivolix.Imaging.IO;

namespace Mivolix.Imaging
{
    /// <summary>
    /// A decoded display image of a database item, with the full size and resolution of its file.
    /// </summary>
    public interface IDbImage : IImageReader
    {
        int FrameCount { get; }
        int SelectActiveFrame(int index);
        Size Size { get; }
        new float HorizontalResolution { get; }
        new float VerticalResolution { get; }
        Image Image { get; }
    }
}
