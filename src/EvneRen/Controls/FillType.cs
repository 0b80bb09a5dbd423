namespace EvneRen.Controls
{
	/// <summary>
	/// How a FillStyle paints its area: not at all, with one colour, a gradient, a hatch pattern or an image.
	/// </summary>
	public enum FillType
	{
		None,
		Color,
		Gradient,
		Hatch,
		Image
	}
}
