namespace EvneRen.Controls
{
	/// <summary>
	/// The side an annotation arrow points to.
	/// </summary>
	public enum ArrowOrientationType
	{
		Left,
		Top,
		Right,
		Bottom
	}
}
