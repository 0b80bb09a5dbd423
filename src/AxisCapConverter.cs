using System;
using System.Drawing.Design;
using System.Globalization;
using System.ComponentModel;

using EvneRen.Controls;

/// <summary>
/// Converter of the AxisCap type
/// </summary>
internal class AxisCapConverter : TypeConverter
{
	/// <summary>
	/// Determines whether the converter can be used to convert from one type to another
	/// </summary>
	public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
	{
		if(sourceType==typeof(string))
		{
			return true;
		}
		return base.CanConvertFrom(context,sourceType);
	}
	/// <summary>
	/// Convert data from current type to another
	/// </summary>
	public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
	{
		// Only strings are handled, and they are parsed as an init string. Any other input is
		// passed to the base converter, which throws.
		string strValue=value as string;
		if(strValue!=null)
		{
			return new AxisCap(strValue);
		}
		return base.ConvertFrom(context,culture,value);
	}
}

/// <summary>
/// For internal use only
/// </summary>
[TypeConverter(typeof(AxisCapConverter))]
internal sealed class DefaultAxisCap : AxisCap
{
}
