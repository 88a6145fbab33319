/*
 * Lists standard paper formats, plus the AUTO and UserDefined choices.
 */
namespace DocumentCapture
{
    internal enum PaperSize
    {
        A3,
        A4,
        A5,
        A6,
        B4,
        B5,
        Legal,
        Letter,
        Tabloid,
        AUTO,
        UserDefined
    }
}
