/*
 * Creates PNG writers that take image data one row at a time. CreateFileWriter builds a private
 * writer and opens it on the target file, and hands it to the caller only when opening succeeds.
 * The writer reports the row stride that the caller must fill for the pixel format. It passes each
 * row on to the underlying PngWriter until it is disposed.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Mivolix.Imaging.IO;
using Mivolix.PhotoScan.IO;

namespace DocumentCapture
{
    /// <summary>
    /// Pngファイルを出力するストリームのファクトリクラス
    /// </summary>
    class PngFileWriterFactory : IImageWriterFactory
    {
        /// <summary>
        /// ストリームを作成します
        /// </summary>
        /// <param name="fileName">ストリームの出力先となるファイル名</param>
        /// <param name="width">ストリームに書き込む画像の幅(ピクセル単位)</param>
        /// <param name="height">ストリームに書き込む画像の高さ(ピクセル単位)</param>
        /// <param name="format">画像フォーマット</param>
        /// <param name="horizontalDPI">水平解像度(DPI)</param>
        /// <param name="verticalDPI">垂直解像度(DPI)</param>
        /// <param name="palette">パレット</param>
        /// <returns>作成したストリーム</returns>
        public virtual IImageWriter CreateFileWriter(string fileName, int width, int height, PixelFormat format, int horizontalDPI, int verticalDPI, Color[] palette)
        {
            PngFileWriterImpl writer = new PngFileWriterImpl();
            try
            {
                // If opening throws, the writer is disposed before the exception is rethrown, so a
                // failure leaves the caller nothing to clean up; on success the caller owns the
                // writer and must dispose it.
                writer.Open(fileName, width, height, horizontalDPI, verticalDPI, format, palette);
            }
            catch
            {
                writer.Dispose();
                throw;
            }
            return writer;
        }


        /// <summary>
        /// Pngファイルを出力するストリーム
        /// ストリームに書き込むデータはTopDownで、１ライン分
        /// 書き込むデータはフォーマットがFormat24bppRgbの場合
        /// B,G,Rの順番、Format16bppRgb565の場合は１ピクセル２バイト(GDI+と同じ並び)となり
        /// フォーマットがFormat1bppIndexed,Format8bppIndexedの場合は
        /// インデックスのデータになります。
        /// ０バイト目から指定したパレットで使用する配色のインデックスを指定し、
        /// Format1bppIndexedの場合は１バイトで８ピクセル分、
        /// Format8bppIndexedの場合は１バイトで１ピクセル分となる
        /// </summary>
        private class PngFileWriterImpl : IImageWriter, IDisposable
        {
            private PngWriter writer;
            private string fileName;
            /// <summary>
            /// Counts the rows written since the last Open.
            /// </summary>
            private int lineIndex;

            /// <summary>
            /// PngFileWriterコンストラクタ
            /// </summary>
            public PngFileWriterImpl()
            {
            }

            public void Open(string fileName, int width, int height, int horizontalDPI, int verticalDPI, PixelFormat format, Color[] palette)
            {
                this.lineIndex = 0;
                this.fileName = fileName;
                // Reopening releases any earlier PngWriter first.
                if (writer != null)
                {
                    writer.Dispose();
                }
                writer = new PngWriter();
                // Only the horizontal resolution is kept, and it is also the one handed to the
                // PngWriter.
                Dpi = horizontalDPI;
                PixelFormat = format;
                if (format == PixelFormat.Format8bppIndexed)
                {
                    // Rows are padded to a multiple of 4 bytes: width 10 at one byte per pixel
                    // gives 12.
                    Stride = ((width + 3) / 4) * 4;
                }
                else if (format == PixelFormat.Format1bppIndexed)
                {
                    // Eight pixels fit in a byte before the padding, so width 10 needs 2 bytes,
                    // padded to 4.
                    Stride = (((width + 7) / 8) + 3) / 4 * 4;
                }
                else if (format == PixelFormat.Format24bppRgb)
                {
                    // At three bytes per pixel, width 10 needs 30 bytes, padded to 32.
                    Stride = (width * 3 + 3) / 4 * 4;
                }
                else if (format == PixelFormat.Format16bppRgb565)
                {
                    // Two bytes per pixel, padded to 4; for example, width 11 needs 22 bytes,
                    // which pads to a stride of 24.
                    Stride = (width * 2 + 3) / 4 * 4;
                }

                writer.OpenStream(fileName, width, height, horizontalDPI, format, palette);
            }

            #region IImageWriter メンバ

            /// <summary>
            /// １ライン分のデータを書き込みます
            /// </summary>
            /// <param name="buffer">書き込むデータ</param>
            /// <returns>成功したらtrue</returns>
            public bool WriteLine(byte[] buffer)
            {
                // After Dispose the writer is null, so further rows get false instead of an
                // exception.
                if (writer != null)
                {
                    lineIndex++;
                    return writer.WriteLine(buffer);
                }
                return false;
            }

            public int Stride { get; private set; }

            public PixelFormat PixelFormat { get; private set; }

            /// <summary>
            /// Width and Height are read from the open PngWriter, so they are only available
            /// between Open and Dispose.
            /// </summary>
            public int Width
            {
                get { return writer.Width; }
            }

            public int Height
            {
                get { return writer.Height; }
            }

            public int Dpi { get; private set; }

            #endregion
            #region IDisposable メンバ

            /// <summary>
            /// 利用しているリソースを解放する
            /// </summary>
            public void Dispose()
            {
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
            }

            #endregion
        }
    }
}
