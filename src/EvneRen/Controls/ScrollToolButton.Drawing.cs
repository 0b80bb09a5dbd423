using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using EvneRen.Common;

namespace EvneRen.Controls
{
	/// <summary>
	/// Drawing part of <see cref="ScrollToolButton"/>: the backplane of the current state and the
	/// arrow of the button's direction.
	/// </summary>
	public partial class ScrollToolButton
	{
		/// <summary>
		/// Direction of the arrow. It starts outside the four directions, so a button that never
		/// gets one through SetState (the scroll thumb, the reset button) shows no arrow.
		/// </summary>
		private ButtonState state = (ButtonState)(-1);

		/// <summary>
		/// Gets the bounding rectangle of the button.
		/// </summary>
		internal RectangleF Bounds
		{
			get
			{
				return this.m_BoundingRect;
			}
		}

		/// <summary>
		/// Draws the button: the pressed backplane while pressed, the highlighted one while the
		/// pointer is over it, the normal one otherwise, then the arrow in the fill style.
		/// </summary>
		/// <param name="paintManager">The paint manager to draw with.</param>
		public void Draw(PaintManager paintManager)
		{
			if (!this.m_Visible)
				return;

			BackplaneStyle backplane = this.m_normalBackplane;
			if (this.m_WithinClick)
				backplane = this.m_selectedBackplane;
			else if (this.m_highlighted)
				backplane = this.m_highlightedBackplane;

			if (backplane != null && backplane.Visible)
				backplane.Paint(paintManager, this.m_BoundingRect);

			PointF[] arrow = GetArrow();
			if (arrow != null)
			{
				GraphicsPath path = new GraphicsPath();
				path.AddPolygon(arrow);
				paintManager.DrawPath(this.m_fillStyle, null, path, null);
				path.Dispose();
			}
		}

		/// <summary>
		/// Gets the triangle pointing in the button's direction, centred in the bounds and a half
		/// of the shorter side across; null when the button has no direction.
		/// </summary>
		private PointF[] GetArrow()
		{
			float cx = m_BoundingRect.X + m_BoundingRect.Width / 2f;
			float cy = m_BoundingRect.Y + m_BoundingRect.Height / 2f;
			float r = Math.Min(m_BoundingRect.Width, m_BoundingRect.Height) / 4f;

			switch (this.state)
			{
				case ButtonState.Left:
					return new PointF[] { new PointF(cx - r, cy), new PointF(cx + r, cy - r), new PointF(cx + r, cy + r) };
				case ButtonState.Right:
					return new PointF[] { new PointF(cx + r, cy), new PointF(cx - r, cy - r), new PointF(cx - r, cy + r) };
				case ButtonState.Up:
					return new PointF[] { new PointF(cx, cy - r), new PointF(cx + r, cy + r), new PointF(cx - r, cy + r) };
				case ButtonState.Down:
					return new PointF[] { new PointF(cx, cy + r), new PointF(cx + r, cy - r), new PointF(cx - r, cy - r) };
			}
			return null;
		}
	}
}
