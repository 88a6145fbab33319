/*
 * Adjusts brightness, contrast and per-channel offsets of 24-bit images, either in place on a
 * Bitmap or by streaming rows to a new writer, with the same per-pixel steps on both paths. Each
 * pixel is converted to HSV, and its brightness is stretched around the midpoint and shifted. It
 * is then converted back and offset per channel, with clamping. The five settings reach the
 * effect's properties through the control's ValueChanged handler and through OnBeginProcess.
 * OnEndProcess saves them per image from the control.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Imaging;
using Mivolix.Imaging.IO;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace DocumentCapture
{
    internal class ManualRetouchEffect : IBitmapEffect
    {
        /// <summary>
        /// Settings per image id, stored as struct copies.
        /// </summary>
        private readonly Dictionary<Guid, RetouchParameterSet> parameters = new Dictionary<Guid, RetouchParameterSet>();

        public ManualRetouchEffect()
        {
        }

        public Bitmap Process(Bitmap bmp)
        {

            // a is the contrast gain, (1 + Contrast) squared, and b keeps brightness 0.5 where it
            // is: 0.5a + 0.5(1 - a) = 0.5. With Contrast 0.2, a is 1.44 and b is -0.22, so 0.25
            // becomes 0.14 and 0.75 becomes 0.86.
            float a = 1 + Contrast;
            a *= a;
            float b = (0.5f * (1 - a)); ;
            // One locked row, plus room for up to 3 bytes of stride padding.
            byte[] drow = new byte[bmp.Width * 3 + 16];

            int height = bmp.Height;

            int red, green, blue;

            // Built on each call; see CreateLimitTable for the index range it covers.
            byte[] limitTable = CreateLimitTable();

            int len = bmp.Width * 3;

            for (int y = 0; y < height; y++)
            {
                // Only one row is locked at a time, so only a single row is copied out and back.
                BitmapData d = bmp.LockBits(new Rectangle(0, y, bmp.Width, 1), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                try
                {
                    Marshal.Copy(d.Scan0, drow, 0, d.Stride);
                    for (int x = 0; x < len; x += 3)
                    {
                        // Rows are stored blue, green, red in memory, so the channels are passed
                        // back to front.
                        HsvColor c = HsvColor.FromRgb(drow[x + 2], drow[x + 1], drow[x]);
                        // Brightness is added after the contrast stretch, and the result is
                        // clamped to 0..1.
                        c.Brightness = Math.Max(0, Math.Min(1, c.Brightness * a + b + Brightness));

                        c.ToRgb(out red, out green, out blue);
                        // The shift of 255 turns a channel value plus its offset into a table
                        // index. For example, 200 with Blue 80 is index 535, which gives 255, and
                        // 30 with Blue -50 is index 235, which gives 0.
                        drow[x] = limitTable[blue + Blue + 255];
                        drow[x + 1] = limitTable[green + Green + 255];
                        drow[x + 2] = limitTable[red + Red + 255];
                    }

                    // Raised before the row is written back, reporting 0 to 99 percent.
                    if (ProgressChanged != null)
                    {
                        ProgressChanged(this, new ProgressChangedEventArgs(y * 100 / height, null));
                    }

                    Marshal.Copy(drow, 0, d.Scan0, d.Stride);
                }
                finally
                {
                    // A row that fails is unlocked before the error goes on to the caller.
                    bmp.UnlockBits(d);
                }
            }

            return bmp;
        }

        public void Process(IImageReader reader, IImageWriterFactory writerFactory)
        {
            // Rewinds so that the first ReadLine is row 0.
            reader.SeekToBegin();

            using (IImageWriter writer = writerFactory.CreateFileWriter(string.Empty, reader.Width, reader.Height, PixelFormat.Format24bppRgb,
                                                                       reader.HorizontalResolution, reader.VerticalResolution, reader.Palette))
            {
                // Uses the same gain and offset as the Bitmap path.
                float a = 1 + Contrast;
                a *= a;
                float b = (0.5f * (1 - a)); ;
                byte[] drow = new byte[reader.Width * 3 + 16];

                int height = reader.Height;

                int red, green, blue;

                byte[] limitTable = CreateLimitTable();

                int len = reader.Width * 3;

                // Buffer Size を大きくするとメモリ使用料が増えるため、ライン単位で処理するようにすげ変える
                for (int i = 0; i < height; i++)
                {
                    reader.ReadLine(drow);
                    for (int x = 0; x < len; x += 3)
                    {
                        HsvColor c = HsvColor.FromRgb(drow[x + 2], drow[x + 1], drow[x]);
                        c.Brightness = Math.Max(0, Math.Min(1, c.Brightness * a + b + Brightness));
                        c.ToRgb(out red, out green, out blue);
                        
                        drow[x] = limitTable[blue + Blue + 255];
                        drow[x + 1] = limitTable[green + Green + 255];
                        drow[x + 2] = limitTable[red + Red + 255];
                    }

                    if (ProgressChanged != null)
                    {
                        ProgressChanged(this, new ProgressChangedEventArgs(i * 100 / height, null));
                    }

                    writer.WriteLine(drow);
                }
            }
        }

        /// <summary>
        /// Index i maps to i - 255 clamped to 0..255: indexes up to 255 give 0 and indexes above
        /// 510 give 255. The table has 765 entries, so a channel value plus its offset must stay
        /// within -255 to 509, or the lookup goes out of range.
        /// </summary>
        private static byte[] CreateLimitTable()
        {
            Byte[] limitTable = new Byte[255 * 3];
            for (int i = 0; i < 255 * 3; i++)
            {
                if (i <= 255) limitTable[i] = 0;
                else if (i > 255 * 2) limitTable[i] = 255;
                else limitTable[i] = (Byte)(i - 255);
            }
            return limitTable;
        }

        /// <summary>
        /// Added to 1 before squaring, so 0 leaves contrast unchanged and -1 flattens every
        /// brightness to 0.5 before Brightness is added.
        /// </summary>
        public float Contrast
        {
            get;
            set;
        }

        /// <summary>
        /// Added to the HSV brightness, which the code then clamps to 0..1.
        /// </summary>
        public float Brightness
        {
            get;
            set;
        }

        /// <summary>
        /// Offset added to each red value before clamping to 0..255; Green and Blue work the same
        /// way.
        /// </summary>
        public int Red
        {
            get;
            set;
        }

        public int Green
        {
            get;
            set;
        }

        public int Blue
        {
            get;
            set;
        }

        #region EffectBase メンバ

        public EffectControl CreateControl()
        {
            ManualRetouchControl cnt = new ManualRetouchControl();
            // The effect's settings follow the control only through this handler.
            cnt.ValueChanged += new EventHandler(cont_ValueChanged);

            return cnt;
        }

        /// <summary>
        /// Copies all five values at once, then raises Update when something has subscribed.
        /// </summary>
        private void cont_ValueChanged(object sender, EventArgs e)
        {
            ManualRetouchControl cnt = (ManualRetouchControl)sender;
            this.Contrast = cnt.Contrast;
            this.Brightness = cnt.Brightness;
            this.Red = cnt.Red;
            this.Green = cnt.Green;
            this.Blue = cnt.Blue;

            if (this.Update != null)
            {
                this.Update(this, EventArgs.Empty);
            }
        }

        public event EventHandler Update;
        public event ProgressChangedEventHandler ProgressChanged;

        public string Name
        {
            get
            {
                return Properties.Resources.String_ManualRetouch;
            }
        }

        /// <summary>
        /// 必要に応じて補完しないと画質が低下するかどうか
        /// 明るさの調整などの色味を変更する場合はtrueに
        /// 枠の補完などは補完する必要がない場合はfalse
        /// </summary>
        public bool IsCompletionRequired
        {
            get { return false; }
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
                // The cast throws if the control is of another type.
                ManualRetouchControl mrCtrl = (ManualRetouchControl)control;

                if (parameters.ContainsKey(imageId))
                {
                    RetouchParameterSet parameter = parameters[imageId];

                    // Both the effect and the control get the saved values, so the next Process
                    // uses them without waiting for ValueChanged.
                    this.Brightness = parameter.Brightness;
                    this.Contrast = parameter.Contrast;
                    this.Red = parameter.Red;
                    this.Green = parameter.Green;
                    this.Blue = parameter.Blue;

                    mrCtrl.SetParameter(parameter.Brightness, parameter.Contrast, parameter.Red, parameter.Green, parameter.Blue);
                }
                else
                {
                    // An image with no saved settings starts with every adjustment at zero: the
                    // gain is 1, the offset is 0 and no channel shift is applied.
                    this.Brightness = 0;
                    this.Contrast = 0;
                    this.Red = 0;
                    this.Green = 0;
                    this.Blue = 0;

                    mrCtrl.SetParameter(0, 0, 0, 0, 0);
                }
            }
        }

        public void OnEndProcess(Guid imageId, EffectControl control)
        {
            if (control != null)
            {
                RetouchParameterSet parameter = new RetouchParameterSet();
                ManualRetouchControl mrCtrl = (ManualRetouchControl)control;

                // Saved from the control, not from the effect's properties.
                parameter.Brightness = mrCtrl.Brightness;
                parameter.Contrast = mrCtrl.Contrast;
                parameter.Blue = mrCtrl.Blue;
                parameter.Green = mrCtrl.Green;
                parameter.Red = mrCtrl.Red;

                parameters[imageId] = parameter;
            }
        }
        #endregion

        private struct RetouchParameterSet
        {
            public float Contrast
            {
                get;
                set;
            }

            public float Brightness
            {
                get;
                set;
            }

            public int Red
            {
                get;
                set;
            }

            public int Green
            {
                get;
                set;
            }

            public int Blue
            {
                get;
                set;
            }
        }
    }
}
