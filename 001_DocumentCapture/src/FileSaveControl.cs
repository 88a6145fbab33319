/*
 * A user control that edits a SaveSetting: a format list, a target folder choice (pictures,
 * documents or other), a folder box with a browse button, and an optional local-copy check box.
 * The control keeps a parallel list of formats so that the combo's selected index maps straight to
 * a SaveFormat. UpdateFormats fills that list from the filter, or from every enum value when no
 * filter is set. UpdateControls then pushes the current setting into the controls. Reading
 * SaveSettings writes the control state back into the same setting object and returns it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// Chooses the format and the target folder of a save, and whether a local copy is kept.
    /// </summary>
    public class FileSaveControl : UserControl
    {
        readonly ComboBox formatCombo = new ComboBox();
        readonly ComboBox folderCombo = new ComboBox();
        readonly TextBox folderText = new TextBox();
        readonly Button browseButton = new Button();
        readonly CheckBox createLocalCopyCheck = new CheckBox();
        readonly List<SaveFormat> formats = new List<SaveFormat>();
        SaveSetting saveSetting = new SaveSetting();
        SaveFormat[] formatFilter;

        public FileSaveControl()
        {
            Size = new Size(395, 120);
            AddLabel(Properties.Resources.FileType_Label, 6);
            AddLabel(Properties.Resources.String_TargetFolder, 36);
            formatCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            formatCombo.SetBounds(115, 3, 275, 22);
            folderCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            folderCombo.SetBounds(115, 33, 275, 22);
            // The combo index is cast to and from TargetFolderIndex, so the order of these entries
            // must follow that enum's numbering.
            folderCombo.Items.AddRange(new object[] {
                PropertyFormatter.GetString(TargetFolderIndex.MyPicture, null),
                PropertyFormatter.GetString(TargetFolderIndex.Document, null),
                "Other" });
            folderCombo.SelectedIndexChanged += folderCombo_SelectedIndexChanged;
            folderText.SetBounds(115, 63, 205, 22);
            browseButton.Text = "...";
            browseButton.SetBounds(325, 62, 65, 24);
            browseButton.Click += browseButton_Click;
            createLocalCopyCheck.Text = "Keep a copy in the folder";
            createLocalCopyCheck.SetBounds(115, 93, 275, 22);
            // Hidden until a caller sets ShowSaveLocalCopy.
            createLocalCopyCheck.Visible = false;
            Controls.AddRange(new Control[] { formatCombo, folderCombo, folderText, browseButton, createLocalCopyCheck });
            // Formats must be listed first, because UpdateControls looks up the setting's format
            // in that list.
            UpdateFormats();
            UpdateControls();
        }

        /// <summary>
        /// The setting shown; reading it takes the choices made in the control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SaveSetting SaveSettings
        {
            get
            {
                // With no format selected, the setting keeps the format it already had.
                if (formatCombo.SelectedIndex >= 0)
                {
                    // formats and the combo items are filled in the same order, so the combo index
                    // is also an index into formats.
                    saveSetting.Format = formats[formatCombo.SelectedIndex];
                }
                saveSetting.TargetFolderIndex = (TargetFolderIndex)folderCombo.SelectedIndex;
                saveSetting.TargetFolder = folderText.Text;
                return saveSetting;
            }
            set
            {
                // The reference is kept, not copied, so a later read of SaveSettings changes the
                // caller's object.
                saveSetting = value;
                UpdateControls();
            }
        }

        /// <summary>
        /// The formats offered; null offers all.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SaveFormat[] FormatFilter
        {
            get { return formatFilter; }
            set
            {
                formatFilter = value;
                // Refilling the formats clears the combo, so the selection has to be restored from
                // the setting afterwards.
                UpdateFormats();
                UpdateControls();
            }
        }

        public bool CreateLocalCopy
        {
            get { return createLocalCopyCheck.Checked; }
            set { createLocalCopyCheck.Checked = value; }
        }

        public bool ShowSaveLocalCopy
        {
            get { return createLocalCopyCheck.Visible; }
            set { createLocalCopyCheck.Visible = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string RegistryKeyName { get; set; }

        void AddLabel(string text, int y)
        {
            Label label = new Label();
            label.Text = text;
            label.SetBounds(0, y, 110, 20);
            Controls.Add(label);
        }

        void UpdateFormats()
        {
            // Both lists are cleared together so that they stay the same length and order.
            formats.Clear();
            formatCombo.Items.Clear();
            // A null filter offers every SaveFormat value, in enum order.
            foreach (SaveFormat format in formatFilter ?? (SaveFormat[])Enum.GetValues(typeof(SaveFormat)))
            {
                formats.Add(format);
                formatCombo.Items.Add(PropertyFormatter.GetString(format));
            }
        }

        void UpdateControls()
        {
            int index = formats.IndexOf(saveSetting.Format);
            // If the stored format is not on offer, the first offered format is selected, and the
            // getter will write it back. The index is -1 only when the list is empty.
            formatCombo.SelectedIndex = index >= 0 ? index : (formats.Count > 0 ? 0 : -1);
            // The folder text is set before the folder index, so the handler below sees the stored
            // folder and only falls back to the pictures folder when the stored folder is empty.
            folderText.Text = saveSetting.TargetFolder;
            folderCombo.SelectedIndex = (int)saveSetting.TargetFolderIndex;
            // Called directly because setting an unchanged SelectedIndex raises no event, and the
            // folder box's enabled state still has to match the choice.
            folderCombo_SelectedIndexChanged(folderCombo, EventArgs.Empty);
        }

        /// <summary>
        /// The typed folder is used for Other only; choosing Other with no folder starts from the
        /// pictures folder.
        /// </summary>
        void folderCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            bool other = folderCombo.SelectedIndex == (int)TargetFolderIndex.Other;
            if (other && folderText.Text.Length == 0)
            {
                // An empty folder box under Other gets the pictures folder, so the setting never
                // carries an empty custom folder from this path.
                folderText.Text = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }
            // For the two fixed folders the text stays in the box but cannot be edited.
            folderText.Enabled = other;
        }

        void browseButton_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                // Browsing starts from the folder in the box.
                dialog.SelectedPath = folderText.Text;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    folderText.Text = dialog.SelectedPath;
                    // Switching to Other runs the change handler, which enables the box. The box
                    // already holds the chosen path, so that path is kept.
                    folderCombo.SelectedIndex = (int)TargetFolderIndex.Other;
                }
            }
        }
    }
}
