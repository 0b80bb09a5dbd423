namespace EvneRen.Controls
{
	/// <summary>
	/// The direction of a gradient fill, from the begin colour to the end colour.
	/// </summary>
	public enum GradientStyle
	{
		Horizontal,
		Vertical,
		DiagonalUp
	}
}
