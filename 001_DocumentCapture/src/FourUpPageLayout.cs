/*
 * Lays out images four to a page in a two-by-two grid and draws the page under the current
 * vertical scroll position. AddPageItem is called once per image in order. It first places each
 * image in a half-canvas cell. When a fourth image or the last image arrives, it recomputes that
 * page's grid from the sizes of all its images and appends one scroll range for the page. Item
 * rectangles are relative to the top of their page, and DrawPage shifts them by the scroll
 * distance into the current page.
 */
using System.Collections.Generic;
using System.Drawing;

using DocumentCapture;

namespace DocumentCapture
{
    internal class FourUpPageLayout : IPageLayout
    {
        private readonly ICanvasInfo canvasInfo;
        private int addCount;

        /// <summary>
        /// One entry per completed page, holding the vertical scroll positions that show that page;
        /// each new page starts at the previous entry's Bottom.
        /// </summary>
        private readonly List<Range> pageRanges = new List<Range>();
        private Size totalSize = Size.Empty;

        /// <summary>
        /// Indexed in image order, so image n is on page n / 4 in slot n % 4: 0 top-left, 1
        /// top-right, 2 bottom-left, 3 bottom-right.
        /// </summary>
        private readonly List<Rectangle> itemRectangles = new List<Rectangle>();
        private Size prevSize = Size.Empty;

        public FourUpPageLayout(ICanvasInfo canvasInfo)
        {
            this.canvasInfo = canvasInfo;
            // Starts the height at the 16-pixel margin used throughout the layout, so an empty
            // layout still reports that margin.
            this.totalSize.Height = 16;
        }

        public int LayoutPageCount
        {
            get { return this.pageRanges.Count; }
        }

        public Size TotalSize
        {
            get { return this.totalSize; }
        }

        public int FindPage(int position)
        {
            return Range.FindIndex(position, this.pageRanges);
        }

        public Rectangle GetItemRectangle(int index)
        {
            if (index >= 0 && index < this.itemRectangles.Count)
            {
                return this.itemRectangles[index];
            }
            return Rectangle.Empty;
        }

        public Range GetPageRange(int page)
        {
            if (this.pageRanges.Count > page && page >= 0)
            {
                return this.pageRanges[page];
            }
            // A page outside the list yields a range starting at 0, so callers always get a usable
            // range.
            return new Range(0, 1);
        }

