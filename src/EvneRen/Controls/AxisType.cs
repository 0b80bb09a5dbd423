namespace EvneRen.Controls
{
	/// <summary>
	/// Whether a series is drawn against the primary or the secondary axis of its chart area.
	/// </summary>
	public enum AxisType
	{
		Primary,
		Secondary
	}
}
