/*
 * Hosts a button that opens RedeyeCorrectionForm on the effect's original image and copies the
 * result back into the effect. The click handler gives the dialog the current auto-removal flag
 * and copies of the current target areas. On OK it replaces effect.Params with what the dialog
 * returns and raises ValueChanged; on Cancel the effect keeps its old parameters. Any exception
 * during the exchange ends in a generic error message box, and infoLabel's visibility tracks the
 * auto-removal flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
namespace DocumentCapture
{
    public partial class RedeyeControl : EffectControl
    {
        readonly RedeyeCorrectionEffect effect;
        public RedeyeControl(RedeyeCorrectionEffect effect)
        {
            InitializeComponent();
            this.effect = effect;
        }

        public event EventHandler ValueChanged;

        const int MaxImageSize = 50000000;

        private void manualCorrectionButton_Click(object sender, EventArgs e)
        {
            try
            {
                using (RedeyeCorrectionForm fc = new RedeyeCorrectionForm(effect))
                {

                    using (Bitmap targetbmp = effect.CreateOriginalImage())
                    {
                        if (targetbmp != null)
                        {
                            // The limit counts pixels, not bytes: an 8000 x 7000 image is
                            // 56,000,000 pixels, so it throws here and the catch below shows the
                            // error message instead of opening the dialog.
                            if (targetbmp.Width * targetbmp.Height > MaxImageSize)
                            {
                                throw new ArgumentOutOfRangeException("bmp");
                            }

                            fc.TargetImage = targetbmp;
                            fc.AutoCorrectionEnabled = effect.Params.EnableAutoRedeyeRemoval;
                            List<RedeyeFixDrawParameter> newlist = new List<RedeyeFixDrawParameter>();
                            foreach (RedeyeFixDrawParameter prm in effect.Params.Targets)
                            {
                                // The dialog's timer rewrites HueOffset and BrightnessOffset on
                                // list entries in place, so new instances are built from the
                                // current ones rather than handing over the effect's own objects.
                                newlist.Add(new RedeyeFixDrawParameter(prm));
                            }
                            fc.DrawParams = newlist.ToArray();
                            fc.ProcessImage();
                            if (fc.ShowDialog(this) == DialogResult.OK)
                            {
                                effect.Params = new RedeyeRemovalParameters(fc.AutoCorrectionEnabled, fc.DrawParams);
                                if (ValueChanged != null)
                                {
                                    ValueChanged(this, EventArgs.Empty);
                                }
                            }
                            infoLabel.Visible = effect.Params.EnableAutoRedeyeRemoval;
                        }
                    }
                    // Auto-correction and rebuilds in the dialog can replace targetbmp with other
                    // bitmaps, which the using block on targetbmp would not release, so the form's
                    // current image is released here.
                    fc.DisposeImage();
                }
            }
            catch
            {
                MessageBox.Show(this, Properties.Resources.Message_UnknownError,
                    Properties.Resources.String_AppName, 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);

            }

        }

        public bool EnableAutoRedeyeRemoval
        {
            get
            {
                return infoLabel.Visible;
            }
            set
            {
                infoLabel.Visible = value;
            }
        }

    }
}
