using System.Drawing;
using Mivolix.Imaging.IO;

namespace Mivolix.Imaging
{
    /// <summary>
    /// The page list as the editors see it: line readers, display images and item properties.
    /// </summary>
    public interface IImageDatabase
    {
        IImageReader CreateImageReader(int index);
        Image GetImage(int index);
        object GetImageProperty(int index, string key);
    }
}
