// STAND-IN: this file stands for the image library's automatic rotate and deskew filter, which
// cannot be had. Its only callers are MainForm.AutoRotateTransform and AutoDeskewTransform, which
// nothing creates; a real filter (text-orientation and skew detection) would outgrow them. It
// hands back an unchanged copy of the image.
using System.Drawing;

namespace Mivolix.Imaging.Filter
{
    /// <summary>
    /// Stand-in for the automatic rotate and deskew filter: returns a copy of the image as it is.
    /// </summary>
    public class TransformFilter
    {
        public Bitmap AutoRotateImage(Bitmap image)
        {
            return new Bitmap(image);
        }

        public Bitmap AutoDeskewImage(Bitmap image)
        {
            return new Bitmap(image);
        }
    }
}
