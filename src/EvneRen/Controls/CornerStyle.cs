namespace EvneRen.Controls
{
	/// <summary>
	/// The shape of one corner of a backplane: square, cut off by a diagonal edge, or rounded.
	/// </summary>
	public enum CornerStyle
	{
		None,
		Edge,
		Round
	}
}
