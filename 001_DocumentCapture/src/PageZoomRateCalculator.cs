/*
 * Works out how large a page image is drawn and what zoom ratio that size means, with one class
 * for each zoom mode behind IPageZoom. ActualSizeZoom scales by a stored zoom and by the ratio of
 * screen DPI to image DPI. The fit classes shrink the screen size by PagePresentationManager's
 * margins, split it for multi-page view styles and scale the image to fill it. Their GetZoomRatio
 * calls CalcDrawSize and divides the drawn width by the width the image would have at zoom 1.
 */
using System;
using System.Drawing;

namespace DocumentCapture
{
    /// <summary>
    /// 倍率100%で拡大・縮小を行うクラス
    /// </summary>
    internal class ActualSizeZoom : IPageZoom
    {
        public const double ZoomEpsilon = 0.0001;

        private double pageZoom = 1;
        public Double PageZoom
        {
            get
            {
                return this.pageZoom;
            }
            set
            {
                // Clamps the zoom to 0.001–32, so 0 or a negative value becomes 0.001 and 100
                // becomes 32.
                this.pageZoom = Math.Max(0.001, Math.Min(32.0, value));
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pageZoomRate">倍率</param>
        public ActualSizeZoom(Double pageZoomRate)
        {
            this.PageZoom = pageZoomRate;
        }
        public ActualSizeZoom()
        {
            this.PageZoom = 1;
        }

        #region IPageZoom メンバ

        public Double GetZoomRatio(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            return PageZoom;
        }

        /// <summary>
        /// Converts the image's physical size to screen pixels: 3000 pixels wide at 300 DPI on a 96
        /// DPI screen at zoom 1 gives 3000 * 96 / 300 = 960, and any fraction is truncated.
        /// </summary>
        public Size CalcDrawSize(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            // Without a positive resolution the pixel size is returned unscaled, and PageZoom has
            // no effect.
            if (imageInfo.DpiX <= 0 || imageInfo.DpiY <= 0)
            {
                return imageInfo.Size;
            }

            float formViewX = (float)(screenInfo.DpiX * imageInfo.Size.Width * PageZoom / imageInfo.DpiX);
            float formViewY = (float)(screenInfo.DpiY * imageInfo.Size.Height * PageZoom / imageInfo.DpiY);

            return new Size((int)formViewX, (int)formViewY);
        }

        #endregion
    }

    /// <summary>
    /// 画面の大きさに対して画像が全体的に表示されるように拡大・縮小を行う
    /// </summary>
    internal class PageFitZoom : IPageZoom
    {
        #region IPageZoom メンバ

        public Double GetZoomRatio(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            // This is the drawn width at zoom 1, so the ratio of the fitted width to it is the
            // zoom; an image without a resolution is drawn at its pixel size, as in ActualSizeZoom.
            Double newScale = imageInfo.DpiX > 0 ? screenInfo.DpiX * imageInfo.Size.Width / imageInfo.DpiX : imageInfo.Size.Width;

            Size drawSize = CalcDrawSize(screenInfo, imageInfo, pageViewStyle);
            // For example, a 2000 pixel wide, 200 DPI image on a 96 DPI screen is 960 pixels wide
            // at zoom 1, so a fitted width of 480 gives a zoom of 0.5.
            Double newZoom = drawSize.Width / newScale;
            
            return newZoom;
        }

        #endregion

        #region IPageZoom メンバ

        public Size CalcDrawSize(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            Size screenSize = screenInfo.Size;
            Size originalSize = imageInfo.Size;
            
            // The margin is taken off both sides, and at least 1 pixel is kept so the ratio below
            // never divides by zero.
            screenSize.Width = Math.Max(1, screenSize.Width - (PagePresentationManager.PageItemMargin * 2));
            screenSize.Height = Math.Max(1, screenSize.Height - (PagePresentationManager.PageItemMargin * 2));

            if (pageViewStyle == PageViewStyle.TwoUpContinuous
                || pageViewStyle == PageViewStyle.TwoUp || pageViewStyle == PageViewStyle.FourUp)
            {
                // Side-by-side styles halve the width left after the centre gap, for example (1000
                // - 6) / 2 = 497.
                screenSize.Width = (screenSize.Width - PagePresentationManager.PageCenterMargin) / 2;
            }
            if (pageViewStyle == PageViewStyle.VerticalTwoUp || pageViewStyle == PageViewStyle.FourUp)
            {
                screenSize.Height = (screenSize.Height - PagePresentationManager.PageCenterMargin) / 2;
            }

            // Comparing height-to-width ratios picks the limiting side: when the area is
            // relatively taller than the image, the width sets the size.
            double screenHeightRate = (double)screenSize.Height / (double)screenSize.Width;
            double imageHeightRate = (double)originalSize.Height / (double)originalSize.Width;

            if (screenHeightRate > imageHeightRate)
            {
                // For example, a 1000x1500 image in a 497x800 area (ratio 1.61 > 1.5) becomes 497
                // wide and 1500 * 497 / 1000 = 745 high.
                Int32 newHeight = originalSize.Height * screenSize.Width / originalSize.Width;
                return new Size(screenSize.Width, newHeight);
            }
            else
            {
                return new Size(originalSize.Width * screenSize.Height / originalSize.Height, screenSize.Height);
            }
        }

        #endregion
    }

    /// <summary>
    /// 画面の高さに合わせて拡大・縮小を行う
    /// </summary>
    internal class HeightFitZoom : IPageZoom
    {
        #region IPageZoom メンバ

        public Double GetZoomRatio(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            Double newScale = imageInfo.DpiX > 0 ? screenInfo.DpiX * imageInfo.Size.Width / imageInfo.DpiX : imageInfo.Size.Width;

            Size drawSize = CalcDrawSize(screenInfo, imageInfo, pageViewStyle);
            Double newZoom = drawSize.Width / newScale;

            return newZoom;
        }

        #endregion

        #region IPageZoom メンバ

        public Size CalcDrawSize(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            Size screenSize = screenInfo.Size;
            Size originalSize = imageInfo.Size;

            // Stacked styles fit two pages into the height: an 832 pixel screen gives (832 - 32 -
            // 6) / 2 = 397.
            if (pageViewStyle == PageViewStyle.VerticalTwoUp || pageViewStyle == PageViewStyle.FourUp)
            {
                var targetHeight = ((screenSize.Height - (PagePresentationManager.PageItemMargin * 2)) -
                    PagePresentationManager.PageCenterMargin) / 2;
                var imageWidth = originalSize.Width * targetHeight / originalSize.Height;
                return new Size(imageWidth, targetHeight);
            }

            var paddedScreenHeight = screenSize.Height - (PagePresentationManager.PageItemMargin * 2);
            // The width keeps the aspect ratio with integer math, so a 1000x2000 image at 768 high
            // becomes 384 wide; the screen width is not consulted here.
            var paddedScreenWidth = originalSize.Width * paddedScreenHeight / originalSize.Height;
            return new Size(paddedScreenWidth, paddedScreenHeight);
        }

        #endregion
    }

    /// <summary>
    /// 画像の横幅に合わせて拡大・縮小を行う
    /// </summary>
    internal class WidthFitZoom : IPageZoom
    {
        #region IPageZoom メンバ

        public Double GetZoomRatio(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            Double newScale = imageInfo.DpiX > 0 ? screenInfo.DpiX * imageInfo.Size.Width / imageInfo.DpiX : imageInfo.Size.Width;

            Size drawSize = CalcDrawSize(screenInfo, imageInfo, pageViewStyle);
            Double newZoom = drawSize.Width / newScale;

            return newZoom;
        }

        #endregion

        #region IPageZoom メンバ

        public Size CalcDrawSize(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            Size screenSize = screenInfo.Size;
            Size originalSize = imageInfo.Size;

            if (pageViewStyle == PageViewStyle.SinglePageContinuous
                || pageViewStyle == PageViewStyle.SinglePage || pageViewStyle == PageViewStyle.VerticalTwoUp)
            {
                // Single-column styles take the screen width less both margins and the centre gap,
                // for example 1000 - 32 - 6 = 962, and scale the height to match.
                Int32 newHeight = originalSize.Height * (screenSize.Width -
                    (PagePresentationManager.PageItemMargin * 2) - PagePresentationManager.PageCenterMargin) / originalSize.Width;
                return new Size(screenSize.Width - PagePresentationManager.PageCenterMargin - (PagePresentationManager.PageItemMargin * 2), newHeight);
            }
            else if (pageViewStyle == PageViewStyle.TwoUpContinuous
                || pageViewStyle == PageViewStyle.TwoUp || pageViewStyle == PageViewStyle.FourUp)
            {
                // Side-by-side styles give each page half of that width, which is 481 for a 1000
                // pixel screen.
                Int32 newHeight = originalSize.Height * (screenSize.Width - PagePresentationManager.PageCenterMargin
                    - (PagePresentationManager.PageItemMargin * 2)) / 2 / originalSize.Width;
                return new Size((screenSize.Width - PagePresentationManager.PageCenterMargin - (PagePresentationManager.PageItemMargin * 2))/2, newHeight);
            }
            else
            {
                // Any other style yields an empty size, which makes GetZoomRatio return 0.
                return Size.Empty;
            }
        }

        #endregion
    }
}
