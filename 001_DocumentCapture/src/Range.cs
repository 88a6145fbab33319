/*
 * Holds a vertical span from Top (inclusive) to Bottom (exclusive) and finds which span in a list
 * contains a given position.
 */
using System;
using System.Collections.Generic;

namespace DocumentCapture
{
    public class Range
    {
        public Range(int top, int bottom)
        {
            this.Top = top;
            this.Bottom = bottom;
        }
        public int Top { get; protected set; }
        public int Bottom { get; protected set; }

        /// <summary>
        /// 位置がどのインデックスに含まれているかを返す
        /// </summary>
        /// <param name="rangePosition">含まれているか調べたい位置</param>
        /// <param name="pageRange">インデックス一覧</param>
        /// <returns>含まれているインデックス</returns>
        public static Int32 FindIndex(Int32 rangePosition, List<Range> pageRange)
        {
            //二分探索
            int i = 0;
            // The binary search assumes the ranges are sorted by Top and do not overlap; its loop
            // runs at most Count times, and the linear scan below handles a miss.
            int left = 0;
            // For an empty list, right is -1, both loops are skipped and the result is -1.
            int right = pageRange.Count - 1;
            for (; i < pageRange.Count; i++)
            {
                int mid = (left + right) / 2;
                Range current = pageRange[mid];
                // For example, with spans [0,100), [100,200), [200,300) and position 150, the
                // first mid is 1 and it matches at once.
                if (current.Top <= rangePosition && current.Bottom > rangePosition)
                {
                    return mid;
                }
                if (current.Bottom > rangePosition)
                {
                    // Both bounds are clamped, so mid always indexes inside the list.
                    right = Math.Max(0, mid - 1);
                }
                else
                {
                    left = Math.Min(pageRange.Count - 1, mid + 1);
                }
            }

            //二分探索に失敗した場合は普通に探索            
            for (int j = 0; j < pageRange.Count; j++)
            {
                if (pageRange[j].Top <= rangePosition && pageRange[j].Bottom > rangePosition)
                {
                    return j;
                }
            }

            //どこにも含まれないときは最後尾のインデックス
            return pageRange.Count - 1;
        }
    }
}
