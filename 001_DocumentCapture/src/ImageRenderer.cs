using System.Drawing;

namespace DocumentCapture
{
    /// <summary>
    /// Draws a page image scaled into its rectangle on the view.
    /// </summary>
    internal static class ImageRenderer
    {
        public static void DrawImage(Graphics g, Bitmap image, Rectangle dest)
        {
            g.DrawImage(image, dest, new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
        }
    }
}
