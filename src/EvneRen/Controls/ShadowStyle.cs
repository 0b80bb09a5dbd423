using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Xml;
using EvneRen.Serialization;

namespace EvneRen.Controls
{
	/// <summary>
	/// This class defines the styles of a shadow of the control.
	/// </summary>
	[TypeConverter(typeof(ShadowStyleTypeConverter))]
	public class ShadowStyle : System.ICloneable, IXmlSerializable
	{
		private ShadowType m_type;
		private int m_scale;
		private Size m_Offset;
		private Color m_Color;

		/// <summary>
		/// Scale starts at 100 and the offset and color come from the static defaults, matching the
		/// DefaultValue attributes so the designer does not persist unchanged values.
		/// </summary>
		public ShadowStyle()
		{
			m_scale = 100;
			m_Offset = DefaultOffset;
			m_Color = DefaultColor;
		}

		/// <summary>
		/// Used by ShadowStyleTypeConverter; the defaults are set first so any property absent from
		/// the XML keeps its default value.
		/// </summary>
		internal ShadowStyle(string initString)
		{
			m_scale = 100;
			m_Offset = DefaultOffset;
			m_Color = DefaultColor;
			
			// Throws if the text is not valid XML, after writing the details to the debug log.
			LoadFromXml (initString);
		}

