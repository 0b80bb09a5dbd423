using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace EvneRen.Controls
{
	/// <summary>
	/// A LineStyle with the default settings, carrying the string converter so that DefaultValue
	/// attributes can give a LineStyle default as an init string.
	/// </summary>
	[TypeConverter(typeof(LineStyleTypeConverter))]
	internal sealed class LineStyleConverter : LineStyle
	{
		public LineStyleConverter()
		{
		}
	}
}

/// <summary>
/// Builds a LineStyle from its init string and writes a LineStyle back as an init string
/// (<c>&lt;InitString&gt;&lt;item Name='..' Value='..'/&gt;...&lt;/InitString&gt;</c>, invariant culture).
/// </summary>
internal class LineStyleTypeConverter : TypeConverter
{
	public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
	{
		if (sourceType == typeof(string))
		{
			return true;
		}
		return base.CanConvertFrom(context, sourceType);
	}

	public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
	{
		if (destinationType == typeof(string))
		{
			return true;
		}
		return base.CanConvertTo(context, destinationType);
	}

	/// <summary>
	/// Text that is not XML throws XmlException from the LineStyle constructor.
	/// </summary>
	public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
	{
		string initString = value as string;
		if (initString != null)
		{
			return new EvneRen.Controls.LineStyle(initString);
		}
		return base.ConvertFrom(context, culture, value);
	}

	public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
	{
		EvneRen.Controls.LineStyle style = value as EvneRen.Controls.LineStyle;
		if (style != null && destinationType == typeof(string))
		{
			// Each property is written with its own converter in the invariant culture, the form
			// the init-string parser reads.
			string[] names = new string[] { "Color", "Width", "DashStyle", "DashCap", "LineJoin" };
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(style);
			StringBuilder text = new StringBuilder("<InitString>");
			for (int i = 0; i < names.Length; i++)
			{
				PropertyDescriptor property = properties[names[i]];
				string propertyText = property.Converter.ConvertToInvariantString(property.GetValue(style));
				text.Append("<item Name='").Append(names[i]).Append("' Value='").Append(System.Security.SecurityElement.Escape(propertyText)).Append("'/>");
			}
			text.Append("</InitString>");
			return text.ToString();
		}
		return base.ConvertTo(context, culture, value, destinationType);
	}
}
