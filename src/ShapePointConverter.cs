/*
 * Supplies type converters and a list control for the design-time property grid and for designer
 * code generation. ShapePointConverter turns a ShapePoint into an InstanceDescriptor naming its
 * DateTime, float, float constructor, or into the text "date | x; y". It also parses that text
 * back into a point and rebuilds a point from edited sub-properties through CreateInstance.
 * LegendEntryConverter describes a LegendEntry by its parameterless constructor and shows it as
 * empty text. PointCollectionEditor is a color list filled at construction and kept off the
 * toolbox.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using EvneRen.Controls;

internal class ShapePointConverter : ExpandableObjectConverter {
    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
        // InstanceDescriptor is what the designer serializer asks for when writing a value as
        // constructor code; string is used for display and editing in the property grid.
        if (!((destinationType != typeof(global::System.ComponentModel.Design.Serialization.InstanceDescriptor)))) {
            return true;
        }
        if (!((destinationType != typeof(string)))) {
            return true;
        }
        return base.CanConvertTo(context, destinationType);
    }
    public override object ConvertTo(ITypeDescriptorContext context, global::System.Globalization.CultureInfo culture, object value, Type destinationType) {
        if (value is ShapePoint) {
            if (!((destinationType != typeof(global::System.ComponentModel.Design.Serialization.InstanceDescriptor)))) {
                ShapePoint pt = (ShapePoint)value;
                object[] constructorParms = new object[]
				{
					pt.XDate,
					pt.XValue,
					pt.YValue
				};
                Type[] constructorParmTypes = new Type[]
				{
					typeof(DateTime),
					typeof(float),
					typeof(float)
				};
                // The argument values above must line up with these types in order: date, then x,
                // then y.
                ConstructorInfo constructorInfo = typeof(ShapePoint).GetConstructor(constructorParmTypes);
                return new global::System.ComponentModel.Design.Serialization.InstanceDescriptor(constructorInfo, constructorParms);
            }
            if (!((destinationType != typeof(string)))) {
                ShapePoint pt = (ShapePoint)value;
                // Produces "date | x; y" in the given culture, the form ConvertFrom reads back.
                return string.Concat(new object[]
				{
					pt.XDate.ToString(culture),
					" | ",
					pt.XValue.ToString(culture),
					"; ",
					pt.YValue.ToString(culture)
				});
            }
        }
        return base.ConvertTo(context, culture, value, destinationType);
    }
    public override bool GetCreateInstanceSupported(ITypeDescriptorContext context) {
        // True makes the property grid build a new ShapePoint through CreateInstance whenever one
        // of its sub-properties is edited.
        return true;
    }
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
        if (!((sourceType != typeof(string)))) {
            return true;
        }
        return base.CanConvertFrom(context, sourceType);
    }
    public override object CreateInstance(ITypeDescriptorContext context, global::System.Collections.IDictionary propertyValues) {
        // The dictionary keys must match the property names; a missing key unboxes null and
        // throws.
        return new ShapePoint((DateTime)propertyValues["XDate"], (float)propertyValues["XValue"], (float)propertyValues["YValue"]);
    }
    public override object ConvertFrom(ITypeDescriptorContext context, global::System.Globalization.CultureInfo culture, object value) {
        if (value is string) {
            string toConvert;
            string[] splittedItems;
            string strDateTime;
            string[] strValues;
            string xValue;
            string yValue;
            object result;
            try {
                toConvert = (string)value;
                // For input "D | 1.5; 2" the first split gives "D " and " 1.5; 2", the second
                // gives " 1.5" and " 2", and trimming yields x 1.5 and y 2; text after a second
                // '|' or ';' is ignored, and a comma decimal such as 1,5 is not split.
                splittedItems = toConvert.Split(new char[]
				{
					'|'
				});
                strDateTime = splittedItems[0].Trim();
                strValues = splittedItems[1].Split(new char[]
				{
					';'
				});
                xValue = strValues[0].Trim();
                yValue = strValues[1].Trim();
                result = new ShapePoint(DateTime.Parse(strDateTime, culture), float.Parse(xValue, culture), float.Parse(yValue, culture));
            } catch (Exception) {
                // Any failure, whether a missing '|' or ';' or an unparsable part, is reported as
                // this one ArgumentException.
                throw new ArgumentException("Cant convert string to DataPoint");
            }
            return result;
        }
        return base.ConvertFrom(context, culture, value);
    }
}
internal class LegendEntryConverter : ExpandableObjectConverter {
    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
        if (!((destinationType != typeof(global::System.ComponentModel.Design.Serialization.InstanceDescriptor)))) {
            return true;
        }
        if (!((destinationType != typeof(string)))) {
            return true;
        }
        return base.CanConvertTo(context, destinationType);
    }
    public override object ConvertTo(ITypeDescriptorContext context, global::System.Globalization.CultureInfo culture, object value, Type destinationType) {
        if (value is LegendEntry) {
            if (!((destinationType != typeof(global::System.ComponentModel.Design.Serialization.InstanceDescriptor)))) {
                ConstructorInfo constructorInfo = typeof(LegendEntry).GetConstructor(Type.EmptyTypes);
                // Passing false for isComplete tells the serializer that the constructor call
                // alone does not capture the entry, so its properties are written as separate
                // statements.
                return new global::System.ComponentModel.Design.Serialization.InstanceDescriptor(constructorInfo, null, false);
            }
            if (!((destinationType != typeof(string)))) {
                // The grid shows no summary text for an entry; its values appear only when it is
                // expanded.
                return "";
            }
        }
        return base.ConvertTo(context, culture, value, destinationType);
    }
}
[ToolboxItem(false)]
internal class PointCollectionEditor : ColorListBoxBase {
    public PointCollectionEditor() {
        // Fills the list once, at construction, with the colors that ColorCatalog returns.
        this.ColorItems.AddRange(ColorCatalog.GetSystemColors());
    }
}
