/*
 * A track bar that turns on the control style allowing a transparent BackColor.
 */
using System.Windows.Forms;

namespace DocumentCapture
{
    public sealed class TransparentTrackBar : TrackBar
    {
        public TransparentTrackBar()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }
    }
}
