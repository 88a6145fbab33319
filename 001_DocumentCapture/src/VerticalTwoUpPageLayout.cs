/*
 * Lays out images two to a page and draws the page under the current vertical scroll position.
 * AddPageItem is called once per image in order, and every second image or the last image closes a
 * page. Closing a page stores rectangles for its items and one scroll range sized from the
 * combined height. DrawPage uses only the sizes of the stored rectangles and recomputes positions,
 * drawing the second image under the first, each centred on the canvas width.
 */
using System.Collections.Generic;
using System.Drawing;

using DocumentCapture;

namespace DocumentCapture
{
    internal class VerticalTwoUpPageLayout : IPageLayout
    {
        public Size TotalSize
        {
            get { return this.totalSize; }
        }

        private readonly ICanvasInfo canvasInfo;

        private readonly List<Range> pageRanges = new List<Range>();
        private Size totalSize = Size.Empty;

        private readonly List<Rectangle> itemRectangles = new List<Rectangle>();
        /// <summary>
        /// The earlier item's size, so the second item of a page can be laid out with the first.
        /// </summary>
        private Size prevSize = Size.Empty;
        private int addCount;

        public VerticalTwoUpPageLayout(ICanvasInfo canvasInfo)
        {
            this.canvasInfo = canvasInfo;
            this.totalSize.Height = 16;
        }

        public int FindPage(int position)
        {
            return Range.FindIndex(position, this.pageRanges);
        }

        public Range GetPageRange(int page)
        {
            if (this.pageRanges.Count > page && page >= 0)
            {
                return this.pageRanges[page];
            }
            return new Range(0, 1);
        }

        public Rectangle GetItemRectangle(int index)
        {
            if (index >= 0 && index < this.itemRectangles.Count)
            {
                return this.itemRectangles[index];
            }
            return Rectangle.Empty;
        }

        public int LayoutPageCount
        {
            get { return this.pageRanges.Count; }
        }

        public void AddPageItem(Size drawSize, bool isLastImage)
        {
            // Tested before the increment: addCount is odd only for the second image of a page.
            bool completesPage = (addCount % 2 == 1) || isLastImage;
            this.addCount++;
            if ((this.addCount % 2) == 1)
            {
                // The first item of a page has no earlier item on it.
                this.prevSize = Size.Empty;
            }
            if (completesPage)
            {
                // The cell is the two heights plus 32 tall and the two widths plus 32 wide, never
                // smaller than the canvas; for a lone item prevSize is empty, so the cell comes
                // from this image alone.
                int height = System.Math.Max(this.prevSize.Height + drawSize.Height + 32, this.canvasInfo.CanvasSize.Height);
                int width = System.Math.Max(this.prevSize.Width + drawSize.Width + 32, this.canvasInfo.CanvasSize.Width);

                int imageOffsetX = System.Math.Max((16), (width - this.prevSize.Width - drawSize.Width) / 2);
                // A pair stores the first item on the left and the second directly to its right,
                // each centred vertically in the cell; Y includes totalSize.Height, which already
                // holds the margin and all earlier cells.
                if ((this.addCount % 2) == 0)
                {
                    this.itemRectangles.Add(new Rectangle(imageOffsetX, this.totalSize.Height - 3 + (height - this.prevSize.Height) / 2, this.prevSize.Width, this.prevSize.Height));
                    this.itemRectangles.Add(new Rectangle(imageOffsetX + this.prevSize.Width, this.totalSize.Height + 6 + (height - drawSize.Height) / 2, drawSize.Width, drawSize.Height));
                }
                else
                {
                    this.itemRectangles.Add(new Rectangle(imageOffsetX, this.totalSize.Height + 6 + (height - drawSize.Height) / 2, drawSize.Width, drawSize.Height));
                }

                // Width tracks only the widest single image, while height accumulates each page's
                // cell height.
                this.totalSize.Width = System.Math.Max(this.totalSize.Width, drawSize.Width);
                this.totalSize.Height += height;


                int cellHeight = height;
                int top = 0;
                if (this.pageRanges.Count > 0)
                {
                    top = this.pageRanges[this.pageRanges.Count - 1].Bottom;
                }
                // A 1100-high cell on an 800-high canvas gets a range from top to top + 301; a
                // cell that fits gets one position.
                if (cellHeight <= this.canvasInfo.CanvasSize.Height)
                {
                    this.pageRanges.Add(new Range(top, top + 1));
                }
                else
                {
                    this.pageRanges.Add(new Range(top, top + cellHeight - this.canvasInfo.CanvasSize.Height + 1));
                }
            }
            // Saved after layout for the next call, and cleared at the start of each page.
            this.prevSize = drawSize;
        }

