namespace EvneRen.Controls
{
	/// <summary>
	/// The figure drawn at the end of an axis.
	/// </summary>
	public enum AxisCapStyle
	{
		Arrow,
		Circle,
		FiguredArrow,
		Triangle
	}
}
