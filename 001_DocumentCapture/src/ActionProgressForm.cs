using System;
using System.Drawing;
using System.Windows.Forms;
using Mivolix.Action;

namespace DocumentCapture
{
    /// <summary>
    /// Runs an action through the busy window, with a Cancel button that asks the action to stop;
    /// an error of the action is shown once the window has closed.
    /// </summary>
    internal class ActionProgressForm : BusyDialog
    {
        readonly Button cancelButton = new Button();
        IAction action;

        public ActionProgressForm()
        {
            ClientSize = new Size(320, 112);
            cancelButton.SetBounds(233, 76, 75, 26);
            cancelButton.Text = "Cancel";
            cancelButton.Click += cancelButton_Click;
            Controls.Add(cancelButton);
            CancelButton = cancelButton;
        }

        /// <summary>
        /// The action ended with an exception.
        /// </summary>
        public bool HasError { get; private set; }

        /// <summary>
        /// The user pressed Cancel.
        /// </summary>
        public bool IsCanceled { get; private set; }

        public void DoAction(string title, IAction action, IWin32Window owner)
        {
            Text = title;
            this.action = action;
            action.ProgressChanged += Progress_ProgressChanged;
            try
            {
                DoTask(action.DoAction, null, owner);
            }
            catch (Exception ex)
            {
                HasError = true;
                if (!IsCanceled)
                {
                    string message = Properties.Resources.String_TransferFail;
                    if (!string.IsNullOrEmpty(ex.Message))
                    {
                        message += Environment.NewLine + ex.Message;
                    }
                    MessageBox.Show(owner, message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            finally
            {
                action.ProgressChanged -= Progress_ProgressChanged;
            }
        }

        void cancelButton_Click(object sender, EventArgs e)
        {
            cancelButton.Enabled = false;
            IsCanceled = true;
            action.Cancel();
        }
    }
}
