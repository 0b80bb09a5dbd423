using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;

/// <summary>
/// Expandable designer converter that writes an object as a construction followed by its
/// properties; each named converter derives from it, giving its class. A structure, having no
/// parameterless constructor to name, overrides ConvertTo for its own descriptor.
/// </summary>
internal abstract class ExpandableDesignConverter : ExpandableObjectConverter
{
	private Type m_type;

	/// <summary>
	/// Converts the objects of the given class.
	/// </summary>
	protected ExpandableDesignConverter(Type type)
	{
		m_type = type;
	}

	/// <summary>
	/// Claims InstanceDescriptor and string targets, so the designer can write the object as code and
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
		if (m_type.IsInstanceOfType(value))
		{
			if (destinationType == typeof(InstanceDescriptor))
			{
				ConstructorInfo ci = m_type.GetConstructor(Type.EmptyTypes);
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
