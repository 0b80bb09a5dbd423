namespace EvneRen.Controls
{
	/// <summary>
	/// The XML names Axis.Serialize writes and Axis.Deserialize reads: the element of the axis and
	/// the attribute or child element of each property, named as the property. They are also the
	/// names listed in the properties dictionary.
	/// </summary>
	internal static class NTChartControlTags
	{
		internal const string Axe = "Axis";
		internal const string AxisVisibility = "Visible";
		internal const string AxesScale = "AxisScale";
		internal const string AxisCaptionAlignment = "CaptionAlignment";
		internal const string AxisCaptionOffset = "CaptionOffset";
		internal const string AxisMinorTickCount = "MinorTickcount";
		internal const string AxisDrawMinorTickLabel = "DrawMinorTickLabel";
		internal const string AxisDrawMajorGrid = "DrawMajorGrid";
		internal const string AxisDrawMinorGrid = "DrawMinorGrid";
		internal const string AxisFillMajorGrid = "FillMajorGrid";
		internal const string AxisLineStyle = "LineStyle";
		internal const string AxisMajorGridStyle = "MajorGridStyle";
		internal const string AxisMinorGridStyle = "MinorGridStyle";
		internal const string AxisFirstFillStyle = "FirstFillStyle";
		internal const string AxisSecondFillStyle = "SecondFillStyle";
		internal const string AxisCap = "AxisCap";
		internal const string AxisNumericScale = "NumericScale";
		internal const string AxisDateTimeScale = "DateTimeScale";
		internal const string AxisCaptionLabel = "CaptionLabel";
		internal const string AxisDefaultMajorTick = "DefaultMajorTick";
		internal const string AxisDefaultMinorTick = "DefaultMinorTick";
		internal const string AxisScrollTool = "ScrollTool";
	}
}
