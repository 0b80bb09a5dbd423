namespace EvneRen.Controls
{
	/// <summary>
	/// The placement of the axis caption along the axis.
	/// </summary>
	public enum Alignment
	{
		Near,
		Center,
		Far
	}
}
