/*
 * Delegate type taking an image transform, item indices and a progress handler, returning nothing.
 */
using System.ComponentModel;

namespace DocumentCapture
{
    internal delegate void DoTransformDelegate(IImageTransform transformCmd, int[] itemIndices, ProgressChangedEventHandler handler);
}
