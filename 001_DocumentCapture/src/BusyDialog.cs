using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// Runs a task on a worker thread while a modal window shows its progress, and closes when
    /// the task ends. An exception of the task is thrown again from DoTask.
    /// </summary>
    internal class BusyDialog : Form
    {
        readonly Label messageLabel = new Label();
        readonly ProgressBar progressBar = new ProgressBar();
        MethodInvoker task;
        Exception taskError;
        bool finished;

        public BusyDialog()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 80);
            messageLabel.SetBounds(12, 12, 296, 20);
            progressBar.SetBounds(12, 40, 296, 20);
            progressBar.Style = ProgressBarStyle.Marquee;
            Controls.Add(messageLabel);
            Controls.Add(progressBar);
        }

        /// <summary>
        /// Saves through the encoder, showing its page progress.
        /// </summary>
        public void DoTask(FileSaveDelegate save, FileEncodeManager encoder, SaveSetting setting, IWin32Window owner)
        {
            Text = Properties.Resources.String_SaveAs;
            messageLabel.Text = Properties.Resources.Saving_Label;
            Run(delegate { save(encoder, setting); }, encoder, owner);
        }

        /// <summary>
        /// Runs the task, showing the progress the given source reports (or a busy bar if none).
        /// </summary>
        public void DoTask(MethodInvoker task, IProgressEvent progress, IWin32Window owner)
        {
            messageLabel.Text = Properties.Resources.Processing_Label;
            Run(task, progress, owner);
        }

        void Run(MethodInvoker task, IProgressEvent progress, IWin32Window owner)
        {
            this.task = task;
            if (progress != null)
            {
                progress.ProgressChanged += Progress_ProgressChanged;
            }
            try
            {
                ShowDialog(owner);
            }
            finally
            {
                if (progress != null)
                {
                    progress.ProgressChanged -= Progress_ProgressChanged;
                }
            }
            if (taskError != null)
            {
                throw taskError;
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
                task();
            }
            catch (Exception ex)
            {
                taskError = ex;
            }
            BeginInvoke(new MethodInvoker(delegate
            {
                finished = true;
                Close();
            }));
        }

        protected void Progress_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (!IsHandleCreated)
            {
                return;
            }
            BeginInvoke(new MethodInvoker(delegate
            {
                progressBar.Style = ProgressBarStyle.Continuous;
                progressBar.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
            }));
        }

        /// <summary>
        /// The window stays until the task has ended.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            e.Cancel = !finished;
            base.OnFormClosing(e);
        }
    }
}
