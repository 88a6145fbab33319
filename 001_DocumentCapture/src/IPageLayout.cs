/*
 * Declares a page layout contract that takes item sizes, reports item rectangles, page ranges,
 * page count and total size, and draws items from an ImageDatabase.
 */
using System;

namespace DocumentCapture
{
    public interface IPageLayout
    {
        int[] GetDisplayItemIndexList();
        void AddPageItem(System.Drawing.Size drawSize, bool isLastImage);
        System.Drawing.Rectangle DrawPage(System.Drawing.Graphics g, int itemIndex, ImageDatabase imageDatabase);
        System.Drawing.Size TotalSize { get; }
        int LayoutPageCount { get; }
        System.Drawing.Rectangle GetItemRectangle(int index);
        Range GetPageRange(int page);
        int FindPage(int position);

    }
}
