using System;
using System.ComponentModel;
using System.Reflection;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using EvneRen.Controls;
using System.Runtime;

/// <summary>
/// Type converter for the Point &amp; Figure axes (XPFAxis and YPFAxis).
/// </summary>
internal class PFAxisConverter : ExpandableObjectConverter 
{
	public PFAxisConverter() 
	{
	}

	/// <summary>
	/// Determines if conversions to a specific type are supported
	/// by the converter.
	/// </summary>
	/// <param name="context">
	/// The context of the conversion.
	/// </param>
	/// <param name="destinationType">
	/// The destination of the conversion.
	/// </param>
	/// <returns>
	/// True if the conversion is supported.
	/// </returns>
	public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) 
	{ 

		// We can convert to an instance of: InstanceDescriptor,
		// a string and everything that base can convert to.
		//
		if (destinationType == typeof(InstanceDescriptor)) 
		{
			return true;
		}

		if (destinationType == typeof(string))
		{
			return true;
		}

		return base.CanConvertTo(context, destinationType);
	}


	/// <summary>
	/// Converts the given object to another type.
	/// </summary>
	/// <param name="context">
	/// The context of the conversion.
	/// </param>
	/// <param name="culture">
	/// The current culture.
	/// </param>
	/// <param name="destinationType">
	/// The destination of the conversion.
	/// </param>
	/// <param name="value">
	/// The value to convert.
	/// </param>
	/// <returns>
	/// The converted object.
	/// </returns>
	public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) 
	{
		// Only PFAxis values are handled here. Everything else goes to the base converter.
		if (value is PFAxis) 
		{
			
			if (destinationType == typeof(InstanceDescriptor)) 
			{
				PFAxis axis = (PFAxis)value;
				// The order of these arguments has to match the (isVertical, drawInfoUnderAxis,
				// isSecondaryAxis) constructor looked up below.
				object[] pams = new object[]{axis.IsVertical, axis.DrawInfoUnderAxis, axis.IsSecondaryAxis};

				Type[] paramTypes = new Type[]
					{typeof(bool), typeof(bool), typeof(bool)
					};

				// Returns null if the axis type has no public constructor taking three bools, and the
				// InstanceDescriptor is then built with a null member.
				ConstructorInfo ci = value.GetType().GetConstructor(paramTypes);
				// false marks this descriptor as incomplete, so the designer serializer also
				// writes out the remaining properties.
				return new InstanceDescriptor(ci, pams, false);
			}
			else if (destinationType == typeof(string))
			{
                PFAxis axis = (PFAxis)value;
				// The grid text is "None" when the axis is hidden and "Left" in every other case.
				if (axis.Visible == false)
				{
					return "None";
				}
				else
				{
					return "Left";
				}
			}
		}
		return base.ConvertTo(context, culture, value, destinationType);
	}

}
