/*
 * Turns a string into a BackplaneStyle for the TypeDescriptor machinery. ConvertFrom hands any
 * string to the BackplaneStyle constructor, which parses it as XML, and leaves every other source
 * type to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using EvneRen.Controls;

internal class BackplaneStyleTypeConverter : TypeConverter
{
	public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
	{
		if (sourceType == typeof(string))
		{
			return true;
		}
		return base.CanConvertFrom (context, sourceType);
	}

	public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)                                
	{
		string initString = value as string;
		if (initString != null)
		{
			BackplaneStyle backplaneStyle = new BackplaneStyle(initString);
			return backplaneStyle;
		}
		return base.ConvertFrom(context, culture, value);
	}
}
