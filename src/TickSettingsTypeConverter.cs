using EvneRen.Controls;

/// <summary>
/// Expandable designer converter of TickSettings.
/// </summary>
internal class TickSettingsTypeConverter : ExpandableDesignConverter
{
	public TickSettingsTypeConverter() : base(typeof(TickSettings))
	{
	}
}
