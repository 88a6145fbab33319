namespace DocumentCapture {
	#region Component Designer generated code

	partial class ZoomViewForm {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.zoomPicture = new DocumentCapture.EPPictureBox();
			((System.ComponentModel.ISupportInitialize)(this.zoomPicture)).BeginInit();
			this.SuspendLayout();
			// 
			// zoomPicture
			// 
			this.zoomPicture.Dock = System.Windows.Forms.DockStyle.Fill;
			this.zoomPicture.Location = new System.Drawing.Point(0, 0);
			this.zoomPicture.Name = "zoomPicture";
			this.zoomPicture.Size = new System.Drawing.Size(722, 508);
			this.zoomPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.zoomPicture.TabIndex = 0;
			this.zoomPicture.TabStop = false;
			// 
			// ZoomViewForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(722, 508);
			this.Controls.Add(this.zoomPicture);
			this.KeyPreview = true;
			this.MinimizeBox = false;
			this.Name = "ZoomViewForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Zoom View";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ZoomViewForm_FormClosing);
			this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.ZoomViewForm_PreviewKeyDown);
			((System.ComponentModel.ISupportInitialize)(this.zoomPicture)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
		private EPPictureBox zoomPicture;
	}
}
