// Namespaces that files import and that hold no type of this program.

// ImageProcessorForm imports these two.
namespace Mivolix.Common
{
}

namespace Mivolix.Common.Property
{
}

// AutoLevelEffect and SepiaEffect import this one.
namespace Mivolix.Scan.ImageIO2
{
}
