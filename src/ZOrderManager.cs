using System;

/// <summary>
/// Keeps the elements of a layout in z-order after an element's ZOrder changed.
/// </summary>
internal class ZOrderManager
{
	private ChartLayout mLayout;
	private EvneRen.Controls.ChartControl mChartPanel;

	/// <summary>
	/// Creates the manager for the given layout and control.
	/// </summary>
	public ZOrderManager(ChartLayout layout, EvneRen.Controls.ChartControl control)
	{
		mLayout = layout;
		mChartPanel = control;
	}

	/// <summary>
	/// Sorts the layout's elements by ZOrder, so hit testing follows the new order, and repaints
	/// the control so drawing does too.
	/// </summary>
	public void SetZOrders()
	{
		mLayout.GetElements().SortByZOrder();
		if (mChartPanel != null)
			mChartPanel.Invalidate();
	}
}
