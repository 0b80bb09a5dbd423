using EvneRen.Controls;

/// <summary>
/// Expandable designer converter of Binder.
/// </summary>
internal class BinderConverter : ExpandableDesignConverter
{
	public BinderConverter() : base(typeof(Binder))
	{
	}
}
