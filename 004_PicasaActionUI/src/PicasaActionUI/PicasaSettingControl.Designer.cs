namespace PicasaActionUI
{
    partial class PicasaSettingControl
    {
        /// <summary> 
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナで生成されたコード

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PicasaSettingControl));
            this.instructionLabel = new System.Windows.Forms.Label();
            this.loginButton = new System.Windows.Forms.Button();
            this.albumCombo = new System.Windows.Forms.ComboBox();
            this.albumLabel = new System.Windows.Forms.Label();
            this.imageSizeLabel = new System.Windows.Forms.Label();
            this.imageSizeCombo = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // instructionLabel
            // 
            resources.ApplyResources(this.instructionLabel, "instructionLabel");
            this.instructionLabel.Name = "instructionLabel";
            // 
            // loginButton
            // 
            resources.ApplyResources(this.loginButton, "loginButton");
            this.loginButton.Name = "loginButton";
            this.loginButton.UseVisualStyleBackColor = true;
            this.loginButton.Click += new System.EventHandler(this.loginButton_Click);
            // 
            // albumCombo
            // 
            resources.ApplyResources(this.albumCombo, "albumCombo");
            this.albumCombo.FormattingEnabled = true;
            this.albumCombo.Name = "albumCombo";
            this.albumCombo.SelectedIndexChanged += new System.EventHandler(this.albumCombo_SelectedIndexChanged);
            this.albumCombo.TextUpdate += new System.EventHandler(this.albumCombo_TextUpdate);
            this.albumCombo.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.albumCombo_Format);
            // 
            // albumLabel
            // 
            resources.ApplyResources(this.albumLabel, "albumLabel");
            this.albumLabel.Name = "albumLabel";
            // 
            // imageSizeLabel
            // 
            resources.ApplyResources(this.imageSizeLabel, "imageSizeLabel");
            this.imageSizeLabel.Name = "imageSizeLabel";
            // 
            // imageSizeCombo
            // 
            resources.ApplyResources(this.imageSizeCombo, "imageSizeCombo");
            this.imageSizeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.imageSizeCombo.FormattingEnabled = true;
            this.imageSizeCombo.Name = "imageSizeCombo";
            this.imageSizeCombo.SelectedIndexChanged += new System.EventHandler(this.imageSizeCombo_SelectedIndexChanged);
            this.imageSizeCombo.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.imageSizeCombo_Format);
            // 
            // PicasaSettingControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.imageSizeCombo);
            this.Controls.Add(this.imageSizeLabel);
            this.Controls.Add(this.instructionLabel);
            this.Controls.Add(this.loginButton);
            this.Controls.Add(this.albumCombo);
            this.Controls.Add(this.albumLabel);
            this.Name = "PicasaSettingControl";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label instructionLabel;
        private System.Windows.Forms.Button loginButton;
        private System.Windows.Forms.ComboBox albumCombo;
        private System.Windows.Forms.Label albumLabel;
        private System.Windows.Forms.Label imageSizeLabel;
        private System.Windows.Forms.ComboBox imageSizeCombo;
    }
}
