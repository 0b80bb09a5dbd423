/*
 * Holds a text node with an optional icon, its child nodes and a link to its owning RecordPanel,
 * and measures and paints itself with GDI+. When the child collection reports an element through
 * CollectionChanged, the handler makes this node that child's parent and passes down the panel.
 * Panel otherwise resolves lazily up the parent chain. Measuring and drawing both use the panel's
 * Font and return an empty size when no panel can be found.
 */
using System.Drawing;

internal sealed class TextNode
{

	internal Rectangle Bounds;

	public TextNode()
	{
		this.Bounds = System.Drawing.Rectangle.Empty;

		this.myRows = new TextNodeCollection();
		// Only elements reported through this event get their parent and panel assigned here.
		this.myRows.CollectionChanged += new ChangeHandler(this.__rows_CollectionChanged);
	}

	public TextNode(string text)
		: this()
	{
		this.myText = text;
	}

	private void __rows_CollectionChanged(object sender, ItemChangedEventArgs e)
	{
		TextNode newItem = e.Element as TextNode;
		if (newItem != null)
		{
			newItem.parent = this;
			// A child reported while this node has no panel gets null here and later looks the
			// panel up through its parent in Panel.
			newItem.context = this.Panel;
		}
	}

	public string Text
	{
		get
		{
			return this.myText;
		}

		set
		{
			this.myText = value;
		}
	}

	public TextNodeCollection Children
	{
		get
		{
			return this.myRows;
		}
	}

	public bool Enabled
	{
		get
		{
			return this.myVisible;
		}

		set
		{
			this.myVisible = value;
		}
	}

	public RecordPanel Panel
	{
		get
		{
			// The first non-null panel found up the chain is cached; a null result is not, so
			// later calls look again.
			if (this.context == null && this.parent != null)
				this.context = this.parent.Panel;

			return this.context;
		}
	}

	public TextNode Cell
	{
		get
		{
			return this.parent;
		}
	}

	public Bitmap Icon
	{
		get
		{
			return this.myImage;
		}

		set
		{
			this.myImage = value;
		}
	}

	public SizeF MeasureText(Graphics g, float maxWidth)
	{
		if (this.Panel == null)
			return SizeF.Empty;

		// Reserves the icon width plus a 2-pixel gap, so maxWidth 100 with a 16-pixel icon leaves
		// 84 for text.
		if (this.Icon != null)
			maxWidth -= (this.Icon.Width + 2);

		using (StringFormat format = new StringFormat(StringFormat.GenericTypographic))
		{
			format.FormatFlags &= ~StringFormatFlags.NoWrap;

			SizeF size = g.MeasureString(this.myText == null ? "" : this.myText, this.Panel.Font, new SizeF(maxWidth, float.MaxValue), format);

			// A single short line still reports at least the icon's height.
			if (this.Icon != null && size.Height < this.Icon.Height)
				size.Height = this.Icon.Height;

			return size;
		}
	}

	public SizeF DrawText(Graphics g, RectangleF rectangle)
	{
		if (this.Panel == null)
			return SizeF.Empty;

		string s = this.myText;
		if (s == null)
			s = "";

		// The returned width covers only the text, not the icon and gap drawn to its left.
		SizeF size = this.MeasureText(g, rectangle.Width);

		int left = 0;

		if (this.myImage != null)
		{
			g.DrawImage(this.myImage, rectangle.X + left, rectangle.Y - 1);
			left += (this.myImage.Width + 2);
		}

		using (StringFormat format = new StringFormat(StringFormat.GenericTypographic))
		{
			format.FormatFlags &= ~StringFormatFlags.NoWrap;

			// A height of int.MaxValue lets wrapped lines run past the bottom of the given
			// rectangle.
			g.DrawString(s, this.Panel.Font, SystemBrushes.WindowText, new RectangleF(rectangle.X + left, rectangle.Y, size.Width, int.MaxValue), format);

			return size;
		}
	}

	string myText;

	internal RecordPanel context;

	bool myVisible;

	TextNodeCollection myRows;

	internal TextNode parent;

	Bitmap myImage;
}
