using EvneRen.Controls;

/// <summary>
/// Expandable designer converter of ScrollToolButton.
/// </summary>
internal class ScrollToolButtonConverter : ExpandableDesignConverter
{
	public ScrollToolButtonConverter() : base(typeof(ScrollToolButton))
	{
	}
}
