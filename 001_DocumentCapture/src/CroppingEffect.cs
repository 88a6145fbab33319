/*
 * Crops an image to a rectangle held by its CroppingControl, either on an in-memory Bitmap or by
 * copying a row stream to a new writer. The control exists only after CreateControl, which also
 * hands the control this effect. Settings are kept per image in paramDict. OnEndProcess copies the
 * control's rectangle, aspect and orientation there, together with the image size last seen by
 * Process. OnBeginProcess puts them back into the control, or resets the control when the image
 * has no saved entry.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Mivolix.Imaging.IO;
using DocumentCapture.Properties;
using System.Diagnostics;
using System.ComponentModel;

namespace DocumentCapture
{
    internal class CroppingEffect : IBitmapEffect
    {
        /// <summary>
        /// This is set only by CreateControl; until then both Process methods pass the image on
        /// untouched.
        /// </summary>
        private CroppingControl croppingControl;

        /// <summary>
        /// Size of the image last passed to either Process method; OnEndProcess stores it alongside
        /// the rectangle.
        /// </summary>
        private Size currentImageSize;

        public CroppingEffect()
        {
            AspectRatio = CroppingAspect.AspectFree;
        }

        /// <summary>
        /// Keyed by image id; saving again for the same id replaces the earlier entry.
        /// </summary>
        private readonly Dictionary<Guid, ParameterSet> paramDict = new Dictionary<Guid, ParameterSet>();

        /// <summary>
        /// Raises Update only when something has subscribed.
        /// </summary>
        public void UpdateImage()
        {
            if (Update != null)
            {
                Update(this, EventArgs.Empty);
            }
        }

        public Bitmap Process(Bitmap bmp)
        {
            try
            {
                if (croppingControl != null)
                {
                    currentImageSize = bmp.Size;
                    Rectangle rect = croppingControl.CroppingRect;

                    // Rectangle.Empty means nothing has been chosen, and the bitmap is then
                    // returned as it is.
                    if (!rect.Equals(Rectangle.Empty))
                    {
                        // The rectangle is clamped to the image: for an 800x600 image and a
                        // rectangle of (-20, 50, 900, 100), the clip becomes (0, 50, 800, 100).
                        int right = Math.Min(bmp.Width, rect.Right);
                        int bottom = Math.Min(bmp.Height, rect.Bottom);
                        int left = Math.Max(0, rect.Left);
                        int top = Math.Max(0, rect.Top);

                        Rectangle clipRect = new Rectangle(left, top, right - left, bottom - top);

                        // Returns a new bitmap and leaves the input untouched; if anything in the
                        // crop throws, the catch falls through and the input is returned.
                        return bmp.Clone(clipRect, bmp.PixelFormat);
                    }
                }
            }
            catch
            {
            }

            return bmp;
        }

        public void Process(IImageReader reader, IImageWriterFactory writerFactory)
        {
            // Rewinds so that CropImage's first ReadLine is row 0.
            reader.SeekToBegin();

            if (croppingControl != null)
            {
                currentImageSize = new Size(reader.Width, reader.Height);
                Rectangle rect = croppingControl.CroppingRect;

                if (rect.Width <= 0 || rect.Height <= 0)
                {
                    // With nothing chosen, or an area of no size such as a click without a drag,
                    // the whole image is copied through the crop path, so the writer still
                    // produces an output.
                    rect = new Rectangle(0, 0, reader.Width, reader.Height);
                }

                if (!rect.Equals(Rectangle.Empty))
                {
                    rect = CropImage(reader, writerFactory, rect);
                }
            }
            else
            {
                // Without a control, the whole image is copied to a writer unchanged.
                CropImage(reader, writerFactory, new Rectangle(0, 0, reader.Width, reader.Height));
            }
        }

        /// <summary>
        /// Copies the clamped rectangle's rows, from top to bottom - 1, to a new writer sized to
        /// it. When the clamped area is empty, no writer is made at all. The rectangle passed in is
        /// returned as given.
        /// </summary>
        private Rectangle CropImage(IImageReader reader, IImageWriterFactory writerFactory, Rectangle rect)
        {
            int right = Math.Min(reader.Width, rect.Right);
            int bottom = Math.Min(reader.Height, rect.Bottom);
            int left = Math.Max(0, rect.Left);
            int top = Math.Max(0, rect.Top);
            if (right > left && bottom > top)
            {
                // pBmp takes full-width rows with spare room; drow is (right - left + 1) * 4
                // bytes, more than the (right - left) * 3 bytes copied into it.
                Byte[] pBmp = new byte[reader.Width * 4 + 16];
                Byte[] drow = new byte[(right - left + 1) * 4];
                using (IImageWriter writer = writerFactory.CreateFileWriter(string.Empty, right - left, bottom - top, PixelFormat.Format24bppRgb, reader.HorizontalResolution, reader.VerticalResolution, reader.Palette))
                {
                    // Rows are read in order from 0, so rows above top are read and dropped, and
                    // reading stops at bottom.
                    for (int i = 0; i < bottom; i++)
                    {
                        reader.ReadLine(pBmp);
                        if (i >= top && i < bottom)
                        {
                            // In a 24bpp row, left * 3 is the first cropped byte.
                            Buffer.BlockCopy(pBmp, left * 3, drow, 0, (right - left) * 3);
                            writer.WriteLine(drow);
                        }

                        if (ProgressChanged != null && bottom > top && i >= top)
                        {
                            // Divides by the rectangle's height as given, not as clamped: with top
                            // 100 and height 200, row 299 reports 99.
                            int percentComplete = ((i - top) * 100) / rect.Height;
                            ProgressChanged(this, new ProgressChangedEventArgs(percentComplete, null));
                        }
                    }
                }
            }
            return rect;
        }

        public EffectControl CreateControl()
        {
            croppingControl = new CroppingControl();
            croppingControl.Effect = this;
            return croppingControl;
        }

        private void cnt_ValueChanged(object sender, EventArgs e)
        {
            Update(this, EventArgs.Empty);
        }

        public CroppingAspect AspectRatio
        {
            get;
            set;
        }

        public bool IsPortrait
        {
            get;
            set;
        }

        public event EventHandler Update;

        public event ProgressChangedEventHandler ProgressChanged;

        public string Name
        {
            get
            {
                return Properties.Resources.String_Cropping;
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
                // The cast throws if another type of control is passed in.
                CroppingControl cropCtrl = (CroppingControl)control;

                if (paramDict.ContainsKey(imageId))
                {
                    cropCtrl.AspectRatio = paramDict[imageId].AspectRatio;
                    cropCtrl.IsPortrait = paramDict[imageId].IsPortrait;
                    cropCtrl.CroppingRect = paramDict[imageId].CroppingRect;
                    cropCtrl.ImageSize = paramDict[imageId].ImageSize;
                }
                else
                {
                    // An image seen for the first time starts with no rectangle, a free aspect and
                    // IsPortrait off.
                    cropCtrl.CroppingRect = Rectangle.Empty;
                    cropCtrl.AspectRatio = CroppingAspect.AspectFree;
                    cropCtrl.IsPortrait = false;
                    cropCtrl.ImageSize = Size.Empty;
                }
            }
        }

        public void OnEndProcess(Guid imageId, EffectControl control)
        {
            if (control != null)
            {
                CroppingControl cropCtrl = (CroppingControl)control;

                ParameterSet parameterSet = new ParameterSet();
                parameterSet.CroppingRect = cropCtrl.CroppingRect;
                parameterSet.AspectRatio = cropCtrl.AspectRatio;
                parameterSet.IsPortrait = cropCtrl.IsPortrait;
                // This value is the effect's own record of the image size, not a value taken from
                // the control.
                parameterSet.ImageSize = currentImageSize;

                paramDict[imageId] = parameterSet;
            }
        }

        #endregion

        /// <summary>
        /// A struct, so each stored entry is a copy that later changes to the control do not reach.
        /// </summary>
        private struct ParameterSet
        {
            public Rectangle CroppingRect
            {
                get;
                set;
            }

            public CroppingAspect AspectRatio
            {
                get;
                set;
            }

            public bool IsPortrait
            {
                get;
                set;
            }

            public Size ImageSize
            {
                get;
                set;
            }
        }
    }
}
