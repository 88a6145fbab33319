namespace DocumentCaptureCore
{
    /// <summary>
    /// Answer to a file name that already exists: a new name, overwrite, or stop the save.
    /// </summary>
    public enum FileNameCreationMode
    {
        New,
        Overwrite,
        Cancel
    }
}
