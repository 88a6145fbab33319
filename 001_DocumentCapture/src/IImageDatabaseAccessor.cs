/*
 * Public contract for anything able to hand back an ImageDatabase instance.
 */
namespace DocumentCapture
{
    public interface IImageDatabaseAccessor
    {
        ImageDatabase GetDatabase();
    }
}
