/*
 * Subclasses ScrollTool only to attach ScrollToolConverter, enabling string conversion through
 * TypeDescriptor.
 */
using EvneRen.Controls;
using System.ComponentModel;

[TypeConverter(typeof(ScrollToolConverter))]
internal sealed class ConvertibleScrollTool : ScrollTool
{
}
