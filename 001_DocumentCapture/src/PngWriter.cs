/*
 * Streams a PNG file one row at a time. OpenStream writes the signature, IHDR, an optional PLTE
 * and an optional pHYs chunk. It then chains the zlib header and a DeflateStream into an
 * IdatStream, which cuts the compressed bytes into IDAT chunks. WriteLine turns each GDI+ row into
 * a PNG row, adds it to the running Adler-32 and compresses it. Dispose ends the deflate data,
 * appends the Adler-32 trailer, writes the last IDAT and IEND, and closes the file, so the calls
 * must go OpenStream, then WriteLine, then Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;

namespace Mivolix.PhotoScan.IO
{
    /// <summary>
    /// Writes a PNG file line by line. Lines are top-down in GDI+ layout (24bpp B, G, R; 16bpp
    /// RGB 565 words; 32bpp B, G, R, A; indexed formats as palette indices) and are stored as PNG's
    /// R, G, B. The resolution goes into a pHYs chunk, which System.Drawing under Mono does not
    /// write.
    /// </summary>
    public class PngWriter : IDisposable
    {
        /// <summary>
        /// Built once for the type: the byte-wise CRC-32 table that PNG uses for every chunk.
        /// </summary>
        static readonly uint[] crcTable = CreateCrcTable();

        FileStream file;
        IdatStream idat;
        DeflateStream deflate;
        byte[] row;
        PixelFormat format;
        /// <summary>
        /// Adler-32 starts at 1; it covers every uncompressed byte fed to deflate, filter bytes
        /// included.
        /// </summary>
        uint adler = 1;
        /// <summary>
        /// Rows accepted so far; WriteLine refuses rows once this reaches Height.
        /// </summary>
        int linesWritten;

        public int Width { get; private set; }
        public int Height { get; private set; }

        public void OpenStream(string fileName, int width, int height, int dpi, PixelFormat format, Color[] palette)
        {
            byte colorType;
            byte bitDepth = 8;
            int bitsPerPixel;
            // With no palette, or an empty one, the indexed formats are written as grayscale
            // (color type 0), so pixel values are stored as gray levels.
            bool indexed = palette != null && palette.Length > 0;
            switch (format)
            {
                case PixelFormat.Format16bppRgb565:
                case PixelFormat.Format24bppRgb:
                case PixelFormat.Format32bppRgb:
                    // Truecolor RGB at 8 bits per channel; 16bpp pixels are widened and the fourth
                    // byte of 32bpp RGB pixels is dropped.
                    colorType = 2;
                    bitsPerPixel = 24;
                    break;
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppPArgb:
                    // Color type 6 is RGBA, 8 bits per channel.
                    colorType = 6;
                    bitsPerPixel = 32;
                    break;
                case PixelFormat.Format8bppIndexed:
                    colorType = (byte)(indexed ? 3 : 0);
                    bitsPerPixel = 8;
                    break;
                case PixelFormat.Format1bppIndexed:
                    colorType = (byte)(indexed ? 3 : 0);
                    bitDepth = 1;
                    bitsPerPixel = 1;
                    break;
                default:
                    throw new NotSupportedException(format.ToString());
            }
            this.Width = width;
            this.Height = height;
            this.format = format;
            // One filter-type byte plus the packed pixels rounded up to whole bytes: width 10 at
            // 1bpp gives 1 + 2 = 3 bytes, and width 100 at 24 bits gives 301. row[0] is never set,
            // so every row uses filter 0 (None).
            this.row = new byte[1 + (width * bitsPerPixel + 7) / 8];
            this.file = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            this.file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);

            // Bytes 10 to 12 stay zero: compression 0, filter method 0, no interlace.
            byte[] header = new byte[13];
            PutInt(header, 0, width);
            PutInt(header, 4, height);
            header[8] = bitDepth;
            header[9] = colorType;
            WriteChunk(this.file, "IHDR", header, header.Length);
            // PLTE is written only for color type 3; the alpha of each palette color is left out.
            if (colorType == 3)
            {
                byte[] plte = new byte[palette.Length * 3];
                for (int i = 0; i < palette.Length; i++)
                {
                    plte[i * 3] = palette[i].R;
                    plte[i * 3 + 1] = palette[i].G;
                    plte[i * 3 + 2] = palette[i].B;
                }
                WriteChunk(this.file, "PLTE", plte, plte.Length);
            }
            if (dpi > 0)
            {
                // pHYs holds pixels per metre; 300 dpi is stored as 11811.
                byte[] phys = new byte[9];
                int ppm = (int)Math.Round(dpi / 0.0254);
                PutInt(phys, 0, ppm);
                PutInt(phys, 4, ppm);
                // Unit specifier 1 means the two values are pixels per metre.
                phys[8] = 1;
                WriteChunk(this.file, "pHYs", phys, phys.Length);
            }
            // The zlib header goes through idat, so it lands at the start of the first IDAT chunk.
            this.idat = new IdatStream(this.file);
            // zlib header (deflate, default level) in front of the raw deflate data.
            this.idat.Write(new byte[] { 0x78, 0x9C }, 0, 2);
            // leaveOpen is true so that disposing deflate in Dispose leaves idat open for the
            // Adler-32 trailer.
            this.deflate = new DeflateStream(this.idat, CompressionMode.Compress, true);
        }

        public bool WriteLine(byte[] buffer)
        {
            // Before OpenStream, after Dispose, or once Height rows are in, the row is ignored and
            // nothing is written.
            if (this.deflate == null || this.linesWritten >= this.Height)
            {
                return false;
            }
            int width = this.Width;
            switch (this.format)
            {
                case PixelFormat.Format24bppRgb:
                case PixelFormat.Format32bppRgb:
                    // Source bytes per pixel; each B, G, R triple is reversed into R, G, B.
                    int step = this.format == PixelFormat.Format24bppRgb ? 3 : 4;
                    for (int x = 0; x < width; x++)
                    {
                        this.row[1 + x * 3] = buffer[x * step + 2];
                        this.row[2 + x * 3] = buffer[x * step + 1];
                        this.row[3 + x * 3] = buffer[x * step];
                    }
                    break;
                case PixelFormat.Format16bppRgb565:
                    // Each 5 or 6 bit channel is widened to 8 bits.
                    for (int x = 0; x < width; x++)
                    {
                        // Little-endian 565 word. 0xF800 gives red 31 * 255 / 31 = 255, green 0,
                        // blue 0; a green of 32 becomes 32 * 255 / 63 = 129.
                        int pixel = buffer[x * 2] | (buffer[x * 2 + 1] << 8);
                        this.row[1 + x * 3] = (byte)((pixel >> 11) * 255 / 31);
                        this.row[2 + x * 3] = (byte)(((pixel >> 5) & 63) * 255 / 63);
                        this.row[3 + x * 3] = (byte)((pixel & 31) * 255 / 31);
                    }
                    break;
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppPArgb:
                    for (int x = 0; x < width; x++)
                    {
                        // B, G, R, A becomes R, G, B, A; the alpha byte keeps its place.
                        this.row[1 + x * 4] = buffer[x * 4 + 2];
                        this.row[2 + x * 4] = buffer[x * 4 + 1];
                        this.row[3 + x * 4] = buffer[x * 4];
                        this.row[4 + x * 4] = buffer[x * 4 + 3];
                    }
                    break;
                default:
                    // Indexed rows are already packed as PNG stores them, so they are copied
                    // unchanged; buffer must hold at least row.Length - 1 bytes.
                    Buffer.BlockCopy(buffer, 0, this.row, 1, this.row.Length - 1);
                    break;
            }
            // The zlib trailer checks the uncompressed data, so the checksum is taken over the
            // whole row, filter byte included.
            this.adler = Adler32(this.adler, this.row, this.row.Length);
            this.deflate.Write(this.row, 0, this.row.Length);
            this.linesWritten++;
            return true;
        }

        public void Dispose()
        {
            if (this.deflate != null)
            {
                // Disposing the DeflateStream ends the compressed data and writes its last bytes
                // into idat.
                this.deflate.Dispose();
                this.deflate = null;
                byte[] trailer = new byte[4];
                // The big-endian Adler-32 after the deflate data completes the zlib stream.
                PutInt(trailer, 0, (int)this.adler);
                this.idat.Write(trailer, 0, 4);
                // Writes whatever is still buffered as the last IDAT, which has to come before
                // IEND.
                this.idat.Flush();
                WriteChunk(this.file, "IEND", new byte[0], 0);
            }
            if (this.file != null)
            {
                this.file.Dispose();
                // Clearing the fields makes a second Dispose do nothing.
                this.file = null;
            }
        }

        /// <summary>
        /// Big-endian, the byte order of every PNG integer.
        /// </summary>
        static void PutInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        /// <summary>
        /// Chunk layout is length, type, data, then a CRC. The CRC covers the type and the data but
        /// not the length, and it starts from 0xFFFFFFFF and is inverted at the end.
        /// </summary>
        static void WriteChunk(Stream stream, string type, byte[] data, int length)
        {
            byte[] head = new byte[8];
            PutInt(head, 0, length);
            for (int i = 0; i < 4; i++)
            {
                head[4 + i] = (byte)type[i];
            }
            // Bytes 4 to 7 of head are the four type characters.
            uint crc = UpdateCrc(0xFFFFFFFF, head, 4, 4);
            crc = UpdateCrc(crc, data, 0, length) ^ 0xFFFFFFFF;
            byte[] tail = new byte[4];
            PutInt(tail, 0, (int)crc);
            stream.Write(head, 0, 8);
            stream.Write(data, 0, length);
            stream.Write(tail, 0, 4);
        }

        static uint[] CreateCrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    // Reflected form of the CRC-32 polynomial: shift right and XOR with 0xEDB88320
                    // when the low bit was set.
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        static uint UpdateCrc(uint crc, byte[] data, int offset, int length)
        {
            for (int i = offset; i < offset + length; i++)
            {
                // Table-driven update: one lookup per byte, with the low byte of crc XORed with
                // the data byte as the index.
                crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        internal static uint Adler32(uint adler, byte[] data, int length)
        {
            // a is in the low 16 bits and b in the high 16 bits. Taking modulo 65521 after each
            // byte keeps both values below 65521, so the sums never overflow a uint.
            uint a = adler & 0xFFFF;
            uint b = adler >> 16;
            for (int i = 0; i < length; i++)
            {
                a = (a + data[i]) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }

        /// <summary>
        /// Collects the zlib stream and writes it out as IDAT chunks of up to 64 KB.
        /// </summary>
        class IdatStream : Stream
        {
            readonly Stream target;
            readonly byte[] buffer = new byte[65536];
            int count;

            public IdatStream(Stream target)
            {
                this.target = target;
            }

            /// <summary>
            /// Fills the 64 KB buffer and writes a full IDAT each time it fills. 70000 bytes give
            /// one 65536-byte chunk, and the other 4464 bytes wait for the next Flush.
            /// </summary>
            public override void Write(byte[] data, int offset, int length)
            {
                while (length > 0)
                {
                    int n = Math.Min(length, this.buffer.Length - this.count);
                    Buffer.BlockCopy(data, offset, this.buffer, this.count, n);
                    this.count += n;
                    offset += n;
                    length -= n;
                    if (this.count == this.buffer.Length)
                    {
                        this.Flush();
                    }
                }
            }

            public override void Flush()
            {
                // An empty buffer writes nothing, so extra flushes never produce empty IDAT
                // chunks.
                if (this.count > 0)
                {
                    WriteChunk(this.target, "IDAT", this.buffer, this.count);
                    this.count = 0;
                }
            }

            /// <summary>
            /// Write-only and forward-only; the members below that need reading or seeking throw.
            /// </summary>
            public override bool CanRead { get { return false; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override int Read(byte[] data, int offset, int length) { throw new NotSupportedException(); }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
        }
    }
}
