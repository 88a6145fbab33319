using System.Drawing;
using System.Windows.Forms;
using DocumentCaptureCore;

namespace DocumentCapture
{
    /// <summary>
    /// Asks what to do with a file name that already exists: save under a new name, overwrite,
    /// or cancel the save. Mode holds the answer (Cancel when the window is closed).
    /// </summary>
    internal class FileNamePromptForm : Form
    {
        public FileNamePromptForm()
        {
            Mode = FileNameCreationMode.Cancel;
            Text = Properties.Resources.String_AppName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 100);
            Label message = new Label();
            message.Text = Properties.Resources.Message_SameNameExist;
            message.SetBounds(12, 12, 336, 40);
            Controls.Add(message);
            AddButton("New name", FileNameCreationMode.New, 12);
            AddButton("Overwrite", FileNameCreationMode.Overwrite, 128);
            CancelButton = AddButton("Cancel", FileNameCreationMode.Cancel, 244);
            AcceptButton = (Button)Controls[1];
        }

        public FileNameCreationMode Mode { get; private set; }

        Button AddButton(string text, FileNameCreationMode mode, int x)
        {
            Button button = new Button();
            button.Text = text;
            button.SetBounds(x, 64, 104, 26);
            button.DialogResult = mode == FileNameCreationMode.Cancel ? DialogResult.Cancel : DialogResult.OK;
            button.Click += delegate { Mode = mode; };
            Controls.Add(button);
            return button;
        }
    }
}
