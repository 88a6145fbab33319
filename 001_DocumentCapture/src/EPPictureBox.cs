using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// Picture box of the zoom window and the image editors.
    /// </summary>
    public class EPPictureBox : PictureBox
    {
    }
}
