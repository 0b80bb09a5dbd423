using System;
using System.ComponentModel;
using System.Globalization;

using EvneRen.Controls;

/// <summary>
/// TypeConverter for StockBarStyle.
/// </summary>
internal class StockBarStyleStringConverter : TypeConverter
{
    /// <summary>
    /// Checks whether given value is valid source for this type converter.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="sourceType"></param>
    /// <returns></returns>
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        // Only strings are accepted. They are treated as init strings.
        if (sourceType == typeof(string))
            return true;
        return base.CanConvertFrom(context, sourceType);
    }

    /// <summary>
    /// Converts given value to the StockBarStyle obejct.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="culture"></param>
    /// <param name="value"></param>
    /// <returns></returns>		
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        string s = value as string;
        if (s != null)
        {
            // Invalid XML or values throw out of the constructor instead of returning a partial
            // style.
            StockBarStyle bs = new StockBarStyle(s);
            return bs;
        }

        return base.ConvertFrom(context, culture, value);
    }
}
