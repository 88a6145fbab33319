/*
 * Applies a soft focus: each channel of a Gaussian blur is combined with the original by a + b - a
 * * b / 256, which brightens wherever either value is bright. BlurBitmap does the work in place,
 * with a floating-point vertical pass over a full copy in ConvoluteVertical, then an integer
 * horizontal pass that blends each row back. Streamed images under the memory threshold are loaded
 * whole. Larger ones are split into tiles by BitmapTileMaker, each tile is blurred and saved, and
 * the tiles are joined row by row into the writer. The blur strength is kept per image between
 * OnEndProcess and OnBeginProcess.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using Mivolix.Imaging.IO;
using System.Runtime.InteropServices;

namespace DocumentCapture
{
    /// <summary>
    /// ソフトフォーカスのエフェクトを画像に施します。
    /// </summary>
    internal class SoftFocus : IBitmapEffect
    {
        /// <summary>
        /// Standard deviation of the Gaussian, in pixels. It also sets the mask width: 19 taps for
        /// the default of 3.
        /// </summary>
        private int value = DefaultValue;
        private const int DefaultValue = 3;
        private const int brightnessOffset = 0;
        /// <summary>
        /// The part of the 0..100 progress range that one BlurBitmap call covers; it is 100 unless
        /// tile mode splits it between tiles.
        /// </summary>
        private int progressPercentage = 100;

        /// <summary>
        /// The fixed-point denominator of the integer mask.
        /// </summary>
        private const int Bias = 1024;     // 分母１０２４固定

        // ストライドの幅がこの値を超える場合はメモリを分割する
        private const int Threshold = 24 * 1024 * 1024;

        /// <summary>
        /// Blur strength per image id.
        /// </summary>
        private readonly Dictionary<Guid, Int32> paramDict = new Dictionary<Guid, int>();

        /// <summary>
        /// Where the current BlurBitmap call's progress starts; with 3 tiles the shares are 33 wide
        /// and start at 0, 33 and 66.
        /// </summary>
        private int progressOffset;

        public void Process(IImageReader reader, IImageWriterFactory writerFactory)
        {
            reader.SeekToBegin();

            // Row size rounded up to a multiple of 4 bytes: a width of 101 gives 303 + 3 = 306,
            // which the mask cuts to 304.
            int stride = (reader.Width * 3 + 3) & ~3;
            // Tile mode is chosen when the whole image, stride times height, exceeds the
            // threshold. For example 3000x3000 gives 9000 * 3000 = 27,000,000 > 25,165,824.
            if (stride * reader.Height > Threshold)
            {
                ProcessInTileMode(reader, writerFactory);
            }
            else
            {
                // Whole-bitmap mode keeps the full image in memory as a Bitmap plus two byte
                // copies inside ConvoluteVertical.
                BlurByBitmap(reader, writerFactory, stride);
            }
        }

        private void BlurByBitmap(IImageReader reader, IImageWriterFactory writerFactory, Int32 stride)
        {
            // The whole image is held in this bitmap.
            using (Bitmap source = new Bitmap(reader.Width, reader.Height, PixelFormat.Format24bppRgb))
            {
                Int32 height = reader.Height;
                Byte[] buf = new Byte[stride];
                for (Int32 hIndex = 0; hIndex < height; hIndex++)
                {
                    // Each streamed row fills one row of the bitmap, copying the full stride.
                    reader.ReadLine(buf);
                    BitmapData data = null;
                    try
                    {
                        data = source.LockBits(new Rectangle(0, hIndex, reader.Width, 1), ImageLockMode.ReadWrite,
                                                  PixelFormat.Format24bppRgb);
                        Marshal.Copy(buf, 0, data.Scan0, stride);
                    }
                    finally
                    {
                        source.UnlockBits(data);
                    }
                }
                // BlurBitmap works in place and returns the same bitmap, so result and source
                // refer to one image.
                using (Bitmap result = BlurBitmap(source))
                {
                    // The writer is made only after the blur is done, using the reader's size and
                    // resolution.
                    using (IImageWriter writer = writerFactory.CreateFileWriter(string.Empty, reader.Width, reader.Height, PixelFormat.Format24bppRgb,
                                                                     reader.HorizontalResolution, reader.VerticalResolution, reader.Palette))
                    {
                        for (Int32 hIndex = 0; hIndex < height; hIndex++)
                        {
                            BitmapData data = null;
                            try
                            {
                                data = result.LockBits(new Rectangle(0, hIndex, reader.Width, 1), ImageLockMode.ReadWrite,
                                                       PixelFormat.Format24bppRgb);
                                // Copies a whole stride per row, padding included.
                                Marshal.Copy(data.Scan0, buf, 0, stride);
                                writer.WriteLine(buf);
                            }
                            finally
                            {
                                result.UnlockBits(data);
                            }
                            
                        }
                    }
                }
            }
        }

        private void ProcessInTileMode(IImageReader reader, IImageWriterFactory writerFactory)
        {
            Dictionary<Int32, String> tiles = null;
            Int32 stride = (reader.Width * 3 + 3) & ~3;

            try
            {
                // Tiles are BitmapTileMaker.Divisor pixels square and are blurred one by one, so the
                // blur does not reach across tile edges.
                tiles = BitmapTileMaker.CreateBitmapTile(reader, null);

                Dictionary<int, String> blurredTiles = new Dictionary<int, String>();
                int count = 0;

                // Integer share per tile: 4 tiles give 25 and 3 give 33, so progress for 3 tiles
                // stops short of 100.
                progressPercentage = 100 / tiles.Count;

                foreach (int key in tiles.Keys)
                {
                    // Start of this tile's share, based on how many tiles were done before it.
                    progressOffset = (100 * count) / tiles.Keys.Count;

                    String tile = string.Empty;
                    // Each tile is read back from its PNG, blurred and saved under a new temporary
                    // name. The unblurred file is deleted right away, and only one tile's bitmap
                    // is in memory at a time.
                    using (Bitmap source = new Bitmap(tiles[key]))
                    {
                        using (Bitmap result = BlurBitmap(source))
                        {
                            tile = ProjectUtility.GetTempFileName(".png");
                            result.Save(tile, ImageFormat.Png);
                        }
                    }

                    File.Delete(tiles[key]);
                    // Keeps the tile number, so WriteTiles finds the blurred tiles the same way
                    // the originals were numbered.
                    blurredTiles[key] = tile;

                    count++;
                }

                // From here on, the finally block deletes the blurred files.
                tiles = blurredTiles;

                using (IImageWriter writer = writerFactory.CreateFileWriter(string.Empty, reader.Width, reader.Height, PixelFormat.Format24bppRgb,
                                                     reader.HorizontalResolution, reader.VerticalResolution, reader.Palette))
                {
                    WriteTiles(reader, stride, tiles, writer);
                }
            }
            finally
            {
                DeleteTileFiles(tiles);
                // A later image blurred whole reports over the full range again.
                progressPercentage = 100;
                progressOffset = 0;
            }
        }

        private static void WriteTiles(IImageReader reader, Int32 stride, Dictionary<Int32, String> tiles, IImageWriter writer)
        {
            // Number of tile columns, using the same ceiling division as BitmapTileMaker.
            int xTile = (reader.Width + BitmapTileMaker.Divisor - 1) / BitmapTileMaker.Divisor;
            Byte[] buf = new Byte[stride];
            Int32 height = reader.Height;

            Bitmap[] mosaics = new Bitmap[xTile];
            // begin is the first row of the next band, and line is the row within the current
            // band.
            Int32 begin = 0;
            Int32 line = 0;

            for (Int32 y = 0; y < height; y++)
            {
                // At the start of each band, the previous band's tiles are disposed and this
                // band's tiles are loaded by column plus band number times xTile. A height of 2500
                // loads bands at rows 0, 1024 and 2048.
                if (y == 0 || begin == y)
                {
                    for (Int32 i = 0; i < xTile; i++)
                    {
                        if (mosaics[i] != null)
                        {
                            mosaics[i].Dispose();
                            mosaics[i] = null;
                        }
                        mosaics[i] = new Bitmap(tiles[i + y / BitmapTileMaker.Divisor * xTile]);
                    }
                    // The first tile's height is the band height: 1024, except that the last band
                    // can be shorter.
                    begin += mosaics[0].Height;
                    line = 0;
                }
                // buf is refilled with row line of every tile in this band, from left to right.
                GetLineData(xTile, buf, mosaics, line);

                writer.WriteLine(buf);

                line++;
            }

            // Disposes the last band's bitmaps.
            DeleteBitmaps(xTile, mosaics);
        }

        private static void DeleteBitmaps(Int32 xTile, Bitmap[] bitmaps)
        {
            for (Int32 i = 0; i < xTile; i++)
            {
                if (bitmaps[i] != null)
                {
                    bitmaps[i].Dispose();
                    bitmaps[i] = null;
                }
            }
        }

        private static void GetLineData(Int32 xTile, Byte[] buf, Bitmap[] bitmaps, Int32 line)
        {
            // Byte offset in buf where the next tile's row goes; with a width of 2500 the pieces
            // are 3072, 3072 and 1356 bytes.
            Int32 begin = 0;
            for (Int32 i = 0; i < xTile; i++)
            {
                BitmapData data = null;
                try
                {
                    data = bitmaps[i].LockBits(new Rectangle(0, line, bitmaps[i].Width, 1), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                    Marshal.Copy(data.Scan0, buf, begin, bitmaps[i].Width * 3);
                    begin += bitmaps[i].Width * 3;
                }
                catch
                {
                }
                if (data != null)
                {
                    bitmaps[i].UnlockBits(data);
                }
            }
        }

        private static void DeleteTileFiles(Dictionary<Int32, String> tiles)
        {
            // No tiles were made when making them failed.
            if (tiles == null)
            {
                return;
            }
            // Each delete is tried on its own, so a file that can't be removed doesn't stop the
            // rest.
            foreach (String tile in tiles.Values)
            {
                try
                {
                    File.Delete(tile);
                }
                catch
                {
                }
            }
        }

        public Bitmap Process(Bitmap bmp)
        {
           // Blurs the bitmap in place and returns the same instance.
           return BlurBitmap(bmp);
        }

        private Bitmap BlurBitmap(Bitmap bmp)
        {
            // Wm は奇数にすること
            Int32 Wm = (int)(Math.Ceiling(3.0 * value) * 2.0 + 1.0);    // 標準偏差の3倍の公正の大きさ
            // Mask radius, 9 for the default value of 3, since Wm = ceil(3 * 3) * 2 + 1 = 19.
            Int32 Rm = (Wm - 1) / 2;            // 公正の半径

            // Gaussian weights, one for each of the Wm taps.
            double[] msk = CreateMask(Wm, Rm);  // パラメータmskの公正テーブル作成

            // 縦方向の積和演算
            Int32 stride;
            // This call sums along columns, and the loop below sums along rows.
            Byte[] pBmp = ConvoluteVertical(bmp, Wm, Rm, msk, out stride);
            // One row of the original image, read in and then overwritten with the blended result.
            Byte[] pStatic = new Byte[bmp.Width * 3 + 16];

            // 横方向の積和演算        
            Int32[] intMask = CreateIntMaskTable(msk);

            // Maps j + n to a clamped source column, so pixels past either edge repeat the edge
            // pixel.
            Int32[] pTable = CreatePTable(bmp.Width, Wm, Rm);

            Byte[] limitTable = CreateLimitTable();

            int width = bmp.Width;

            // The bitmap's rows can be overwritten here because the blur reads only pBmp, which
            // ConvoluteVertical filled beforehand.
            for (Int32 i = 0; i < bmp.Height; i++)
            {
                BitmapData data = bmp.LockBits(new Rectangle(0, i, bmp.Width, 1), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                Marshal.Copy(data.Scan0, pStatic, 0, data.Stride);
                for (Int32 j = 0; j < width; j++)
                {
                    Int32 blueSum = 0;
                    Int32 greenSum = 0;
                    Int32 redSum = 0;

                    for (Int32 n = 0; n < Wm; n++)
                    {
                        Int32 point = pTable[j + n];
                        blueSum += intMask[n] * pBmp[point * 3 + i * stride];
                        greenSum += intMask[n] * pBmp[point * 3 + 1 + i * stride];
                        redSum += intMask[n] * pBmp[point * 3 + 2 + i * stride];
                    }
                    // The integer weights sum to about 1024, so dividing by Bias brings each sum
                    // back to 0..255.
                    Int32 blurredBlue = blueSum / Bias;
                    Int32 blurredGreen = greenSum / Bias;
                    Int32 blurredRed = redSum / Bias;

                    Int32 blue = pStatic[j * 3];
                    Int32 green = pStatic[j * 3 + 1];
                    Int32 red = pStatic[j * 3 + 2];

                    // Blend a + b - a * b / 256: 100 and 100 give 200 - 39 = 161, and 255 and 255
                    // give 256, which the limit table caps at 255.
                    blue = blue + blurredBlue - blue * blurredBlue / 256;
                    green = green + blurredGreen - green * blurredGreen / 256;
                    red = red + blurredRed - red * blurredRed / 256;

                    pStatic[j * 3] = limitTable[blue];
                    pStatic[j * 3 + 1] = limitTable[green];
                    pStatic[j * 3 + 2] = limitTable[red];
                }
                Marshal.Copy(pStatic, 0, data.Scan0, data.Stride);
                bmp.UnlockBits(data);

                if (ProgressChanged != null)
                {
                    // The horizontal pass fills the second half of this effect's progress share,
                    // after the half reported by ConvoluteVertical.
                    ProgressChanged(this, new ProgressChangedEventArgs(((i * (progressPercentage / 2)) / bmp.Height)
                                                                       + (progressPercentage / 2) + progressOffset, null));
                }
            }
            return bmp;
        }

        private static byte[] CreateLimitTable()
        {
            // The 512 entries cover every blend result, which is at most 256; values above 255 map
            // to 255.
            Byte[] limitTable = new Byte[256 * 2];
            for (int i = 0; i < 256 * 2; i++)
            {
                if (i < 0) limitTable[i] = 0;
                else if (i > 255) limitTable[i] = 255;
                else limitTable[i] = (Byte)i;
            }
            return limitTable;
        }

        /// <summary>
        /// Sampled normal density with standard deviation value: s becomes 2σ², and each weight is
        /// exp(-(i - Rm)² / s) / sqrt(π s). For value 3, s is 18 and the centre weight is about
        /// 0.133.
        /// </summary>
        private double[] CreateMask(Int32 Wm, Int32 Rm)
        {
            Int32 s = value;
            double[] msk = new double[Wm];
            Int32 denominator;
            double denominator2;
            int j;

            s = 2 * s * s;
            denominator = s;
            denominator2 = Math.Sqrt(denominator * Math.PI);
            for (Int32 i = 0; i < Wm; i++)
            {
                j = (i - Rm) * (i - Rm);
                msk[i] = Math.Exp((double)-j / denominator) / denominator2;
            }
            return msk;
        }

        /// <summary>
        /// 1024基準の整数マスクテーブル（整数演算を高速化するために使用）
        /// </summary>
        private static Int32[] CreateIntMaskTable(Double[] msk)
        {
            Int32[] intMask = new Int32[msk.Length];
            for (Int32 i = 0; i < intMask.Length; i++)
            {
                // Rounded to 1024ths; the centre weight of 0.133 for value 3 becomes 136.
                intMask[i] = (Int32)Math.Round(msk[i] * Bias);
            }
            return intMask;
        }

        private static Int32[] CreatePTable(Int32 width, Int32 Wm, Int32 Rm)
        {
            // The Wm extra entries let j + n run up to width - 1 + Wm - 1 without passing the end
            // of the table.
            Int32[] pTable = new Int32[width + Wm];
            for (Int32 i = 0; i < width + Wm; i++)
            {
                Int32 point = i - Rm;
                pTable[i] = Math.Min(width - 1, Math.Max(0, point));
            }
            return pTable;
        }

        private Byte[] ConvoluteVertical(Bitmap bmp, Int32 Wm, Int32 Rm, Double[] msk, out Int32 stride)
        {
            stride = 0; 
            
            // Locks and copies the whole image at once, so the pass reads original pixels while
            // pBmp collects the blurred ones.
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            Byte[] pStatic = new Byte[bmp.Height * data.Stride];
            Byte[] pBmp = new Byte[bmp.Height * data.Stride];
            stride = data.Stride;
            Marshal.Copy(data.Scan0, pStatic, 0, data.Stride * data.Height);

            Int32 width = bmp.Width;
            Int32[] pTable = new Int32[Wm];

            for (Int32 i = 0; i < bmp.Height; i++)
            {
                for (Int32 j = 0; j < Wm; j++)
                {
                    // For row i, tap j reads row i + j - Rm, clamped to the first or last row.
                    Int32 point = i + j - Rm;
                    pTable[j] = Math.Min(bmp.Height - 1, Math.Max(0, point));
                }

                for (Int32 j = 0; j < width; j++)
                {
                    double cBlue = 0.0;
                    double cGreen = 0.0;
                    double cRed = 0.0;

                    for (int n = 0; n < Wm; n++)
                    {
                        Int32 point = pTable[n];
                        cBlue += msk[n] * pStatic[j * 3 + point * stride];
                        cGreen += msk[n] * pStatic[j * 3 + 1 + point * stride];
                        cRed += msk[n] * pStatic[j * 3 + 2 + point * stride];
                    }

                    // Truncated to a byte, without rounding.
                    pBmp[j * 3 + i * stride] = (Byte)cBlue;
                    pBmp[(j * 3 + 1) + i * stride] = (Byte)cGreen;
                    pBmp[(j * 3 + 2) + i * stride] = (Byte)cRed;
                }

                if (ProgressChanged != null)
                {
                    // First half of this call's share: from 0 up to half of progressPercentage,
                    // plus progressOffset.
                    ProgressChanged(this, new ProgressChangedEventArgs(((i * (progressPercentage / 2)) / bmp.Height) + progressOffset, null));
                }
            }
            
            bmp.UnlockBits(data);
            return pBmp;
        }

        #region EffectBase メンバ

        public EffectControl CreateControl()
        {
            SoftFocusControl cnt = new SoftFocusControl();
            // The blur strength follows the control only through this handler.
            cnt.ValueChanged += new EventHandler(cnt_ValueChanged);

            return cnt;
        }

        private void cnt_ValueChanged(object sender, EventArgs e)
        {
            SoftFocusControl cnt = (SoftFocusControl)sender;
            // Changes the strength for the next blur; the mask is rebuilt on every BlurBitmap
            // call.
            this.value = cnt.Value;

            Update(this, EventArgs.Empty);
        }

        /// <summary>
        /// 必要に応じて補完しないと画質が低下するかどうか
        /// 明るさの調整などの色味を変更する場合はtrueに
        /// 枠の補完などは補完する必要がない場合はfalse
        /// </summary>
        public bool IsCompletionRequired
        {
            get { return true; }
        }

        public event EventHandler Update;

        public event ProgressChangedEventHandler ProgressChanged;

        public string Name
        {
            get
            {
                return Properties.Resources.String_SoftFocus;
            }
        }

        #endregion

        #region IDisposable メンバ

        public void Dispose()
        {
        }

        #endregion

        #region IEffect メンバ
        public void OnBeginProcess(Guid imageId, EffectControl control)
        {
            if (control != null)
            {
                SoftFocusControl sfCtrl = (SoftFocusControl)control;

                if (paramDict.ContainsKey(imageId))
                {
                    // Restores the saved strength to both the control and the effect.
                    sfCtrl.SetParameter(paramDict[imageId]);
                    value = paramDict[imageId];
                }
                else
                {
                    // The first visit to an image starts at the default of 3.
                    sfCtrl.SetParameter(DefaultValue);
                    value = DefaultValue;
                }
            }
        }

        public void OnEndProcess(Guid imageId, EffectControl control)
        {
            if (control != null)
            {
                SoftFocusControl sfCtrl = (SoftFocusControl)control;
                // Saves the value the control shows, keyed by image id.
                paramDict[imageId] = sfCtrl.Value;
            }
        }
        #endregion

    }
}
