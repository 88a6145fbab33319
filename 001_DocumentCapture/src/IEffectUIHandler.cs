/*
 * Hooks for an image's mouse down, move and up events and its paint event, each given canvas and
 * image sizes; the move hook may swap the cursor via ref.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DocumentCapture
{
    internal interface IEffectUIHandler
    {
        void OnBeforeImageMouseDown(MouseEventArgs e, Size canvasSize, Size imageSize);
        void OnBeforeImageMouseMove(MouseEventArgs e, Size canvasSize, Size imageSize, ref Cursor cursor);
        void OnBeforeImageMouseUp(MouseEventArgs e, Size canvasSize, Size imageSize);
        void OnBeforeImageDrawItem(PaintEventArgs e, Size canvasSize, Size imageSize);
    }
}
