/*
 * Decodes a PNG file as a stream: Open walks the chunks before the image data, takes size, format,
 * palette and resolution, then leaves a deflate stream at the first compressed byte. Each ReadLine
 * inflates one row with its filter byte, undoes the filter against the row above and converts the
 * samples into the caller's buffer. CreateBitmap drives ReadLine from the first row to build a
 * reduced preview, so it expects a freshly opened reader. The nested IdatStream joins split IDAT
 * chunks into one deflate stream. Close or Dispose releases the file.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace Mivolix.PhotoScan.IO
{
    /// <summary>
    /// Reads a non-interlaced PNG file line by line, top-down, in GDI+ layout: colour becomes
    /// 24bpp B, G, R (32bpp B, G, R, A with alpha), grey and palette images become indexed.
    /// Dpi comes from the pHYs chunk; a file without one reads as 96 dpi.
    /// </summary>
    public class PngReader : IDisposable
    {
        public const float DefaultDpi = 96f;

        /// <summary>
        /// Open keeps this open until Close, and IdatStream reads the image data from it.
        /// </summary>
        FileStream file;
        DeflateStream inflate;
        /// <summary>
        /// Holds the row being decoded, with its leading filter byte; previous holds the last
        /// decoded row, and ReadLine swaps the two so Unfilter can see the row above.
        /// </summary>
        byte[] current;
        byte[] previous;
        int bitDepth;
        int colorType;
        /// <summary>
        /// Samples per pixel, taken from the colour type in Open.
        /// </summary>
        int samples;
        /// <summary>
        /// Rows decoded so far; at zero, Unfilter treats the row above as all zeros.
        /// </summary>
        int row;

        public int Width { get; private set; }
        public int Height { get; private set; }
        public float Dpi { get; private set; }
        public PixelFormat Format { get; private set; }
        public Color[] Palette { get; private set; }

        /// <summary>
        /// Reads the header chunks up to the image data; false when the file is missing, not a
        /// PNG, or interlaced.
        /// </summary>
        public bool Open(string fileName)
        {
            // Closing first releases any earlier file, and the defaults stand when the file has no
            // pHYs or PLTE chunk.
            this.Close();
            this.Dpi = DefaultDpi;
            this.Palette = new Color[0];
            this.row = 0;
            try
            {
                // Sharing for write and delete lets other code replace or remove the file while it
                // is being read.
                this.file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                byte[] signature = ReadBytes(this.file, 8);
                // Any other start means the file is not a PNG.
                if (signature[0] != 137 || signature[1] != 'P' || signature[2] != 'N' || signature[3] != 'G')
                {
                    this.Close();
                    return false;
                }
                while (true)
                {
                    // Each chunk is a big-endian length, a four-byte type, the data and a CRC;
                    // ReadBytes throws on a short file, and the catch turns that into false.
                    int length = ReadInt(ReadBytes(this.file, 4), 0);
                    string type = System.Text.Encoding.ASCII.GetString(ReadBytes(this.file, 4));
                    if (type == "IDAT")
                    {
                        // Steps back over the length and type just read, so IdatStream reads the
                        // first IDAT header itself.
                        this.file.Seek(-8, SeekOrigin.Current);
                        break;
                    }
                    byte[] data = ReadBytes(this.file, length);
                    // The CRC is skipped without being checked.
                    ReadBytes(this.file, 4);
                    if (type == "IHDR")
                    {
                        this.Width = ReadInt(data, 0);
                        this.Height = ReadInt(data, 4);
                        this.bitDepth = data[8];
                        this.colorType = data[9];
                        // Byte 12 is the interlace method, and only 0 can be decoded row by row
                        // here.
                        if (data[12] != 0)
                        {
                            this.Close();
                            return false;
                        }
                    }
                    else if (type == "PLTE")
                    {
                        // Three bytes per entry (red, green, blue); a 48-byte chunk gives 16
                        // colours.
                        this.Palette = new Color[length / 3];
                        for (int i = 0; i < this.Palette.Length; i++)
                        {
                            this.Palette[i] = Color.FromArgb(data[i * 3], data[i * 3 + 1], data[i * 3 + 2]);
                        }
                    }
                    else if (type == "pHYs" && data[8] == 1 && ReadInt(data, 0) > 0)
                    {
                        // Pixels per metre, rounded to a tenth of a dpi: 11811 reads as 300.
                        this.Dpi = (float)Math.Round(ReadInt(data, 0) * 0.0254, 1);
                    }
                }
            }
            catch (Exception)
            {
                this.Close();
                return false;
            }
            // Indexed by colour type: grey 1, RGB 3, palette 1, grey with alpha 2, RGBA 4; types 1
            // and 5 get 0.
            this.samples = new int[] { 1, 0, 3, 1, 2, 0, 4 }[this.colorType];
            switch (this.colorType)
            {
                case 2:
                    this.Format = PixelFormat.Format24bppRgb;
                    break;
                case 4:
                case 6:
                    this.Format = PixelFormat.Format32bppArgb;
                    break;
                // Grey and palette images: 1-bit rows stay packed, and 2, 4, 8 and 16-bit samples
                // become one byte per pixel in ReadLine.
                default:
                    this.Format = this.bitDepth == 1 ? PixelFormat.Format1bppIndexed : PixelFormat.Format8bppIndexed;
                    if (this.colorType == 0)
                    {
                        // A grey ramp: 1 bit gives black and white, and other depths give 256
                        // steps that the scaled samples from ReadLine index directly.
                        int levels = this.bitDepth == 1 ? 2 : 256;
                        this.Palette = new Color[levels];
                        for (int i = 0; i < levels; i++)
                        {
                            int v = i * 255 / (levels - 1);
                            this.Palette[i] = Color.FromArgb(v, v, v);
                        }
                    }
                    break;
            }
            // Bytes per packed row, rounded up: 100 pixels of 8-bit RGB take 300, and 100 pixels
            // of 1-bit grey take (100 + 7) / 8 = 13.
            int rowBytes = (this.Width * this.samples * this.bitDepth + 7) / 8;
            // One extra byte for the filter type at the start of each row.
            this.current = new byte[rowBytes + 1];
            this.previous = new byte[rowBytes + 1];
            Stream idat = new IdatStream(this.file);
            // Skips the two-byte zlib header, because DeflateStream expects raw deflate data.
            ReadBytes(idat, 2);
            this.inflate = new DeflateStream(idat, CompressionMode.Decompress);
            return true;
        }

        /// <summary>
        /// Reads the next line into buffer, which must hold Width pixels of Format.
        /// </summary>
        public bool ReadLine(byte[] buffer)
        {
            // Returns false before a successful Open and after the last row.
            if (this.inflate == null || this.row >= this.Height)
            {
                return false;
            }
            // Swapping keeps the just-decoded row as the row above without copying it.
            byte[] swap = this.previous;
            this.previous = this.current;
            this.current = swap;
            int read = 0;
            // The inflater can return fewer bytes than asked, so it is read until the whole row
            // with its filter byte is in.
            while (read < this.current.Length)
            {
                int n = this.inflate.Read(this.current, read, this.current.Length - read);
                if (n <= 0)
                {
                    // Data that ends early stops here, and row is not advanced.
                    return false;
                }
                read += n;
            }
            this.Unfilter();
            this.row++;

            byte[] line = this.current;
            int width = this.Width;
            // 16-bit samples are big-endian, so only the high byte of each is used.
            int sampleBytes = this.bitDepth == 16 ? 2 : 1;
            switch (this.colorType)
            {
                // PNG stores R, G, B(, A), and GDI+ wants B, G, R(, A); for 8-bit RGB pixel x
                // starts at 1 + 3x.
                case 2:
                case 6:
                    int bpp = this.samples * sampleBytes;
                    int outBpp = this.samples;
                    for (int x = 0; x < width; x++)
                    {
                        int s = 1 + x * bpp;
                        buffer[x * outBpp] = line[s + 2 * sampleBytes];
                        buffer[x * outBpp + 1] = line[s + sampleBytes];
                        buffer[x * outBpp + 2] = line[s];
                        if (outBpp == 4)
                        {
                            buffer[x * 4 + 3] = line[s + 3 * sampleBytes];
                        }
                    }
                    break;
                // Grey with alpha becomes 32bpp, with the grey copied into B, G and R.
                case 4:
                    for (int x = 0; x < width; x++)
                    {
                        byte grey = line[1 + x * 2 * sampleBytes];
                        buffer[x * 4] = buffer[x * 4 + 1] = buffer[x * 4 + 2] = grey;
                        buffer[x * 4 + 3] = line[1 + (x * 2 + 1) * sampleBytes];
                    }
                    break;
                default:
                    if (this.bitDepth == 1 || this.bitDepth == 8)
                    {
                        // 1-bit rows stay packed and 8-bit rows are one byte per pixel, so the row
                        // is copied as it is, without its filter byte.
                        Buffer.BlockCopy(line, 1, buffer, 0, line.Length - 1);
                    }
                    else if (this.bitDepth == 16)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            buffer[x] = line[1 + x * 2];
                        }
                    }
                    else
                    {
                        // 2 and 4 bit samples; grey levels are spread over the 256-entry ramp.
                        int perByte = 8 / this.bitDepth;
                        // Only grey samples are scaled; palette indices keep their value.
                        int mask = (1 << this.bitDepth) - 1;
                        int scale = this.colorType == 0 ? 255 / mask : 1;
                        for (int x = 0; x < width; x++)
                        {
                            // Pixels sit from the high bits down: at 4 bits, x = 0 takes shift 4
                            // (high nibble) and x = 1 takes shift 0; a 2-bit grey value of 3
                            // scales by 85 to 255.
                            int shift = 8 - this.bitDepth * (x % perByte + 1);
                            buffer[x] = (byte)(((line[1 + x / perByte] >> shift) & mask) * scale);
                        }
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Decodes the image into a bitmap whose longer side is at most maxSide (every n-th pixel
        /// when it has to be reduced): 24bpp, or 32bpp with alpha.
        /// </summary>
        public Image CreateBitmap(int maxSide)
        {
            // The reduction step is the longer side divided by maxSide, rounded up: 2480 x 3508 at
            // maxSide 1000 gives step 4 and a 620 x 877 bitmap.
            int step = Math.Max(1, (Math.Max(this.Width, this.Height) + maxSide - 1) / Math.Max(1, maxSide));
            int width = (this.Width + step - 1) / step;
            int height = (this.Height + step - 1) / step;
            bool alpha = this.Format == PixelFormat.Format32bppArgb;
            int outBpp = alpha ? 4 : 3;
            Bitmap bitmap = new Bitmap(width, height, alpha ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb);
            // Dividing the dpi by the step keeps the physical size, so 300 dpi at step 4 becomes
            // 75.
            bitmap.SetResolution(this.Dpi / step, this.Dpi / step);
            // Room for the widest row, 4 bytes per pixel.
            byte[] line = new byte[this.Width * 4 + 4];
            byte[] outLine = new byte[width * outBpp];
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            try
            {
                for (int y = 0; y < this.Height; y++)
                {
                    if (!this.ReadLine(line))
                    {
                        break;
                    }
                    // Skipped rows must still be read, because each row is decoded against the one
                    // before it.
                    if (y % step != 0)
                    {
                        continue;
                    }
                    for (int x = 0; x < width; x++)
                    {
                        Color c = this.GetPixel(line, x * step);
                        outLine[x * outBpp] = c.B;
                        outLine[x * outBpp + 1] = c.G;
                        outLine[x * outBpp + 2] = c.R;
                        if (alpha)
                        {
                            outLine[x * 4 + 3] = c.A;
                        }
                    }
                    // Output row y / step, found from Scan0 plus the stride.
                    Marshal.Copy(outLine, 0, new IntPtr(bits.Scan0.ToInt64() + (long)(y / step) * bits.Stride), outLine.Length);
                }
            }
            finally
            {
                bitmap.UnlockBits(bits);
            }
            return bitmap;
        }

        Color GetPixel(byte[] line, int x)
        {
            switch (this.Format)
            {
                case PixelFormat.Format24bppRgb:
                    return Color.FromArgb(line[x * 3 + 2], line[x * 3 + 1], line[x * 3]);
                case PixelFormat.Format32bppArgb:
                    return Color.FromArgb(line[x * 4 + 3], line[x * 4 + 2], line[x * 4 + 1], line[x * 4]);
                case PixelFormat.Format1bppIndexed:
                    // 1-bit pixels are packed with the highest bit first.
                    return this.PaletteColor((line[x / 8] >> (7 - x % 8)) & 1);
                default:
                    return this.PaletteColor(line[x]);
            }
        }

        Color PaletteColor(int index)
        {
            // An index past a short palette gives black instead of throwing.
            return index < this.Palette.Length ? this.Palette[index] : Color.Black;
        }

        void Unfilter()
        {
            byte[] line = this.current;
            // The first row is filtered against a row of zeros.
            byte[] prior = this.row == 0 ? new byte[line.Length] : this.previous;
            // Bytes per whole pixel, at least 1 for depths below 8: RGB 8-bit gives 3, and RGBA
            // 16-bit gives 8.
            int bpp = Math.Max(1, this.samples * this.bitDepth / 8);
            int filter = line[0];
            for (int i = 1; i < line.Length; i++)
            {
                // Byte 0 is the filter type, so the left neighbour exists only when i > bpp.
                int a = i > bpp ? line[i - bpp] : 0;
                int b = prior[i];
                int c = i > bpp ? prior[i - bpp] : 0;
                switch (filter)
                {
                    case 1:
                        line[i] = (byte)(line[i] + a);
                        break;
                    case 2:
                        line[i] = (byte)(line[i] + b);
                        break;
                    case 3:
                        // Average of left and above, rounded down: a = 3 and b = 4 add 3.
                        line[i] = (byte)(line[i] + ((a + b) >> 1));
                        break;
                    case 4:
                        // Paeth: adds the neighbour closest to a + b - c, with ties going to a,
                        // then b; a = 10, b = 20, c = 15 gives p = 15 and picks c.
                        int p = a + b - c;
                        int pa = Math.Abs(p - a);
                        int pb = Math.Abs(p - b);
                        int pc = Math.Abs(p - c);
                        line[i] = (byte)(line[i] + (pa <= pb && pa <= pc ? a : (pb <= pc ? b : c)));
                        break;
                }
            }
        }

        /// <summary>
        /// Can be called more than once; disposing the inflater also disposes IdatStream, which
        /// leaves the file alone, so the file is disposed separately.
        /// </summary>
        public void Close()
        {
            if (this.inflate != null)
            {
                this.inflate.Dispose();
                this.inflate = null;
            }
            if (this.file != null)
            {
                this.file.Dispose();
                this.file = null;
            }
        }

        public void Dispose()
        {
            this.Close();
        }

        static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] data = new byte[count];
            int read = 0;
            // Stream.Read may return fewer bytes than asked, so it loops until count bytes are in.
            while (read < count)
            {
                int n = stream.Read(data, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return data;
        }

        static int ReadInt(byte[] data, int offset)
        {
            // PNG integers are four bytes, big-endian.
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }

        /// <summary>
        /// The data of consecutive IDAT chunks as one stream.
        /// </summary>
        class IdatStream : Stream
        {
            readonly Stream source;
            /// <summary>
            /// Bytes still unread in the current IDAT chunk.
            /// </summary>
            int left;
            /// <summary>
            /// Becomes true once the first header is read, so the CRC before each later header is
            /// skipped.
            /// </summary>
            bool started;
            bool ended;

            public IdatStream(Stream source)
            {
                this.source = source;
            }

            public override int Read(byte[] data, int offset, int length)
            {
                // Moves on chunk by chunk until one with data is found, so empty IDAT chunks are
                // passed over.
                while (this.left == 0)
                {
                    if (this.ended)
                    {
                        return 0;
                    }
                    if (this.started)
                    {
                        // The CRC of the chunk just read.
                        ReadBytes(this.source, 4);
                    }
                    this.started = true;
                    int size = ReadInt(ReadBytes(this.source, 4), 0);
                    // The first chunk after the IDAT run (such as IEND) ends the stream.
                    if (System.Text.Encoding.ASCII.GetString(ReadBytes(this.source, 4)) != "IDAT")
                    {
                        this.ended = true;
                        return 0;
                    }
                    this.left = size;
                }
                // Reads no further than the current chunk, so its CRC is never handed to the
                // inflater.
                int n = this.source.Read(data, offset, Math.Min(length, this.left));
                if (n <= 0)
                {
                    this.ended = true;
                    return 0;
                }
                this.left -= n;
                return n;
            }

            /// <summary>
            /// A forward-only, read-only stream, because DeflateStream only calls Read.
            /// </summary>
            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] data, int offset, int length) { throw new NotSupportedException(); }
        }
    }
}
