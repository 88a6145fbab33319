using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// 製品独自のレンダラ
    /// </summary>
    public class CustomRenderer : ToolStripProfessionalRenderer
    {
    }
}