        public void AddPageItem(Size drawSize, bool isLastImage)
        {
            // The count is read before the increment, so position is this image's zero-based
            // index; it is reduced to the slot within page i below.
            int position = this.addCount++;
            int w = this.canvasInfo.CanvasSize.Width / 2;
            int h = this.canvasInfo.CanvasSize.Height / 2;
            // A page closes on positions 3, 7, 11 and so on, or on the last image, which can leave
            // the final page with fewer than four items.
            bool completesPage = ((position > 0) && (((position + 1) % 4) == 0)) || isLastImage;
            int i = position / 4;
            position %= 4;
            // Provisional cell origin: on a 1000x800 canvas w is 500 and h is 400, so slot 3
            // starts at (516, 416), and AdjustPagePosition moves it to (522, 422).
            int x = (position % 2 * w) + 16;
            int y = (position / 2 * h) + 16;
            // Even slots move 3 pixels up and left and odd slots 6 pixels down and right; both
            // axes test only slot parity.
            AdjustPagePosition(position, ref x, ref y);

            // Centres the image horizontally in its cell and keeps at least 16 pixels above it;
            // the completed-page pass below overwrites X and Y, so only the size survives from
            // here.
            Rectangle item = new Rectangle(x + (w - drawSize.Width) / 2, y + System.Math.Max(16, (h - drawSize.Height) / 2), drawSize.Width, drawSize.Height);
            this.itemRectangles.Add(item);

            this.totalSize.Width = System.Math.Max(this.totalSize.Width, item.Right);
            this.totalSize.Height = System.Math.Max(this.totalSize.Height, item.Bottom);

            if (completesPage)
            {
                // Slots with no image stay Rectangle.Empty, whose zero sizes drop out of the Max
                // calls below, so a partial page is laid out from its real items.
                Rectangle rcImage0 = Rectangle.Empty;
                Rectangle rcImage1 = Rectangle.Empty;
                Rectangle rcImage2 = Rectangle.Empty;
                Rectangle rcImage3 = Rectangle.Empty;
                int itemIndex = i * 4;

                rcImage0 = this.itemRectangles[itemIndex];
                if (this.itemRectangles.Count > itemIndex + 1)
                {
                    rcImage1 = this.itemRectangles[itemIndex + 1];
                }
                if (this.itemRectangles.Count > itemIndex + 2)
                {
                    rcImage2 = this.itemRectangles[itemIndex + 2];
                }
                if (this.itemRectangles.Count > itemIndex + 3)
                {
                    rcImage3 = this.itemRectangles[itemIndex + 3];
                }
                // The page is as wide as the widest left image plus the widest right image plus
                // two 16-pixel margins, but never narrower than the canvas; the height uses the
                // top and bottom rows the same way.
                int cwidth = System.Math.Max(System.Math.Max(rcImage0.Width, rcImage2.Width) + System.Math.Max(rcImage1.Width, rcImage3.Width) + 32, this.canvasInfo.CanvasSize.Width);
                int cheight = System.Math.Max(System.Math.Max(rcImage0.Height, rcImage1.Height) + System.Math.Max(rcImage2.Height, rcImage3.Height) + 32, this.canvasInfo.CanvasSize.Height);

                // imageOffsetX becomes the x of the column boundary, pushed right just far enough
                // to keep the left column 16 pixels from the edge: a 732-wide page with a 500-wide
                // left image gives 366 - 500 = -134, the Max gives 16, the next line leaves 150,
                // and adding 366 gives 516, so the left image starts at 16.
                int imageOffsetX = System.Math.Max(cwidth / 2 - System.Math.Max(rcImage0.Width, rcImage2.Width), (16));
                int imageOffsetY = System.Math.Max(cheight / 2 - System.Math.Max(rcImage0.Height, rcImage1.Height), (16));

                imageOffsetX = imageOffsetX - (cwidth / 2 - System.Math.Max(rcImage0.Width, rcImage2.Width));
                imageOffsetY = imageOffsetY - (cheight / 2 - System.Math.Max(rcImage0.Height, rcImage1.Height));

                // When the left column fits, the shift is 0 and the boundary stays at the page
                // centre.
                imageOffsetX = imageOffsetX + cwidth / 2;
                imageOffsetY = imageOffsetY + cheight / 2;

                // Left images end at the boundary and right images start at it.
                rcImage0.X = System.Math.Max(imageOffsetX - rcImage0.Width, (16));
                rcImage1.X = imageOffsetX;
                rcImage2.X = System.Math.Max(imageOffsetX - rcImage2.Width, (16));
                rcImage3.X = imageOffsetX;

                // Top-row images end above imageOffsetY, centred in the taller top image's height;
                // bottom-row images start at it, centred in the taller bottom image's height.
                rcImage0.Y = System.Math.Max(imageOffsetY - rcImage0.Height - (System.Math.Max(rcImage0.Height, rcImage1.Height) - rcImage0.Height) / 2, (16));
                rcImage1.Y = System.Math.Max(imageOffsetY - rcImage1.Height - (System.Math.Max(rcImage0.Height, rcImage1.Height) - rcImage1.Height) / 2, (16));
                rcImage2.Y = imageOffsetY + (System.Math.Max(rcImage2.Height, rcImage3.Height) - rcImage2.Height) / 2;
                rcImage3.Y = imageOffsetY + (System.Math.Max(rcImage2.Height, rcImage3.Height) - rcImage3.Height) / 2;
                // Only slot 0 is stored here; SetTotalSize stores the other slots.
                this.itemRectangles[itemIndex] = rcImage0;
                SetTotalSize(itemIndex, ref rcImage0, ref rcImage1, ref rcImage2, ref rcImage3);

                AddPageRange(cheight);
            }
        }

        /// <summary>
        /// Writes back and counts toward TotalSize only the slots that have images, so placeholders
        /// for absent slots never enter itemRectangles.
        /// </summary>
        private void SetTotalSize(int itemIndex, ref Rectangle rcImage0, ref Rectangle rcImage1, ref Rectangle rcImage2, ref Rectangle rcImage3)
        {
            this.totalSize.Width = System.Math.Max(rcImage0.Right, this.totalSize.Width);
            this.totalSize.Height = System.Math.Max(this.totalSize.Height, rcImage0.Bottom);

            if (this.itemRectangles.Count > itemIndex + 1)
            {
                this.itemRectangles[itemIndex + 1] = rcImage1;
                this.totalSize.Width = System.Math.Max(rcImage1.Right, this.totalSize.Width);
                this.totalSize.Height = System.Math.Max(this.totalSize.Height, rcImage1.Bottom);
            }
            if (this.itemRectangles.Count > itemIndex + 2)
            {
                this.itemRectangles[itemIndex + 2] = rcImage2;
                this.totalSize.Width = System.Math.Max(rcImage2.Right, this.totalSize.Width);
                this.totalSize.Height = System.Math.Max(this.totalSize.Height, rcImage2.Bottom);
            }
            if (this.itemRectangles.Count > itemIndex + 3)
            {
                this.itemRectangles[itemIndex + 3] = rcImage3;
                this.totalSize.Width = System.Math.Max(rcImage3.Right, this.totalSize.Width);
                this.totalSize.Height = System.Math.Max(this.totalSize.Height, rcImage3.Bottom);
            }
        }

