using System;

namespace DocumentCapture
{
    /// <summary>
    /// Brightness and contrast sliders of the manual retouch, each from -1 to 1 in steps of 0.01.
    /// </summary>
    public class BrightnessControl : RetouchSliderControl
    {
        public BrightnessControl()
            : base("Brightness:", "Contrast:")
        {
            this.Name = "BrightnessControl";
        }

        /// <summary>
        /// Gets or sets the brightness offset, -1 to 1.
        /// </summary>
        public float Brightness
        {
            get { return GetValue(0) / 100f; }
            set { SetValue(0, (int)Math.Round(value * 100)); }
        }

        /// <summary>
        /// Gets or sets the contrast, -1 to 1.
        /// </summary>
        public float Contrast
        {
            get { return GetValue(1) / 100f; }
            set { SetValue(1, (int)Math.Round(value * 100)); }
        }

        /// <summary>
        /// Sets both values without a notice.
        /// </summary>
        public void SetParameter(float brightness, float contrast)
        {
            Brightness = brightness;
            Contrast = contrast;
        }
    }
}
