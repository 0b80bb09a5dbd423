using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Shows a tree of TextNodes, one wrapped paragraph a node, children indented under their
/// parent. A node's Enabled flag is its expanded state: a click on a node that has children
/// expands or collapses it.
/// </summary>
internal sealed class RecordPanel : ScrollableControl
{
	/// <summary>Pixels each tree level is indented by, which is also the width of the +/- box.</summary>
	private const int Indent = 16;
	/// <summary>Space between two nodes and around the content.</summary>
	private const int Spacing = 4;

	private readonly TextNodeCollection _content;

	/// <summary>
	/// Creates an empty panel.
	/// </summary>
	public RecordPanel()
	{
		SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
		AutoScroll = true;
		_content = new TextNodeCollection();
		_content.CollectionChanged += new ChangeHandler(OnContentChanged);
	}

	/// <summary>
	/// The top-level nodes.
	/// </summary>
	public TextNodeCollection Content
	{
		get { return _content; }
	}

	/// <summary>
	/// A top-level node added to the content takes this panel, which its children find through
	/// their parents.
	/// </summary>
	private void OnContentChanged(object sender, ItemChangedEventArgs e)
	{
		TextNode node = e.Element as TextNode;
		if (node != null)
			node.context = this;
		Invalidate();
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
		Graphics g = e.Graphics;
		g.Clear(BackColor);
		int width = ClientSize.Width - Spacing * 2;
		int y = LayoutNodes(g, _content, Spacing + AutoScrollPosition.X, Spacing + AutoScrollPosition.Y, width, true);
		Size total = new Size(0, y - AutoScrollPosition.Y + Spacing);
		if (AutoScrollMinSize != total)
			AutoScrollMinSize = total;
	}

	/// <summary>
	/// Measures, places and (with draw) paints the nodes of one level, expanded children below
	/// their parent. Each node's Bounds is set to where it stands. Returns the y below the last
	/// node.
	/// </summary>
	private int LayoutNodes(Graphics g, TextNodeCollection nodes, int x, int y, int width, bool draw)
	{
		foreach (TextNode node in (IEnumerable)nodes)
		{
			if (node == null)
				continue;
			float textWidth = Math.Max(1, width - Indent);
			SizeF size = node.MeasureText(g, textWidth);
			int height = (int)Math.Ceiling(Math.Max(size.Height, Font.Height));
			node.Bounds = new Rectangle(x, y, width, height);
			if (draw)
			{
				if (HasChildren(node))
					DrawExpander(g, new Rectangle(x + 2, y + 2, Indent - 6, Indent - 6), node.Enabled);
				node.DrawText(g, new RectangleF(x + Indent, y, textWidth, height));
			}
			y += height + Spacing;
			if (node.Enabled)
				y = LayoutNodes(g, node.Children, x + Indent, y, width - Indent, draw);
			else
				HideNodes(node.Children);
		}
		return y;
	}

	/// <summary>
	/// Nodes under a collapsed parent are not on screen, so they lose their bounds.
	/// </summary>
	private static void HideNodes(TextNodeCollection nodes)
	{
		foreach (TextNode node in (IEnumerable)nodes)
		{
			if (node == null)
				continue;
			node.Bounds = Rectangle.Empty;
			HideNodes(node.Children);
		}
	}

	private static bool HasChildren(TextNode node)
	{
		foreach (object child in (IEnumerable)node.Children)
			if (child is TextNode)
				return true;
		return false;
	}

	private void DrawExpander(Graphics g, Rectangle box, bool expanded)
	{
		g.FillRectangle(SystemBrushes.Window, box);
		g.DrawRectangle(SystemPens.ControlDark, box);
		int middleY = box.Top + box.Height / 2;
		int middleX = box.Left + box.Width / 2;
		g.DrawLine(SystemPens.WindowText, box.Left + 2, middleY, box.Right - 2, middleY);
		if (!expanded)
			g.DrawLine(SystemPens.WindowText, middleX, box.Top + 2, middleX, box.Bottom - 2);
	}

	/// <summary>
	/// Returns the node shown at a point of the client area, or null.
	/// </summary>
	private TextNode FindNode(TextNodeCollection nodes, Point point)
	{
		foreach (TextNode node in (IEnumerable)nodes)
		{
			if (node == null)
				continue;
			if (node.Bounds.Contains(point))
				return node;
			TextNode child = FindNode(node.Children, point);
			if (child != null)
				return child;
		}
		return null;
	}

	protected override void OnMouseDown(MouseEventArgs e)
	{
		base.OnMouseDown(e);
		Focus();
		TextNode node = FindNode(_content, e.Location);
		if (node != null && HasChildren(node))
		{
			node.Enabled = !node.Enabled;
			Invalidate();
		}
	}
}
