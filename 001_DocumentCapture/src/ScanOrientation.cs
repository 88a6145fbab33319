/*
 * Lists no turn, a half turn, both quarter turns and Auto.
 */
namespace DocumentCapture
{
    internal enum ScanOrientation
    {
        Degree0,
        Degree180,
        Right90,
        Left90,
        Auto
    }
}
