namespace DocumentCapture
{
    partial class RedeyeCorrectionForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RedeyeCorrectionForm));
            this.zoomPicture = new EPPictureBox();
            this.applyButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.clearButton = new System.Windows.Forms.Button();
            this.hueTrackBar = new System.Windows.Forms.TrackBar();
            this.label1 = new System.Windows.Forms.Label();
            this.brightnessTrackBar = new System.Windows.Forms.TrackBar();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.zoomCombo = new System.Windows.Forms.ComboBox();
            this.picturePanel = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.autoCorrectionButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.hueValue = new System.Windows.Forms.NumericUpDown();
            this.brightnessValue = new System.Windows.Forms.NumericUpDown();
            this.deleteButton = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.zoomPicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hueTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.brightnessTrackBar)).BeginInit();
            this.picturePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hueValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.brightnessValue)).BeginInit();
            this.SuspendLayout();
            // 
            // zoomPicture
            // 
            resources.ApplyResources(this.zoomPicture, "zoomPicture");
            this.zoomPicture.Name = "zoomPicture";
            this.zoomPicture.TabStop = false;
            this.zoomPicture.Paint += new System.Windows.Forms.PaintEventHandler(this.zoomPicture_Paint);
            this.zoomPicture.MouseDown += new System.Windows.Forms.MouseEventHandler(this.zoomPicture_MouseDown);
            this.zoomPicture.MouseMove += new System.Windows.Forms.MouseEventHandler(this.zoomPicture_MouseMove);
            this.zoomPicture.MouseUp += new System.Windows.Forms.MouseEventHandler(this.zoomPicture_MouseUp);
            // 
            // applyButton
            // 
            resources.ApplyResources(this.applyButton, "applyButton");
            this.applyButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.applyButton.Name = "applyButton";
            this.applyButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // clearButton
            // 
            resources.ApplyResources(this.clearButton, "clearButton");
            this.clearButton.Name = "clearButton";
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            // 
            // hueTrackBar
            // 
            resources.ApplyResources(this.hueTrackBar, "hueTrackBar");
            this.hueTrackBar.Maximum = 180;
            this.hueTrackBar.Minimum = -180;
            this.hueTrackBar.Name = "hueTrackBar";
            this.hueTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.hueTrackBar.Scroll += new System.EventHandler(this.hueTrackBar_Scroll);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // brightnessTrackBar
            // 
            resources.ApplyResources(this.brightnessTrackBar, "brightnessTrackBar");
            this.brightnessTrackBar.Maximum = 100;
            this.brightnessTrackBar.Minimum = -100;
            this.brightnessTrackBar.Name = "brightnessTrackBar";
            this.brightnessTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.brightnessTrackBar.Value = -64;
            this.brightnessTrackBar.Scroll += new System.EventHandler(this.brightnessTrackBar_Scroll);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // zoomCombo
            // 
            resources.ApplyResources(this.zoomCombo, "zoomCombo");
            this.zoomCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.zoomCombo.FormattingEnabled = true;
            this.zoomCombo.Name = "zoomCombo";
            this.zoomCombo.SelectedIndexChanged += new System.EventHandler(this.zoomCombo_SelectedIndexChanged);
            // 
            // picturePanel
            // 
            resources.ApplyResources(this.picturePanel, "picturePanel");
            this.picturePanel.Controls.Add(this.zoomPicture);
            this.picturePanel.Name = "picturePanel";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // autoCorrectionButton
            // 
            resources.ApplyResources(this.autoCorrectionButton, "autoCorrectionButton");
            this.autoCorrectionButton.Name = "autoCorrectionButton";
            this.autoCorrectionButton.UseVisualStyleBackColor = true;
            this.autoCorrectionButton.Click += new System.EventHandler(this.autoCorrectionButton_Click);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // hueValue
            // 
            resources.ApplyResources(this.hueValue, "hueValue");
            this.hueValue.Maximum = new decimal(new int[] {
            180,
            0,
            0,
            0});
            this.hueValue.Minimum = new decimal(new int[] {
            180,
            0,
            0,
            -2147483648});
            this.hueValue.Name = "hueValue";
            this.hueValue.ValueChanged += new System.EventHandler(this.hueValue_ValueChanged);
            // 
            // brightnessValue
            // 
            resources.ApplyResources(this.brightnessValue, "brightnessValue");
            this.brightnessValue.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
            this.brightnessValue.Name = "brightnessValue";
            this.brightnessValue.Value = new decimal(new int[] {
            50,
            0,
            0,
            -2147483648});
            this.brightnessValue.ValueChanged += new System.EventHandler(this.brightnessValue_ValueChanged);
            // 
            // deleteButton
            // 
            resources.ApplyResources(this.deleteButton, "deleteButton");
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // RedeyeCorrectionForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.deleteButton);
            this.Controls.Add(this.brightnessValue);
            this.Controls.Add(this.hueValue);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.autoCorrectionButton);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.picturePanel);
            this.Controls.Add(this.zoomCombo);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.brightnessTrackBar);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.hueTrackBar);
            this.Controls.Add(this.clearButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.applyButton);
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "RedeyeCorrectionForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.RedeyeCorrectionForm_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.zoomPicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hueTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.brightnessTrackBar)).EndInit();
            this.picturePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.hueValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.brightnessValue)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private EPPictureBox zoomPicture;
        private System.Windows.Forms.Button applyButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button clearButton;
        private System.Windows.Forms.TrackBar hueTrackBar;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TrackBar brightnessTrackBar;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox zoomCombo;
        private System.Windows.Forms.Panel picturePanel;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button autoCorrectionButton;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.NumericUpDown hueValue;
        private System.Windows.Forms.NumericUpDown brightnessValue;
        private System.Windows.Forms.Button deleteButton;
        private System.Windows.Forms.Timer timer1;
    }
}
