namespace EvneRen.Controls.ChartRes
{
	/// <summary>
	/// The names ScrollTool reads from its init strings and writes to XML: the item names of its
	/// init strings (Visible, ForeBackplaneStyle, ...), the AlwaysVisible property, and ItemInitString,
	/// the key of its list in the properties dictionary.
	/// </summary>
	internal static class Res
	{
		internal const string ItemInitString = "ScrollTool";
		internal const string ItemVisible = "Visible";
		internal const string ItemAllowVisible = "AlwaysVisible";
		internal const string ItemForeStyle = "ForeBackplaneStyle";
		internal const string ItemBackStyle = "BackBackplaneStyle";
		internal const string ItemHighlightedStyle = "HighlightedBackplaneStyle";
		internal const string ItemSelectedStyle = "PressedBackplaneStyle";
		internal const string ItemScrollBarHeight = "Height";
	}
}
