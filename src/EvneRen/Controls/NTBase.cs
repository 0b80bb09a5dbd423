namespace EvneRen.Controls
{
	/// <summary>
	/// The default settings of a new Axis. The init strings are the DefaultValue texts of the
	/// matching Axis properties, so a new axis starts with the values the designer treats as
	/// default.
	/// </summary>
	internal static class NTBase
	{
		/// <summary>
		/// The default of Axis.AxisCap.
		/// </summary>
		internal const string DefaultAxisCapInitString = "<InitString><item Name='Style' Value='FiguredArrow'></item><item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='105,140,204'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='LineStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='SplineKoeff' Value='0.66'></item></InitString>";

		/// <summary>
		/// The default of Axis.CaptionLabel.
		/// </summary>
		internal const string DefaultAxisCaptionLabelInitString = "<InitString><item Name='TextStyle'><subitem Name='FillStyle'><subsubitem Name='BeginColor' Value='Black'></subsubitem><subsubitem Name='EndColor' Value='White'></subsubitem><subsubitem Name='GradientStyle' Value='DiagonalUp'></subsubitem><subsubitem Name='BlendFocus' Value='0'></subsubitem><subsubitem Name='BackColor' Value='Black'></subsubitem><subsubitem Name='ForeColor' Value='White'></subsubitem><subsubitem Name='HatchStyle' Value='LargeGrid'></subsubitem><subsubitem Name='ImagePosition' Value='Tile'></subsubitem><subsubitem Name='FillType' Value='Color'></subsubitem></subitem><subitem Name='BorderStyle'><subsubitem Name='Color' Value='Black'></subsubitem><subsubitem Name='DashCap' Value='Flat'></subsubitem><subsubitem Name='Width' Value='1'></subsubitem><subsubitem Name='DashStyle' Value='Solid'></subsubitem><subsubitem Name='LineJoin' Value='Bevel'></subsubitem></subitem><subitem Name='Font' Value='Arial; 9pt;style=Bold'></subitem><subitem Name='Orientation' Value='0'></subitem><subitem Name='ShadowStyle'><subsubitem Name='ShadowType' Value='None'></subsubitem><subsubitem Name='Scale' Value='100'></subsubitem><subsubitem Name='Offset' Value='2,2'></subsubitem><subsubitem Name='Color' Value='White'></subsubitem></subitem><subitem Name='DrawBorder' Value='False'></subitem></item><item Name='BackplaneStyle'><subitem Name='Visible' Value='False'></subitem><subitem Name='FillStyle'><subsubitem Name='BeginColor' Value='Black'></subsubitem><subsubitem Name='EndColor' Value='White'></subsubitem><subsubitem Name='GradientStyle' Value='DiagonalUp'></subsubitem><subsubitem Name='BlendFocus' Value='0'></subsubitem><subsubitem Name='BackColor' Value='Black'></subsubitem><subsubitem Name='ForeColor' Value='White'></subsubitem><subsubitem Name='HatchStyle' Value='LargeGrid'></subsubitem><subsubitem Name='ImagePosition' Value='Tile'></subsubitem><subsubitem Name='FillType' Value='Color'></subsubitem></subitem><subitem Name='ShadowStyle'><subsubitem Name='ShadowType' Value='None'></subsubitem><subsubitem Name='Scale' Value='100'></subsubitem><subsubitem Name='Offset' Value='2,2'></subsubitem><subsubitem Name='Color' Value='White'></subsubitem></subitem><subitem Name='BorderStyle'><subsubitem Name='Color' Value='Black'></subsubitem><subsubitem Name='DashCap' Value='Flat'></subsubitem><subsubitem Name='Width' Value='1'></subsubitem><subsubitem Name='DashStyle' Value='Solid'></subsubitem><subsubitem Name='LineJoin' Value='Bevel'></subsubitem></subitem><subitem Name='LeftTopCorner' Value='None; 10%'></subitem><subitem Name='RightTopCorner' Value='None; 10%'></subitem><subitem Name='LeftBottomCorner' Value='None; 10%'></subitem><subitem Name='RightBottomCorner' Value='None; 10%'></subitem></item><item Name='Orientation' Value='0'></item><item Name='Margins' Value='1;1;1;1'></item><item Name='Visible' Value='true'></item></InitString>";

		/// <summary>
		/// The default of Axis.ScrollTool.
		/// </summary>
		internal const string DefaultAxisScrollToolInitString = "<InitString><item Name='Visible' Value='false'></item><item Name='ForeBackplaneStyle'><subitem Name='Visible' Value='True'></subitem><subitem Name='FillStyle'><subsubitem Name='BeginColor' Value='132,184,242'></subsubitem><subsubitem Name='EndColor' Value='91,129,176'></subsubitem><subsubitem Name='GradientStyle' Value='Vertical'></subsubitem><subsubitem Name='BlendFocus' Value='0.5'></subsubitem><subsubitem Name='BackColor' Value='Black'></subsubitem><subsubitem Name='ForeColor' Value='LightGray'></subsubitem><subsubitem Name='HatchStyle' Value='LargeGrid'></subsubitem><subsubitem Name='ImagePosition' Value='Tile'></subsubitem><subsubitem Name='FillType' Value='Gradient'></subsubitem></subitem><subitem Name='ShadowStyle'><subsubitem Name='ShadowType' Value='None'></subsubitem><subsubitem Name='Scale' Value='100'></subsubitem><subsubitem Name='Offset' Value='2,2'></subsubitem><subsubitem Name='Color' Value='White'></subsubitem></subitem><subitem Name='BorderStyle'><subsubitem Name='Color' Value='Black'></subsubitem><subsubitem Name='DashCap' Value='Flat'></subsubitem><subsubitem Name='Width' Value='1'></subsubitem><subsubitem Name='DashStyle' Value='Solid'></subsubitem><subsubitem Name='LineJoin' Value='Bevel'></subsubitem></subitem><subitem Name='LeftTopCorner' Value='None; 10%'></subitem><subitem Name='RightTopCorner' Value='None; 10%'></subitem><subitem Name='LeftBottomCorner' Value='None; 10%'></subitem><subitem Name='RightBottomCorner' Value='None; 10%'></subitem></item><item Name='BackBackplaneStyle'><subitem Name='Visible' Value='True'></subitem><subitem Name='FillStyle'><subsubitem Name='BeginColor' Value='Black'></subsubitem><subsubitem Name='EndColor' Value='White'></subsubitem><subsubitem Name='GradientStyle' Value='DiagonalUp'></subsubitem><subsubitem Name='BlendFocus' Value='0'></subsubitem><subsubitem Name='BackColor' Value='Black'></subsubitem><subsubitem Name='ForeColor' Value='127, 175, 239'></subsubitem><subsubitem Name='HatchStyle' Value='LargeGrid'></subsubitem><subsubitem Name='ImagePosition' Value='Tile'></subsubitem><subsubitem Name='FillType' Value='Color'></subsubitem></subitem><subitem Name='ShadowStyle'><subsubitem Name='ShadowType' Value='None'></subsubitem><subsubitem Name='Scale' Value='100'></subsubitem><subsubitem Name='Offset' Value='2,2'></subsubitem><subsubitem Name='Color' Value='White'></subsubitem></subitem><subitem Name='BorderStyle'><subsubitem Name='Color' Value='Black'></subsubitem><subsubitem Name='DashCap' Value='Flat'></subsubitem><subsubitem Name='Width' Value='1'></subsubitem><subsubitem Name='DashStyle' Value='Solid'></subsubitem><subsubitem Name='LineJoin' Value='Bevel'></subsubitem></subitem><subitem Name='LeftTopCorner' Value='None; 10%'></subitem><subitem Name='RightTopCorner' Value='None; 10%'></subitem><subitem Name='LeftBottomCorner' Value='None; 10%'></subitem><subitem Name='RightBottomCorner' Value='None; 10%'></subitem></item><item Name='HighlightedBackplaneStyle'><subitem Name='Visible' Value='True'></subitem><subitem Name='FillStyle'><subsubitem Name='BeginColor' Value='132,184,242'></subsubitem><subsubitem Name='EndColor' Value='100,142,193'></subsubitem><subsubitem Name='GradientStyle' Value='Vertical'></subsubitem><subsubitem Name='BlendFocus' Value='0.5'></subsubitem><subsubitem Name='BackColor' Value='Black'></subsubitem><subsubitem Name='ForeColor' Value='Gray'></subsubitem><subsubitem Name='HatchStyle' Value='LargeGrid'></subsubitem><subsubitem Name='ImagePosition' Value='Tile'></subsubitem><subsubitem Name='FillType' Value='Gradient'></subsubitem></subitem><subitem Name='ShadowStyle'><subsubitem Name='ShadowType' Value='None'></subsubitem><subsubitem Name='Scale' Value='100'></subsubitem><subsubitem Name='Offset' Value='2,2'></subsubitem><subsubitem Name='Color' Value='White'></subsubitem></subitem><subitem Name='BorderStyle'><subsubitem Name='Color' Value='Black'></subsubitem><subsubitem Name='DashCap' Value='Flat'></subsubitem><subsubitem Name='Width' Value='1'></subsubitem><subsubitem Name='DashStyle' Value='Solid'></subsubitem><subsubitem Name='LineJoin' Value='Bevel'></subsubitem></subitem><subitem Name='LeftTopCorner' Value='None; 10%'></subitem><subitem Name='RightTopCorner' Value='None; 10%'></subitem><subitem Name='LeftBottomCorner' Value='None; 10%'></subitem><subitem Name='RightBottomCorner' Value='None; 10%'></subitem></item><item Name='PressedBackplaneStyle'><subitem Name='Visible' Value='True'></subitem><subitem Name='FillStyle'><subsubitem Name='BeginColor' Value='132,184,242'></subsubitem><subsubitem Name='EndColor' Value='100,142,193'></subsubitem><subsubitem Name='GradientStyle' Value='Vertical'></subsubitem><subsubitem Name='BlendFocus' Value='0'></subsubitem><subsubitem Name='BackColor' Value='Black'></subsubitem><subsubitem Name='ForeColor' Value='132,184,242'></subsubitem><subsubitem Name='HatchStyle' Value='LargeGrid'></subsubitem><subsubitem Name='ImagePosition' Value='Tile'></subsubitem><subsubitem Name='FillType' Value='Gradient'></subsubitem></subitem><subitem Name='ShadowStyle'><subsubitem Name='ShadowType' Value='None'></subsubitem><subsubitem Name='Scale' Value='100'></subsubitem><subsubitem Name='Offset' Value='2,2'></subsubitem><subsubitem Name='Color' Value='White'></subsubitem></subitem><subitem Name='BorderStyle'><subsubitem Name='Color' Value='Black'></subsubitem><subsubitem Name='DashCap' Value='Flat'></subsubitem><subsubitem Name='Width' Value='1'></subsubitem><subsubitem Name='DashStyle' Value='Solid'></subsubitem><subsubitem Name='LineJoin' Value='Bevel'></subsubitem></subitem><subitem Name='LeftTopCorner' Value='None; 10%'></subitem><subitem Name='RightTopCorner' Value='None; 10%'></subitem><subitem Name='LeftBottomCorner' Value='None; 10%'></subitem><subitem Name='RightBottomCorner' Value='None; 10%'></subitem></item><item Name='Height' Value='14'></item></InitString>";

		/// <summary>
		/// The default of Axis.LineStyle.
		/// </summary>
		internal const string DefaultAxisLineStyleInitString = "<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>";

		/// <summary>
		/// The default of Axis.FirstFillStyle.
		/// </summary>
		internal const string DefaultAxisFirstFillStyleInitString = "<InitString><item Name='BeginColor' Value='Black'></item><item Name='EndColor' Value='White'></item><item Name='GradientStyle' Value='DiagonalUp'></item><item Name='BlendFocus' Value='0'></item><item Name='BackColor' Value='Black'></item><item Name='ForeColor' Value='White'></item><item Name='HatchStyle' Value='LargeGrid'></item><item Name='ImagePosition' Value='Tile'></item><item Name='FillType' Value='Color'></item></InitString>";

		/// <summary>
		/// The default of Axis.SecondFillStyle.
		/// </summary>
		internal const string DefaultAxisSecondFillStyleInitString = "<InitString><item Name='BeginColor' Value='Black'></item><item Name='EndColor' Value='White'></item><item Name='GradientStyle' Value='DiagonalUp'></item><item Name='BlendFocus' Value='0'></item><item Name='BackColor' Value='Black'></item><item Name='ForeColor' Value='211, 226, 249'></item><item Name='HatchStyle' Value='LargeGrid'></item><item Name='ImagePosition' Value='Tile'></item><item Name='FillType' Value='Color'></item></InitString>";

		/// <summary>
		/// The default of Axis.MajorGridStyle.
		/// </summary>
		internal const string DefaultAxisMajorGridLineStyleInitString = "<InitString><item Name='Color' Value='90,142,218'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>";

		/// <summary>
		/// The default of Axis.MinorGridStyle.
		/// </summary>
		internal const string DefaultAxisMinorGridLineStyleInitString = "<InitString><item Name='Color' Value='145,183,228 '></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>";

		/// <summary>
		/// The caption text of a new axis.
		/// </summary>
		internal const string DefaultAxisCaptionText = "Axis";

		/// <summary>
		/// The font of the labels of the minor ticks.
		/// </summary>
		internal const string DefaultAxisMinorTickLabelFontName = "Arial";

		/// <summary>
		/// The number format of the labels of the minor ticks, which fall between the major
		/// ones (the major ticks use "F0").
		/// </summary>
		internal const string DefaultAxisMinorTickNumericFormat = "F1";

		/// <summary>
		/// The date format of the major ticks from the first January tick on in
		/// IntervalMode.Month, so the year shows where it changes.
		/// </summary>
		internal const string DefaultAxisMajorTickDateFormatForMonthMode = "MMM yyyy";
	}
}
