namespace DocumentCapture
{
    /// <summary>
    /// Folder a save goes to. UserDefined and Other are one member: the folder the user typed.
    /// </summary>
    public enum TargetFolderIndex
    {
        MyPicture,
        Document,
        UserDefined,
        Other = UserDefined
    }
}
