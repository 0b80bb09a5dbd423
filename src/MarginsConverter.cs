/*
 * Lets designers and property grids handle Margins values. It turns a "left;top;right;bottom"
 * string into a Margins and back, and emits an InstanceDescriptor for code serialization. It also
 * rebuilds a Margins from its four edited sub-properties. As an ExpandableObjectConverter it shows
 * the four values as child rows, and other conversions fall through to the base class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Collections;
using EvneRen.Common;

class MarginsConverter : ExpandableObjectConverter 
{

    public MarginsConverter() 
    {
    }

    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) 
    {

        // InstanceDescriptor support lets designer serialization write a constructor call instead
        // of setting properties one by one.
        if (destinationType == typeof(InstanceDescriptor)) 
        {
            return true;
        }
        return base.CanConvertTo(context, destinationType);
    }

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) 
    {
        if (sourceType == typeof(string)) 
        {
            return true;
        }
        return base.CanConvertFrom(context, sourceType);
    }


    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) 
    {

        if (value is string) 
        {

            try 
            {
                string s = (string)value;
                // "5;10;5;10" splits into four parts, parsed with the given culture as left, top,
                // right and bottom; parts after the fourth are ignored.
                string[] numbers = s.Split(';');

                return new Margins(Int32.Parse(numbers[0], culture),
                                   Int32.Parse(numbers[1], culture),
                                   Int32.Parse(numbers[2], culture),
                                   Int32.Parse(numbers[3], culture));

            }
            catch (Exception) 
            {
                // Any failure, such as fewer than four parts or a non-numeric part, becomes one
                // ArgumentException naming the input.
                throw new ArgumentException("Can not convert '" + (string)value + "' to type Margins");
            }
        }
        return base.ConvertFrom(context, culture, value);
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) 
    {

        if (value is Margins) 
        {
            if (destinationType == typeof(InstanceDescriptor)) 
            {
                Margins margins = (Margins)value;
                object[] args = new object[] { margins.LeftMargin, margins.TopMargin, margins.RightMargin, margins.BottomMargin};
                Type[] types = new Type[] {typeof(int), typeof(int), typeof(int), typeof(int) };
                // Looks up the constructor that takes four ints, matching the argument order left,
                // top, right, bottom.
                ConstructorInfo ci = typeof(Margins).GetConstructor(types);
                return new InstanceDescriptor(ci, args);

            }

            if (destinationType == typeof(string)) 
            {
                Margins margins = (Margins)value;
                // Produces the same semicolon-separated order that ConvertFrom reads back.
                return string.Format("{0};{1};{2};{3}", margins.LeftMargin, margins.TopMargin, margins.RightMargin, margins.BottomMargin);
            }
        }
        return base.ConvertTo(context, culture, value, destinationType);
    }

    public override bool GetCreateInstanceSupported(ITypeDescriptorContext context) 
    {
        // Returning true makes the property grid rebuild the whole Margins through CreateInstance
        // whenever one sub-value changes.
        return true;
    }

    public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues) 
    {
        // The dictionary must hold all four names with int values, or the casts fail.
        return new Margins((int)propertyValues["LeftMargin"],
                           (int)propertyValues["TopMargin"],
                           (int)propertyValues["RightMargin"],
                           (int)propertyValues["BottomMargin"]);

    }
}
