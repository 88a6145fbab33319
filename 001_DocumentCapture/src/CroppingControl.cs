/*
 * Implements a Windows Forms panel for choosing a crop rectangle over an image with the mouse. The
 * rectangle can be held to a fixed aspect ratio and orientation, and the panel shows its position
 * and size. Mouse-down picks one of three actions: start a new drag, drag a corner handle, or move
 * the committed area. Mouse-move then updates the drag end point or shifts the area, and mouse-up
 * commits the drag into croppingRect and asks Effect to redraw. While a drag is live, the two
 * click points take precedence over croppingRect. Selections are fitted to the ratio read from
 * Effect, so Effect must be assigned before any drag, and are scaled into canvas coordinates for
 * drawing.
 */
namespace DocumentCapture {
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	internal class CroppingControl : EffectControl {
		/// <summary>
		/// The committed selection in the same coordinates as the mouse events. Rectangle.Empty
		/// means nothing is committed.
		/// </summary>
		private System.Drawing.Rectangle croppingRect = Rectangle.Empty;
		/// <summary>
		/// Anchor corner of a drag in progress. When this and clickEndPoint are both Point.Empty,
		/// no drag is active.
		/// </summary>
		private Point clickBeginPoint = Point.Empty;
		private Point clickEndPoint = Point.Empty;

		private bool mouseDown = false;
		private bool isMoveMode = false;
		/// <summary>
		/// Mouse position at the previous move step, used to compute move deltas.
		/// </summary>
		private Point ptMoveStart = Point.Empty;

		/// <summary>
		/// Guards the two radio handlers against each other, because checking one radio button
		/// unchecks the other and raises its CheckedChanged too.
		/// </summary>
		private bool updating = false;

		public CroppingControl()
		{
			InitializeComponent();

			// Effect is still null here, so selecting the item does not run the aspect handler's
			// body.
			foreach ( CroppingAspect ar in Enum.GetValues(typeof(CroppingAspect)) ) {
				this.aspectRatioCombo.Items.Add(ar);
			}
			this.aspectRatioCombo.SelectedItem = CroppingAspect.AspectFree;
		}

		private Rectangle GetTrimmingRectangle()
		{
			// A live drag wins over the committed rectangle, so the info text and drawing follow
			// the mouse.
			if ( clickBeginPoint != Point.Empty || clickEndPoint != Point.Empty )
			{
				return GetSelection();
			}
			else if (croppingRect != Rectangle.Empty)
			{
				return croppingRect;
			}

			return Rectangle.Empty;
		}

		private Rectangle GetSelection()
		{
			int x = Math.Min(clickBeginPoint.X, clickEndPoint.X);
			int y = Math.Min(clickBeginPoint.Y, clickEndPoint.Y);
			// Despite their names, width and height hold the right and bottom coordinates here, so
			// xRange and yRange become the spans.
			int width = Math.Max(clickBeginPoint.X, clickEndPoint.X);
			int height = Math.Max(clickBeginPoint.Y, clickEndPoint.Y);

			int xRange = width - x;
			int yRange = height - y;

			GetAspectFitSize(x, y, ref xRange, ref yRange);

			// Example with 1:1 and a large image, begin (50,40), end (10,100): spans are 40 and 60
			// and the fit makes both 60. NormalizeRectangle sets x = 50-60 = -10, shrinks both
			// sides to 50, and returns (0,40,50,50).
			return NormalizeRectangle(x, y, xRange, yRange);
		}

		private Rectangle NormalizeRectangle(int x, int y, int width, int height)
		{
			// When dragging leftward or upward the rectangle is placed so that its far edge stays
			// on the begin point, not on the smaller coordinate.
			if (clickBeginPoint.X > clickEndPoint.X)
			{
				x = clickBeginPoint.X - width;
			}
			if (clickBeginPoint.Y > clickEndPoint.Y)
			{
				y = clickBeginPoint.Y - height;
			}

			int counter = 0;
			while (x < 0 || y < 0)
			{
				if (x == 1 || y == 1)
					break; // アスペクト比が合わずに無限ループに陥る場合の対策

				// Shrinking both sides by the overshoot keeps the ratio roughly intact before
				// refitting; the loop repeats because the refit can change the size and push the
				// origin negative again.
				if (x < 0)
				{
					height += x;
					width += x;
				}

				if (y < 0)
				{
					height += y;
					width += y;
				}

				GetAspectFitSize(x, y, ref width, ref height);

				if (clickBeginPoint.X > clickEndPoint.X)
				{
					x = clickBeginPoint.X - width;
				}

				if (clickBeginPoint.Y > clickEndPoint.Y)
				{
					y = clickBeginPoint.Y - height;
				}

				// Caps the loop at eleven passes; the result may then still have a negative
				// origin.
				counter++;
				if (counter > 10)
				{
					break;
				}
			}

			return new Rectangle(x, y, width, height);
		}

		private void GetAspectFitSize(int x, int y, ref int width, ref int height)
		{
			switch (this.Effect.AspectRatio)
			{
				// AspectFree leaves the size exactly as dragged.
				default:
					return;
				case CroppingAspect.Aspect1_1:
					// Both sides become the larger span; then each side is trimmed to the image
					// and the other side follows it down.
					width = Math.Max(width, height);
					height = Math.Max(width, height);
					if (ImageSize != Size.Empty)
					{
						if (x + width > ImageSize.Width)
						{
							width = ImageSize.Width - x;
							height = Math.Min(width, height);
						}
						if (y + height > ImageSize.Height)
						{
							height = ImageSize.Height - y;
							width = Math.Min(width, height);
						}
					}
					break;
				case CroppingAspect.Aspect16_9:
					CalcAspectFitSize(x, y, ref width, ref height, 16, 9);
					return;
				case CroppingAspect.Aspect3_2:
					CalcAspectFitSize(x, y, ref width, ref height, 3, 2);
					return;
				case CroppingAspect.Aspect4_3:
					CalcAspectFitSize(x, y, ref width, ref height, 4, 3);
					break;
			}
		}

		private void CalcAspectFitSize(int x, int y, ref int width, ref int height, int xRatio, int yRatio)
		{
			if (this.Effect.IsPortrait == false)
			{
				// Landscape derives height from width, e.g. 16:9 with width 320 gives 180; integer
				// division truncates.
				height = width * yRatio / xRatio;
			}
			else
			{
				width = height * yRatio / xRatio;
			}

			// A Size.Empty ImageSize skips clamping. Example 4:3 landscape, image 800x600, x =
			// 500, width 400: height 300, then width is cut to 300 and height to 225.
			if (ImageSize != Size.Empty)
			{
				if (x + width > ImageSize.Width)
				{
					width = ImageSize.Width - x;
					if (this.Effect.IsPortrait == false)
					{
						height = width * yRatio / xRatio;
					}
					else
					{
						height = width * xRatio / yRatio;
					}
				}
				if (y + height > ImageSize.Height)
				{
					height = ImageSize.Height - y;
					if (this.Effect.IsPortrait == false)
					{
						width = height * xRatio / yRatio;
					}
					else
					{
						width = height * yRatio / xRatio;
					}
				}
			}
		}

		[Browsable(false)]
		public CroppingEffect Effect { get; set; }

		public override void OnBeforeImageDrawItem(PaintEventArgs e, Size canvasSize, Size imageSize)
		{
			if ( clickBeginPoint != Point.Empty || clickEndPoint != Point.Empty )
			{
				Rectangle rc = GetTrimmingRectangle();
				// The selection is converted from image coordinates to canvas coordinates before
				// drawing.
				rc = GetTargetRect(GetTrimmingRectangle(), canvasSize, imageSize);
				e.Graphics.DrawRectangle(Pens.Blue, GetClipRectangle(canvasSize, rc));
			}
			else if (croppingRect != Rectangle.Empty)
			{
				Rectangle rc = croppingRect;
				rc = GetTargetRect(GetTrimmingRectangle(), canvasSize, imageSize);
				e.Graphics.DrawRectangle(Pens.Blue, GetClipRectangle(canvasSize, rc));

				// Handles are drawn only on the committed rectangle, at the two corners that
				// mouse-down treats as resize grips.
				DrawSelectionTip(e, rc);
			}
			else
			{
				// With no selection the outline covers the whole image, matching an uncropped
				// result.
				Rectangle rc = GetTargetRect(new Rectangle(0, 0, imageSize.Width, imageSize.Height), canvasSize, imageSize);
				e.Graphics.DrawRectangle(Pens.Blue, GetClipRectangle(canvasSize, rc));
			}
			
			base.OnBeforeImageDrawItem (e, canvasSize, imageSize);
		}

		private static void DrawSelectionTip(PaintEventArgs e, Rectangle rc)
		{
			Rectangle tipRect = new Rectangle(rc.Left - 3, rc.Top - 3, 6, 6);
			e.Graphics.FillRectangle(Brushes.White, tipRect);
			e.Graphics.DrawRectangle(Pens.Black, tipRect);
			tipRect = new Rectangle(rc.Right - 3, rc.Bottom - 3, 6, 6);
			e.Graphics.FillRectangle(Brushes.White, tipRect);
			e.Graphics.DrawRectangle(Pens.Black, tipRect);
		}

		private static Rectangle GetClipRectangle(Size canvasSize, Rectangle rc)
		{
			// The canvas is shrunk by one pixel because a GDI+ outline extends one pixel past its
			// width and height; this keeps right and bottom edges visible.
			Rectangle clipRect = new Rectangle(0, 0, canvasSize.Width, canvasSize.Height);
			clipRect.Height--;
			clipRect.Width--;
			clipRect.Intersect(rc);
			return clipRect;
		}

		public override void OnBeforeImageMouseMove(MouseEventArgs e, Size canvasSize, Size imageSize, ref Cursor cursor)
		{
			// Cleared first so SetCursor's null check starts fresh and a null result means the
			// default cursor.
			cursor = null;
			SetCursor(e, canvasSize, imageSize, ref cursor);

			if ((e.Button & MouseButtons.Left) == MouseButtons.Left && this.mouseDown)
			{
				if (isMoveMode && croppingRect != Rectangle.Empty)
				{
					MoveSelectionArea(e, imageSize);
					// Updated after every step so each move applies only the distance since the
					// previous event.
					ptMoveStart = e.Location;
				}
				else
				{
					// Negative positions are clamped to zero so a drag past the left or top edge
					// stops at the image border.
					this.clickEndPoint = new Point(Math.Max(e.Location.X, 0), Math.Max(e.Location.Y, 0));
				}
				UpdateInfoText();
			}

			base.OnBeforeImageMouseMove (e, canvasSize, imageSize, ref cursor);
		}


		private void SetCursor(MouseEventArgs e, Size canvasSize, Size imageSize, ref Cursor cursor)
		{
			if (croppingRect == Rectangle.Empty)
				return;

			// Converts a 4-pixel canvas tolerance into mouse units, e.g. image 2000 wide on a
			// 500-wide canvas gives 16.
			int tolerance = (int)Math.Round(4.0 * Math.Max((double)imageSize.Width / (double)canvasSize.Width, (double)imageSize.Height / (double)canvasSize.Height));
			if ( ((croppingRect.X - tolerance < e.X && croppingRect.X + tolerance > e.X) &&
				(croppingRect.Y - tolerance < e.Y && croppingRect.Y + tolerance > e.Y))
				||
				((croppingRect.Right - tolerance < e.X && croppingRect.Right + tolerance > e.X) &&
				(croppingRect.Bottom - tolerance < e.Y && croppingRect.Bottom + tolerance > e.Y)) )
			{
				cursor = Cursors.SizeNWSE;
			}

			// Corner hits take priority; the move cursor shows only elsewhere inside the area.
			if (cursor == null && croppingRect.Contains(e.Location))
			{
				cursor = Cursors.SizeAll;
			}
		}

		private void MoveSelectionArea(MouseEventArgs e, Size imageSize)
		{
			int dx = e.X - ptMoveStart.X;
			int dy = e.Y - ptMoveStart.Y;

			// Left and top are clamped first, then right and bottom, then left and top again, so
			// an area larger than the image ends at 0.
			this.croppingRect.X = Math.Max(this.croppingRect.X + dx, 0);
			this.croppingRect.Y = Math.Max(this.croppingRect.Y + dy, 0);

			if (croppingRect.Right > imageSize.Width)
			{
				this.croppingRect.X = imageSize.Width - this.croppingRect.Width;
			}
			if (croppingRect.Bottom > imageSize.Height)
			{
				this.croppingRect.Y = imageSize.Height - this.croppingRect.Height;
			}

			this.croppingRect.X = Math.Max(this.croppingRect.X, 0);
			this.croppingRect.Y = Math.Max(this.croppingRect.Y, 0);

			// Mirrors the moved area into the click points, so drawing and the info text show it
			// during the move.
			clickBeginPoint = croppingRect.Location;
			clickEndPoint = new Point(croppingRect.Right, croppingRect.Bottom);
		}

		private void UpdateInfoText()
		{
			Rectangle rct = GetTrimmingRectangle();
			if (rct == Rectangle.Empty)
			{
				this.trimmingInfo.Text = string.Empty;
				return;
			}
			this.trimmingInfo.Text = string.Format(
						System.Globalization.CultureInfo.CurrentCulture,
						Properties.Resources.String_LocationFormat,
						rct.Left, rct.Top, rct.Width, rct.Height);
		}

		private Rectangle GetTargetRect(Rectangle rc, Size canvasSize, Size imageSize)
		{
			// Uses the smaller scale so the whole image fits, then centres it; e.g. image 1000x500
			// on a 400x400 canvas gives 0.4 and shiftY 100.
			float ratio = (float)canvasSize.Width / (float)imageSize.Width;
			float ratioH = (float)canvasSize.Height / (float)imageSize.Height;
			ratio = Math.Min(ratio, ratioH);

			// Edges are rounded separately and the size is derived from them, so adjacent
			// rectangles share edges without gaps.
			int x1 = (int)Math.Round(rc.X * ratio);
			int y1 = (int)Math.Round(rc.Y * ratio);
			int x2 = (int)Math.Round(rc.Right * ratio);
			int y2 = (int)Math.Round(rc.Bottom * ratio);

			int shiftX = (canvasSize.Width - (int)Math.Round(imageSize.Width * ratio)) / 2;
			int shiftY = (canvasSize.Height - (int)Math.Round(imageSize.Height * ratio)) / 2;

			return new Rectangle(x1 + shiftX, y1 + shiftY, x2 - x1, y2 - y1);
		}

		public override void OnBeforeImageMouseUp(MouseEventArgs e, Size canvasSize, Size imageSize)
		{
			if ( Effect != null )
			{
				if (clickBeginPoint != Point.Empty || clickEndPoint != Point.Empty)
				{
					// A move already updated croppingRect directly, so only a real drag is
					// committed from the click points.
					if (!isMoveMode && this.mouseDown)
					{
						croppingRect = GetSelection();
					}
					
					// Clearing the points ends the drag, and GetTrimmingRectangle falls back to
					// croppingRect.
					clickBeginPoint = clickEndPoint = Point.Empty;
				}

				Effect.UpdateImage();
			}
			this.isMoveMode = false;
			this.mouseDown = false;
			this.ptMoveStart = Point.Empty;

			base.OnBeforeImageMouseUp (e, canvasSize, imageSize);
		}

		public override void OnBeforeImageMouseDown(MouseEventArgs e, Size canvasSize, Size imageSize)
		{
			this.mouseDown = true;
			this.isMoveMode = false;
			// Stored here so the fitting code can clamp to the image during the coming drag.
			this.ImageSize = imageSize;

			bool isResetCroppingRectangle = false;

			if (croppingRect != Rectangle.Empty)
			{
				int tolerance = (int)Math.Round(4.0 * Math.Max((double)imageSize.Width / (double)canvasSize.Width, (double)imageSize.Height / (double)canvasSize.Height));
				// Grabbing the top-left handle anchors the drag at the bottom-right corner, so
				// that corner stays fixed while the other one follows the mouse.
				if ((croppingRect.X - tolerance < e.X && croppingRect.X + tolerance > e.X) &&
					(croppingRect.Y - tolerance < e.Y && croppingRect.Y + tolerance > e.Y))
				{
					this.clickBeginPoint = new Point(croppingRect.Right, croppingRect.Bottom);
					this.clickEndPoint = new Point(Math.Max(e.X, 0), Math.Max(e.Y, 0));
					isResetCroppingRectangle = true;
				}
				
				// If both handles are hit (a tiny area), this later check overrides the first.
				if ((croppingRect.Right - tolerance < e.X && croppingRect.Right + tolerance > e.X) &&
					(croppingRect.Bottom - tolerance < e.Y && croppingRect.Bottom + tolerance > e.Y))
				{
					this.clickBeginPoint = new Point(Math.Max(croppingRect.Left, 0), Math.Max(croppingRect.Top, 0));
					this.clickEndPoint = new Point(Math.Max(e.X, 0), Math.Max(e.Y, 0));
					isResetCroppingRectangle = true;
				}
				
				if (!isResetCroppingRectangle && croppingRect.Contains(e.Location))
				{
					this.isMoveMode = true;
					this.ptMoveStart = new Point(e.X, e.Y);
				}
			}

			// A press outside the corners and the area starts a new selection, which has no size
			// until the mouse moves.
			if (!isResetCroppingRectangle && !this.isMoveMode)
			{
				this.clickBeginPoint = new Point(Math.Max(e.Location.X, 0), Math.Max(e.Location.Y, 0));
				this.clickEndPoint = this.clickBeginPoint;
			}

			base.OnBeforeImageMouseDown (e, canvasSize, imageSize);
		}

		public Rectangle CroppingRect
		{
			get
			{
				return GetTrimmingRectangle();
			}
			// Both branches discard any live drag so the getter returns exactly the new value or
			// Empty.
			set
			{
				if (value.IsEmpty)
				{
					this.clickBeginPoint = clickEndPoint = Point.Empty;
					this.croppingRect = Rectangle.Empty;
				}
				else
				{
					this.croppingRect = value;
					this.clickBeginPoint = clickEndPoint = Point.Empty;
				}
				UpdateInfoText();
			}
		}

		private void aspectRatioCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (Effect != null)
			{
				Effect.AspectRatio = (CroppingAspect)this.aspectRatioCombo.SelectedItem;

				// The committed area is refitted to the new ratio before the image is redrawn.
				RecalcCroppingArea();

				Effect.UpdateImage();
				UpdateInfoText();
			}
		}

