namespace EvneRen.Controls
{
	/// <summary>
	/// The shape in which a stock series draws its points.
	/// </summary>
	public enum StockSeriesType
	{
		/// <summary>
		/// Candlesticks.
		/// </summary>
		Candle,
		/// <summary>
		/// High-low sticks with open and close ticks.
		/// </summary>
		Stick,
		/// <summary>
		/// Bars drawn with the series' StockBarStyle.
		/// </summary>
		Bar
	}
}
