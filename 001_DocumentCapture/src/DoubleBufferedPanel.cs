using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// Double-buffered panel for the preview. Ctrl+wheel raises WheelZoom instead of scrolling.
    /// </summary>
    public class DoubleBufferedPanel : Panel
    {
        public event MouseEventHandler WheelZoom;

        public DoubleBufferedPanel()
        {
            this.DoubleBuffered = true;
            this.ResizeRedraw = true;
            this.SetStyle(ControlStyles.Selectable, true);
        }

        // Takes the focus on a click so that the wheel reaches the panel.
        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.Focus();
            base.OnMouseDown(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                MouseEventHandler handler = this.WheelZoom;
                if (handler != null)
                {
                    handler(this, e);
                }
                HandledMouseEventArgs handled = e as HandledMouseEventArgs;
                if (handled != null)
                {
                    handled.Handled = true;
                }
                return;
            }
            base.OnMouseWheel(e);
        }
    }
}
