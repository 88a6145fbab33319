/*
 * Declares computing a draw size and zoom ratio from screen info, image info and a PageViewStyle.
 */
namespace DocumentCapture
{
    public interface IPageZoom
    {
        System.Drawing.Size CalcDrawSize(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle);
        double GetZoomRatio(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle);
    }
}
