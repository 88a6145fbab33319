/*
 * Declares two internal delegates: one takes a percentage, the other takes a
 * ProgressChangedEventHandler.
 */
using System.Windows.Forms;
using System.ComponentModel;

namespace DocumentCapture
{
    internal delegate void ReportProgressHandler(int percentage);
    internal delegate void TaskDelegate(System.ComponentModel.ProgressChangedEventHandler handler);
}