		private void RecalcCroppingArea()
		{
			if (croppingRect != Rectangle.Empty)
			{
				int width = croppingRect.Width;
				int height = croppingRect.Height;
				GetAspectFitSize(croppingRect.X, croppingRect.Y, ref width, ref height);

				croppingRect.Width = width;
				croppingRect.Height = height;
			}
		}

		private void landscapeRadio_CheckedChanged(object sender, EventArgs e)
		{
			if (this.updating)
				return;

			this.updating = true;

			if (this.Effect != null)
			{
				bool firstIsPortrait = this.Effect.IsPortrait;
				this.Effect.IsPortrait = !landscapeRadio.Checked;
				// Work is done only when the orientation actually changed, since both radios fire
				// for one click.
				if ( firstIsPortrait != this.Effect.IsPortrait )
				{
					SwapAspect();
					RecalcCroppingArea();
					UpdateInfoText();

					Effect.UpdateImage();
				}
			}

			this.updating = false;
		}

		private void poratraitRadio_CheckedChanged(object sender, EventArgs e)
		{
			if (this.updating)
				return;

			this.updating = true;
			if (this.Effect != null)
			{
				bool firstIsPortrait = this.Effect.IsPortrait;
				this.Effect.IsPortrait = poratraitRadio.Checked;
				if ( firstIsPortrait != this.Effect.IsPortrait )
				{
					SwapAspect();
					RecalcCroppingArea();
					UpdateInfoText();

					Effect.UpdateImage();
				}
			}
			this.updating = false;
		}

