/*
 * Lets the user mark rectangular areas on an image and recolours an ellipse inside each one with a
 * hue and brightness offset through RedeyeCorrectionEffect.DrawEllipse. Mouse positions arrive in
 * control (canvas) coordinates and are converted to image pixels according to the zoom mode chosen
 * in zoomCombo, and stored areas are converted back for drawing the blue outline. Dragging on
 * empty space adds an area; clicking inside an existing one selects it and loads its offsets into
 * the sliders. Slider edits restart a 500 ms timer whose tick writes the values into the selected
 * area and rebuilds the picture from the effect's original image through ProcessImage. The caller
 * sets TargetImage, AutoCorrectionEnabled and DrawParams, then calls ProcessImage before showing
 * the form, and reads DrawParams and AutoCorrectionEnabled back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
namespace DocumentCapture
{
    public partial class RedeyeCorrectionForm : Form
    {
        /// <summary>
        /// Areas in drawing order; selectedIndex indexes into this list, and the order decides
        /// which area wins a hit test when areas overlap.
        /// </summary>
        readonly List<RedeyeFixDrawParameter> drawParams = new List<RedeyeFixDrawParameter>();
        /// <summary>
        /// Drag corners in canvas coordinates while the mouse is captured; Point.Empty marks a
        /// corner as unset, and mouse-up converts both to image pixels in place before clearing
        /// them.
        /// </summary>
        private Point ptUp = Point.Empty;
        private Point ptDown = Point.Empty;
        readonly RedeyeCorrectionEffect correctionEffect;
        int selectedIndex = -1;
        public RedeyeCorrectionForm(RedeyeCorrectionEffect effect)
        {
            InitializeComponent();
            // The switch statements in this form rely on these positions: 0 fit to window, 1 pixel
            // size, 2 to 4 the fixed zoom levels. Setting SelectedIndex to 0 raises
            // SelectedIndexChanged, which docks the picture to fill.
            this.zoomCombo.Items.Clear();
            this.zoomCombo.Items.AddRange(
                new string[]{
                    Properties.Resources.String_FitToWindow,
                    Properties.Resources.String_PixelSizeFit,
                    "150%",
                    "200%",
                "400%"});
            this.zoomCombo.SelectedIndex = 0;
            correctionEffect = effect;
        }
        /// <summary>
        /// 内部で保持してるイメージを解放します．
        /// </summary>
        public void DisposeImage()
        {
            if (zoomPicture.Image != null)
            {
                zoomPicture.Image.Dispose();
                zoomPicture.Image = null;
            }
        }

        /// <summary>
        /// 貼り付けるイメージを設定／取得します．
        /// </summary>
        public Image TargetImage
        {
            get
            {
                return zoomPicture.Image;
            }
            set
            {
                zoomPicture.Image = value;
            }
        }

        /// <summary>
        /// For 2 to 4 the picture box is sized to the scaled image, so a 640 x 480 image at 150%
        /// gets a 960 x 720 client area; mode 1 uses AutoSize so image pixels map 1:1 onto the
        /// control.
        /// </summary>
        private void zoomCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if(this.zoomCombo.SelectedIndex == 0){
                this.zoomPicture.SizeMode = PictureBoxSizeMode.Zoom;
                this.zoomPicture.Dock = DockStyle.Fill;
            }
            switch (this.zoomCombo.SelectedIndex)
            {
                case 1:
                    this.zoomPicture.SizeMode = PictureBoxSizeMode.AutoSize;
                    this.zoomPicture.Dock = DockStyle.None;
                    break;
                case 2:
                    this.zoomPicture.SizeMode = PictureBoxSizeMode.Zoom;
                    if (this.TargetImage != null)
                    {
                        this.zoomPicture.ClientSize = new Size(this.TargetImage.Width * 150 / 100, this.TargetImage.Height * 150 / 100);
                    }
                    this.zoomPicture.Dock = DockStyle.None;
                    break;
                case 3:
                    this.zoomPicture.SizeMode = PictureBoxSizeMode.Zoom;
                    if (this.TargetImage != null)
                    {
                        this.zoomPicture.ClientSize = new Size(this.TargetImage.Width * 200 / 100, this.TargetImage.Height * 200 / 100);
                    }
                    this.zoomPicture.Dock = DockStyle.None;
                    break;
                case 4:
                    this.zoomPicture.SizeMode = PictureBoxSizeMode.Zoom;
                    if (this.TargetImage != null)
                    {
                        this.zoomPicture.ClientSize = new Size(this.TargetImage.Width * 400 / 100, this.TargetImage.Height * 400 / 100);
                    }
                    this.zoomPicture.Dock = DockStyle.None;
                    break;
            }
        }

        private void zoomPicture_MouseDown(object sender, MouseEventArgs e)
        {
            // The hit test runs in image pixels against each stored TargetRectangle, and the first
            // match in list order is selected.
            Point ptPicture = CanvasToPicture(new Point(e.X, e.Y));
            selectedIndex = -1;
            int i =0;
            foreach (RedeyeFixDrawParameter prm in drawParams)
            {
                Rectangle rc = prm.TargetRectangle;
                if (rc.Contains(ptPicture))
                {
                    selectedIndex = i;
                    break;
                }
                i++;
            }
            // Capturing the mouse is what makes MouseMove track the drag and lets mouse-up finish
            // it even outside the control.
            if (selectedIndex == -1)
            {
                this.zoomPicture.Capture = true;
                this.ptDown = new Point(e.X, e.Y);
                deleteButton.Enabled = false;
            }
            else
            {
                this.zoomPicture.Invalidate();
                deleteButton.Enabled = true;
                // The right-hand assignment sets the track bar first; a programmatic
                // TrackBar.Value change does not raise Scroll, and hueValue's ValueChanged then
                // finds both equal, so selecting an area does not start the rebuild timer.
                // HueOffset is truncated to whole degrees.
                hueValue.Value = hueTrackBar.Value = (int)this.drawParams[selectedIndex].HueOffset;
                // BrightnessOffset is stored as a fraction, so -0.64 becomes -64 on the -100 to
                // 100 controls.
                brightnessValue.Value = brightnessTrackBar.Value = (int)Math.Round(this.drawParams[selectedIndex].BrightnessOffset * 100);
            }
        }

        private void zoomPicture_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.zoomPicture.Capture)
            {
                this.ptUp = new Point(e.X, e.Y);
                this.zoomPicture.Invalidate();
            }
        }

        /// <summary>
        /// Maps an image pixel to a canvas point. In fit mode the image is shrunk by the larger
        /// ratio and centred: a 1000 x 500 image in a 500 x 500 client gives scale 2, drawn size
        /// 500 x 250, dx 0, dy 125, so pixel (200,100) lands at (100,175). Mode 1 returns the point
        /// unchanged.
        /// </summary>
        private Point PictureToCanvas(Point pt)
        {
            int mode = this.zoomCombo.SelectedIndex;
            switch (mode)
            {
                case 0: // fit to window
                    float scale = (float)this.TargetImage.Width / this.zoomPicture.ClientSize.Width;
                    float heightScale = (float)this.TargetImage.Height / this.zoomPicture.ClientSize.Height;
                    scale = Math.Max(scale, heightScale);
                    int dx = (this.zoomPicture.ClientSize.Width - (int)Math.Round(this.TargetImage.Width / scale)) / 2;
                    int dy = (this.zoomPicture.ClientSize.Height - (int)Math.Round(this.TargetImage.Height / scale)) / 2;
                    pt.X = Math.Max(0, Math.Min(this.zoomPicture.ClientSize.Width, (int)Math.Round(pt.X / scale + dx)));
                    pt.Y = Math.Max(0, Math.Min(this.zoomPicture.ClientSize.Height, (int)Math.Round(pt.Y / scale + dy)));
                    break;
                case 2: // zoom 150%
                    pt.X = pt.X * 150 / 100;
                    pt.Y = pt.Y * 150 / 100;
                    break;
                case 3: // zoom 200%
                    pt.X = pt.X * 200 / 100;
                    pt.Y = pt.Y * 200 / 100;
                    break;
                case 4: // zoom 400%
                    pt.X = pt.X * 400 / 100;
                    pt.Y = pt.Y * 400 / 100;
                    break;
            }
            return pt;
        }

        /// <summary>
        /// Inverse of PictureToCanvas, clamped to the image size in fit mode: with the same
        /// numbers, canvas (100,175) gives ((100-0)*2, (175-125)*2) = (200,100). Integer division
        /// truncates at fixed zooms, so canvas 100 at 150% becomes pixel 66.
        /// </summary>
        private Point CanvasToPicture(Point pt)
        {
            int mode = this.zoomCombo.SelectedIndex;
            switch (mode)
            {
                case 0: // fit to window
                    float scale = (float)this.TargetImage.Width / this.zoomPicture.ClientSize.Width;
                    float heightScale = (float)this.TargetImage.Height / this.zoomPicture.ClientSize.Height;
                    scale = Math.Max(scale, heightScale);
                    int dx = (this.zoomPicture.ClientSize.Width - (int)Math.Round(this.TargetImage.Width / scale)) / 2;
                    int dy = (this.zoomPicture.ClientSize.Height - (int)Math.Round(this.TargetImage.Height / scale)) / 2;
                    pt.X = Math.Max(0, Math.Min(this.TargetImage.Width, (int)Math.Round((pt.X - dx) * scale)));
                    pt.Y = Math.Max(0, Math.Min(this.TargetImage.Height, (int)Math.Round((pt.Y - dy) * scale)));
                    break;
                case 2: // zoom 150%
                    pt.X = pt.X * 100 / 150;
                    pt.Y = pt.Y * 100 / 150;
                    break;
                case 3: // zoom 200%
                    pt.X = pt.X / 2;
                    pt.Y = pt.Y / 2;
                    break;
                case 4: // zoom 400%
                    pt.X = pt.X / 4;
                    pt.Y = pt.Y / 4;
                    break;
            }
            return pt;
        }

        private void zoomPicture_MouseUp(object sender, MouseEventArgs e)
        {
            this.ptUp = new Point(e.X, e.Y);

            // A click that selected an existing area only ends the gesture and adds nothing.
            if (this.selectedIndex != -1)
            {
                this.ptDown = this.ptUp = Point.Empty;
                this.zoomPicture.Capture = false;
                return;
            }
            if (this.TargetImage == null)
            {
                this.ptDown = this.ptUp = Point.Empty;
                this.zoomPicture.Capture = false;
                return;
            }
            // Point.Empty stands for "no point". It is checked on the canvas points, before they
            // become image pixels, so a corner at image pixel (0,0) still adds an area.
            bool hasPoints = this.ptDown != Point.Empty && this.ptUp != Point.Empty;
            // Both corners go through the same conversion as CanvasToPicture, written out here
            // because it updates the fields in place.
            int mode = this.zoomCombo.SelectedIndex;
            switch (mode)
            {
                case 0: // fit to window
                    float scale = (float)this.TargetImage.Width / this.zoomPicture.ClientSize.Width;
                    float heightScale = (float)this.TargetImage.Height / this.zoomPicture.ClientSize.Height;
                    scale = Math.Max(scale, heightScale);
                    int dx = (this.zoomPicture.ClientSize.Width - (int)Math.Round(this.TargetImage.Width / scale)) / 2;
                    int dy = (this.zoomPicture.ClientSize.Height - (int)Math.Round(this.TargetImage.Height / scale)) / 2;
                    this.ptDown.X = Math.Max(0, Math.Min(this.TargetImage.Width, (int)Math.Round((this.ptDown.X - dx) * scale)));
                    this.ptDown.Y = Math.Max(0, Math.Min(this.TargetImage.Height, (int)Math.Round((this.ptDown.Y - dy) * scale)));
                    this.ptUp.X = Math.Max(0, Math.Min(this.TargetImage.Width, (int)Math.Round((this.ptUp.X - dx) * scale)));
                    this.ptUp.Y = Math.Max(0, Math.Min(this.TargetImage.Height, (int)Math.Round((this.ptUp.Y - dy) * scale)));
                    break;
                case 2: // zoom 150%
                    this.ptDown.X = this.ptDown.X * 100 / 150;
                    this.ptDown.Y = this.ptDown.Y * 100 / 150;
                    this.ptUp.X = this.ptUp.X * 100 / 150;
                    this.ptUp.Y = this.ptUp.Y * 100 / 150;
                    break;
                case 3: // zoom 200%
                    this.ptDown.X = this.ptDown.X / 2;
                    this.ptDown.Y = this.ptDown.Y / 2;
                    this.ptUp.X = this.ptUp.X / 2;
                    this.ptUp.Y = this.ptUp.Y / 2;
                    break;
                case 4: // zoom 400%
                    this.ptDown.X = this.ptDown.X / 4;
                    this.ptDown.Y = this.ptDown.Y / 4;
                    this.ptUp.X = this.ptUp.X / 4;
                    this.ptUp.Y = this.ptUp.Y / 4;
                    break;
            }
            // A click without movement still adds an area of zero width and height.
            if (hasPoints)
            {
                try
                {
                    // The new ellipse is drawn on a clone of the displayed image, and the clone
                    // replaces it only after drawing succeeds.
                    Bitmap bmp = (Bitmap)this.TargetImage.Clone();

                    Rectangle rc = GetTargetRectangle(ptDown, ptUp);

                    // The track bar holds brightness as -100 to 100 and hue in degrees -180 to
                    // 180, so the slider position -64 stores -0.64.
                    float brightness = this.brightnessTrackBar.Value / 100.0f;
                    float hue = this.hueTrackBar.Value;

                    RedeyeFixDrawParameter param = new RedeyeFixDrawParameter();
                    param.TargetRectangle = GetTargetRectangle(ptDown, ptUp);
                    param.BrightnessOffset = brightness;
                    param.HueOffset = hue;
                    // The new area is appended last, so its index is Count - 1, which becomes the
                    // selection and lets the sliders edit it straight away.
                    this.drawParams.Add(param);
                    RedeyeCorrectionEffect.DrawEllipse(bmp, rc, brightness, hue);
                    try
                    {
                        zoomPicture.Image.Dispose();
                        zoomPicture.Image = null;
                    }
                    catch
                    {
                    }
                    zoomPicture.Image = bmp;
                    selectedIndex = this.drawParams.Count - 1;
                    deleteButton.Enabled = true;
                }
                catch { }
                this.zoomPicture.Invalidate();
            }
            // Clearing the corners stops DrawSelection from drawing the rubber band on the next
            // paint.
            this.ptDown = this.ptUp = Point.Empty;
            this.zoomPicture.Capture = false;
        }

        /// <summary>
        /// The getter returns a new array each time, and the setter replaces the whole list while
        /// keeping the order of the given entries.
        /// </summary>
        public RedeyeFixDrawParameter[] DrawParams
        {
            get
            {
                return this.drawParams.ToArray();
            }
            set
            {
                this.drawParams.Clear();
                this.drawParams.AddRange(value);
            }
        }

        /// <summary>
        /// Orders the two corners and clamps each edge to the last valid pixel. For a 100 x 80
        /// image, (120,10) and (90,-5) give left 90, top 0, right 99, bottom 10, so FromLTRB yields
        /// width 9 and height 10.
        /// </summary>
        private Rectangle GetTargetRectangle(Point pt0, Point pt1)
        {
            int left = Math.Max(0,
                Math.Min(
                    Math.Min(pt0.X, pt1.X),
                    this.TargetImage.Width - 1
                    ));
            int top = Math.Max(0,
                Math.Min(
                    Math.Min(pt0.Y, pt1.Y),
                this.TargetImage.Height - 1
                    ));
            int right = Math.Max(0,
                Math.Min(
                    Math.Max(pt0.X, pt1.X),
                    this.TargetImage.Width - 1
                    ));
            int bottom = Math.Max(0,
                Math.Min(
                    Math.Max(pt0.Y, pt1.Y),
                this.TargetImage.Height - 1
                    ));
            return Rectangle.FromLTRB(left, top, right, bottom);
        }
        private void zoomPicture_Paint(object sender, PaintEventArgs e)
        {
            DrawSelection(e);
        }
        /// <summary>
        /// A selected area takes priority and is drawn from image pixels converted to canvas;
        /// otherwise the rubber band uses ptDown and ptUp directly, since they are still canvas
        /// points during a drag.
        /// </summary>
        private void DrawSelection(PaintEventArgs e)
        {
            if (this.selectedIndex >= 0 && this.drawParams.Count > this.selectedIndex)
            {
                Point ptLT = PictureToCanvas(new Point(drawParams[this.selectedIndex].TargetRectangle.Left, drawParams[this.selectedIndex].TargetRectangle.Top));
                Point ptRB = PictureToCanvas(new Point(drawParams[this.selectedIndex].TargetRectangle.Right, drawParams[this.selectedIndex].TargetRectangle.Bottom));
                Rectangle rc = Rectangle.FromLTRB(ptLT.X, ptLT.Y, ptRB.X, ptRB.Y);
                e.Graphics.DrawRectangle(Pens.Blue, rc);
                e.Graphics.DrawEllipse(Pens.Blue, rc);
                return;
            }
            if (this.ptDown != Point.Empty && this.ptUp != Point.Empty)
            {
                int left = Math.Min(this.ptDown.X, this.ptUp.X);
                int top = Math.Min(this.ptDown.Y, this.ptUp.Y);
                int right = Math.Max(this.ptDown.X, this.ptUp.X);
                int bottom = Math.Max(this.ptDown.Y, this.ptUp.Y);

                e.Graphics.DrawRectangle(Pens.Blue, Rectangle.FromLTRB(left, top, right, bottom));
                e.Graphics.DrawEllipse(Pens.Blue, Rectangle.FromLTRB(left, top, right, bottom));
            }
        }

        /// <summary>
        /// RemoveRedeyeAuto can return the same bitmap or a new one; the old image is disposed only
        /// in the second case. Setting AutoCorrectionEnabled makes later rebuilds repeat the auto
        /// step and reports it to the caller.
        /// </summary>
        private void autoCorrectionButton_Click(object sender, EventArgs e)
        {
            Bitmap bmp = RedeyeCorrectionEffect.RemoveRedeyeAuto((Bitmap)this.zoomPicture.Image);
            if ((object)this.zoomPicture.Image != (object)bmp)
            {
                this.zoomPicture.Image.Dispose();
            }
            this.zoomPicture.Image = bmp;
            AutoCorrectionEnabled = true; 
        }

        /// <summary>
        /// The inequality checks keep each track bar and its numeric box from triggering each other
        /// in a loop: dragging to 30 sets the box to 30, and the box's handler then finds them
        /// equal, so ChangeValue runs once.
        /// </summary>
        private void brightnessTrackBar_Scroll(object sender, EventArgs e)
        {
            if (this.brightnessValue.Value != this.brightnessTrackBar.Value)
            {
                this.brightnessValue.Value = this.brightnessTrackBar.Value;
                ChangeValue();
            }
        }

        /// <summary>
        /// Restarting the timer delays the costly rebuild until 500 ms after the last change, so a
        /// burst of slider moves causes one rebuild.
        /// </summary>
        void ChangeValue()
        {
            this.timer1.Stop();
            this.timer1.Start();
        }

        private void hueTrackBar_Scroll(object sender, EventArgs e)
        {
            if (this.hueValue.Value != this.hueTrackBar.Value)
            {
                this.hueValue.Value = this.hueTrackBar.Value;
                ChangeValue();
            }
        }

        private void hueValue_ValueChanged(object sender, EventArgs e)
        {
            if (this.hueValue.Value != this.hueTrackBar.Value)
            {
                this.hueTrackBar.Value = (int)this.hueValue.Value;
                ChangeValue();
            }
        }

        private void brightnessValue_ValueChanged(object sender, EventArgs e)
        {
            if (this.brightnessValue.Value != this.brightnessTrackBar.Value)
            {
                this.brightnessTrackBar.Value = (int)brightnessValue.Value;
                ChangeValue();
            }
        }

        /// <summary>
        /// Read by ProcessImage to decide whether the automatic pass runs before the manual areas.
        /// </summary>
        public bool AutoCorrectionEnabled { get; set; }

        /// <summary>
        /// Drops every area and the auto flag and reloads the effect's original image, because
        /// areas already drawn cannot be taken off the bitmap.
        /// </summary>
        private void clearButton_Click(object sender, EventArgs e)
        {
            AutoCorrectionEnabled = false;
            this.drawParams.Clear();
            if (this.correctionEffect != null)
            {
                this.zoomPicture.Image.Dispose();
                this.zoomPicture.Image = correctionEffect.CreateOriginalImage();
            }
        }

        /// <summary>
        /// Draws the auto pass and then every area, in list order, directly onto the displayed
        /// bitmap. The image must be unprocessed beforehand or areas are applied twice, which is
        /// why every rebuild reloads the original first.
        /// </summary>
        internal void ProcessImage()
        {
            try
            {
                if (this.AutoCorrectionEnabled)
                {
                    Bitmap bmp = RedeyeCorrectionEffect.RemoveRedeyeAuto((Bitmap)this.zoomPicture.Image);
                    if ((object)this.zoomPicture.Image != (object)bmp)
                    {
                        this.zoomPicture.Image.Dispose();
                    }
                    this.zoomPicture.Image = bmp;
                }
                foreach (RedeyeFixDrawParameter fixparam in this.DrawParams)
                {
                    RedeyeCorrectionEffect.DrawEllipse((Bitmap)this.zoomPicture.Image,
                        fixparam.TargetRectangle, fixparam.BrightnessOffset, fixparam.HueOffset);
                }
            }
            catch
            {
            }
        }

        private void deleteButton_Click(object sender, EventArgs e)
        {
            DeleteSelection();
        }

        /// <summary>
        /// The list changes first and the picture is then rebuilt from the original, since the
        /// removed area's pixels are already baked into the current bitmap. The previous cursor is
        /// restored in finally even if the rebuild throws.
        /// </summary>
        private void DeleteSelection()
        {
            if (selectedIndex < 0 || selectedIndex >= drawParams.Count)
            {
                return;
            }
            drawParams.RemoveAt(selectedIndex);
            selectedIndex = -1;
            deleteButton.Enabled = false;
            Cursor oldCur = null;
            try
            {
                oldCur = this.Cursor;
                this.Cursor = Cursors.WaitCursor;
                if (this.correctionEffect != null)
                {
                    this.zoomPicture.Image.Dispose();
                    this.zoomPicture.Image = correctionEffect.CreateOriginalImage();
                }
                ProcessImage();
                this.zoomPicture.Invalidate();
            }
            catch
            {
            }
            finally
            {
                if (oldCur != null)
                {
                    this.Cursor = oldCur;
                }
            }
        }

        /// <summary>
        /// Writes the slider values into the selected area object in place and rebuilds. With no
        /// selection nothing changes, and the values simply apply to the next area drawn. Stopping
        /// the timer at the end makes each burst of edits fire only once.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (selectedIndex >= 0 && selectedIndex < this.drawParams.Count)
            {
                float brightness = this.brightnessTrackBar.Value / 100.0f;
                float hue = this.hueTrackBar.Value;

                this.drawParams[selectedIndex].HueOffset = hue;
                this.drawParams[selectedIndex].BrightnessOffset = brightness;

                Cursor oldCur = null;
                try
                {
                    oldCur = this.Cursor;
                    this.Cursor = Cursors.WaitCursor;
                    if (this.correctionEffect != null)
                    {
                        this.zoomPicture.Image.Dispose();
                        this.zoomPicture.Image = correctionEffect.CreateOriginalImage();
                    }
                    ProcessImage();
                    this.zoomPicture.Invalidate();
                }
                catch
                {
                }
                finally
                {
                    if (oldCur != null)
                    {
                        this.Cursor = oldCur;
                    }
                }
            }
            this.timer1.Stop();
        }

        /// <summary>
        /// KeyPreview is set in InitializeComponent, so the form sees Delete before the focused
        /// child control and removes the selected area.
        /// </summary>
        private void RedeyeCorrectionForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                DeleteSelection();
                e.Handled = true;
            }
        }

        private void helpButton_Click(object sender, EventArgs e)
        {

            HelpUtility.ShowHelp(this, 8305);
        }
    }
}
