namespace EvneRen.Controls
{
	/// <summary>
	/// The figure drawn for a data point marker.
	/// </summary>
	public enum MarkerType
	{
		None,
		Circle,
		Diamond,
		FivePointStar,
		FourPointStar,
		Image,
		SevenPointStar,
		SixPointStar,
		Square,
		Triangle
	}
}
