namespace EvneRen.Controls
{
	/// <summary>
	/// The kind of a stock bar: regular, or custom with its own colours for rising and falling bars.
	/// </summary>
	public enum StockBarType
	{
		/// <summary>
		/// All bars are drawn alike.
		/// </summary>
		Regular,
		/// <summary>
		/// Rising and falling bars are coloured apart.
		/// </summary>
		Custom
	}
}