        private void AddPageRange(int cellHeight)
        {

            int top = 0;

            if (this.pageRanges.Count > 0)
            {
                top = pageRanges[pageRanges.Count - 1].Bottom;
            }
            // A page that fits the canvas takes one scroll position; a taller page, e.g. 900 high
            // on a 600-high canvas, gets a range from top to top + 301, covering its 300 overflow
            // pixels.
            if (cellHeight <= this.canvasInfo.CanvasSize.Height)
            {
                this.pageRanges.Add(new Range(top, top + 1));
            }
            else
            {
                this.pageRanges.Add(new Range(top, top + cellHeight - this.canvasInfo.CanvasSize.Height + 1));
            }
        }

        private static void AdjustPagePosition(int i, ref int x, ref int y)
        {
            if ((i % 2) == 0)
            {
                x = x - 3;
            }
            else
            {
                x = x + 6;
            }

            if ((i % 2) == 0)
            {
                y = y - 3;
            }
            else
            {
                y += 6;
            }
        }

        public int[] GetDisplayItemIndexList()
        {
            // The page under the scroll position decides the indices, and the list is cut short
            // when that page has fewer than four images.
            int cp = Range.FindIndex(this.canvasInfo.VerticalScrollPosition, pageRanges);

            if (cp * 4 + 4 <= this.itemRectangles.Count)
            {
                return new int[] { cp * 4, cp * 4 + 1, cp * 4 + 2, cp * 4 + 3 };
            }
            else if (cp * 4 + 3 <= this.itemRectangles.Count)
            {
                return new int[] { cp * 4, cp * 4 + 1, cp * 4 + 2 };
            }
            else if (cp * 4 + 2 <= this.itemRectangles.Count)
            {
                return new int[] { cp * 4, cp * 4 + 1 };
            }
            else
            {
                return new int[] { cp * 4 };
            }
        }

        public Rectangle DrawPage(Graphics g, int itemIndex, ImageDatabase imageDatabase)
        {
            Rectangle rcOut = Rectangle.Empty;

            int pageIndex = Range.FindIndex(this.canvasInfo.VerticalScrollPosition, pageRanges);
            if (pageIndex < 0 || pageIndex >= pageRanges.Count)
            {
                return Rectangle.Empty;
            }
            // Items not on the current page, and items with no image, return Rectangle.Empty
            // without drawing.
            if (itemIndex >= pageIndex * 4 && ((itemIndex) < (pageIndex + 1) * 4))
            {
                Image image = imageDatabase.GetImage(itemIndex);
                // Rectangles are page-relative, so the scroll distance into this page is
                // subtracted along with the horizontal scroll.
                int pageOffsetY = this.canvasInfo.VerticalScrollPosition - pageRanges[pageIndex].Top;
                int pageOffsetX = this.canvasInfo.HorizontalScrollPosition;
                // Slots 0 and 2 draw 3 pixels left and slots 1 and 3 draw 6 pixels right; slots 0
                // and 1 draw 3 pixels up and slots 2 and 3 draw 6 pixels down.
                AdjustOffset(itemIndex, ref pageOffsetY, ref pageOffsetX);
                if (image != null)
                {
                    rcOut = itemRectangles[itemIndex];
                    rcOut.Offset(-pageOffsetX, -pageOffsetY);
                    ImageRenderer.DrawImage(g, (Bitmap)image, rcOut);
                }
            }
            return rcOut;
        }

        private static void AdjustOffset(int itemIndex, ref int pageOffsetY, ref int pageOffsetX)
        {
            if (((itemIndex % 4) == 0) || ((itemIndex % 4) == 2))
            {
                pageOffsetX += 3;
            }
            else
            {
                pageOffsetX -= 6;
            }

            if (((itemIndex % 4) == 0) || ((itemIndex % 4) == 1))
            {
                pageOffsetY += 3;
            }
            else
            {
                pageOffsetY -= 6;
            }
        }
    }
}
