using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// A button drawn with a Skin: the skin image is cut into nine parts by its edge sizes, the
	/// corners are drawn at natural size and the edges and centre are stretched or tiled over the
	/// button. Without a skin image the button draws as a plain button.
	/// </summary>
	[Serializable]
	internal class SkinnedButton : Button
	{
		private Skin _skin;
		private bool _showFocusRectangle = true;
		private bool _drawBorder = true;
		private bool _pressed;
		private bool _hover;

		/// <summary>
		/// Creates a skinned button.
		/// </summary>
		public SkinnedButton()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw, true);
			BackColor = Color.Transparent;
		}

		/// <summary>
		/// Gets or sets the skin the button is drawn with. Changes to the skin repaint the button.
		/// </summary>
		public Skin Skin
		{
			get { return _skin; }
			set
			{
				if (_skin != null)
					_skin.Changed -= new EventHandler(OnSkinChanged);
				_skin = value;
				if (_skin != null)
					_skin.Changed += new EventHandler(OnSkinChanged);
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets whether a focus rectangle is drawn when the button has the focus.
		/// </summary>
		public bool ShowFocusRectangle
		{
			get { return _showFocusRectangle; }
			set { _showFocusRectangle = value; Invalidate(); }
		}

		/// <summary>
		/// Gets or sets whether the button draws its skin (or border) around the content. A
		/// button without border shows only its image and text until the mouse is over it.
		/// </summary>
		public bool DrawBorder
		{
			get { return _drawBorder; }
			set { _drawBorder = value; Invalidate(); }
		}

		private void OnSkinChanged(object sender, EventArgs e)
		{
			Invalidate();
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			_hover = true;
			Invalidate();
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			_hover = false;
			_pressed = false;
			Invalidate();
			base.OnMouseLeave(e);
		}

		protected override void OnMouseDown(MouseEventArgs mevent)
		{
			if (mevent.Button == MouseButtons.Left)
				_pressed = true;
			Invalidate();
			base.OnMouseDown(mevent);
		}

		protected override void OnMouseUp(MouseEventArgs mevent)
		{
			_pressed = false;
			Invalidate();
			base.OnMouseUp(mevent);
		}

		protected override void OnPaint(PaintEventArgs pevent)
		{
			Graphics g = pevent.Graphics;
			Rectangle client = ClientRectangle;
			Bitmap image = null;
			if (_skin != null)
				image = (FlatStyle == FlatStyle.Flat && _skin.FlatImage != null) ? _skin.FlatImage : _skin.Image;

			if (image == null && _skin == null && _drawBorder)
			{
				// Without a skin the button looks like any other button.
				base.OnPaint(pevent);
				return;
			}

			base.OnPaintBackground(pevent);
			if (image != null && (_drawBorder || _hover || _pressed))
				DrawSkin(g, image, client);
			else if (_drawBorder || _hover || _pressed)
				ControlPaint.DrawBorder(g, client, _pressed ? SystemColors.ControlDark : SystemColors.ControlDarkDark, ButtonBorderStyle.Solid);

			int offsetX = 0;
			int offsetY = 0;
			Color textColor = ForeColor;
			DropShadow shadow = null;
			if (_skin != null)
			{
				offsetX = _skin.TextOffsetX;
				offsetY = _skin.TextOffsetY;
				textColor = _skin.TextColor;
				shadow = _skin.Shadow;
				// The content moves by the skin's deltas while the button is held down.
				if (_pressed)
				{
					offsetX += _skin.DownTextDeltaX;
					offsetY += _skin.DownTextDeltaY;
				}
			}
			if (!Enabled)
			{
				textColor = SystemColors.GrayText;
				shadow = null;
			}

			Rectangle content = Rectangle.Inflate(client, -4, -2);
			if (Text.Length == 0)
			{
				// DrawAlignedText draws nothing without text, so an image-only button (the back
				// arrow) draws its image centred.
				if (Image != null)
					g.DrawImage(Image, client.X + (client.Width - Image.Width) / 2 + offsetX, client.Y + (client.Height - Image.Height) / 2 + offsetY, Image.Width, Image.Height);
			}
			else
				ColorCodec.DrawAlignedText(g, Text, textColor, Font, TextAlign, offsetX, offsetY, Image, true, shadow, content, false);

			if (_showFocusRectangle && Focused && ShowFocusCues)
				ControlPaint.DrawFocusRectangle(g, Rectangle.Inflate(client, -3, -3));
		}

		/// <summary>
		/// Nine-slice drawing of the skin image over the bounds.
		/// </summary>
		private void DrawSkin(Graphics g, Bitmap image, Rectangle bounds)
		{
			int left = Math.Min(_skin.EdgeLeftWidth, image.Width / 2);
			int right = Math.Min(_skin.EdgeRightWidth, image.Width - left - 1);
			int top = Math.Min(_skin.EdgeTopHeight, image.Height / 2);
			int bottom = Math.Min(_skin.EdgeBottomHeight, image.Height - top - 1);
			int srcCenterWidth = image.Width - left - right;
			int srcCenterHeight = image.Height - top - bottom;
			int dstCenterWidth = bounds.Width - left - right;
			int dstCenterHeight = bounds.Height - top - bottom;
			if (dstCenterWidth < 0 || dstCenterHeight < 0 || srcCenterWidth <= 0 || srcCenterHeight <= 0)
			{
				g.DrawImage(image, bounds);
				return;
			}

			InterpolationMode mode = g.InterpolationMode;
			PixelOffsetMode offsetMode = g.PixelOffsetMode;
			g.InterpolationMode = InterpolationMode.NearestNeighbor;
			g.PixelOffsetMode = PixelOffsetMode.Half;
			try
			{
				// Corners
				DrawPart(g, image, new Rectangle(0, 0, left, top), new Rectangle(bounds.X, bounds.Y, left, top), EdgeScaleMode.Stretch);
				DrawPart(g, image, new Rectangle(image.Width - right, 0, right, top), new Rectangle(bounds.Right - right, bounds.Y, right, top), EdgeScaleMode.Stretch);
				DrawPart(g, image, new Rectangle(0, image.Height - bottom, left, bottom), new Rectangle(bounds.X, bounds.Bottom - bottom, left, bottom), EdgeScaleMode.Stretch);
				DrawPart(g, image, new Rectangle(image.Width - right, image.Height - bottom, right, bottom), new Rectangle(bounds.Right - right, bounds.Bottom - bottom, right, bottom), EdgeScaleMode.Stretch);
				// Edges
				DrawPart(g, image, new Rectangle(left, 0, srcCenterWidth, top), new Rectangle(bounds.X + left, bounds.Y, dstCenterWidth, top), _skin.EdgeScalingTop);
				DrawPart(g, image, new Rectangle(left, image.Height - bottom, srcCenterWidth, bottom), new Rectangle(bounds.X + left, bounds.Bottom - bottom, dstCenterWidth, bottom), _skin.EdgeScalingBottom);
				DrawPart(g, image, new Rectangle(0, top, left, srcCenterHeight), new Rectangle(bounds.X, bounds.Y + top, left, dstCenterHeight), _skin.EdgeScalingLeft);
				DrawPart(g, image, new Rectangle(image.Width - right, top, right, srcCenterHeight), new Rectangle(bounds.Right - right, bounds.Y + top, right, dstCenterHeight), _skin.EdgeScalingRight);
				// Centre
				DrawPart(g, image, new Rectangle(left, top, srcCenterWidth, srcCenterHeight), new Rectangle(bounds.X + left, bounds.Y + top, dstCenterWidth, dstCenterHeight), _skin.EdgeScalingCenter);
			}
			finally
			{
				g.InterpolationMode = mode;
				g.PixelOffsetMode = offsetMode;
			}
		}

		private static void DrawPart(Graphics g, Bitmap image, Rectangle source, Rectangle target, EdgeScaleMode mode)
		{
			if (source.Width <= 0 || source.Height <= 0 || target.Width <= 0 || target.Height <= 0)
				return;
			if (mode == EdgeScaleMode.Tile)
			{
				// Tiles at natural size, clipped to the target.
				Region clip = g.Clip;
				g.SetClip(target, CombineMode.Intersect);
				for (int y = target.Y; y < target.Bottom; y += source.Height)
					for (int x = target.X; x < target.Right; x += source.Width)
						g.DrawImage(image, new Rectangle(x, y, source.Width, source.Height), source, GraphicsUnit.Pixel);
				g.Clip = clip;
			}
			else
				g.DrawImage(image, target, source, GraphicsUnit.Pixel);
		}
	}
}
