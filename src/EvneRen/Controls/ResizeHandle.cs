namespace EvneRen.Controls
{
	/// <summary>
	/// The selection handle of a chart element under the mouse in the designer; None (0) when the
	/// point is on no handle, then the eight handles clockwise from the top-left one.
	/// </summary>
	public enum ResizeHandle
	{
		None = 0,
		TopLeft = 1,
		Top = 2,
		TopRight = 3,
		Right = 4,
		BottomRight = 5,
		Bottom = 6,
		BottomLeft = 7,
		Left = 8
	}
}
