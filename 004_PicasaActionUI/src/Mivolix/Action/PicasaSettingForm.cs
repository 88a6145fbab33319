/*
 * Lets the user keep a list of up to MaxItemCount upload actions in a dialog. SetActions fills
 * both the list box and picasaActions, and the add, edit and delete handlers keep the two in step
 * by index, so position i in one holds the same action object as position i in the other. New and
 * edited entries go through ShowEditDialog. It opens the detail form on a copy and writes fields
 * back only when the user confirms with a name that no other entry uses. GetActions hands back the
 * collected list after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Mivolix.DocumentCapture.Action;

namespace Mivolix.Action
{
	public partial class PicasaSettingForm : Form, IActionSettingUI
	{
        /// <summary>
        /// Mirrors serverList.Items in the same order. deleteButton_Click removes from both at one
        /// index, so neither list may be reordered on its own.
        /// </summary>
        private List<IAction> picasaActions = new List<IAction>();
        /// <summary>
        /// Add is disabled once the list holds this many entries; with 30 items the check 30 &lt;
        /// 30 is false.
        /// </summary>
        private const int MaxItemCount = 30;

		public PicasaSettingForm()
		{
			InitializeComponent();
		}

        #region IActionSettingUI メンバ

        /// <summary>
        /// Returns a new array, so later changes to the list do not change it, but its elements are
        /// the same action objects the dialog edited.
        /// </summary>
        public IAction[] GetActions()
        {
            IAction[] actions = picasaActions.ToArray();
            foreach (IAction action in actions)
            {
                PicasaActionImpl picasaAction = (PicasaActionImpl)action;
            }
            return actions;
        }

        /// <summary>
        /// Replaces every entry with the given ones in order and recomputes whether Add is allowed.
        /// The incoming objects themselves are held, so later edits change them directly.
        /// </summary>
        public void SetActions(IAction[] actions)
        {
            picasaActions.Clear();
            serverList.Items.Clear();
            serverList.Items.AddRange(actions);
            picasaActions.AddRange(actions);
            addButton.Enabled = (serverList.Items.Count < MaxItemCount);
            return;
        }

        /// <summary>
        /// Modal. The result comes from okButton or cancelButton, whose DialogResult values close
        /// the form.
        /// </summary>
        public DialogResult ShowSetting(System.Windows.Forms.IWin32Window parent)
        {
            return this.ShowDialog(parent);
        }

        #endregion

        private void addButton_Click(object sender, EventArgs e)
        {
            // The new entry is added only if the detail dialog returns OK, so a cancel leaves both
            // lists untouched.
            PicasaActionImpl action = new PicasaActionImpl();
            action.Name = String.Empty;
            action.Folder = String.Empty;
            
            if (ShowEditDialog(action) == DialogResult.OK)
            {
                serverList.Items.Add(action);
                picasaActions.Add(action);
                addButton.Enabled = (serverList.Items.Count < MaxItemCount);
            }
        }

        /// <summary>
        /// Edits a copy made by the copy constructor, so cancelling leaves action unchanged. If OK
        /// is pressed with a name another entry already uses, a message is shown and the dialog
        /// reopens from the original values. This repeats until the name is unique or the user
        /// cancels, and the innermost result is returned. Only Name and the three token fields are
        /// copied back.
        /// </summary>
        private DialogResult ShowEditDialog(PicasaActionImpl action)
        {
            using (PicasaActionUI.PicasaDetailSettingForm dlg = new PicasaActionUI.PicasaDetailSettingForm())
            {
                dlg.Action = new PicasaActionImpl(action);
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                 
                    // The reference check excludes the action being edited, so it may keep its own
                    // name.
                    if (HasSameActionName(dlg.Action.Name, action))
                    {
                        MessageBox.Show(PicasaActionUI.Properties.Resources.ResourceManager.GetString("Message_SameNameExist"));
                        return ShowEditDialog(action);
                    }

                    action.Name = dlg.Action.Name;
                    action.RefreshToken = dlg.Action.RefreshToken;
                    action.TokenType = dlg.Action.TokenType;
                    action.AccessToken = dlg.Action.AccessToken;
                }
                return dlg.DialogResult;
            }
        }

        /// <summary>
        /// Names are compared with ordinal string equality, so names that differ only in case count
        /// as different. inAction is matched by reference.
        /// </summary>
        private bool HasSameActionName(string name, IAction inAction)
        {
            foreach (IAction action in serverList.Items)
            {
                if (action.Name == name && (action != inAction))
                {
                    return true;
                }
            }
            return false;
        }

        private void editButton_Click(object sender, EventArgs e)
        {
            if (serverList.SelectedIndex < 0)
            {
                return;
            }
            // The action is edited in place. Removing and reinserting it at the same index makes
            // the list box redraw it with its new name through serverList_Format. picasaActions
            // already holds this object, so it needs no update.
            PicasaActionImpl action = (PicasaActionImpl)serverList.Items [serverList.SelectedIndex];
            int index = serverList.SelectedIndex;
            if (ShowEditDialog(action) == DialogResult.OK)
            {
                serverList.Items.RemoveAt(index);
                serverList.Items.Insert(index, action);
            }
        }

        private void deleteButton_Click(object sender, EventArgs e)
        {
            if (serverList.SelectedIndex < 0)
            {
                return;
            }
            int	index = serverList.SelectedIndex;
            serverList.Items.RemoveAt(index);
            // The index matches the list box's because both lists are kept in the same order.
            picasaActions.RemoveAt(index);
            addButton.Enabled = (serverList.Items.Count < MaxItemCount);
        }

        /// <summary>
        /// Shows each entry by its Name rather than by the object's ToString; every item is cast to
        /// PicasaActionImpl.
        /// </summary>
        private void serverList_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.DesiredType == typeof(String))
            {
                PicasaActionImpl action = (PicasaActionImpl)e.ListItem;
                e.Value = action.Name;
            }
        }

        private void serverList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Edit and Delete work only while a row is selected; SelectedIndex is -1 when nothing
            // is.
            editButton.Enabled = serverList.SelectedIndex >= 0;
            deleteButton.Enabled = serverList.SelectedIndex >= 0;
        }
    }
}
