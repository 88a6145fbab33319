/*
 * Gives a 24-bit image a sepia tone, either editing a GDI+ Bitmap row by row in place or streaming
 * lines from a reader into a new writer. Both paths reduce each pixel to one weighted sum of its
 * bytes, then derive three output bytes by adding a fixed offset per channel, dividing by 1024 and
 * clamping to 0..255, so pixels with equal sums get the same color.
 */
using System;
using System.Drawing;
using Mivolix.Imaging.IO;
using Mivolix.Scan.ImageIO2;
using System.Drawing.Imaging;

namespace DocumentCapture
{
    class SepiaEffect : IBitmapEffect
    {
        #region IBitmapEffect メンバ

        public void Process(IImageReader reader, IImageWriterFactory writerFactory)
        {
            using (IImageWriter writer = writerFactory.CreateFileWriter(String.Empty, reader.Width, reader.Height, PixelFormat.Format24bppRgb, reader.HorizontalResolution, reader.VerticalResolution, reader.Palette))
            {
                byte[] buff = new byte[reader.Width * 3 + 16];
                int height = reader.Height;
                int width = reader.Width * 3;
                for (int i = 0; i < height; i++)
                {
                    if (ProgressChanged != null)
                    {
                        // Reported before each row, so progress runs 0 to (height - 1) * 100 /
                        // height, 99 for 100 rows, and 100 is never sent.
                        ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs((i * 100) / height, null));
                    }

                    reader.ReadLine(buff);
                    for (int j = 0; j < width; j += 3)
                    {
                        // The weights sum to 1024, so the sum spans 0 to 261120 and dividing by
                        // 1024 returns it to byte range.
                        double dChNew = 117 * buff[j] + 601 * buff[j + 1] + 306 * buff[j + 2];
                        // Trace: black gives sum 0, so blue is 26004.23 / 1024, about 25.4,
                        // truncated to 25, while green and red go negative and clamp to 0; white
                        // gives blue about 280, clamped to 255.
                        byte btBlue = (byte)Math.Max(0, Math.Min(255, (dChNew + 26004.232051999996) / 1024));
                        byte btGreen = (byte)Math.Max(0, Math.Min(255, (dChNew - -7194.20604 - 13189.370227999998) / 1024));
                        byte btRed = (byte)Math.Max(0, Math.Min(255, (dChNew + -36200.810300000005) / 1024));
                        buff[j + 0] = btRed; // RGB<->BGR
                        buff[j + 1] = btGreen;
                        buff[j + 2] = btBlue;
                    }
                    writer.WriteLine(buff);
                }
            }
        }

        public Bitmap Process(Bitmap bmp)
        {
            // Stride is Width * 3 rounded up to a multiple of four, so the 16 spare bytes hold the
            // padding copied with each row.
            byte[] buff = new byte[bmp.Width * 3 + 16];
            int height = bmp.Height;
            int width = bmp.Width * 3;
            for (int i = 0; i < height; i++)
            {
                if (ProgressChanged != null)
                {
                    ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs((i * 100) / height, null));
                }

                // Copying the buffer back before UnlockBits is what stores the tinted row, since
                // the row is locked ReadWrite.
                BitmapData srcBd = bmp.LockBits(new Rectangle(0, i, bmp.Width, 1), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                System.Runtime.InteropServices.Marshal.Copy(srcBd.Scan0, buff, 0, srcBd.Stride);

                for (int j = 0; j < width; j += 3)
                {
                    double dChNew = 117 * buff[j] + 601 * buff[j + 1] + 306 * buff[j + 2];
                    byte btBlue = (byte)Math.Max(0, Math.Min(255, (dChNew + 26004.232051999996) / 1024));
                    byte btGreen = (byte)Math.Max(0, Math.Min(255, (dChNew - -7194.20604 - 13189.370227999998) / 1024));
                    byte btRed = (byte)Math.Max(0, Math.Min(255, (dChNew + -36200.810300000005) / 1024));
                    buff[j + 0] = btRed; // RGB<->BGR
                    buff[j + 1] = btGreen;
                    buff[j + 2] = btBlue;
                }
                System.Runtime.InteropServices.Marshal.Copy(buff, 0, srcBd.Scan0, srcBd.Stride);
                bmp.UnlockBits(srcBd);
            }
            // Returns the same Bitmap it was given, now modified.
            return bmp;
        }

        /// <summary>
        /// No settings UI; callers get NotSupportedException, and Update keeps no handlers.
        /// </summary>
        public EffectControl CreateControl()
        {
            throw new NotSupportedException();
        }

        public event EventHandler Update
        {
            add { }
            remove { }
        }

        public event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;

        public string Name
        {
            get { return Properties.Resources.String_Sepia; }
        }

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

        public void Dispose()
        {
        }

        #endregion
    }
}