		/// <summary>
		/// This property type of the shadow.
		/// </summary>
		[DefaultValue (ShadowType.None)]
		[Description ("Indicated the type of the shadow.")]
		public ShadowType ShadowType
		{
			get { return m_type; }
			set
			{
				m_type = value;
				OnPropertyChanged ();
			}
		}
		/// <summary>
		/// This property controls the scale of the shadow.
		/// </summary>
		[DefaultValue (100)]
		[Description ("Indicated the scale of the shadow.")]
		public int Scale
		{
			get { return m_scale; }
			set
			{
				m_scale = value;
				OnPropertyChanged ();
			}
		}
		/// <summary>
		/// This property controls the displacement of the shadow over the control.
		/// </summary>
		[DefaultValue (typeof(Size), "2,2")]
		[Description ("Indicated the displacement of the shadow against the control (in pixels).")]
		public Size Offset
		{
			get { return m_Offset; }
			set
			{
				m_Offset = value;
				OnPropertyChanged ();
			}
		}
		/// <summary>
		/// This property controls the color of the shadow.
		/// </summary>
		[Description ("Indicated the color of the shadow.")]
		[Editor (typeof(ColorEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DefaultValue (typeof(Color), "White")]
		public Color Color
		{
			get { return m_Color; }
			set
			{
				m_Color = value;
				OnPropertyChanged ();
			}
		}


		/// <summary>
		/// Determines whether two object instances are equal.
		/// </summary>
		/// <param name="obj">Another object to compare to.</param>
		/// <returns>true if obj and this instance are the same type and represent the same value; otherwise, false.</returns>
		public override bool Equals (object obj)
		{
			if (obj == null)
				return false;
			ShadowStyle style = obj as ShadowStyle;
			if (style == null)
				return false;
			// Colors are compared by ARGB value, so a named color and an equal unnamed color count
			// as equal.
			return m_type == style.m_type && m_scale == style.m_scale && m_Offset.Equals (style.m_Offset) && m_Color.ToArgb () == style.m_Color.ToArgb ();
		}

		/// <summary>
		/// Returns the hash code of this instance.
		/// </summary>
		public override int GetHashCode ()
		{
			// The hash comes from object identity, so two equal styles can still give different
			// hash codes; avoid using styles as dictionary keys.
			return base.GetHashCode ();
		}
	
		internal void LoadFromXml (string sEdit)
		{
			ChartControl.WriteDebugInfo (StringDecoder.a("ᒼᓑᓊᓍᓘᓠᒼᓝᓢᓕᓎᒗᒪᓜᓜᓒᓐᓗᒣ"));
			ChartControl.WriteDebugInfo (StringDecoder.a("ᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒣᒉ") + sEdit);
			try
			{
				XmlDocument xmlDocument = new XmlDocument ();
				// Setting no resolver stops the document from loading external entities or DTDs.
				xmlDocument.XmlResolver = null;
				xmlDocument.LoadXml (sEdit);

				SizeConverter BarSizeConvert = new SizeConverter ();
				ColorConverter ColorConvert = new ColorConverter ();
				CultureInfo ciInvariant = new CultureInfo (StringDecoder.a("ᓎᓗᒖᒾᒼ"));

				// Every child of the root element is one property, read from its name and value
				// attributes; unknown names are ignored.
				for (XmlNode childNode = xmlDocument.FirstChild.FirstChild; childNode != null; childNode = childNode.NextSibling) 
				{
					XmlAttributeCollection children = childNode.Attributes;
					XmlAttribute xmlProperty = children [StringDecoder.a("ᒷᓊᓖᓎ")];
					XmlAttribute xmlValue = children [StringDecoder.a("ᒿᓊᓕᓞᓎ")];
					
					if(xmlProperty != null)
						ChartControl.WriteDebugInfo (StringDecoder.a("ᒷᓊᓖᓎᒣᒉ") + xmlProperty.Value);
					else
						ChartControl.WriteDebugInfo (StringDecoder.a("ᒷᓊᓖᓎᒣᒉᒥᓗᓞᓕᓕᒧ"));

					if(xmlValue != null)
						ChartControl.WriteDebugInfo (StringDecoder.a("ᒿᓊᓕᓞᓎᒣᒉ") + xmlValue.Value);
					else
						ChartControl.WriteDebugInfo (StringDecoder.a("ᒿᓊᓕᓞᓎᒣᒉᒥᓗᓞᓕᓕᒧ"));

					// A child without a name or value attribute throws a NullReferenceException
					// here, which is logged and rethrown.
					if(xmlProperty.Value == StringDecoder.a("ᒼᓑᓊᓍᓘᓠᒽᓢᓙᓎ"))
						m_type = (ShadowType)System.Enum.Parse (typeof(ShadowType), xmlValue.Value.ToString (), true);
					else if(xmlProperty.Value == StringDecoder.a("ᒼᓌᓊᓕᓎ"))
						m_scale = Convert.ToInt32 (xmlValue.Value.ToString (), 10);
					else if(xmlProperty.Value == StringDecoder.a("ᒸᓏᓏᓜᓎᓝ"))
						m_Offset = (Size)BarSizeConvert.ConvertFrom (null, ciInvariant, xmlValue.Value.ToString ());
					else if(xmlProperty.Value == StringDecoder.a("ᒬᓘᓕᓘᓛ"))
						m_Color = (Color)ColorConvert.ConvertFrom (null, ciInvariant, xmlValue.Value.ToString ());
				}
			}
			catch(Exception e)
			{
				ChartControl.WriteDebugInfo (StringDecoder.a("ᒬᓊᓞᓐᓑᓝᒉᓊᓗᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒣ"));
				ChartControl.WriteDebugInfo (e.ToString ());
				if(e.InnerException != null)
				{
					ChartControl.WriteDebugInfo (StringDecoder.a("ᒲᓗᓗᓎᓛᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒣ"));	
					ChartControl.WriteDebugInfo (e.InnerException.ToString ());
				}
				throw;
			}
		}

		private void OnPropertyChanged ()
		{
			if (m_event != null)
				m_event (this, System.EventArgs.Empty);
		}
		/// <summary>
		/// These statics are initialized before any instance constructor runs, so the constructors
		/// can read them.
		/// </summary>
		private static Size DefaultOffset = TextValueConverters.ConvertToSize(StringDecoder.a("ᒛᒕᒛ"));
		private static Color DefaultColor = TextValueConverters.ConvertToColor(StringDecoder.a("ᓀᓑᓒᓝᓎ"));

		#region ICloneable Members

		public object Clone ()
		{
			// The property setters raise PropertyChanged on the new copy, but no handlers are
			// attached yet, so nothing fires.
			ShadowStyle controlShadowStyle = new ShadowStyle ();
			controlShadowStyle.ShadowType = m_type;
			controlShadowStyle.Scale = m_scale;
			controlShadowStyle.Offset = m_Offset;
			controlShadowStyle.Color = m_Color;
			return controlShadowStyle;
		}

		#endregion

		#region Event

		private System.EventHandler m_event;
		/// <summary>
		/// This event raised when something in the style has been changed.
		/// </summary>
		public event System.EventHandler PropertyChanged {add {m_event += (value);} remove {m_event -= (value);}}

		#endregion

		#region IXmlSerializable

		/// <summary>
		/// Serializes the ShadowStyle to XML node (it will add additional attributes to node).
		/// </summary>
		public void Serialize(System.Xml.XmlTextWriter tw, System.Collections.IDictionary propsDictionary, bool serializeSelected, System.Globalization.CultureInfo culture)
		{
			// When propsDictionary holds a list under this style's key, that list decides which
			// properties are written.
			StringCollection selectedProperties = new StringCollection();
			bool serializeAll = false;
			if(propsDictionary != null)
				selectedProperties = (StringCollection)propsDictionary[StringDecoder.a("ᒼᓑᓊᓍᓘᓠᒼᓝᓢᓕᓎ")];

			// In the non-selected mode a listed style key means the whole style is skipped.
			if(!serializeSelected && selectedProperties != null && selectedProperties.Contains(StringDecoder.a("ᒼᓑᓊᓍᓘᓠᒼᓝᓢᓕᓎ")))
				return;

			// In the selected mode, a dictionary with no entry for this style means nothing is
			// written.
			if(serializeSelected && propsDictionary != null && selectedProperties == null)
				return;

			// In the selected mode, a listed style key means every property is written.
			if(serializeSelected && selectedProperties != null && selectedProperties.Contains(StringDecoder.a("ᒼᓑᓊᓍᓘᓠᒼᓝᓢᓕᓎ")))
				serializeAll = true;

			SizeConverter BarSizeConvert = new SizeConverter ();
			ColorConverter ColorConvert = new ColorConverter ();
			
			// Each property is written when no list applies, all are selected, it is listed in the
			// selected mode, or it is not listed in the non-selected mode.
			if((propsDictionary == null || selectedProperties == null || serializeAll || (serializeSelected && selectedProperties.Contains(StringDecoder.a("ᒼᓑᓊᓍᓘᓠᒽᓢᓙᓎ"))) || (!serializeSelected && !selectedProperties.Contains(StringDecoder.a("ᒼᓑᓊᓍᓘᓠᒽᓢᓙᓎ")))))
				tw.WriteAttributeString(StringDecoder.a("ᒼᓑᓊᓍᓘᓠᒽᓢᓙᓎ"), this.ShadowType.ToString ());
			if((propsDictionary == null || selectedProperties == null || serializeAll || (serializeSelected && selectedProperties.Contains(StringDecoder.a("ᒼᓌᓊᓕᓎ"))) || (!serializeSelected && !selectedProperties.Contains(StringDecoder.a("ᒼᓌᓊᓕᓎ")))))
				tw.WriteAttributeString(StringDecoder.a("ᒼᓌᓊᓕᓎ"), this.Scale.ToString ());
			if((propsDictionary == null || selectedProperties == null || serializeAll || (serializeSelected && selectedProperties.Contains(StringDecoder.a("ᒸᓏᓏᓜᓎᓝ"))) || (!serializeSelected && !selectedProperties.Contains(StringDecoder.a("ᒸᓏᓏᓜᓎᓝ")))))
				tw.WriteAttributeString(StringDecoder.a("ᒸᓏᓏᓜᓎᓝ"), (string)BarSizeConvert.ConvertTo (null, culture, this.Offset, typeof(string)));
			if((propsDictionary == null || selectedProperties == null || serializeAll || (serializeSelected && selectedProperties.Contains(StringDecoder.a("ᒬᓘᓕᓘᓛ"))) || (!serializeSelected && !selectedProperties.Contains(StringDecoder.a("ᒬᓘᓕᓘᓛ")))))
				tw.WriteAttributeString(StringDecoder.a("ᒬᓘᓕᓘᓛ"), (string)ColorConvert.ConvertTo (null, culture, this.Color, typeof(string)));
		}

		/// <summary>
		/// Deserializes the ShadowStyle properties from the attributes of the current XML element.
		/// </summary>
		public void Deserialize(System.Xml.XmlTextReader tr, System.Globalization.CultureInfo culture)
		{
			// Only attributes present on the current element are applied; absent ones keep their
			// current values.
			SizeConverter BarSizeConvert = new SizeConverter ();
			ColorConverter ColorConvert = new ColorConverter ();
			
			if(tr.GetAttribute(StringDecoder.a("ᒼᓑᓊᓍᓘᓠᒽᓢᓙᓎ")) != null)
				m_type = (ShadowType)System.Enum.Parse (typeof (ShadowType), tr.GetAttribute(StringDecoder.a("ᒼᓑᓊᓍᓘᓠᒽᓢᓙᓎ")));
			if(tr.GetAttribute(StringDecoder.a("ᒼᓌᓊᓕᓎ")) != null)
				m_scale = int.Parse (tr.GetAttribute(StringDecoder.a("ᒼᓌᓊᓕᓎ")), culture);
			if(tr.GetAttribute(StringDecoder.a("ᒸᓏᓏᓜᓎᓝ")) != null)
				m_Offset = (Size)BarSizeConvert.ConvertFrom (null, culture, tr.GetAttribute(StringDecoder.a("ᒸᓏᓏᓜᓎᓝ")));
			if(tr.GetAttribute(StringDecoder.a("ᒬᓘᓕᓘᓛ")) != null)
				m_Color = (Color)ColorConvert.ConvertFrom (null, culture, tr.GetAttribute(StringDecoder.a("ᒬᓘᓕᓘᓛ")));
		}
		#endregion
	}
}

/// <summary>
/// Builds a ShadowStyle from its XML text in the designer; other source types go to the base
/// converter.
/// </summary>
internal class ShadowStyleTypeConverter : System.ComponentModel.TypeConverter
{
	/// <summary>
	/// Indicates whether conversion from a source type is supported.
	/// </summary>
	/// <param name="context">The ITypeDescriptorContext for this converter.</param>
	/// <param name="sourceType">The Type being evaluated for conversion.</param>
	/// <returns>true if the converter supports this conversion; false otherwise.</returns>
	public override bool CanConvertFrom (System.ComponentModel.ITypeDescriptorContext context, System.Type sourceType)
	{
		if(sourceType == typeof(string))
		{
			return true;
		}
		return base.CanConvertFrom (context, sourceType);
	}

	/// <summary>
	/// Converts value from a string to an object.
	/// </summary>
	/// <param name="context">The ITypeDescriptorContext for this converter.</param>
	/// <param name="culture">The CultureInfo of the value being converted.</param>
	/// <param name="value">The object to convert.</param>
	/// <returns>A ShadowStyle instance initialized from value, if value could be decoded.</returns>
	public override object ConvertFrom (System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
	{
		string s = value as string;
		if(s != null)
		{
			// Invalid XML makes the constructor throw, and that exception passes on to the caller.
			EvneRen.Controls.ShadowStyle cs = new EvneRen.Controls.ShadowStyle (s);
			return cs;
		}
		return base.ConvertFrom (context, culture, value);
	}
}

/// <summary>
/// The subclass carries the same converter, since TypeConverter attributes on a base class are not
/// applied to it by itself.
/// </summary>
[System.ComponentModel.TypeConverter(typeof(ShadowStyleTypeConverter))]
internal sealed class DefaultShadowStyle : EvneRen.Controls.ShadowStyle
{
	public DefaultShadowStyle() {}
}
