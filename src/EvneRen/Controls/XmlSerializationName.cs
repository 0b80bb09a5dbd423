/*
 * Gathers the legend's XML element and attribute names as string constants in one internal static
 * class. Being const, each value is compiled into the code that uses it, so writing and reading
 * take the same spelling from one place.
 */
namespace EvneRen.Controls
{
	/// <summary>
	/// The XML names Legend.Serialize writes and Legend.Deserialize reads, named as the Legend
	/// properties; Value is the attribute holding the bounds.
	/// </summary>
	internal static class XmlSerializationName
	{
		/// <summary>
		/// XML names are case-sensitive, so each string's exact spelling and case is what the XML
		/// must match, whatever the constant is called.
		/// </summary>
		internal const string LEGEND_NAME_Name = "LegendName";
		internal const string ZORDER_Name = "ZOrder";
		internal const string LEGEND_DOCK_TOCHARTAREA_Name = "DockToChartArea";
		internal const string LEGEND_DOCK_DISTANCE_Name = "DockDistance";
		internal const string LEGEND_DOCK_CORNER_Name = "DockCorner";
		internal const string COLUMN_NAMES_NAME_Name = "ColumnNames";
		internal const string LEGEND_VISIBLE_Name = "Visible";
		/// <summary>
		/// The written name is ShowHeader, although the constant speaks of a visible header.
		/// </summary>
		internal const string LEGEND_HEADER_VISIBLE_Name = "ShowHeader";
		internal const string LEGEND_MODE_Name = "LegendMode";
		internal const string LEGEND_HEADER_TEXT_Name = "HeaderText";
		/// <summary>
		/// The value is the singular EntryFormat, though the constant says ENTRIES.
		/// </summary>
		internal const string ENTRIES_FORMAT_Name = "EntryFormat";
		internal const string LEGEND_ENTRY_MODE_LEGEND_Name = "LegendEntryMode";
		internal const string ROW_SPACE_NAME_Name = "RowSpace";
		internal const string COLUMN_SPACE_NAME_Name = "ColumnSpace";
		internal const string COLUMN_WIDTH_NAME_Name = "ColumnWidth";
		internal const string DRAW_ENTRIES_SEPARATOR_LINE_NAME_Name = "DrawEntriesSeparatorLine";
		internal const string BACKPLANE_NAME_Name = "BackplaneStyle";
		internal const string BOUNDS_NAME_Name = "Bounds";
		internal const string VALUE_NAME_Name = "Value";
		internal const string LEGEND_HEADER_CAPTION_TEXT_STYLE_NAME_Name = "HeaderCaptionTextStyle";
		internal const string COLUMN_NAMES_TEXT_STYLE_NAME_Name = "ColumnNamesTextStyle";
		internal const string LEGEND_ENTRY_TEXT_STYLE_NAME_Name = "LegendEntryTextStyle";
		internal const string MARGINS_NAME_Name = "Margins";
		internal const string LEGEND_ENTRIES_NAME_Name = "LegendEntries";
		internal const string ICON_BORDER_STYLE_NAME_Name = "IconBorderStyle";
		internal const string LEGEND_SEPARATOR_HEADER_LINE_STYLE_NAME_Name = "SeparatorHeaderLineStyle";
		internal const string LEGEND_SEPARATOR_ENTRIES_LINE_STYLE_NAME_Name = "SeparatorEntriesLineStyle";
		/// <summary>
		/// Unlike LegendName, LegendMode and LegendEntryMode, this value carries no Legend prefix.
		/// </summary>
		internal const string COMMON_SHADOW_STYLE_Name = "CommonShadowStyle";
	}
}
