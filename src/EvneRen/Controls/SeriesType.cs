namespace EvneRen.Controls
{
	/// <summary>
	/// The kind of a series, as the legend tells them apart.
	/// </summary>
	public enum SeriesType
	{
		Line,
		Stock,
		Kagi,
		PF,
		TLB
	}
}
