/*
 * Items are stacked top to bottom as they are added. AddPageItem puts each page at the current
 * total height, stores its rectangle and its vertical range at the same index, and widens
 * TotalSize to the widest page. FindPage and GetDisplayItemIndexList search those ranges, the
 * latter at the current scroll offset. DrawPage takes only the size of a stored rectangle.
 */
using System.Collections.Generic;
using System.Drawing;

namespace DocumentCapture
{
    /// <summary>
    /// Lays items out one to a page; item n makes up page n. A page is the item's draw size with
    /// the page margin on every side, and is drawn centred in the canvas at the scroll position.
    /// </summary>
    internal class SingleImageLayout : IPageLayout
    {
        private readonly ICanvasInfo canvasInfo;

        private readonly List<Range> pageRanges = new List<Range>();
        private readonly List<Rectangle> itemRectangles = new List<Rectangle>();
        private Size totalSize = Size.Empty;

        public SingleImageLayout(ICanvasInfo canvasInfo)
        {
            this.canvasInfo = canvasInfo;
        }

        public Size TotalSize
        {
            get { return this.totalSize; }
        }

        public int LayoutPageCount
        {
            get { return this.pageRanges.Count; }
        }

        public int FindPage(int position)
        {
            return Range.FindIndex(position, this.pageRanges);
        }

        public Range GetPageRange(int page)
        {
            // An out-of-range page gives Range(0, 1) instead of throwing.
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

        public void AddPageItem(Size drawSize, bool isLastImage)
        {
            int margin = PagePresentationManager.PageItemMargin;
            // With a margin of 10, a 400x300 item on an empty layout makes a 420x320 page at y 0
            // with range 0 to 320, and the next page starts at y 320.
            Rectangle page = new Rectangle(0, this.totalSize.Height, drawSize.Width + margin * 2, drawSize.Height + margin * 2);
            this.itemRectangles.Add(page);
            this.pageRanges.Add(new Range(page.Top, page.Bottom));
            this.totalSize.Width = System.Math.Max(this.totalSize.Width, page.Width);
            this.totalSize.Height = page.Bottom;
        }

        public int[] GetDisplayItemIndexList()
        {
            // Negating the zero-or-negative scroll position gives the distance scrolled down. In
            // the example above, a position of -350 looks up 350, which lies in the second page.
            return new int[] { Range.FindIndex(-this.canvasInfo.VerticalScrollPosition, this.pageRanges) };
        }

        public Rectangle DrawPage(Graphics g, int itemIndex, ImageDatabase imageDatabase)
        {
            if (itemIndex < 0 || itemIndex >= this.itemRectangles.Count)
            {
                return Rectangle.Empty;
            }
            int margin = PagePresentationManager.PageItemMargin;
            Size page = this.itemRectangles[itemIndex].Size;
            // With a canvas 600 wide, a page 420 wide and a margin of 10, the image lands at x
            // (600 - 420) / 2 + 10 = 100, with width 400. A canvas narrower than the page pins it
            // to the left edge through Max(0, ...).
            Size canvas = this.canvasInfo.CanvasSize;
            // The scroll positions are zero or negative (AutoScrollPosition), so adding them moves
            // the page up and left.
            Rectangle rc = new Rectangle(
                System.Math.Max(0, (canvas.Width - page.Width) / 2) + margin + this.canvasInfo.HorizontalScrollPosition,
                System.Math.Max(0, (canvas.Height - page.Height) / 2) + margin + this.canvasInfo.VerticalScrollPosition,
                page.Width - margin * 2, page.Height - margin * 2);
            Image image = imageDatabase.GetImage(itemIndex);
            if (image != null)
            {
                ImageRenderer.DrawImage(g, (Bitmap)image, rc);
            }
            return rc;
        }
    }
}
