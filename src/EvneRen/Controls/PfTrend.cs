namespace EvneRen.Controls
{
	/// <summary>
	/// The direction of a Point &amp; Figure column: rising (X), falling (O) or not yet known.
	/// </summary>
	public enum PfTrend
	{
		None,
		Up,
		Down
	}
}
