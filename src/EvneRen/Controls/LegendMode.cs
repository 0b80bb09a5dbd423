namespace EvneRen.Controls
{
	/// <summary>
	/// What a legend lists: the data points of its series, the series of its chart area, or entries added by hand.
	/// </summary>
	public enum LegendMode
	{
		DisplayDataPoints,
		DisplaySeries,
		Manual
	}
}
