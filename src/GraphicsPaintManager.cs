/*
 * Implements PaintManager by drawing onto a System.Drawing Graphics held in one field, which every
 * drawing method, GetStringSize and Flush use, so the constructor or SetGraphics must supply it
 * before those calls. Shape methods draw in a fixed order: an offset shadow in the shadow colour,
 * then the fill through the shared FillPath helper, then the optional border, so later layers
 * cover earlier ones. Text methods rotate the surface around the text origin, then either turn the
 * text into a path for DrawPath or draw it as a string over its shadow. Transform and clip changes
 * are undone with Save and Restore or by reassigning the previous clip.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using EvneRen.Common;
using EvneRen.Controls;

class GraphicsPaintManager : PaintManager
{
    Graphics graphics;

    /// <summary>
    /// The parameterless constructor leaves the Graphics null; ClipRegion tolerates that, but
    /// drawing, measuring and flushing dereference it, so SetGraphics must run first.
    /// </summary>
    public GraphicsPaintManager()
    {
    }

    public GraphicsPaintManager(Graphics graphics)
    {
        this.graphics = graphics;
    }

    public Graphics GetGraphics()
    {
        return this.graphics;
    }

    public void SetGraphics(Graphics value)
    {
        // Assigning the same Graphics again is a no-op.
        if (this.graphics == value)
            return;
        this.graphics = value;
    }

    public override Region ClipRegion
    {
        get
        {
            // With no Graphics attached the clip reads as null rather than failing.
            if (graphics == null)
                return null;
            else
                return graphics.Clip;
        }
        set
        {
            // Setting the clip is ignored while no Graphics is attached.
            if (graphics != null && graphics.Clip != value)
                graphics.Clip = value;
        }
    }

    public override void DrawLine(PointF point1, PointF point2, LineStyle lineStyle, ShadowStyle shadowStyle)
    {
        // The pen comes from the line style and is not disposed here; DrawLineShadow checks for a
        // null or ShadowType.None shadow itself, so it is called without a check and draws beneath
        // the line.
        Pen pen = lineStyle.Pen;
        DrawLineShadow(point1, point2, pen, shadowStyle);
        graphics.DrawLine(pen, point1, point2);
    }

    public override void DrawLines(PointF[] points, LineStyle lineStyle, ShadowStyle shadowStyle)
    {
        Pen pen = lineStyle.Pen;
        // The null check is made here because DrawLinesShadow reads shadowStyle without testing
        // it.
        if (shadowStyle != null)
            DrawLinesShadow(points, pen, shadowStyle);
        graphics.DrawLines(pen, points);
    }

    private void DrawLinesShadow(PointF[] points, Pen pen, ShadowStyle shadowStyle)
    {
        if (shadowStyle.ShadowType == ShadowType.None)
            return;
        // Cloning keeps the width, dash pattern and caps of the line pen while only the colour
        // changes; the using block disposes the clone.
        using (Pen shadowPen = (Pen)pen.Clone())
        {
            shadowPen.Color = shadowStyle.Color;

            ArrayList shadowPoints = new ArrayList();
            PointF p;
            foreach (PointF point in points)
            {
                // Each point shifts by the shadow offset: with Offset 3 by 4, point (10, 10)
                // becomes (13, 14).
                p = new PointF(point.X + shadowStyle.Offset.Width, point.Y + shadowStyle.Offset.Height);
                shadowPoints.Add(p);
            }
            graphics.DrawLines(shadowPen, (PointF[])shadowPoints.ToArray(typeof(PointF)));

        }
    }

    public override void DrawLineShadow(PointF point1, PointF point2, Pen pen, ShadowStyle shadowStyle)
    {
        if (shadowStyle == null)
            return;
        if (shadowStyle.ShadowType == ShadowType.None)
            return;
        using (Pen shadowPen = (Pen)pen.Clone())
        {
            shadowPen.Color = shadowStyle.Color;
            // PointF is a struct, so shifting the parameters here leaves the caller's points
            // unchanged.
            point1.X = point1.X + shadowStyle.Offset.Width;
            point1.Y = point1.Y + shadowStyle.Offset.Height;
            point2.X = point2.X + shadowStyle.Offset.Width;
            point2.Y = point2.Y + shadowStyle.Offset.Height;
            graphics.DrawLine(shadowPen, point1, point2);
        }
    }

    public override void DrawPath(FillStyle fillStyle, LineStyle borderStyle, GraphicsPath path, ShadowStyle shadowStyle)
    {
        // Shadow first, then fill, then the optional border; DrawPathShadow returns early on a
        // null shadow, but fillStyle must not be null because FillPath reads it directly.
        DrawPathShadow(path, shadowStyle);
        FillPath(fillStyle, path);
        if (borderStyle != null)
        {
            Pen pen = borderStyle.Pen;
            graphics.DrawPath(pen, path);
        }
    }

    private void FillPath(FillStyle fillStyle, GraphicsPath path)
    {
        // Image fills need an image; with FillType.Image and no image set, neither this block nor
        // the brush block below fills anything.
        if (fillStyle.FillType == FillType.Image && fillStyle.Image != null)
        {
            if (fillStyle.ImagePosition == ImagePosition.Tile)
            {
                // Tiles the image across the path; the brush is disposed right after filling.
                TextureBrush brush = new TextureBrush(fillStyle.Image, System.Drawing.Drawing2D.WrapMode.Tile);

                graphics.FillPath(brush, path);
                brush.Dispose();
            }
            if (fillStyle.ImagePosition == ImagePosition.Stretch)
            {
                // Stretch: clip to the path intersected with the existing clip, scale the image to
                // the path bounds, then put the old clip back so later drawing is not confined to
                // the path.
                System.Drawing.Region region = new Region(path);
                System.Drawing.Region oldRegion = graphics.Clip;
                region.Intersect(oldRegion);
                graphics.Clip = region;
                graphics.DrawImage(fillStyle.Image, path.GetBounds());
                graphics.Clip = oldRegion;
                region.Dispose();
            }
            if (fillStyle.ImagePosition == ImagePosition.Center)
            {
                // Center: the path is first filled with BackColor, so areas the image does not
                // cover get a solid background, then the image is drawn centred under a clip set
                // to the path.
                Brush brush = new System.Drawing.SolidBrush(fillStyle.BackColor);
                graphics.FillPath(brush, path);
                System.Drawing.Region region = new Region(path);
                System.Drawing.Region oldRegion = graphics.Clip;
                graphics.Clip = region;
                RectangleF rect = path.GetBounds();
                // Bounds (10, 20, 100, 50) give a centre of (60, 45); a 40 by 20 image then starts
                // at (40, 35). The int casts drop fractional parts of the centre.
                int x = (int)(rect.X + rect.Width / 2);
                int y = (int)(rect.Y + rect.Height / 2);
                int centerX = x - fillStyle.Image.Width / 2;
                int centerY = y - fillStyle.Image.Height / 2;
                graphics.DrawImage(fillStyle.Image, centerX, centerY);
                graphics.Clip = oldRegion;
                region.Dispose();
                brush.Dispose();
            }
        }
        // Every fill type except Image and None goes through the style's own brush.
        if (fillStyle.FillType != FillType.Image && fillStyle.FillType != FillType.None)
        {
            RectangleF bounds = path.GetBounds();
            // The style gets the path bounds before its Brush is read, so the brush is built for
            // this area; a path with zero width or height is not filled, and the brush is not
            // disposed here.
            fillStyle.Bounds = new RectangleF(bounds.X , bounds.Y, bounds.Width, bounds.Height);
            Brush brush = fillStyle.Brush;
            if (brush != null)
                if (fillStyle.Bounds.Width > 0 && fillStyle.Bounds.Height > 0)
                {
                    graphics.FillPath(brush, path);
                }
            
        }
    }

    private void DrawPathShadow(GraphicsPath path, ShadowStyle shadowStyle)
    {
        if (shadowStyle == null || shadowStyle.ShadowType == ShadowType.None)
            return;
        // The shadow is the whole path filled in the shadow colour and moved by the offset through
        // a translate transform, which Restore undoes before the real fill is drawn.
        GraphicsState state = graphics.Save();
        graphics.TranslateTransform(shadowStyle.Offset.Width, shadowStyle.Offset.Height);
            Brush shadowBrush = new SolidBrush(shadowStyle.Color);
            try
            {
                graphics.FillPath(shadowBrush, path);
                graphics.Restore(state);
            }
            finally
            {
                if (shadowBrush != null)
                    shadowBrush.Dispose();
            }
    }

    public override void DrawPie(FillStyle fillStyle, LineStyle borderStyle, RectangleF rect, float startAngle, float sweepAngle, ShadowStyle shadowStyle)
    {
        // Both styles are required here; a null fillStyle or shadowStyle raises
        // NullReferenceException with a message, while borderStyle may be null.
        if (fillStyle == null)
            throw new System.NullReferenceException("fillStyle can not be null when calling PainterManagee.DrawPie");
        if (shadowStyle == null)
            throw new System.NullReferenceException("shadowStyle can not be null when calling PainterManagee.DrawPie");

        // Coordinates are truncated to integers, so (10.7, 5.2, 40.9, 30.5) becomes (10, 5, 40,
        // 30); shadow, fill and border all use this rectangle.
        Rectangle r = new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
        DrawPieShadow(r, startAngle, sweepAngle, shadowStyle);

        GraphicsPath path = new GraphicsPath();
        path.AddPie(r, startAngle, sweepAngle);
        FillPath(fillStyle, path);
        path.Dispose();

        if (borderStyle != null)
        {
            Pen borderPen = borderStyle.Pen;
            graphics.DrawPie(borderPen, r, startAngle, sweepAngle);
        }
    }

    void DrawPieShadow(Rectangle r, float startAngle, float sweepAngle, ShadowStyle shadowStyle)
    {
        if (shadowStyle.ShadowType == ShadowType.None)
            return;

        // Rectangle is a struct, so the offset moves only this copy used for the shadow.
        r.X = r.X + shadowStyle.Offset.Width;
        r.Y = r.Y + shadowStyle.Offset.Height;

        Brush brush = new SolidBrush(shadowStyle.Color);
        try
        {
            graphics.FillPie(brush, r, startAngle, sweepAngle);
        }
        finally
        {
            if (brush != null)
                brush.Dispose();
        }
    }

    public override void DrawEllipse(FillStyle fillStyle, LineStyle borderStyle, RectangleF rect, ShadowStyle shadowStyle)
    {
        // Each of the three styles is optional here: a null one skips its layer.
        Rectangle r = new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
        if (shadowStyle != null)
            DrawEllipseShadow(r, shadowStyle);

        if (fillStyle != null)
        {
            GraphicsPath path = new GraphicsPath();
            path.AddEllipse(r);
            FillPath(fillStyle, path);
            path.Dispose();
        }

        if (borderStyle != null)
        {
            Pen borderPen = borderStyle.Pen;
            graphics.DrawEllipse(borderPen, r);
        }
    }

    void DrawEllipseShadow(Rectangle r, ShadowStyle shadowStyle)
    {
        if (shadowStyle == null)
            return;
        if (shadowStyle.ShadowType == ShadowType.None)
            return;

        r.X = r.X + shadowStyle.Offset.Width;
        r.Y = r.Y + shadowStyle.Offset.Height;
            Brush brush = new SolidBrush(shadowStyle.Color);
            try
            {
                graphics.FillEllipse(brush, r);
            }
            finally
            {
                if (brush != null)
                    brush.Dispose();
            }
    }

    public override void DrawRectangle(FillStyle fillStyle, LineStyle borderStyle, RectangleF rect, ShadowStyle shadowStyle)
    {
        // The shadow and border use the truncated integer rectangle, while the fill path is built
        // from the original float rect, so their edges can differ by under a pixel.
        Rectangle r = new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
        DrawRectangleShadow(r, shadowStyle);

        if (fillStyle != null)
        {
            GraphicsPath path = new GraphicsPath();
            path.AddRectangle(rect);
            FillPath(fillStyle, path);
            path.Dispose();
        }

        if (borderStyle != null)
        {
            Pen borderPen = borderStyle.Pen;
            graphics.DrawRectangle(borderPen, r);
        }
    }

    public void DrawRectangleShadow(Rectangle r, ShadowStyle shadowStyle)
    {
        if (shadowStyle == null)
            return;

        if (shadowStyle.ShadowType == ShadowType.None)
            return;

        r.X = r.X + shadowStyle.Offset.Width;
        r.Y = r.Y + shadowStyle.Offset.Height;
            Brush brush = new SolidBrush(shadowStyle.Color);
            try
            {
                graphics.FillRectangle(brush, r);
            }
            finally
            {
                if (brush != null)
                    brush.Dispose();
            }
    }

    public override void DrawText(TextStyle style, PointF location, string text, StringFormat sfmt)
    {
        // Translate, rotate, translate back turns the surface by style.Orientation degrees around
        // location, so the text pivots on its own origin; Restore at the end undoes it.
        GraphicsState state = graphics.Save();
        graphics.TranslateTransform(location.X, location.Y);
        graphics.RotateTransform(style.Orientation);
        graphics.TranslateTransform(-location.X, -location.Y);

        // With DrawBorder the text becomes a path, so it gets the same shadow, fill and outline
        // handling as any other path.
        if (style.DrawBorder)
        {
            using (GraphicsPath path = new GraphicsPath())
            {
                GraphicsState gs = graphics.Save();
                // Converts the font size into device units: the page unit is set to the font's
                // unit and the point (Size, 0) is mapped from page to device space, so a 12 point
                // font on a 96 dpi surface gives 16. The rotation is a world transform and does
                // not enter this mapping.
                graphics.PageUnit = style.Font.Unit;
                PointF[] points = new PointF[1];
                points[0].X = style.Font.Size;

                graphics.TransformPoints(CoordinateSpace.Device, CoordinateSpace.Page, points);
                graphics.Restore(gs);
                path.AddString(text, style.Font.FontFamily, (int)style.Font.Style, points[0].X, location, sfmt);

                DrawPath(style.FillStyle, style.BorderStyle, path, style.ShadowStyle);
            }
        }
        else
        {
            // Without a border, the shadow string is drawn first and the text goes on top of it.
            DrawTextShadow(style, location, text, sfmt);
            Brush brush = null;
            bool free = true;
            // An image fill uses a new tiled TextureBrush, which this method disposes; other fills
            // measure the string, hand those bounds to the style and use its brush, which is not
            // disposed here.
            if (style.FillStyle.FillType == FillType.Image && style.FillStyle.Image != null)
            {
                brush = new TextureBrush(style.FillStyle.Image, System.Drawing.Drawing2D.WrapMode.Tile);
            }
            else if (style.FillStyle.FillType != FillType.None)
            {
                SizeF size = graphics.MeasureString(text, style.Font);
                RectangleF bounds = new RectangleF( location.X, location.Y, size.Width, size.Height);
                style.FillStyle.Bounds = bounds;
                brush = style.FillStyle.Brush;
                free = false;
            }
            // A None fill type, or a style that yields no brush, falls back to a new black brush,
            // which is disposed below.
            if (brush == null)
            {
                brush = new SolidBrush(Color.Black);
                graphics.DrawString(text, style.Font, brush, location, sfmt);
            }
            else
                graphics.DrawString(text, style.Font, brush, location, sfmt);

            if (brush != null)
                if (free)
                    brush.Dispose();
        }
        graphics.Restore(state);
    }

    public void DrawTextShadow(TextStyle style, PointF location, String text, StringFormat sfmt)
    {
        // Only the location moves by the shadow offset; font and format stay the same, and
        // ShadowStyle must not be null.
        if (style.ShadowStyle.ShadowType == ShadowType.None)
            return;

        location.X = location.X + style.ShadowStyle.Offset.Width;
        location.Y = location.Y + style.ShadowStyle.Offset.Height;
            Brush brush = new SolidBrush(style.ShadowStyle.Color);
            graphics.DrawString(text, style.Font, brush, location, sfmt);
            brush.Dispose();
    }

    private void DrawTextShadow(TextStyle style, RectangleF location, String text, StringFormat sfmt)
    {
        if (style.ShadowStyle.ShadowType == ShadowType.None)
            return;

        Brush brush;
        // Moves the rectangle by the offset while keeping its size, so wrapping and alignment
        // inside it match the main text.
        PointF point = location.Location;
        location.Location = new PointF(point.X + style.ShadowStyle.Offset.Width, location.Location.Y + style.ShadowStyle.Offset.Height);
            brush = new SolidBrush(style.ShadowStyle.Color);
            graphics.DrawString(text, style.Font, brush, location, sfmt);
            brush.Dispose();
    }

    public override void DrawTextRectangle(TextStyle style, string text, RectangleF rectF, StringFormat sfmt)
    {
        GraphicsState state = graphics.Save();
        // Same rotation as DrawText, pivoting on the rectangle's top-left corner.
        graphics.TranslateTransform(rectF.Location.X, rectF.Location.Y);
        graphics.RotateTransform(style.Orientation);
        graphics.TranslateTransform(-rectF.Location.X, -rectF.Location.Y);

        if (style.DrawBorder)
        {
            using (GraphicsPath path = new GraphicsPath())
            {
                GraphicsState gs = graphics.Save();
                graphics.PageUnit = style.Font.Unit;
                PointF[] points = new PointF[1];
                points[0].X = style.Font.Size;
                graphics.TransformPoints(CoordinateSpace.Device, CoordinateSpace.Page, points);
                graphics.Restore(gs);
                path.AddString(text, style.Font.FontFamily, (int)style.Font.Style, points[0].X, rectF, sfmt);

                DrawPath(style.FillStyle, style.BorderStyle, path, style.ShadowStyle);
            }
        }
        else
        {
            DrawTextShadow(style, rectF, text, sfmt);
            Brush brush = null;
            bool free = true;
            if (style.FillStyle.FillType == FillType.Image && style.FillStyle.Image != null)
            {
                brush = new TextureBrush(style.FillStyle.Image, System.Drawing.Drawing2D.WrapMode.Tile);

            }else if (style.FillStyle.FillType != FillType.None)
            {
                // The style's brush is sized to the layout rectangle itself rather than to the
                // measured string.
                style.FillStyle.Bounds = rectF;
                brush = style.FillStyle.Brush;
                free = false;
            }
            if (brush == null)
            {
                brush = new SolidBrush(Color.Black);
                graphics.DrawString(text, style.Font, brush, rectF, sfmt);
            }
            else
                graphics.DrawString(text, style.Font, brush, rectF, sfmt);

            if (brush != null)
                if (free)
                    brush.Dispose();
        }
        graphics.Restore(state);
    }

    public override SizeF GetStringSize(string text, Font font)
    {
        // Measures with the attached Graphics, so the result depends on its resolution and page
        // unit.
        return graphics.MeasureString(text, font);
    }

    public override void Flush()
    {
        // Forwards to Graphics.Flush, which pushes pending drawing operations to the surface.
        graphics.Flush();
    }
}
