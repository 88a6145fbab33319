namespace Mivolix.Imaging
{
    /// <summary>
    /// A database item as its readers see it: its file and its properties.
    /// </summary>
    public interface IImageFile
    {
        string FileName { get; }
        object GetProperty(string keyword);
    }
}
