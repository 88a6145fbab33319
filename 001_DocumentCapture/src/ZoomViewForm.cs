/*
 * Shows one image scaled to fit a resizable window and saves that window's size and maximized
 * state in the shared settings when it closes. The constructor restores them, and Escape closes
 * the window.
 */
namespace DocumentCapture {
	using System.Drawing;
	using System.Windows.Forms;
	using DocumentCaptureCore;

	public partial class ZoomViewForm : Form {
		public ZoomViewForm()
		{
			InitializeComponent();

			// A saved size is used only when both sides are positive, so an unset value keeps the
			// designer size.
			if (AppGlobalSettings.Instance.PreviewWindowWidth > 0
				&& AppGlobalSettings.Instance.PreviewWindowHeight > 0)
			{
				this.Width = AppGlobalSettings.Instance.PreviewWindowWidth;
				this.Height = AppGlobalSettings.Instance.PreviewWindowHeight;
			}

			if (AppGlobalSettings.Instance.PreviewIsMaximized)
			{
				this.WindowState = FormWindowState.Maximized;
			}
		}

		public Image TargetImage
		{
			get { return zoomPicture.Image; }
			set { zoomPicture.Image = value; }
		}

		private void ZoomViewForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			AppGlobalSettings.Instance.PreviewIsMaximized = (this.WindowState == FormWindowState.Maximized);
			// When the window is maximized or minimized, RestoreBounds is saved so the next
			// opening gets the normal-window size.
			if (AppGlobalSettings.Instance.PreviewIsMaximized || this.WindowState == FormWindowState.Minimized)
			{
				AppGlobalSettings.Instance.PreviewWindowWidth = this.RestoreBounds.Width;
				AppGlobalSettings.Instance.PreviewWindowHeight = this.RestoreBounds.Height;
			}
			else
			{
				AppGlobalSettings.Instance.PreviewWindowWidth = this.Width;
				AppGlobalSettings.Instance.PreviewWindowHeight = this.Height;
			}
		}

		private void ZoomViewForm_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				Close();
			}
		}
	}
}
