using System;
using System.ComponentModel;

namespace EvneRen.Controls
{
	/// <summary>
	/// A LineStyle with the default settings, carrying the string converter so that DefaultValue
	/// attributes can give a LineStyle default as an init string.
	/// </summary>
	[TypeConverter(typeof(LineStyleTypeConverter))]
	internal sealed class DefaultLineStyle : LineStyle
	{
		public DefaultLineStyle()
		{
		}
	}
}

/// <summary>
/// Builds a LineStyle from its init string and writes a LineStyle back as an init string
/// (<c>&lt;InitString&gt;&lt;item Name='..' Value='..'/&gt;...&lt;/InitString&gt;</c>, invariant culture).
/// </summary>
internal class LineStyleTypeConverter : StyleInitStringConverter
{
	public LineStyleTypeConverter() : base(typeof(EvneRen.Controls.LineStyle), new string[] { "Color", "Width", "DashStyle", "DashCap", "LineJoin" })
	{
	}

	/// <summary>
	/// Text that is not XML throws XmlException from the LineStyle constructor.
	/// </summary>
	protected override object CreateStyle(string initString)
	{
		return new EvneRen.Controls.LineStyle(initString);
	}
}
