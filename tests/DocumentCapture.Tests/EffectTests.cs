using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Mivolix.Imaging;
using Mivolix.Imaging.IO;
using RedeyeDetection;
using Xunit;

namespace DocumentCapture.Tests
{
    /// <summary>
    /// The Edit image commands as MainForm.DoEffect runs them (editor dialog, OK, the page
    /// replaced), undo, and the automatic red-eye detector.
    /// </summary>
    public class EffectTests
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, Private).GetValue(owner);
        }

        static object Call(object owner, string name, params object[] args)
        {
            return owner.GetType().GetMethod(name, Private).Invoke(owner, args);
        }

        /// <summary>
        /// A page (40x30 unless given) of one colour, with an optional rectangle of another.
        /// </summary>
        static Bitmap Page(Color color, Rectangle spot = default(Rectangle), Color spotColor = default(Color), int width = 40)
        {
            Bitmap bmp = new Bitmap(width, 30, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(color);
                using (Brush brush = new SolidBrush(spotColor))
                {
                    g.FillRectangle(brush, spot);
                }
            }
            return bmp;
        }

        /// <summary>
        /// The editor's change for the first page (null once done), and the dialogs answered.
        /// </summary>
        Action<ImageProcessorForm> change;
        readonly HashSet<Form> answered = new HashSet<Form>();

        /// <summary>
        /// Opens a main window holding the pages, all selected, and runs the body in it, every
        /// modal window answered by Answer.
        /// </summary>
        void WithPages(Action<MainForm, ImageDatabase> body, params Bitmap[] pages)
        {
            string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // Not in the program's temp folder, which every new main window empties.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "effecttest-" + Guid.NewGuid().ToString("N")));
            // The scanners are listed once a process, into the data folder of that time.
            typeof(DeviceManager).GetField("isInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += delegate { Answer(); };
                timer.Start();
                try
                {
                    using (MainForm form = new MainForm())
                    {
                        form.Show();
                        Application.DoEvents();
                        ImageDatabase db = form.GetDatabase();
                        foreach (Bitmap page in pages)
                        {
                            string file = ProjectUtility.GetTempFileName(".png");
                            ProjectUtility.SaveAsPng(page, file);
                            page.Dispose();
                            db.InsertImage(db.ItemCount - 1, file, true);
                        }
                        Call(form, "RefreshAllViews");
                        Call(form, "SelectItems", new object[] { Enumerable.Range(0, pages.Length).ToArray() });
                        Application.DoEvents();
                        body(form, db);
                        form.GetType().GetField("isDirty", Private).SetValue(form, false);
                        form.Close();
                    }
                }
                finally
                {
                    Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
                }
            }
        }

        /// <summary>
        /// In the editor, waits for each result, applies change once, then presses OK. Any other
        /// window is answered with its OK button, or closed when OK is disabled.
        /// </summary>
        void Answer()
        {
            foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && !answered.Contains(f)).ToArray())
            {
                ImageProcessorForm editor = dialog as ImageProcessorForm;
                Button ok = dialog.Controls.OfType<Button>().FirstOrDefault(b => b.DialogResult == DialogResult.OK || b.Text == "OK");
                if (dialog is DeviceSelectorForm)
                {
                    answered.Add(dialog);
                    ((DeviceSelectorForm)dialog).SelectedDevice = DocumentCaptureCore.DeviceRunner.DeviceName;
                    ((Button)dialog.AcceptButton).PerformClick();
                }
                else if (editor == null)
                {
                    answered.Add(dialog);
                    if (ok != null && ok.Enabled)
                    {
                        ok.PerformClick();
                    }
                    else
                    {
                        dialog.Close();
                    }
                }
                else if (!(bool)editor.GetType().GetProperty("IsBusy", Private).GetValue(editor) && ok.Enabled)
                {
                    if (change != null)
                    {
                        Action<ImageProcessorForm> todo = change;
                        change = null;
                        todo(editor);
                        continue;
                    }
                    answered.Add(dialog);
                    ok.PerformClick();
                }
            }
        }

        /// <summary>
        /// Clicks the command of the Edit image menu or the edit tool button, change acting in the editor on the first page.
        /// </summary>
        void Edit(MainForm form, string item, Action<ImageProcessorForm> change = null)
        {
            this.change = change;
            // The menu is opened first, as its opening enables the commands for the selection.
            ToolStripItem command = Field<ToolStripItem>(form, item);
            ((ToolStripDropDownItem)command.OwnerItem).ShowDropDown();
            command.PerformClick();
            ((ToolStripDropDownItem)command.OwnerItem).HideDropDown();
            Application.DoEvents();
        }

        static Color Pixel(ImageDatabase db, int index, int x, int y)
        {
            return ((Bitmap)db.GetImage(index)).GetPixel(x, y);
        }

        static void Near(Color expected, Color actual, int tolerance = 1)
        {
            Assert.True(Math.Abs(expected.R - actual.R) <= tolerance && Math.Abs(expected.G - actual.G) <= tolerance
                && Math.Abs(expected.B - actual.B) <= tolerance, expected + " expected, got " + actual);
        }

        [Fact]
        public void Sepia_OnTwoPages_TintsBothAndUndoReturnsTheOriginal()
        {
            WithPages((form, db) =>
            {
                Edit(form, "sepiaToolStripMenuItem1");
                // Grey 128 weighs to 128; the tint lifts red and lowers blue. The second page,
                // never shown, is processed on OK.
                Near(Color.FromArgb(153, 122, 92), Pixel(db, 0, 5, 5));
                Near(Color.FromArgb(153, 122, 92), Pixel(db, 1, 5, 5));
                Edit(form, "undoToolStripMenuItem");
                Near(Color.FromArgb(128, 128, 128), Pixel(db, 0, 5, 5), 0);
                Near(Color.FromArgb(128, 128, 128), Pixel(db, 1, 5, 5), 0);
            }, Page(Color.FromArgb(128, 128, 128)), Page(Color.FromArgb(128, 128, 128)));
        }

        [Fact]
        public void BlackAndWhite_TakesTheMeanOfTheChannels()
        {
            WithPages((form, db) =>
            {
                Edit(form, "bWToolStripMenuItem1");
                Near(Color.FromArgb(116, 116, 116), Pixel(db, 0, 5, 5));
            }, Page(Color.FromArgb(200, 100, 50)));
        }

        [Fact]
        public void SoftFocus_BlursAnEdge_AlsoOnTheSeamOfTiles()
        {
            WithPages((form, db) =>
            {
                Edit(form, "softFocusToolStripMenuItem1");
                // Blurred tile by tile (1024 wide), the black side would stay black.
                Assert.True(Pixel(db, 0, 1023, 15).R > 30, "the black side of the edge takes light from the white side");
                Assert.Equal(255, Pixel(db, 0, 2000, 15).R);
                Assert.Equal(0, Pixel(db, 0, 500, 15).R);
            }, Page(Color.White, new Rectangle(0, 0, 1024, 30), Color.Black, 3000));
        }

        [Fact]
        public void AutoEnhance_StretchesTheLevels()
        {
            WithPages((form, db) =>
            {
                Edit(form, "autoEnhanceToolStripMenuItem");
                // Three equal bands 60, 100, 140: the median goes to 128, the ends to the limits.
                Assert.True(Pixel(db, 0, 5, 5).G < 10);
                Near(Color.FromArgb(128, 128, 128), Pixel(db, 0, 20, 5), 2);
                Assert.True(Pixel(db, 0, 35, 5).G > 245);
            }, Bands());
        }

        static Bitmap Bands()
        {
            Bitmap bmp = Page(Color.FromArgb(100, 100, 100), new Rectangle(0, 0, 13, 30), Color.FromArgb(60, 60, 60));
            using (Graphics g = Graphics.FromImage(bmp))
            using (Brush brush = new SolidBrush(Color.FromArgb(140, 140, 140)))
            {
                g.FillRectangle(brush, 27, 0, 13, 30);
            }
            return bmp;
        }

        [Fact]
        public void ManualRetouch_BrightensAndShiftsTheChannels()
        {
            WithPages((form, db) =>
            {
                Edit(form, "manualRetouchToolStripMenuItem", editor =>
                    ((ManualRetouchControl)Field<EffectControl>(editor, "control")).SetParameter(0.2f, 0f, 50, 0, -20));
                // V 100/255 + 0.2 gives 151; then red +50 and blue -20.
                Near(Color.FromArgb(201, 151, 131), Pixel(db, 0, 5, 5));
            }, Page(Color.FromArgb(100, 100, 100)));
        }

        /// <summary>
        /// Presses at image pixel (x1, y1) of the editor's 40x30 preview, zoomed and centred, and
        /// releases at (x2, y2), moving there first unless the two are the same.
        /// </summary>
        static void Drag(ImageProcessorForm editor, int x1, int y1, int x2, int y2)
        {
            Control canvas = Field<Control>(editor, "beforeImage");
            float scale = Math.Max(40f / canvas.ClientSize.Width, 30f / canvas.ClientSize.Height);
            Func<int, int, MouseEventArgs> at = (x, y) => new MouseEventArgs(MouseButtons.Left, 1,
                (int)Math.Round(x / scale + (canvas.ClientSize.Width - 40 / scale) / 2), (int)Math.Round(y / scale + (canvas.ClientSize.Height - 30 / scale) / 2), 0);
            Call(editor, "beforeImage_MouseDown", canvas, at(x1, y1));
            if (x1 != x2 || y1 != y2)
            {
                Call(editor, "beforeImage_MouseMove", canvas, at(x2, y2));
            }
            Call(editor, "beforeImage_MouseUp", canvas, at(x2, y2));
        }

        [Fact]
        public void Crop_ByDraggingOnTheBeforeImage_KeepsTheDraggedArea()
        {
            WithPages((form, db) =>
            {
                // A click with no drag selects no area, and the page stays whole.
                Edit(form, "trimmingToolStripMenuItem1", editor => Drag(editor, 30, 20, 30, 20));
                Assert.Equal(new Size(40, 30), db.GetImage(0).Size);

                Edit(form, "trimmingToolStripMenuItem1", editor => Drag(editor, 10, 5, 30, 20));
                Bitmap result = (Bitmap)db.GetImage(0);
                Assert.InRange(result.Width, 19, 21);
                Assert.InRange(result.Height, 14, 16);
                Near(Color.Red, result.GetPixel(0, 0), 0);
                Near(Color.White, result.GetPixel(result.Width - 1, result.Height - 1), 0);
            }, Page(Color.White, new Rectangle(0, 0, 20, 10), Color.Red));
        }

        [Fact]
        public void Rotate_Right90_TurnsThePage()
        {
            WithPages((form, db) =>
            {
                Edit(form, "rotateToolStripMenuItem1", editor =>
                    ((RotationControl)Field<EffectControl>(editor, "control")).Angle = RotationEffectAngle.Clockwise);
                Bitmap result = (Bitmap)db.GetImage(0);
                Assert.Equal(new Size(30, 40), result.Size);
                // The red top-left corner goes to the top right.
                Near(Color.Red, result.GetPixel(28, 1), 0);
                Near(Color.White, result.GetPixel(1, 1), 0);
            }, Page(Color.White, new Rectangle(0, 0, 4, 4), Color.Red));
        }

        [Fact]
        public void RedEye_Automatic_DarkensTheRedDisc()
        {
            WithPages((form, db) =>
            {
                Edit(form, "redEyeCorrectionToolStripMenuItem1");
                Assert.True(Pixel(db, 0, 40, 30).R < 120, "the red eye is darkened");
                Near(Color.FromArgb(128, 128, 128), Pixel(db, 0, 2, 2), 0);
            }, RedDisc());
        }

        [Fact]
        public void Effects_KeepThePageResolution()
        {
            Bitmap page = Page(Color.FromArgb(128, 128, 128));
            page.SetResolution(200, 200);
            WithPages((form, db) =>
            {
                Edit(form, "sepiaToolStripMenuItem1");
                Assert.Equal(200f, db.GetResolutionX(0));
                // Red-eye works on a bitmap, which the editor stores through ProjectUtility.SaveAsPng.
                Edit(form, "redEyeCorrectionToolStripMenuItem1");
                Assert.Equal(200f, db.GetResolutionX(0));
            }, page);
        }

        /// <summary>
        /// A grey 40x30 page whose fourth line cannot be read, as from a damaged disk.
        /// </summary>
        class DamagedPageReader : IImageReader
        {
            int line;

            public int Width { get { return 40; } }
            public int Height { get { return 30; } }
            public int HorizontalResolution { get { return 96; } }
            public int VerticalResolution { get { return 96; } }
            public PixelFormat PixelFormat { get { return PixelFormat.Format24bppRgb; } }
            public Color[] Palette { get { return new Color[0]; } }
            public int Stride { get { return 120; } }
            public string FileName { get { return string.Empty; } }

            public bool ReadLine(byte[] buffer)
            {
                if (line++ == 3)
                {
                    throw new IOException("damaged");
                }
                for (int i = 0; i < 120; i++)
                {
                    buffer[i] = 128;
                }
                return true;
            }

            public void SeekToBegin() { line = 0; }
            public Bitmap CreateBitmap() { throw new IOException("damaged"); }
            public object GetProperty(string keyword) { return null; }
            public void Dispose() { }
        }

        /// <summary>
        /// One grey page whose reader fails part way, or with noReader cannot be made, so the
        /// editor works on the preview bitmap.
        /// </summary>
        class DamagedDatabase : IImageDatabase
        {
            readonly bool noReader;

            public DamagedDatabase(bool noReader) { this.noReader = noReader; }

            public IImageReader CreateImageReader(int index)
            {
                if (noReader)
                {
                    throw new IOException("damaged");
                }
                return new DamagedPageReader();
            }

            public Image GetImage(int index) { return Page(Color.Gray); }
            public object GetImageProperty(int index, string key) { return key == "Id" ? (object)Guid.Empty : "page"; }
        }

        /// <summary>
        /// An effect whose every run fails.
        /// </summary>
        class FailingEffect : IBitmapEffect
        {
            public string Name { get { return "Failing"; } }
            public void OnBeginProcess(Guid imageId, EffectControl control) { }
            public Bitmap Process(Bitmap bmp) { throw new IOException("failed"); }
            public void Process(IImageReader reader, IImageWriterFactory factory) { throw new IOException("failed"); }
            public void OnEndProcess(Guid imageId, EffectControl control) { }
            public EffectControl CreateControl() { return null; }
            public event EventHandler Update { add { } remove { } }
            public event System.ComponentModel.ProgressChangedEventHandler ProgressChanged { add { } remove { } }
            public bool IsCompletionRequired { get { return true; } }
            public void Dispose() { }
        }

        /// <summary>
        /// Shows the editor for the damaged page and waits until its run has ended and is shown.
        /// </summary>
        static void RunEditor(ImageProcessorForm editor, IBitmapEffect effect, bool noReader)
        {
            editor.Effect = effect;
            editor.SetTarget(new DamagedDatabase(noReader), new[] { 0 });
            editor.Show();
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!Field<bool>(editor, "isFinished") && DateTime.Now < end)
            {
                Application.DoEvents();
            }
            Assert.True(Field<bool>(editor, "isFinished"), "the run ended");
            Assert.False((bool)editor.GetType().GetProperty("IsBusy", Private).GetValue(editor));
        }

        [Fact]
        public void Effects_AReadErrorPartWay_IsShownAndLeavesNoResult()
        {
            // Every effect that works line by line passes the error on.
            CroppingEffect crop = new CroppingEffect();
            crop.CreateControl();
            IBitmapEffect[] effects =
            {
                new AutoLevelEffect(), new BWEffect(), new ManualRetouchEffect(), new SepiaEffect(), crop,
                new RotationEffect { Angle = RotationEffectAngle.Clockwise }, new RotationEffect { Angle = RotationEffectAngle.Rot180 }
            };
            foreach (IBitmapEffect effect in effects)
            {
                using (ImageStore store = new ImageStore())
                {
                    Assert.Throws<IOException>(() => effect.Process(new DamagedPageReader(), store.CreateWriterFactory(0)));
                }
            }

            // The editor shows the error, keeps no part of a page, and can be used again, also
            // when it works on the preview bitmap.
            WithPages((form, db) =>
            {
                using (ImageProcessorForm editor = new ImageProcessorForm())
                {
                    RunEditor(editor, new SepiaEffect(), false);
                    Assert.Null(editor.GetResultFile(0));
                }
                using (ImageProcessorForm editor = new ImageProcessorForm())
                {
                    RunEditor(editor, new FailingEffect(), true);
                    Assert.True(Field<Button>(editor, "okButton").Enabled);
                }
            }, Page(Color.Gray));
            Assert.Equal(2, answered.Count(f => !(f is DeviceSelectorForm)));
        }

        /// <summary>
        /// A grey 80x60 page with a red disc 5 across at (40, 30), with a palette as many
        /// photos stored as PNG have.
        /// </summary>
        static Bitmap RedDisc()
        {
            Bitmap bmp = new Bitmap(80, 60, PixelFormat.Format8bppIndexed);
            ColorPalette palette = bmp.Palette;
            palette.Entries[0] = Color.FromArgb(128, 128, 128);
            palette.Entries[1] = Color.FromArgb(210, 30, 40);
            bmp.Palette = palette;
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, 80, 60), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            byte[] pixels = new byte[data.Stride * 60];
            for (int y = 0; y < 60; y++)
            {
                for (int x = 0; x < 80; x++)
                {
                    pixels[y * data.Stride + x] = (byte)((x - 40) * (x - 40) + (y - 30) * (y - 30) <= 6 ? 1 : 0);
                }
            }
            System.Runtime.InteropServices.Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            bmp.UnlockBits(data);
            return bmp;
        }

        [Fact]
        public void RedeyeRemover_FindsTheRedDiscAndLeavesGreyAlone()
        {
            using (Bitmap bmp = RedDisc())
            {
                Rectangle found = Assert.Single(RedeyeRemover.Detect(bmp));
                Assert.True(found.Contains(40, 30) && found.Width <= 9, found.ToString());
            }
            using (Bitmap grey = Page(Color.FromArgb(128, 128, 128), new Rectangle(5, 5, 6, 6), Color.FromArgb(90, 90, 90)))
            {
                Assert.Same(grey, new RedeyeRemover().Correct(grey));
                Assert.Empty(RedeyeRemover.Detect(grey));
                Near(Color.FromArgb(90, 90, 90), grey.GetPixel(7, 7), 0);
            }
            // A large red area is no eye.
            using (Bitmap red = Page(Color.FromArgb(128, 128, 128), new Rectangle(0, 0, 20, 20), Color.FromArgb(210, 30, 40)))
            {
                Assert.Empty(RedeyeRemover.Detect(red));
            }
        }
    }
}
