using EvneRen.Controls;

/// <summary>
/// Expandable designer converter of Marker; MarkerConverter, on RuntimeMarker, is the one that builds a marker from text.
/// </summary>
internal class MarkerDesignConverter : ExpandableDesignConverter
{
	public MarkerDesignConverter() : base(typeof(Marker))
	{
	}
}
