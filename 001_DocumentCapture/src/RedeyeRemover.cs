using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using DocumentCapture;

namespace RedeyeDetection
{
    /// <summary>
    /// Finds red eyes, small and roughly round regions of strongly red pixels, and darkens them.
    /// </summary>
    internal class RedeyeRemover
    {
        /// <summary>
        /// A region needs at least this many pixels; smaller specks are noise.
        /// </summary>
        private const int MinPixels = 4;

        /// <summary>
        /// A region is small when its longer side is at most this part of the image's longer side.
        /// </summary>
        private const int SizeDivisor = 10;

        /// <summary>
        /// Corrects the red eyes found in src in place and returns src.
        /// </summary>
        public Bitmap Correct(Bitmap src)
        {
            // Each found eye is darkened like a manual area drawn with the default settings.
            RedeyeFixDrawParameter fix = new RedeyeFixDrawParameter();
            foreach (Rectangle rc in Detect(src))
            {
                RedeyeCorrectionEffect.DrawEllipse(src, rc, fix.BrightnessOffset, fix.HueOffset);
            }
            return src;
        }

        /// <summary>
        /// Returns the ellipse bounds of the red eyes in bmp.
        /// </summary>
        internal static List<Rectangle> Detect(Bitmap bmp)
        {
            int width = bmp.Width;
            int height = bmp.Height;
            bool[] mask = CreateRedMask(bmp);
            List<Rectangle> result = new List<Rectangle>();
            int maxSide = Math.Max(width, height) / SizeDivisor;
            Stack<int> stack = new Stack<int>();
            for (int start = 0; start < mask.Length; start++)
            {
                if (!mask[start])
                {
                    continue;
                }
                // Flood fill of one 4-connected region, clearing the mask as it goes.
                int count = 0, left = width, top = height, right = -1, bottom = -1;
                mask[start] = false;
                stack.Push(start);
                while (stack.Count > 0)
                {
                    int i = stack.Pop();
                    int x = i % width, y = i / width;
                    count++;
                    left = Math.Min(left, x);
                    right = Math.Max(right, x);
                    top = Math.Min(top, y);
                    bottom = Math.Max(bottom, y);
                    if (x > 0 && mask[i - 1]) { mask[i - 1] = false; stack.Push(i - 1); }
                    if (x < width - 1 && mask[i + 1]) { mask[i + 1] = false; stack.Push(i + 1); }
                    if (y > 0 && mask[i - width]) { mask[i - width] = false; stack.Push(i - width); }
                    if (y < height - 1 && mask[i + width]) { mask[i + width] = false; stack.Push(i + width); }
                }
                int w = right - left + 1;
                int h = bottom - top + 1;
                // Roughly round: sides within 1:2, and the region fills at least half its box
                // (a disc fills about 0.79, a thin ring or a line much less).
                if (count >= MinPixels && Math.Max(w, h) <= maxSide
                    && Math.Max(w, h) <= 2 * Math.Min(w, h) && count * 2 >= w * h)
                {
                    Rectangle rc = new Rectangle(left, top, w, h);
                    // A small margin takes in the reddish rim, and the bounds keep it on the image.
                    int margin = Math.Max(1, Math.Max(w, h) / 8);
                    rc.Inflate(margin, margin);
                    rc.Intersect(new Rectangle(0, 0, width, height));
                    result.Add(rc);
                }
            }
            return result;
        }

        /// <summary>
        /// Marks the strongly red pixels: bright red at least twice the green and the blue.
        /// </summary>
        private static bool[] CreateRedMask(Bitmap bmp)
        {
            int width = bmp.Width;
            int height = bmp.Height;
            bool[] mask = new bool[width * height];
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                byte[] line = new byte[data.Stride];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), line, 0, line.Length);
                    for (int x = 0; x < width; x++)
                    {
                        int b = line[x * 3], g = line[x * 3 + 1], r = line[x * 3 + 2];
                        mask[y * width + x] = r >= 100 && r >= 2 * Math.Max(g, b);
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(data);
            }
            return mask;
        }
    }
}
