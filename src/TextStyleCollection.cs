/*
 * Lets a TypeConverter turn an init string into a TextStyle through the internal string
 * constructor; any other source type is passed to the base TypeConverter. DefaultTextStyle adds
 * nothing to TextStyle.
 */
#region using directive
using System;
using System.ComponentModel;
using EvneRen.Controls;

#endregion

internal class TextStyleConverter  : TypeConverter
{
	public override bool CanConvertFrom(ITypeDescriptorContext context,
		Type sourceType)
	{
		if (sourceType == typeof(string))
		{
			return true;
		}
		return base.CanConvertFrom(context, sourceType);
	}

	public override object ConvertFrom(
		ITypeDescriptorContext context,
		System.Globalization.CultureInfo culture,
		object value)
	{
		string strvalue=value as string;
		if (strvalue != null)
		{
			// The string is parsed as XML by LoadFromXml, so text that is not well-formed XML
			// makes XmlDocument throw.
			EvneRen.Controls.TextStyle ts=new TextStyle(strvalue);
			return ts;
		}
		return base.ConvertFrom(context, culture, value);
	}
}

// ========================================================================
/// <summary>
/// A <see cref="TextStyle"/> with the default settings.
/// </summary>
// ========================================================================
[TypeConverter(typeof(TextStyleConverter))]
internal sealed class DefaultTextStyle:TextStyle {
	public DefaultTextStyle()
	{
	}
}
