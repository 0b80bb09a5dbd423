#region Using directives

using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Globalization;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Text;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Xml.Serialization;


using EvneRen.Controls;

#endregion

  /// <summary>
  /// Expandable converter, so the property grid also lists the individual shadow settings beneath
  /// the summary string.
  /// </summary>
  class ShadowStyleConverter:ExpandableObjectConverter
  {
    public ShadowStyleConverter()
    {
    }

        /// <summary>
        /// Claims InstanceDescriptor and string targets so the designer can both generate code for
        /// a ShadowStyle and show it as text in the property grid.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context,
            Type destinationType)
        {
            /* Conversion to an InstanceDescriptor. */
            if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
            {
                return true; 
            }


            /* Cast to a string. */
            if (destinationType == typeof(System.String))
            {
                return true;
            }

            /* Pass the destination type to the base Convertor for all other type conversions. */
            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Only ShadowStyle values get the custom handling; any other value or target type falls
        /// through to the base converter.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context,
            CultureInfo culture, object value, Type destinationType)
        {
            /* Cast the value ShadowStyle */
            if (value is ShadowStyle)
            {

                /*Catch conversion to an ShadowStyle Instance Descriptor type.
                 * This allows the dynamic initialization of a ShadowStyle on the InitializeComponents method. */
                if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
                {
                    /* Get the parameterless constructor of ShadowStyle. */
                    ConstructorInfo ci = typeof(ShadowStyle).GetConstructor(
                        new Type[] {});

                    // The descriptor names only the parameterless constructor and marks itself
                    // incomplete, so the designer emits a bare construction and then serializes
                    // the properties separately.
                    return new InstanceDescriptor(ci,null , false);
                }

                /* Cast to a string. */
                if (destinationType == typeof(System.String))
                {
                    // The string form is ShadowType, Color and Scale, each followed by ";", so it
                    // always ends with a trailing delimiter.
                    ShadowStyle shadowStyle = (ShadowStyle)value;

                    /* Convert the values to string and add a ";" delimiter. */
                    return shadowStyle.ShadowType.ToString() + ";" 
                        + shadowStyle.Color.ToString() + ";"
                        + shadowStyle.Scale.ToString()+";";
                }
            }

            /* Pass the destination type to the base Convertor. */
            return base.ConvertTo(context, culture, value, destinationType);
        }
  }
