/*
 * Collects page readers through AddSourceFile and writes them on Save, which turns each failure
 * into an IOException whose Source tells a full disk from a format error. For each output file,
 * GetTargetFile builds the path from a per-page copy of the naming scheme and settles clashes with
 * files already there. Pages are pulled line by line from their readers: PNG in the reader's own
 * format, BMP and JPEG through a 24bpp Bitmap, and TIFF and PDF through a B,G,R adapter whose
 * lines are swapped to R,G,B. ResultFiles and ProgressChanged report what was written as the save
 * goes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using BitMiracle.LibTiff.Classic;
using DocumentCaptureCore;
using Mivolix.Imaging.IO;
using Mivolix.PhotoScan.IO;

namespace DocumentCapture
{
    /// <summary>
    /// Writes the added pages into the save folder: BMP, JPEG, TIFF and PNG one file per page,
    /// MultiTiff one multi-page TIFF and MultiPng one PDF with an image page per page. Each page
    /// is named by the scheme and keeps its DPI.
    /// </summary>
    internal class FileEncodeManager : IProgressEvent
    {
        /// <summary>
        /// Resolution used in every header and size calculation when a reader reports 0 or a
        /// negative DPI.
        /// </summary>
        const int DefaultDpi = 96;
        /// <summary>
        /// Template for the names; GetTargetFile clones it for each page, so a save never changes
        /// this instance.
        /// </summary>
        readonly FileNamingScheme scheme;
        /// <summary>
        /// Pages in save order; the index is the page index given to the naming scheme and, for
        /// multi-page formats, the page order inside the file.
        /// </summary>
        readonly List<IImageReader> sources = new List<IImageReader>();
        /// <summary>
        /// GetTargetFile also reads this list to tell names written by this save from older files.
        /// </summary>
        readonly List<string> resultFiles = new List<string>();

        public FileEncodeManager(FileNamingScheme scheme)
        {
            this.scheme = scheme;
        }

        public event ProgressChangedEventHandler ProgressChanged;

        public string SaveRegistryRoot { get; set; }

        /// <summary>
        /// The files written by the last Save, including those written before it stopped.
        /// </summary>
        public IEnumerable<string> ResultFiles
        {
            get { return resultFiles; }
        }

        public void AddSourceFile(IImageReader reader)
        {
            sources.Add(reader);
        }

        /// <summary>
        /// Saves every page. An IOException tells the failure through its Source: "Disk Full",
        /// "Format Error" when the format cannot hold the image, or nothing (also when the user
        /// cancels at an existing name).
        /// </summary>
        public void Save(SaveSetting setting, FileNameRequiredDelegate fileNameRequired)
        {
            // Clearing first means that after a failed save ResultFiles lists only what this call
            // wrote before it stopped.
            resultFiles.Clear();
            string folder = setting.GetSaveFolder();
            try
            {
                // Both multi-page formats name their one file with page index 0; WriteTiff or
                // WritePdf then reports progress page by page.
                if (setting.Format == SaveFormat.MultiTiff || setting.Format == SaveFormat.MultiPng)
                {
                    string file = GetTargetFile(folder, 0, setting.Format, fileNameRequired);
                    if (setting.Format == SaveFormat.MultiTiff)
                    {
                        WriteTiff(file, sources);
                    }
                    else
                    {
                        WritePdf(file);
                    }
                    // Added only after the whole file is written, so a multi-page file that failed
                    // is not listed.
                    resultFiles.Add(file);
                }
                else
                {
                    for (int i = 0; i < sources.Count; i++)
                    {
                        // Each page gets its own name and a progress report after its file is
                        // written, e.g. 4 pages give 25, 50, 75 and 100.
                        string file = GetTargetFile(folder, i, setting.Format, fileNameRequired);
                        WritePage(file, sources[i], setting.Format);
                        resultFiles.Add(file);
                        ReportProgress(i);
                    }
                }
            }
            catch (IOException ex)
            {
                // The low 16 bits of HResult hold the Win32 error code; for example an HResult of
                // 0x80070070 masks to 0x70, which is 112.
                int code = ex.HResult & 0xFFFF;
                // ERROR_HANDLE_DISK_FULL (39) and ERROR_DISK_FULL (112).
                if (code == 39 || code == 112)
                {
                    ex.Source = "Disk Full";
                }
                // throw; keeps the stack trace, and IOExceptions raised inside, such as a cancel
                // or a TIFF "Format Error", leave here with their Source as already set.
                throw;
            }
            catch (UnauthorizedAccessException ex)
            {
                // A denied folder or file comes out as a plain IO error with no Source set, not as
                // a format error.
                throw new IOException(ex.Message, ex);
            }
            catch (Exception ex)
            {
                // What the image libraries refuse (too large a side or file, and the like).
                throw new IOException(ex.Message, ex) { Source = "Format Error" };
            }
        }

        string GetTargetFile(string folder, int index, SaveFormat format, FileNameRequiredDelegate fileNameRequired)
        {
            // Cloning keeps the page index off the shared scheme, so every page's name starts from
            // the same template.
            FileNamingScheme pageScheme = (FileNamingScheme)scheme.Clone();
            pageScheme.SetPageIndex(index);
            string name;
            try
            {
                name = Path.Combine(folder, pageScheme.ToString());
                // The scheme's text may hold folder parts; creating the directory of the full name
                // makes them exist before the file is opened.
                Directory.CreateDirectory(Path.GetDirectoryName(name));
            }
            catch (ArgumentException ex)
            {
                // A folder that can't be used (empty, or a bad path) is an IO error, not a format error.
                throw new IOException(ex.Message, ex);
            }
            string extension = GetExtension(format);
            string file = name + extension;
            // A free name is returned at once, without asking.
            if (!File.Exists(file))
            {
                return file;
            }
            // A name already written by this save gets a new name without asking.
            FileNameCreationMode mode = FileNameCreationMode.New;
            // Without a callback the answer stays New.
            if (!resultFiles.Contains(file) && fileNameRequired != null)
            {
                mode = fileNameRequired();
            }
            // Cancel stops the whole save; this IOException passes through Save's IOException
            // handler with no Source set.
            if (mode == FileNameCreationMode.Cancel)
            {
                throw new IOException("The save was canceled.");
            }
            // A new name adds " (2)", " (3)", ... until the name is free.
            for (int n = 2; mode == FileNameCreationMode.New && File.Exists(file); n++)
            {
                file = name + " (" + n.ToString(CultureInfo.InvariantCulture) + ")" + extension;
            }
            // With Overwrite the loop above does not run, so the existing path is returned and its
            // file is replaced. With New, "scan.jpg" and "scan (2).jpg" both present lead to "scan
            // (3).jpg".
            return file;
        }

        static string GetExtension(SaveFormat format)
        {
            switch (format)
            {
                case SaveFormat.Bmp:
                    return ".bmp";
                case SaveFormat.Jpeg:
                    return ".jpg";
                case SaveFormat.Tiff:
                case SaveFormat.MultiTiff:
                    return ".tif";
                case SaveFormat.Png:
                    return ".png";
                default:
                    // MultiPng is written as a PDF by WritePdf, and any format not named above
                    // also gets .pdf.
                    return ".pdf";
            }
        }

        void ReportProgress(int index)
        {
            if (ProgressChanged != null)
            {
                // Integer percentage after the given page, e.g. with 3 pages index 0 gives 33 and
                // index 2 gives 100.
                ProgressChanged(this, new ProgressChangedEventArgs((index + 1) * 100 / sources.Count, null));
            }
        }

        void WritePage(string file, IImageReader reader, SaveFormat format)
        {
            if (format == SaveFormat.Tiff)
            {
                // A one-element array is not the sources list, so WriteTiff reports no progress
                // here; Save's loop does it after the page.
                WriteTiff(file, new IImageReader[] { reader });
                return;
            }
            if (format == SaveFormat.Png)
            {
                // PNG goes through the writer factory the program sets at start, line by line as
                // the reader gives them.
                using (IImageWriter writer = PngFactoryManager.Instance.Factory.CreateFileWriter(file, reader.Width, reader.Height,
                    reader.PixelFormat, GetDpi(reader.HorizontalResolution), GetDpi(reader.VerticalResolution), reader.Palette))
                {
                    // For PNG the lines reach the writer in the reader's own pixel format, with no
                    // B,G,R conversion.
                    byte[] line = CreateLineBuffer(reader);
                    // Rewinding makes the writer get rows from the first line on.
                    reader.SeekToBegin();
                    for (int y = 0; y < reader.Height; y++)
                    {
                        reader.ReadLine(line);
                        writer.WriteLine(line);
                    }
                }
                return;
            }
            using (Bitmap bitmap = ReadBitmap(reader))
            using (MemoryStream data = new MemoryStream())
            {
                // The Bitmap is encoded into memory first so that the header bytes can be patched
                // before anything reaches the disk.
                bitmap.Save(data, format == SaveFormat.Bmp ? ImageFormat.Bmp : ImageFormat.Jpeg);
                byte[] bytes = data.ToArray();
                SetDpi(bytes, format, GetDpi(reader.HorizontalResolution), GetDpi(reader.VerticalResolution));
                File.WriteAllBytes(file, bytes);
            }
        }

        /// <summary>
        /// libgdiplus writes no resolution into BMP and JPEG, so it is set in the header: the
        /// BMP's pixels per metre (offset 38 and 42), or the JFIF density in dots per inch.
        /// </summary>
        static void SetDpi(byte[] bytes, SaveFormat format, int dpiX, int dpiY)
        {
            if (format == SaveFormat.Bmp)
            {
                // Example: 300 dpi / 0.0254 = 11811.02, rounded to 11811 pixels per metre and
                // written as a little-endian int.
                BitConverter.GetBytes((int)Math.Round(dpiX / 0.0254)).CopyTo(bytes, 38);
                BitConverter.GetBytes((int)Math.Round(dpiY / 0.0254)).CopyTo(bytes, 42);
            }
            else if (bytes.Length > 18 && Encoding.ASCII.GetString(bytes, 6, 5) == "JFIF\0")
            {
                // The JFIF identifier at bytes 6 to 10 is checked first; byte 13 is the density
                // unit, where 1 means dots per inch.
                bytes[13] = 1;
                // Each density is a big-endian 16-bit value; for example 300 dpi is written as
                // 0x01, 0x2C.
                bytes[14] = (byte)(dpiX >> 8);
                bytes[15] = (byte)dpiX;
                bytes[16] = (byte)(dpiY >> 8);
                bytes[17] = (byte)dpiY;
            }
        }

        static int GetDpi(int dpi)
        {
            // Example: a reader reporting 0 gives 96, and one reporting 200 gives 200.
            return dpi > 0 ? dpi : DefaultDpi;
        }

        static byte[] CreateLineBuffer(IImageReader reader)
        {
            // Room for up to 4 bytes per pixel plus 8 more, e.g. a width of 2480 gives 9928 bytes;
            // B,G,R lines use only the first Width * 3.
            return new byte[reader.Width * 4 + 8];
        }

        static Bitmap ReadBitmap(IImageReader reader)
        {
            int width = reader.Width;
            int height = reader.Height;
            // Always 24bpp, whatever the source format, to match the adapter's B,G,R lines so that
            // rows copy byte for byte.
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            bitmap.SetResolution(GetDpi(reader.HorizontalResolution), GetDpi(reader.VerticalResolution));
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                IImageReader bgr = CreateBgrReader(reader);
                byte[] line = CreateLineBuffer(reader);
                for (int y = 0; y < height; y++)
                {
                    bgr.ReadLine(line);
                    // Rows are addressed by Stride, which can be longer than width * 3 because of
                    // row padding, and the long multiply keeps offsets in large images from
                    // overflowing int. Only the pixel bytes are copied.
                    Marshal.Copy(line, 0, new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), width * 3);
                }
            }
            finally
            {
                // Unlocking in finally runs even when a read throws.
                bitmap.UnlockBits(data);
            }
            return bitmap;
        }

        /// <summary>
        /// The reader rewound, giving its lines as 24bpp B,G,R whatever its format.
        /// </summary>
        static IImageReader CreateBgrReader(IImageReader reader)
        {
            IImageReader bgr = new ImageProcessorForm.ReaderAdapter(reader);
            // Every writer gets its lines through this call, so each pass starts at the first
            // line.
            bgr.SeekToBegin();
            return bgr;
        }

        /// <summary>
        /// Reads the next line of a B,G,R reader into the first Width * 3 bytes as R,G,B, the
        /// order TIFF and PDF want.
        /// </summary>
        static void ReadRgbLine(IImageReader bgr, byte[] line)
        {
            bgr.ReadLine(line);
            // Swaps the first and third byte of each pixel, e.g. B,G,R 10,20,30 becomes R,G,B
            // 30,20,10; bytes past Width * 3 are left as read.
            for (int i = 0; i < bgr.Width * 3; i += 3)
            {
                byte b = line[i];
                line[i] = line[i + 2];
                line[i + 2] = b;
            }
        }

        /// <summary>
        /// Writes the pages as one LZW-compressed RGB TIFF, one directory per page.
        /// </summary>
        void WriteTiff(string file, IList<IImageReader> pages)
        {
            using (Tiff tiff = Tiff.Open(file, "w"))
            {
                // Tiff.Open reports a failure by returning null, not by throwing, so the null
                // becomes an IOException here.
                if (tiff == null)
                {
                    throw new IOException("Cannot create " + file);
                }
                for (int page = 0; page < pages.Count; page++)
                {
                    IImageReader reader = pages[page];
                    // All tags are set again for every page, because each WriteDirectory closes
                    // the current directory and the next page starts a new one.
                    tiff.SetField(TiffTag.IMAGEWIDTH, reader.Width);
                    tiff.SetField(TiffTag.IMAGELENGTH, reader.Height);
                    tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
                    tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                    tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                    tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    tiff.SetField(TiffTag.COMPRESSION, Compression.LZW);
                    // DefaultStripSize(0) lets the library pick the rows per strip from the
                    // scanline size.
                    tiff.SetField(TiffTag.ROWSPERSTRIP, tiff.DefaultStripSize(0));
                    tiff.SetField(TiffTag.XRESOLUTION, (float)GetDpi(reader.HorizontalResolution));
                    tiff.SetField(TiffTag.YRESOLUTION, (float)GetDpi(reader.VerticalResolution));
                    tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                    // Page tags are written only for multi-page files; PAGENUMBER takes the
                    // zero-based page and the total, e.g. 0 of 3, 1 of 3, 2 of 3.
                    if (pages.Count > 1)
                    {
                        tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
                        tiff.SetField(TiffTag.PAGENUMBER, page, pages.Count);
                    }
                    IImageReader bgr = CreateBgrReader(reader);
                    byte[] line = CreateLineBuffer(reader);
                    for (int y = 0; y < reader.Height; y++)
                    {
                        ReadRgbLine(bgr, line);
                        // A false return from WriteScanline or WriteDirectory is taken as the
                        // library refusing the image, so the error carries "Format Error" and
                        // passes through Save's IOException handler unchanged.
                        if (!tiff.WriteScanline(line, y))
                        {
                            throw new IOException("TIFF write failed") { Source = "Format Error" };
                        }
                    }
                    if (!tiff.WriteDirectory())
                    {
                        throw new IOException("TIFF write failed") { Source = "Format Error" };
                    }
                    // Reference comparison: only a call given the sources list itself, the
                    // MultiTiff save, reports progress per page.
                    if (pages == sources)
                    {
                        ReportProgress(page);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one PDF: object 1 the catalog, 2 the page tree, and for each page a page,
        /// its content stream and its Flate-compressed RGB image, sized by the page's DPI.
        /// </summary>
        void WritePdf(string file)
        {
            using (FileStream stream = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                // One slot per object: offsets[k] holds the byte offset of object k + 1. With 2
                // pages that is 8 slots for objects 1 to 8, the pages using objects 3 to 5 and 6
                // to 8.
                long[] offsets = new long[2 + sources.Count * 3];
                StringBuilder kids = new StringBuilder();
                WriteAscii(stream, "%PDF-1.4\n");
                stream.Write(new byte[] { (byte)'%', 0xE2, 0xE3, 0xCF, 0xD3, (byte)'\n' }, 0, 6);
                for (int i = 0; i < sources.Count; i++)
                {
                    IImageReader reader = sources[i];
                    // Each page owns three objects in a row: the page, its content stream and its
                    // image.
                    int pageObject = 3 + i * 3;
                    // The page size in points is pixels * 72 / DPI, so 2480 pixels at 300 dpi give
                    // 595.2.
                    string width = (reader.Width * 72.0 / GetDpi(reader.HorizontalResolution)).ToString("0.###", CultureInfo.InvariantCulture);
                    string height = (reader.Height * 72.0 / GetDpi(reader.VerticalResolution)).ToString("0.###", CultureInfo.InvariantCulture);
                    // Collects "3 0 R 6 0 R ..." for the page tree that is written after the loop.
                    kids.Append(pageObject).Append(" 0 R ");
                    offsets[pageObject - 1] = stream.Position;
                    WriteAscii(stream, pageObject + " 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + width + " " + height +
                        "] /Resources << /XObject << /Im0 " + (pageObject + 2) + " 0 R >> >> /Contents " + (pageObject + 1) + " 0 R >>\nendobj\n");
                    // The content stream scales the image's unit square to the full page and
                    // paints it.
                    string content = "q " + width + " 0 0 " + height + " 0 0 cm /Im0 Do Q";
                    offsets[pageObject] = stream.Position;
                    // Length counts characters, which equals bytes because the content is ASCII.
                    WriteAscii(stream, (pageObject + 1) + " 0 obj\n<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream\nendobj\n");
                    // The image is compressed before its header is written because the header
                    // needs the compressed length.
                    byte[] image = CompressImage(reader);
                    offsets[pageObject + 1] = stream.Position;
                    WriteAscii(stream, (pageObject + 2) + " 0 obj\n<< /Type /XObject /Subtype /Image /Width " + reader.Width + " /Height " + reader.Height +
                        " /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /FlateDecode /Length " + image.Length + " >>\nstream\n");
                    stream.Write(image, 0, image.Length);
                    WriteAscii(stream, "\nendstream\nendobj\n");
                    ReportProgress(i);
                }
                // The page tree and the catalog come after the pages, since Kids is complete only
                // now; the cross-reference table gives each object's offset whatever the file
                // order.
                offsets[1] = stream.Position;
                WriteAscii(stream, "2 0 obj\n<< /Type /Pages /Kids [" + kids + "] /Count " + sources.Count + " >>\nendobj\n");
                offsets[0] = stream.Position;
                WriteAscii(stream, "1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
                long xref = stream.Position;
                StringBuilder table = new StringBuilder();
                // The table starts at object 0, the head of the free list, so it has
                // offsets.Length + 1 entries, each a 20-byte line of a 10-digit offset, generation
                // and type.
                table.Append("xref\n0 ").Append(offsets.Length + 1).Append("\n0000000000 65535 f \n");
                foreach (long offset in offsets)
                {
                    table.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
                }
                // startxref gives the byte offset of the xref keyword, taken before the table was
                // written.
                table.Append("trailer\n<< /Size ").Append(offsets.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
                WriteAscii(stream, table.ToString());
            }
        }

        static void WriteAscii(Stream stream, string text)
        {
            // One byte per character, so the ASCII content keeps the Length counted for it.
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The page's R,G,B lines as a zlib stream (header, deflate data, Adler-32).
        /// </summary>
        static byte[] CompressImage(IImageReader reader)
        {
            using (MemoryStream output = new MemoryStream())
            {
                // The zlib header goes out before the deflater is made, so it is not compressed.
                output.WriteByte(0x78);
                output.WriteByte(0x9C);
                // Adler-32 starts at 1 and runs over the uncompressed R,G,B bytes as they are fed
                // to the deflater.
                uint adler = 1;
                // leaveOpen keeps output usable after the deflater is disposed, which flushes the
                // last compressed block before the checksum is added.
                using (DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress, true))
                {
                    IImageReader bgr = CreateBgrReader(reader);
                    byte[] line = CreateLineBuffer(reader);
                    int length = reader.Width * 3;
                    for (int y = 0; y < reader.Height; y++)
                    {
                        ReadRgbLine(bgr, line);
                        deflate.Write(line, 0, length);
                        adler = PngWriter.Adler32(adler, line, length);
                    }
                }
                // The Adler-32 trailer is written big-endian, most significant byte first.
                output.WriteByte((byte)(adler >> 24));
                output.WriteByte((byte)(adler >> 16));
                output.WriteByte((byte)(adler >> 8));
                output.WriteByte((byte)adler);
                return output.ToArray();
            }
        }
    }
}
