namespace DocumentCaptureCore
{
    /// <summary>
    /// Receives the progress of a project run.
    /// </summary>
    internal interface IProjectProgressCallback
    {
    }
}
