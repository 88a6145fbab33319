/*
 * Drives MainForm and the action classes through private fields read by reflection, with a
 * WinForms timer that answers the dialogs a click opens. WithFolders wraps ScanTests' data and
 * feeder folders and can write the test plug-in's definition into the Actions folder beside the
 * shipped ones, deleting it afterwards. ScanPages writes images into the feeder, clicks Scan and
 * pumps messages until the pages are in the database. TestFactory and TestAction act as the
 * plug-in; TestAction records into a static list shared by all tests, so a test that reads it
 * clears it first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DocumentCaptureCore;
using Mivolix.Action;
using Xunit;

namespace DocumentCapture.Tests
{
    /// <summary>
    /// The action store and its shipped definitions, the action toolbar and its settings, the save
    /// through the action path, and the transfer to a plug-in action with its progress window.
    /// </summary>
    public class ActionTests
    {
        /// <summary>
        /// Type id expected on the built-in Save to Folder entry; the assertions compare it with
        /// the Guid held in each toolbar button's and menu item's Tag.
        /// </summary>
        static readonly Guid SaveTypeId = new Guid("10EF8CE2-EF9C-479e-8A2E-83EA3265CDFA");

        /// <summary>
        /// A plug-in in this assembly: a transfer dialog panel, and actions that record the files
        /// they were given and whether each existed while the action ran.
        /// </summary>
        public class TestFactory : IActionFactory, IActionSettingUIFactory2
        {
            public static readonly Guid TypeId = new Guid("5C0F2E5A-1D7B-4C53-9E61-3A8D2B7F4E10");

            /// <summary>
            /// The definition names this class as both Factory and SettingUIFactory2, so this one
            /// id selects the test action and its panel.
            /// </summary>
            public bool IsSupportedType(Guid typeId) { return typeId == TypeId; }

            public IAction Create(Guid typeId, string fileName)
            {
                // Reads the two lines TestAction.Save writes, the id and then the name; a file
                // with fewer lines throws, and a first line that is not a Guid makes new Guid
                // throw.
                string[] lines = File.ReadAllLines(fileName);
                return new TestAction { Id = new Guid(lines[0]), Name = lines[1] };
            }

            public Guid[] GetSupportedTypeId() { return new[] { TypeId }; }

            /// <summary>
            /// Ignores typeId and returns a new panel on every call.
            /// </summary>
            IActionSettingUI2 IActionSettingUIFactory2.Create(Guid typeId) { return new TestSettingUI(); }
        }

        public class TestAction : IAction
        {
            /// <summary>
            /// Static, so it collects the runs of every TestAction in every test; each entry is the
            /// path if the file existed during DoAction, otherwise "missing " followed by the path.
            /// </summary>
            public static readonly List<string> Ran = new List<string>();
            public readonly List<string> Files = new List<string>();
            /// <summary>
            /// Set by Cancel; FailingAction polls it to end its wait.
            /// </summary>
            public bool Canceled;

            public TestAction() { Id = Guid.NewGuid(); Name = string.Empty; }
            public Guid Id { get; set; }
            public string Name { get; set; }
            public Guid TypeId { get { return TestFactory.TypeId; } }
            public event ProgressChangedEventHandler ProgressChanged;
            public void AddFile(IFileInfo fileInfo) { Files.Add(fileInfo.FileName); }
            public bool Cancel() { Canceled = true; return true; }
            public void Save(string fileName) { File.WriteAllLines(fileName, new[] { Id.ToString(), Name }); }
            public void SetParameter(string name, object value) { }

            /// <summary>
            /// Virtual so FailingAction can replace it; progress is reported once, at 100, after
            /// all files are recorded.
            /// </summary>
            public virtual void DoAction()
            {
                foreach (string file in Files)
                {
                    Ran.Add(File.Exists(file) ? file : "missing " + file);
                }
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, null));
            }
        }

        class TestSettingUI : IActionSettingUI2
        {
            IAction action;
            /// <summary>
            /// A panel with no action set creates a TestAction on first read and keeps it.
            /// </summary>
            public IAction Action { get { return action ?? (action = new TestAction()); } set { action = value; } }
            public Control CreateControl() { return new Label(); }
            public IAction CreateAction() { return new TestAction(); }
            public bool IsValidSetting { get { return true; } }
            public event EventHandler SettingValueChanged;
            public void Dispose() { }
        }

        static string ActionsDir
        {
            // The folder beside the assembly holding MainForm; the test definition is written
            // there so ActionManager and MainForm find it with the shipped .adi files.
            get { return Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "Actions"); }
        }

        /// <summary>
        /// The '+' in the Factory and SettingUIFactory2 values is the CLR's separator for a nested
        /// type; icon32File lets a test name an icon file that does not exist.
        /// </summary>
        static string WriteTestAdi(string folder, string icon32File = "SaveToFolder32.png")
        {
            string adi = Path.Combine(folder, "ActionTests.adi");
            File.WriteAllText(adi, "[Action]\r\nName=Test upload\r\nAssembly=DocumentCapture.Tests.dll\r\n"
                + "Factory=DocumentCapture.Tests.ActionTests+TestFactory\r\nSettingUIFactory2=DocumentCapture.Tests.ActionTests+TestFactory\r\n"
                + "IconFile=SaveToFolder16.png\r\nIcon32File=" + icon32File + "\r\nSaveRequired=1\r\nSupportedFileFormat=Png\r\nOrderHint=5\r\n");
            return adi;
        }

        /// <summary>
        /// Runs the body with ScanTests' new data and feeder folders, the stand-in scanner
        /// remembered, and (if asked) the test plug-in's definition beside the shipped ones.
        /// </summary>
        static void WithFolders(bool testAction, Action<string> body)
        {
            // Written before ScanTests.WithFolders, so every MainForm the body creates sees it;
            // the finally deletes it even when the body throws.
            string adi = testAction ? WriteTestAdi(ActionsDir) : null;
            try
            {
                ScanTests.WithFolders(feeder =>
                {
                    ScanTests.UseStandInScanner();
                    body(feeder);
                });
            }
            finally
            {
                if (adi != null)
                {
                    File.Delete(adi);
                }
            }
        }

        /// <summary>
        /// Hands every window that shows while the body runs to answer, once each.
        /// </summary>
        static List<Form> Answer(Action<Form> answer, Action body)
        {
            List<Form> seen = new List<Form>();
            // A WinForms timer ticks on the UI thread only while messages are pumped, which
            // happens inside the modal loop of a dialog the body opens or during DoEvents; it
            // polls every 100 ms.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    // ToArray copies OpenForms first, because answer may close a form and change
                    // the collection.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        // MainForm is never answered, and seen keeps a dialog that answer leaves
                        // open from being answered again on the next tick.
                        if (f.Visible && !(f is MainForm) && !seen.Contains(f))
                        {
                            seen.Add(f);
                            answer(f);
                        }
                    }
                };
                timer.Start();
                body();
            }
            // Lists the forms in the order they were first seen, including those already closed.
            return seen;
        }

        static T Field<T>(MainForm form, string name)
        {
            // GetField returns null for a name MainForm no longer has, so a renamed field fails
            // here with a NullReferenceException.
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        static Guid[] ButtonIds(MainForm form)
        {
            // Orders the buttons by their position on scanToolStrip rather than by list order;
            // each Tag must hold the action's type id as a Guid.
            return Field<List<ToolStripItem>>(form, "actionButtons")
                .OrderBy(b => Field<ToolStrip>(form, "scanToolStrip").Items.IndexOf(b)).Select(b => (Guid)b.Tag).ToArray();
        }

        static Guid[] MenuIds(MainForm form)
        {
            // Every drop-down item of the Send menu must carry a Guid Tag, or the unboxing cast
            // throws.
            return Field<ToolStripMenuItem>(form, "sendToolStripMenuItem").DropDownItems.Cast<ToolStripItem>().Select(i => (Guid)i.Tag).ToArray();
        }

        static void ScanPages(MainForm form, string feeder, int count)
        {
            for (int i = 0; i < count; i++)
            {
                using (Bitmap bmp = new Bitmap(60 + i, 40))
                {
                    bmp.Save(Path.Combine(feeder, "p" + i + ".png"), System.Drawing.Imaging.ImageFormat.Png);
                }
            }
            Field<ToolStripButton>(form, "scanToolStripButton").PerformClick();
            BackgroundWorker worker = Field<BackgroundWorker>(form, "backgroundWorker1");
            // Waits at most 20 seconds for the worker to finish and the database to hold count
            // items; on timeout it returns anyway and the caller's assertions fail.
            DateTime end = DateTime.Now.AddSeconds(20);
            do
            {
                Application.DoEvents();
            }
            while ((worker.IsBusy || form.GetDatabase().ItemCount < count) && DateTime.Now < end);
            // One more pass handles the messages posted when the scan completed.
            Application.DoEvents();
        }

        [Fact]
        public void Start_ShippedDefinitions_ShowTheBuiltInSaveAndLeaveOutPluginsStoppedAtHiddenIds()
        {
            WithFolders(false, feeder =>
            {
                // Both plug-in factories need their hidden type id string, so they cannot load.
                Assert.ThrowsAny<Exception>(() => new ActionManager(Path.Combine(ActionsDir, "Facebook.adi")));
                Assert.ThrowsAny<Exception>(() => new ActionManager(Path.Combine(ActionsDir, "GooglePhotos.adi")));
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    Application.DoEvents();
                    // Without the test definition only the built-in save gets a button and a Send
                    // item.
                    Assert.Equal(new[] { SaveTypeId }, ButtonIds(form));
                    Assert.Equal(new[] { SaveTypeId }, MenuIds(form));
                    // The button starts disabled; in the save test it is enabled once two pages
                    // are scanned.
                    Assert.False(Field<List<ToolStripItem>>(form, "actionButtons")[0].Enabled);
                    ActionManager save = Field<ActionStore>(form, "actionDataStore").Item.Single();
                    Assert.True(save.IsSaveRequired && save.DestinationSelectionToolDisabled);
                    form.Close();
                }

                // A plug-in whose toolbar icon cannot be read gets no button, only its Send item.
                string adi = WriteTestAdi(ActionsDir, "Missing32.png");
                try
                {
                    using (MainForm form = new MainForm())
                    {
                        form.Show();
                        Application.DoEvents();
                        Assert.Equal(new[] { SaveTypeId }, ButtonIds(form));
                        // The Send menu still lists the test type though its button was left out.
                        Assert.Equal(new[] { SaveTypeId, TestFactory.TypeId }, MenuIds(form));
                        form.Close();
                    }
                }
                finally
                {
                    File.Delete(adi);
                }
            });
        }

        [Fact]
        public void ActionSettings_MoveAndHide_RebuildToolbarAndMenuAndAreKeptAtNextStart()
        {
            WithFolders(true, feeder =>
            {
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    Application.DoEvents();
                    Assert.Equal(new[] { SaveTypeId, TestFactory.TypeId }, ButtonIds(form));
                    Answer(f =>
                    {
                        // Selects the test entry at index 1 and moves it up, making the order test
                        // then save; the save entry, now at index 1, is unchecked to hide it, and
                        // the dialog is accepted.
                        CheckedListBox list = f.Controls.OfType<CheckedListBox>().Single();
                        list.SelectedIndex = 1;
                        f.Controls.OfType<Button>().Single(b => b.Text == "Up").PerformClick();
                        list.SetItemChecked(1, false);
                        ((Button)f.AcceptButton).PerformClick();
                    }, () => Field<ToolStripMenuItem>(form, "actionSettingsToolStripMenuItem").PerformClick());
                    Assert.Equal(new[] { TestFactory.TypeId }, ButtonIds(form));
                    Assert.Equal(new[] { TestFactory.TypeId }, MenuIds(form));
                    form.Close();
                }
                // Reloads the global settings from file to prove the hidden flag was stored;
                // ActionOptions is keyed by the type id's string.
                AppGlobalSettings.LoadFromXmlFile();
                Assert.False(AppGlobalSettings.Instance.ActionOptions[SaveTypeId.ToString()].Visible);
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    Application.DoEvents();
                    Assert.Equal(new[] { TestFactory.TypeId }, ButtonIds(form));
                    using (ActionSettingsForm settings = new ActionSettingsForm(Field<ActionStore>(form, "actionDataStore")))
                    {
                        CheckedListBox list = settings.Controls.OfType<CheckedListBox>().Single();
                        // The moved order is kept at the next start, and only the test entry, at
                        // index 0, is checked.
                        Assert.Equal(new object[] { "Test upload", "Save to Folder" }, list.Items.Cast<object>());
                        Assert.Equal(new[] { 0 }, list.CheckedIndices.Cast<int>());
                    }
                    form.Close();
                }
            });
        }

        [Fact]
        public void SaveToFolder_FromToolbarButton_SavesThePagesAndTheRunnerStepEndsCleanly()
        {
            WithFolders(false, feeder =>
            {
                string target = Path.Combine(Path.GetDirectoryName(feeder), "saved");
                Directory.CreateDirectory(target);
                // Writes the default save settings so the save goes to the target folder as PNG.
                new SaveSetting { Format = SaveFormat.Png, TargetFolderIndex = TargetFolderIndex.UserDefined, TargetFolder = target }
                    .Save(Path.Combine(SpecialPath.PhotoScanDataFolder, "settings", "defaultSave.ini"));
                List<Exception> errors = new List<Exception>();
                // FirstChanceException reports every exception thrown, even one caught later, so a
                // NullReferenceException handled inside MainForm still fails the test; it is
                // watched only around the click.
                EventHandler<System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs> watch = (s, e) => errors.Add(e.Exception);
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    ScanPages(form, feeder, 2);
                    ToolStripItem button = Field<List<ToolStripItem>>(form, "actionButtons").Single();
                    Assert.True(button.Enabled);
                    AppDomain.CurrentDomain.FirstChanceException += watch;
                    // The preview skips the page while the form is busy, so all of it is drawn again after.
                    bool pageShown = false;
                    Panel panel = Field<Panel>(form, "mainPanel");
                    // Counts a paint only when it covers the whole client area while
                    // isProcessingImage is false.
                    panel.Paint += (s, e) => pageShown |= !Field<bool>(form, "isProcessingImage") && e.ClipRectangle.Contains(panel.ClientRectangle);
                    try
                    {
                        // Setting DialogResult on the modal DetailSaveDialog closes it with OK.
                        List<Form> shown = Answer(f => { if (f is DetailSaveDialog) f.DialogResult = DialogResult.OK; }, () => button.PerformClick());
                        Assert.Contains(shown, f => f is DetailSaveDialog);
                    }
                    finally
                    {
                        AppDomain.CurrentDomain.FirstChanceException -= watch;
                    }
                    Application.DoEvents();
                    Assert.True(pageShown, "the preview is drawn again after the action");
                    form.Close();
                }
                // One PNG per scanned page: two pages, two files.
                Assert.Equal(2, Directory.GetFiles(target, "*.png").Length);
                Assert.DoesNotContain(errors, e => e is NullReferenceException);
            });
        }

        [Fact]
        public void Transfer_WithDestinationTool_SavesToTempFolderAndRunsTheActionInTheProgressWindow()
        {
            WithFolders(true, feeder =>
            {
                TestAction.Ran.Clear();
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    ScanPages(form, feeder, 2);
                    // Two buttons exist here, so the one whose Tag is the test type id is picked.
                    ToolStripItem button = Field<List<ToolStripItem>>(form, "actionButtons").Single(b => (Guid)b.Tag == TestFactory.TypeId);
                    List<Form> shown = Answer(f =>
                    {
                        if (f is TransferToolForm)
                        {
                            ((Button)f.Controls.Find("okButton", true)[0]).PerformClick();
                        }
                    }, () => button.PerformClick());
                    Assert.Contains(shown, f => f is TransferToolForm);
                    form.Close();
                }
                // One entry per scanned page, recorded by the test action.
                Assert.Equal(2, TestAction.Ran.Count);
                Assert.All(TestAction.Ran, file => Assert.Contains("EpPSU", file));
                // None of the recorded paths names a file that still exists after the form has
                // closed.
                Assert.All(TestAction.Ran, file => Assert.False(File.Exists(file)));
            });
        }

        [Fact]
        public void Store_Update_KeepsPresetsInOrderAndDropsRemovedOnes()
        {
            // A new folder per run, so no presets from an earlier run are read.
            string folder = Path.Combine(Path.GetTempPath(), "actionstore-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Location points the store at the temp folder; reloaded reads the same folder with a
            // definition of the same name.
            ActionStore store = new ActionStore(new[] { WriteTestAdi(folder) }) { Location = folder };
            store.Load();
            TestAction a = new TestAction { Name = "a" }, b = new TestAction { Name = "b" }, c = new TestAction { Name = "c" };
            store.Update(TestFactory.TypeId, new IAction[] { b, a, c });
            // The second Update replaces the whole list: b is dropped and the order becomes c, a.
            store.Update(TestFactory.TypeId, new IAction[] { c, a });

            ActionStore reloaded = new ActionStore(new[] { Path.Combine(folder, "ActionTests.adi") }) { Location = folder };
            reloaded.Load();
            ActionManager am = reloaded.GetActionManager(TestFactory.TypeId);
            // Presets come back in the order of the last Update.
            Assert.Equal(new[] { c.Id, a.Id }, am.Actions.Select(p => p.Uid));
            Assert.Equal("a", reloaded.CreateAction(TestFactory.TypeId, a.Id).Name);
            // An id removed by Update gives null, not an exception.
            Assert.Null(reloaded.CreateAction(TestFactory.TypeId, b.Id));
            // The built-in save's manager has no settings panel and throws NotSupportedException.
            Assert.Throws<NotSupportedException>(() => new ActionStore(Directory.GetFiles(ActionsDir, "*.adi")).GetActionManager(SaveTypeId).CreateSettingControl());
        }

        class FailingAction : TestAction
        {
            /// <summary>
            /// When set, DoAction waits until Cancel is called, so the cancel button is clicked
            /// while the action still runs; it throws ActionException either way.
            /// </summary>
            public bool WaitForCancel;

            public override void DoAction()
            {
                while (WaitForCancel && !Canceled)
                {
                    Thread.Sleep(20);
                }
                throw new ActionException("upload failed");
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ProgressForm_ActionException_IsAnErrorShownUnlessCanceled(bool cancel)
        {
            FailingAction action = new FailingAction { WaitForCancel = cancel };
            using (ActionProgressForm dlg = new ActionProgressForm())
            {
                List<Form> shown = Answer(f =>
                {
                    if (!(f is ActionProgressForm))
                    {
                        // Any other window, such as the error message, is closed so its modal loop
                        // returns.
                        f.Close();
                    }
                    else if (cancel)
                    {
                        ((Button)f.CancelButton).PerformClick();
                    }
                }, () => dlg.DoAction("Test upload", action, null));
                // DoAction always throws, so HasError holds whether or not the user cancelled.
                Assert.True(dlg.HasError);
                Assert.Equal(cancel, dlg.IsCanceled);
                // The cancel button reached the action's own Cancel only in the cancelling case.
                Assert.Equal(cancel, action.Canceled);
                // The error message window shows only when the user did not cancel.
                Assert.Equal(cancel ? 0 : 1, shown.Count(f => !(f is ActionProgressForm)));
            }
        }
    }
}
