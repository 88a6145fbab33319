/*
 * A fixed-size dialog edits a naming scheme of three parts: a fixed text, a date with its format
 * and a counter with its digits and start value. Every control change calls UpdateSample, which
 * builds a scheme through the NameScheme getter and shows its text. The getter builds a new scheme
 * from the controls on each read. The setter goes the other way, clearing the controls and then
 * filling them from the scheme's items.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// Edits a naming scheme: a fixed text, an optional date and an optional counter. It starts
    /// from "img", today's date and a 3-digit counter from 1 until NameScheme is set.
    /// </summary>
    internal class FileNameOptionDialogForm : Form
    {
        readonly TextBox nameText = new TextBox();
        readonly CheckBox dateCheck = new CheckBox();
        readonly TextBox dateFormatText = new TextBox();
        readonly CheckBox counterCheck = new CheckBox();
        readonly NumericUpDown digitsUpDown = new NumericUpDown();
        readonly NumericUpDown startUpDown = new NumericUpDown();
        readonly Label sampleLabel = new Label();

        public FileNameOptionDialogForm()
        {
            Text = Properties.Resources.FileName_Label;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 176);
            AddLabel(Properties.Resources.FileName_Label, 12, 15, 110);
            nameText.SetBounds(130, 12, 218, 22);
            nameText.Text = "img";
            dateCheck.Text = "Date";
            dateCheck.SetBounds(12, 42, 110, 22);
            dateCheck.Checked = true;
            dateFormatText.SetBounds(130, 42, 218, 22);
            dateFormatText.Text = ProjectUtility.GetDefaultDateFormat();
            counterCheck.Text = "Counter";
            counterCheck.SetBounds(12, 72, 110, 22);
            counterCheck.Checked = true;
            digitsUpDown.SetBounds(130, 72, 50, 22);
            // Digits stay in 1 to 9 and the start in 0 to 999999999; the setter clamps values to
            // these ranges because NumericUpDown throws on values outside Minimum and Maximum.
            digitsUpDown.Minimum = 1;
            digitsUpDown.Maximum = 9;
            digitsUpDown.Value = 3;
            AddLabel("Start", 190, 75, 48);
            startUpDown.SetBounds(240, 72, 108, 22);
            startUpDown.Maximum = 999999999;
            startUpDown.Value = 1;
            sampleLabel.SetBounds(12, 108, 336, 20);
            Controls.AddRange(new Control[] { nameText, dateCheck, dateFormatText, counterCheck, digitsUpDown, startUpDown, sampleLabel });
            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(176, 140, 80, 26);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(268, 140, 80, 26);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            // Handlers are attached after the defaults are set, so filling the controls above does
            // not rebuild the sample; the call at the end shows it once.
            nameText.TextChanged += delegate { UpdateSample(); };
            dateFormatText.TextChanged += delegate { UpdateSample(); };
            dateCheck.CheckedChanged += delegate { UpdateSample(); };
            counterCheck.CheckedChanged += delegate { UpdateSample(); };
            digitsUpDown.ValueChanged += delegate { UpdateSample(); };
            startUpDown.ValueChanged += delegate { UpdateSample(); };
            UpdateSample();
        }

        /// <summary>
        /// The scheme the controls describe; setting it shows its fixed text, date and counter.
        /// </summary>
        public FileNamingScheme NameScheme
        {
            get
            {
                FileNamingScheme scheme = new FileNamingScheme();
                // An empty name text adds no fixed item, so the name is then only the date and the
                // counter.
                if (nameText.Text.Length > 0)
                {
                    scheme.Add(new FixedStringCharacterNamingItem(nameText.Text, false));
                }
                if (dateCheck.Checked)
                {
                    // The date is DateTime.Now at each read, so the sample and the scheme the
                    // caller takes each hold the time of their own read.
                    scheme.Add(new DateTimeCharacterNamingItem(DateTime.Now, dateFormatText.Text));
                }
                if (counterCheck.Checked)
                {
                    scheme.Add(new CounterCharacterNamingItem((int)digitsUpDown.Value, (int)startUpDown.Value));
                }
                return scheme;
            }
            set
            {
                // Everything is turned off first, so a part the scheme lacks stays off; the date
                // format, digits and start keep their earlier values, though.
                nameText.Text = string.Empty;
                dateCheck.Checked = false;
                counterCheck.Checked = false;
                for (int i = 0; i < value.Count; i++)
                {
                    INamingSchemeItem item = value.GetItem(i);
                    // Fixed texts marked as directories are skipped, so folder parts never reach
                    // the name box; when one kind appears more than once, the last item wins.
                    if (item is FixedStringCharacterNamingItem && !item.IsDirectory)
                    {
                        nameText.Text = item.ToString();
                    }
                    else if (item is DateTimeCharacterNamingItem)
                    {
                        dateCheck.Checked = true;
                        dateFormatText.Text = ((DateTimeCharacterNamingItem)item).Format;
                    }
                    else if (item is CounterCharacterNamingItem)
                    {
                        CounterCharacterNamingItem counter = (CounterCharacterNamingItem)item;
                        counterCheck.Checked = true;
                        // Clamping keeps values out of range from throwing; e.g. 12 digits show as
                        // 9 and a negative counter as 0.
                        digitsUpDown.Value = Math.Max(1, Math.Min(9, counter.Digits));
                        startUpDown.Value = Math.Max(0, counter.Counter);
                    }
                }
            }
        }

        void AddLabel(string text, int x, int y, int width)
        {
            Label label = new Label();
            label.Text = text;
            label.SetBounds(x, y, width, 20);
            Controls.Add(label);
        }

        void UpdateSample()
        {
            try
            {
                // Each control change builds a fresh scheme through the getter and shows its text.
                sampleLabel.Text = NameScheme.ToString();
            }
            catch (FormatException)
            {
                // A FormatException while building the name blanks the sample instead of leaving
                // the change handler.
                sampleLabel.Text = string.Empty;
            }
        }
    }
}
