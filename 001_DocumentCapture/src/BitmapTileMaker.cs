/*
 * Cuts a streamed image into tiles of at most Divisor by Divisor pixels and writes each tile to
 * its own temporary PNG file, reading every row once and in order. One Bitmap per tile column
 * stays open for the current band of rows. When a new band starts, the finished band is saved and
 * disposed and fresh bitmaps are made for the next one. The caller receives the map from tile
 * number to path and is left with the files.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing;
using Mivolix.Imaging.IO;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace DocumentCapture
{
    internal class BitmapTileMaker
    {
        /// <summary>
        /// Tile edge in pixels; SoftFocus uses the same value to find the tiles again.
        /// </summary>
        public const int Divisor = 1024;
        #region 関数
        /// <summary>
        /// 画像を<see cref="Divisor"/>ピクセル四方のタイルに分割し、タイルごとに一時PNGファイルへ保存する
        /// </summary>
        /// <param name="reader">画像を読み込むIImageReader</param>
        /// <param name="progressHandler">進捗を通知するハンドラ（null可）</param>
        /// <returns>タイル番号と一時ファイルのパスの対応表</returns>
        public static Dictionary<Int32, String> CreateBitmapTile(IImageReader reader, ProgressChangedEventHandler progressHandler)
        {
            // Ceiling division: a width of 2500 gives 3 columns, which are 1024, 1024 and 452
            // pixels wide.
            Int32 columns = (reader.Width + Divisor - 1) / Divisor;

            Dictionary<Int32, String> tiles = new Dictionary<Int32, string>();

            Bitmap[] mosaics = new Bitmap[columns];

            // Large enough for one 24bpp row, with room to spare.
            byte[] buf = new byte[reader.Width * 4];
            int processHeight = reader.Height;
            int cx = reader.Width;

            for (Int32 i = 0; i < processHeight; i++)
            {
                // begin is the first row of the band that holds row i and end is the band's
                // exclusive end. With a height of 2500, row 2100 lies in the band from 2048 to
                // 2500, whose bitmaps are 452 rows high.
                Int32 begin = i / Divisor * Divisor;
                Int32 end = Math.Min(processHeight, begin + Divisor);
                // At the first row of each band, the previous band (if there is one) is saved
                // under its tile numbers before new bitmaps are made.
                if (i % Divisor == 0)
                {
                    for (Int32 j = 0; j < columns; j++)
                    {
                        if (mosaics[j] != null)
                        {
                            // Row i - 1 is the finished band's last row, so this gives that band's
                            // number.
                            Int32 tileRow = (i - 1) / Divisor;
                            // Keys are row-major (column + tileRow * columns), the numbering
                            // SoftFocus.WriteTiles reads back.
                            tiles[j + tileRow * columns] = ProjectUtility.GetTempFileName(".png");
                            mosaics[j].Save(tiles[j + tileRow * columns], ImageFormat.Png);
                            mosaics[j].Dispose();
                            mosaics[j] = null;
                        }
                    }
                    for (Int32 j = 0; j < columns; j++)
                    {
                        Int32 left = j * Divisor;
                        Int32 right = Math.Min(cx, Divisor * (j + 1));
                        mosaics[j] = new Bitmap(right - left, end - begin, PixelFormat.Format24bppRgb);
                    }
                }
                reader.ReadLine(buf);
                for (Int32 j = 0; j < columns; j++)
                {
                    Int32 left = j * Divisor;
                    Int32 right = Math.Min(cx, Divisor * (j + 1));
                    BitmapData data = null;
                    try
                    {
                        data = mosaics[j].LockBits(new Rectangle(0, i - begin, right - left, 1), ImageLockMode.ReadWrite,
                                                PixelFormat.Format24bppRgb);
                        // The source offset is the column's first pixel times 3 bytes, and only
                        // this tile's width is copied.
                        Marshal.Copy(buf, j * Divisor * 3, data.Scan0, (right - left) * 3);
                    }
                    catch
                    {
                    }
                    if (data != null)
                    {
                        mosaics[j].UnlockBits(data);
                    }
                }
                if (progressHandler != null)
                {
                    // Reports only 0 to 9 percent, with a null sender.
                    progressHandler(null, new ProgressChangedEventArgs((i * 10) / processHeight, null));
                }
            }
            for (Int32 i = 0; i < columns; i++)
            {
                // The last band is never flushed inside the loop, because no row starts a band
                // after it; a height of 2500 gives tile row 2.
                Int32 tileRow = (processHeight - 1) / Divisor;
                if (mosaics[i] != null)
                {
                    tiles[i + tileRow * columns] = ProjectUtility.GetTempFileName(".png");
                    mosaics[i].Save(tiles[i + tileRow * columns], ImageFormat.Png);
                    mosaics[i].Dispose();
                    mosaics[i] = null;
                }
            }

            return tiles;
        }
        #endregion
    }
}
