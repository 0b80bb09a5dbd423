/*
 * Converts Corner values for the designer in three ways: to an InstanceDescriptor over the (int,
 * CornerStyle) constructor, to display text built from Style and Percent, and back from a
 * semicolon-separated string. GetCreateInstanceSupported returns true, so when sub-properties are
 * edited the grid calls CreateInstance with a dictionary of property values. ConvertFrom expects
 * the style before the ';' and the percent after it. It accepts a percent sign and spaces around
 * either part.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;

using EvneRen.Controls;

internal class CornerConverter : ExpandableObjectConverter
{
	public CornerConverter()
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
		if (value is EvneRen.Controls.Corner)
		{
			if (destinationType == typeof(InstanceDescriptor))
			{
				EvneRen.Controls.Corner corner = (EvneRen.Controls.Corner)value;
				object[] arguments = new object[]
				{
					corner.Percent,
					corner.Style
				};
				System.Type[] argumentTypes = new System.Type[]
				{
					typeof(int),
					typeof(EvneRen.Controls.CornerStyle)
				};
				System.Reflection.ConstructorInfo constructor = typeof(EvneRen.Controls.Corner).GetConstructor(argumentTypes);
				// The two-argument InstanceDescriptor overload treats the description as complete,
				// so Percent and Style are captured only through the constructor arguments.
				return new InstanceDescriptor(constructor, arguments);
			}
			if (destinationType == typeof(string))
			{
				EvneRen.Controls.Corner corner = (EvneRen.Controls.Corner)value;
				// Style comes first and Percent second, the same order in which ConvertFrom reads
				// them back.
				return corner.Style.ToString() + StringDecoder.a("ᒤᒉ") + corner.Percent + StringDecoder.a("ᒎ");
			}
		}
		return base.ConvertTo(context, culture, value, destinationType);
	}
	public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
	{
		return true;
	}
	public override bool CanConvertFrom(ITypeDescriptorContext context, System.Type sourceType)
	{
		if (sourceType == typeof(string))
		{
			return true;
		}
		return base.CanConvertFrom(context, sourceType);
	}
	public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
	{
		// Both keys must be present. A missing entry comes back null, and unboxing null to int or
		// to the enum throws.
		return new EvneRen.Controls.Corner((int)propertyValues[StringDecoder.a("ᒹᓎᓛᓌᓎᓗᓝ")], (EvneRen.Controls.CornerStyle)propertyValues[StringDecoder.a("ᒼᓝᓢᓕᓎ")]);
	}
	public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
	{
		string text;
		string[] parts;
		string styleText;
		string percentText;
		object result;
		if (value is string)
		{
			try
			{
				text = (string)value;
				// For example, a percent part of " 25 %" is trimmed, has its '%' replaced by a
				// space and is trimmed again, leaving "25". The style part is parsed
				// case-insensitively.
				parts = text.Split(new char[]
				{
					';'
				});
				styleText = parts[0].Trim();
				// Text with no ';' makes parts[1] throw, and the catch turns that into the same
				// ArgumentException as any other parse failure. Parts after the second are
				// ignored.
				percentText = parts[1].Trim();
				percentText = percentText.Replace('%', ' ');
				percentText = percentText.Trim();
				result = new EvneRen.Controls.Corner(int.Parse(percentText), (EvneRen.Controls.CornerStyle)System.Enum.Parse(typeof(EvneRen.Controls.CornerStyle), styleText, true));
			}
			catch
			{
				// Every failure, whether an index, format, overflow or enum-name error, is
				// replaced by this ArgumentException and the original exception is dropped.
				throw new System.ArgumentException(StringDecoder.a("ᒲᓗᓟᓊᓕᓒᓍᒉᓖᓊᓛᓐᓒᓗᓜᒗ"));
			}
		}
		else
		{
			return base.ConvertFrom(context, culture, value);
		}
		return result;
	}
}
