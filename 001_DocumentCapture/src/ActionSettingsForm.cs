/*
 * Loads the action types that have a type id and allow one-time actions, sorted by OrderHint, and
 * keeps them in the managers list in step with the rows of the checked list box. Each index in one
 * is the same action in the other, and Up, Down, Settings and OK all rely on that. Settings goes
 * through the ActionStore: it reads each stored preset, hands the presets to the type's editor,
 * and writes the edited list back at once. Cancel throws away only the check and order changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Mivolix.Action;

namespace DocumentCapture
{
    /// <summary>
    /// Lists the action types in toolbar order: the check shows an action on the toolbar and the
    /// Send menu, Up and Down move it, and Settings opens the action's own preset editor. OK writes
    /// Enabled and OrderHint into the store's managers; the caller saves and rebuilds.
    /// </summary>
    internal class ActionSettingsForm : Form
    {
        readonly ActionStore store;
        /// <summary>
        /// Same order as actionList.Items; every change to one is made to the other.
        /// </summary>
        readonly List<ActionManager> managers = new List<ActionManager>();
        readonly CheckedListBox actionList = new CheckedListBox();
        readonly Button upButton = new Button();
        readonly Button downButton = new Button();
        readonly Button settingButton = new Button();
        readonly Button okButton = new Button();
        readonly Button cancelButton = new Button();

        public ActionSettingsForm(ActionStore store)
        {
            this.store = store;
            foreach (ActionManager am in store.Item)
            {
                // Types with an empty type id or without one-time support are not shown, and OK
                // leaves their Enabled and OrderHint as they were.
                if (am.TypeId != Guid.Empty && am.IsOnetimeActionSupported)
                {
                    this.managers.Add(am);
                }
            }
            // List.Sort is not stable, so types with equal hints may come out in any order.
            this.managers.Sort(delegate(ActionManager item0, ActionManager item1) { return item0.OrderHint.CompareTo(item1.OrderHint); });

            Text = "Action Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 220);
            actionList.SetBounds(12, 12, 240, 160);
            actionList.CheckOnClick = true;
            foreach (ActionManager am in this.managers)
            {
                actionList.Items.Add(am.Name, am.Enabled);
            }
            // A new selection enables or disables the buttons to match it.
            actionList.SelectedIndexChanged += delegate { UpdateButtons(); };
            AddButton(upButton, "Up", 264, 12, delegate { MoveItem(-1); });
            AddButton(downButton, "Down", 264, 44, delegate { MoveItem(1); });
            AddButton(settingButton, "Settings...", 264, 76, settingButton_Click);
            AddButton(okButton, "OK", 192, 184, okButton_Click);
            AddButton(cancelButton, "Cancel", 273, 184, null);
            okButton.DialogResult = DialogResult.OK;
            cancelButton.DialogResult = DialogResult.Cancel;
            AcceptButton = okButton;
            CancelButton = cancelButton;
            Controls.Add(actionList);
            // Selecting the first row runs UpdateButtons through the event, and the direct call
            // below covers an empty list, where every button is disabled.
            if (actionList.Items.Count > 0)
            {
                actionList.SelectedIndex = 0;
            }
            UpdateButtons();
        }

        void AddButton(Button button, string text, int x, int y, EventHandler click)
        {
            button.Text = text;
            button.SetBounds(x, y, 84, 26);
            if (click != null)
            {
                button.Click += click;
            }
            Controls.Add(button);
        }

        void UpdateButtons()
        {
            int index = actionList.SelectedIndex;
            upButton.Enabled = index > 0;
            // With 3 rows, index 2 is the last, so Down is off there; index -1 (no selection)
            // turns Down and Settings off.
            downButton.Enabled = index >= 0 && index < actionList.Items.Count - 1;
            // Settings is enabled only when the type has an editor, so settingButton_Click can
            // rely on CreateSettingUI not giving null.
            settingButton.Enabled = index >= 0 && this.managers[index].HasSettingUI;
        }

        /// <summary>
        /// Swaps the selected action with its neighbour, keeping its check.
        /// </summary>
        void MoveItem(int step)
        {
            int index = actionList.SelectedIndex;
            int target = index + step;
            // Keeps Up on the first row and Down on the last row from doing anything.
            if (index < 0 || target < 0 || target >= actionList.Items.Count)
            {
                return;
            }
            ActionManager am = this.managers[index];
            bool isChecked = actionList.GetItemChecked(index);
            // Remove then insert swaps the two rows for both steps: index 1 with step 1 removes
            // row 1, and inserting at 2 puts it after the old row 2.
            this.managers.RemoveAt(index);
            this.managers.Insert(target, am);
            actionList.Items.RemoveAt(index);
            // A row inserted again comes in unchecked, so the saved check is set back on it.
            actionList.Items.Insert(target, am.Name);
            actionList.SetItemChecked(target, isChecked);
            // Moving the selection with the row fires SelectedIndexChanged, which updates the Up
            // and Down buttons for the new position.
            actionList.SelectedIndex = target;
        }

        /// <summary>
        /// Hands the type's stored presets to its editor and stores what it gives back.
        /// </summary>
        void settingButton_Click(object sender, EventArgs e)
        {
            ActionManager am = this.managers[actionList.SelectedIndex];
            try
            {
                using (IActionSettingUI ui = am.CreateSettingUI())
                {
                    List<IAction> actions = new List<IAction>();
                    foreach (ActionProject ap in am.Actions)
                    {
                        // Presets the store cannot read come back null and are not given to the
                        // editor. If the editor then returns OK, Update drops them from the list
                        // and deletes their files.
                        IAction action = this.store.CreateAction(am.TypeId, ap.Uid);
                        if (action != null)
                        {
                            actions.Add(action);
                        }
                    }
                    ui.SetActions(actions.ToArray());
                    if (ui.ShowSetting(this) == DialogResult.OK)
                    {
                        // Writes the files right away, so a later Cancel of this dialog does not
                        // undo the change to the presets.
                        this.store.Update(am.TypeId, ui.GetActions());
                    }
                }
            }
            catch (Exception)
            {
                // Any failure from the editor or the store gives the same message, and files
                // already written are kept.
                MessageBox.Show(this, Properties.Resources.Message_UnknownError, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        void okButton_Click(object sender, EventArgs e)
        {
            // The OK button's DialogResult closes the form after this handler runs, so the values
            // are in the managers before the caller reads them.
            for (int i = 0; i < this.managers.Count; i++)
            {
                this.managers[i].Enabled = actionList.GetItemChecked(i);
                // Hints become the row positions 0 to n-1; for example, the third row gets 2.
                this.managers[i].OrderHint = i;
            }
        }
    }
}
