/*
 * Drives MainForm, DeviceSelectorForm and DeviceManager end to end against DeviceRunner.exe, found
 * next to the MainForm assembly, which writes the device list file and scans pages from a feeder
 * folder. WithFolders points XDG_CONFIG_HOME and the feeder variable at a fresh temporary folder
 * for each test and restores them afterwards, so settings and device files do not carry over from
 * one test to the next. Selector dialogs are answered from a WinForms Timer that ticks while the
 * code under test runs. Scans are awaited by pumping messages until MainForm's background worker
 * stops. Private toolbar items and the worker are reached by reflection on their field names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DocumentCapture;
using DocumentCaptureCore;
using Xunit;

namespace DocumentCapture.Tests
{
    /// <summary>
    /// Choosing the scanner and scanning, through the stand-in scanner of stubs/DeviceRunner.
    /// </summary>
    public class ScanTests
    {
        /// <summary>
        /// Makes the stand-in scanner the remembered one in the current data folder, so that a new
        /// MainForm starts without asking. DeviceManager asks the runner for the device list only once
        /// a process, so a test with a fresh data folder has the runner write it there itself.
        /// </summary>
        public static void UseStandInScanner()
        {
            WriteDeviceList();
            AppGlobalSettings.LoadFromXmlFile();
            AppGlobalSettings.Instance.LastSelectedScanner = DeviceRunner.DeviceName;
            AppGlobalSettings.SaveToXmlFile();
        }

        static void WriteDeviceList()
        {
            // The instance is discarded; only what its constructor does matters here, and it must
            // happen before the runner writes into the current data folder.
            new DeviceManager();
            // In a fresh data folder the list file's directory may not exist yet, and the runner
            // is given only the file path.
            Directory.CreateDirectory(Path.GetDirectoryName(SpecialPath.DeviceListFile));
            string runner = Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "DeviceRunner.exe");
            // The path is quoted inside the /F: switch because the temporary folder may contain
            // spaces.
            using (Process p = Process.Start(runner, "/E \"/F:" + SpecialPath.DeviceListFile + "\""))
            {
                // Waiting for exit makes sure the list file is complete before any DeviceManager
                // reads it.
                p.WaitForExit();
            }
        }

        /// <summary>
        /// Runs the body with a new empty data folder (XDG_CONFIG_HOME) and feeder folder
        /// (DOCUMENTCAPTURE_FEEDER); hands it the feeder folder.
        /// </summary>
        internal static void WithFolders(Action<string> body)
        {
            // The old values are kept so that the finally block can put them back even when the
            // body throws.
            string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            string oldFeeder = Environment.GetEnvironmentVariable(DeviceRunner.FeederVariable);
            // The "N" format gives 32 hex digits without hyphens, so each call gets its own folder
            // name.
            string root = Path.Combine(Path.GetTempPath(), "scantest-" + Guid.NewGuid().ToString("N"));
            string feeder = Path.Combine(root, "feeder");
            Directory.CreateDirectory(feeder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
            Environment.SetEnvironmentVariable(DeviceRunner.FeederVariable, feeder);
            try
            {
                body(feeder);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
                Environment.SetEnvironmentVariable(DeviceRunner.FeederVariable, oldFeeder);
                // Reloading after the variables are restored replaces AppGlobalSettings.Instance,
                // which the body may have changed, with the settings of the restored folder.
                AppGlobalSettings.LoadFromXmlFile();
                // Files still held open can make deletion fail; that is ignored so that cleanup
                // never fails the test.
                try { Directory.Delete(root, true); } catch (IOException) { }
            }
        }

        /// <summary>
        /// Answers every DeviceSelectorForm that opens while the body runs; returns how many opened.
        /// </summary>
        static int AnswerSelector(Action<DeviceSelectorForm> answer, Action body)
        {
            int shown = 0;
            // A WinForms Timer ticks on the UI thread only while messages are pumped, for example
            // inside the modal loop of a selector shown during the body. Disposing it at the end
            // of the using block stops it before the count is returned.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    foreach (Form f in Application.OpenForms)
                    {
                        DeviceSelectorForm dlg = f as DeviceSelectorForm;
                        // Forms that are created but not yet shown, or already hidden, are
                        // skipped.
                        if (dlg != null && dlg.Visible)
                        {
                            shown++;
                            answer(dlg);
                            // At most one dialog is answered per tick. Stopping here also ends the
                            // enumeration of OpenForms after the answer may have closed a form.
                            break;
                        }
                    }
                };
                timer.Start();
                body();
            }
            return shown;
        }

        static void ChooseStandIn(DeviceSelectorForm dlg)
        {
            // The device is chosen before the click because the accept button stays disabled until
            // a listed device is selected.
            dlg.SelectedDevice = DeviceRunner.DeviceName;
            ((Button)dlg.AcceptButton).PerformClick();
        }

        static void Click(MainForm form, string item)
        {
            // If the designer field is renamed, GetField returns null and this line throws a
            // NullReferenceException.
            ToolStripItem button = (ToolStripItem)typeof(MainForm).GetField(item, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            button.PerformClick();
        }

        /// <summary>
        /// Clicks a scan command and waits until the scanned pages are loaded.
        /// </summary>
        static void Scan(MainForm form, string item)
        {
            Click(form, item);
            BackgroundWorker worker = (BackgroundWorker)typeof(MainForm).GetField("backgroundWorker1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            // A 20-second deadline. When it passes, no exception is raised; the caller's item
            // count assertion fails instead.
            DateTime end = DateTime.Now.AddSeconds(20);
            do
            {
                // DoEvents lets the worker's completion, which is posted to the UI thread, run.
                // The do-while pumps at least once even if the click started no work.
                Application.DoEvents();
            }
            while (worker.IsBusy && DateTime.Now < end);
            // One more pass handles messages posted while the completion ran.
            Application.DoEvents();
        }

        static void Feed(string feeder, string name, int width)
        {
            // Each fed page is a blank 80-pixel-high PNG; only its width is chosen by the caller.
            using (Bitmap bmp = new Bitmap(width, 80))
            {
                bmp.Save(Path.Combine(feeder, name), System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        [Fact]
        public void StartUp_AsksForTheScannerOnce_ThenRemembersIt()
        {
            WithFolders(feeder =>
            {
                WriteDeviceList();
                // The selector appears during the MainForm constructor, so the timer answers it
                // there. The form is then disposed at once.
                int shown = AnswerSelector(ChooseStandIn, () => new MainForm().Dispose());
                Assert.Equal(1, shown);
                Assert.Equal(DeviceRunner.DeviceName, AppGlobalSettings.Instance.LastSelectedScanner);

                // The choice is written to the settings file of this data folder before the second
                // start, which must then ask nothing.
                AppGlobalSettings.SaveToXmlFile();
                shown = AnswerSelector(ChooseStandIn, () => new MainForm().Dispose());
                Assert.Equal(0, shown);
            });
        }

        [Fact]
        public void StartUp_CancelInSelector_EndsTheStart()
        {
            WithFolders(feeder =>
            {
                WriteDeviceList();
                // The Assert runs inside the body, so the constructor's throw happens while the
                // timer is still answering.
                AnswerSelector(dlg => ((Button)dlg.CancelButton).PerformClick(),
                    () => Assert.Throws<OperationCanceledException>(() => new MainForm()));
            });
        }

        [Fact]
        public void SelectScannerMenu_AsksAgain()
        {
            WithFolders(feeder =>
            {
                UseStandInScanner();
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    // A scanner is already remembered here, yet the menu command shows the
                    // selector again.
                    int shown = AnswerSelector(ChooseStandIn, () => Click(form, "selectScannerToolStripMenuItem"));
                    Assert.Equal(1, shown);
                    form.Close();
                }
            });
        }

        [Fact]
        public void Scan_AddsEveryFedPage()
        {
            WithFolders(feeder =>
            {
                UseStandInScanner();
                Feed(feeder, "b.png", 120);
                Feed(feeder, "a.png", 100);
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    // Lets the messages queued by Show run before the first click.
                    Application.DoEvents();
                    Scan(form, "scanToolStripButton");
                    Assert.Equal(2, form.GetDatabase().ItemCount);

                    Scan(form, "startScanToolStripMenuItem");
                    // The fed files are still in the feeder after the first scan, so the menu
                    // command scans the same two pages again: 2 + 2 = 4.
                    Assert.Equal(4, form.GetDatabase().ItemCount);
                }
            });
        }

        [Fact]
        public void Scan_WithEmptyFeeder_AddsNothingAndKeepsThePages()
        {
            WithFolders(feeder =>
            {
                UseStandInScanner();
                Feed(feeder, "a.png", 100);
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    Application.DoEvents();
                    Scan(form, "scanToolStripButton");
                    File.Delete(Path.Combine(feeder, "a.png"));
                    // The feeder is now empty; the count stays at 1, so a scan that finds nothing
                    // leaves the earlier page in place.
                    Scan(form, "scanToolStripButton");
                    Assert.Equal(1, form.GetDatabase().ItemCount);
                }
            });
        }

        [Fact]
        public void DeviceManager_ReadsTheRunnersFiles_AndKnowsOnlyListedDevices()
        {
            WithFolders(feeder =>
            {
                WriteDeviceList();
                // This second manager reads the files the runner just wrote.
                DeviceManager manager = new DeviceManager();
                DriverProperty driver = Assert.Single(manager.Devices);
                Assert.Equal(DeviceRunner.DeviceName, driver.Name);

                DeviceInfo info = manager.GetDeviceInfo(DeviceRunner.DeviceName);
                Assert.Equal(DeviceRunner.ModelId, info.ModelId);
                Assert.True(info.PSUSupport);
                Assert.NotEqual(ScannerEventType.Stan, info.EventType);
                // The info refers to the same DriverProperty object that is listed in Devices, not
                // to a copy.
                Assert.Same(driver, info.DriverInfo);

                // The runner knows no such scanner, so there is no info for it.
                Assert.Null(manager.GetDeviceInfo("Unplugged Scanner"));
                // Info that is on file for a scanner no longer listed is refused.
                File.AppendAllText(SpecialPath.DeviceInfoFile, "[Unplugged Scanner]\r\nModelID=5\r\n");
                // A missing device yields null, but a device that has an entry in the info file
                // without being listed throws instead.
                Assert.Throws<KeyNotFoundException>(() => manager.GetDeviceInfo("Unplugged Scanner"));
            });
        }

        [Fact]
        public void DeviceSelector_ShowsOnlyForAMissingPreset_AndWithoutScannersOffersOnlyCancel()
        {
            WithFolders(feeder =>
            {
                WriteDeviceList();
                using (DeviceSelectorForm dlg = new DeviceSelectorForm())
                {
                    // With no device selected, the selector must show and the accept button is
                    // disabled.
                    Assert.True(dlg.ShouldShowSelector);
                    Assert.False(((Button)dlg.AcceptButton).Enabled);
                    // A name the list does not contain still counts as a missing preset.
                    dlg.SelectedDevice = "Unplugged Scanner";
                    Assert.True(dlg.ShouldShowSelector);
                    dlg.SelectedDevice = DeviceRunner.DeviceName;
                    Assert.False(dlg.ShouldShowSelector);
                    Assert.True(((Button)dlg.AcceptButton).Enabled);
                }
                // Without a list file the selector has no scanners to offer.
                File.Delete(SpecialPath.DeviceListFile);
                using (DeviceSelectorForm dlg = new DeviceSelectorForm())
                {
                    dlg.Show();
                    // Searching all children finds the label inside nested containers. Index [0]
                    // throws if no control has that name.
                    Label message = (Label)dlg.Controls.Find("messageLabel", true)[0];
                    Assert.True(message.Visible);
                    Assert.False(((Button)dlg.AcceptButton).Enabled);
                    dlg.Close();
                }
            });
        }
    }
}