		private void SwapAspect()
		{
			if (croppingRect != Rectangle.Empty && this.Effect.AspectRatio != CroppingAspect.AspectFree)
			{
				// Swapping sides turns, e.g., 160x90 into 90x160 before it is refitted for the new
				// orientation.
				int temp = croppingRect.Width;
				this.croppingRect.Width = croppingRect.Height;

				this.croppingRect.Height = temp;

				int width = croppingRect.Width;
				int height = croppingRect.Height;
				GetAspectFitSize(croppingRect.X, croppingRect.Y, ref width, ref height);

				croppingRect.Width = width;
				croppingRect.Height = height;
			}
		}

		public CroppingAspect AspectRatio
		{
			get
			{
				return (CroppingAspect)this.aspectRatioCombo.SelectedItem;
			}
			set
			{
				this.aspectRatioCombo.SelectedItem = value;
				UpdateInfoText();
			}
		}
		public bool IsPortrait
		{
			get { return poratraitRadio.Checked; }
			set
			{
				poratraitRadio.Checked = value;
				landscapeRadio.Checked = !value;
				UpdateInfoText();
			}
		}

		/// <summary>
		/// Set from mouse-down; left at Size.Empty until then, which disables clamping in the fit
		/// methods.
		/// </summary>
		public Size ImageSize { get; set; }

