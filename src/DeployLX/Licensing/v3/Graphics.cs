using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace DeployLX.Licensing.v3 {
	[Serializable]
	internal class GradientPanel : BufferedPanel {
        public GradientPanel() {
            _scale = new Point(100, 100);
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw, true);
        }
		#region Gradient Properties

		private Color _backColor2;
		private float _gradientAngle;
		private GradientStyle _gradientStyle;
		private Point _gradientOffset;
		private Point _scale;

		public Color GetGradientColor() {
			// An Empty second colour means the gradient falls back to BackColor.
			return _backColor2 == Color.Empty ? BackColor : _backColor2;
		}
		public void SetGradientColor(Color value) { _backColor2 = value; Invalidate(); }
		private void ResetBackColor2() { _backColor2 = Color.Empty; }
		/// <summary>
		/// A second colour equal to BackColor renders the same as Empty, so it is not saved.
		/// </summary>
		private bool ShouldSerializeBackColor2() { return _backColor2 != Color.Empty && _backColor2 != BackColor; }

		public float GetGradientAngle() {
			return _gradientAngle;
		}
		public void SetGradientAngle(float value) { _gradientAngle = value; Invalidate(); }

		public GradientStyle GetGradientStyle() {
			return _gradientStyle;
		}
		public void SetGradientStyle(GradientStyle value) { _gradientStyle = value; Invalidate(); }

		public Point GetGradientOffset() {
			return _gradientOffset;
		}
		public void SetGradientOffset(Point value) { _gradientOffset = value; Invalidate(); }
		private bool ShouldSerializeGradientOffset() { return _gradientOffset != Point.Empty; }
		private void ResetGradientOffset() { _gradientOffset = Point.Empty; }

		public Point GetScale() {
			return _scale;
		}
		public void SetScale(Point value) { _scale = value; Invalidate(); }
		/// <summary>
		/// The 100,100 default must match the constructor and ResetScale.
		/// </summary>
		private bool ShouldSerializeScale() { return _scale.X != 100 || _scale.Y != 100; }
		private void ResetScale() { _scale = new Point(100, 100); }



		#endregion

		private Image _image;
		private Point _imageOffset;
		
		public Image GetImage()
		{
		    return _image;
		}
		public void SetImage(Image value)
		{
		    _image = value;
			Invalidate();
		}
		public Point GetImageOffset()
		{
		    return _imageOffset;
		}
		public void SetImageOffset(Point value)
		{
		    _imageOffset = value;
		    Invalidate();
		}
		
		private bool ShouldSerializeImageOffset()
		{
		    return _imageOffset != Point.Empty;
		}
		
		private void ResetImageOffset()
		{
		    _imageOffset = Point.Empty;
		}

		#region Gradient painting

		private Point _gradientEnd;
		private int _borderWidth;

		/// <summary>
		/// The second gradient colour; Empty paints BackColor.
		/// </summary>
		public Color BackColor2
		{
			get { return GetGradientColor(); }
			set { SetGradientColor(value); }
		}

		/// <summary>
		/// The angle of a linear gradient, in degrees clockwise from the x axis.
		/// </summary>
		public float GradientAngle
		{
			get { return GetGradientAngle(); }
			set { SetGradientAngle(value); }
		}

		/// <summary>
		/// Linear or repeating rhombus.
		/// </summary>
		public GradientStyle GradientStyle
		{
			get { return GetGradientStyle(); }
			set { SetGradientStyle(value); }
		}

		/// <summary>
		/// Where the gradient starts. Alone, it insets the gradient from the top-left of the panel
		/// (the panel keeps BackColor before it); with GradientEnd, the gradient runs from this
		/// point to that one. For the rhombus style it is the origin of the pattern.
		/// </summary>
		public Point GradientStart
		{
			get { return GetGradientOffset(); }
			set { SetGradientOffset(value); }
		}

		/// <summary>
		/// Where a linear gradient ends; Empty uses the angle over the panel instead.
		/// </summary>
		public Point GradientEnd
		{
			get { return _gradientEnd; }
			set { _gradientEnd = value; Invalidate(); }
		}

		/// <summary>
		/// The size in pixels of one rhombus of the repeating style.
		/// </summary>
		public Point GradientScale
		{
			get { return GetScale(); }
			set { SetScale(value); }
		}

		/// <summary>
		/// An image drawn over the gradient at ImageOffset.
		/// </summary>
		public Image OverlayImage
		{
			get { return GetImage(); }
			set { SetImage(value); }
		}

		/// <summary>
		/// Width of a border drawn in the second colour around the panel; 0 draws none.
		/// </summary>
		public int BorderWidth
		{
			get { return _borderWidth; }
			set { _borderWidth = value; Invalidate(); }
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			Rectangle client = ClientRectangle;
			if (client.Width <= 0 || client.Height <= 0)
				return;
			// A transparent panel lets the parent paint first, as a plain panel does.
			if (BackColor.A < 255)
				base.OnPaintBackground(e);
			Graphics g = e.Graphics;
			Color color1 = BackColor;
			Color color2 = GetGradientColor();
			if (_gradientStyle == GradientStyle.RepeatingRhombus)
				PaintRhombus(g, client, color1, color2);
			else
				PaintLinear(g, client, color1, color2);

			if (BackgroundImage != null)
				e.Graphics.DrawImage(BackgroundImage, 0, 0, BackgroundImage.Width, BackgroundImage.Height);
		}

		private void PaintLinear(Graphics g, Rectangle client, Color color1, Color color2)
		{
			using (SolidBrush solid = new SolidBrush(color1))
				g.FillRectangle(solid, client);
			if (color1 == color2)
				return;

			Point start = GetGradientOffset();
			if (_gradientEnd != Point.Empty && _gradientEnd != start)
			{
				// Between two points: BackColor before the start, the second colour past the end,
				// measured along the axis the two points differ most on.
				bool horizontal = Math.Abs(_gradientEnd.X - start.X) >= Math.Abs(_gradientEnd.Y - start.Y);
				using (LinearGradientBrush brush = new LinearGradientBrush(start, _gradientEnd, color1, color2))
				{
					Rectangle band;
					Rectangle after;
					if (horizontal)
					{
						int low = Math.Min(start.X, _gradientEnd.X), high = Math.Max(start.X, _gradientEnd.X);
						band = new Rectangle(low, client.Y, high - low, client.Height);
						after = _gradientEnd.X < start.X ? new Rectangle(client.X, client.Y, low - client.X, client.Height) : new Rectangle(high, client.Y, client.Right - high, client.Height);
					}
					else
					{
						int low = Math.Min(start.Y, _gradientEnd.Y), high = Math.Max(start.Y, _gradientEnd.Y);
						band = new Rectangle(client.X, low, client.Width, high - low);
						after = _gradientEnd.Y < start.Y ? new Rectangle(client.X, client.Y, client.Width, low - client.Y) : new Rectangle(client.X, high, client.Width, client.Bottom - high);
					}
					g.FillRectangle(brush, band);
					if (after.Width > 0 && after.Height > 0)
						using (SolidBrush solid = new SolidBrush(color2))
							g.FillRectangle(solid, after);
				}
			}
			else
			{
				// Over the panel at the angle, inset by the start point.
				Rectangle rect = new Rectangle(client.X + start.X, client.Y + start.Y, client.Width - start.X, client.Height - start.Y);
				if (rect.Width <= 0 || rect.Height <= 0)
					return;
				using (LinearGradientBrush brush = new LinearGradientBrush(rect, color1, color2, _gradientAngle))
				{
					// Flipping keeps the brush's wrap-around from showing a hard edge.
					brush.WrapMode = WrapMode.TileFlipXY;
					g.FillRectangle(brush, rect);
				}
			}

			if (_borderWidth > 0)
				using (Pen pen = new Pen(color2, _borderWidth))
				{
					pen.Alignment = PenAlignment.Inset;
					g.DrawRectangle(pen, client.X, client.Y, client.Width - 1, client.Height - 1);
				}

			if (_image != null)
				g.DrawImage(_image, _imageOffset.X, _imageOffset.Y, _image.Width, _image.Height);
		}

		private void PaintRhombus(Graphics g, Rectangle client, Color color1, Color color2)
		{
			using (SolidBrush solid = new SolidBrush(color1))
				g.FillRectangle(solid, client);
			int width = Math.Max(2, _scale.X);
			int height = Math.Max(2, _scale.Y);
			// One rhombus fills one tile: its corners touch the middles of the tile's sides, it
			// is the second colour at its centre and BackColor at its corners.
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddPolygon(new Point[] { new Point(width / 2, 0), new Point(width, height / 2), new Point(width / 2, height), new Point(0, height / 2) });
				using (PathGradientBrush brush = new PathGradientBrush(path))
				{
					brush.CenterColor = color2;
					brush.SurroundColors = new Color[] { color1 };
					brush.WrapMode = WrapMode.Tile;
					Point start = GetGradientOffset();
					brush.TranslateTransform(start.X, start.Y);
					g.FillRectangle(brush, client);
				}
			}
			if (_image != null)
				g.DrawImage(_image, _imageOffset.X, _imageOffset.Y, _image.Width, _image.Height);
		}

		#endregion
	}
	[Serializable]
	internal class BufferedPictureBox : PictureBox {
		private bool _offsetBackgroundImage;
		public BufferedPictureBox() {
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
			// The unshifted path draws the image once at the origin, neither tiled nor stretched.
			BackgroundImageLayout = ImageLayout.None;
		}

		public bool GetOffsetBackgroundImage() {
			return _offsetBackgroundImage;
		}
		public void SetOffsetBackgroundImage(bool value) { _offsetBackgroundImage = value; Invalidate(); }

		protected override void OnPaintBackground(PaintEventArgs e) {
		    if (BackgroundImage != null && _offsetBackgroundImage)
		    {
		        int x = Left, y = Top;
		        // Stops before the Form, whose Left/Top are screen positions. With no Form
		        // ancestor, the top control's position is added too.
		        for (Control parent = Parent; parent != null
					&& !(parent is Form); parent = parent.Parent)
		        {
					x += parent.Left;
					y += parent.Top;
		        }
		        // Copies the patch of BackgroundImage found at (x, y) into this control's corner,
		        // so it lines up with the ancestor's background. For example, a box at (10,5) in a
		        // panel at (20,30) on a form reads from (30,35).
		        e.Graphics.DrawImage(BackgroundImage, 0, 0, new Rectangle(x, y, Width, Height), GraphicsUnit.Pixel);
		    }
		    else
		    {
		        base.OnPaintBackground(e);
		    }
		}
	}

}
