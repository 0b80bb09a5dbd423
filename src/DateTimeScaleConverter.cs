using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;
using EvneRen.Controls;

/// <summary>
/// Expandable designer converter of the DateTimeScale structure.
/// </summary>
internal class DateTimeScaleConverter : ExpandableDesignConverter
{
	public DateTimeScaleConverter() : base(typeof(DateTimeScale))
	{
	}

	/// <summary>
	/// A structure has no parameterless constructor to name, so the descriptor calls the
	/// constructor taking all six values and is complete. The text is empty, as the base gives it.
	/// </summary>
	public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
	{
		if (value is DateTimeScale && destinationType == typeof(InstanceDescriptor))
		{
			DateTimeScale scale = (DateTimeScale)value;
			object[] arguments = new object[]
			{
				scale.MinDate,
				scale.MaxDate,
				scale.Step,
				scale.IntervalMode,
				scale.MinScrollLimit,
				scale.MaxScrollLimit
			};
			Type[] argumentTypes = new Type[]
			{
				typeof(DateTime),
				typeof(DateTime),
				typeof(TimeSpan),
				typeof(IntervalMode),
				typeof(DateTime),
				typeof(DateTime)
			};
			ConstructorInfo ci = typeof(DateTimeScale).GetConstructor(argumentTypes);
			return new InstanceDescriptor(ci, arguments, true);
		}
		return base.ConvertTo(context, culture, value, destinationType);
	}

	/// <summary>
	/// The property grid edits a copy of the structure, so each changed setting builds a new scale.
	/// </summary>
	public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
	{
		return true;
	}

	/// <summary>
	/// Builds the scale from the settings in the property grid. The constructor takes the scroll
	/// limits as given, where the property setters would check them against the dates set so far.
	/// </summary>
	public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
	{
		return new DateTimeScale((DateTime)propertyValues["MinDate"], (DateTime)propertyValues["MaxDate"], (TimeSpan)propertyValues["Step"], (IntervalMode)propertyValues["IntervalMode"], (DateTime)propertyValues["MinScrollLimit"], (DateTime)propertyValues["MaxScrollLimit"]);
	}
}
