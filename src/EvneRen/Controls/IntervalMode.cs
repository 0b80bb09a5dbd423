namespace EvneRen.Controls
{
	/// <summary>
	/// The calendar unit the major ticks of a date axis follow; None uses the fixed step.
	/// </summary>
	public enum IntervalMode
	{
		None,
		Day,
		Month,
		Year
	}
}
