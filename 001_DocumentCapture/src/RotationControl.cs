/*
 * Four radio buttons stand for the RotationEffectAngle values, and Angle maps between the checked
 * button and its angle both ways. InitializeComponent checks noneRadio before any handler is
 * attached, so a new control reads None without raising a notice. The constructor then puts the
 * resource texts on the buttons. All four buttons share radio_CheckedChanged, which turns one
 * change into one ValueChanged.
 */
using System;
using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// Chooses the quarter or half turn of <see cref="RotationEffect"/>.
    /// </summary>
    public class RotationControl : EffectControl
    {
        /// <summary>
        /// Raised when another angle is checked, by the user or by <see cref="Angle"/>.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Gets or sets the checked angle.
        /// </summary>
        public RotationEffectAngle Angle
        {
            // Tests the turning buttons first, so None is returned both when noneRadio is checked
            // and when no button is.
            get
            {
                if (leftRadio.Checked)
                {
                    return RotationEffectAngle.CounterClockwise;
                }
                if (rightRadio.Checked)
                {
                    return RotationEffectAngle.Clockwise;
                }
                if (rot180Radio.Checked)
                {
                    return RotationEffectAngle.Rot180;
                }
                return RotationEffectAngle.None;
            }
            set
            {
                // A value without its own button, such as one cast from an out-of-range number,
                // selects noneRadio. Setting the angle already checked changes no Checked value,
                // so it raises no notice.
                RadioButton target = value == RotationEffectAngle.CounterClockwise ? leftRadio
                    : value == RotationEffectAngle.Clockwise ? rightRadio
                    : value == RotationEffectAngle.Rot180 ? rot180Radio : noneRadio;
                // The others are cleared first, so the notice raised by the target reads its angle.
                foreach (RadioButton radio in new RadioButton[] { noneRadio, leftRadio, rightRadio, rot180Radio })
                {
                    if (radio != target)
                    {
                        radio.Checked = false;
                    }
                }
                target.Checked = true;
            }
        }

        public RotationControl()
        {
            InitializeComponent();
            noneRadio.Text = Properties.Resources.ScanOrientation_0;
            leftRadio.Text = Properties.Resources.ScanOrientation_Left90;
            rightRadio.Text = Properties.Resources.ScanOrientation_Right90;
            rot180Radio.Text = Properties.Resources.ScanOrientation_180;
        }

        private void radio_CheckedChanged(object sender, EventArgs e)
        {
            // Only the newly checked button reports, so one change gives one notice.
            if (((RadioButton)sender).Checked && ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The buttons sit in one row, each three pixels right of the one before: 3 + 110 + 3 gives
        /// 116, 116 + 130 + 3 gives 249, and 249 + 130 + 3 gives 382.
        /// </summary>
        private void InitializeComponent()
        {
            this.noneRadio = new System.Windows.Forms.RadioButton();
            this.leftRadio = new System.Windows.Forms.RadioButton();
            this.rightRadio = new System.Windows.Forms.RadioButton();
            this.rot180Radio = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            this.noneRadio.Checked = true;
            this.noneRadio.Location = new System.Drawing.Point(3, 6);
            this.noneRadio.Name = "noneRadio";
            this.noneRadio.Size = new System.Drawing.Size(110, 20);
            this.noneRadio.TabStop = true;
            this.noneRadio.CheckedChanged += new System.EventHandler(this.radio_CheckedChanged);
            this.leftRadio.Location = new System.Drawing.Point(116, 6);
            this.leftRadio.Name = "leftRadio";
            this.leftRadio.Size = new System.Drawing.Size(130, 20);
            this.leftRadio.CheckedChanged += new System.EventHandler(this.radio_CheckedChanged);
            this.rightRadio.Location = new System.Drawing.Point(249, 6);
            this.rightRadio.Name = "rightRadio";
            this.rightRadio.Size = new System.Drawing.Size(130, 20);
            this.rightRadio.CheckedChanged += new System.EventHandler(this.radio_CheckedChanged);
            this.rot180Radio.Location = new System.Drawing.Point(382, 6);
            this.rot180Radio.Name = "rot180Radio";
            this.rot180Radio.Size = new System.Drawing.Size(110, 20);
            this.rot180Radio.CheckedChanged += new System.EventHandler(this.radio_CheckedChanged);
            this.Controls.Add(this.noneRadio);
            this.Controls.Add(this.leftRadio);
            this.Controls.Add(this.rightRadio);
            this.Controls.Add(this.rot180Radio);
            this.Name = "RotationControl";
            this.Size = new System.Drawing.Size(500, 32);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.RadioButton noneRadio;
        private System.Windows.Forms.RadioButton leftRadio;
        private System.Windows.Forms.RadioButton rightRadio;
        private System.Windows.Forms.RadioButton rot180Radio;
    }
}
