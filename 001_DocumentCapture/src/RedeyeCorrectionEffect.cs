/*
 * Removes red eye from a bitmap, both automatically through RedeyeRemover and by recolouring
 * ellipses that the user marks. The host calls OnBeginProcess for an image, which deletes the
 * previous cached copy and loads that image's saved parameters. Next comes Process, which saves
 * its bitmap to a temporary PNG once so that CreateOriginalImage can reload it and then applies
 * the corrections. Last, OnEndProcess stores the parameters under the image id. Each marked
 * ellipse is corrected by shifting the brightness and hue of the pixels inside it, one bitmap row
 * at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Mivolix.Imaging.IO;
using RedeyeDetection;

namespace DocumentCapture
{
    public class RedeyeCorrectionEffect : IBitmapEffect
    {
        private string cacheFile = String.Empty;
        /// <summary>
        /// Holds parameters per image id, so returning to an image restores its settings.
        /// </summary>
        private readonly Dictionary<Guid, RedeyeRemovalParameters> paramDict = new Dictionary<Guid, RedeyeRemovalParameters>();
        private RedeyeRemovalParameters currentParm = new RedeyeRemovalParameters();

        /// <summary>
        /// 赤目除去を実行する
        /// </summary>
        /// <param name="bmp"　>画像</param>
        /// <returns>赤目除去した画像</returns>
        public static Bitmap RemoveRedeyeAuto(Bitmap bmp)
        {
            try
            {
                // The remover may return the same bitmap, a new one or null; a new one replaces
                // the input, which is then disposed, so callers must use the return value.
                Bitmap redEyeCorrectedImage = new RedeyeRemover().Correct(bmp);
                if (redEyeCorrectedImage == bmp)
                {
                    return redEyeCorrectedImage;
                }
                else if (redEyeCorrectedImage != null)
                {
                    bmp.Dispose();
                    return redEyeCorrectedImage;
                }
            }
            catch
            {
                // On failure the user sees an error box and the input bitmap is returned
                // unchanged.
                MessageBox.Show(Properties.Resources.Message_UnknownError, Properties.Resources.String_AppName,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return bmp;
        }

        private static void ProcessLine(Rectangle ellipseRect, Region ellipseRgn, float brightnessOffset, float hueOffset, int y, byte[] line)
        {
            // The pixel offset x * 3 treats x as a bitmap column; DrawEllipse passes the ellipse's
            // bounds clipped to the bitmap.
            for (int x = ellipseRect.Left; x < ellipseRect.Right; x++)
            {
                if (ellipseRgn.IsVisible(x, y))
                {
                    // Row bytes are in B, G, R order, as LockBits gives them for Format24bppRgb.
                    HsvColor hsvColor = HsvColor.FromRgb(line[x * 3 + 2], line[x * 3 + 1], line[x * 3 + 0]);
                    // Brightness is clamped to 0–1, so the default offset of -0.5 turns 0.3 into
                    // 0.
                    hsvColor.Brightness = Math.Min(1.0f, Math.Max(0, hsvColor.Brightness + brightnessOffset));
                    hsvColor.Hue += hueOffset;
                    // Hue wraps into 0–360: 350 plus 20 gives 370 and then 10; one correction step
                    // is enough for offsets within ±360.
                    if (hsvColor.Hue < 0)
                    {
                        hsvColor.Hue += 360.0f;
                    }
                    if (hsvColor.Hue >= 360.0f)
                    {
                        hsvColor.Hue -= 360.0f;
                    }
                    int r, g, b;
                    hsvColor.ToRgb(out r, out g, out b);
                    line[x * 3 + 2] = (byte)r;
                    line[x * 3 + 1] = (byte)g;
                    line[x * 3 + 0] = (byte)b;
                }
            }
        }

        internal static void DrawEllipse(Bitmap bmp, Rectangle ellipseRect, float brightnessOffset, float hueOffset)
        {
            // Any failure is swallowed, and the rows not yet processed stay unchanged.
            try
            {
                GraphicsPath ellipsePath = new GraphicsPath();
                ellipsePath.AddEllipse(ellipseRect);
                using (ellipsePath)
                using (Region ellipseRgn = new Region(ellipsePath))
                {
                    // Only the part of the ellipse that lies on the bitmap is corrected.
                    Rectangle drawRect = Rectangle.Intersect(ellipseRect, new Rectangle(0, 0, bmp.Width, bmp.Height));
                    // Width * 4 bytes is at least the stride of a 24-bit row, which is width * 3
                    // rounded up to 4: width 10 gives a stride of 32 and a buffer of 40.
                    byte[] pixels = new byte[bmp.Width * 4];
                    for (int y = drawRect.Top; y < drawRect.Bottom; y++)
                    {
                        BitmapData bmpData = null;
                        try
                        {
                            // Locking one row at a time as 24-bit lets the row be edited as B, G,
                            // R bytes and written back through the same lock.
                            bmpData = bmp.LockBits(new Rectangle(0, y, bmp.Width, 1), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                            Marshal.Copy(bmpData.Scan0, pixels, 0, bmpData.Stride);
                            ProcessLine(drawRect, ellipseRgn, brightnessOffset, hueOffset, y, pixels);
                            Marshal.Copy(pixels, 0, bmpData.Scan0, bmpData.Stride);
                        }
                        finally
                        {
                            if (bmpData != null)
                            {
                                bmp.UnlockBits(bmpData);
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Only the in-memory Bitmap path is supported.
        /// </summary>
        public void Process(IImageReader reader, IImageWriterFactory writerFactory)
        {
            throw new NotSupportedException();
        }

        public Bitmap Process(Bitmap bmp)
        {
            try
            {
                // The bitmap is cached only on the first call after OnBeginProcess or Dispose, so
                // later calls do not overwrite the copy saved first.
                if (String.IsNullOrEmpty(cacheFile))
                {
                    string tempFile = ProjectUtility.GetTempFileName(".png");
                    ProjectUtility.SaveAsPng(bmp, tempFile);
                    cacheFile = tempFile;
                }
            }
            catch
            {
            }

            // Automatic removal runs before the manual ellipses, so the ellipses act on its
            // result.
            if (currentParm.EnableAutoRedeyeRemoval)
            {
                bmp = RemoveRedeyeAuto(bmp);
            }
            foreach (RedeyeFixDrawParameter t in currentParm.Targets)
            {
                DrawEllipse(bmp, t.TargetRectangle, t.BrightnessOffset, t.HueOffset);
            }
            return bmp;
        }

        /// <summary>
        /// Params returns the live object, and OnEndProcess stores it by reference, so later edits
        /// made through it change the stored settings.
        /// </summary>
        public RedeyeRemovalParameters Params
        {
            get { return this.currentParm; }
            set { this.currentParm = value; }
        }

        public EffectControl CreateControl()
        {
            RedeyeControl cont = new RedeyeControl(this);
            cont.ValueChanged += new EventHandler(cont_ValueChanged);
            return cont;
        }

        /// <summary>
        /// Forwards each change made in the control as this effect's Update event.
        /// </summary>
        void cont_ValueChanged(object sender, EventArgs e)
        {
            this.Update(this, EventArgs.Empty);
        }

        public event EventHandler Update;

        /// <summary>
        /// Subscriptions are ignored and the event is never raised.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged { add { } remove { } }

        public String Name { get { return Properties.Resources.String_RedEyCorrection; } }

        /// <summary>
        /// オリジナルの画像を作成する
        /// </summary>
        /// <returns></returns>
        internal Bitmap CreateOriginalImage()
        {
            // Returns null when nothing has been cached since the last OnBeginProcess or Dispose;
            // the caller owns the new Bitmap.
            if (File.Exists(cacheFile))
            {
                return new Bitmap(cacheFile);
            }
            else
            {
                return null;
            }
        }

        public Boolean IsCompletionRequired
        {
            get { return true; }
        }

        #region IDisposable メンバ

        public void Dispose()
        {
            try
            {
                if (!String.IsNullOrEmpty(cacheFile))
                {
                    File.Delete(cacheFile);
                }
                cacheFile = String.Empty;
            }
            catch
            {
            }
        }

        #endregion

        public void OnBeginProcess(Guid imageId, EffectControl control)
        {
            try
            {
                try
                {
                    // The cached copy belongs to the previous image, so it is deleted before the
                    // new image is processed.
                    if (File.Exists(cacheFile)) File.Delete(cacheFile);
                }
                catch
                {
                }
                cacheFile = String.Empty;
                // An image with no saved parameters starts with automatic removal on and no
                // targets.
                if (paramDict.ContainsKey(imageId))
                {
                    currentParm = paramDict[imageId];
                }
                else
                {
                    currentParm = new RedeyeRemovalParameters();
                }
                ((RedeyeControl)control).EnableAutoRedeyeRemoval = currentParm.EnableAutoRedeyeRemoval;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Saves the current parameters for the image, so the next OnBeginProcess for it restores
        /// them.
        /// </summary>
        public void OnEndProcess(Guid imageId, EffectControl control)
        {
            paramDict[imageId] = currentParm;
        }
    }

    /// <summary>
    /// 赤目補正で使用するパラメータ
    /// 補正する楕円の位置及び補正強度
    /// </summary>
    public class RedeyeFixDrawParameter
    {
        public RedeyeFixDrawParameter()
        {
            this.TargetRectangle = Rectangle.Empty;
            this.HueOffset = 0;
            // A new target halves the brightness toward dark and leaves the hue unchanged.
            this.BrightnessOffset = -0.5f;
        }
        public RedeyeFixDrawParameter(RedeyeFixDrawParameter obj)
        {
            this.TargetRectangle = obj.TargetRectangle;
            this.HueOffset = obj.HueOffset;
            this.BrightnessOffset = obj.BrightnessOffset;
        }
        public Rectangle TargetRectangle { get; set; }
        public float HueOffset { get; set; }
        public float BrightnessOffset { get; set; }
    }

    /// <summary>
    /// 赤目補正で使用するパラメータコレクション
    /// </summary>
    public class RedeyeRemovalParameters
    {
        public RedeyeRemovalParameters()
        {
            this.Targets = new List<RedeyeFixDrawParameter>();
            this.EnableAutoRedeyeRemoval = true;
        }
        public RedeyeRemovalParameters(Boolean enableAutoRedeyeRemoval, RedeyeFixDrawParameter[] redeyeFixDrawParameter)
        {
            this.EnableAutoRedeyeRemoval = enableAutoRedeyeRemoval;
            // The array's items are copied into a new list, while the parameter objects themselves
            // stay shared.
            this.Targets = new List<RedeyeFixDrawParameter>(redeyeFixDrawParameter);
        }
        public List<RedeyeFixDrawParameter> Targets { get; private set; }
        public Boolean EnableAutoRedeyeRemoval { get; set; }
    }
}
