/*
 * Tests MainForm start-up, the persistence of AppGlobalSettings in AppGlobalSettings.xml, and
 * IniDocument reading and writing. WithEmptyDataFolder gives each settings test a fresh
 * XDG_CONFIG_HOME, then restores it and reloads the settings. Start clears DeviceManager's private
 * static isInitialized flag so that each start enumerates the scanners into the current folder,
 * and it answers any device selector by picking its first list entry. Controls are found by name
 * through Controls.Find, and private menu items through reflection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DocumentCapture;
using Xunit;

namespace DocumentCapture.Tests
{
    /// <summary>
    /// Start of the main window, settings kept across starts, and INI files.
    /// </summary>
    public class ShellTests
    {
        /// <summary>
        /// Runs the body with the user's data folder (XDG_CONFIG_HOME under Mono) pointed at a new
        /// empty folder; hands it the program's data folder.
        /// </summary>
        static void WithEmptyDataFolder(Action<string> body)
        {
            string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            string root = Path.Combine(Path.GetTempPath(), "shelltest-" + Guid.NewGuid().ToString("N"));
            // Only root is created. The "Document Capture" folder under it is left for the program
            // to make, and tests look there for AppGlobalSettings.xml.
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
            try
            {
                body(Path.Combine(root, "Document Capture"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
                // Restoring the variable alone would leave the test's settings in
                // AppGlobalSettings.Instance; reloading reads the restored folder's file.
                AppGlobalSettings.LoadFromXmlFile();
                try { Directory.Delete(root, true); } catch (IOException) { }
            }
        }

        /// <summary>
        /// Creates and shows the main window as Program does, choosing the first scanner whenever
        /// the device selector shows; gives the number of selectors answered.
        /// </summary>
        static MainForm Start(out int selectorsShown)
        {
            int shown = 0;
            MainForm form;
            // As in a new process, the scanners are enumerated again into the current data folder.
            typeof(DeviceManager).GetField("isInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // The timer is disposed as soon as the constructor returns, so only selectors shown
            // during construction are answered.
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += delegate
                {
                    foreach (Form dialog in Application.OpenForms)
                    {
                        if (dialog is DeviceSelectorForm && dialog.Visible)
                        {
                            shown++;
                            // Selecting index 0 enables the OK button before it is clicked; an
                            // empty list makes this line throw.
                            Find<ListBox>(dialog, "deviceListBox").SelectedIndex = 0;
                            Find<Button>(dialog, "okButton").PerformClick();
                            break;
                        }
                    }
                };
                timer.Start();
                form = new MainForm();
            }
            // A child control's Visible reads false while its parent form is hidden, so the form
            // is shown and its pending messages are pumped before any assertion reads Visible.
            form.Show();
            Application.DoEvents();
            selectorsShown = shown;
            return form;
        }

        static T Find<T>(Control form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        static ToolStripItem Item(MainForm form, string name)
        {
            return (ToolStripItem)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void Start_OnEmptyDataFolder_ShowsToolbarsAndStatusBarAndSavesSettingsAtClose()
        {
            WithEmptyDataFolder(dataDir =>
            {
                int selectors;
                using (MainForm form = Start(out selectors))
                {
                    // An empty data folder has no remembered scanner, so exactly one selector is
                    // expected.
                    Assert.Equal(1, selectors);
                    Assert.True(Find<ToolStrip>(form, "menuStrip1").Visible);
                    Assert.True(Find<ToolStrip>(form, "scanToolStrip").Visible);
                    Assert.True(Find<ToolStrip>(form, "editToolStrip").Visible);
                    Assert.True(Find<StatusStrip>(form, "statusStrip1").Visible);
                    // The thumbnail view starts hidden; the next test switches it on and checks
                    // that this survives a restart.
                    Assert.False(Find<Control>(form, "thumbnailView1").Visible);
                    form.Close();
                }
                Assert.True(File.Exists(Path.Combine(dataDir, "AppGlobalSettings.xml")));
            });
        }

        [Fact]
        public void Settings_WrittenAtClose_AreReadBackAtNextStart()
        {
            WithEmptyDataFolder(dataDir =>
            {
                int selectors;
                using (MainForm form = Start(out selectors))
                {
                    form.Size = new System.Drawing.Size(720, 530);
                    Item(form, "showImageToolbarToolStripMenuItem").PerformClick();
                    Item(form, "thumbnailModeButton").PerformClick();
                    // A new ActionOptions entry. All three of its fields must survive the save at
                    // close and the load at the next start.
                    AppGlobalSettings.Instance.ActionOptions["type"] = new ActionOption { LastSelectedId = "preset", Visible = false, OrderHint = 3 };
                    form.Close();
                }

                using (MainForm form = Start(out selectors))
                {
                    // The scanner chosen at the first start is remembered, so no selector is
                    // shown.
                    Assert.Equal(0, selectors);
                    Assert.Equal(720, form.Width);
                    Assert.Equal(530, form.Height);
                    Assert.False(((ToolStripMenuItem)Item(form, "showImageToolbarToolStripMenuItem")).Checked);
                    // The scan toolbar item was not touched and stays checked, while the image
                    // toolbar item toggled above stays unchecked.
                    Assert.True(((ToolStripMenuItem)Item(form, "showScanToolStripMenuItem")).Checked);
                    Assert.True(Find<Control>(form, "thumbnailView1").Visible);
                    ActionOption option = AppGlobalSettings.Instance.ActionOptions["type"];
                    Assert.Equal("preset", option.LastSelectedId);
                    Assert.False(option.Visible);
                    Assert.Equal(3, option.OrderHint);
                    form.Close();
                }
            });
        }

        [Fact]
        public void Settings_UnreadableFile_GivesDefaults()
        {
            WithEmptyDataFolder(dataDir =>
            {
                Directory.CreateDirectory(dataDir);
                // A truncated document. Loading it must not throw and must leave the defaults
                // below: toolbars visible, width 0, no action options.
                File.WriteAllText(Path.Combine(dataDir, "AppGlobalSettings.xml"), "<AppGlobalSettings><WindowWidth>x");
                AppGlobalSettings.LoadFromXmlFile();
                Assert.True(AppGlobalSettings.Instance.ScanToolbarVisible);
                Assert.True(AppGlobalSettings.Instance.StatusBarVisible);
                Assert.Equal(0, AppGlobalSettings.Instance.WindowWidth);
                Assert.Empty(AppGlobalSettings.Instance.ActionOptions);
            });
        }

        [Fact]
        public void IniDocument_MissingFileAndKey_GiveDefaults()
        {
            IniDocument doc = new IniDocument();
            // The file name is a new GUID, so the file does not exist; Load must accept that.
            doc.Load(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini"));
            Assert.Equal(-1, doc.GetValueAsInt("General", "CreateLocalCopy", -1));
            Assert.Equal("none", doc.GetValueAsString("General", "name0", "none"));
            Assert.Empty(doc.GetSectionKeys("General"));

            // Setting one key leaves other keys of the section, and the same key in other
            // sections, at their defaults.
            doc.SetValueAsInt("General", "Count", 2);
            Assert.Equal(5, doc.GetValueAsInt("General", "Other", 5));
            Assert.Equal(5, doc.GetValueAsInt("Other", "Count", 5));
        }

        [Fact]
        public void IniDocument_Save_KeepsOtherSectionsAndKeys()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");
            try
            {
                // The content has a comment line, a blank line, spaces around "=", and a key named
                // only by digits.
                File.WriteAllText(file, "; comment\r\n[Model001A]\r\nFirstRun=0\r\n\r\n[DCEX.Scanner]\r\nHasDCU = 1\r\n10=2\r\n");
                IniDocument doc = new IniDocument();
                doc.Load(file);
                // The section is named in lower case, yet the existing "DCEX.Scanner" section is
                // updated, as the read-back below shows.
                doc.SetValueAsInt("dcex.scanner", "10", 7);
                // "Model0020" does not exist yet, so Save must add it as a new section.
                doc.SetValueAsInt("Model0020", "FirstRun", 0);
                doc.Save(file);

                IniDocument read = new IniDocument();
                read.Load(file);
                Assert.Equal(0, read.GetValueAsInt("Model001A", "FirstRun", 1));
                Assert.Equal(1, read.GetValueAsInt("DCEX.Scanner", "HasDCU", 0));
                Assert.Equal(7, read.GetValueAsInt("DCEX.Scanner", "10", 0));
                Assert.Equal(0, read.GetValueAsInt("Model0020", "FirstRun", 1));
                // Keys keep their file order, and "10" was replaced in place rather than added
                // again.
                Assert.Equal(new[] { "HasDCU", "10" }, read.GetSectionKeys("DCEX.Scanner"));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
