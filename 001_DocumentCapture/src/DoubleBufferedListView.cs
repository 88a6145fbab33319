/*
 * A ListView that turns on double buffering in its constructor, drawing off-screen before showing.
 */
using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// ダブルバッファリングにより、OnPaintの発生回数を抑制した
    /// </summary>
    class DoubleBufferedListView : ListView
    {
        public DoubleBufferedListView()
        {
            this.DoubleBuffered = true;
        }
    }
}
