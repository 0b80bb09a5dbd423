using System;
using System.Drawing;
using System.Windows.Forms;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// A double-buffered panel, the panel twin of BufferedPictureBox. With the offset flag on, its
	/// background image is sampled at the panel's position in its form, so it lines up with the
	/// ancestor's background.
	/// </summary>
	[Serializable]
	internal class BufferedPanel : Panel
	{
		private bool _offsetBackgroundImage;

		/// <summary>
		/// Creates a buffered panel.
		/// </summary>
		public BufferedPanel()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
			BackgroundImageLayout = ImageLayout.None;
		}

		/// <summary>
		/// Turns double buffering of the panel's painting on or off.
		/// </summary>
		public void EnableBuffering(bool value)
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, value);
			Invalidate();
		}

		/// <summary>
		/// Sets whether the background image is sampled at the panel's position in its form.
		/// </summary>
		public void SetOffsetBackgroundImage(bool value)
		{
			_offsetBackgroundImage = value;
			Invalidate();
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (BackgroundImage != null && _offsetBackgroundImage)
			{
				int x = Left, y = Top;
				// As in BufferedPictureBox, the walk stops before the Form, whose Left/Top are
				// screen positions.
				for (Control parent = Parent; parent != null && !(parent is Form); parent = parent.Parent)
				{
					x += parent.Left;
					y += parent.Top;
				}
				e.Graphics.DrawImage(BackgroundImage, 0, 0, new Rectangle(x, y, Width, Height), GraphicsUnit.Pixel);
			}
			else
			{
				base.OnPaintBackground(e);
			}
		}
	}
}
