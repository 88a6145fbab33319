/*
 * The dialog is built in code: the constructor reads the product and company attributes and the
 * version, then places three labels and one OK button at fixed points in a 312x140 client area.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// Help > Version: the program's name, version and company from the assembly attributes.
    /// </summary>
    public class VersionDialog : Form
    {
        public VersionDialog()
        {
            Assembly assembly = typeof(VersionDialog).Assembly;
            string product = GetAttribute<AssemblyProductAttribute>(assembly, a => a.Product);
            string company = GetAttribute<AssemblyCompanyAttribute>(assembly, a => a.Company);
            string version = assembly.GetName().Version.ToString(3);

            Label nameLabel = new Label();
            nameLabel.Name = "nameLabel";
            nameLabel.AutoSize = true;
            nameLabel.Font = new Font(this.Font.FontFamily, 12F, FontStyle.Bold);
            nameLabel.Location = new Point(16, 16);
            nameLabel.Text = product;

            Label versionLabel = new Label();
            versionLabel.Name = "versionLabel";
            versionLabel.AutoSize = true;
            versionLabel.Location = new Point(16, 48);
            versionLabel.Text = "Version " + version;

            Label companyLabel = new Label();
            companyLabel.Name = "companyLabel";
            companyLabel.AutoSize = true;
            companyLabel.Location = new Point(16, 70);
            companyLabel.Text = company;

            Button okButton = new Button();
            okButton.Name = "okButton";
            okButton.Text = "OK";
            okButton.DialogResult = DialogResult.OK;
            // At 216 + 80 the button ends at 296, leaving the same 16-pixel margin on the right
            // that the labels have on the left.
            okButton.Location = new Point(216, 100);
            okButton.Size = new Size(80, 26);

            this.Text = product;
            this.ClientSize = new Size(312, 140);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.AcceptButton = okButton;
            // OK is both the accept and the cancel button, so Enter and Esc both close the dialog
            // with DialogResult.OK.
            this.CancelButton = okButton;
            this.Controls.Add(nameLabel);
            this.Controls.Add(versionLabel);
            this.Controls.Add(companyLabel);
            this.Controls.Add(okButton);
        }

        static string GetAttribute<T>(Assembly assembly, Func<T, string> value) where T : Attribute
        {
            T attribute = (T)Attribute.GetCustomAttribute(assembly, typeof(T));
            // A missing attribute yields an empty string, so its label stays blank instead of the
            // constructor failing. The selector picks which text of the attribute is shown.
            return attribute == null ? string.Empty : value(attribute);
        }
    }
}
