using System;
using System.ComponentModel;
using System.Reflection;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using EvneRen.Controls;
using EvneRen.Text;
using System.Runtime;

/// <summary>
/// Type converter for LineStyle.
/// </summary>
internal class LineStyleConverter : ExpandableObjectConverter 
{
	public LineStyleConverter() 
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
		if (value is LineStyle) 
		{
			
			if (destinationType == typeof(InstanceDescriptor)) 
			{
				// LineStyle is recreated with its parameterless constructor, and the false flag
				// tells the serializer to write the properties separately.
				ConstructorInfo ci = typeof(LineStyle).GetConstructor(Type.EmptyTypes);
				return new InstanceDescriptor(ci, null, false);
			}
			else if (destinationType == typeof(string))
			{
				LineStyle ls = (LineStyle)value;
                // The display text is the width followed by the dash style, separated by a
                // localized space resource, for example "1 Solid".
                return ls.Width.ToString() + TextResource.Get("Space") + ls.DashStyle.ToString();
			}
		}
		return base.ConvertTo(context, culture, value, destinationType);
	}

}
