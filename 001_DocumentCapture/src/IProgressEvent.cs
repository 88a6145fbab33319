/*
 * Declares an internal interface exposing a standard ProgressChanged event.
 */
namespace DocumentCapture
{
    interface IProgressEvent
    {
        event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;
    }
}
