/*
 * Produces image names, either from a base name or from a naming scheme.
 */
namespace DocumentCapture
{
    interface IImageNameProvider
    {
        string Create(string baseName);
        string CreateNew(FileNamingScheme scheme);
    }
}
