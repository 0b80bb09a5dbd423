/*
 * Lets designer code turn typed text into a label. LabelConverter builds a Label from a string and
 * defers any other source to TypeConverter, and TextLabel is a Label that carries this converter.
 */
using System;
using EvneRen.Serialization;
using System.Globalization;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;

internal	class LabelConverter : TypeConverter
{
	public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
	{
		if(sourceType == typeof(string))
		{
			return true;
		}

		return base.CanConvertFrom (context, sourceType);
	}
	
	public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
	{
		string text = value as string;
		if(text != null)
		{
			EvneRen.Controls.Label label = new EvneRen.Controls.Label(text);

			return label;
		}

		return base.ConvertFrom(context, culture, value);
	}
}

[TypeConverter(typeof(LabelConverter))]
internal sealed class TextLabel : EvneRen.Controls.Label
{
	public TextLabel ()
	{
		
	}
}
