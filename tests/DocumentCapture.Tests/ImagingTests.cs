/*
 * Drives the main window through reflection: private fields, properties and event handlers are
 * looked up by name and invoked, while a Windows Forms timer answers the modal windows that would
 * otherwise block the test thread. WithMainForm runs each window test inside
 * ScanTests.WithFolders, starts the timer, shows a MainForm, runs the body, and returns the string
 * fields of every window it answered, so a test can check message text afterwards. Image files are
 * written to disk by MakeImage, Png and MakeTwoPageTiff, then opened, dropped or inserted, and
 * WaitForLoad pumps messages until the form's background loader is done. The later tests call
 * PngWriter, PngReader, ImageDatabase and ImageLoader directly, after NewDatabase has set up the
 * screen and the PNG factories.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BitMiracle.LibTiff.Classic;
using Mivolix.Imaging.IO;
using Mivolix.PhotoScan.IO;
using Xunit;

namespace DocumentCapture.Tests
{
    /// <summary>
    /// Opening and dropping images, viewing, thumbnails, reordering, copy and paste, delete and
    /// rename in the main window; then the PNG files, the image database and the loader.
    /// </summary>
    public class ImagingTests
    {
        /// <summary>
        /// Instance members that are not public; static fields are not found with these flags.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Each call makes a new folder under the system temp path, and the 32-digit GUID keeps
        /// tests from sharing files; nothing here deletes it.
        /// </summary>
        static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "imagingtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Writes one solid 24bpp image and returns its full path; the format argument picks the
        /// encoder, whatever extension the name has.
        /// </summary>
        static string MakeImage(string dir, string name, ImageFormat format, Color color, int width, int height, float dpi)
        {
            string file = Path.Combine(dir, name);
            using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                // The resolution is set before Save so the file carries it, as the 300 dpi JPEG
                // and the 150 dpi dropped JPEG rely on.
                bitmap.SetResolution(dpi, dpi);
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(color);
                }
                bitmap.Save(file, format);
            }
            return file;
        }

        /// <summary>
        /// Always 96 dpi with ".png" appended; 30x20 unless a size is given.
        /// </summary>
        static string Png(string dir, string name, Color color, int width = 30, int height = 20)
        {
            return MakeImage(dir, name + ".png", ImageFormat.Png, color, width, height, 96);
        }

        /// <summary>
        /// The horizontal thumbnail list used below for selection, item counts and renaming.
        /// </summary>
        static HorizontalListView Strip(MainForm form)
        {
            return Field<HorizontalListView>(form, "horizontalThumbnailView");
        }

        // A red 40x30 page and a blue 20x50 page at 200 dpi.
        static string MakeTwoPageTiff(string dir)
        {
            // Each pass of the loop sets the tags of one page, writes its lines and calls
            // WriteDirectory, which ends that page, so the second pass's tags describe the second
            // page only.
            string file = Path.Combine(dir, "two.tif");
            using (Tiff tiff = Tiff.Open(file, "w"))
            {
                foreach (Tuple<int, int, Color> page in new[] { Tuple.Create(40, 30, Color.Red), Tuple.Create(20, 50, Color.Blue) })
                {
                    tiff.SetField(TiffTag.IMAGEWIDTH, page.Item1);
                    tiff.SetField(TiffTag.IMAGELENGTH, page.Item2);
                    tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                    tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
                    tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                    tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    // Both axes at 200 per inch; the loader test reads this back as GetResolutionY
                    // of the second page.
                    tiff.SetField(TiffTag.XRESOLUTION, 200.0);
                    tiff.SetField(TiffTag.YRESOLUTION, 200.0);
                    tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                    byte[] rgb = { page.Item3.R, page.Item3.G, page.Item3.B };
                    // The row cycles through the three samples: for the 40-wide red page it holds
                    // 120 bytes, and byte i is rgb[i % 3], so byte 4 is the green sample of pixel
                    // 1.
                    byte[] row = Enumerable.Range(0, page.Item1 * 3).Select(i => rgb[i % 3]).ToArray();
                    for (int y = 0; y < page.Item2; y++)
                    {
                        // The same row goes to every line, so each page is a single colour.
                        tiff.WriteScanline(row, y);
                    }
                    tiff.WriteDirectory();
                }
            }
            return file;
        }

        /// <summary>
        /// Runs the body with a new data folder and the stand-in scanner chosen, answering every
        /// modal window with its callback (by default: OK, or close) and keeping the text of each.
        /// </summary>
        static List<string> WithMainForm(Action<MainForm> body, Func<Form, bool> answer = null)
        {
            // One entry per window answered by the default path, holding its string fields joined
            // with "|".
            List<string> dialogs = new List<string>();
            ScanTests.WithFolders(feeder =>
            {
                ScanTests.UseStandInScanner();
                // A Windows Forms timer ticks on the UI thread whenever messages are pumped,
                // including inside a modal loop, which is how a window opened with ShowDialog from
                // the body gets answered.
                using (Timer timer = new Timer { Interval = 150 })
                {
                    timer.Tick += delegate
                    {
                        // The list is copied first because answering a window closes it and
                        // changes OpenForms while it is being walked.
                        foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray())
                        {
                            // A callback that returns true takes the window over: nothing is
                            // recorded and no OK or Close follows on that tick.
                            if (answer != null && answer(dialog))
                            {
                                continue;
                            }
                            // Values of the window's non-public instance string fields, joined
                            // with "|"; a window with no such field adds an empty entry, which the
                            // rename test leaves out of its count.
                            dialogs.Add(string.Join("|", dialog.GetType().GetFields(Private).Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(dialog))));
                            // Only direct child buttons are searched, and the first whose
                            // DialogResult is OK or whose text is "OK" wins.
                            Button ok = dialog.Controls.OfType<Button>().FirstOrDefault(b => b.DialogResult == DialogResult.OK || b.Text == "OK");
                            if (ok != null)
                            {
                                ok.PerformClick();
                            }
                            else
                            {
                                // Without an OK button the window is closed instead.
                                dialog.Close();
                            }
                        }
                    };
                    timer.Start();
                    // Created after the timer starts, so any modal window the form opens from here
                    // on is answered.
                    using (MainForm form = new MainForm())
                    {
                        form.Show();
                        Application.DoEvents();
                        body(form);
                        form.Close();
                    }
                }
            });
            // Returned after WithFolders has finished, so the list is complete.
            return dialogs;
        }

        /// <summary>
        /// Walks up the base types until one declares the field, so fields of a base class are
        /// found; if no type in the chain has it, the loop passes object and GetField on null
        /// throws NullReferenceException.
        /// </summary>
        static T Field<T>(object owner, string name)
        {
            Type type = owner.GetType();
            while (type.GetField(name, Private) == null)
            {
                type = type.BaseType;
            }
            return (T)type.GetField(name, Private).GetValue(owner);
        }

        /// <summary>
        /// Looks only at the runtime type, so private methods of base classes are missed while
        /// protected ones are found; a thrown exception comes back wrapped in
        /// TargetInvocationException, and an overloaded name makes GetMethod throw
        /// AmbiguousMatchException.
        /// </summary>
        static object Call(object owner, string name, params object[] args)
        {
            return owner.GetType().GetMethod(name, Private).Invoke(owner, args);
        }

        /// <summary>
        /// The do-while pumps at least once so a worker started by the last command can begin, then
        /// keeps pumping while it is busy; after 20 seconds it returns without failing.
        /// </summary>
        static void WaitForLoad(MainForm form)
        {
            BackgroundWorker worker = Field<BackgroundWorker>(form, "backgroundWorker1");
            DateTime end = DateTime.Now.AddSeconds(20);
            do
            {
                Application.DoEvents();
            }
            while (worker.IsBusy && DateTime.Now < end);
            // Handles the messages still queued after the worker has stopped before the caller
            // asserts.
            Application.DoEvents();
        }

        // Drops the files on the preview through the window's drop handler.
        static void Drop(MainForm form, params string[] files)
        {
            // A file-drop object whose data is the list of paths, as a drop from a file manager
            // carries.
            DataObject data = new DataObject(DataFormats.FileDrop, files);
            // The handler is invoked directly with Copy allowed and chosen, so no real drag
            // operation takes place.
            Call(form, "mainPanel_DragDrop", Field<Control>(form, "mainPanel"), new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
            WaitForLoad(form);
        }

        static string[] Names(ImageDatabase db)
        {
            // Display names in database order, which most tests compare with expected arrays.
            return Enumerable.Range(0, db.ItemCount).Select(i => (string)db.GetImageProperty(i, "DisplayName")).ToArray();
        }

        static void Click(MainForm form, string item)
        {
            // ToolStripItem.PerformClick raises Click only for an enabled, available item, so the
            // command must be enabled in the current state.
            Field<ToolStripItem>(form, item).PerformClick();
        }

        [Fact]
        public void Open_SeveralFiles_LoadsEveryPageAndReportsTheFileThatIsNoImage()
        {
            string dir = NewFolder();
            string[] files =
            {
                MakeImage(dir, "a.jpg", ImageFormat.Jpeg, Color.Red, 30, 20, 300), MakeImage(dir, "b.bmp", ImageFormat.Bmp, Color.Green, 30, 20, 96),
                MakeTwoPageTiff(dir), Png(dir, "c", Color.Blue), Path.Combine(dir, "notes.txt")
            };
            // The fifth path becomes a text file only now, so the loader meets one file that is no
            // image.
            File.WriteAllText(files[4], "not an image");
            List<string> dialogs = WithMainForm(form =>
            {
                Click(form, "openToolStripMenuItem");
                WaitForLoad(form);
                ImageDatabase db = form.GetDatabase();
                // Five names from four files: the two-page TIFF adds a second entry whose name
                // carries a suffix.
                Assert.Equal(new[] { "a", "b", "two", "two_001", "c" }, Names(db));
                HorizontalListView strip = Strip(form);
                Assert.Equal(5, Field<ListView>(strip, "thumbnailView").Items.Count);
                // Only the first loaded page is selected.
                Assert.Equal(new[] { 0 }, strip.SelectedIndexes);
                string info = Field<ToolStripItem>(form, "pageInfoToolStripStatusLabel").Text;
                // The status text is the item-info resource filled with the first page's name,
                // width and height; a.jpg is 30x20.
                Assert.Equal(string.Format(Properties.Resources.String_ItemInfo, "a", "30", "20"), info);
                Assert.Contains("30", info);
                Assert.Contains("20", info);
            }, dialog => AnswerFileDialog(dialog, files));
            // The load error lists the one file that failed.
            string error = string.Format(Properties.Resources.String_FileLoad2_Error.Replace(@"\n", Environment.NewLine), 1, Environment.NewLine + "notes.txt");
            // The expected text is built the way the message is: literal "\n" in the resource
            // turned into newlines, a count of 1, and the file list starting on a new line.
            Assert.Contains("notes.txt", error);
            // Each entry is a window's joined fields, so a substring match finds the message among
            // them.
            Assert.Contains(dialogs, text => text.Contains(error));
        }

        /// <summary>
        /// Static, so the count runs on across calls and tests in the process; only every eighth
        /// tick answers, about 1.2 seconds apart at a 150 ms interval.
        /// </summary>
        static int fileDialogTicks;

        // Picks the files in a file dialog as a user types them into its name box.
        static bool AnswerFileDialog(Form dialog, string[] files)
        {
            // Mono's file dialog window holds the dialog, whose fields are the name box and Open.
            FieldInfo owner = dialog.GetType().GetField("owner", Private);
            // Windows without this field, or whose owner is no OpenFileDialog, return false and
            // get the default answer.
            OpenFileDialog open = owner == null ? null : owner.GetValue(dialog) as OpenFileDialog;
            if (open == null)
            {
                return false;
            }
            // Mono's dialog draws thumbnails of the folder on a thread of its own and can deadlock
            // when closed while that runs, so the answer waits a few ticks.
            if (++fileDialogTicks % 8 != 0)
            {
                // On a waiting tick the window is claimed, so the default path does not press OK
                // or close it too early.
                return true;
            }
            // Each path is quoted and the paths are joined with spaces, the form a name box takes
            // for several files; the quotes keep paths with spaces whole.
            Field<ComboBox>(open, "fileNameComboBox").Text = string.Join(" ", files.Select(f => "\"" + f + "\""));
            Field<Button>(open, "openSaveButton").PerformClick();
            return true;
        }

        [Fact]
        public void Drop_ImageFiles_LoadsThemAndShowsTheFirst()
        {
            string dir = NewFolder();
            WithMainForm(form =>
            {
                // A 150 dpi JPEG and a 40x60 PNG; Drop returns once the loader has finished.
                Drop(form, MakeImage(dir, "sea.jpg", ImageFormat.Jpeg, Color.Blue, 60, 40, 150), Png(dir, "sky", Color.White, 40, 60));
                ImageDatabase db = form.GetDatabase();
                Assert.Equal(new[] { "sea", "sky" }, Names(db));
                Assert.Equal(new[] { 0 }, Strip(form).SelectedIndexes);
                // The dropped JPEG is held as a PNG of its own; the user's PNG is used as it is.
                Assert.NotEqual(Path.Combine(dir, "sea.jpg"), db.GetImageProperty(0, "FileName"));
                Assert.Equal(Path.Combine(dir, "sky.png"), db.GetImageProperty(1, "FileName"));
            });
        }

        /// <summary>
        /// Draws the panel into a bitmap of its outer size and samples the middle of its client
        /// area.
        /// </summary>
        static Color CentreOfPreview(MainForm form)
        {
            Control panel = Field<Control>(form, "mainPanel");
            using (Bitmap shot = new Bitmap(panel.Width, panel.Height))
            {
                panel.DrawToBitmap(shot, new Rectangle(0, 0, panel.Width, panel.Height));
                return shot.GetPixel(panel.ClientSize.Width / 2, panel.ClientSize.Height / 2);
            }
        }

        [Fact]
        public void View_FitAndZoom_ShowTheSelectedPageAtTheChosenSize()
        {
            string dir = NewFolder();
            WithMainForm(form =>
            {
                // Two pages of the same size, so only the colour tells which one is shown.
                Drop(form, Png(dir, "red", Color.Red, 300, 200), Png(dir, "blue", Color.Blue, 300, 200));
                Panel panel = Field<Panel>(form, "mainPanel");
                // The load ends in Fit Page with the first page selected; the scroll range is
                // that page's, not that of both pages stacked.
                Assert.True(panel.AutoScrollMinSize.Width <= panel.ClientSize.Width && panel.AutoScrollMinSize.Height <= panel.ClientSize.Height, "the loaded page fits");
                Strip(form).SelectItem(1);
                Click(form, "pageFitToolStripButton");
                // Compared with ToArgb because a known colour such as Color.Blue is not Equal to a
                // pixel colour with the same components.
                Assert.Equal(Color.Blue.ToArgb(), CentreOfPreview(form).ToArgb());
                Assert.True(panel.AutoScrollMinSize.Width <= panel.ClientSize.Width && panel.AutoScrollMinSize.Height <= panel.ClientSize.Height, "the page fits");

                // Starts from actual size, so four zoom steps push the scroll range past the
                // page's 300 pixels.
                Click(form, "actualSizeZoomToolStripMenuItem");
                for (int i = 0; i < 4; i++)
                {
                    Click(form, "zoomInToolStripButton");
                }
                Assert.True(panel.AutoScrollMinSize.Width > 300, "zoomed in past the window");
                string zoomed = Field<ToolStripComboBox>(form, "toolStripViewRangeCombo").Text;
                // One wheel notch, delta -120; only a change of the zoom text is checked, not its
                // direction.
                Call(form, "mainPanel_WheelZoom", panel, new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120));
                Assert.NotEqual(zoomed, Field<ToolStripComboBox>(form, "toolStripViewRangeCombo").Text);

                // Dragging with the left button pans the page.
                Call(form, "mainPanel_MouseDown", panel, new MouseEventArgs(MouseButtons.Left, 1, 200, 200, 0));
                Call(form, "mainPanel_MouseMove", panel, new MouseEventArgs(MouseButtons.Left, 0, 150, 170, 0));
                Call(form, "mainPanel_MouseUp", panel, new MouseEventArgs(MouseButtons.Left, 1, 150, 170, 0));
                Assert.NotEqual(Point.Empty, panel.AutoScrollPosition);
            });

            // A page without a resolution is fitted from its pixel size.
            ImageInfo screen = new ImageInfo(new Size(600, 400), 96, 96), page = new ImageInfo(new Size(300, 200), 0, 0);
            // With no resolution, the fit zoom must equal the drawn width over the 300 pixel
            // width; precision 3 compares both rounded to three decimals.
            IPageZoom fit = new PageFitZoom();
            Assert.Equal(fit.CalcDrawSize(screen, page, PageViewStyle.SinglePage).Width / 300.0, fit.GetZoomRatio(screen, page, PageViewStyle.SinglePage), 3);

            // Two to a page, one above the other: a last page with one item is sized by that item.
            VerticalTwoUpPageLayout layout = new VerticalTwoUpPageLayout(new Canvas());
            layout.AddPageItem(new Size(100, 200), false);
            layout.AddPageItem(new Size(150, 250), false);
            layout.AddPageItem(new Size(50, 60), true);
            Assert.Equal(16 + (200 + 250 + 32) + 300, layout.TotalSize.Height);
            // The 50-wide third item is centred on the 400-wide canvas: (400 - 50) / 2 = 175.
            Assert.Equal((400 - 50) / 2, layout.GetItemRectangle(2).X);
        }

        /// <summary>
        /// A fixed 400x300 canvas scrolled to the origin, so the layout's rectangles are canvas
        /// coordinates.
        /// </summary>
        class Canvas : ICanvasInfo
        {
            public Size CanvasSize { get { return new Size(400, 300); } }
            public int HorizontalScrollPosition { get { return 0; } }
            public int VerticalScrollPosition { get { return 0; } }
        }

        [Fact]
        public void Thumbnails_ShowEveryPage_AndADoubleClickOpensTheLargeViewThatEscCloses()
        {
            string dir = NewFolder();
            // Set by the window callback when the large view opens and read after the main window
            // is gone.
            Size shown = Size.Empty;
            WithMainForm(form =>
            {
                Drop(form, Png(dir, "one", Color.Red), Png(dir, "two", Color.Blue, 50, 40));
                Click(form, "thumbnailModeButton");
                ThumbnailView grid = Field<ThumbnailView>(form, "thumbnailView1");
                ListView list = Field<ListView>(grid, "thumbnailListView");
                Assert.True(grid.Visible);
                Assert.Equal(2, list.Items.Count);
                grid.SelectItem(1);
                // The double click on the selected second page opens the large view modally; the
                // timer callback below answers it.
                Call(grid, "thumbnailListView_DoubleClick", list, EventArgs.Empty);

                // OnClick is protected on ToolStripItem, so Call finds it on the grid's own mode
                // button and the view goes back to the strip.
                Call(Field<ToolStrip>(grid, "thumbnailToolStrip").Items["thumbnailModeButton"], "OnClick", EventArgs.Empty);
                Application.DoEvents();
                Assert.False(grid.Visible);
                Assert.Equal(2, Field<ListView>(Strip(form), "thumbnailView").Items.Count);
            }, dialog =>
            {
                ZoomViewForm zoom = dialog as ZoomViewForm;
                // Keeps the last size seen, so other windows leave it unchanged.
                shown = zoom == null ? shown : zoom.TargetImage.Size;
                // The key handler returns void, so Call yields null and the comparison is true:
                // the large view is claimed and closed with Escape, while other windows fall
                // through to the default answer.
                return zoom != null && Call(zoom, "ZoomViewForm_PreviewKeyDown", zoom, new PreviewKeyDownEventArgs(Keys.Escape)) == null;
            });
            // The large view shows the second page at its own 50x40 size.
            Assert.Equal(new Size(50, 40), shown);
        }

        [Fact]
        public void Reorder_ByDraggingInTheStripAndTheGrid_MovesThePagesBeforeTheTarget()
        {
            string dir = NewFolder();
            WithMainForm(form =>
            {
                Drop(form, new[] { "a", "b", "c" }.Select(n => Png(dir, n, Color.Gray)).ToArray());
                ImageDatabase db = form.GetDatabase();
                HorizontalListView strip = Strip(form);
                ListView stripList = Field<ListView>(strip, "thumbnailView");
                // DragEventArgs carries screen coordinates, so a point 5 pixels inside the first
                // item is converted to the screen.
                Point target = stripList.PointToScreen(stripList.Items[0].Bounds.Location + new Size(5, 5));
                // The data is the array of dragged indexes; moving index 2 before item 0 turns a,
                // b, c into c, a, b.
                Call(strip, "thumbnailView_DragDrop", stripList, new DragEventArgs(new DataObject(new[] { 2 }), 0, target.X, target.Y, DragDropEffects.Move, DragDropEffects.Move));
                Assert.Equal(new[] { "c", "a", "b" }, Names(db));

                Click(form, "selectAllToolStripMenuItem");
                Assert.Equal(3, strip.SelectedIndexes.Count);
                Click(form, "thumbnailModeButton");
                ThumbnailView grid = Field<ThumbnailView>(form, "thumbnailView1");
                ListView gridList = Field<ListView>(grid, "thumbnailListView");
                target = gridList.PointToScreen(gridList.Items[2].Bounds.Location + new Size(5, 5));
                // In the grid, moving item 0 (c) before item 2 (b) turns c, a, b into a, c, b.
                Call(grid, "thumbnailListView_DragDrop", gridList, new DragEventArgs(new DataObject(new[] { 0 }), 0, target.X, target.Y, DragDropEffects.Move, DragDropEffects.Move));
                Assert.Equal(new[] { "a", "c", "b" }, Names(db));
            });
        }

        [Fact]
        public void SelectAll_InTheStrip_SelectsThePagesOutOfViewToo()
        {
            string dir = NewFolder();
            WithMainForm(form =>
            {
                Drop(form, Enumerable.Range(0, 20).Select(i => Png(dir, "p" + i, Color.Gray)).ToArray());
                HorizontalListView strip = Strip(form);
                // Twenty pages are more than the strip's row shows, so select all must reach pages
                // that have no visible slot.
                Assert.True(Field<int>(strip, "rowVisibleItemCount") < 20, "some pages are out of view");
                Click(form, "selectAllToolStripMenuItem");
                Assert.Equal(Enumerable.Range(0, 20), strip.SelectedIndexes);
                Click(form, "thumbnailModeButton");
                Assert.Equal(Enumerable.Range(0, 20), Field<ThumbnailView>(form, "thumbnailView1").SelectedIndices);

                // Renaming the last page from the left end scrolls it into the last slot.
                Click(form, "thumbnailModeButton");
                strip.SelectItem(19);
                strip.EnterEdit();
                // Editing page 19 scrolls until it fills the last slot: if six fit, the scroll
                // value is 14, and 14 + 6 = 20.
                Assert.Equal(20, Field<ScrollBar>(strip, "hScrollBar1").Value + Field<int>(strip, "rowVisibleItemCount"));
            });
        }

        [Fact]
        public void CopyAndPaste_InsertsACopyAfterTheSelectionWithANewName()
        {
            string dir = NewFolder();
            WithMainForm(form =>
            {
                Drop(form, Png(dir, "a", Color.Red), Png(dir, "b", Color.Blue));
                ImageDatabase db = form.GetDatabase();
                Strip(form).SelectItem(0);
                // The Edit menu offers Paste only once there is something to paste.
                Clipboard.Clear();
                ToolStripMenuItem edit = Field<ToolStripMenuItem>(form, "editToolStripMenuItem");
                // Opening the menu refreshes which commands are enabled, so each check happens
                // with it open.
                edit.ShowDropDown();
                Assert.False(Field<ToolStripItem>(form, "pasteToolStripMenuItem").Enabled);
                edit.HideDropDown();
                Click(form, "copyToolStripMenuItem");
                edit.ShowDropDown();
                Assert.True(Field<ToolStripItem>(form, "pasteToolStripMenuItem").Enabled);
                edit.HideDropDown();
                Click(form, "pasteToolStripMenuItem");
                // The page on the clipboard is a copy, so it outlives the cache the paste purged.
                edit.ShowDropDown();
                edit.HideDropDown();
                Assert.Equal(3, db.ItemCount);
                // The copy goes in after the selected first page, so removing index 1 leaves the
                // original order a, b.
                Assert.Equal(new[] { "a", "b" }, Names(db).Where((n, i) => i != 1));
                Assert.NotEqual("a", Names(db)[1]);
                // The pasted page has the copied red pixels, though it got another name.
                Assert.Equal(Color.Red.ToArgb(), ((Bitmap)db.GetImage(1)).GetPixel(5, 5).ToArgb());
                Assert.Equal(3, Field<ListView>(Strip(form), "thumbnailView").Items.Count);
            });
        }

        [Fact]
        public void Delete_FromMenuToolbarAndContextMenu_RemovesTheSelectedPagesAfterConfirmation()
        {
            string dir = NewFolder();
            WithMainForm(form =>
            {
                // JPEGs, so each page is held in a PNG of its own that deletion must remove.
                Drop(form, new[] { "a", "b", "c", "d" }.Select(n => MakeImage(dir, n + ".jpg", ImageFormat.Jpeg, Color.Gray, 30, 20, 96)).ToArray());
                ImageDatabase db = form.GetDatabase();
                string owned = (string)db.GetImageProperty(0, "FileName");
                HorizontalListView strip = Strip(form);
                strip.SelectItem(0);
                Click(form, "deleteToolStripMenuItem");
                Assert.Equal(new[] { "b", "c", "d" }, Names(db));
                Assert.False(File.Exists(owned), "the page's own PNG goes with it");
                Assert.True(File.Exists(Path.Combine(dir, "a.jpg")), "the user's file stays");
                strip.SelectItem(2);
                // The toolbar removes d, then the context-menu command removes the page selected
                // after that, leaving b; the timer confirms each with OK.
                Click(form, "pageDeleteToolStripButton");
                Call(strip, "deleteImageToolStripMenuItem_Click", strip, EventArgs.Empty);
                Application.DoEvents();
                Assert.Equal(new[] { "b" }, Names(db));
                Assert.Single(Field<ListView>(strip, "thumbnailView").Items.Cast<ListViewItem>());
            });
        }

        [Fact]
        public void Rename_InPlace_SetsTheNameAndRefusesANameInUseOrInvalidCharacters_AlsoWhenEndedWithEnter()
        {
            string dir = NewFolder();
            List<string> dialogs = WithMainForm(form =>
            {
                Drop(form, Png(dir, "a", Color.Red), Png(dir, "b", Color.Blue));
                ImageDatabase db = form.GetDatabase();
                HorizontalListView strip = Strip(form);
                ListView stripList = Field<ListView>(strip, "thumbnailView");
                Call(strip, "thumbnailView_AfterLabelEdit", stripList, new LabelEditEventArgs(0, "beach"));
                // Renaming the second page to a name the first already has is refused, so it stays
                // b.
                Call(strip, "thumbnailView_AfterLabelEdit", stripList, new LabelEditEventArgs(1, "beach"));
                Assert.Equal(new[] { "beach", "b" }, Names(db));
                // Under Mono a label ended with Enter still holds the key's line break.
                LabelEditEventArgs inUse = new LabelEditEventArgs(1, "beach\n"), empty = new LabelEditEventArgs(1, "\n");
                Call(strip, "thumbnailView_AfterLabelEdit", stripList, inUse);
                Call(strip, "thumbnailView_AfterLabelEdit", stripList, empty);
                Call(strip, "thumbnailView_AfterLabelEdit", stripList, new LabelEditEventArgs(0, "Front cover\n"));
                // A refused edit sets CancelEdit, so the list view keeps the old label.
                Assert.True(inUse.CancelEdit && empty.CancelEdit);
                // The trailing line break is dropped before the name is stored.
                Assert.Equal(new[] { "Front cover", "b" }, Names(db));

                Click(form, "thumbnailModeButton");
                ThumbnailView grid = Field<ThumbnailView>(form, "thumbnailView1");
                ListView gridList = Field<ListView>(grid, "thumbnailListView");
                Call(grid, "thumbnailListView_AfterLabelEdit", gridList, new LabelEditEventArgs(1, "hill"));
                // A name with a slash is refused, and the first page keeps "Front cover".
                Call(grid, "thumbnailListView_AfterLabelEdit", gridList, new LabelEditEventArgs(0, "x/y"));
                inUse = new LabelEditEventArgs(0, "hill\n");
                empty = new LabelEditEventArgs(0, "\n");
                Call(grid, "thumbnailListView_AfterLabelEdit", gridList, inUse);
                Call(grid, "thumbnailListView_AfterLabelEdit", gridList, empty);
                Call(grid, "thumbnailListView_AfterLabelEdit", gridList, new LabelEditEventArgs(1, "Back cover\n"));
                Assert.True(inUse.CancelEdit && empty.CancelEdit);
                Assert.Equal(new[] { "Front cover", "Back cover" }, Names(db));
            });
            // Only windows with recorded text are counted; entries from windows without string
            // fields are empty and left out.
            Assert.Equal(4, dialogs.Count(d => d.Length > 0));
        }

        [Fact]
        public void Png_WrittenAndReadBack_KeepsSizePixelsAndDpi_AndAFileWithoutDpiReadsAsDefault()
        {
            string file = Path.Combine(NewFolder(), "p.png");
            Random random = new Random(4);
            // The fixed seed makes the random data the same on each run: 13 lines of 51 bytes,
            // three bytes for each of 17 pixels.
            byte[][] lines = Enumerable.Range(0, 13).Select(y => Enumerable.Range(0, 51).Select(x => (byte)random.Next(256)).ToArray()).ToArray();
            using (PngWriter writer = new PngWriter())
            {
                // Width 17, height 13, 300 dpi, 24bpp, no palette.
                writer.OpenStream(file, 17, 13, 300, PixelFormat.Format24bppRgb, null);
                foreach (byte[] line in lines)
                {
                    writer.WriteLine(line);
                }
            }
            using (PngReader reader = new PngReader())
            using (Bitmap gdi = new Bitmap(file))
            {
                Assert.True(reader.Open(file));
                Assert.Equal(new Size(17, 13), new Size(reader.Width, reader.Height));
                Assert.Equal(300f, reader.Dpi);
                byte[] read = new byte[17 * 3];
                for (int y = 0; y < 13; y++)
                {
                    Assert.True(reader.ReadLine(read));
                    // Each line read back equals the bytes written.
                    Assert.Equal(lines[y], read);
                    // B, G, R in the lines is R, G, B in the file.
                    Assert.Equal(Color.FromArgb(lines[y][2], lines[y][1], lines[y][0]).ToArgb(), gdi.GetPixel(0, y).ToArgb());
                }
                // After the last line ReadLine returns false.
                Assert.False(reader.ReadLine(read));
            }

            // A PNG that System.Drawing wrote (filtered lines, no pHYs) reads pixel for pixel.
            string plain = MakeImage(Path.GetDirectoryName(file), "plain.png", ImageFormat.Png, Color.Orange, 9, 7, 300);
            using (PngReader reader = new PngReader())
            using (Bitmap decoded = (Bitmap)(reader.Open(plain) ? reader.CreateBitmap(100) : null))
            {
                // The System.Drawing file was saved at 300 dpi, yet the reader reports its
                // default.
                Assert.Equal(PngReader.DefaultDpi, reader.Dpi);
                Assert.Equal(Color.Orange.ToArgb(), decoded.GetPixel(8, 6).ToArgb());
            }

            // 16bpp RGB 565 lines, two bytes a pixel, are written as R, G, B.
            string rgb565 = Path.Combine(Path.GetDirectoryName(file), "565.png");
            // Eleven 2-byte pixels are 22 bytes, padded to a multiple of four, giving a stride of
            // 24.
            using (IImageWriter writer = new PngFileWriterFactory().CreateFileWriter(rgb565, 11, 1, PixelFormat.Format16bppRgb565, 96, 96, null))
            {
                Assert.Equal(24, writer.Stride);
                // Twelve pairs fill the whole 24-byte stride; 0x1F, 0xF8 read little-endian is
                // 0xF81F, red 31, green 0 and blue 31, so every pixel is full red and blue.
                writer.WriteLine(Enumerable.Repeat(new byte[] { 0x1F, 0xF8 }, 12).SelectMany(b => b).ToArray());
            }
            using (Bitmap decoded = new Bitmap(rgb565))
            {
                Assert.Equal(Color.FromArgb(255, 0, 255).ToArgb(), decoded.GetPixel(10, 0).ToArgb());
            }
        }

        /// <summary>
        /// Sets up the screen manager from a 1x1 bitmap's Graphics, then a database that makes both
        /// images and readers through the PNG reader factory.
        /// </summary>
        static ImageDatabase NewDatabase()
        {
            using (Bitmap screen = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(screen))
            {
                MainForm.ScreenManager.Create(g);
            }
            ImageDatabase db = new ImageDatabase();
            db.SetImageFactory(new MainForm.PngReaderFactory());
            db.SetReaderFactory(new MainForm.PngReaderFactory());
            return db;
        }

        [Fact]
        public void Database_InsertMoveRemove_PlaceItemsAtTheAnchorAndDeleteOnlyTheFilesItOwns()
        {
            string dir = NewFolder();
            string user = Png(dir, "user", Color.Red);
            string[] temp = Enumerable.Range(0, 3).Select(i => Png(dir, "t" + i, Color.Blue)).ToArray();
            ImageDatabase db = NewDatabase();
            // The index is the anchor the new item follows, -1 meaning the front: user gives
            // [user], t0 at -1 gives [t0, user], t1 after item 0 gives [t0, t1, user].
            db.InsertImage(-1, user, false);
            db.InsertImage(-1, temp[0], true);
            db.InsertImage(0, temp[1], true);
            Func<string[]> files = () => db.GetFiles().Select(Path.GetFileNameWithoutExtension).ToArray();
            Assert.Equal(new[] { "t0", "t1", "user" }, files());

            Guid user_ = (Guid)db.GetImageProperty(2, "Id");
            // With false the item moves before the target index and the new index comes back: user
            // goes to 0, giving [user, t0, t1].
            Assert.Equal(0, db.MoveImage(0, user_, false));
            Assert.Equal(new[] { "user", "t0", "t1" }, files());
            // With true it goes after index 2, back to [t0, t1, user].
            Assert.Equal(2, db.MoveImage(2, user_, true));
            Assert.Equal(new[] { "t0", "t1", "user" }, files());
            // When the item already sits there, the call returns -1.
            Assert.Equal(-1, db.MoveImage(2, user_, true));

            // Replacing t1 with t2, both owned, deletes t1's file.
            db.SetImage((Guid)db.GetImageProperty(1, "Id"), temp[2], true);
            Assert.False(File.Exists(temp[1]), "a replaced file of its own is deleted");
            db.RemoveAt(2);
            Assert.True(File.Exists(user), "a user's file is never deleted");
            db.RemoveAt(0);
            Assert.False(File.Exists(temp[0]));
            // A second Dispose does not throw; disposing deletes the owned t2 still held.
            db.Dispose();
            db.Dispose();
            Assert.False(File.Exists(temp[2]));
            // Any insert after disposal throws ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => db.InsertImage(-1, user, false));
        }

        [Fact]
        public void Loader_SplitsAMultiPageTiff_KeepsDpi_ListsFailures_AndOwnsScannedFiles()
        {
            string dir = NewFolder();
            string bad = Path.Combine(dir, "bad.jpg");
            File.WriteAllText(bad, "no image");
            string scanned = MakeImage(dir, "scan.bmp", ImageFormat.Bmp, Color.Green, 30, 20, 96);
            ImageDatabase db = NewDatabase();
            NameList names = new NameList();

            FileLoadParam param = new FileLoadParam { Files = new[] { MakeTwoPageTiff(dir), bad }, IsTemporary = false };
            DoWorkEventArgs e = new DoWorkEventArgs(param);
            // Runs the loader synchronously with no worker; the outcome is left in e.Result.
            new ImageLoader(db, names).LoadImages(param, null, e);
            FileLoadCompletionParam result = (FileLoadCompletionParam)e.Result;
            // Only the file that is no image is listed; the TIFF still gives two pages.
            Assert.Equal(new[] { bad }, result.ErrorFiles);
            Assert.Equal(2, db.ItemCount);
            Assert.Equal(new Size(20, 50), db.GetImageSize(1));
            Assert.Equal(200f, db.GetResolutionY(1));
            Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)db.GetImage(1)).GetPixel(3, 3).ToArgb());
            // The name provider is asked once for each TIFF page with the same base name.
            Assert.Equal(new[] { "two", "two" }, names.Asked);

            // Scanned files are temporary and go in at position 1, so the scan takes index 1.
            param = new FileLoadParam { Files = new[] { scanned }, IsTemporary = true, Operation = FileLoadOperation.Insert, InsertPosition = 1 };
            e = new DoWorkEventArgs(param);
            new ImageLoader(db, names).LoadImages(param, null, e);
            Assert.Empty(((FileLoadCompletionParam)e.Result).ErrorFiles);
            Assert.Equal(new Size(30, 20), db.GetImageSize(1));
            // A temporary file is removed once loaded, as the database holds its own copy.
            Assert.False(File.Exists(scanned), "a scanned file belongs to the program");
            db.Dispose();
        }

        /// <summary>
        /// Records each base name asked for and returns it unchanged, so the loader test can see
        /// how many pages asked for a name.
        /// </summary>
        class NameList : IImageNameProvider
        {
            public readonly List<string> Asked = new List<string>();

            public string Create(string baseName)
            {
                Asked.Add(baseName);
                return baseName;
            }

            public string CreateNew(FileNamingScheme scheme) { return string.Empty; }
        }
    }
}
