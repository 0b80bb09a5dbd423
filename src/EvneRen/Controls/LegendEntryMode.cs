namespace EvneRen.Controls
{
	/// <summary>
	/// Whether a legend entry shows a fill box or the series marker.
	/// </summary>
	public enum LegendEntryMode
	{
		Fill,
		Marker
	}
}
