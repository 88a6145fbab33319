/*
 * Base UserControl whose virtual hooks receive image mouse and paint events with the canvas and
 * image sizes and do nothing unless overridden. The move hook can swap the cursor through its ref
 * parameter.
 */
using System.Windows.Forms;
using System.Drawing;

namespace DocumentCapture
{
    /// <summary>
    /// エフェクトにより差し込まれるUI
    /// </summary>
    public class EffectControl : UserControl, IEffectUIHandler
    {
        public EffectControl() : base()
        {
        }
        
        public virtual void OnBeforeImageMouseDown(MouseEventArgs e, Size canvasSize, Size imageSize)
        {
        }

        public virtual void OnBeforeImageMouseMove(MouseEventArgs e, Size canvasSize, Size imageSize, ref Cursor cursor)
        {
        }

        public virtual void OnBeforeImageMouseUp(MouseEventArgs e, Size canvasSize, Size imageSize)
        {
        }

        public virtual void OnBeforeImageDrawItem(PaintEventArgs e, Size canvasSize, Size imageSize)
        {
        }
    }
}
