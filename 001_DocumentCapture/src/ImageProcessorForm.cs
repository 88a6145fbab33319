/*
 * Runs one bitmap effect over a list of images from an image database in a modal dialog. Each
 * source image is shown beside its processed preview, and full-size results are kept in imageStore
 * for the caller to collect by position. SetTarget loads the first image: each load opens a reader
 * wrapped to yield 24bpp rows, sets a scaled preview, and UpdateImage then runs the effect on a
 * background delegate. Completion callbacks move back to the UI thread, where the result is either
 * a bitmap saved to the store or output the effect already wrote there, and the buttons come back
 * on. A non-null processProc or processReaderProc marks a run in progress and blocks navigation
 * and closing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;
using Mivolix.Common;
using Mivolix.Common.Property;
using Mivolix.Imaging;
using Mivolix.Imaging.IO;
using System.IO;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace DocumentCapture
{
	/// <summary>
	/// Image process form
	/// </summary>
	/// <remarks>
	/// <para>The steps include to use this class.</para>
	/// <list type="number">
	/// <item>Creates new instance.</item>
	/// <item>Calls <see cref="Effect"/> property and sets an effect.</item>
	/// <item>Calls <see cref="SetTarget"/> method and sets target images.</item>
	/// <item>Refer <see cref="GetResultFile"/> method.</item>
	/// </list>
	/// </remarks>
	/// <example>
	/// <code>
	/// // Creates image processor form.
	/// ImageProcessorForm form = new ImageProcessorForm();
	/// 
	/// // Creates rotation effect.
	/// form.Effect = new RotationEffect();
	/// 
	/// // Sets target images.
	/// form.SetTarget( imageDatabase, indices );
	/// 
	/// // Show the form as the modal dialog.
	/// if( form.ShowDialog() == DialogResult.OK )
	/// {
	/// 	// Saves result files to file system.
	/// 	directory = "c:\\output";
	/// 	for( int i = 0; i < indices.Length; i++ )
	/// 	{
	/// 		int index = indices[i];
	/// 		Guid guid = (Guid)imageDatabase.GetImageProperty( index, "Id" );
	/// 
	/// 		// Gets a path of the result file.
	/// 		string src = form.GetResultFile( i );
	/// 
	/// 		// Gets a destination path.
	/// 		string dest = Path.Combine( directory, guid.ToString() );
	/// 
	///			// To avoid overwritting an existing file and not to delete a source file,
	///			// use the Copy method.
	///			File.Copy(src, dest);
	/// 	}
	/// }
	/// </code>
	/// </example>
	public class ImageProcessorForm : Form, IProgressEvent
	{
		/// <summary>
		/// Settings control created by the effect; it is also handed the source preview's mouse and
		/// paint events, already mapped to image coordinates.
		/// </summary>
		private EffectControl control;
		private IBitmapEffect effect;
		/// <summary>
		/// Holds one result per position in indices, written by the effect through a writer factory
		/// or saved from a bitmap; disposed with the form.
		/// </summary>
		private ImageStore imageStore = new ImageStore();

		/// <summary>
		/// Position within indices, not a database index; the database index is
		/// indices[currentImageIndex].
		/// </summary>
		private int currentImageIndex;

		/// <summary>
		/// Set on the UI thread when a result is shown and polled by the ProcessAll loop, so it is
		/// volatile.
		/// </summary>
		private volatile bool isFinished;
		/// <summary>
		/// Serialises preview swaps and run starts between UpdateImage, the Image setter and the
		/// result setters.
		/// </summary>
		private object lockObj = new object();
		/// <summary>
		/// Last progress percentage seen, so the bar is only updated on a change; reset to 0 at the
		/// start of each run.
		/// </summary>
		private int progress;
		/// <summary>
		/// Non-null only while an async run is pending; IsBusy and UpdateImage use it as the
		/// in-progress flag.
		/// </summary>
		private DoProcessDelegate processProc;
		private DoProcessReaderDelegate processReaderProc;
		private int[] indices = new int[0];
		private IImageDatabase database;
		/// <summary>
		/// Reader for the current image, wrapped in ReaderAdapter; when null, UpdateImage falls
		/// back to processing a copy of the preview bitmap.
		/// </summary>
		private IImageReader targetImageStream;

		/// <summary>
		/// True while the effect's OnEndProcess and OnBeginProcess run during navigation, so Update
		/// events they raise do not start a run before the new image is loaded.
		/// </summary>
		private bool updating;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label imageTitleLabel;
		private System.Windows.Forms.GroupBox separatorLineTop;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private EPPictureBox beforeImage;
		private EPPictureBox afterImage;
		private System.Windows.Forms.GroupBox separatorLineBottom;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Button nextButton;
		private System.Windows.Forms.Button previousButton;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label beforeImageLabel;
		private System.Windows.Forms.Label afterImageLabel;
		private System.Windows.Forms.Label imageIndexLabel;
		private System.Windows.Forms.Button okButton;

		/// <summary>
		/// These delegates are started with BeginInvoke, so DoProcess and DoProcessReader run off
		/// the UI thread and finish in EndCallback and EndReaderCallback.
		/// </summary>
		private delegate Bitmap DoProcessDelegate(Bitmap bmp);
		private delegate Bitmap DoProcessReaderDelegate(IImageReader reader);
		private delegate void SetStoredResultDelegate();
		private delegate void SetBitmapDelegate(Bitmap bmp);
		private delegate void SetProgressDelegate(int progressPercentage);

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageProcessorForm"/> class.
		/// </summary>
		public ImageProcessorForm()
		{
			this.InitializeComponent();
		}

		private void DisposeImages()
		{
			imageStore.Dispose();
		}

		/// <summary>
		/// Gets or sets the effect.
		/// </summary>
		/// <value>Bitmap effect.</value>
		[Browsable(false)]
		internal IBitmapEffect Effect
		{
			get { return this.effect; }
			set
			{
				// The effect is stored before the setup below, so a failure while wiring the
				// control still leaves Effect set; any exception is swallowed and the form then
				// runs without a control.
				this.effect = value;
				if (value != null)
				{
					try
					{
						imageTitleLabel.Text = this.Effect.Name;

						// Update events from the effect start a new run; ProgressChanged events
						// drive progressBar1.
						value.Update += effect_Update;
						this.Effect.ProgressChanged += this.Effect_ProgressChanged;

						control = effect.CreateControl();
						control.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
						Controls.Add(control);
						// The control takes label1's place and keeps to the bottom-left corner
						// when the form resizes.
						control.Location = label1.Location;
					}
					catch
					{
					}
				}
			}
		}

		private void SetProgress(int progressPercentage)
		{
			progressBar1.Value = progressPercentage;
		}

		/// <summary>
		/// Waits for creation of this control.
		/// </summary>
		private void WaitCreated()
		{
			// Gives up after about 1000 sleeps of 10 ms, roughly ten seconds, and returns even if
			// the handle never appeared.
			int count = 0;
			while (!Created)
			{
				Thread.Sleep(10);
				count++;
				if (count > 1000)
				{
					break;
				}
			}
		}

		private void Effect_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Only a changed percentage touches the UI; from a worker thread it is queued with
			// BeginInvoke, so the worker does not wait for the UI thread.
			if (this.progress != e.ProgressPercentage)
			{
				if (this.InvokeRequired)
				{
					this.WaitCreated();
					SetProgressDelegate proc = this.SetProgress;
					this.BeginInvoke(proc, new object[] { e.ProgressPercentage });
				}
				else
				{
					this.SetProgress(e.ProgressPercentage);
				}
			}
			this.progress = e.ProgressPercentage;
		}

		private Bitmap DoProcess(Bitmap bmp)
		{
			// The effect may return the same bitmap or a new one; when it is new, the input is
			// disposed so only one bitmap leaves this method.
			this.progress = 0;
			if (this.Effect != null && bmp != null)
			{
				Bitmap bmp2 = this.Effect.Process(bmp);
				if (bmp2 != bmp)
				{
					bmp.Dispose();
					bmp = bmp2;
				}
			}
			return bmp;
		}

		private Bitmap DoProcessReader(IImageReader reader)
		{
			progress = 0;
			try
			{
				if (Effect != null && reader != null)
				{
					// The effect writes its output straight into imageStore for the current
					// position, so no bitmap comes back on this path.
					Effect.Process(reader, imageStore.CreateWriterFactory(currentImageIndex));
				}
			}
			catch (NotSupportedException)
			{
				// An effect that cannot work from a reader gets the whole bitmap instead; its
				// result then goes through SetResultBitmap like the bitmap path.
				return RetryProcess(reader);
			}
			catch
			{
				// A partly written output is no result.
				imageStore.Remove(currentImageIndex);
			}
			// A null result means the output has gone to imageStore through the write factory, or
			// that processing failed and the store has none. EndReaderCallback then builds the
			// preview from the store.
			return null;
		}

		private Bitmap RetryProcess(IImageReader reader)
		{
			// Returns null on any failure, having disposed whatever bitmap was made;
			// EndReaderCallback then shows the store's content, or the error when there is none.
			Bitmap bmp = null;
			try
			{
				bmp = reader.CreateBitmap();
				Bitmap bmp2 = Effect.Process(bmp);
				if (bmp2 != bmp)
				{
					bmp.Dispose();
					bmp = bmp2;
				}
			}
			catch
			{
				if (bmp != null)
				{
					bmp.Dispose();
					bmp = null;
				}
			}
			return bmp;
		}

		/// <summary>
		/// Gets a result file. The returned file should be deleted by the caller.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <returns>Resut file path.</returns>
		public string GetResultFile(int index)
		{
			// The path is read before the file is detached from the store; per the summary, the
			// caller then owns and deletes it.
			string file = imageStore.GetImageFile(index);
			imageStore.DetachFile(index);
			return file;
		}

		#region Process

		private void SetResultFromStore()
		{
			lock (this.lockObj)
			{
				// Runs on the UI thread through BeginInvoke; the old result preview is disposed
				// before a new one is read from the store.
				this.WaitImageCreated();
				if (afterImage.Image != null)
				{
					Image image = afterImage.Image;
					afterImage.Image = null;
					if (image != null)
					{
						image.Dispose();
					}
				}

				okButton.Enabled = true;
				cancelButton.Enabled = true;
				previousButton.Enabled = currentImageIndex > 0;
				nextButton.Enabled = currentImageIndex < indices.Length - 1;
				if (control != null)
				{
					control.Enabled = true;
				}

				// create result image.
				try
				{
					Rectangle rc = Screen.GetWorkingArea(this);
					// The preview is limited to half the larger side of the screen's working area,
					// e.g. 960 for a 1920x1080 area.
					int max = Math.Max(rc.Width, rc.Height) / 2;
					afterImage.Image = imageStore.CreateImage(currentImageIndex, max);
				}
				catch
				{
				}
				// A missing or unreadable stored result leaves afterImage empty, which is reported
				// as an unknown error below.
				this.afterImage.Invalidate();

				progressBar1.Visible = false;

				if (afterImage.Image == null)
				{
					ShowUnknownError();
				}

				// Marks this image as done for the ProcessAll loop, whether or not a result could
				// be shown.
				this.isFinished = true;
			}
		}

		private void SetResultBitmap(Bitmap bmp)
		{
			lock (this.lockObj)
			{
				this.WaitImageCreated();
				// The old preview is disposed unless it is the very bitmap being shown now, which
				// would dispose the new result.
				if (!object.ReferenceEquals(afterImage.Image, bmp) && afterImage.Image != null)
				{
					Image image = afterImage.Image;
					afterImage.Image = null;
					if (image != null)
					{
						image.Dispose();
					}
				}

				// save to file system.
				imageStore.Save(currentImageIndex, bmp);

				this.UpdateResultView(bmp);

				EnableUI();

				this.isFinished = true;
			}
		}

		private void EnableUI()
		{
			okButton.Enabled = true;
			cancelButton.Enabled = true;
			previousButton.Enabled = currentImageIndex > 0;
			nextButton.Enabled = currentImageIndex < indices.Length - 1;
			if (control != null)
			{
				control.Enabled = true;
			}

			this.afterImage.Invalidate();

			progressBar1.Visible = false;
		}

		/// <summary>
		/// Takes ownership of bmp: it is either shown directly or disposed once a thumbnail has
		/// replaced it.
		/// </summary>
		private void UpdateResultView(Bitmap bmp)
		{
			// create thumbnail image for picture box.
			Rectangle rc = Screen.GetWorkingArea(this);
			int max = Math.Max(rc.Width, rc.Height);
			max /= 2;
			Image thumbnailImage = null;
			// Only bitmaps larger than half the working area are scaled; smaller ones are shown as
			// they are.
			if (bmp.Width > max || bmp.Height > max)
			{
				thumbnailImage = CreateThumbnail(bmp, max, max);
				if (thumbnailImage != null)
				{
					afterImage.Image = thumbnailImage;
				}
				else
				{
					// Out of memory
					ShowUnknownError();
				}
			}
			else
			{
				afterImage.Image = bmp;
			}

			// dispose tempolary image.
			if (!object.ReferenceEquals(afterImage.Image, bmp))
			{
				// Also runs when the thumbnail failed, since afterImage then does not hold bmp.
				bmp.Dispose();
			}
		}

		private void ShowUnknownError()
		{
			MessageBox.Show(this, Properties.Resources.Message_UnknownError, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

		/// <summary>
		/// Waits for creation of <see cref="afterImage"/>.
		/// </summary>
		private void WaitImageCreated()
		{
			// Same bounded wait as WaitCreated, but for the result picture box's handle.
			int count = 0;
			while (!afterImage.Created)
			{
				Thread.Sleep(10);
				count++;
				if (count > 1000)
				{
					break;
				}
			}
		}
		#endregion

		#region Event Handling
		private void EndCallback(IAsyncResult ar)
		{
			try
			{
				// EndInvoke rethrows any exception from DoProcess, which sends control to the
				// catch block below.
				Bitmap bmp = processProc.EndInvoke(ar);
				processProc = null;

				// To avoid the InvalidOperationException when the form is closing.
				this.WaitCreated();

				if (this.InvokeRequired)
				{
					// SetResultBitmap touches controls, so from the worker thread it is queued to
					// the UI thread.
					SetBitmapDelegate proc = this.SetResultBitmap;
					this.BeginInvoke(proc, new object[] { bmp });
				}
				else
				{
					this.SetResultBitmap(bmp);
				}
				processProc = null;
			}
			catch
			{
				// The effect failed: the form is usable again, with no result for this image, and
				// SetResultFromStore shows the error.
				processProc = null;
				// Drops any partial result so SetResultFromStore finds nothing and shows the
				// error.
				imageStore.Remove(currentImageIndex);
				try
				{
					this.WaitCreated();
					if (this.InvokeRequired)
					{
						this.BeginInvoke(new SetStoredResultDelegate(this.SetResultFromStore));
					}
					else
					{
						this.SetResultFromStore();
					}
				}
				catch
				{
				}
			}
		}

		private void EndReaderCallback(IAsyncResult ar)
		{
			try
			{
				// A null bitmap means the output is already in imageStore, or there is none; a
				// non-null one came from RetryProcess.
				Bitmap bmp = processReaderProc.EndInvoke(ar);
				processReaderProc = null;

				// To avoid the InvalidOperationException when the form is closing.
				this.WaitCreated();
				try
				{
					if (bmp != null)
					{
						if (this.InvokeRequired)
						{
							SetBitmapDelegate proc = this.SetResultBitmap;
							this.BeginInvoke(proc, new object[] { bmp });
						}
						else
						{
							this.SetResultBitmap(bmp);
						}
					}
					else
					{
						if (this.InvokeRequired)
						{
							SetStoredResultDelegate proc = this.SetResultFromStore;
							this.BeginInvoke(proc);
						}
						else
						{
							this.SetResultFromStore();
						}
					}
				}
				catch
				{
				}

				processReaderProc = null;
			}
			catch
			{
			}
		}

		private void effect_Update(object sender, EventArgs e)
		{
			// Update events raised while navigating are ignored, because ProcessImage starts its
			// own run once the new image is loaded.
			if (!updating)
			{
				this.UpdateImage();
			}
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Form.Closing"></see> event.
		/// </summary>
		/// <param name="e">A <see cref="T:System.ComponentModel.CancelEventArgs"></see> that contains the event data.</param>
		protected override void OnClosing(CancelEventArgs e)
		{
			// Closing, including the OK and Cancel buttons' dialog results, is refused while a run
			// is pending, so callbacks never reach a disposed form.
			if (this.IsBusy)
			{
				e.Cancel = true;
			}

			base.OnClosing(e);
		}

		/// <summary>
		/// Starts one async run of the effect on the current image, after locking the buttons and
		/// the effect's control and clearing the old result; the result handlers unlock them again.
		/// </summary>
		private void UpdateImage()
		{
			lock (lockObj)
			{
				// Only one run at a time. Another request while processProc or processReaderProc
				// is pending is ignored.
				if (this.beforeImage.Image != null && processProc == null && processReaderProc == null)
				{
					progressBar1.Value = 0;
					this.progressBar1.Visible = true;
					okButton.Enabled = false;
					cancelButton.Enabled = false;
					previousButton.Enabled = false;
					nextButton.Enabled = false;
					this.beforeImage.Invalidate();
					if (afterImage.Image != null)
					{
						afterImage.Image.Dispose();
						this.afterImage.Image = null;
					}
					if (control != null)
					{
						control.Enabled = false;
					}
					if (InvokeRequired)
					{
						WaitCreated();
					}

					if (targetImageStream == null)
					{
						try
						{
							// The preview is cloned because DoProcess disposes its input when the
							// effect returns a new bitmap.
							Bitmap bmp = (Bitmap)beforeImage.Image.Clone();

							processProc = this.DoProcess;
							processProc.BeginInvoke(bmp, EndCallback, null);
						}
						catch
						{
							// Out of memory probebly.
							// Notify unknown error message.
							MessageBox.Show(this, Properties.Resources.Message_UnknownError, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
							return;
						}
					}
					else
					{
						processReaderProc = this.DoProcessReader;
						processReaderProc.BeginInvoke(targetImageStream, EndReaderCallback, null);
					}
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is busy.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if busy; otherwise, <c>false</c>.
		/// </value>
		/// <remarks>
		/// Busy state ends later than IsComplete event.
		/// Because event sequence is managed by effect.
		/// </remarks>
		[Browsable(false)]
		private bool IsBusy
		{
			// Both fields are cleared in the completion callbacks before the result is shown, so
			// this goes false slightly before the UI is re-enabled.
			get { return this.processProc != null || processReaderProc != null; }
		}
		#endregion

		#region Change Image
		/// <summary>
		/// Needs at least one index, since ProcessImage reads indices[0] at once; a single index
		/// also turns both navigation buttons off.
		/// </summary>
		internal void SetTarget(IImageDatabase database, int[] indices)
		{
			this.database = database;
			this.indices = indices;
			currentImageIndex = 0;
			if (this.indices.Length == 1)
			{
				nextButton.Enabled = false;
				previousButton.Enabled = false;
			}

			ProcessImage();
		}

		private void ProcessImage()
		{
			// The previous reader is closed before the new one is opened, and the Image setter
			// comes last because it calls UpdateImage, which picks the path by whether
			// targetImageStream is set.
			this.ShowImageInfo();

			this.CloseStream();
			try
			{
				// A reader that cannot be opened leaves targetImageStream null, and the run falls
				// back to the bitmap path.
				this.targetImageStream = new ReaderAdapter(database.CreateImageReader(this.indices[this.currentImageIndex]));
			}
			catch
			{
			}
			try
			{
				this.Image = database.GetImage(this.indices[this.currentImageIndex]);
			}
			catch
			{
			}
		}

		private void CloseStream()
		{
			try
			{
				if (targetImageStream != null)
				{
					targetImageStream.Dispose();
				}
			}
			catch
			{
			}
			this.targetImageStream = null;
		}

		/// <summary>
		/// Presents any wrapped reader as 24bpp by converting each row, so effects see one pixel
		/// layout. Indexed and 32bpp rows are read into innerBuffer and rewritten as B, G, R bytes
		/// into the caller's buffer; other formats leave the buffer untouched.
		/// </summary>
		internal class ReaderAdapter : IImageReader
		{
			readonly private byte[] innerBuffer;
			readonly private IImageReader readerImpl;
			private readonly PixelFormat innerFormat;

			/// <summary>
			/// Initializes a new instance of the <see cref="ReaderAdapter"/> class.
			/// </summary>
			/// <param name="reader">Reader.</param>
			public ReaderAdapter(IImageReader reader)
			{
				readerImpl = reader;
				this.innerFormat = reader.PixelFormat;
				if (innerFormat != PixelFormat.Format24bppRgb)
				{
					// Room for 4 bytes a pixel rounded up to a multiple of 4, plus 8 more; for a
					// width of 10: (40 + 3) / 4 * 4 = 40, then 48.
					int size = (reader.Width * 4 + 3) / 4 * 4 + 4 + 4;
					innerBuffer = new byte[size];
				}
			}
			#region IImageReader Members
			public bool ReadLine(byte[] buffer)
			{
				if (innerFormat == PixelFormat.Format24bppRgb)
				{
					return readerImpl.ReadLine(buffer);
				}
				int width = readerImpl.Width;
				Color[] palette;

				bool ret = false;
				switch (innerFormat)
				{
					case PixelFormat.Format1bppIndexed:
						ret = readerImpl.ReadLine(innerBuffer);
						palette = readerImpl.Palette;

						for (int i = 0; i < width; i++)
						{
							// Pixels are packed most significant bit first: pixel 10 is in byte 1
							// at shift 7 - 2 = 5.
							int index = (innerBuffer[i / 8] >> (7 - i % 8)) & 1;
							buffer[i*3] = palette[index].B;
							buffer[i*3+1] = palette[index].G;
							buffer[i*3+2] = palette[index].R;
						}
						break;
					case PixelFormat.Format32bppRgb:
					case PixelFormat.Format32bppPArgb:
					case PixelFormat.Format32bppArgb:
						ret = readerImpl.ReadLine(innerBuffer);
						for (int i = 0; i < width; i++)
						{
							// Copies the first three bytes of each 4-byte pixel and drops the
							// fourth.
							buffer[i * 3] = innerBuffer[i * 4];
							buffer[i * 3 + 1] = innerBuffer[i * 4 + 1];
							buffer[i * 3 + 2] = innerBuffer[i * 4 + 2];
						}
						break;
					case PixelFormat.Format8bppIndexed:
						ret = readerImpl.ReadLine(innerBuffer);
						palette = readerImpl.Palette;

						for (int i = 0; i < width; i++)
						{
							// Each byte is a palette index; the palette colour is written in B, G,
							// R order.
							buffer[i*3] = palette[innerBuffer[i]].B;
							buffer[i*3+1] = palette[innerBuffer[i]].G;
							buffer[i*3+2] = palette[innerBuffer[i]].R;
						}
						break;
				}
				return ret;
			}

			public int Stride { get; set; }

			public System.Drawing.Imaging.PixelFormat PixelFormat
			{
				// Always 24bpp, whatever the wrapped reader holds, because ReadLine converts every
				// row.
				get { return PixelFormat.Format24bppRgb; }
			}

			public int Width
			{
				get { return readerImpl.Width; }
			}

			public int Height
			{
				get { return readerImpl.Height; }
			}

			public int VerticalResolution
			{
				get { return readerImpl.VerticalResolution; }
			}

			public int HorizontalResolution
			{
				get { return readerImpl.HorizontalResolution; }
			}

			public void SeekToBegin()
			{
				readerImpl.SeekToBegin();
			}

			public Color[] Palette
			{
				// Empty because the rows handed out carry colours, not palette indices.
				get { return new Color[0]; }
			}

			public Bitmap CreateBitmap()
			{
				Bitmap bmp = readerImpl.CreateBitmap();
				// Like ReadLine, hands back no indexed bitmap: the effects lock its rows as 24bpp
				// for writing, which an indexed bitmap refuses.
				if ((bmp.PixelFormat & PixelFormat.Indexed) == 0)
				{
					return bmp;
				}
				using (bmp)
				{
					Bitmap bmp24 = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format24bppRgb);
					bmp24.SetResolution(bmp.HorizontalResolution, bmp.VerticalResolution);
					using (Graphics g = Graphics.FromImage(bmp24))
					{
						g.DrawImage(bmp, 0, 0, bmp.Width, bmp.Height);
					}
					return bmp24;
				}
			}

			public void Dispose()
			{
				readerImpl.Dispose();
			}

			public string FileName
			{
				get { return readerImpl.FileName; }
			}

			public object GetProperty(string keyword)
			{
				return readerImpl.GetProperty(keyword);
			}

			#endregion
		}

		/// <summary>
		/// Returns an empty string when the database has no readable DisplayName for the image.
		/// </summary>
		private string GetItemName(int i)
		{
			string name = string.Empty;
			try
			{
				name = (string)database.GetImageProperty(i, "DisplayName");
			}
			catch
			{
			}
			return name;
		}

		private void ShowImageInfo()
		{
			// Only updates the labels on the UI thread; a call from another thread changes
			// nothing.
			if (!InvokeRequired)
			{
				imageIndexLabel.Text =
					string.Format(CultureInfo.CurrentCulture,
								  Properties.Resources.String_ImagePositionLabel, currentImageIndex + 1,
								  indices.Length);

				int index = this.indices[this.currentImageIndex];
				this.Text = String.Format(CultureInfo.CurrentCulture,
					Properties.Resources.String_EditTitle, 
					GetItemName(index));
			}
		}
		#endregion

		#region Create Image
		private static Image CreateThumbnail(Image image, Int32 w, Int32 h)
		{
			Bitmap bmp = null;
			try
			{
				// Fits the image in w by h keeping its aspect ratio: 4000x3000 into 960x960 gives
				// zoom min(0.24, 0.32) = 0.24, so 960x720.
				float zoomW = w / (float)image.Width;
				float zoomH = h / (float)image.Height;
				float zoom = Math.Min(zoomW, zoomH);
				zoomW = image.Width * zoom;
				zoomH = image.Height * zoom;
				bmp = new Bitmap((int)Math.Round(zoomW), (int)Math.Round(zoomH));

				using (Graphics g = Graphics.FromImage(bmp))
				{
					g.InterpolationMode = InterpolationMode.HighQualityBicubic;
					g.DrawImage(image, 0, 0, zoomW, zoomH);
				}

				return bmp;
			}
			catch (IOException)
			{
				// out of memory
				if (bmp != null)
				{
					bmp.Dispose();
				}
				// Any failure returns null after disposing the partial bitmap; callers treat null
				// as out of memory.
				return null;
			}
			catch (Exception)
			{
				if (bmp != null)
				{
					bmp.Dispose();
				}
				return null;
			}
		}
		#endregion

		#region View
		/// <summary>
		/// Gets or sets the image.
		/// </summary>
		/// <value>The image.</value>
		protected Image Image
		{
			// Write-mostly property: the getter does not return the preview.
			get { return null; }
			set
			{
				// The setter keeps its own copy (thumbnail or clone), so the caller still owns
				// value; it also clears the old result, and after the lock it starts a new run.
				lock (lockObj)
				{
					if (value != null)
					{
						try
						{
							if (!object.ReferenceEquals(beforeImage.Image, value))
							{
								if (beforeImage.Image != null)
								{
									beforeImage.Image.Dispose();
									this.beforeImage.Image = null;
								}
							}

							Rectangle rc = Screen.GetWorkingArea(this);
							int max = Math.Max(rc.Width, rc.Height);
							max /= 2;
							Image thumbnailImage = null;
							if (value.Width > max || value.Height > max)
							{
								thumbnailImage = CreateThumbnail(value, max, max);
								if (thumbnailImage != null)
								{
									beforeImage.Image = thumbnailImage;
								}
							}
							if (thumbnailImage == null)
							{
								beforeImage.Image = (Image)value.Clone();
							}
							if (afterImage.Image != null)
							{
								afterImage.Image.Dispose();
							}
							afterImage.Image = null;
						}
						catch
						{
						}
					}
				}
				UpdateImage();
			}
		}

		private Size GetActualImageSize()
		{
			Size size = Size.Empty;
			// Prefers the reader's size, since beforeImage may hold a scaled thumbnail; the
			// preview's size is the fallback.
			if (targetImageStream != null)
			{
				size = new Size(targetImageStream.Width, targetImageStream.Height);
			}

			if (size == Size.Empty)
			{
				size = beforeImage.Image.Size;
			}
			return size;
		}

		/// <summary>
		/// Maps picture box coordinates to image pixels, assuming the image is centred and scaled
		/// to fit. For a 2000x1000 image in a 500x400 box, scale is max(4, 2.5) = 4, margins are 0
		/// and 75, and a click at (250, 200) becomes (1000, 500), clamped to the image.
		/// </summary>
		private MouseEventArgs TransformMouseEvent(MouseEventArgs e)
		{
			Size size = GetActualImageSize();
			float widthScale = (float)size.Width / (float)beforeImage.ClientSize.Width;
			float scale = (float)size.Height / (float)beforeImage.ClientSize.Height;
			scale = Math.Max(widthScale, scale);
			int marginX = (int)((beforeImage.ClientSize.Width - Math.Round(size.Width / scale)) / 2);
			int marginY = (int)((beforeImage.ClientSize.Height - Math.Round(size.Height / scale))) / 2;
			int x = Math.Max(0, Math.Min(size.Width, (int)Math.Round((e.X - marginX) * scale)));
			int y = Math.Max(0, Math.Min(size.Height, (int)Math.Round((e.Y - marginY) * scale)));
			return new MouseEventArgs(e.Button, e.Clicks, x, y, e.Delta);
		}

		private void beforeImage_MouseDown(object sender, MouseEventArgs e)
		{
			if (this.control != null)
			{
				MouseEventArgs ae = TransformMouseEvent(e);
				control.OnBeforeImageMouseDown(ae, beforeImage.ClientSize, GetActualImageSize());
				// Capturing the mouse keeps moves outside the box reaching the control until
				// MouseUp.
				beforeImage.Capture = true;
			}
		}

		private void beforeImage_MouseMove(object sender, MouseEventArgs e)
		{
			if (control != null)
			{
				MouseEventArgs ae = TransformMouseEvent(e);

				Cursor cursor = null;
				control.OnBeforeImageMouseMove(ae, beforeImage.ClientSize, GetActualImageSize(), ref cursor);
				beforeImage.Invalidate();
				// The cursor is only changed when no drag is in progress.
				if (beforeImage.Capture == false)
				{
					if (cursor != null)
					{
						if (Cursor != cursor)
						{
							Cursor = cursor;
						}
					}
					else if (Cursor != Cursors.Default)
					{
						Cursor = Cursors.Default;
					}
				}
			}
		}

		private void beforeImage_MouseUp(object sender, MouseEventArgs e)
		{
			if (control != null)
			{
				MouseEventArgs ae = TransformMouseEvent(e);
				control.OnBeforeImageMouseUp(ae, beforeImage.ClientSize, GetActualImageSize());
				beforeImage.Capture = false;
			}
			if (Cursor != Cursors.Default)
			{
				Cursor = Cursors.Default;
			}
		}

		private void beforeImage_MouseLeave(object sender, EventArgs e)
		{
			if (Cursor != Cursors.Default)
			{
				Cursor = Cursors.Default;
			}
		}

		private void beforeImage_Paint(object sender, PaintEventArgs e)
		{
			if (control != null)
			{
				this.control.OnBeforeImageDrawItem(e, beforeImage.ClientSize, GetActualImageSize());
			}
		}
		#endregion

		#region Navigation
		private void nextButton_Click(object sender, EventArgs e)
		{
			if (this.IsBusy)
			{
				return;
			}

			this.ProcessNext();
		}

		private Guid GetCurrentImageId()
		{
			try
			{
				// Returns Guid.Empty when the database has no Id for the image or it is not a
				// Guid.
				return (Guid)database.GetImageProperty(indices[currentImageIndex], "Id");
			}
			catch
			{
			}
			return Guid.Empty;
		}

		private void ProcessNext()
		{
			if (currentImageIndex < indices.Length - 1)
			{
				// The effect is told that the current image is finished and the next one begins
				// around the index change, with Update events muted.
				updating = true;

				if (Effect != null)
				{
					Effect.OnEndProcess(GetCurrentImageId(), control);
				}
				currentImageIndex++;
				if (Effect != null)
				{
					Effect.OnBeginProcess(GetCurrentImageId(), control);
				}

				updating = false;
			}

			// Buttons are only touched on the UI thread; ProcessImage still runs from any caller.
			if (!InvokeRequired)
			{
				previousButton.Enabled = currentImageIndex > 0;
				nextButton.Enabled = currentImageIndex < indices.Length - 1;
			}

			this.ProcessImage();
		}

		private void previousButton_Click(object sender, EventArgs e)
		{
			if (this.IsBusy)
			{
				return;
			}

			if (currentImageIndex >= 1)
			{
				updating = true;

				if (Effect != null)
				{
					Effect.OnEndProcess(GetCurrentImageId(), control);
				}
				currentImageIndex--;
				if( Effect != null)
				{
					Effect.OnBeginProcess(GetCurrentImageId(), control);
				}

				updating = false;
			}

			previousButton.Enabled = currentImageIndex > 0;
			nextButton.Enabled = currentImageIndex < indices.Length - 1;
			this.ProcessImage();
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			try
			{
				// Only effects that ask for completion process every remaining image before the
				// dialog closes; the OK button's DialogResult then closes the form.
				if (Effect.IsCompletionRequired)
				{
					Enabled = false;

					using (BusyDialog dlg = new BusyDialog())
					{
						// The form is passed as both further arguments; it implements
						// IProgressEvent, whose ProgressChanged ProcessAll raises.
						dlg.DoTask(new MethodInvoker(ProcessAll), this,
							  this);
					}
				}
			}
			catch
			{
			}
			Enabled = true;
		}

		private void ProcessAll()
		{
			// Number of images left after the current one. With 5 images at position 1, total is
			// 3; at position 2 progress is 100 - (5 - 2 - 1) * 100 / 3 = 34.
			int total = indices.Length - currentImageIndex - 1;

			// Each pass advances one image, then pumps messages every 50 ms until its result
			// handler sets isFinished.
			while (currentImageIndex != indices.Length - 1)
			{
				this.isFinished = false;
				// From a worker thread the step is queued to the UI thread, since ProcessNext
				// touches controls.
				if (this.InvokeRequired)
				{
					this.WaitCreated();
					this.BeginInvoke(new MethodInvoker(this.ProcessNext));
				}
				else
				{
					this.ProcessNext();
				}
				while (!this.isFinished)
				{
					if (this.ProgressChanged != null)
					{
						int progress = (100 - ((indices.Length - currentImageIndex - 1) * 100 / total));
						this.ProgressChanged(this,
											 new ProgressChangedEventArgs(progress,
																		  null));
					}
					Application.DoEvents();
					Thread.Sleep(50);
				}
			}
		}
		#endregion

		#region IProgressEvent Members

		/// <summary>
		/// Occurs when progress state is changed in process all.
		/// </summary>
		public event ProgressChangedEventHandler ProgressChanged;

		#endregion

		/// <summary>
		/// Releases both previews and the reader, but keeps imageStore so result files stay
		/// available.
		/// </summary>
		internal void DisposeImage()
		{
			if (afterImage.Image != null)
			{
				afterImage.Image.Dispose();
				afterImage.Image = null;
			}
			if (beforeImage.Image != null)
			{
				beforeImage.Image.Dispose();
				beforeImage.Image = null;
			}
			this.CloseStream();
		}

		private void helpButton_Click(object sender, EventArgs e)
		{
			// Each effect type is checked separately; an effect matching none of them opens no
			// help.
			if (effect is AutoLevelEffect)
			{
				HelpUtility.ShowHelp(this, 0x2010);
			}
			if (effect is ManualRetouchEffect)
			{
				HelpUtility.ShowHelp(this, 0x2020);
			}
			if (effect is BWEffect)
			{
				HelpUtility.ShowHelp(this, 0x2030);
			}
			if (effect is SepiaEffect)
			{
				HelpUtility.ShowHelp(this, 0x2030);
			}
			if (effect is SoftFocus)
			{
				HelpUtility.ShowHelp(this, 0x2040);
			}
			if (effect is RotationEffect)
			{
				HelpUtility.ShowHelp(this, 0x2050);
			}
			if (effect is CroppingEffect)
			{
				HelpUtility.ShowHelp(this, 0x2060);
			}
			if (effect is RedeyeCorrectionEffect)
			{
				HelpUtility.ShowHelp(this, 0x2070);
			}
		}

		private void beforeImage_SizeChanged(object sender, EventArgs e)
		{
		}
		private void afterImage_SizeChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// The reader is closed and the image store disposed only on an explicit Dispose.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				CloseStream();
				DisposeImages();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Designer layout: sizes, positions and texts come from the form's resources, and the
		/// handlers for the previews and buttons are attached here.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageProcessorForm));
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.beforeImage = new EPPictureBox();
			this.beforeImageLabel = new System.Windows.Forms.Label();
			this.afterImage = new EPPictureBox();
			this.afterImageLabel = new System.Windows.Forms.Label();
			this.imageTitleLabel = new System.Windows.Forms.Label();
			this.separatorLineTop = new System.Windows.Forms.GroupBox();
			this.separatorLineBottom = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.nextButton = new System.Windows.Forms.Button();
			this.previousButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.imageIndexLabel = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.beforeImage)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.afterImage)).BeginInit();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			resources.ApplyResources(this.splitContainer1, "splitContainer1");
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			resources.ApplyResources(this.splitContainer1.Panel1, "splitContainer1.Panel1");
			this.splitContainer1.Panel1.Controls.Add(this.beforeImage);
			this.splitContainer1.Panel1.Controls.Add(this.beforeImageLabel);
			// 
			// splitContainer1.Panel2
			// 
			resources.ApplyResources(this.splitContainer1.Panel2, "splitContainer1.Panel2");
			this.splitContainer1.Panel2.Controls.Add(this.afterImage);
			this.splitContainer1.Panel2.Controls.Add(this.afterImageLabel);
			this.splitContainer1.TabStop = false;
			// 
			// beforeImage
			// 
			resources.ApplyResources(this.beforeImage, "beforeImage");
			this.beforeImage.Name = "beforeImage";
			this.beforeImage.TabStop = false;
			this.beforeImage.SizeChanged += new System.EventHandler(this.beforeImage_SizeChanged);
			this.beforeImage.Paint += new System.Windows.Forms.PaintEventHandler(this.beforeImage_Paint);
			this.beforeImage.MouseDown += new System.Windows.Forms.MouseEventHandler(this.beforeImage_MouseDown);
			this.beforeImage.MouseLeave += new System.EventHandler(this.beforeImage_MouseLeave);
			this.beforeImage.MouseMove += new System.Windows.Forms.MouseEventHandler(this.beforeImage_MouseMove);
			this.beforeImage.MouseUp += new System.Windows.Forms.MouseEventHandler(this.beforeImage_MouseUp);
			// 
			// beforeImageLabel
			// 
			resources.ApplyResources(this.beforeImageLabel, "beforeImageLabel");
			this.beforeImageLabel.Name = "beforeImageLabel";
			// 
			// afterImage
			// 
			resources.ApplyResources(this.afterImage, "afterImage");
			this.afterImage.Name = "afterImage";
			this.afterImage.TabStop = false;
			this.afterImage.SizeChanged += new System.EventHandler(this.afterImage_SizeChanged);
			// 
			// afterImageLabel
			// 
			resources.ApplyResources(this.afterImageLabel, "afterImageLabel");
			this.afterImageLabel.Name = "afterImageLabel";
			// 
			// imageTitleLabel
			// 
			resources.ApplyResources(this.imageTitleLabel, "imageTitleLabel");
			this.imageTitleLabel.Name = "imageTitleLabel";
			// 
			// separatorLineTop
			// 
			resources.ApplyResources(this.separatorLineTop, "separatorLineTop");
			this.separatorLineTop.Name = "separatorLineTop";
			this.separatorLineTop.TabStop = false;
			// 
			// separatorLineBottom
			// 
			resources.ApplyResources(this.separatorLineBottom, "separatorLineBottom");
			this.separatorLineBottom.Name = "separatorLineBottom";
			this.separatorLineBottom.TabStop = false;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// progressBar1
			// 
			resources.ApplyResources(this.progressBar1, "progressBar1");
			this.progressBar1.Name = "progressBar1";
			// 
			// nextButton
			// 
			resources.ApplyResources(this.nextButton, "nextButton");
			this.nextButton.Name = "nextButton";
			this.nextButton.UseVisualStyleBackColor = true;
			this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
			// 
			// previousButton
			// 
			resources.ApplyResources(this.previousButton, "previousButton");
			this.previousButton.Name = "previousButton";
			this.previousButton.UseVisualStyleBackColor = true;
			this.previousButton.Click += new System.EventHandler(this.previousButton_Click);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.FlatAppearance.BorderSize = 0;
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// imageIndexLabel
			// 
			resources.ApplyResources(this.imageIndexLabel, "imageIndexLabel");
			this.imageIndexLabel.Name = "imageIndexLabel";
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// ImageProcessorForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.imageIndexLabel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.previousButton);
			this.Controls.Add(this.nextButton);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.separatorLineBottom);
			this.Controls.Add(this.separatorLineTop);
			this.Controls.Add(this.imageTitleLabel);
			this.Controls.Add(this.splitContainer1);
			this.HelpButton = true;
			this.MinimizeBox = false;
			this.Name = "ImageProcessorForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.beforeImage)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.afterImage)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
