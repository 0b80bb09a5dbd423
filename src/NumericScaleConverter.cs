using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;
using EvneRen.Controls;

/// <summary>
/// Turns the text "min;max;step;minScrollLimit;maxScrollLimit" into a NumericScale and back, so a
/// scale can be a DefaultValue and be typed in the property grid; the designer writes a scale
/// as a call of the constructor taking the five numbers.
/// </summary>
internal class NumericScaleConverter : TypeConverter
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
		if (destinationType == typeof(string) || destinationType == typeof(InstanceDescriptor))
		{
			return true;
		}
		return base.CanConvertTo(context, destinationType);
	}

	/// <summary>
	/// Text that does not hold five numbers throws ArgumentException.
	/// </summary>
	public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
	{
		string text = value as string;
		if (text != null)
		{
			try
			{
				return new NumericScale(text);
			}
			catch (Exception)
			{
				throw new ArgumentException("Can not convert '" + text + "' to type NumericScale");
			}
		}
		return base.ConvertFrom(context, culture, value);
	}

	public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
	{
		if (value is NumericScale && destinationType == typeof(string))
		{
			NumericScale scale = (NumericScale)value;
			return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3};{4}", scale.MinValue, scale.MaxValue, scale.Step, scale.MinScrollLimit, scale.MaxScrollLimit);
		}
		if (value is NumericScale && destinationType == typeof(InstanceDescriptor))
		{
			NumericScale scale = (NumericScale)value;
			ConstructorInfo ci = typeof(NumericScale).GetConstructor(new Type[] { typeof(double), typeof(double), typeof(double), typeof(double), typeof(double) });
			return new InstanceDescriptor(ci, new object[] { scale.MinValue, scale.MaxValue, scale.Step, scale.MinScrollLimit, scale.MaxScrollLimit }, true);
		}
		return base.ConvertTo(context, culture, value, destinationType);
	}
}
