using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Mivolix.Action;

namespace DocumentCapture
{
    /// <summary>
    /// Runs an action on a worker thread while a modal window shows its progress. Cancel asks the
    /// action to stop; an error of the action is shown once the window has closed.
    /// </summary>
    internal class ActionProgressForm : Form
    {
        readonly Label messageLabel = new Label();
        readonly ProgressBar progressBar = new ProgressBar();
        readonly Button cancelButton = new Button();
        IAction action;
        Exception actionError;
        bool finished;

        public ActionProgressForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 104);
            messageLabel.SetBounds(12, 12, 336, 20);
            progressBar.SetBounds(12, 38, 336, 20);
            cancelButton.SetBounds(273, 68, 75, 26);
            cancelButton.Text = "Cancel";
            cancelButton.Click += cancelButton_Click;
            Controls.Add(messageLabel);
            Controls.Add(progressBar);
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
            messageLabel.Text = Properties.Resources.Processing_Label;
            this.action = action;
            action.ProgressChanged += action_ProgressChanged;
            try
            {
                ShowDialog(owner);
            }
            finally
            {
                action.ProgressChanged -= action_ProgressChanged;
            }
            HasError = (actionError != null);
            if (HasError && !IsCanceled)
            {
                string message = Properties.Resources.String_TransferFail;
                if (!string.IsNullOrEmpty(actionError.Message))
                {
                    message += Environment.NewLine + actionError.Message;
                }
                MessageBox.Show(owner, message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Thread worker = new Thread(DoWork);
            worker.IsBackground = true;
            worker.Start();
        }

        void DoWork()
        {
            try
            {
                action.DoAction();
            }
            catch (Exception ex)
            {
                actionError = ex;
            }
            BeginInvoke(new MethodInvoker(delegate
            {
                finished = true;
                Close();
            }));
        }

        void action_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (!IsHandleCreated)
            {
                return;
            }
            BeginInvoke(new MethodInvoker(delegate
            {
                progressBar.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
            }));
        }

        void cancelButton_Click(object sender, EventArgs e)
        {
            cancelButton.Enabled = false;
            IsCanceled = true;
            action.Cancel();
        }

        /// <summary>
        /// The window stays until the action has ended.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            e.Cancel = !finished;
            base.OnFormClosing(e);
        }
    }
}
