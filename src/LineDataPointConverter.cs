using EvneRen.Controls;

/// <summary>
/// Expandable designer converter of LineDataPoint.
/// </summary>
internal class LineDataPointConverter : ExpandableDesignConverter
{
	public LineDataPointConverter() : base(typeof(LineDataPoint))
	{
	}
}
