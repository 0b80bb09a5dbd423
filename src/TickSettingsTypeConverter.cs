using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;
using EvneRen.Controls;

/// <summary>
/// Expandable designer converter of TickSettings.
/// </summary>
internal class TickSettingsTypeConverter : ExpandableObjectConverter
{
	public TickSettingsTypeConverter()
	{
	}

	/// <summary>
	/// Claims InstanceDescriptor and string targets, so the designer can write the tick settings as code and
	/// show it in the property grid.
	/// </summary>
	public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
	{
		if (destinationType == typeof(InstanceDescriptor))
			return true;
		if (destinationType == typeof(string))
			return true;
		return base.CanConvertTo(context, destinationType);
	}

	/// <summary>
	/// The descriptor names the parameterless constructor and is marked incomplete, so the designer
	/// writes a bare construction and then the properties one by one. The text is empty, since the
	/// property grid lists the settings beneath it.
	/// </summary>
	public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
	{
		if (value is TickSettings)
		{
			if (destinationType == typeof(InstanceDescriptor))
			{
				ConstructorInfo ci = typeof(TickSettings).GetConstructor(Type.EmptyTypes);
				return new InstanceDescriptor(ci, null, false);
			}
			if (destinationType == typeof(string))
			{
				return "";
			}
		}
		return base.ConvertTo(context, culture, value, destinationType);
	}
}
