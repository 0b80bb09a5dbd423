/*
 * Paints the panel's background by nine-slicing one shared bitmap. The four corners are cropped
 * and drawn at their native size, and the four edge strips and the center are stretched to fill
 * the client area. Painting is skipped when the panel is too small to hold both opposing corners.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace DeployLX.Licensing.v3
{
	[Serializable]
	internal sealed class SkinnedPanel : BufferedPanel
	{
		
		public SkinnedPanel()
		{
			// ResizeRedraw repaints the whole panel on every resize, because the stretched slices
			// depend on the client size.
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
		}

		/// <summary>
		/// Static, so it is loaded once and shared by every panel.
		/// </summary>
		private static Bitmap _skin = ImageResources.GetPicture11() as Bitmap;

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			Graphics g = e.Graphics;
			// Slice sizes in source and screen pixels: left 14, top 8, bottom 14, right 14.
			int edgeWidth = 14;
			int edgeHeight = 8;
			int lowerEdgeHeight = 14;
			int rightEdgeWidth = 14;

			Bitmap skin = _skin;
			Rectangle client = ClientRectangle;

			if (edgeHeight < 1)
				edgeHeight = 1;
			if (edgeWidth < 1)
				edgeWidth = 1;
			if (lowerEdgeHeight < 1)
				lowerEdgeHeight = 1;
			if (rightEdgeWidth < 1)
				rightEdgeWidth = 1;

			// With these sizes, nothing is drawn below 28 pixels of width or 22 of height;
			// otherwise the middle spans would be negative.
			if (client.Width < edgeWidth + rightEdgeWidth)
				return;
			if (client.Height < lowerEdgeHeight + edgeHeight)
				return;

			// Each corner is cropped into a 32bpp ARGB copy and drawn unscaled. The copy is
			// disposed right after it is drawn.
			using (Image i = ColorCodec.CropBitmap(skin,
					new Rectangle(0, 0, edgeWidth, edgeHeight),
					System.Drawing.Imaging.PixelFormat.Format32bppArgb)) {
				g.DrawImage(i, 0, 0);
			}
			using (Image i = ColorCodec.CropBitmap(skin,
					new Rectangle(skin.Width - rightEdgeWidth, 0, rightEdgeWidth, edgeHeight),
					System.Drawing.Imaging.PixelFormat.Format32bppArgb)) {
				g.DrawImage(i, client.Right - rightEdgeWidth, 0);
			}
			using (Image i = ColorCodec.CropBitmap(skin,
					new Rectangle(skin.Width - rightEdgeWidth, skin.Height - lowerEdgeHeight, rightEdgeWidth, lowerEdgeHeight),
					System.Drawing.Imaging.PixelFormat.Format32bppArgb)) {
				g.DrawImage(i, client.Right - rightEdgeWidth, client.Bottom - lowerEdgeHeight);
			}
			using (Image i = ColorCodec.CropBitmap(skin,
					new Rectangle(0, skin.Height - lowerEdgeHeight, edgeWidth, lowerEdgeHeight),
					System.Drawing.Imaging.PixelFormat.Format32bppArgb)) {
				g.DrawImage(i, 0, client.Bottom - lowerEdgeHeight);
			}

			// The top and bottom strips stretch horizontally and the side strips stretch
			// vertically. Each source span is one pixel shorter than the gap between its corners.
			g.DrawImage(skin,
				new RectangleF(edgeWidth, 0.0f, client.Width - edgeWidth - rightEdgeWidth, edgeHeight),
				new RectangleF(edgeWidth, 0.0f, skin.Width - edgeWidth - rightEdgeWidth - 1, edgeHeight),
				GraphicsUnit.Pixel);
			g.DrawImage(skin,
				new RectangleF(edgeWidth, client.Bottom - lowerEdgeHeight, client.Width - edgeWidth - rightEdgeWidth, lowerEdgeHeight),
				new RectangleF(edgeWidth, skin.Height - lowerEdgeHeight, skin.Width - edgeWidth - rightEdgeWidth - 1, lowerEdgeHeight),
				GraphicsUnit.Pixel);
			g.DrawImage(skin,
				new RectangleF(0, edgeHeight, edgeWidth, client.Height - edgeHeight - lowerEdgeHeight),
				new RectangleF(0, edgeHeight, edgeWidth, skin.Height - edgeHeight - lowerEdgeHeight - 1),
				GraphicsUnit.Pixel);
			g.DrawImage(skin,
				new RectangleF(client.Right - rightEdgeWidth, edgeHeight, rightEdgeWidth, client.Height - edgeHeight - lowerEdgeHeight),
				new RectangleF(skin.Width - rightEdgeWidth, edgeHeight, rightEdgeWidth, skin.Height - edgeHeight - lowerEdgeHeight - 1),
				GraphicsUnit.Pixel);
			// The center stretches both ways. For example, a 200x100 client gets a 172x78 center
			// drawn at (14,8).
			g.DrawImage(skin,
				new RectangleF(edgeWidth, edgeHeight, client.Right - rightEdgeWidth - edgeWidth, client.Height - edgeHeight - lowerEdgeHeight),
				new RectangleF(edgeWidth, edgeHeight, skin.Width - rightEdgeWidth - edgeWidth - 1, skin.Height - edgeHeight - lowerEdgeHeight - 1),
				GraphicsUnit.Pixel);
		}
	}
}
