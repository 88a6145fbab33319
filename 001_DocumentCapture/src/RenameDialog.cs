/*
 * Collects a new name, returning it trimmed and keeping OK disabled while the text is empty or
 * whitespace-only.
 */
using System;
using System.Windows.Forms;

namespace DocumentCapture
{
    public partial class RenameDialog : Form
    {
        public RenameDialog()
        {
            InitializeComponent();
        }

        public string RenameText
        {
            get
            {
                return this.renameText.Text.Trim();
            }

            set
            {
                this.renameText.Text = value;
                // Also checked here so a preset value like "  " leaves OK disabled.
                this.okButton.Enabled = this.renameText.Text.Trim().Length > 0;
            }
        }

        private void renameText_TextChanged(object sender, EventArgs e)
        {
            this.okButton.Enabled = this.renameText.Text.Trim().Length > 0;
        }
    }
}
