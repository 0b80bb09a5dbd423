/*
 * Converts StockBarStyle values for the designer, either to an InstanceDescriptor over the
 * parameterless constructor or to one-line display text of Width and DashStyle. Other values and
 * target types go to the ExpandableObjectConverter base.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Reflection;

using EvneRen.Controls;

internal class StockBarStyleConverter : ExpandableObjectConverter
{
	public StockBarStyleConverter()
	{
	}
	public override bool CanConvertTo(ITypeDescriptorContext context, System.Type destinationType)
	{
		if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
		{
			return true;
		}
		if (destinationType == typeof(string))
		{
			return true;
		}
		return base.CanConvertTo(context, destinationType);
	}
	public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, System.Type destinationType)
	{
		if (value is StockBarStyle)
		{
			if (destinationType == typeof(InstanceDescriptor))
			{
				System.Reflection.ConstructorInfo constructor = typeof(EvneRen.Controls.StockBarStyle).GetConstructor(System.Type.EmptyTypes);
				// With no arguments and isComplete set to false, the serializer creates a default
				// StockBarStyle and then sets its properties separately.
				return new InstanceDescriptor(constructor, null, false);
			}
			if (destinationType == typeof(string))
			{
				EvneRen.Controls.StockBarStyle style = (EvneRen.Controls.StockBarStyle)value;
				// The text is for display only, since this class has no ConvertFrom to read it
				// back.
				return style.Width.ToString() + StringDecoder.a("ᒤ") + style.DashStyle.ToString();
			}
		}
		return base.ConvertTo(context, culture, value, destinationType);
	}
}
