/*
 * Presents a dialog for choosing and editing the saved actions of one action manager, next to an
 * embedded FileSaveControl whose options the public properties forward. SetActionManager must be
 * called after construction: it fills the header from the manager, loads the manager's actions
 * into the settings combo and builds the manager's setting control once. Combo index 0 is a
 * no-selection entry, and combo index i+1 shows actions[i]. Choosing an entry reloads the list and
 * loads that action into the setting control, while Save, Save As, Rename, Delete and OK write the
 * whole list back through ActionStore.Update after any change to it. The updating flag stops the
 * selection handler while the code moves the selection itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Mivolix.Action;

namespace DocumentCapture
{
    /// <summary>
    /// Settings dialog for transfer targets.
    /// </summary>
    public partial class TransferToolForm : Form
    {
        /// <summary>
        /// Set by SetActionManager; supplies the name, icon, type id, stored projects and setting
        /// control used throughout the dialog.
        /// </summary>
        private ActionManager actionManager;
        private ActionStore actionDb;
        /// <summary>
        /// Created once by BuildSettingUI and reused; selecting an entry loads that action into it,
        /// and Save As builds the new action from its current values.
        /// </summary>
        private IActionSettingUI2 settingUI;

        /// <summary>
        /// Runs parallel to the combo items shifted by one: actions[i] is shown at combo index i+1,
        /// because index 0 holds the no-selection entry.
        /// </summary>
        private List<IAction> actions = new List<IAction>();

        /// <summary>
        /// True while the code itself changes the combo selection, so
        /// settingListCombo_SelectedIndexChanged returns at once instead of rebuilding the list.
        /// </summary>
        private bool updating = false;

        #region Properties

        /// <summary>
        /// Whether to create a local copy of the image.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CreateLocalCopy
        {
            // Forwards to the embedded FileSaveControl; the form keeps no copy of its own.
            get { return fileSaveControl1.CreateLocalCopy; }
            set { fileSaveControl1.CreateLocalCopy = value; }
        }

        /// <summary>
        /// Settings for the save dialog.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SaveSetting SaveSetting
        {
            get { return fileSaveControl1.SaveSettings; }
            set { fileSaveControl1.SaveSettings = value; }
        }

        /// <summary>
        /// Permissable save formats.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SaveFormat[] FormatFilter
        {
            get { return fileSaveControl1.FormatFilter; }
            set { fileSaveControl1.FormatFilter = value; }
        }

        /// <summary>
        /// Gets the selected action id.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Guid TargetActionId
        {
            get
            {
                // Combo index 0 or -1 yields Guid.Empty; for example, index 3 returns
                // actions[2].Id when at least three actions exist.
                if (actions.Count > settingListCombo.SelectedIndex-1 && settingListCombo.SelectedIndex >= 1)
                {
                    return actions[settingListCombo.SelectedIndex - 1].Id;
                }
                else
                {
                    return Guid.Empty;
                }
            }
            set
            {
                // Selects the combo entry of the first action with a matching Id; an unknown Id
                // leaves the selection unchanged.
                for (int i = 0; i < actions.Count; i++)
                {
                    if (actions[i].Id == value)
                    {
                        if (settingListCombo.Items.Count > i + 1)
                        {
                            settingListCombo.SelectedIndex = i + 1;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TransferToolForm"/> class.
        /// </summary>
        public TransferToolForm()
        {
            InitializeComponent();

            // default save settings
            fileSaveControl1.SaveSettings = new SaveSetting();
            // Shows the local-copy option that the designer setup hides.
            fileSaveControl1.ShowSaveLocalCopy = true;

            // The tool strips get the form's font explicitly so their text matches the rest of the
            // dialog.
            destinationSectionToolStrip.Font = Font;
            settingToolStrip.Font = Font;

            // Each strip gets its own renderer, which paints its background in the form's
            // BackColor.
            destinationSectionToolStrip.Renderer = new ToolCustomRenderer(this);
            settingToolStrip.Renderer = new ToolCustomRenderer(this);
        }

        #endregion

        /// <summary>
        /// Sets the image database.
        /// </summary>
        /// <param name="imageDatabase">The image database.</param>
        public void SetImageDatabase(ImageDatabase imageDatabase)
        {
        }

        /// <summary>
        /// Must run before the dialog is used, because it stores the store and the manager, fills
        /// the header and the combo, and builds the setting control. Returns false only when
        /// building that control throws NotSupportedException; any other exception from it is
        /// swallowed and true is returned.
        /// </summary>
        internal bool SetActionManager(ActionStore actionDb, ActionManager am)
        {
            this.actionManager = am;
            this.actionDb = actionDb;

            if (actionManager != null)
            {
                toolLabel2.Text = actionManager.Name;
                // An icon file that cannot be loaded leaves the header without an image instead of
                // failing.
                try
                {
                    toolIconPicture2.Image = new Bitmap(actionManager.Icon32File);
                }
                catch
                {
                    toolIconPicture2.Image = null;
                }

                UpdateActionList();
            }
            try
            {
                BuildSettingUI();
            }
            catch (NotSupportedException)
            {
                return false;
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Runs once per form; later calls keep the existing control, so the change handler is not
        /// subscribed a second time.
        /// </summary>
        private void BuildSettingUI()
        {
            if (settingUI != null)
            {
                return;
            }

            settingUI = actionManager.CreateSettingControl();
            if (settingUI != null)
            {
                settingUI.SettingValueChanged += settingUI_SettingValueChanged;
                destinationSettingPanel.Controls.Clear();
                Control ctrl = settingUI.CreateControl();
                if (ctrl != null)
                {
                    // The panel takes the control's height and keeps its width, and the control
                    // sits 16 pixels in from the left.
                    destinationSettingPanel.ClientSize = new Size(destinationSettingPanel.ClientSize.Width, ctrl.Height);
                    ctrl.Location = new Point(16, 0);
                    destinationSettingPanel.Controls.Add(ctrl);
                }
            }

            // Sets the OK button's initial state from the new control's validity.
            ValidateSettings();
        }

        private void settingUI_SettingValueChanged(object sender, EventArgs e)
        {
            ValidateSettings();
        }

        private void ValidateSettings()
        {
            if (settingUI != null)
            {
                // Without a setting control, the OK button keeps its current state.
                okButton.Enabled = settingUI.IsValidSetting;
            }
        }

        private void UpdateActionList()
        {
            if (actionManager == null || actionDb == null)
            {
                return;
            }
            // Passing true selects the no-selection entry.
            BuildActionList(actionManager, true);
            settingListCombo.Enabled = (settingListCombo.Items.Count > 0);
        }

        private void BuildActionList(ActionManager manager, bool selectDefault)
        {
            // Starts a fresh list each time, so in-memory edits are replaced by actions recreated
            // from manager.Actions through actionDb.
            actions = new List<IAction>();
            settingListCombo.Items.Clear();
            settingListCombo.Items.Add(Properties.Resources.String_NoSelection);
            foreach (ActionProject projectInfo in manager.Actions)
            {
                // Projects for which CreateAction returns null are left out of both lists, keeping
                // actions and the combo items aligned.
                IAction action = actionDb.CreateAction(manager.TypeId, projectInfo.Uid);
                if (action != null)
                {
                    actions.Add(action);
                    settingListCombo.Items.Add(action.Name);
                }
            }
            // When selectDefault is false, the caller sets the selection itself.
            if (settingListCombo.Items.Count > 0 && selectDefault)
            {
                settingListCombo.SelectedIndex = 0;
            }
        }

        private IAction[] CreateActionList()
        {
            return actions.ToArray();
        }

        #region Event Handlers

        private void destinationCombo_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.DesiredType == typeof(string))
            {
                e.Value = ((IAction)e.ListItem).Name;
            }
        }

        /// <summary>
        /// OK writes the whole action list back before the dialog closes with DialogResult.OK.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            SaveActionSettings();
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            HelpUtility.ShowHelp(this, 4608);
        }
        #endregion

        /// <summary>
        /// Clicking the button part opens the same menu as the arrow.
        /// </summary>
        private void editSettingButton_ButtonClick_1(object sender, EventArgs e)
        {
            editSettingButton.ShowDropDown();
        }

        private void saveMenuItem_Click(object sender, EventArgs e)
        {
            SaveActionSettings();
        }

        /// <summary>
        /// Persists every entry of actions in one Update call under the manager's type id; a
        /// failure is reported only through the generic error message.
        /// </summary>
        private void SaveActionSettings()
        {
            try
            {
                actionDb.Update(actionManager.TypeId, actions.ToArray());
            }
            catch
            {
                MessageBox.Show(Properties.Resources.Message_UnknownError, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void saveAsMenuItem_Click(object sender, EventArgs e)
        {
            using (RenameDialog dlg = new RenameDialog())
            {
                dlg.Text = Properties.Resources.String_SaveAs;
                dlg.RenameText = string.Empty;
                bool rename = false;
                // Reopens the name dialog until the name is unique or the user cancels; cancelling
                // saves nothing.
                while (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    if (IsValidName(Guid.Empty, dlg.RenameText))
                    {
                        rename = true;
                        break;
                    }
                    MessageBox.Show(Properties.Resources.Message_SameNameExist, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                if (rename)
                {
                    SaveSettingAs(dlg.RenameText);
                }
            }
        }

        /// <summary>
        /// A name is valid when no other action has it; the action with actionId is skipped, so
        /// renaming an action to its own name passes, and Save As passes Guid.Empty. The comparison
        /// is exact and case-sensitive.
        /// </summary>
        private bool IsValidName(Guid actionId, string name)
        {
            foreach (IAction action in actions)
            {
                if (action.Name == name && action.Id != actionId)
                {
                    return false;
                }
            }

            return true;
        }

        private void SaveSettingAs(string settingName)
        {
            // Blocks the selection handler for the index change below, which would otherwise
            // rebuild the list before the new action is written.
            updating = true;
            try
            {
                // Problem: If the user has configured the settings but has not
                // selected anything from the combo box, the selected action is empty.
                IAction action = settingUI.CreateAction();   // Create action even if Settings is not being changed
                BuildActionList(this.actionManager, false);
                action.Name = settingName;
                actions.Add(action);
                settingListCombo.Items.Add(settingName);
                // Selects the new entry; for example, with two stored actions it lands at combo
                // index 3.
                settingListCombo.SelectedIndex = settingListCombo.Items.Count - 1;
                // From here the setting control edits the newly created action.
                settingUI.Action = action;

                // Stores the whole list, with the new action included, under the new action's type
                // id.
                actionDb.Update(action.TypeId, actions.ToArray());
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.Message_UnknownError, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            updating = false;
        }

        private void renameMenuItem_Click(object sender, EventArgs e)
        {
            using (RenameDialog dlg = new RenameDialog())
            {
                bool rename = false;
                // Starts from the selected entry's current name; the menu item is enabled only
                // when a saved action, at index above 0, is selected.
                dlg.RenameText = (string)settingListCombo.Items[settingListCombo.SelectedIndex];
                while (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    if (IsValidName(actions[settingListCombo.SelectedIndex-1].Id, dlg.RenameText))
                    {
                        rename = true;
                        break;
                    }
                    MessageBox.Show(Properties.Resources.Message_SameNameExist, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                if (rename)
                {
                    RenameAction(dlg.RenameText);
                }
            }
        }

        /// <summary>
        /// Swaps the combo text in place while updating is set, so reselecting the index does not
        /// rebuild the list, then renames the matching action and writes the list.
        /// </summary>
        private void RenameAction(string actionName)
        {
            updating = true;
            int index = settingListCombo.SelectedIndex;
            settingListCombo.Items.RemoveAt(index);
            settingListCombo.Items.Insert(index, actionName);
            settingListCombo.SelectedIndex = index;

            try
            {
                actions[settingListCombo.SelectedIndex-1].Name = actionName;
                actionDb.Update(actions[settingListCombo.SelectedIndex-1].TypeId, actions.ToArray());
            }
            catch
            {
                MessageBox.Show(Properties.Resources.Message_UnknownError, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            updating = false;
        }

        private void deleteMenuItem_Click(object sender, EventArgs e)
        {
            updating = true;
            // The no-selection entry at index 0 cannot be deleted.
            if (settingListCombo.SelectedIndex > 0)
            {
                int selectIndex = settingListCombo.SelectedIndex;
                settingListCombo.Items.RemoveAt(settingListCombo.SelectedIndex);
                // The combo item is removed and the placeholder selected while updating is set;
                // for example, deleting combo index 3 then removes actions[2].
                settingListCombo.SelectedIndex = 0;
                DeleteAction(selectIndex - 1);
            }
            updating = false;
        }

        private void DeleteAction(int index)
        {
            try
            {
                actions.RemoveAt(index);
                actionDb.Update(actionManager.TypeId, actions.ToArray());
            }
            catch
            {
                MessageBox.Show(Properties.Resources.Message_UnknownError, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Refreshes the menu each time it opens. With the placeholder selected, only Save As can
        /// be enabled, and Save As also needs valid settings and fewer than 30 actions.
        /// </summary>
        private void editSettingButton_DropDownOpening(object sender, EventArgs e)
        {
            if (settingListCombo.SelectedIndex <= 0)
            {
                renameMenuItem.Enabled = false;
                saveAsMenuItem.Enabled = (IsValidSetting() && actions.Count < 30);
                saveMenuItem.Enabled = false;
                deleteMenuItem.Enabled = false;
            }
            else
            {
                renameMenuItem.Enabled = true;
                saveAsMenuItem.Enabled = (IsValidSetting() && actions.Count < 30);
                saveMenuItem.Enabled = IsValidSetting();
                deleteMenuItem.Enabled = true;
            }
        }

        /// <summary>
        /// Returns false when the setting control is missing or its validity check throws.
        /// </summary>
        private bool IsValidSetting()
        {
            try
            {
                return settingUI.IsValidSetting;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Gets or sets the default action.
        /// </summary>
        public IAction DefaultAction
        {
            get
            {
                return settingUI.Action;
            }
            // Loads the given action into the setting control and updates the OK button; any error
            // is ignored.
            set
            {
                try
                {
                    settingUI.Action = value;
                    ValidateSettings();
                }
                catch
                {
                }
            }
        }

        private void ShowSettings()
        {
            try
            {
                // Only saved entries load into the setting control; the placeholder leaves the
                // current settings untouched.
                if (settingListCombo.SelectedIndex > 0
                    && settingListCombo.SelectedIndex-1 < actions.Count)
                {
                    settingUI.Action = actions[settingListCombo.SelectedIndex-1];
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// A user selection reloads the action list and restores the same index if it still exists,
        /// otherwise the placeholder. It then shows that action's settings and revalidates, and the
        /// updating flag keeps the handler's own index changes from re-entering it.
        /// </summary>
        private void settingListCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (updating)
            {
                return;
            }
            try
            {
                updating = true;
                int index = settingListCombo.SelectedIndex;
                BuildActionList(actionManager, false);
                if (index >= 0 && index < settingListCombo.Items.Count)
                {
                    settingListCombo.SelectedIndex = index;
                }
                else if (settingListCombo.Items.Count > 0)
                {
                    settingListCombo.SelectedIndex = 0;
                }
                ShowSettings();
                ValidateSettings();
            }
            catch
            {
            }
            updating = false;
        }

        /// <summary>
        /// Disable save setting
        /// </summary>
        public bool DisableSaveSetting
        {
            // Inverts FileSaveControl.Enabled, so true disables the save options.
            get
            {
                return !fileSaveControl1.Enabled;
            }
            set
            {
                fileSaveControl1.Enabled = !value;
            }
        }

        /// <summary>
        /// ToolStrip Renderer class (Change toolStrip background color)
        /// </summary>
        public class ToolCustomRenderer : ToolStripProfessionalRenderer
        {
            private readonly Color backColor;
            public ToolCustomRenderer(TransferToolForm transferToolForm)
            {
                this.backColor = transferToolForm.BackColor;
            }

            /// <summary>
            /// Paints the whole strip background in the form's colour. For bounds (0,0,100,25),
            /// Inflate gives (-2,-2,104,29) and Offset gives (-3,-3,104,29), reaching one pixel
            /// past the right and bottom edges and three past the left and top.
            /// </summary>
            protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
            {
                using (var brush = new SolidBrush(this.backColor))
                {
                    Rectangle rect = e.AffectedBounds;
                    rect.Inflate(2, 2);
                    rect.Offset(-1, -1);
                    e.Graphics.FillRectangle(brush, rect);
                }
            }
        }
    }
}
