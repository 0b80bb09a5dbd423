namespace EvneRen.Controls
{
	/// <summary>
	/// Where an X-independent series puts its X labels. Period (0) is the default.
	/// </summary>
	public enum XLabelsType
	{
		Period = 0,
		AtSignificantPoints,
		EveryPoint
	}
}
