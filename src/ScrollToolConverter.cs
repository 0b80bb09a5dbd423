/*
 * Lets TypeDescriptor turn a string into a ScrollTool by passing the text to ScrollTool's string
 * constructor.
 */
using System.ComponentModel;
using System.Globalization;

internal class ScrollToolConverter : TypeConverter
{
	public override bool CanConvertFrom(ITypeDescriptorContext context, System.Type sourceType)
	{
		if (sourceType == typeof(string))
		{
			return true;
		}
		return base.CanConvertFrom(context, sourceType);
	}

	public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
	{
		// A non-string value, null included, skips construction and goes to the base
		// TypeConverter, which handles it its own way.
		string text = value as string;
		if (text != null)
		{
			EvneRen.Controls.ScrollTool tool = new EvneRen.Controls.ScrollTool(text);
			return tool;
		}
		return base.ConvertFrom(context, culture, value);
	}
}
