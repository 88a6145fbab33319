/*
 * Dialog that pairs a name box with a PicasaSettingControl for editing one upload action. It also
 * serves as the runner UI when ShowAsRunnerUI is set. Action reads and writes the action held by
 * the embedded control, so edits made there land on the object assigned through Action.
 * UpdateAcceptButton re-evaluates OK after each name change, assignment and logout. okButton_Click
 * copies the name into the action as the dialog closes with OK.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using Mivolix.Action;
using Mivolix.DocumentCapture.Action;

namespace PicasaActionUI
{
    public partial class PicasaDetailSettingForm : Form, IActionRunnerUI
    {
        /// <summary>
        /// In runner mode the name panel is hidden and OK is always enabled.
        /// </summary>
        private bool showAsRunnerUI;
        
        public PicasaDetailSettingForm()
        {
            InitializeComponent();
        }

        public PicasaActionImpl Action
        {
            get { return picasaSettingControl1.Action; }
            // Re-evaluates OK because the new action may carry different tokens.
            set
            {
                picasaSettingControl1.Action = value;
                UpdateAcceptButton();
            }
        }

        /// <summary>
        /// Counts bytes in the system default encoding, so a multi-byte character counts more than
        /// once toward maxLen.
        /// </summary>
        private static bool IsTooLongInBytes(string text, int maxLen)
        {
            return (System.Text.Encoding.Default.GetByteCount(text) > maxLen);
        }

        /// <summary>
        /// Keeps whole characters from the start while their encoded bytes fit. With a 30-byte
        /// limit and two-byte characters, 15 characters are kept and the 16th stops the loop.
        /// </summary>
        private static string SubStringWithByteLength(string text, int maxLenInBytes)
        {
            int countInBytes = 0;
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                byte[] charInBytes = Encoding.Default.GetBytes(new char[] { c });
                if (charInBytes.Length + countInBytes > maxLenInBytes)
                {
                    break;
                }
                sb.Append(c);
                countInBytes += charInBytes.Length;
            }
            return sb.ToString();
        }

        /// <summary>
        /// A name that is too long cancels validation, which keeps focus in the box. It is cut to
        /// 30 bytes so the next attempt passes.
        /// </summary>
        private void nameText_Validating(object sender, CancelEventArgs e)
        {
            e.Cancel = IsTooLongInBytes(nameText.Text, 30);

            if (e.Cancel)
            {
                nameText.Text = SubStringWithByteLength(nameText.Text, 30);
            }
        }

        private void nameText_TextChanged(object sender, EventArgs e)
        {
            UpdateAcceptButton();
        }

        private void UpdateAcceptButton()
        {
            // Outside runner mode, OK needs a non-empty name plus both an access and a refresh
            // token. For example, a name with only an access token leaves OK disabled.
            this.okButton.Enabled = showAsRunnerUI ||
				((nameText.Text.Length > 0) && 
				!(String.IsNullOrEmpty(picasaSettingControl1.Action.AccessToken) ||
				  String.IsNullOrEmpty(picasaSettingControl1.Action.RefreshToken)));
        }

        private void addressText_TextChanged(object sender, EventArgs e)
        {
            UpdateAcceptButton();
        }

        private void testConnectionButton_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the control's action through it.
        /// </summary>
        private PicasaActionImpl CreateAction()
        {
            return new PicasaActionImpl(picasaSettingControl1.Action);
            
        }

        #region IActionRunnerUI メンバ

        public IAction SelectedAction
        {
            get
            {
                return CreateAction();
            }
            set
            {
                // Values of any other type are ignored.
                if (value is PicasaActionImpl)
                {
                    UpdateSettingUI((PicasaActionImpl)value);
                }
            }
        }
        
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void UpdateSettingUI(PicasaActionImpl action)
        {
            // The name box is set first and Action second, so the last UpdateAcceptButton call
            // sees the new name and the new tokens together.
            nameText.Text = action.Name;
            Action = action;
        }

        public DialogResult ShowSetting(System.Windows.Forms.IWin32Window parent)
        {
            return this.ShowDialog(parent);
        }
        #endregion

        /// <summary>
        /// Switches between editing mode, with the name panel shown, and runner mode, with the name
        /// panel hidden and OK shown. It does not call UpdateAcceptButton, so OK's enabled state is
        /// only re-evaluated on the next name change, assignment or logout.
        /// </summary>
        public bool ShowAsRunnerUI
        {
            get { return showAsRunnerUI; }
            set
            {
                namePanel.Visible = !value;
                okButton.Visible = value;
                showAsRunnerUI = value;
            }
        }

        private void userNameText_TextChanged(object sender, EventArgs e)
        {
            UpdateAcceptButton();
        }

        private void passwordText_TextChanged(object sender, EventArgs e)
        {
            UpdateAcceptButton();
        }

        private void logoutButton_Click(object sender, EventArgs e)
        {
            // Re-evaluates OK because logging out can change the tokens it checks.
            picasaSettingControl1.Action.Logout();
            UpdateAcceptButton();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            picasaSettingControl1.Action.Name = nameText.Text;
        }
    }
}
