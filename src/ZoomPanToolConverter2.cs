using EvneRen.Controls;

/// <summary>
/// Expandable designer converter of ZoomPanTool; ZoomPanToolConverter is the one that builds a tool from text.
/// </summary>
internal class ZoomPanToolConverter2 : ExpandableDesignConverter
{
	public ZoomPanToolConverter2() : base(typeof(ZoomPanTool))
	{
	}
}
