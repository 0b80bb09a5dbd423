using System;

/// <summary>
/// Repaints the chart control of a layout when an element's drawing order or look changes.
/// </summary>
internal class LayoutPaintManager
{
	private EvneRen.Controls.ChartControl mChartPanel;

	/// <summary>
	/// Creates the manager for the given control.
	/// </summary>
	public LayoutPaintManager(EvneRen.Controls.ChartControl control)
	{
		mChartPanel = control;
	}

	/// <summary>
	/// Marks the whole control for repainting, so the next paint draws every element again.
	/// </summary>
	public void InvalidateFrontbuffer()
	{
		if (mChartPanel != null)
			mChartPanel.Invalidate();
	}
}
