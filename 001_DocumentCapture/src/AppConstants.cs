/*
 * Publishes one public constant, MaxNameLen, fixed at compile time as 100.
 */
namespace DocumentCapture
{
    public static class AppConstants
    {
        public const int MaxNameLen = 100;
    }
}
