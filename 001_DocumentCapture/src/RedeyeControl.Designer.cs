namespace DocumentCapture
{
    partial class RedeyeControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RedeyeControl));
            this.manualCorrectionButton = new System.Windows.Forms.Button();
            this.infoLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // manualCorrectionButton
            // 
            resources.ApplyResources(this.manualCorrectionButton, "manualCorrectionButton");
            this.manualCorrectionButton.Name = "manualCorrectionButton";
            this.manualCorrectionButton.UseVisualStyleBackColor = true;
            this.manualCorrectionButton.Click += new System.EventHandler(this.manualCorrectionButton_Click);
            // 
            // infoLabel
            // 
            resources.ApplyResources(this.infoLabel, "infoLabel");
            this.infoLabel.Name = "infoLabel";
            // 
            // RedeyeControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.infoLabel);
            this.Controls.Add(this.manualCorrectionButton);
            this.Name = "RedeyeControl";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button manualCorrectionButton;
        private System.Windows.Forms.Label infoLabel;
    }
}
