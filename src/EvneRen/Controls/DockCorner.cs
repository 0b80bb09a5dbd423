namespace EvneRen.Controls
{
	/// <summary>
	/// The corner of the chart area a legend docks to; the last word names the edge it sits against.
	/// </summary>
	public enum DockCorner
	{
		LeftLeftTop,
		LeftTopTop,
		RightTopTop,
		RightRightTop,
		RightRightBottom,
		RightBottomBottom,
		LeftBottomBottom,
		LeftLeftBottom
	}
}
