namespace DocumentCaptureCore
{
    /// <summary>
    /// How a project run ended.
    /// </summary>
    internal enum ProjectResultCode
    {
        Success,
        Canceled,
        Error
    }
}
