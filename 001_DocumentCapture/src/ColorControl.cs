using System;
using System.Drawing;
using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// Red, green and blue shift sliders of the manual retouch, each from -100 to 100, which keeps
    /// every shifted channel inside ManualRetouchEffect's limit table.
    /// </summary>
    public class ColorControl : UserControl
    {
        /// <summary>
        /// While true, value changes made by code start no timer and send no notice.
        /// </summary>
        private bool changing;

        public ColorControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised 500 ms after the last change made by the user.
        /// </summary>
        public event EventHandler ValueChaged;

        public int Red
        {
            get { return trackBars[0].Value; }
            set { SetValue(0, value); }
        }

        public int Green
        {
            get { return trackBars[1].Value; }
            set { SetValue(1, value); }
        }

        public int Blue
        {
            get { return trackBars[2].Value; }
            set { SetValue(2, value); }
        }

        /// <summary>
        /// Sets the three shifts without a notice.
        /// </summary>
        public void SetParameter(int red, int green, int blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        private void SetValue(int channel, int value)
        {
            changing = true;
            values[channel].Value = Math.Max(values[channel].Minimum, Math.Min(values[channel].Maximum, value));
            changing = false;
        }

        private void trackBar_Scroll(object sender, EventArgs e)
        {
            // The assignment raises value_ValueChanged, which restarts the timer.
            int channel = Array.IndexOf(trackBars, sender);
            values[channel].Value = trackBars[channel].Value;
        }

        private void value_ValueChanged(object sender, EventArgs e)
        {
            int channel = Array.IndexOf(values, sender);
            trackBars[channel].Value = (int)values[channel].Value;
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
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            string[] texts = { "Red:", "Green:", "Blue:" };
            for (int i = 0; i < 3; i++)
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
            this.Name = "ColorControl";
            this.Size = new System.Drawing.Size(410, 84);
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Red, green and blue, in that order.
        /// </summary>
        private readonly TransparentTrackBar[] trackBars = new TransparentTrackBar[3];
        private readonly NumericUpDown[] values = new NumericUpDown[3];
        private System.Windows.Forms.Timer timer1;
    }
}
