/*
 * Lets the designer and property grid turn an Axis into code or text. ConvertTo builds an
 * InstanceDescriptor that rebuilds the Axis through its three-bool constructor, or it returns one
 * of two strings chosen by Visible. Any other source value or target type falls through to the
 * ExpandableObjectConverter base, which also supplies the expandable sub-property view.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;

using EvneRen.Controls;

internal class AxisConverter : ExpandableObjectConverter
{
	public AxisConverter()
	{
	}
	/// <summary>
	/// Reports support for InstanceDescriptor and string on top of whatever the base allows. These
	/// two targets must stay in step with the cases that ConvertTo handles.
	/// </summary>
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
		if (value is Axis)
		{
			if (destinationType == typeof(InstanceDescriptor))
			{
				Axis axis = (Axis)value;
				object[] arguments = new object[]
				{
					axis.IsVertical,
					axis.DrawInfoUnderAxis,
					axis.IsSecondaryAxis
				};
				System.Type[] argumentTypes = new System.Type[]
				{
					typeof(bool),
					typeof(bool),
					typeof(bool)
				};
				// IsVertical, DrawInfoUnderAxis and IsSecondaryAxis are passed to the constructor
				// that takes three bools, in that order.
				System.Reflection.ConstructorInfo constructor = typeof(Axis).GetConstructor(argumentTypes);
				// Passing false marks the descriptor as incomplete, so a serializer may still
				// write the Axis's other properties after the constructor call.
				return new InstanceDescriptor(constructor, arguments, false);
			}
			if (destinationType == typeof(string))
			{
				Axis visibleAxis = (Axis)value;
				// Visible alone decides which of the two texts is returned. No other Axis state
				// appears in the text form.
				if (!visibleAxis.Visible)
				{
					return StringDecoder.a("ᓒᓗᓟᓒᓜᓒᓋᓕᓎ");
				}
				return StringDecoder.a("ᓟᓒᓜᓒᓋᓕᓎ");
			}
		}
		return base.ConvertTo(context, culture, value, destinationType);
	}
}
