using System;
using System.Drawing;
using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// Rows of a slider and a number box, each from -100 to 100, for the manual retouch: the base
    /// of <see cref="BrightnessControl"/> and <see cref="ColorControl"/>.
    /// </summary>
    public class RetouchSliderControl : UserControl
    {
        /// <summary>
        /// While true, value changes made by code start no timer and send no notice.
        /// </summary>
        private bool changing;

        /// <summary>
        /// Makes one row for each label text, top to bottom.
        /// </summary>
        protected RetouchSliderControl(params string[] texts)
        {
            this.trackBars = new TransparentTrackBar[texts.Length];
            this.values = new NumericUpDown[texts.Length];
            InitializeComponent(texts);
        }

        /// <summary>
        /// Raised 500 ms after the last change made by the user.
        /// </summary>
        public event EventHandler ValueChanged;

        protected int GetValue(int row)
        {
            return trackBars[row].Value;
        }

        /// <summary>
        /// Sets the value of a row, kept within its range, without a notice.
        /// </summary>
        protected void SetValue(int row, int value)
        {
            changing = true;
            values[row].Value = Math.Max(values[row].Minimum, Math.Min(values[row].Maximum, value));
            changing = false;
        }

        private void trackBar_Scroll(object sender, EventArgs e)
        {
            // The assignment raises value_ValueChanged, which restarts the timer.
            int row = Array.IndexOf(trackBars, sender);
            values[row].Value = trackBars[row].Value;
        }

        private void value_ValueChanged(object sender, EventArgs e)
        {
            int row = Array.IndexOf(values, sender);
            trackBars[row].Value = (int)values[row].Value;
            if (!changing)
            {
                timer1.Stop();
                timer1.Start();
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Stop();
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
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

        private void InitializeComponent(string[] texts)
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            for (int i = 0; i < texts.Length; i++)
            {
                Label label = new Label();
                label.Location = new Point(3, 8 + i * 28);
                label.Size = new Size(80, 16);
                label.Text = texts[i];
                this.trackBars[i] = new TransparentTrackBar();
                ((System.ComponentModel.ISupportInitialize)(this.trackBars[i])).BeginInit();
                this.trackBars[i].AutoSize = false;
                this.trackBars[i].Location = new Point(86, 2 + i * 28);
                this.trackBars[i].Maximum = 100;
                this.trackBars[i].Minimum = -100;
                this.trackBars[i].Size = new Size(250, 28);
                this.trackBars[i].TickStyle = TickStyle.None;
                this.trackBars[i].Scroll += new EventHandler(this.trackBar_Scroll);
                ((System.ComponentModel.ISupportInitialize)(this.trackBars[i])).EndInit();
                this.values[i] = new NumericUpDown();
                this.values[i].Location = new Point(342, 6 + i * 28);
                this.values[i].Minimum = -100;
                this.values[i].Size = new Size(60, 20);
                this.values[i].ValueChanged += new EventHandler(this.value_ValueChanged);
                this.Controls.Add(label);
                this.Controls.Add(this.trackBars[i]);
                this.Controls.Add(this.values[i]);
            }
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            this.Size = new System.Drawing.Size(410, 84);
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The rows' sliders and number boxes, top to bottom.
        /// </summary>
        private readonly TransparentTrackBar[] trackBars;
        private readonly NumericUpDown[] values;
        private System.Windows.Forms.Timer timer1;
    }
}
