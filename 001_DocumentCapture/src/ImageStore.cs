using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using Mivolix.Imaging.IO;

namespace DocumentCapture
{
    /// <summary>
    /// Holds the result files of <see cref="ImageProcessorForm"/> by position in its list of
    /// images. Dispose deletes every file that was not detached.
    /// </summary>
    internal class ImageStore : IDisposable
    {
        private readonly Dictionary<int, string> files = new Dictionary<int, string>();

        /// <summary>
        /// Creates a writer factory whose writers store the result of the image at index. The
        /// previous result of that image is dropped.
        /// </summary>
        public IImageWriterFactory CreateWriterFactory(int index)
        {
            SetFile(index, null);
            return new StoreWriterFactory(this, index);
        }

        /// <summary>
        /// Saves the bitmap as the result of the image at index.
        /// </summary>
        public void Save(int index, Bitmap bmp)
        {
            string file = ProjectUtility.GetTempFileName(".png");
            ProjectUtility.SaveAsPng(bmp, file);
            SetFile(index, file);
        }

        /// <summary>
        /// Loads the result of the image at index, shrunk to fit maxSide; null when there is none.
        /// </summary>
        public Image CreateImage(int index, int maxSide)
        {
            string file = GetImageFile(index);
            if (!File.Exists(file))
            {
                return null;
            }
            // Read through a stream, so the file is not kept locked by the preview.
            using (FileStream fs = File.OpenRead(file))
            using (Image image = Image.FromStream(fs))
            {
                float zoom = Math.Min(1f, Math.Min(maxSide / (float)image.Width, maxSide / (float)image.Height));
                Bitmap bmp = new Bitmap(Math.Max(1, (int)Math.Round(image.Width * zoom)), Math.Max(1, (int)Math.Round(image.Height * zoom)));
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(image, 0, 0, bmp.Width, bmp.Height);
                }
                return bmp;
            }
        }

        /// <summary>
        /// Gets the result file of the image at index, or null.
        /// </summary>
        public string GetImageFile(int index)
        {
            string file;
            files.TryGetValue(index, out file);
            return file;
        }

        /// <summary>
        /// Drops the result of the image at index and deletes its file.
        /// </summary>
        public void Remove(int index)
        {
            SetFile(index, null);
        }

        /// <summary>
        /// Hands the result file of the image at index to the caller; the store no longer deletes it.
        /// </summary>
        public void DetachFile(int index)
        {
            files.Remove(index);
        }

        /// <summary>
        /// Deletes the result files that were not detached.
        /// </summary>
        public void Dispose()
        {
            foreach (string file in files.Values)
            {
                DeleteFile(file);
            }
            files.Clear();
        }

        private void SetFile(int index, string file)
        {
            string old = GetImageFile(index);
            if (old != null && old != file)
            {
                DeleteFile(old);
            }
            if (file == null)
            {
                files.Remove(index);
            }
            else
            {
                files[index] = file;
            }
        }

        private static void DeleteFile(string file)
        {
            try
            {
                File.Delete(file);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes a PNG to a new temporary file and records it as the result of one image.
        /// </summary>
        private class StoreWriterFactory : PngFileWriterFactory
        {
            private readonly ImageStore store;
            private readonly int index;

            public StoreWriterFactory(ImageStore store, int index)
            {
                this.store = store;
                this.index = index;
            }

            public override IImageWriter CreateFileWriter(string fileName, int width, int height, PixelFormat format, int horizontalDPI, int verticalDPI, Color[] palette)
            {
                string file = ProjectUtility.GetTempFileName(".png");
                store.SetFile(index, file);
                return base.CreateFileWriter(file, width, height, format, horizontalDPI, verticalDPI, palette);
            }
        }
    }
}
