/*
 * A fixed-size modal dialog that wraps a FileSaveControl with OK, Cancel and Help buttons. Its
 * public properties read and write the embedded control's format filter, save settings and
 * registry key name. Callers set these before showing the dialog and read SaveSetting afterwards.
 * OK and Cancel close it through their DialogResult values, and Escape acts as Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace DocumentCapture
{
	internal class DetailSaveDialog : Form
	{
		private IContainer components;

		private Button okButton;

		private Button cancelButton;
		private FileSaveControl fileSaveControl1;
		private Button helpButton;
		/// <summary>
		/// Hidden from the designer, so the value is set only in code and is never serialized into
		/// InitializeComponent.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SaveFormat[] FormatFilter
		{
			get
			{
				return fileSaveControl1.FormatFilter;
			}
			set
			{
				fileSaveControl1.FormatFilter = value;
			}
		}
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SaveSetting SaveSetting
		{
			get
			{
				return fileSaveControl1.SaveSettings;
			}
			set
			{
				fileSaveControl1.SaveSettings = value;
			}
		}
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string SaveRegistryKey
		{
			get
			{
				return fileSaveControl1.RegistryKeyName;
			}
			set
			{
				fileSaveControl1.RegistryKeyName = value;
			}
		}
		public DetailSaveDialog()
		{
			// This must run first because fileSaveControl1 is created inside InitializeComponent.
			// The lines below then replace the designer's CreateLocalCopy = false with true and
			// keep that option hidden.
			InitializeComponent();
			fileSaveControl1.SaveSettings = new SaveSetting();
			fileSaveControl1.ShowSaveLocalCopy = false;
			fileSaveControl1.CreateLocalCopy = true;
		}
		public void SetImageDatabase(ImageDatabase imageDatabase)
		{
		}
		private void helpButton_Click(object sender, System.EventArgs e)
		{
			HelpUtility.ShowHelp(this, 0x1300);
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(DocumentCapture.DetailSaveDialog));
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.fileSaveControl1 = new DocumentCapture.FileSaveControl();
			base.SuspendLayout();
			componentResourceManager.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			componentResourceManager.ApplyResources(this.fileSaveControl1, "fileSaveControl1");
			this.fileSaveControl1.CreateLocalCopy = false;
			this.fileSaveControl1.Name = "fileSaveControl1";
			this.fileSaveControl1.ShowSaveLocalCopy = false;
			componentResourceManager.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.CancelButton = this.cancelButton;
			base.Controls.Add(this.helpButton);
			base.Controls.Add(this.fileSaveControl1);
			base.Controls.Add(this.cancelButton);
			base.Controls.Add(this.okButton);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "DetailSaveDialog";
			base.ShowInTaskbar = false;
			base.ResumeLayout(false);
		}
	}
}
