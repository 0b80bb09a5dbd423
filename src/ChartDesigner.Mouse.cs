using System;
using System.Drawing;
using System.Windows.Forms;
using EvneRen.Controls;

/// <summary>
/// The mouse half of ChartDesigner: a press picks the grab handle or the element under the pointer,
/// and the moves that follow drive the matching resize or the move of the selected element.
/// </summary>
internal partial class ChartDesigner
{
	#region Mouse handling

	/// <summary>
	/// Starts a drag with the left button. A press on a grab handle of the selected element starts
	/// the resize for that handle; any other press selects the element under the pointer and starts
	/// a move of it, or selects the chart when there is none. The right button is only recorded, so
	/// OnSelectionChanged keeps a selected annotation for the pivot set in OnMouseUp.
	/// </summary>
	private void OnMouseDown(object sender, MouseEventArgs e)
	{
		if (iChartControl == null)
			return;

		iMouseButtonPressedRight = (e.Button & MouseButtons.Right) == MouseButtons.Right;
		iRefreshDelegate = null;
		iMoved = false;

		if ((e.Button & MouseButtons.Left) != MouseButtons.Left)
			return;

		Point _point = new Point(e.X, e.Y);
		iMouseDownPoint = _point;
		// DoMove offsets the element by the distance from this point, since the bounds themselves
		// stay unchanged until the button is released.
		iOffset = _point;

		// The handles lie outside the element's bounds, so they are tested before the element under
		// the pointer.
		ResizeHandle _handle = ResizeHandle.None;
		if (iComponentSelected != null)
			_handle = HandleAt(_point);

		switch (_handle)
		{
			case ResizeHandle.TopLeft:
				iRefreshDelegate = new PointDragHandler(this.DoResizeTopLeft);
				break;
			case ResizeHandle.Top:
				iRefreshDelegate = new PointDragHandler(this.DoResizeTop);
				break;
			case ResizeHandle.TopRight:
				iRefreshDelegate = new PointDragHandler(this.DoResizeTopRight);
				break;
			case ResizeHandle.Right:
				iRefreshDelegate = new PointDragHandler(this.DoResizeRight);
				break;
			case ResizeHandle.BottomRight:
				iRefreshDelegate = new PointDragHandler(this.DoResizeBottomRight);
				break;
			case ResizeHandle.Bottom:
				iRefreshDelegate = new PointDragHandler(this.DoResizeBottom);
				break;
			case ResizeHandle.BottomLeft:
				iRefreshDelegate = new PointDragHandler(this.DoResizeBottomLeft);
				break;
			case ResizeHandle.Left:
				iRefreshDelegate = new PointDragHandler(this.DoResizeLeft);
				break;
			default:
				ChartElement _element = SelectComponentByPoint(_point);
				if (_element == null)
				{
					iComponentSelected = null;
					Deselect();
					iChartControl.Invalidate();
					return;
				}

				if (_element != iComponentSelected)
					SelectItem(_element);

				// A move shows only an outline while dragging; OnMouseUp applies it.
				iRefreshDelegate = new PointDragHandler(this.DoMove);
				iMoved = true;
				break;
		}

		// OnMouseUp compares the bounds with these to tell the change service about a change, and a
		// move that never leaves the press point applies the unchanged bounds.
		iComponentRect = iComponentSelected.Bounds;
		iOldRectangle = iComponentSelected.Bounds;
		iChartControl.Invalidate();
	}

	/// <summary>
	/// While the left button is held, passes the pointer to the handler chosen in OnMouseDown. A
	/// resize changes the bounds at once, so the chart is repainted after each step. Without a drag,
	/// the cursor shows what a press would do: the resize cursor of the handle under the pointer, or
	/// the move cursor over an element.
	/// </summary>
	private void OnMouseMove(object sender, MouseEventArgs e)
	{
		if (iChartControl == null)
			return;

		Point _point = new Point(e.X, e.Y);

		if (iRefreshDelegate != null && (e.Button & MouseButtons.Left) == MouseButtons.Left)
		{
			iRefreshDelegate(_point);

			// DoMove draws a reversible outline only, which a repaint would leave stale.
			if (!iMoved)
				iChartControl.Invalidate();
			return;
		}

		if (iComponentSelected == null)
			return;

		ResizeHandle _handle = HandleAt(_point);

		DockStyle _dockstyle = DockStyle.None;

		ChartArea _area = iComponentSelected as ChartArea;
		if (_area != null)
			_dockstyle = _area.DockStyle;

		if (iChartControl.ArrangementMode == ArrangementMode.None)
			_dockstyle = DockStyle.None;

		// A docked area has only the handle on the edge opposite its dock side, as DrawSelector
		// draws it.
		switch (_handle)
		{
			case ResizeHandle.TopLeft:
			case ResizeHandle.BottomRight:
				if (_dockstyle == DockStyle.None)
					SetCursor(Cursors.SizeNWSE.Handle);
				break;
			case ResizeHandle.TopRight:
			case ResizeHandle.BottomLeft:
				if (_dockstyle == DockStyle.None)
					SetCursor(Cursors.SizeNESW.Handle);
				break;
			case ResizeHandle.Top:
				if (_dockstyle == DockStyle.None || _dockstyle == DockStyle.Bottom)
					SetCursor(Cursors.SizeNS.Handle);
				break;
			case ResizeHandle.Bottom:
				if (_dockstyle == DockStyle.None || _dockstyle == DockStyle.Top)
					SetCursor(Cursors.SizeNS.Handle);
				break;
			case ResizeHandle.Right:
				if (_dockstyle == DockStyle.None || _dockstyle == DockStyle.Left)
					SetCursor(Cursors.SizeWE.Handle);
				break;
			case ResizeHandle.Left:
				if (_dockstyle == DockStyle.None || _dockstyle == DockStyle.Right)
					SetCursor(Cursors.SizeWE.Handle);
				break;
			default:
				// Docked areas cannot be moved, so they keep the normal cursor.
				if (SelectComponentByPoint(_point) == iComponentSelected && _dockstyle == DockStyle.None)
					SetCursor(Cursors.SizeAll.Handle);
				break;
		}
	}

	/// <summary>
	/// Returns the grab handle of the selected element under the point, or None. The handles exist
	/// only where DrawSelector draws them: around bounds of at least 7 by 7 pixels, widened by one
	/// pixel.
	/// </summary>
	private ResizeHandle HandleAt(Point point)
	{
		Rectangle _rect = iComponentSelected.Bounds;
		if (_rect.Width < 7 || _rect.Height < 7)
			return ResizeHandle.None;

		_rect.Width += 1;
		_rect.Height += 1;
		return IsInSelection(_rect, point);
	}

	#endregion
}
