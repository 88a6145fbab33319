/*
 * Turns a 24-bit image gray by setting each pixel's three channels to their integer average. It
 * works either in place on a Bitmap or by streaming rows from an IImageReader to a new writer.
 * Both paths handle one row at a time with one reused buffer and raise ProgressChanged after each
 * row. The effect has no settings: it offers no control, drops Update subscriptions and keeps
 * nothing between the begin and end calls.
 */
using System;
using System.Drawing;
using Mivolix.Imaging.IO;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DocumentCapture
{
    internal class BWEffect : IBitmapEffect
    {
        public Bitmap Process(Bitmap bmp)
        {
            // Holds one locked row. The 16 spare bytes cover the stride, which is Width * 3
            // rounded up to a multiple of 4 and so at most 3 bytes longer.
            byte[] drow = new byte[bmp.Width * 3 + 16];

            int height = bmp.Height;
            for (int y = 0; ; y++)
            {
                if (y >= height)
                {
                    break;
                }
                // Only one row is locked at a time, as 24bpp, so its bytes are blue, green, red
                // for each pixel.
                BitmapData bitmapData = bmp.LockBits(new Rectangle(0, y, bmp.Width, 1), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                Marshal.Copy(bitmapData.Scan0, drow, 0, bitmapData.Stride);
                int len = bitmapData.Width * 3;
                for (int x = 0; x < len; x += 3)
                {
                    // The sum is at most 765, so the truncated mean always fits a byte; for
                    // example 10, 20 and 31 sum to 61 and give 20.
                    byte ave = (byte)((drow[x] + drow[x + 1] + drow[x + 2]) / 3);
                    drow[x] = drow[x + 1] = drow[x + 2] = ave;
                }
                Marshal.Copy(drow, 0, bitmapData.Scan0, bitmapData.Stride);

                if (ProgressChanged != null)
                {
                    // The percentage counts the rows done before this one, so it runs from 0 to 99
                    // and never reports 100; with a height of 200 the last row gives 199 * 100 /
                    // 200 = 99.
                    ProgressChanged(this, new ProgressChangedEventArgs(y * 100 / height, null));
                }

                bmp.UnlockBits(bitmapData);
            }
            // The same bitmap is returned, changed in place; a row that fails throws to the caller.
            return bmp;
        }

        public void Process(IImageReader reader, IImageWriterFactory writerFactory)
        {
            // Rewinds so that the first ReadLine returns row 0.
            reader.SeekToBegin();

            using (IImageWriter writer = writerFactory.CreateFileWriter(string.Empty, reader.Width, reader.Height, PixelFormat.Format24bppRgb,
                                                                       reader.HorizontalResolution, reader.VerticalResolution, reader.Palette))
            {
                byte[] drow = new byte[reader.Width * 3 + 16];

                int height = reader.Height;
                int len = reader.Width * 3;

                // Buffer Size を大きくするとメモリ使用料が増えるため、ライン単位で処理するようにすげ変える
                for (int i = 0; i < height; i++)
                {
                    reader.ReadLine(drow);
                    for (int x = 0; x < len; x += 3)
                    {
                        byte ave = (byte)((drow[x] + drow[x + 1] + drow[x + 2]) / 3);
                        drow[x] = drow[x + 1] = drow[x + 2] = ave;
                    }

                    if (ProgressChanged != null)
                    {
                        ProgressChanged(this, new ProgressChangedEventArgs(i * 100 / height, null));
                    }

                    writer.WriteLine(drow);
                }
            }
        }

        #region EffectBase メンバ

        public EffectControl CreateControl()
        {
            return null;
        }

        /// <summary>
        /// Handlers given to this event are dropped, so subscribing has no effect and the event is
        /// never raised.
        /// </summary>
        public event EventHandler Update
        {
            add
            {
                ;
            }
            remove
            {
                ;
            }
        }

        public event ProgressChangedEventHandler ProgressChanged;

        public string Name
        {
            get
            {
                return Properties.Resources.String_BW;
            }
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

        public void OnBeginProcess(Guid imageId, EffectControl control)
        {
        }

        public void OnEndProcess(Guid imageId, EffectControl control)
        {
        }

        #endregion

        #region IDisposable メンバ

        public void Dispose()
        {
        }

        #endregion
    }
}
