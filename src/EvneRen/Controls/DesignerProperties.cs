namespace EvneRen.Controls
{
	/// <summary>
	/// The XML names CartesianChartArea writes and reads, named as its properties. ChartArea is the
	/// element ChartControl.Deserialize looks for; Type is the attribute holding the type name of
	/// an area or a series ("type", as ChartControl and the series read and write it).
	/// </summary>
	internal static class DesignerProperties
	{
		internal const string ChartArea = "ChartArea";
		internal const string Type = "type";
		internal const string DockStyle = "DockStyle";
		internal const string ZOrder = "ZOrder";
		internal const string MinXAxisSize = "MinXAxisSize";
		internal const string MinYAxisSize = "MinYAxisSize";
		internal const string ChartAreaName = "ChartAreaName";
		internal const string Bounds = "Bounds";
		internal const string BackplaneStyle = "BackplaneStyle";
		internal const string TitleBox = "TitleBox";
		internal const string AxisMargins = "AxisMargins";
		internal const string InnerBorderStyle = "InnerBorderStyle";
		internal const string ResetButton = "ResetButton";
		internal const string ZoomPanTool = "ZoomPanTool";
		internal const string Series = "Series";
		internal const string GraphicsShapes = "GraphicsShapes";
		internal const string GraphicsShape = "GraphicsShape";
		internal const string PrimaryXAxis = "PrimaryXAxis";
		internal const string PrimaryYAxis = "PrimaryYAxis";
		internal const string SecondaryXAxis = "SecondaryXAxis";
		internal const string SecondaryYAxis = "SecondaryYAxis";
	}
}
