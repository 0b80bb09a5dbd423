using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;

/// <summary>
/// Builds a style from its init string and writes a style back as an init string
/// (<c>&lt;InitString&gt;&lt;item Name='..' Value='..'/&gt;...&lt;/InitString&gt;</c>, invariant culture); the
/// base of <see cref="FillStyleTypeConverter"/> and <see cref="LineStyleTypeConverter"/>.
/// </summary>
internal abstract class StyleInitStringConverter : TypeConverter
{
	private Type m_styleType;
	private string[] m_names;

	/// <summary>
	/// Converts styles of styleType, writing the properties of the given names in that order.
	/// </summary>
	protected StyleInitStringConverter(Type styleType, string[] names)
	{
		m_styleType = styleType;
		m_names = names;
	}

	/// <summary>
	/// Builds the style from its init string.
	/// </summary>
	protected abstract object CreateStyle(string initString);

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

	public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
	{
		string initString = value as string;
		if (initString != null)
		{
			return CreateStyle(initString);
		}
		return base.ConvertFrom(context, culture, value);
	}

	public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
	{
		if (m_styleType.IsInstanceOfType(value) && destinationType == typeof(string))
		{
			// Each property is written with its own converter in the invariant culture, the form
			// the init-string parser reads.
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(value);
			StringBuilder text = new StringBuilder("<InitString>");
			for (int i = 0; i < m_names.Length; i++)
			{
				PropertyDescriptor property = properties[m_names[i]];
				string propertyText = property.Converter.ConvertToInvariantString(property.GetValue(value));
				text.Append("<item Name='").Append(m_names[i]).Append("' Value='").Append(System.Security.SecurityElement.Escape(propertyText)).Append("'/>");
			}
			text.Append("</InitString>");
			return text.ToString();
		}
		return base.ConvertTo(context, culture, value, destinationType);
	}
}
