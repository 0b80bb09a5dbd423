/*
 * Defines the drawing interface that renderers implement. Shapes, lines, pies, ellipses and paths
 * each take fill, border and shadow styles. Text drawing takes a TextStyle and a StringFormat
 * instead.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using EvneRen.Controls;

namespace EvneRen.Common
{
	public abstract class PaintManager
	{
		public abstract Region ClipRegion { get; set;}
		public abstract void DrawLine(PointF point1, PointF point2, LineStyle lineStyle, ShadowStyle shadowStyle);
		public abstract void DrawLines(PointF[] points, LineStyle lineStyle, ShadowStyle shadowStyle);
		public abstract void DrawPath(FillStyle fillStyle, LineStyle borderStyle, GraphicsPath path, ShadowStyle shadowStyle);
		public abstract void DrawPie(FillStyle fillStyle, LineStyle borderStyle, RectangleF rect, float startAngle, float sweepAngle, ShadowStyle shadowStyle);
		public abstract void DrawRectangle(FillStyle fillStyle, LineStyle borderStyle, RectangleF rect, ShadowStyle shadowStyle);
		public abstract void DrawText(TextStyle style, PointF location, string text, StringFormat sfmt);
		public abstract void DrawTextRectangle(TextStyle style, string text, RectangleF rect, StringFormat sfmt);
		public abstract void DrawEllipse(FillStyle fillStyle, LineStyle borderStyle, RectangleF rect, ShadowStyle shadowStyle);
		public abstract SizeF GetStringSize(string text, Font font) ;
		public abstract void Flush();
		/// <summary>
		/// DrawLineShadow is public so a caller can draw only the offset shadow of a line, with a
		/// pen it supplies, apart from DrawLine.
		/// </summary>
		public abstract void DrawLineShadow(PointF point1, PointF point2, Pen pen, ShadowStyle shadowStyle); 
	}
}
