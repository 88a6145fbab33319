namespace DocumentCapture
{
    partial class SoftFocusControl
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SoftFocusControl));
            this.blurTrackBar = new System.Windows.Forms.TrackBar();
            this.label1 = new System.Windows.Forms.Label();
            this.blurValue = new System.Windows.Forms.NumericUpDown();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.blurTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.blurValue)).BeginInit();
            this.SuspendLayout();
            // 
            // blurTrackBar
            // 
            resources.ApplyResources(this.blurTrackBar, "blurTrackBar");
            this.blurTrackBar.Maximum = 16;
            this.blurTrackBar.Minimum = 3;
            this.blurTrackBar.Name = "blurTrackBar";
            this.blurTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.blurTrackBar.Value = 3;
            this.blurTrackBar.Scroll += new System.EventHandler(this.trackBar1_Scroll);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // blurValue
            // 
            resources.ApplyResources(this.blurValue, "blurValue");
            this.blurValue.Maximum = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this.blurValue.Minimum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.blurValue.Name = "blurValue";
            this.blurValue.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.blurValue.ValueChanged += new System.EventHandler(this.blurValue_ValueChanged);
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // SoftFocusControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.blurValue);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.blurTrackBar);
            this.Name = "SoftFocusControl";
            ((System.ComponentModel.ISupportInitialize)(this.blurTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.blurValue)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TrackBar blurTrackBar;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown blurValue;
        private System.Windows.Forms.Timer timer1;
    }
}
