using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// An element placed on the chart control (chart area, legend or annotation) that the layout
/// routes mouse input to and orders by z-order.
/// </summary>
internal interface ChartElement
{
	/// <summary>
	/// Gets or sets the bounds of the element in control coordinates.
	/// </summary>
	Rectangle Bounds
	{
		get;
		set;
	}

	/// <summary>
	/// Gets or sets the z-order; the element with the lowest value is on top.
	/// </summary>
	int ZOrder
	{
		get;
		set;
	}

	/// <summary>
	/// Handles a mouse button press routed by the layout.
	/// </summary>
	void OnMouseDown(MouseEventArgs e);

	/// <summary>
	/// Handles a mouse button release routed by the layout.
	/// </summary>
	void OnMouseUp(MouseEventArgs e);

	/// <summary>
	/// Handles a mouse move routed by the layout.
	/// </summary>
	void OnMouseMove(MouseEventArgs e);

	/// <summary>
	/// Handles a mouse wheel turn routed by the layout.
	/// </summary>
	void OnMouseWheel(MouseEventArgs e);
}
