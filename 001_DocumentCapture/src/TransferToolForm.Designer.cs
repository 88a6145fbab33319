namespace DocumentCapture
{
    partial class TransferToolForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TransferToolForm));
            this.destinationLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.helpButton = new System.Windows.Forms.Button();
            this.destinationHeaderPanel = new System.Windows.Forms.Panel();
            this.destinationSectionToolStrip = new System.Windows.Forms.ToolStrip();
            this.toolIconPicture2 = new System.Windows.Forms.ToolStripLabel();
            this.toolLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.destinationSettingPanel = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.settingToolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.settingListCombo = new System.Windows.Forms.ToolStripComboBox();
            this.editSettingButton = new System.Windows.Forms.ToolStripSplitButton();
            this.saveMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.renameMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileSaveControl1 = new DocumentCapture.FileSaveControl();
            this.destinationHeaderPanel.SuspendLayout();
            this.destinationSectionToolStrip.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.settingToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // destinationLabel
            // 
            resources.ApplyResources(this.destinationLabel, "destinationLabel");
            this.destinationLabel.Name = "destinationLabel";
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label4.ImageKey = global::DocumentCapture.Properties.Resources.Label_TakeNoAction;
            this.label4.Name = "label4";
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // destinationHeaderPanel
            // 
            resources.ApplyResources(this.destinationHeaderPanel, "destinationHeaderPanel");
            this.destinationHeaderPanel.Controls.Add(this.destinationLabel);
            this.destinationHeaderPanel.Controls.Add(this.label4);
            this.destinationHeaderPanel.Name = "destinationHeaderPanel";
            // 
            // destinationSectionToolStrip
            // 
            resources.ApplyResources(this.destinationSectionToolStrip, "destinationSectionToolStrip");
            this.destinationSectionToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.destinationSectionToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolIconPicture2,
            this.toolLabel2});
            this.destinationSectionToolStrip.Name = "destinationSectionToolStrip";
            this.destinationSectionToolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            // 
            // toolIconPicture2
            // 
            resources.ApplyResources(this.toolIconPicture2, "toolIconPicture2");
            this.toolIconPicture2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolIconPicture2.Name = "toolIconPicture2";
            // 
            // toolLabel2
            // 
            resources.ApplyResources(this.toolLabel2, "toolLabel2");
            this.toolLabel2.Name = "toolLabel2";
            // 
            // destinationSettingPanel
            // 
            resources.ApplyResources(this.destinationSettingPanel, "destinationSettingPanel");
            this.destinationSettingPanel.Name = "destinationSettingPanel";
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.destinationSettingPanel);
            this.flowLayoutPanel1.Controls.Add(this.fileSaveControl1);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // settingToolStrip
            // 
            resources.ApplyResources(this.settingToolStrip, "settingToolStrip");
            this.settingToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.settingToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel2,
            this.settingListCombo,
            this.editSettingButton});
            this.settingToolStrip.Name = "settingToolStrip";
            this.settingToolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            // 
            // toolStripLabel2
            // 
            resources.ApplyResources(this.toolStripLabel2, "toolStripLabel2");
            this.toolStripLabel2.Name = "toolStripLabel2";
            // 
            // settingListCombo
            // 
            resources.ApplyResources(this.settingListCombo, "settingListCombo");
            this.settingListCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.settingListCombo.DropDownWidth = 200;
            this.settingListCombo.Items.AddRange(new object[] {
            resources.GetString("settingListCombo.Items"),
            resources.GetString("settingListCombo.Items1"),
            resources.GetString("settingListCombo.Items2"),
            resources.GetString("settingListCombo.Items3")});
            this.settingListCombo.Name = "settingListCombo";
            this.settingListCombo.SelectedIndexChanged += new System.EventHandler(this.settingListCombo_SelectedIndexChanged);
            // 
            // editSettingButton
            // 
            resources.ApplyResources(this.editSettingButton, "editSettingButton");
            this.editSettingButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.editSettingButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveMenuItem,
            this.saveAsMenuItem,
            this.renameMenuItem,
            this.deleteMenuItem});
            this.editSettingButton.Name = "editSettingButton";
            this.editSettingButton.ButtonClick += new System.EventHandler(this.editSettingButton_ButtonClick_1);
            this.editSettingButton.DropDownOpening += new System.EventHandler(this.editSettingButton_DropDownOpening);
            // 
            // saveMenuItem
            // 
            resources.ApplyResources(this.saveMenuItem, "saveMenuItem");
            this.saveMenuItem.Name = "saveMenuItem";
            this.saveMenuItem.Click += new System.EventHandler(this.saveMenuItem_Click);
            // 
            // saveAsMenuItem
            // 
            resources.ApplyResources(this.saveAsMenuItem, "saveAsMenuItem");
            this.saveAsMenuItem.Name = "saveAsMenuItem";
            this.saveAsMenuItem.Click += new System.EventHandler(this.saveAsMenuItem_Click);
            // 
            // renameMenuItem
            // 
            resources.ApplyResources(this.renameMenuItem, "renameMenuItem");
            this.renameMenuItem.Name = "renameMenuItem";
            this.renameMenuItem.Click += new System.EventHandler(this.renameMenuItem_Click);
            // 
            // deleteMenuItem
            // 
            resources.ApplyResources(this.deleteMenuItem, "deleteMenuItem");
            this.deleteMenuItem.Name = "deleteMenuItem";
            this.deleteMenuItem.Click += new System.EventHandler(this.deleteMenuItem_Click);
            // 
            // fileSaveControl1
            // 
            resources.ApplyResources(this.fileSaveControl1, "fileSaveControl1");
            this.fileSaveControl1.CreateLocalCopy = false;
            this.fileSaveControl1.Name = "fileSaveControl1";
            this.fileSaveControl1.ShowSaveLocalCopy = false;
            // 
            // TransferToolForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.settingToolStrip);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.destinationSectionToolStrip);
            this.Controls.Add(this.destinationHeaderPanel);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TransferToolForm";
            this.ShowInTaskbar = false;
            this.destinationHeaderPanel.ResumeLayout(false);
            this.destinationHeaderPanel.PerformLayout();
            this.destinationSectionToolStrip.ResumeLayout(false);
            this.destinationSectionToolStrip.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.settingToolStrip.ResumeLayout(false);
            this.settingToolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label destinationLabel;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button helpButton;
        private FileSaveControl fileSaveControl1;
        private System.Windows.Forms.Panel destinationHeaderPanel;
        private System.Windows.Forms.ToolStrip destinationSectionToolStrip;
        private System.Windows.Forms.ToolStripLabel toolIconPicture2;
        private System.Windows.Forms.Panel destinationSettingPanel;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.ToolStripLabel toolLabel2;
        private System.Windows.Forms.ToolStrip settingToolStrip;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripComboBox settingListCombo;
        private System.Windows.Forms.ToolStripSplitButton editSettingButton;
        private System.Windows.Forms.ToolStripMenuItem saveMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveAsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteMenuItem;
        private System.Windows.Forms.ToolStripMenuItem renameMenuItem;
    }
}
