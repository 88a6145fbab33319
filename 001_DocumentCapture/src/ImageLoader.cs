using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Mivolix.PhotoScan.IO;

namespace DocumentCapture
{
    /// <summary>
    /// Loads files into the image database on the background worker. A PNG file is added as it
    /// is; every page of any other image (each frame of a multi-page TIFF) is first written to a
    /// temporary PNG that keeps its resolution. Files that fail are listed in the result.
    /// </summary>
    internal class ImageLoader
    {
        readonly ImageDatabase database;
        readonly IImageNameProvider nameProvider;

        public ImageLoader(ImageDatabase database, IImageNameProvider nameProvider)
        {
            this.database = database;
            this.nameProvider = nameProvider;
        }

        /// <summary>
        /// Loads param.Files and always sets e.Result to a FileLoadCompletionParam. Temporary
        /// files (scanned pages) belong to the loader and then to the database.
        /// </summary>
        public void LoadImages(FileLoadParam param, ReportProgressHandler progress, DoWorkEventArgs e)
        {
            FileLoadCompletionParam result = new FileLoadCompletionParam();
            result.ErrorFiles = new List<string>();
            result.IsTemporary = param.IsTemporary;
            e.Result = result;

            // ReportProgress is handed in bound to the worker, which is the only way to see
            // CancellationPending from here.
            BackgroundWorker worker = progress == null ? null : progress.Target as BackgroundWorker;
            string[] files = param.Files;
            List<int> replaceItems = param.Operation == FileLoadOperation.Replace ? param.ReplaceItems : new List<int>();
            int anchor = param.Operation == FileLoadOperation.Insert ? param.InsertPosition - 1 : -2;
            int replaced = 0;
            for (int i = 0; i < files.Length; i++)
            {
                if (worker != null && worker.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }
                string file = files[i];
                List<string> pages = new List<string>();
                try
                {
                    bool converted = !IsReadablePng(file);
                    if (converted)
                    {
                        ConvertToPng(file, pages);
                    }
                    else
                    {
                        pages.Add(file);
                    }
                    string baseName = Path.GetFileNameWithoutExtension(file);
                    while (pages.Count > 0)
                    {
                        string page = pages[0];
                        bool temporary = converted || param.IsTemporary;
                        // Scanned pages are named by the default naming scheme, files by their own name.
                        string name = param.IsTemporary ? this.nameProvider.CreateNew(null) : this.nameProvider.Create(baseName);
                        int index;
                        if (replaced < replaceItems.Count)
                        {
                            index = replaceItems[replaced++];
                            this.database.SetImage((Guid)this.database.GetImageProperty(index, "Id"), page, temporary);
                            anchor = index;
                        }
                        else
                        {
                            if (anchor == -2)
                            {
                                anchor = this.database.ItemCount - 1;
                            }
                            this.database.InsertImage(anchor, page, temporary);
                            index = ++anchor;
                            if (param.Operation == FileLoadOperation.Add)
                            {
                                anchor = -2;
                            }
                        }
                        pages.RemoveAt(0);
                        this.database.SetImageProperty(index, "DisplayName", name);
                    }
                }
                catch (Exception)
                {
                    result.ErrorFiles.Add(file);
                    foreach (string page in pages)
                    {
                        if (page != file)
                        {
                            File.Delete(page);
                        }
                    }
                }
                if (param.IsTemporary && !IsReadablePng(file) && File.Exists(file))
                {
                    File.Delete(file);
                }
                if (progress != null)
                {
                    progress((i + 1) * 100 / files.Length);
                }
            }
        }

        static bool IsReadablePng(string file)
        {
            using (PngReader reader = new PngReader())
            {
                return string.Equals(Path.GetExtension(file), ".png", StringComparison.OrdinalIgnoreCase) && reader.Open(file);
            }
        }

        /// <summary>
        /// Writes each page of the image to a temporary PNG at the image's resolution; a page
        /// without one reads back as 96 dpi.
        /// </summary>
        static void ConvertToPng(string file, List<string> pages)
        {
            using (Bitmap image = new Bitmap(file))
            {
                int frames = 1;
                try
                {
                    frames = image.GetFrameCount(FrameDimension.Page);
                }
                catch (Exception)
                {
                }
                for (int frame = 0; frame < frames; frame++)
                {
                    if (frames > 1)
                    {
                        image.SelectActiveFrame(FrameDimension.Page, frame);
                    }
                    string page = ProjectUtility.GetTempFileName(".png");
                    pages.Add(page);
                    ProjectUtility.SaveAsPng(image, page);
                }
            }
        }
    }
}
