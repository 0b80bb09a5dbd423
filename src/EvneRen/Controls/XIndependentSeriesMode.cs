namespace EvneRen.Controls
{
	/// <summary>
	/// Whether the data grid of an X-independent series shows the source data or the calculated figures.
	/// </summary>
	public enum XIndependentSeriesMode
	{
		DisplayCalculatedData,
		DisplaySourceData
	}
}
