using EvneRen.Controls;

/// <summary>
/// Expandable designer converter of ZoomPanTool; ZoomPanToolConverter is the one that builds a tool from text.
/// </summary>
internal class ZoomPanToolDesignConverter : ExpandableDesignConverter
{
	public ZoomPanToolDesignConverter() : base(typeof(ZoomPanTool))
	{
	}
}
