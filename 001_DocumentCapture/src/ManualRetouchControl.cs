/*
 * Combines a brightness and contrast editor with a red, green and blue editor into one retouch
 * panel, which raises a single ValueChanged event for edits in either. Child ValueChanged events
 * are forwarded only while the changing flag is false. The reset button and SetParameter set that
 * flag while they write several values, then raise ValueChanged once. The public properties read
 * and write the child editors directly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace DocumentCapture
{
	public class ManualRetouchControl : EffectControl
	{
		public ManualRetouchControl()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Forwards a brightness or contrast edit as this control's ValueChanged, unless a batch
		/// update in resetButton_Click or SetParameter is in progress.
		/// </summary>
		private void brightnessControl1_ValueChanged(object sender, EventArgs e)
		{
			if (this.changing)
			{
				return;
			}
			if (this.ValueChanged != null)
			{
				this.ValueChanged(this, EventArgs.Empty);
			}
		}
		public event EventHandler ValueChanged;
		private void colorControl1_ValueChanged(object sender, EventArgs e)
		{
			if (this.changing)
			{
				return;
			}
			if (this.ValueChanged != null)
			{
				this.ValueChanged(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Flipping both Visible flags keeps exactly one editor shown when they start in opposite
		/// states; the button text then offers the editor that is hidden.
		/// </summary>
		private void colorModeButton_Click(object sender, EventArgs e)
		{
			this.brightnessControl1.Visible = !this.brightnessControl1.Visible;
			this.colorControl1.Visible = !this.colorControl1.Visible;
			if (this.brightnessControl1.Visible)
			{
				this.colorModeButton.Text = Properties.Resources.String_Color;
				return;
			}
			this.colorModeButton.Text = Properties.Resources.String_BrightnessContrast;
		}
		private void resetButton_Click(object sender, EventArgs e)
		{
			// Suppresses forwarding so the child writes below end in one ValueChanged event
			// instead of several.
			this.changing = true;
			this.brightnessControl1.SetParameter(0f, 0f);
			this.brightnessControl1.Brightness = 0f;
			this.brightnessControl1.Contrast = 0f;
			this.colorControl1.Red = 0;
			this.colorControl1.Green = 0;
			this.colorControl1.Blue = 0;
			this.changing = false;
			if (this.ValueChanged != null)
			{
				this.ValueChanged(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Loads all five values with forwarding suppressed, then raises ValueChanged once for the
		/// whole set.
		/// </summary>
		internal void SetParameter(float brightness, float contrast, int red, int green, int blue)
		{
			this.changing = true;
			this.brightnessControl1.SetParameter(brightness, contrast);
			this.colorControl1.SetParameter(red, green, blue);
			this.changing = false;
			if (this.ValueChanged != null)
			{
				this.ValueChanged(this, EventArgs.Empty);
			}
		}
		public float Contrast
		{
			get
			{
				return this.brightnessControl1.Contrast;
			}
			set
			{
				this.brightnessControl1.Contrast = value;
			}
		}
		public float Brightness
		{
			get
			{
				return this.brightnessControl1.Brightness;
			}
			set
			{
				this.brightnessControl1.Brightness = value;
			}
		}
		public int Red
		{
			get
			{
				return this.colorControl1.Red;
			}
			set
			{
				this.colorControl1.Red = value;
			}
		}
		public int Green
		{
			get
			{
				return this.colorControl1.Green;
			}
			set
			{
				this.colorControl1.Green = value;
			}
		}
		public int Blue
		{
			get
			{
				return this.colorControl1.Blue;
			}
			set
			{
				this.colorControl1.Blue = value;
			}
		}
		/// <summary>
		/// True when the red, green and blue editor is the one on display.
		/// </summary>
		public bool IsColorEditMode
		{
			get
			{
				return this.colorControl1.Visible;
			}
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(ManualRetouchControl));
			this.resetButton = new System.Windows.Forms.Button();
			this.colorModeButton = new System.Windows.Forms.Button();
			this.colorControl1 = new DocumentCapture.ColorControl();
			this.brightnessControl1 = new DocumentCapture.BrightnessControl();
			this.SuspendLayout();
			componentResourceManager.ApplyResources(this.resetButton, "resetButton");
			this.resetButton.Name = "resetButton";
			this.resetButton.UseVisualStyleBackColor = true;
			this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
			componentResourceManager.ApplyResources(this.colorModeButton, "colorModeButton");
			this.colorModeButton.Name = "colorModeButton";
			this.colorModeButton.UseVisualStyleBackColor = true;
			this.colorModeButton.Click += new System.EventHandler(this.colorModeButton_Click);
			componentResourceManager.ApplyResources(this.colorControl1, "colorControl1");
			this.colorControl1.Blue = 0;
			this.colorControl1.Green = 0;
			this.colorControl1.Name = "colorControl1";
			this.colorControl1.Red = 0;
			this.colorControl1.ValueChanged += new System.EventHandler(this.colorControl1_ValueChanged);
			componentResourceManager.ApplyResources(this.brightnessControl1, "brightnessControl1");
			this.brightnessControl1.Brightness = 0f;
			this.brightnessControl1.Contrast = 0f;
			this.brightnessControl1.Name = "brightnessControl1";
			this.brightnessControl1.ValueChanged += new System.EventHandler(this.brightnessControl1_ValueChanged);
			componentResourceManager.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.resetButton);
			this.Controls.Add(this.colorControl1);
			this.Controls.Add(this.brightnessControl1);
			this.Controls.Add(this.colorModeButton);
			this.Name = "ManualRetouchControl";
			this.ResumeLayout(false);
		}
		/// <summary>
		/// While true, child ValueChanged events are not forwarded.
		/// </summary>
		private bool changing;
		private IContainer components;
		private Button colorModeButton;
		private Button resetButton;
		private BrightnessControl brightnessControl1;
		private ColorControl colorControl1;
	}
}
