/*
 * A BackplaneStyle with only default settings, converted from strings by
 * BackplaneStyleTypeConverter.
 */
using System.ComponentModel;
using EvneRen.Controls;

[TypeConverterAttribute(typeof(BackplaneStyleTypeConverter))]
internal sealed class DefaultBackplaneStyle : BackplaneStyle
{
	#region Constructors
	public DefaultBackplaneStyle() : base()
	{
	}
	#endregion
}
