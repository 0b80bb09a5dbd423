using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace EvneRen.Controls
{
	/// <summary>
	/// A FillStyle with the default settings, carrying the string converter so that DefaultValue
	/// attributes can give a FillStyle default as an init string.
	/// </summary>
	[TypeConverter(typeof(FillStyleTypeConverter))]
	internal sealed class FillStyleConverter : FillStyle
	{
		public FillStyleConverter()
		{
		}
	}
}

/// <summary>
/// Builds a FillStyle from its init string and writes a FillStyle back as an init string
/// (<c>&lt;InitString&gt;&lt;item Name='..' Value='..'/&gt;...&lt;/InitString&gt;</c>, invariant culture).
/// </summary>
internal class FillStyleTypeConverter : TypeConverter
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
	/// Text that is not XML throws XmlException from the FillStyle constructor.
	/// </summary>
	public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
	{
		string initString = value as string;
		if (initString != null)
		{
			return new EvneRen.Controls.FillStyle(initString);
		}
		return base.ConvertFrom(context, culture, value);
	}

	public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
	{
		EvneRen.Controls.FillStyle style = value as EvneRen.Controls.FillStyle;
		if (style != null && destinationType == typeof(string))
		{
			// Each property is written with its own converter in the invariant culture, the form
			// the init-string parser reads.
			string[] names = new string[] { "FillType", "ForeColor", "BackColor", "BeginColor", "EndColor", "GradientStyle", "BlendFocus", "HatchStyle", "ImagePosition" };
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
