using System.Drawing;

namespace DocumentCapture
{
    /// <summary>
    /// A size in pixels with its resolution, for the screen or for an image.
    /// </summary>
    public struct ImageInfo
    {
        public ImageInfo(Size size, float dpiX, float dpiY)
            : this()
        {
            this.Size = size;
            this.DpiX = dpiX;
            this.DpiY = dpiY;
        }

        public Size Size { get; private set; }
        public float DpiX { get; private set; }
        public float DpiY { get; private set; }
    }
}
