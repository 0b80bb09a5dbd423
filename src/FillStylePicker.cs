/*
 * Draws a row of five clickable 24-pixel swatches (hatch, solid colour, gradient, image, none) in
 * a designer drop-down and writes the clicked choice into a FillStyle. The caller passes in the
 * editor service, hands over the FillStyle with SetFillStyle before the drop-down opens, and reads
 * it back with GetFillStyle once the drop-down is closed. MouseMove records which swatch is under
 * the cursor in the hov flags and invalidates, Paint outlines the hovered swatch, and MouseDown
 * applies the choice.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using EvneRen.Controls;
using System.Windows.Forms.Design;
using System.Runtime;

/// <summary>
/// Drop-down control for picking the fill type of a FillStyle.
/// </summary>
[ToolboxItem(false)]
internal class FillStylePicker : System.Windows.Forms.UserControl
{
	/// <summary>
	/// MouseDown edits this object in place, so it must be set through SetFillStyle before a click;
	/// the handler dereferences it without a null check.
	/// </summary>
	private FillStyle _fillStyle;
    private IWindowsFormsEditorService edSvc;
	/// <summary>
	/// Each hov flag pairs with the rectangle declared after it; it is true while the cursor is
	/// over that swatch, and Paint then draws an outline around the swatch.
	/// </summary>
	private bool hatchHov = false;
	private Rectangle hatchRect;
	private bool colorHov = false;
	private Rectangle colorRect;
	private bool gradHov = false;
	private Rectangle gradRect;
	private bool imageHov = false;
	private Rectangle imageRect;
	private bool noneHov = false;
	private Rectangle noneRect;

    public FillStylePicker(IWindowsFormsEditorService editorService)
	{
		// Swatches sit 27 pixels apart (24 wide plus a 3 pixel gap) starting at x = 2, so the last
		// one ends at 134 inside the 136-wide control. MouseDown, MouseMove and Paint all hit-test
		// and draw against these same rectangles.
		hatchRect = new Rectangle (2, 2, 24,24);
		colorRect = new Rectangle(29, 2, 24,24);
		gradRect = new Rectangle(56, 2, 24, 24);
		imageRect = new Rectangle(83, 2, 24, 24);
		noneRect = new Rectangle(110, 2, 24, 24);

		InitializeComponent();

        this.edSvc = editorService;

		this.MouseDown += new MouseEventHandler(FillStyleAdvDropDownUI_MouseDown);
		this.Paint +=new PaintEventHandler(FillStyleAdvDropDownUI_Paint);
		this.MouseMove +=new MouseEventHandler(FillStyleAdvDropDownUI_MouseMove);
	}

	public FillStyle GetFillStyle()
	{
		return _fillStyle;
	}

	public void SetFillStyle(FillStyle value)
	{
		_fillStyle = value;
	}

	private void InitializeComponent()
	{
		this.BackColor = System.Drawing.SystemColors.ControlLight;
		this.Name = "FillStyleAdvDropDownUI";
		this.Size = new System.Drawing.Size(136, 28);

	}

	private void FillStyleAdvDropDownUI_MouseDown (object sender, MouseEventArgs e)
	{
		if (e.Button == MouseButtons.Left)
		{
			if (hatchRect.Contains (e.X, e.Y))
			{
				// Only the FillType is changed, and the FillStyle's other settings are kept.
				// Closing the drop-down returns control to the editor that opened it.
				_fillStyle.FillType = FillType.Hatch;
                edSvc.CloseDropDown();
			}

			if (colorRect.Contains (e.X, e.Y))
			{
				_fillStyle.FillType = FillType.Color;
                edSvc.CloseDropDown();
			}

			if (gradRect.Contains (e.X, e.Y))
			{
				_fillStyle.FillType = FillType.Gradient;
                edSvc.CloseDropDown();
			}

			if (imageRect.Contains (e.X, e.Y))
			{
				_fillStyle.FillType = FillType.Image;
                edSvc.CloseDropDown();
			}

			if (noneRect.Contains (e.X, e.Y))
			{
				_fillStyle.FillType = FillType.None;

                edSvc.CloseDropDown();
			}
		}
	}



	private void FillStyleAdvDropDownUI_Paint(object sender, PaintEventArgs e)
	{
		Brush b1						= new System.Drawing.Drawing2D.HatchBrush (HatchStyle.DiagonalCross, 
															Color.Black, 
															Color.White);

		Brush b2						= new SolidBrush(Color.Gray);
		// The brush is built on gradRect, so the vertical white-to-black ramp spans exactly that
		// swatch.
		Brush b3						= new 
											System.Drawing.Drawing2D.LinearGradientBrush (gradRect, 
															Color.White, 
															Color.Black, 
															LinearGradientMode.Vertical);

		Pen p1							= new Pen (Color.Black, 3);
		p1.EndCap						= System.Drawing.Drawing2D.LineCap.Round;
		p1.StartCap						= System.Drawing.Drawing2D.LineCap.Round;

		Rectangle noneRectTemp			= noneRect;
		// Shrinking by 4 on each side turns the 24x24 box at (110,2) into a 16x16 box at (114,6),
		// so the X drawn below keeps a margin inside the swatch.
		noneRectTemp.Inflate(-4, -4);

		//draw the rectangles with their respective fills
		e.Graphics.FillRectangle		(b1, hatchRect);

		if (hatchHov)
		{
			// For the hatch swatch at (2,2) this draws the rectangle (1,1,25,25), covering pixels
			// 1 to 26. That gives a one-pixel frame just outside the fill, which covers pixels 2
			// to 25.
			e.Graphics.DrawRectangle(Pens.Black, hatchRect.X - 1, 1, hatchRect.Width + 1, hatchRect.Height + 1);				
		}

		e.Graphics.FillRectangle		(b2, colorRect);

		if (colorHov)
		{
			e.Graphics.DrawRectangle(Pens.Black, colorRect.X - 1, 1, colorRect.Width + 1, colorRect.Height + 1);				
		}

		e.Graphics.FillRectangle		(b3, gradRect);

		if (gradHov)
		{
			e.Graphics.DrawRectangle(Pens.Black, gradRect.X - 1, 1, gradRect.Width + 1, gradRect.Height + 1);				
		}

		// The bitmap is loaded on every paint and disposed as soon as it has been drawn.
		using (Bitmap image				= ResourceImages.LoadManifestBitmap ("beach.gif"))
		{
			e.Graphics.DrawImage		(image, imageRect);
		}

		if (imageHov)
		{
			e.Graphics.DrawRectangle(Pens.Black, imageRect.X - 1, 1, imageRect.Width + 1, imageRect.Height + 1);				
		}

		e.Graphics.DrawLine (p1, noneRectTemp.Left, noneRectTemp.Top, 
										noneRectTemp.Right, noneRectTemp.Bottom);

		e.Graphics.DrawLine (p1, noneRectTemp.Left, noneRectTemp.Bottom, 
											noneRectTemp.Right, noneRectTemp.Top);

		if (noneHov)
		{
			e.Graphics.DrawRectangle(Pens.Black, noneRect.X - 1, 1, noneRect.Width + 1, noneRect.Height + 1);				
		}

		// The brushes and the pen are GDI objects created on each paint, so they are released
		// here.
		b1.Dispose();
		b2.Dispose();
		b3.Dispose();
		p1.Dispose();
	}
	

	private void FillStyleAdvDropDownUI_MouseMove(object sender, MouseEventArgs e)
	{
		//if the mouse is in a rectangle then make the respective 'hov'
		//variable true, invalidate the control to call a repaint.
		if (hatchRect.Contains (e.X, e.Y))
		{
			// The cursor is already over this swatch, so nothing has changed, and returning avoids
			// a repaint on every move within it.
			if (hatchHov)
			{
				return;
			}
			hatchHov = true;
			this.Invalidate ();
		}
		else
		{
			hatchHov = false;
		}

		if (colorRect.Contains (e.X, e.Y))
		{
			if (colorHov)
			{
				return;
			}
			colorHov = true;
			this.Invalidate();
		}
		else
		{
			colorHov = false;
		}

		if (gradRect.Contains (e.X, e.Y))
		{
			if (gradHov)
			{
				return;
			}
			gradHov = true;
			this.Invalidate();
		}
		else
		{
			gradHov = false;
		}

		if (imageRect.Contains (e.X, e.Y))
		{
			if (imageHov)
			{
				return;
			}
			imageHov = true;
			this.Invalidate();
		}
		else
		{
			imageHov = false;
		}

		if (noneRect.Contains (e.X, e.Y))
		{
			if (noneHov)
			{
				return;
			}
			noneHov = true;
			this.Invalidate();
		}
		else
		{
			noneHov = false;
		}
	}

	
}
