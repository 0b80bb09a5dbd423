namespace EvneRen.Controls
{
	/// <summary>
	/// The kind of values an axis shows. Numeric is the default (0).
	/// </summary>
	public enum AxisScale
	{
		Numeric = 0,
		DateTime
	}
}
