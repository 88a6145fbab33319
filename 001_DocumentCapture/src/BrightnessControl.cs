using System;
using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// Brightness and contrast sliders of the manual retouch, each from -1 to 1 in steps of 0.01.
    /// </summary>
    public class BrightnessControl : UserControl
    {
        /// <summary>
        /// While true, value changes made by code start no timer and send no notice.
        /// </summary>
        private bool changing;

        public BrightnessControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised 500 ms after the last change made by the user.
        /// </summary>
        public event EventHandler ValueChaged;

        /// <summary>
        /// Gets or sets the brightness offset, -1 to 1.
        /// </summary>
        public float Brighness
        {
            get { return brightnessTrackBar.Value / 100f; }
            set { SetValue(brightnessValue, value); }
        }

        /// <summary>
        /// Gets or sets the contrast, -1 to 1.
        /// </summary>
        public float Contrast
        {
            get { return contrastTrackBar.Value / 100f; }
            set { SetValue(contrastValue, value); }
        }

        /// <summary>
        /// Sets both values without a notice.
        /// </summary>
        public void SetParameter(float brightness, float contrast)
        {
            Brighness = brightness;
            Contrast = contrast;
        }

        private void SetValue(NumericUpDown numeric, float value)
        {
            changing = true;
            numeric.Value = Math.Max(numeric.Minimum, Math.Min(numeric.Maximum, (decimal)Math.Round(value * 100)));
            changing = false;
        }

        private void trackBar_Scroll(object sender, EventArgs e)
        {
            // The assignment raises value_ValueChanged, which restarts the timer.
            NumericUpDown numeric = sender == brightnessTrackBar ? brightnessValue : contrastValue;
            numeric.Value = ((TrackBar)sender).Value;
        }

        private void value_ValueChanged(object sender, EventArgs e)
        {
            TrackBar trackBar = sender == brightnessValue ? brightnessTrackBar : contrastTrackBar;
            trackBar.Value = (int)((NumericUpDown)sender).Value;
            if (!changing)
            {
                timer1.Stop();
                timer1.Start();
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Stop();
            if (ValueChaged != null)
            {
                ValueChaged(this, EventArgs.Empty);
            }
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
            this.components = new System.ComponentModel.Container();
            this.brightnessLabel = new System.Windows.Forms.Label();
            this.brightnessTrackBar = new DocumentCapture.TransparentTrackBar();
            this.brightnessValue = new System.Windows.Forms.NumericUpDown();
            this.contrastLabel = new System.Windows.Forms.Label();
            this.contrastTrackBar = new DocumentCapture.TransparentTrackBar();
            this.contrastValue = new System.Windows.Forms.NumericUpDown();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.brightnessTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.brightnessValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.contrastTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.contrastValue)).BeginInit();
            this.SuspendLayout();
            this.brightnessLabel.Location = new System.Drawing.Point(3, 12);
            this.brightnessLabel.Name = "brightnessLabel";
            this.brightnessLabel.Size = new System.Drawing.Size(80, 16);
            this.brightnessLabel.Text = "Brightness:";
            this.brightnessTrackBar.AutoSize = false;
            this.brightnessTrackBar.Location = new System.Drawing.Point(86, 6);
            this.brightnessTrackBar.Maximum = 100;
            this.brightnessTrackBar.Minimum = -100;
            this.brightnessTrackBar.Name = "brightnessTrackBar";
            this.brightnessTrackBar.Size = new System.Drawing.Size(250, 30);
            this.brightnessTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.brightnessTrackBar.Scroll += new System.EventHandler(this.trackBar_Scroll);
            this.brightnessValue.Location = new System.Drawing.Point(342, 10);
            this.brightnessValue.Minimum = new decimal(new int[] { 100, 0, 0, -2147483648 });
            this.brightnessValue.Name = "brightnessValue";
            this.brightnessValue.Size = new System.Drawing.Size(60, 20);
            this.brightnessValue.ValueChanged += new System.EventHandler(this.value_ValueChanged);
            this.contrastLabel.Location = new System.Drawing.Point(3, 52);
            this.contrastLabel.Name = "contrastLabel";
            this.contrastLabel.Size = new System.Drawing.Size(80, 16);
            this.contrastLabel.Text = "Contrast:";
            this.contrastTrackBar.AutoSize = false;
            this.contrastTrackBar.Location = new System.Drawing.Point(86, 46);
            this.contrastTrackBar.Maximum = 100;
            this.contrastTrackBar.Minimum = -100;
            this.contrastTrackBar.Name = "contrastTrackBar";
            this.contrastTrackBar.Size = new System.Drawing.Size(250, 30);
            this.contrastTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.contrastTrackBar.Scroll += new System.EventHandler(this.trackBar_Scroll);
            this.contrastValue.Location = new System.Drawing.Point(342, 50);
            this.contrastValue.Minimum = new decimal(new int[] { 100, 0, 0, -2147483648 });
            this.contrastValue.Name = "contrastValue";
            this.contrastValue.Size = new System.Drawing.Size(60, 20);
            this.contrastValue.ValueChanged += new System.EventHandler(this.value_ValueChanged);
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            this.Controls.Add(this.brightnessLabel);
            this.Controls.Add(this.brightnessTrackBar);
            this.Controls.Add(this.brightnessValue);
            this.Controls.Add(this.contrastLabel);
            this.Controls.Add(this.contrastTrackBar);
            this.Controls.Add(this.contrastValue);
            this.Name = "BrightnessControl";
            this.Size = new System.Drawing.Size(410, 84);
            ((System.ComponentModel.ISupportInitialize)(this.brightnessTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.brightnessValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.contrastTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.contrastValue)).EndInit();
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label brightnessLabel;
        private TransparentTrackBar brightnessTrackBar;
        private System.Windows.Forms.NumericUpDown brightnessValue;
        private System.Windows.Forms.Label contrastLabel;
        private TransparentTrackBar contrastTrackBar;
        private System.Windows.Forms.NumericUpDown contrastValue;
        private System.Windows.Forms.Timer timer1;
    }
}
