/*
 * Three levels, Low, Medium and High, with the values 0, 1 and 2.
 */
namespace DocumentCapture
{
    internal enum BlankPageDetectionLevel
    {
        Low,
        Medium,
        High
    }
}
