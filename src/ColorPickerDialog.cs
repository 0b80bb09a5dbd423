/*
 * Provides Windows Forms controls for showing and picking colors. A swatch fills its client area,
 * inset by five pixels, with one color. An owner-drawn list base paints each item as a filled box
 * followed by the color's name, and raises ColorSelected on a click or the Enter key. A palette
 * list reloads its items from ColorCatalog each time Palette is set. List items must be Color
 * values, because both drawing and selection cast them directly.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


[ToolboxItem(false)]
internal class ColorSwatch : PictureBox
{
	private Color _highlightColor;
	
	public ColorSwatch() : base()
	{
	}

	public Color SwatchColor
	{
		get
		{
			return _highlightColor;
		}
		set
		{
			_highlightColor = value;
			// Invalidate forces a repaint, so a new color shows at once.
			this.Invalidate();
		}
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint (e);
		// Filling after the base paint puts the color on top of whatever the base drew.
		DrawHighlight(e.Graphics);
	}

	private void DrawHighlight(Graphics g)
	{
		Rectangle bounds = this.ClientRectangle;
		// Inflating by -5 shrinks each side by 5 pixels: a 40x30 client area gives a 30x20 fill at
		// (5,5).
		bounds = Rectangle.Inflate(bounds, -5, -5);

		using(Brush b = new SolidBrush(SwatchColor))
		{
			g.FillRectangle(b, bounds);
		}
	}
}

internal abstract class ColorListBoxBase : ListBox
{
	private ColorSelectedHandler _colorSelectedEvent;
	
	public ColorListBoxBase()
	{
		this.OwnerDrawStyle = DrawMode.OwnerDrawFixed;
	}

	public DrawMode OwnerDrawStyle
	{
		get
		{
			return DrawMode.OwnerDrawFixed;
		}
		set
		{
			base.DrawMode = DrawMode.OwnerDrawFixed;
		}
	}

	public ListBox.ObjectCollection ColorItems
	{
		get
		{
			return base.Items;
		}
	}

	protected override void OnDrawItem(DrawItemEventArgs e)
	{
		base.OnDrawItem (e);
		// Index is -1 when there is no item to draw, for example in an empty list.
		if(e.Index > -1)
		{
			e.DrawBackground();
			// Box width is 1.5 times ItemHeight in integer math: with ItemHeight 13, 13*3/2 gives
			// 19 pixels. The name text starts 2 pixels right of the box.
			Rectangle bounds = new Rectangle(e.Bounds.Left + 3, e.Bounds.Top + 2, ItemHeight * 3 / 2, e.Bounds.Height - 5);

			Color color = (Color)this.ColorItems[e.Index];
			using(Brush brush = new SolidBrush(color))
			{
				e.Graphics.FillRectangle(brush, bounds);
			}

			// Only unselected rows get an outline.
			if((e.State & DrawItemState.Selected) != DrawItemState.Selected)
			{
				using(Pen pen = new Pen(e.ForeColor))
				{
					e.Graphics.DrawRectangle(pen, bounds);
				}
			}

			using(Brush brush = new SolidBrush(e.ForeColor))
			{
				e.Graphics.DrawString(color.Name, this.Font, brush, bounds.Right + 2, e.Bounds.Top);
			}

			e.DrawFocusRectangle();
		}
	}

	protected override void OnClick(EventArgs e)
	{
		base.OnClick (e);
		this.OnSelectedColorEvent();
	}

	protected override void OnKeyPress(KeyPressEventArgs e)
	{
		if(e.KeyChar == (char)Keys.Enter)
		{
			this.OnSelectedColorEvent();
			e.Handled = true;
		}

		base.OnKeyPress (e);
	}

	private void OnSelectedColorEvent()
	{
		// Nothing is raised without a subscriber or a selected item.
		if(_colorSelectedEvent != null && this.SelectedItem != null)
		{
			_colorSelectedEvent(this, new ColorSelectedEventArgs((Color)this.SelectedItem));
		}
	}

	public event ColorSelectedHandler ColorSelected
	{
		add
		{
			_colorSelectedEvent = (ColorSelectedHandler)Delegate.Combine(_colorSelectedEvent, value);
		}
		remove
		{
			_colorSelectedEvent = (ColorSelectedHandler)Delegate.Remove(_colorSelectedEvent, value);
		}
	}
}

[ToolboxItem(false)]
internal class PaletteListBox : ColorListBoxBase
{
	private ColorItem _palette;

	public PaletteListBox() : base()
	{
		this.SelectionMode = SelectionMode.One;
		// Going through the setter fills the list at construction.
		this.Palette = default(ColorItem);
	}

	public ColorItem Palette
	{
		get
		{
			return _palette;
		}
		set
		{
			_palette = value;
			// Clearing first keeps the previous palette's colors from staying in the list.
			this.ColorItems.Clear();
			this.ColorItems.AddRange(ColorCatalog.GetColors(value));
			this.Invalidate();
		}
	}
}
