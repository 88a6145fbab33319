/*
 * Rotates an image by a quarter turn either way, a half turn, or not at all, either on a `Bitmap`
 * in place or by streaming lines from a reader into a writer made by the factory. For streams,
 * each rotation first tries one unmanaged buffer when its size stays under `Threshold`, and
 * otherwise falls back to work on disk. Quarter turns split the image into tile files via
 * `BitmapTileMaker`, rotate each tile and reassemble output rows from one band of tiles at a time.
 * A half turn uses a temporary file of reversed rows. The angle comes from a `RotationControl` and
 * is remembered per image id between `OnBeginProcess` and `OnEndProcess`.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;
using System.ComponentModel;

using ImageIO2;

namespace DocumentCapture
{
	class RotationEffect : IBitmapEffect, IDisposable
	{
		/// <summary>
		/// Byte limit for the unmanaged buffer of the in-memory paths (50,331,648). For example,
		/// turning a 4000-wide, 3000-high image gives a stride of 9000 and a buffer of 9000 * 4000
		/// = 36,000,000 bytes, so it stays in memory.
		/// </summary>
		const int Threshold = 48 * 1024 * 1024;		// 48M

		/// <summary>
		/// Angle chosen for each image id; written by `OnEndProcess` and read back by
		/// `OnBeginProcess`.
		/// </summary>
		readonly Dictionary<Guid, RotationEffectAngle> paramDict = new Dictionary<Guid,RotationEffectAngle>();

		public RotationEffect()
		{

		}

		/// <summary>
		/// Read by both `Process` overloads; set from the control by `cnt_ValueChanged`.
		/// </summary>
		public RotationEffectAngle Angle { get; set; }

		/// <summary>
		/// Rotates the given bitmap in place with `RotateFlip` and returns the same instance; any
		/// exception is swallowed and the bitmap is returned as it then stands.
		/// </summary>
		public Bitmap Process(Bitmap bmp)
		{
			try
			{
				switch (Angle)
				{
					case RotationEffectAngle.None:
						{
							return bmp;
						}

					case RotationEffectAngle.Clockwise:
						{
							bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
							return bmp;
						}

					case RotationEffectAngle.CounterClockwise:
						{
							bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
							return bmp;
						}

					case RotationEffectAngle.Rot180:
						{
							bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
							return bmp;
						}
				}
			}
			catch
			{

			}

			// Reached for an angle outside the four cases or after a caught exception.
			return bmp;
		}

		/// <summary>
		/// Rewinds the reader so every path starts from the first line, then picks the rotation; an
		/// angle outside the four cases writes nothing.
		/// </summary>
		public void Process(Mivolix.Imaging.IO.IImageReader reader, IImageWriterFactory writerFactory)
		{
			reader.SeekToBegin();

			switch (Angle)
			{
				case RotationEffectAngle.Clockwise:							// 時計回りに90度回転
					{
						RotateClockwise(reader, writerFactory);
						break;
					}

				case RotationEffectAngle.Rot180:							// 180度回転
					{
						Rotate180(reader, writerFactory);
						break;
					}

				case RotationEffectAngle.None:							// 回転せず
					{
						CopySourceToDst(reader, writerFactory);
						break;
					}

				case RotationEffectAngle.CounterClockwise:						// 反時計回りに90度回転
					{
						RotateCCW(reader, writerFactory);
						break;
					}
			}
		}

		/// <summary>
		/// Counterclockwise quarter turn: the in-memory path returns false before reading any line
		/// when its buffer would reach `Threshold`, so the tile path can still read the whole
		/// image.
		/// </summary>
		void RotateCCW(Mivolix.Imaging.IO.IImageReader reader, IImageWriterFactory writerFactory)
		{
			if (!RotateCCWInMemory(reader, writerFactory))
			{
				RotateCCWInTile(reader, writerFactory);
			}
		}

		/// <summary>
		/// Tile fallback: each tile file is rotated 270 degrees and saved over itself, then output
		/// rows are rebuilt from bands of rotated tiles.
		/// </summary>
		void RotateCCWInTile(Mivolix.Imaging.IO.IImageReader reader, IImageWriterFactory writerFactory)
		{
			Dictionary<int, string> tileInfo = null;

			try
			{
				tileInfo = BitmapTileMaker.CreateBitmapTile(reader, ProgressChanged);
				int cnt = 0;
				foreach (var file in tileInfo.Values)
				{
					using (Bitmap bmp = new Bitmap(file))
					{
						bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
						bmp.Save(file);
					}

					cnt++;

					// Spreads tile rotation over 10 to 50 percent; with 4 tiles, the second one
					// reports 10 + 2 * 40 / 4 = 30.
					int percent = 10 + (cnt * (50 - 10) / tileInfo.Values.Count);
					if (ProgressChanged != null)
					{
						ProgressChanged(this, new ProgressChangedEventArgs(percent, null));
					}
				}

				// Source height and width are passed swapped because a quarter turn swaps the
				// output's dimensions.
				using (var writer = writerFactory.CreateFileWriter(string.Empty, reader.Height, reader.Width, System.Drawing.Imaging.PixelFormat.Format24bppRgb, reader.HorizontalResolution, reader.VerticalResolution, reader.Palette))
				{
					// 横方向のタイルの数を計算する
					int xTile = (reader.Height + BitmapTileMaker.Divisor - 1) / BitmapTileMaker.Divisor;
					// One slot per tile across an output row; the count is the source height in
					// tiles, rounded up (a height of 2500 with a `Divisor` of 1000 gives 3).
					Bitmap[] bitmaps = new Bitmap[xTile];

					try
					{
						WriteCCWTile(reader, tileInfo, writer, xTile, bitmaps);
					}
					finally
					{
						// Disposes the open tiles before the outer finally deletes their files.
						DeleteBitmap(xTile, bitmaps);
					}
				}
			}
			finally
			{
				// In the outer finally, so tile files are removed even if rotating or writing
				// throws; a null map (tile creation failed) is handled there.
				DeleteFiles(tileInfo);
			}
		}

		/// <summary>
		/// Output row x is source column width - x - 1, so the first rows come from the rightmost
		/// tile column, and tile row i of the source lies at position i across the output row.
		/// </summary>
		void WriteCCWTile(Mivolix.Imaging.IO.IImageReader reader, Dictionary<int, string> tileInfo, Mivolix.Imaging.IO.IImageWriter writer, int xTile, Bitmap[] bitmaps)
		{
			// 横方向のタイルの数を計算する
			int xTileCnt = (reader.Width + BitmapTileMaker.Divisor - 1) / BitmapTileMaker.Divisor;

			// 幅
			int width = reader.Width;

			// 一行分のバッファ
			byte[] buf = new byte[reader.Height * 4];

			// 次のビットマップを取得するrowの位置を保存
			int[] nextRow = new int[xTile];

			for (int i = 0; i < xTile; i++)
			{
				// Tile keys are read as tile row * `xTileCnt` + column; this starts each slot at
				// the last column of its tile row. With `xTileCnt` 3, slot 1 starts at key 5.
				nextRow[i] = i * xTileCnt + (xTileCnt - 1);
			}

			// `index` is the output row at which the next band of tiles must be loaded; `rowIndex`
			// is the line within the current band.
			int index = 0;
			int rowIndex = 0;

			// 画像の読み込みと書き込み
			for (int x = 0; x < width; x++)
			{
				// xの位置が次のビットマップのx位置になったら、次のビットマップを取得する
				if ((x == 0) || (index == x))
				{
					for (int i = 0; i < xTile; i++)
					{
						if (bitmaps[i] != null)
						{
							bitmaps[i].Dispose();
							bitmaps[i] = null;
						}

						bitmaps[i] = new Bitmap(tileInfo[nextRow[i]]);
						// Moves this slot one tile column to the left for the next band.
						nextRow[i]--;
					}

					// Every tile in the band is read at `rowIndex`, so the band's height is taken
					// from `bitmaps[0]`.
					index += bitmaps[0].Height;		// 高さを足す

					rowIndex = 0;
				}

				GetLineData(xTile, buf, bitmaps, rowIndex);
				rowIndex++;

				// 一行を保存する
				writer.WriteLine(buf);

				// Writing covers 50 to 100 percent, one step per output row.
				int percent = 50 + (x * 50 / width);
				if (ProgressChanged != null)
				{
					ProgressChanged(this, new ProgressChangedEventArgs(percent, null));
				}
			}
		}

		/// <summary>
		/// Disposes and clears the first `xTile` slots, skipping empty ones; used from finally
		/// blocks.
		/// </summary>
		static void DeleteBitmap(int xTile, Bitmap[] bitmaps)
		{
			for (int i = 0; i < xTile; i++)
			{
				if (bitmaps[i] != null)
				{
					bitmaps[i].Dispose();
					bitmaps[i] = null;
				}
			}
		}

		/// <summary>
		/// Stride of one output row is the source height * 3 bytes rounded up to a multiple of 4 (a
		/// height of 1001 gives 3004); the buffer holds one stride per source column.
		/// </summary>
		bool RotateCCWInMemory(Mivolix.Imaging.IO.IImageReader reader, IImageWriterFactory writerFactory)
		{
			bool result = false;

			// メモリ上に一時作成する画像のstrideを求める
			int stride = (reader.Height * 3 + 3) & ~3;

			if (stride * reader.Width < Threshold)
			{
				// 一行分のバッファ
				byte[] buf = new byte[Math.Max(reader.Width, reader.Height) * 4];

				// メモリブロックを作成する
				IntPtr ptr = IntPtr.Zero;

				try
				{
					ptr = Memory.Alloc(stride * reader.Width);
					int height = reader.Height;
					int width = reader.Width;

					// 画像の読み込みと書き込み
					for (int y = 0; y < height; y++)
					{
						reader.ReadLine(buf);
						long offset = ptr.ToInt64();

						for (int x = 0; x < width; x++)
						{
							// Source pixel (x, y) goes to output row width - x - 1, column y. With
							// a width of 4, source column 0 lands in output row 3.
							long addr = offset + (width - x - 1) * stride + y * 3;
							IntPtr addrP = new IntPtr(addr);
							// Three bytes per pixel, so reader lines are laid out as 24-bit
							// pixels.
							Marshal.Copy(buf, x * 3, addrP, 3);
						}

						if (ProgressChanged != null)
						{
							ProgressChanged(this, new ProgressChangedEventArgs(y * 50 / height, null));
						}
					}

					// メモリの中身を保存する
					using (var writer = writerFactory.CreateFileWriter(string.Empty, reader.Height, reader.Width, System.Drawing.Imaging.PixelFormat.Format24bppRgb, reader.HorizontalResolution, reader.VerticalResolution, reader.Palette))
					{
						// The output has as many rows as the source has columns.
						for (int y = 0; y < width; y++)
						{
							long offset = ptr.ToInt64();
							offset += (y * stride);
							// Copies the whole stride, padding included, into the line buffer.
							Marshal.Copy(new IntPtr(offset), buf, 0, stride);

							// 一行を保存する
							writer.WriteLine(buf);

							if (ProgressChanged != null)
							{
								ProgressChanged(this, new ProgressChangedEventArgs(50 + y * 50 / width, null));
							}
						}
					}

					result = true;
				}
				finally
				{
					// Frees the block whether or not writing succeeded.
					Memory.Free(ptr);
				}
			}

			return result;
		}

		/// <summary>
		/// Same layout and limit as the counterclockwise in-memory path, with a different pixel
		/// mapping.
		/// </summary>
		bool RotateClockwiseInMemory(Mivolix.Imaging.IO.IImageReader reader, IImageWriterFactory writerFactory)
		{
			bool result = false;

			// メモリ上に一時作成する画像のstrideを求める
			int stride = (reader.Height * 3 + 3) & ~3;

			if (stride * reader.Width < Threshold)
			{
				// 一行分のバッファ
				byte[] buf = new byte[Math.Max(reader.Width, reader.Height) * 4];

				// メモリブロックを作成する
				IntPtr ptr = IntPtr.Zero;

				try
				{
					ptr = Memory.Alloc(stride * reader.Width);
					int height = reader.Height;
					int width = reader.Width;

					// 画像の読み込みと書き込み
					for (int y = 0; y < height; y++)
					{
						reader.ReadLine(buf);
						long offset = ptr.ToInt64();

						for (int x = 0; x < width; x++)
						{
							// Source pixel (x, y) goes to output row x, column height - y - 1.
							// With a height of 3, source row 0 fills the rightmost output column.
							long addr = offset + x * stride + (height - y - 1) * 3;
							IntPtr addrP = new IntPtr(addr);
							Marshal.Copy(buf, x * 3, addrP, 3);
						}

						if (ProgressChanged != null)
						{
							ProgressChanged(this, new ProgressChangedEventArgs(y * 50 / height, null));
						}
					}

					// メモリの中身を保存する
					using (var writer = writerFactory.CreateFileWriter(string.Empty, reader.Height, reader.Width, System.Drawing.Imaging.PixelFormat.Format24bppRgb, reader.HorizontalResolution, reader.VerticalResolution, reader.Palette))
					{
						for (int y = 0; y < width; y++)
						{
							long offset = ptr.ToInt64();
							offset += (y * stride);
							Marshal.Copy(new IntPtr(offset), buf, 0, stride);

							// 一行をストリームに保存する
							writer.WriteLine(buf);

							if (ProgressChanged != null)
							{
								ProgressChanged(this, new ProgressChangedEventArgs(50 + y * 50 / width, null));
							}
						}
					}

					result = true;
				}
				finally
				{
					Memory.Free(ptr);
				}
			}

			return result;
		}

		/// <summary>
		/// Clockwise quarter turn: in memory when under `Threshold`, otherwise through tiles.
		/// </summary>
		void RotateClockwise(Mivolix.Imaging.IO.IImageReader reader, IImageWriterFactory writerFactory)
		{
			if (!RotateClockwiseInMemory(reader, writerFactory))
			{
				RotateClockwiseInTile(reader, writerFactory);
			}
		}

		/// <summary>
		/// Same as the counterclockwise tile path, but each tile is turned 90 degrees and rows are
		/// rebuilt by `WriteClockwiseTile`.
		/// </summary>
		void RotateClockwiseInTile(Mivolix.Imaging.IO.IImageReader reader, IImageWriterFactory writerFactory)
		{
			Dictionary<int, string> tileInfo = null;

			try
			{
				tileInfo = BitmapTileMaker.CreateBitmapTile(reader, ProgressChanged);

				int cnt = 0;
				foreach (var file in tileInfo.Values)
				{
					using (Bitmap bmp = new Bitmap(file))
					{
						bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
						bmp.Save(file);
					}

					cnt++;

					int percent = 10 + (cnt * (50 - 10) / tileInfo.Values.Count);
					if (ProgressChanged != null)
					{
						ProgressChanged(this, new ProgressChangedEventArgs(percent, null));
					}
				}

				using (var writer = writerFactory.CreateFileWriter(string.Empty, reader.Height, reader.Width, System.Drawing.Imaging.PixelFormat.Format24bppRgb, reader.HorizontalResolution, reader.VerticalResolution, reader.Palette))
				{
					// 横方向のタイルの数を計算する
					int xTile = (reader.Height + BitmapTileMaker.Divisor - 1) / BitmapTileMaker.Divisor;
					Bitmap[] bitmaps = new Bitmap[xTile];

					try
					{
						WriteClockwiseTile(reader, tileInfo, writer, xTile, bitmaps);
					}
					finally
					{
						DeleteBitmap(xTile, bitmaps);
					}
				}
			}
			finally
			{
				DeleteFiles(tileInfo);
			}
		}

		/// <summary>
		/// Output row x is source column x, and the leftmost part of each output row comes from the
		/// bottom tile row of the source.
		/// </summary>
		void WriteClockwiseTile(Mivolix.Imaging.IO.IImageReader reader, Dictionary<int, string> tileInfo, Mivolix.Imaging.IO.IImageWriter writer, int xTile, Bitmap[] bitmaps)
		{
			// 横方向のタイルの数を計算する
			int xTileCnt = (reader.Width + BitmapTileMaker.Divisor - 1) / BitmapTileMaker.Divisor;

			// 幅
			int width = reader.Width;

			// 一行分のバッファ
			byte[] buf = new byte[reader.Height * 4];

			// 一行分の画像読み込み回数
			int height = 0;

			// 画像読み込み先インデックス
			int lineIndex = 0;

			// y軸方向の画像
			int[] y = new int[xTile];

			// 下段から順番にビットマップファイルを取得して、bitmaps配列に保存する
			for (int i = 0; i < xTile; i++)
			{
				// Starts slot i at the first column of tile row xTile - i - 1. With `xTile` 3 and
				// `xTileCnt` 4, the slots start at keys 8, 4 and 0.
				y[i] = (xTile - i - 1) * xTileCnt;
			}

			// `height` marks the output row where the next band loads; `lineIndex` is the line
			// inside the current band.
			for (int x = 0; x < width; x++)
			{
				// xの位置が次のビットマップのx位置になったら、次のビットマップを取得する
				if ((x == 0) || (height == x))
				{
					for (int i = 0; i < xTile; i++)
					{
						if (bitmaps[i] != null)
						{
							bitmaps[i].Dispose();
							bitmaps[i] = null;
						}

						bitmaps[i] = new Bitmap(tileInfo[y[i]]);
						// Moves this slot one tile column to the right for the next band.
						y[i]++;
					}

					height += bitmaps[0].Height;		// 高さを足す

					lineIndex = 0;
				}

				GetLineData(xTile, buf, bitmaps, lineIndex);

				// 1行をストリームに保存する
				writer.WriteLine(buf);

				lineIndex++;

				int percent = 50 + (x * 50 / width);
				if (ProgressChanged != null)
				{
					ProgressChanged(this, new ProgressChangedEventArgs(percent, null));
				}
			}
		}

		/// <summary>
		/// Joins line `line` of each tile, left to right, into `buf` at 3 bytes per pixel, locking
		/// a one-row rectangle so `Scan0` points at that row.
		/// </summary>
		static void GetLineData(int xTile, byte[] buf, Bitmap[] bitmaps, int line)
		{
			int bufIndex = 0;

			// 1行のデータを取得し、bufに格納する
			for (int i = 0; i < xTile; i++)
			{
				System.Drawing.Imaging.BitmapData bmpData = null;

				try
				{
					bmpData = bitmaps[i].LockBits(new Rectangle(0, line, bitmaps[i].Width, 1), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
					Marshal.Copy(bmpData.Scan0, buf, bufIndex, bitmaps[i].Width * 3);
					// If locking or copying throws, that tile adds nothing and `bufIndex` stays
					// where it was.
					bufIndex += (bitmaps[i].Width * 3);
				}
				catch
				{
				}

				// Unlocks only when the lock succeeded.
				if (bmpData != null)
				{
					bitmaps[i].UnlockBits(bmpData);
				}
			}
		}

		static void DeleteFiles(Dictionary<int, string> tileInfo)
		{
			// No tiles were made when making them failed.
			if (tileInfo == null)
			{
				return;
			}
			// A failed delete is ignored so the remaining files are still tried.
			foreach (var item in tileInfo.Values)
			{
				try
				{
					File.Delete(item);
				}
				catch
				{

				}
			}
		}

		/// <summary>
		/// Half turn: tries memory first; an `OutOfMemoryException` there, or a false result, falls
		/// back to the temporary file.
		/// </summary>
		void Rotate180(Mivolix.Imaging.IO.IImageReader reader, IImageWriterFactory writerFactory)
		{
			bool rotated = false;

			// できたらメモリで回転する
			try
			{
				rotated = Process180InMemory(reader, writerFactory);
			}
			catch (OutOfMemoryException)
			{

			}

			// 出来なかったらファイルで回転する
			if (!rotated)
			{
				Process180InFile(reader, writerFactory);
			}
		}

		/// <summary>
		/// Writes each mirrored source row into a temp file at the offset of its mirrored row, so
		/// the file holds raw rows in reverse order, then copies them to the writer from the top.
		/// </summary>
		bool Process180InFile(Mivolix.Imaging.IO.IImageReader reader, IImageWriterFactory writerFactory)
		{
			// ファイル名
			string fileName = ProjectUtility.GetTempFileName(".png");

			bool result = false;
			byte[] lineBuf = new byte[reader.Width * 4];
			// Row length in the file is width * 3 rounded up to 4 (a width of 5 gives 16);
			// `lineBuf` at width * 4 always holds it.
			int stride = (reader.Width * 3 + 3) & (~3);

			try
			{
				// ファイルストリーム作成
				using (FileStream lineStream = new FileStream(fileName, FileMode.Create))
				{
					// row毎に処理していく
					int height = reader.Height;
					int width = reader.Width;

					for (int y = 0; y < height; y++)
					{
						// 1行読み込む
						reader.ReadLine(lineBuf);

						// 行の先頭にストリームのポイントを移動する
						long lineNo = (height - y - 1) * stride;
						// Seeking past the current end is allowed; the first row written, at the
						// last offset, sets the file length, and later rows fill in below it.
						lineStream.Seek(lineNo, SeekOrigin.Begin);

						// Swaps pixels from both ends toward the middle; with a width of 5, pixels
						// 0 and 4 and then 1 and 3 are swapped, and pixel 2 stays.
						for (int i = 0; i < width / 2; i++)
						{
							// 入れ替え操作
							byte b = lineBuf[i * 3 + 0];
							byte g = lineBuf[i * 3 + 1];
							byte r = lineBuf[i * 3 + 2];

							lineBuf[i * 3 + 0] = lineBuf[(width - i - 1) * 3 + 0];
							lineBuf[i * 3 + 1] = lineBuf[(width - i - 1) * 3 + 1];
							lineBuf[i * 3 + 2] = lineBuf[(width - i - 1) * 3 + 2];

							lineBuf[(width - i - 1) * 3 + 0] = b;
							lineBuf[(width - i - 1) * 3 + 1] = g;
							lineBuf[(width - i - 1) * 3 + 2] = r;
						}

						// 1行書き込む
						lineStream.Write(lineBuf, 0, stride);

						// 進捗報告
						if (ProgressChanged != null)
						{
							ProgressChanged(this, new ProgressChangedEventArgs(y * 50 / height, null));
						}
					}

					// ストリームのポインタを先頭に戻す
					lineStream.Seek(0, SeekOrigin.Begin);

					// 出力ファイル作成
					using (Mivolix.Imaging.IO.IImageWriter writer = writerFactory.CreateFileWriter(string.Empty, reader.Width, reader.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb, reader.HorizontalResolution, reader.VerticalResolution, reader.Palette))
					{
						// row毎に書き込む
						for (int y = 0; y < height; y++)
						{
							// ファイルから一行読み込む
							lineStream.Read(lineBuf, 0, stride);

							// 一行書き込む
							writer.WriteLine(lineBuf);

							// 進捗報告
							if (ProgressChanged != null)
							{
								ProgressChanged(this, new ProgressChangedEventArgs(50 + y * 50 / height, null));
							}
						}
					}
				}

				// Only set once both passes finish without throwing.
				result = true;
			}
			finally
			{
				// The temp file is removed even when a pass throws.
				if (File.Exists(fileName))
				{
					File.Delete(fileName);
				}
			}

			return result;
		}

		/// <summary>
		/// Builds the half turn in an unmanaged buffer; it returns false without reading when
		/// stride * height reaches `Threshold`.
		/// </summary>
		bool Process180InMemory(Mivolix.Imaging.IO.IImageReader reader, IImageWriterFactory writerFactory)
		{
			bool result = false;
			byte[] buf = new byte[reader.Width * 4];

			// メモリ上に一時作成する画像のstrideを求める
			int stride = (reader.Width * 3 + 3) & (~3);

			if ((stride * reader.Height) < Threshold)
			{
				// メモリブロックを作成する
				IntPtr ptr = IntPtr.Zero;

				try
				{
					ptr = Memory.Alloc(stride * reader.Height);

					int height = reader.Height;
					int width = reader.Width;

					// 最終行から順番に読んでいくことで回転
					for (int y = 0; y < height; y++)
					{
						reader.ReadLine(buf);

						long offset = ptr.ToInt64();
						// Source row y is stored at row height - y - 1, which together with the
						// mirror gives the half turn.
						offset += ((height - y - 1) * stride);

						IntPtr addr = new IntPtr(offset);

						for (int i = 0; i < width / 2; i++)
						{
							// 左右入れ替え操作
							byte b = buf[i * 3 + 0];
							byte g = buf[i * 3 + 1];
							byte r = buf[i * 3 + 2];

							buf[i * 3 + 0] = buf[(width - i - 1) * 3 + 0];
							buf[i * 3 + 1] = buf[(width - i - 1) * 3 + 1];
							buf[i * 3 + 2] = buf[(width - i - 1) * 3 + 2];

							buf[(width - i - 1) * 3 + 0] = b;
							buf[(width - i - 1) * 3 + 1] = g;
							buf[(width - i - 1) * 3 + 2] = r;
						}

						// Copies a full stride, so any padding bytes come straight from the line
						// buffer.
						Marshal.Copy(buf, 0, addr, stride);

						// 進捗状況を報告
						if (ProgressChanged != null)
						{
							ProgressChanged(this, new ProgressChangedEventArgs(y * 50 / height, null));
						}
					}

					// 出力ファイル作成
					using (Mivolix.Imaging.IO.IImageWriter writer = writerFactory.CreateFileWriter(string.Empty, reader.Width, reader.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb, reader.HorizontalResolution, reader.VerticalResolution, reader.Palette))
					{
						// row毎に書き込んでいく
						for (int y = 0; y < height; y++)
						{
							long offset = ptr.ToInt64();
							offset += (y * stride);
							Marshal.Copy(new IntPtr(offset), buf, 0, stride);

							// 一行を保存する
							writer.WriteLine(buf);

							// 進捗状況を報告
							if (ProgressChanged != null)
							{
								ProgressChanged(this, new ProgressChangedEventArgs(50 + y * 50 / height, null));
							}
						}
					}

					result = true;
				}
				finally
				{
					Memory.Free(ptr);
				}
			}

			return result;
		}

		/// <summary>
		/// Angle `None`: copies each line unchanged, reporting 0 to 100 percent.
		/// </summary>
		void CopySourceToDst(Mivolix.Imaging.IO.IImageReader reader, IImageWriterFactory writerFactory)
		{
			// 出力ファイル作成
			using (Mivolix.Imaging.IO.IImageWriter writer = writerFactory.CreateFileWriter(string.Empty, reader.Width, reader.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb, reader.HorizontalResolution, reader.VerticalResolution, reader.Palette))
			{
				// 一行分のバッファ
				byte[] buf = new byte[reader.Width * 4];

				// row毎に処理していく
				int height = reader.Height;

				for (int y = 0; y < height; y++)
				{
					reader.ReadLine(buf);
					writer.WriteLine(buf);

					// 進捗状況を報告
					if (ProgressChanged != null)
					{
						ProgressChanged(this, new ProgressChangedEventArgs(y * 100 / height, null));
					}
				}
			}
		}

		#region IBitmapEffect メンバー

		/// <summary>
		/// Each new control updates `Angle` and raises `Update` when its value changes.
		/// </summary>
		public EffectControl CreateControl()
		{
			var result = new RotationControl();
			result.ValueChanged += new EventHandler(cnt_ValueChanged);

			return result;
		}

		/// <summary>
		/// Assumes the sender is the `RotationControl` made by `CreateControl`.
		/// </summary>
		void cnt_ValueChanged(object sender, EventArgs e)
		{
			RotationControl ctrl = (RotationControl)sender;
			Angle = ctrl.Angle;
			Update(this, EventArgs.Empty);
		}

		#endregion

		public event EventHandler Update;

		public event ProgressChangedEventHandler ProgressChanged;

		public string Name
		{
			get
			{
				return Properties.Resources.String_Rotation;
			}
		}

		/// <summary>
		/// Always false for this effect.
		/// </summary>
		public bool IsCompletionRequired
		{
			get
			{
				return false;
			}
		}

		#region IBitmapEffect メンバー


		/// <summary>
		/// Buffers, bitmaps and temp files are released inside each method, so nothing is held
		/// here.
		/// </summary>
		public void Dispose()
		{

		}

		/// <summary>
		/// Restores the angle saved for this image, or `None` if none was saved; a null control is
		/// ignored.
		/// </summary>
		public void OnBeginProcess(Guid imageId, EffectControl control)
		{
			if (control != null)
			{
				var ctrl = (RotationControl)control;
				if (paramDict.ContainsKey(imageId))
				{
					ctrl.Angle = paramDict[imageId];
				}
				else
				{
					ctrl.Angle = RotationEffectAngle.None;
				}
			}
		}

		/// <summary>
		/// Saves the control's current angle for this image, overwriting any earlier value.
		/// </summary>
		public void OnEndProcess(Guid imageId, EffectControl control)
		{
			if (control != null)
			{
				var ctrl = (RotationControl)control;
				paramDict[imageId] = ctrl.Angle;
			}
		}

		#endregion
	}
}
