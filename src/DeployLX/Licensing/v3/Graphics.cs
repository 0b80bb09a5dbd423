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
