namespace EvneRen.Controls
{
	/// <summary>
	/// The kind of shadow drawn under an element; None (0) draws no shadow.
	/// </summary>
	public enum ShadowType
	{
		None = 0,
		Drop,
		LeftBottom,
		RightBottom
	}
}
