using System;
using System.ComponentModel;

namespace EvneRen.Controls
{
	/// <summary>
	/// A FillStyle with the default settings, carrying the string converter so that DefaultValue
	/// attributes can give a FillStyle default as an init string.
	/// </summary>
	[TypeConverter(typeof(FillStyleTypeConverter))]
	internal sealed class DefaultFillStyle : FillStyle
	{
		public DefaultFillStyle()
		{
		}
	}
}

/// <summary>
/// Builds a FillStyle from its init string and writes a FillStyle back as an init string
/// (<c>&lt;InitString&gt;&lt;item Name='..' Value='..'/&gt;...&lt;/InitString&gt;</c>, invariant culture).
/// </summary>
internal class FillStyleTypeConverter : StyleInitStringConverter
{
	public FillStyleTypeConverter() : base(typeof(EvneRen.Controls.FillStyle), new string[] { "FillType", "ForeColor", "BackColor", "BeginColor", "EndColor", "GradientStyle", "BlendFocus", "HatchStyle", "ImagePosition" })
	{
	}

	/// <summary>
	/// Text that is not XML throws XmlException from the FillStyle constructor.
	/// </summary>
	protected override object CreateStyle(string initString)
	{
		return new EvneRen.Controls.FillStyle(initString);
	}
}
