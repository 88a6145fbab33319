namespace DocumentCapture
{
    /// <summary>
    /// Red, green and blue shift sliders of the manual retouch, each from -100 to 100, which keeps
    /// every shifted channel inside ManualRetouchEffect's limit table.
    /// </summary>
    public class ColorControl : RetouchSliderControl
    {
        public ColorControl()
            : base("Red:", "Green:", "Blue:")
        {
            this.Name = "ColorControl";
        }

        public int Red
        {
            get { return GetValue(0); }
            set { SetValue(0, value); }
        }

        public int Green
        {
            get { return GetValue(1); }
            set { SetValue(1, value); }
        }

        public int Blue
        {
            get { return GetValue(2); }
            set { SetValue(2, value); }
        }

        /// <summary>
        /// Sets the three shifts without a notice.
        /// </summary>
        public void SetParameter(int red, int green, int blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }
    }
}
