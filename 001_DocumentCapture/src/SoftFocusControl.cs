/*
 * Keeps a track bar and a numeric box in step as one blur amount (3 to 16), and raises
 * ValueChanged only after the value has held for a 500 ms timer tick, so a drag does not raise it
 * at every step. Each user change restarts the timer and records the current value in
 * counterValue, and the tick raises the event only if the value still matches. SetParameter sets
 * the value while changing is true, so that change restarts no timer.
 */
using System;
using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// ソフトフォーカス調整画面
    /// </summary>
    public partial class SoftFocusControl : EffectControl
    {
        /// <summary>
        /// タイマーのカウンター
        /// </summary>
        private int counterValue;
        /// <summary>
        /// 予期せぬイベント発生時のフラグ
        /// </summary>
        private bool changing;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SoftFocusControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ぼかし量トラックバー操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void trackBar1_Scroll(object sender, EventArgs e)
        {
            // Setting the numeric box raises blurValue_ValueChanged, which also restarts the timer
            // with the same value.
            this.blurValue.Value = blurTrackBar.Value;

            if (changing == false)
            {
                timer1.Stop();
                counterValue = blurTrackBar.Value;
                timer1.Start();
            }
        }

        /// <summary>
        /// ぼかし量の設定
        /// </summary>
        public int Value
        {
            get
            {
                return this.blurTrackBar.Value;
            }
            set
            {
                // Setting blurValue here raises blurValue_ValueChanged, so a caller other than
                // SetParameter restarts the timer and later gets ValueChanged.
                this.blurTrackBar.Value = value;
                this.blurValue.Value = value;
            }
        }


        /// <summary>
        /// ぼかし量の値を変更通知
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// ぼかし量　テキスト操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void blurValue_ValueChanged(object sender, EventArgs e)
        {
            this.blurTrackBar.Value = (int)blurValue.Value;

            if (changing == false)
            {
                timer1.Stop();
                counterValue = blurTrackBar.Value;
                timer1.Start();
            }
        }

        /// <summary>
        /// タイマー処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // A mismatch means the value changed without the timer being restarted, as through
            // SetParameter, so this tick raises nothing.
            if (counterValue == blurTrackBar.Value)
            {
                if (ValueChanged != null)
                {
                    ValueChanged(this, EventArgs.Empty);
                }

                // -1 is outside the 3 to 16 range, so no later tick can match until a new change
                // records a value.
                counterValue = -1;
                timer1.Stop();
            }
        }

        /// <summary>
        /// ぼかし量の設定
        /// </summary>
        /// <param name="blur"></param>
        internal void SetParameter(int blur)
        {
            // While changing is true, the handlers that the Value setter triggers do not restart
            // the timer, so applying a parameter raises no ValueChanged.
            changing = true;
            this.Value = blur;
            changing = false;
        }
    }
}
