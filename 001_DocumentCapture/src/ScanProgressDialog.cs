/*
 * Shows a modal dialog and runs one scan once its window exists. `StartStan` starts a one-second
 * timer and shows the dialog. The first tick with a handle calls `ScanProc`, which writes a
 * temporary setting file with the driver UI shown, scans with the project's device and closes the
 * dialog. The result is OK with the page list, or Cancel with an empty list on any exception.
 * `StartStan` returns that list after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using DocumentCaptureCore;

namespace DocumentCapture
{
	public partial class ScanProgressDialog : Form
	{
		private ProjectManager projectManager;
		private Timer timer;
		private volatile bool isStarted;

		// 結果用
		List<string> resultFiles = new List<string>();

		public ScanProgressDialog()
		{
			InitializeComponent();
			this.Text = Properties.Resources.String_AppName;
		}

		internal void ScanProc(ProjectManager projectManager)
		{
			string settingFile = Path.GetTempFileName();

			try
			{
				ScanSetting setting = new ScanSetting();
				setting.DriverUIVisible = true;
				setting.Save(settingFile);

				ScanResult scanResult;
				// Uses the owner's window for the driver UI when there is one.
				IntPtr hWnd = Owner != null ? Owner.Handle : Handle;
				var pages = DeviceRunner.DoScan(hWnd, projectManager.Device.DriverInfo.Name, settingFile, false, false, false, out scanResult);
				this.Activate();

				this.resultFiles = pages;
				this.DialogResult = System.Windows.Forms.DialogResult.OK;
				this.Close();
			}
			catch (Exception)
			{
				resultFiles = new List<string>();
				this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
				this.Close();
			}
			finally
			{
				// The settings file is removed after every scan, whether it worked or not.
				try
				{
					if (File.Exists(settingFile))
					{
						File.Delete(settingFile);
					}
				}
				catch
				{

				}
			}
		}

		internal List<string> StartStan(IWin32Window window, ProjectManager projectManager)
		{
			this.projectManager = projectManager;

			timer = new Timer();
			timer.Interval = 1000;
			timer.Tick += new EventHandler(timer_Tick);
			timer.Start();

			ShowDialog(window);

			timer.Stop();
			timer.Dispose();
			timer = null;

			return resultFiles;
		}

		void timer_Tick(object sender, EventArgs e)
		{
			if (!isStarted && this.IsHandleCreated)
			{
				// Set before scanning so a tick raised during the scan starts no second one.
				isStarted = true;
				ScanProc(projectManager);
				timer.Stop();
			}
		}
	}
}
