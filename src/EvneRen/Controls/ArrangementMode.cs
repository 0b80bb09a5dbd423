namespace EvneRen.Controls
{
	/// <summary>
	/// How the chart control arranges its chart areas.
	/// </summary>
	public enum ArrangementMode
	{
		None,
		DockStyle,
		MasterSlaveHorizontal,
		MasterSlaveVertical
	}
}