        public int[] GetDisplayItemIndexList()
        {
            int cp = Range.FindIndex(this.canvasInfo.VerticalScrollPosition, pageRanges);

            if (cp * 2 + 2 <= this.itemRectangles.Count)
            {
                return new int[] { cp * 2, cp * 2 + 1 };
            }
            else
            {
                return new int[] { cp * 2 };
            }
        }

        public Rectangle DrawPage(Graphics g, int itemIndex, ImageDatabase imageDatabase)
        {
            if (itemIndex >= 0 && itemIndex < this.itemRectangles.Count)
            {
                Rectangle itemRc = itemRectangles[itemIndex];
                int pageIndex = Range.FindIndex(this.canvasInfo.VerticalScrollPosition, pageRanges);

                if ((pageIndex * 2 == itemIndex) || (pageIndex * 2 + 1 == itemIndex))
                {
                    Image image = imageDatabase.GetImage(itemIndex);
                    if (image != null)
                    {
                        // Centres this image on the canvas width with at least 16 pixels of
                        // margin, ignoring the stored X.
                        int imageOffsetX = System.Math.Max(16, (this.canvasInfo.CanvasSize.Width - itemRc.Width) / 2);

                        Rectangle upperRc = itemRectangles[pageIndex * 2];
                        Rectangle lowerRc = Rectangle.Empty;

                        // When the page has no second item, the lower image is treated as empty.
                        if (pageIndex * 2 + 1 < imageDatabase.ItemCount)
                        {
                            lowerRc = itemRectangles[pageIndex * 2 + 1];
                        }

                        // Centres the pair vertically, e.g. a 1000-high canvas with images 400 and
                        // 300 high gives 150; a lone image moves to the top at 16.
                        int imageOffsetY = System.Math.Max((this.canvasInfo.CanvasSize.Height - lowerRc.Height - upperRc.Height) / 2, (16));

                        if (pageIndex * 2 + 1 >= imageDatabase.ItemCount)
                        {
                            imageOffsetY = 16;
                        }
                        int pageOffsetY = this.canvasInfo.VerticalScrollPosition - pageRanges[pageIndex].Top;
                        int pageOffsetX = this.canvasInfo.HorizontalScrollPosition;

                        // With that 150, the upper image's top is 147 and the lower one's is 150 +
                        // 400 + 6 = 556, both less the scroll distance into the page.
                        if ((itemIndex % 2) == 0)
                        {
                            itemRc.Offset(-itemRc.Left + imageOffsetX - pageOffsetX, imageOffsetY - itemRc.Top - pageOffsetY - 3);
                        }
                        else
                        {
                            itemRc.Offset(-itemRc.Left + imageOffsetX - pageOffsetX, imageOffsetY - itemRc.Top + upperRc.Height - pageOffsetY + 6);
                        }
                        ImageRenderer.DrawImage(g, (Bitmap)image, itemRc);
                    }
                }
                // Items off the current page, or with no image, return their stored rectangle
                // without drawing.
                return itemRc;
            }
            else
            {
                return Rectangle.Empty;
            }
        }
    }
}
