/*
 * Tests saving pages through FileEncodeManager and through MainForm's menus. In-memory PageReader
 * pages feed the encoder, and each test reads the written files back with System.Drawing, LibTiff
 * or raw bytes to check names, sizes, resolution and pixels. The UI tests run inside
 * WithDataFolderPressingOk, which points XDG_CONFIG_HOME at a fresh temp folder and clicks OK in
 * modal dialogs from a timer, so menu commands that open dialogs return. Each test writes into its
 * own GUID-named temp folder, and the environment variables that tests change are restored in
 * finally blocks.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using BitMiracle.LibTiff.Classic;
using DocumentCaptureCore;
using Mivolix.Imaging.IO;
using Xunit;

namespace DocumentCapture.Tests
{
    /// <summary>
    /// Saving pages to a folder in each format, the existing-name prompt, the naming scheme and
    /// batch rename.
    /// </summary>
    public class SaveTests
    {
        /// <summary>
        /// A page held in memory: top-down 24bpp B,G,R lines and its DPI.
        /// </summary>
        class PageReader : IImageReader
        {
            /// <summary>
            /// Backing image filled once in the constructor; ReadLine copies it out row by row and
            /// Dispose releases it.
            /// </summary>
            readonly Bitmap bitmap;
            /// <summary>
            /// Index of the next row ReadLine returns, counted from the top; SeekToBegin sets it
            /// back to 0 so the same page can be read again.
            /// </summary>
            int line;

            public PageReader(int width, int height, int dpiX, int dpiY, Color color)
            {
                bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                bitmap.SetResolution(dpiX, dpiY);
                // Color.Empty skips the fill, which lets a test build a page where only the
                // dimensions matter, such as the 70000-pixel-wide JPEG case.
                if (!color.IsEmpty)
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.Clear(color);
                    }
                }
            }

            public int Width { get { return bitmap.Width; } }
            public int Height { get { return bitmap.Height; } }
            public int HorizontalResolution { get { return (int)bitmap.HorizontalResolution; } }
            public int VerticalResolution { get { return (int)bitmap.VerticalResolution; } }
            public PixelFormat PixelFormat { get { return PixelFormat.Format24bppRgb; } }
            public Color[] Palette { get { return new Color[0]; } }
            /// <summary>
            /// Rows are packed with no padding, so a 40-pixel-wide page has a stride of 120 bytes,
            /// matching what ReadLine fills.
            /// </summary>
            public int Stride { get { return Width * 3; } }
            public string FileName { get { return string.Empty; } }

            /// <summary>
            /// Fills the first Width*3 bytes of the buffer with the current row in B,G,R order,
            /// then moves on one row and reports success.
            /// </summary>
            public bool ReadLine(byte[] buffer)
            {
                for (int x = 0; x < Width; x++)
                {
                    Color c = bitmap.GetPixel(x, line);
                    buffer[x * 3] = c.B;
                    buffer[x * 3 + 1] = c.G;
                    buffer[x * 3 + 2] = c.R;
                }
                line++;
                return true;
            }

            public void SeekToBegin() { line = 0; }
            public Bitmap CreateBitmap() { return (Bitmap)bitmap.Clone(); }
            public object GetProperty(string keyword) { return null; }
            public void Dispose() { bitmap.Dispose(); }
        }

        static string NewFolder()
        {
            // A new GUID per call keeps every test's output apart, so Directory.GetFiles sees only
            // that test's files.
            string folder = Path.Combine(Path.GetTempPath(), "savetest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Two pages (40x30 red at 200 dpi, 20x10 blue at 300 dpi) saved as "page_01", ...
        /// </summary>
        static FileEncodeManager SavePages(SaveFormat format, string folder, FileNameRequiredDelegate prompt)
        {
            // The PNG writer factory is set on a shared singleton before any save, so PNG output
            // and the PDF pages built from PNG data have a writer to use.
            PngFactoryManager.Instance.Factory = new PngFileWriterFactory();
            FileNamingScheme scheme = new FileNamingScheme();
            // The fixed "page" item followed by a 2-digit counter starting at 1 gives the names
            // page_01 and page_02 that the tests expect.
            scheme.Add(new FixedStringCharacterNamingItem("page", false));
            scheme.Add(new CounterCharacterNamingItem(2, 1));
            FileEncodeManager encoder = new FileEncodeManager(scheme);
            encoder.AddSourceFile(new PageReader(40, 30, 200, 200, Color.Red));
            encoder.AddSourceFile(new PageReader(20, 10, 300, 300, Color.Blue));
            SaveSetting setting = new SaveSetting { Format = format, TargetFolderIndex = TargetFolderIndex.UserDefined, TargetFolder = folder };
            // A null prompt means no answer is available when a target name already exists; the
            // tests that pass null write into empty folders.
            encoder.Save(setting, prompt);
            return encoder;
        }

        [Theory]
        [InlineData(SaveFormat.Bmp, ".bmp")]
        [InlineData(SaveFormat.Jpeg, ".jpg")]
        [InlineData(SaveFormat.Tiff, ".tif")]
        [InlineData(SaveFormat.Png, ".png")]
        public void Save_SinglePageFormat_WritesOneFilePerPageWithSizeDpiAndPixels(SaveFormat format, string extension)
        {
            string folder = NewFolder();
            string[] files = SavePages(format, folder, null).ResultFiles.ToArray();

            // Output follows page order and gets the extension of the chosen format.
            Assert.Equal(new[] { "page_01" + extension, "page_02" + extension }, files.Select(Path.GetFileName));
            // Comparing with the sorted folder listing also proves the save wrote no extra or
            // temporary files.
            Assert.Equal(files, Directory.GetFiles(folder).OrderBy(f => f));
            using (Bitmap second = new Bitmap(files[1]))
            {
                Assert.Equal(new Size(20, 10), second.Size);
                Color c = second.GetPixel(5, 5);
                // A loose range rather than an exact blue, so lossy JPEG output still passes.
                Assert.True(c.B > 240 && c.R < 16 && c.G < 16);
                if (format == SaveFormat.Bmp)
                {
                    // libgdiplus reads no BMP resolution: pixels per metre straight from the header.
                    byte[] header = File.ReadAllBytes(files[1]);
                    // Offsets 38 and 42 are the X and Y pixels-per-metre fields of a
                    // BITMAPINFOHEADER after the 14-byte file header; 300 dpi / 0.0254 metres per
                    // inch ≈ 11811.
                    Assert.Equal(11811, BitConverter.ToInt32(header, 38));
                    Assert.Equal(11811, BitConverter.ToInt32(header, 42));
                }
                else
                {
                    // The 0 sets decimal-place precision, so a stored 299.9 or 300.1 still counts
                    // as 300.
                    Assert.Equal(300, second.HorizontalResolution, 0);
                    Assert.Equal(300, second.VerticalResolution, 0);
                }
            }
        }

        [Fact]
        public void Save_MultiTiff_WritesOneFileWithEveryPage()
        {
            // MultiTiff writes all pages to one file named from the first page, so only
            // page_01.tif exists.
            string[] files = SavePages(SaveFormat.MultiTiff, NewFolder(), null).ResultFiles.ToArray();

            Assert.Equal("page_01.tif", Path.GetFileName(Assert.Single(files)));
            using (Tiff tiff = Tiff.Open(files[0], "r"))
            {
                Assert.Equal(2, tiff.NumberOfDirectories());
                // Directories are zero-based, so 1 selects the second page, the 20x10 one at 300
                // dpi.
                tiff.SetDirectory(1);
                Assert.Equal(20, tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt());
                Assert.Equal(10, tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt());
                Assert.Equal(300f, tiff.GetField(TiffTag.XRESOLUTION)[0].ToFloat());
                Assert.Equal(300f, tiff.GetField(TiffTag.YRESOLUTION)[0].ToFloat());
            }
        }

        [Fact]
        public void Save_MultiPng_WritesOnePdfWithAnImagePagePerPageSizedByDpi()
        {
            // MultiPng produces a single PDF named after the first page, with one image per page.
            string[] files = SavePages(SaveFormat.MultiPng, NewFolder(), null).ResultFiles.ToArray();

            Assert.Equal("page_01.pdf", Path.GetFileName(Assert.Single(files)));
            string pdf = Encoding.ASCII.GetString(File.ReadAllBytes(files[0]));
            Assert.StartsWith("%PDF-1.4", pdf);
            // The page tree must list two page objects with a count of 2, one per source page.
            Assert.Contains("/Type /Pages /Kids [3 0 R 6 0 R ] /Count 2", pdf);
            // 40x30 pixels at 200 dpi are 14.4x10.8 points; 20x10 at 300 dpi are 4.8x2.4.
            Assert.Contains("/MediaBox [0 0 14.4 10.8]", pdf);
            Assert.Contains("/MediaBox [0 0 4.8 2.4]", pdf);
            // The second page's image keeps its pixel size of 20x10 even though its MediaBox is
            // given in points.
            Assert.Contains("/Width 20 /Height 10 /ColorSpace /DeviceRGB", pdf);
            Assert.EndsWith("%%EOF\n", pdf);
        }

        [Theory]
        [InlineData(FileNameCreationMode.New, "page_01 (2).jpg")]
        [InlineData(FileNameCreationMode.Overwrite, "page_01.jpg")]
        [InlineData(FileNameCreationMode.Cancel, null)]
        public void Save_ExistingName_FollowsThePromptAnswer(FileNameCreationMode answer, string written)
        {
            string folder = NewFolder();
            string existing = Path.Combine(folder, "page_01.jpg");
            File.WriteAllText(existing, "old");
            // Counts prompt calls; only page_01.jpg exists beforehand, so the prompt should be
            // asked once and never for page_02.
            int prompts = 0;
            FileNameRequiredDelegate prompt = () => { prompts++; return answer; };

            if (answer == FileNameCreationMode.Cancel)
            {
                // Cancel ends the save with an IOException before anything is written: the old
                // file keeps its text and is still the only file.
                Assert.Throws<IOException>(() => SavePages(SaveFormat.Jpeg, folder, prompt));
                Assert.Equal("old", File.ReadAllText(existing));
                Assert.Single(Directory.GetFiles(folder));
            }
            else
            {
                string[] files = SavePages(SaveFormat.Jpeg, folder, prompt).ResultFiles.ToArray();
                Assert.Equal(new[] { written, "page_02.jpg" }, files.Select(Path.GetFileName));
                // "New" writes beside the old file and "Overwrite" replaces it; either way the
                // first result is freshly encoded, not the text "old".
                Assert.NotEqual("old", File.ReadAllText(files[0]));
            }
            Assert.Equal(1, prompts);
        }

        [Fact]
        public void Save_ImageTheFormatCannotHold_ReportsFormatError_AndAFolderThatCannotBeUsedAnIoError()
        {
            PngFactoryManager.Instance.Factory = new PngFileWriterFactory();
            // An empty naming scheme is enough here because the save fails before a name matters.
            FileEncodeManager encoder = new FileEncodeManager(new FileNamingScheme());
            // JPEG holds at most 65500 pixels a side.
            encoder.AddSourceFile(new PageReader(70000, 1, 96, 96, Color.Empty));
            SaveSetting setting = new SaveSetting { Format = SaveFormat.Jpeg, TargetFolderIndex = TargetFolderIndex.Other, TargetFolder = NewFolder() };

            // The exception's Source tells a format limit apart from a folder problem.
            IOException error = Assert.Throws<IOException>(() => encoder.Save(setting, null));
            Assert.Equal("Format Error", error.Source);
            // "Other" with an empty folder: SaveProc shows the unknown-error message.
            error = Assert.Throws<IOException>(() => SavePages(SaveFormat.Png, string.Empty, null));
            Assert.NotEqual("Format Error", error.Source);
        }

        [Fact]
        public void NamingScheme_SavedAndLoaded_KeepsItemsAndCounter()
        {
            FileNamingScheme scheme = new FileNamingScheme();
            // The true flag makes "scans" a folder part: ToString puts a directory separator after
            // it instead of an underscore.
            scheme.Add(new FixedStringCharacterNamingItem("scans", true));
            scheme.Add(new FixedStringCharacterNamingItem("doc", false));
            // "'x'" is a quoted literal in a .NET date format, so the item prints x whatever the
            // date.
            scheme.Add(new DateTimeCharacterNamingItem(DateTime.Now, "'x'"));
            CounterCharacterNamingItem counter = new CounterCharacterNamingItem(3, 5);
            scheme.Add(counter);
            // Counter is moved off its start of 5 to prove the current value, not only the start,
            // survives Save and Load.
            counter.Counter = 7;
            string file = Path.Combine(NewFolder(), "name.ini");

            scheme.Save(file);
            FileNamingScheme loaded = new FileNamingScheme();
            loaded.Load(file);

            string expected = "scans" + Path.DirectorySeparatorChar + "doc_x_007";
            Assert.Equal(expected, scheme.ToString());
            Assert.Equal(expected, loaded.ToString());
            // A page index counts from the counter's start; a copy counts on its own.
            FileNamingScheme copy = new FileNamingScheme(loaded);
            // Page index 2 counts from the start 5 to give 7, padded to 3 digits as 007; index 0
            // gives the start, 005.
            copy.SetPageIndex(2);
            Assert.EndsWith("doc_x_007", copy.ToString());
            copy.SetPageIndex(0);
            Assert.EndsWith("doc_x_005", copy.ToString());
            // Changing the copy's page index leaves the loaded scheme at 007, so the copy holds
            // its own counter.
            Assert.EndsWith("doc_x_007", loaded.ToString());
        }
            /// <summary>
        /// Runs the body with the data folder (XDG_CONFIG_HOME under Mono) pointed at a new folder,
        /// with the stand-in scanner, pressing OK (or the first button giving OK) in every modal
        /// window that opens.
        /// </summary>
        static void WithDataFolderPressingOk(Action<string> body, Action<Form> prepare = null)
        {
            // Kept so the finally block can put the variable back for later tests.
            string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            string root = NewFolder();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
            ScanTests.UseStandInScanner();
            // A Windows Forms timer ticks on the UI thread's message loop, so it keeps firing
            // while a modal dialog runs its own loop inside a menu handler.
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += delegate
                {
                    // The list is copied first because clicking OK closes the dialog and changes
                    // Application.OpenForms during the loop.
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray())
                    {
                        if (prepare != null)
                        {
                            // Runs before OK is pressed so a test can change a dialog's values
                            // that OK then applies.
                            prepare(dialog);
                        }
                        // Matches by DialogResult or by text, so dialogs whose OK button has no
                        // DialogResult set still close.
                        Button ok = dialog.Controls.OfType<Button>().FirstOrDefault(b => b.DialogResult == DialogResult.OK || b.Text == "OK");
                        if (ok != null)
                        {
                            ok.PerformClick();
                        }
                    }
                };
                timer.Start();
                try
                {
                    // The program's data folder lies under the redirected root as "Document
                    // Capture"; the body writes settings there or checks files the program saved
                    // there.
                    body(Path.Combine(root, "Document Capture"));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
                    // Settings are reloaded after the variable is restored, so later code does not
                    // keep settings read from the temp folder.
                    AppGlobalSettings.LoadFromXmlFile();
                }
            }
        }

        /// <summary>
        /// Adds one 30x20 page at 150 dpi per name, as the program keeps them (a PNG per page).
        /// </summary>
        static void AddPages(MainForm form, params string[] names)
        {
            ImageDatabase database = form.GetDatabase();
            foreach (string name in names)
            {
                // Each page is written as a real PNG file, since the database takes pages by file
                // path.
                string file = ProjectUtility.GetTempFileName(".png");
                using (PageReader page = new PageReader(30, 20, 150, 150, Color.Green))
                using (IImageWriter writer = new PngFileWriterFactory().CreateFileWriter(file, 30, 20, page.PixelFormat, 150, 150, page.Palette))
                {
                    // One 30-pixel row of 3-byte pixels; the loop copies all 20 rows, and the
                    // using blocks close the writer before the file is inserted.
                    byte[] line = new byte[30 * 3];
                    for (int y = 0; y < 20; y++)
                    {
                        page.ReadLine(line);
                        writer.WriteLine(line);
                    }
                }
                // After inserting, the item at the last index gets its display name, which SaveAs
                // and batch rename then use.
                database.InsertImage(database.ItemCount - 1, file, true);
                database.SetImageProperty(database.ItemCount - 1, "DisplayName", name);
            }
        }

        static ToolStripItem MenuItem(MainForm form, string name)
        {
            // Reads a private field of MainForm by reflection; a wrong name makes GetField return
            // null and GetValue then throws.
            return (ToolStripItem)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void SaveAs_FromTheMenu_WritesEveryPageAndAsksAtAnExistingName()
        {
            WithDataFolderPressingOk(dataDir =>
            {
                string folder = NewFolder();
                // The save settings are written before MainForm is created, so the menu command
                // saves as MultiTiff into this test's folder.
                Directory.CreateDirectory(Path.Combine(dataDir, "settings"));
                new SaveSetting { Format = SaveFormat.MultiTiff, TargetFolderIndex = TargetFolderIndex.UserDefined, TargetFolder = folder }
                    .Save(Path.Combine(dataDir, "settings", "defaultSave.ini"));
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    AddPages(form, "beach", "hill");
                    // The first save names the file from the first page, "beach", and holds both
                    // pages in it.
                    MenuItem(form, "saveAsToolStripMenuItem").PerformClick();
                    // The second save meets beach.tif; the prompt's first button asks for a new name.
                    MenuItem(form, "saveAsToolStripMenuItem").PerformClick();
                    form.Close();
                }
                // Exactly two files: the original and the new-name copy from the second save.
                Assert.Equal(new[] { "beach (2).tif", "beach.tif" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
                using (Tiff tiff = Tiff.Open(Path.Combine(folder, "beach.tif"), "r"))
                {
                    Assert.Equal(2, tiff.NumberOfDirectories());
                    Assert.Equal(30, tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt());
                    // The page's 150 dpi from AddPages has to survive from the PNG through to the
                    // TIFF.
                    Assert.Equal(150f, tiff.GetField(TiffTag.XRESOLUTION)[0].ToFloat());
                }
            });
        }

        [Fact]
        public void BatchRename_FromTheMenu_NamesEveryPageFromTheSchemeWithItsCounter()
        {
            WithDataFolderPressingOk(dataDir =>
            {
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    AddPages(form, "a", "b", "c");
                    // With a fresh data folder, batch rename uses the default scheme: "img",
                    // today's date, then a 3-digit counter from 1.
                    MenuItem(form, "batchRenameToolStripMenuItem").PerformClick();
                    ImageDatabase database = form.GetDatabase();
                    string today = DateTime.Now.ToString(ProjectUtility.GetDefaultDateFormat());
                    for (int i = 0; i < 3; i++)
                    {
                        // "_00" plus i+1 gives 001 to 003, which holds only while fewer than ten
                        // pages are checked.
                        Assert.Equal("img_" + today + "_00" + (i + 1), database.GetImageProperty(i, "DisplayName"));
                    }
                    form.Close();
                }
            });
        }
            [Fact]
        public void DefaultScheme_SetInOptions_IsKeptAcrossStartsAndNamesScannedPages()
        {
            string feeder = NewFolder();
            string oldFeeder = Environment.GetEnvironmentVariable(DeviceRunner.FeederVariable);
            // The scanner reads its pages from this folder, so files saved here below become
            // scanned pages.
            Environment.SetEnvironmentVariable(DeviceRunner.FeederVariable, feeder);
            FileNamingScheme trip = new FileNamingScheme();
            trip.Add(new FixedStringCharacterNamingItem("trip", false));
            trip.Add(new CounterCharacterNamingItem(2, 1));
            try
            {
                WithDataFolderPressingOk(dataDir =>
                {
                    using (MainForm form = new MainForm())
                    {
                        form.Show();
                        // Opening options raises FileNameOptionDialogForm; the prepare callback
                        // puts the "trip" scheme in it before OK saves it as the default.
                        MenuItem(form, "applicationOptionToolStripMenuItem").PerformClick();
                        form.Close();
                    }
                    // The scheme must be written to disk before the second MainForm starts, which
                    // shows it carries across program starts.
                    Assert.True(File.Exists(Path.Combine(dataDir, "defaultNameSetting.ini")));
                    using (MainForm form = new MainForm())
                    {
                        form.Show();
                        for (int i = 0; i < 2; i++)
                        {
                            using (Bitmap page = new Bitmap(20, 10))
                            {
                                page.Save(Path.Combine(feeder, "p" + i + ".png"), ImageFormat.Png);
                            }
                        }
                        MenuItem(form, "scanToolStripButton").PerformClick();
                        ImageDatabase database = form.GetDatabase();
                        // Scanning completes through the message loop, so events are pumped until
                        // both pages arrive or 20 seconds pass.
                        for (DateTime end = DateTime.Now.AddSeconds(20); database.ItemCount < 2 && DateTime.Now < end; )
                        {
                            Application.DoEvents();
                        }
                        // One more pump lets queued messages be handled before the names are read.
                        Application.DoEvents();
                        Assert.Equal("trip_01", database.GetImageProperty(0, "DisplayName"));
                        Assert.Equal("trip_02", database.GetImageProperty(1, "DisplayName"));
                        // Clears the private unsaved-changes flag so Close runs with the form
                        // treated as unmodified.
                        typeof(MainForm).GetField("isDirty", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, false);
                        form.Close();
                    }
                }, dialog =>
                {
                    if (dialog is FileNameOptionDialogForm)
                    {
                        ((FileNameOptionDialogForm)dialog).NameScheme = trip;
                    }
                });
            }
            finally
            {
                // Restored even when an assertion fails, so later tests do not scan from this
                // folder.
                Environment.SetEnvironmentVariable(DeviceRunner.FeederVariable, oldFeeder);
            }
        }
    }
}
