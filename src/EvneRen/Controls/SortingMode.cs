namespace EvneRen.Controls
{
	/// <summary>
	/// The key data points are sorted by. SortByXValue is the data grid's name for SortByValue.
	/// </summary>
	public enum SortingMode
	{
		SortByValue,
		SortByDate,
		SortByXValue = SortByValue
	}
}
