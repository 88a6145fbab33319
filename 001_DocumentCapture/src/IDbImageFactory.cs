namespace Mivolix.Imaging
{
    /// <summary>
    /// Decodes the display image of a file; CreateImage returns null when it cannot.
    /// </summary>
    public interface IDbImageFactory
    {
        bool CanCreate(string file);
        IDbImage CreateImage(string file);
    }
}
