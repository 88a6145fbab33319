/*
 * Imports user32 SetForegroundWindow, which asks Windows to bring the given window to the
 * foreground.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DocumentCapture
{
    internal static class UnsafeNativeMethods
    {
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
