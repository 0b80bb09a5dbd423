/*
 * Lets designers and property grids turn a string into a ZoomPanTool by passing it to
 * ZoomPanTool's string constructor; other source types fall back to TypeConverter's default
 * handling.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using EvneRen.Controls;

class ZoomPanToolConverter : TypeConverter {
	public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
		if (sourceType == typeof(string))
			return true;
		return base.CanConvertFrom(context, sourceType);
	}
	
	public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
		string text = value as string;
		if (text != null) {
			ZoomPanTool instance = new ZoomPanTool(text);
			return instance;
		}
		return base.ConvertFrom(context, culture, value);
	}
}