		private void aspectRatioCombo_Format(object sender, ListControlConvertEventArgs e)
		{
			// Supplies the combo's display text for each ratio; the free option takes its text
			// from resources.
			if (e.DesiredType == typeof(string))
			{
				switch ((CroppingAspect)e.ListItem)
				{
					case CroppingAspect.Aspect1_1:
						e.Value = "1:1";
						break;
					case CroppingAspect.Aspect16_9:
						e.Value = "16:9";
						break;
					case CroppingAspect.Aspect3_2:
						e.Value = "3:2";
						break;
					case CroppingAspect.Aspect4_3:
						e.Value = "4:3";
						break;
					case CroppingAspect.AspectFree:
						e.Value = Properties.Resources.String_FreeRegion;
						break;
				}
			}
		}

		#region Dispose
		#region Dispose
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose() ;
				}
			}
			base.Dispose (disposing);
		}
		#endregion
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CroppingControl));
			this.label1 = new System.Windows.Forms.Label();
			this.aspectRatioCombo = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.trimmingInfo = new System.Windows.Forms.Label();
			this.landscapeRadio = new System.Windows.Forms.RadioButton();
			this.poratraitRadio = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// aspectRatioCombo
			// 
			this.aspectRatioCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.aspectRatioCombo.FormattingEnabled = true;
			resources.ApplyResources(this.aspectRatioCombo, "aspectRatioCombo");
			this.aspectRatioCombo.Name = "aspectRatioCombo";
			this.aspectRatioCombo.SelectedIndexChanged += new System.EventHandler(this.aspectRatioCombo_SelectedIndexChanged);
			this.aspectRatioCombo.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.aspectRatioCombo_Format);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// trimmingInfo
			// 
			resources.ApplyResources(this.trimmingInfo, "trimmingInfo");
			this.trimmingInfo.Name = "trimmingInfo";
			// 
			// landscapeRadio
			// 
			resources.ApplyResources(this.landscapeRadio, "landscapeRadio");
			this.landscapeRadio.Checked = true;
			this.landscapeRadio.Name = "landscapeRadio";
			this.landscapeRadio.TabStop = true;
			this.landscapeRadio.UseVisualStyleBackColor = true;
			this.landscapeRadio.CheckedChanged += new System.EventHandler(this.landscapeRadio_CheckedChanged);
			// 
			// poratraitRadio
			// 
			resources.ApplyResources(this.poratraitRadio, "poratraitRadio");
			this.poratraitRadio.Name = "poratraitRadio";
			this.poratraitRadio.UseVisualStyleBackColor = true;
			this.poratraitRadio.CheckedChanged += new System.EventHandler(this.poratraitRadio_CheckedChanged);
			// 
			// CroppingControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.poratraitRadio);
			this.Controls.Add(this.landscapeRadio);
			this.Controls.Add(this.trimmingInfo);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.aspectRatioCombo);
			this.Controls.Add(this.label1);
			this.Name = "CroppingControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox aspectRatioCombo;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label trimmingInfo;
		private System.Windows.Forms.RadioButton landscapeRadio;
		private System.Windows.Forms.RadioButton poratraitRadio;
	}

	
}
