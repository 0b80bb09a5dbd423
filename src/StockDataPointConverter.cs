using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;

using EvneRen.Controls;

/// <summary>
/// Lets the designer expand a StockDataPoint into its properties and emit it into generated code.
/// </summary>
internal class StockDataPointConverter : ExpandableObjectConverter
{
	public StockDataPointConverter()
	{
	}

	/// <summary>
	/// A StockDataPoint can be written as a constructor call, besides what the base converter
	/// supports.
	/// </summary>
	public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
	{
		if (destinationType == typeof(InstanceDescriptor))
		{
			return true;
		}
		return base.CanConvertTo(context, destinationType);
	}

	/// <summary>
	/// Describes a StockDataPoint by its parameterless constructor; the description is marked
	/// incomplete, so the designer writes the prices, the x value and the date after construction.
	/// </summary>
	public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
	{
		if (value is StockDataPoint && destinationType == typeof(InstanceDescriptor))
		{
			ConstructorInfo constructor = typeof(StockDataPoint).GetConstructor(Type.EmptyTypes);
			return new InstanceDescriptor(constructor, null, false);
		}
		return base.ConvertTo(context, culture, value, destinationType);
	}
}
