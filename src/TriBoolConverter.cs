/*
 * Type converter that turns TriBool values to and from strings, bools and TriState, and describes
 * them as constructor calls through an InstanceDescriptor. It also offers an exclusive list of
 * three standard values: True, False and Default.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using DeployLX.Licensing.v3;

internal sealed class TriBoolConverter : TypeConverter {
	public TriBoolConverter(){
}
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType){
			if(sourceType == typeof(string)|| sourceType == typeof(bool)|| sourceType == typeof(TriState))
				return true;
			return base.CanConvertFrom(context, sourceType);
		}
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType){
			if(destinationType == typeof(string)|| destinationType == typeof(bool)|| destinationType == typeof(TriState)|| destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
				return true;
			return base.CanConvertTo(context, destinationType);
		}
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value){
string text = value as string;
			if( text != null)
			{
				// Strings are parsed as TriState names while ignoring case, so "default" gives
				// TriState.Default; a name that is not a member makes Enum.Parse throw.
				return new TriBool( (TriState)Enum.Parse(typeof( TriState), text, true));
			}
			if( value is bool)
			{
				return new TriBool( (bool)value);
			} 
			if( value is TriState)
			{
				return new TriBool( (TriState)value);
			}
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType){
			if( destinationType == null)
			{
				throw new ArgumentNullException ("destinationType");
			}
			
			if( destinationType == typeof(string))
			{
				if( value == null)
				{
					return null;
				}
				// A non-null value is cast to TriBool and formatted with a null format string and
				// the given culture.
				TriBool triBool = (TriBool)value;
				return triBool.ToString(null, culture);
			}
			else if( destinationType == typeof(bool))
			{
				return TriBool.IsTrue((TriBool)value);
			}
			else if( destinationType == typeof(TriState))
			{
				return ((TriBool)value).GetState();
			}
			else if( destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
			{
				// Describes the value as a call to the TriBool(TriState) constructor with its
				// current state, so serializers can rebuild it from that call.
				TriBool source = (TriBool)value;
				object[] arguments = new object[1];
				arguments[0] = source.GetState();
				Type[] argumentTypes = new Type[1];
				argumentTypes[0] = typeof(TriState);
				ConstructorInfo constructor = typeof(TriBool).GetConstructor(argumentTypes);
				return new System.ComponentModel.Design.Serialization.InstanceDescriptor(constructor, arguments);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		/// <summary>
		/// This override and the next both return true, so the values from GetStandardValues are
		/// offered and no other values are accepted.
		/// </summary>
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context){
			return true;
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context){
			return true;
		}
		
		
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context){			
// The values are listed in this order: True, False, then Default.
TriBool[] values = new TriBool[3];
values[0] = new TriBool( TriState.True);
values[1] = new TriBool( TriState.False);
values[2] = new TriBool( TriState.Default);
			return new StandardValuesCollection(values);
		}
}
