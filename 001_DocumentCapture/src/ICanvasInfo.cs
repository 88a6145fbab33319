/*
 * Read-only view of a canvas's size and its horizontal and vertical scroll positions.
 */
using System.Drawing;

namespace DocumentCapture
{
    public interface ICanvasInfo
    {
        Size CanvasSize { get; }
        int HorizontalScrollPosition { get; }
        int VerticalScrollPosition { get; }
    }
}
