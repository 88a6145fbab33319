// Namespaces that files import and that hold no other type of this program. A C# namespace
// exists only with a type in it, so each holds one empty marker.

namespace Mivolix.Common
{
    /// <summary>Marks the namespace ImageProcessorForm imports.</summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Mivolix.Common.Property
{
    /// <summary>Marks the namespace ImageProcessorForm imports.</summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Mivolix.Scan.ImageIO2
{
    /// <summary>Marks the namespace AutoLevelEffect and SepiaEffect import.</summary>
    internal static class NamespaceMarker
    {
    }
}
