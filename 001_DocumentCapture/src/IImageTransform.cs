using System;
using System.Drawing;

namespace DocumentCapture
{
    /// <summary>
    /// A command that turns one page image into a new one.
    /// </summary>
    internal interface IImageTransform
    {
        event EventHandler RequestMemory;
        Image DoCommand(Image img);
    }
}
