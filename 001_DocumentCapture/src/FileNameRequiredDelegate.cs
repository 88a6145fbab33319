namespace DocumentCapture
{
    /// <summary>
    /// Asks how the files of a project run are to be named.
    /// </summary>
    internal delegate DocumentCaptureCore.FileNameCreationMode FileNameRequiredDelegate();
}
