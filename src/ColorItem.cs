/// <summary>
/// The palette a PaletteListBox shows. The first member is also the default palette.
/// </summary>
internal enum ColorItem
{
	/// <summary>
	/// The named colours of System.Drawing.Color, as used on the web.
	/// </summary>
	Web
}
