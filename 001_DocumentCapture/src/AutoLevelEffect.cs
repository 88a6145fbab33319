/*
 * Stretches the contrast of a 24-bit image in two passes over its rows. The first pass builds a
 * 256-bin luminance histogram and takes from it the median level and the levels that clip about 3%
 * of pixels at the dark and bright ends. These three levels shape a lookup table, and the second
 * pass runs every channel byte through it. The Bitmap overload edits in place, while the reader
 * overload rewinds and writes to a new writer; progress runs 0 to 49 in the first pass and 50 to
 * 99 in the second.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Mivolix.Imaging.IO;
using Mivolix.Scan.ImageIO2;
using System.Runtime.InteropServices;

namespace DocumentCapture
{
    class AutoLevelEffect : IBitmapEffect
    {
        #region IBitmapEffect メンバ

        public Bitmap Process(Bitmap bmp)
        {
            // One row of 24-bit pixels is Width * 3 bytes, but the copy moves a whole Stride,
            // which GDI+ pads to a multiple of four, so the 16 spare bytes hold that padding.
            byte[] buf = new byte[bmp.Width * 3 + 16];
            long[] hist = CreateHistogram(bmp, buf);

            
            // Pixels clipped at each end: for a 1000 x 1000 image, the 30000 darkest and 30000
            // brightest fall outside the stretch.
            int edgePixels = (int)(bmp.Width * bmp.Height * 0.03);
            long nMidPoint = GetMidPoint(hist, bmp.Width * bmp.Height / 2);
            int nMin = GetMinValue(hist, edgePixels);
            int nMax = GetMaxValue(hist, edgePixels);
            byte[] lut = CreateLut(nMidPoint, nMin, nMax);
            // The same Bitmap instance is changed in place and returned.
            ApplyAutoLevelize(bmp, buf, lut);
            return bmp;
        }

        public void Process(IImageReader reader, IImageWriterFactory writerFactory)
        {
            byte[] buf = new byte[reader.Width * 3 + 16];
            long[] hist = CreateHistogram(reader, buf);

            int edgePixels = (int)(reader.Width * reader.Height * 0.03);
            long nMidPoint = GetMidPoint(hist, reader.Width * reader.Height / 2);
            int nMin = GetMinValue(hist, edgePixels);
            int nMax = GetMaxValue(hist, edgePixels);
            byte[] lut = CreateLut(nMidPoint, nMin, nMax);
            using (IImageWriter writer = writerFactory.CreateFileWriter(String.Empty, reader.Width, reader.Height, PixelFormat.Format24bppRgb, reader.HorizontalResolution, reader.VerticalResolution, reader.Palette))
            {
                // The histogram pass left the reader at its end, and the second pass must read the
                // same lines again.
                reader.SeekToBegin();
                ApplyAutoLevelize(reader, writer, buf, lut);
            }
        }

        private void ApplyAutoLevelize(IImageReader reader, IImageWriter writer, byte[] buf, byte[] lut)
        {
            int jMax = writer.Width;
            int iMax = writer.Height;
            for (int i = 0; i < iMax; i++)
            {
                reader.ReadLine(buf);
                // One table serves all three channel bytes, so each channel is remapped by the
                // curve derived from luminance.
                for (int j = 0; j < jMax * 3; j += 3)
                {
                    buf[j + 0] = lut[buf[j + 0]];
                    buf[j + 1] = lut[buf[j + 1]];
                    buf[j + 2] = lut[buf[j + 2]];
                }
                writer.WriteLine(buf);

                if (ProgressChanged != null)
                {
                    // Second-pass progress runs 50 to 99: with a height of 200, row 100 reports
                    // 100 * 50 / 200 + 50 = 75.
                    ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(((i * 50) / writer.Height) + 50, null));
                }
            }
        }

        private void ApplyAutoLevelize(Bitmap bmp, byte[] buf, byte[] lut)
        {
            BitmapData srcBd = null;
            for (int i = 0; i < bmp.Height; i++)
            {
                // Rows are locked one at a time as 24bpp, and ReadWrite mode makes UnlockBits
                // write the edited bytes back into the bitmap.
                srcBd = bmp.LockBits(new Rectangle(0, i, bmp.Width, 1), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                Marshal.Copy(srcBd.Scan0, buf, 0, srcBd.Stride);

                for (int j = 0; j < srcBd.Width * 3; j += 3)
                {
                    buf[j + 0] = lut[buf[j + 0]];
                    buf[j + 1] = lut[buf[j + 1]];
                    buf[j + 2] = lut[buf[j + 2]];
                }
                Marshal.Copy(buf, 0, srcBd.Scan0, srcBd.Stride);
                
                if (ProgressChanged != null)
                {
                    ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(((i * 50) / bmp.Height) + 50, null));
                }
                bmp.UnlockBits(srcBd);
            }
        }

        private long[] CreateHistogram(Bitmap bmp, byte[] buf)
        {
            long[] ret = new long[256];
            BitmapData srcBd = null;
            for (int i = 0; i < bmp.Height; i++)
            {
                srcBd = bmp.LockBits(new Rectangle(0, i, bmp.Width, 1), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                Marshal.Copy(srcBd.Scan0, buf, 0, srcBd.Stride);
                for (int j = 0; j < srcBd.Width * 3; j += 3)
                {
                    // Luminance scaled by 256: GDI+ stores bytes as blue, green, red, so red gets
                    // 77, green 150 and blue 29, and white 255,255,255 maps to 255.
                    byte v = (byte)((77 * buf[j + 2] + 150 * buf[j + 1] + 29 * buf[j + 0]) >> 8);
                    ret[v]++;
                }
                bmp.UnlockBits(srcBd);

                if (ProgressChanged != null)
                {
                    ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs((i * 50) / bmp.Height, null));
                }
            }
            return ret;
        }

        private long[] CreateHistogram(IImageReader reader, byte[] buf)
        {
            long[] ret = new long[256];
            int jMax = reader.Height;
            int kMax = reader.Width;
            for (int j = 0; j < jMax; j++)
            {
                reader.ReadLine(buf);
                for (int k = 0; k < kMax * 3; k += 3)
                {
                    byte v = (byte)((77 * buf[k + 2] + 150 * buf[k + 1] + 29 * buf[k + 0]) >> 8);
                    ret[v]++;
                }

                if (ProgressChanged != null)
                {
                    ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs((j * 50) / reader.Height, null));
                }
            }
            return ret;
        }

        /// <summary>
        /// Adds bin counts upward until the running total reaches nHalfCount and returns that bin,
        /// which is the median; a half count of 0 returns 0 at once.
        /// </summary>
        private static long GetMidPoint(long[] hist, long nHalfCount)
        {
            int i;
            long nStep = 0;

            for (i = 0; i < 256; i++)
            {
                nStep += hist[i];
                if (nStep >= nHalfCount)
                {
                    break;
                }
            }
            return i;
        }

        /// <summary>
        /// Returns one level below the first level at which the count from black reaches threshold,
        /// unless that level is 0. Example: bins 0 to 9 empty, bin 10 holding 40000, threshold
        /// 30000 gives 9.
        /// </summary>
        private static int GetMinValue(long[] hist, int threshold)
        {
            int nMin;
            long nStep = 0;

            for (nMin = 0; nMin < 256; nMin++)
            {
                if (nStep + hist[nMin] >= threshold)
                {
                    if (nMin > 0)
                    {
                        nMin--;
                    }
                    break;
                }
                nStep += hist[nMin];
            }
            return nMin;
        }

        /// <summary>
        /// Mirror of GetMinValue from white: the first level where the count from 255 reaches
        /// threshold, then one level brighter unless already 255.
        /// </summary>
        private static int GetMaxValue(long[] hist, int threshold)
        {
            int nMax;
            long nStep = 0;

            for (nMax = 255; nMax >= 0; nMax--)
            {
                if (nStep + hist[nMax] >= threshold)
                {
                    if (nMax < 255)
                    {
                        nMax++;
                    }
                    break;
                }
                nStep += hist[nMax];
            }
            return nMax;
        }

        private static byte[] CreateLut(long nMidPoint, int nMin, int nMax)
        {
            // Scales for the two halves of the curve, with each divisor kept at least 1. Example:
            // nMin 20, midpoint 100, nMax 220 gives dL = 127 / 80 = 1.5875 and dH = 127 / 120,
            // about 1.058.
            double dH = 127.0 / Math.Max(1, nMax - nMidPoint);
            double dL = 127.0 / Math.Max(1, nMidPoint - nMin);

            byte[] lut = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                lut[i] = EnhancePixel(nMidPoint, nMin, dH, dL, (byte) i);
            }
            return lut;
        }

        private static byte EnhancePixel(long nMidPoint, int nMin, double dH, double dL, byte value)
        {
            // Below the midpoint, nMin maps to 0 and rises toward 127; from the midpoint up,
            // output starts at 128 and reaches 255 at nMax. With the values above, 60 gives 63.5,
            // stored as 63, and 10 clamps to 0.
            return (byte) Math.Min(255, Math.Max(0, ((value < nMidPoint) ? (value - nMin) * dL : (value - nMidPoint) * dH + 128)));
        }

        /// <summary>
        /// Finds the first level from 0 upward and the first from 255 downward where the cumulative
        /// count reaches edge, with no outward step; the downward loop never adds bin 0.
        /// </summary>
        private static void GetBWPoint(long edge, long[] histogram, out int black, out int white)
        {
            black = 0;
            white = 255;

            long dSum = 0;

            while (dSum < edge && black < 256)
            {
                dSum += histogram[black];
                if (dSum >= edge)
                {
                    break;
                }
                black++;
            }

            dSum = 0;

            while (dSum < edge && white > 0)
            {
                dSum += histogram[white];
                if (dSum >= edge)
                {
                    break;
                }
                white--;
            }
        }

        public EffectControl CreateControl()
        {
            // No settings UI is offered; callers get NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Handlers are discarded, so Update never fires.
        /// </summary>
        public event EventHandler Update
        {
            add { }
            remove { }
        }

        public event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;

        public string Name
        {
            get { return Properties.Resources.String_AutoEnhance; }
        }

        public void Dispose()
        {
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

        #endregion
    }
}
