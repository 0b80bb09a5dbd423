namespace EvneRen.Controls
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Web.UI.WebControls;
	using System.Xml;

	/// <summary>
	/// Represents a data point for Line chart.
	/// </summary>
	[TypeConverter(typeof(LineDataPointConverter))]
	public class LineDataPoint:DataPoint
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public LineDataPoint():base()
		{
			// The decoded default date is assigned here but replaced by the current time a few
			// lines below, so a new point always starts dated now.
			_xDate = _defaultXDate;
			// Each point works on its own copy of the shared default marker, so editing one
			// point's marker never changes the static default or another point.
			_marker = (Marker)_defaultMarker.Clone();
			_isDefaultMarker = true;

			_xDate = DateTime.Now;

			// The handler clears IsDefaultMarker on any marker property change, so even an edit
			// made right after construction counts as customisation.
			_marker.PropertyChanged +=new EventHandler(_OnPropertyChanged);
		}

		/// <summary>
		/// Value on Y axis.
		/// </summary>
		[DefaultValue(0d)]
		public double YValue
		{
			get
			{
				return _yValue;
			}
			set
			{
				_yValue = value;
			}
		}

		/// <summary>
		/// Value on X axis.
		/// </summary>
		[DefaultValue(0d)]
		public double XValue
		{
			get
			{
				return _xValue;
			}
			set
			{
				_xValue = value;
			}
		}

		/// <summary>
		/// XDate.
		/// </summary>
		[DefaultValue(typeof(DateTime), "1,1,1")]
		public DateTime XDate
		{
			get
			{
				return _xDate;
			}
			set
			{
				_xDate = value;
			}
		}

		/// <summary>
		/// Marker to be drawn where this data point is plotted.
		/// </summary>
		[DefaultValue(typeof(Marker), @"<InitString><item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='White'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='MarkerType' Value='None'></item><item Name='BorderStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item></InitString>")]
		public Marker Marker
		{
			get
			{
				return _marker;
			}
			set
			{
				// The old marker is unhooked first so that it can no longer clear IsDefaultMarker
				// for this point once it has been replaced.
				if(_marker!=null)
					_marker.PropertyChanged -=new EventHandler(_OnPropertyChanged);

				_marker = value;

				// A null marker is allowed; Serialize then writes no marker element for it.
				if(_marker!=null)
					_marker.PropertyChanged +=new EventHandler(_OnPropertyChanged);
			}
		}

		/// <summary>
		/// Indicates whether whether any marker has been set for this data point.
		/// </summary>
		[DefaultValue(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool IsDefaultMarker
		{
			get
			{
				return _isDefaultMarker;
			}
			set
			{
				_isDefaultMarker = value;
			}
		}

		/// <summary>
		/// Serializes LineDataPoint and its property values to the XmlTextWriter.
		/// </summary>
		/// <param name="tw">XmlTextWriter where LineDataPoint has to be serialized.</param>
		/// <param name="propsDictionary">Specifies whether to serialize all the properties or only those which have been selected. This parameter is defined mainly for designer support.</param>
		/// <param name="serializeSelected">Specifies whether to serializer the properties specified in the propsDictionary or not. This parameter is defined mainly for designer support.</param>
		/// <param name="culture">Culture information.</param>
		public override void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, System.Globalization.CultureInfo culture)
		{
			StringCollection props = null;
			bool isSelected = false;

			if(propsDictionary != null)
			{
				props = (StringCollection)propsDictionary[StringDecoder.Decode("ᒵᓒᓗᓎᒭᓊᓝᓊᒹᓘᓒᓗᓝ")];
			}

			// When excluding, a name listed for this type suppresses the whole element.
			if(serializeSelected == false && props != null && props.Contains(StringDecoder.Decode("ᒵᓒᓗᓎᒭᓊᓝᓊᒹᓘᓒᓗᓝ")) == true)
				return;

			// When selecting, a dictionary with no entry for this type means nothing of this point
			// is written.
			if(serializeSelected == true && propsDictionary != null && props == null)
				return;

			// When selecting, a name listed for this type means every property is written,
			// whatever the individual names say.
			if(serializeSelected == true && props != null && props.Contains(StringDecoder.Decode("ᒵᓒᓗᓎᒭᓊᓝᓊᒹᓘᓒᓗᓝ")) == true)
			{
				isSelected = true;
			}
			
			DateTimeConverter d = new DateTimeConverter();
			
			tw.WriteStartElement(StringDecoder.Decode("ᒵᓒᓗᓎᒭᓊᓝᓊᒹᓘᓒᓗᓝ"));
			tw.WriteAttributeString(StringDecoder.Decode("ᓝᓢᓙᓎ"),this.GetType().ToString());

			string s = StringDecoder.Decode("ᓁᒿᓊᓕᓞᓎ");
			// Each property is written when there is no list, when the whole type is selected,
			// when it is listed in select mode, or when it is not listed in exclude mode.
			if(props == null || isSelected == true || (serializeSelected == true && props.Contains(s)) || (serializeSelected == false && props.Contains(s) == false))
				tw.WriteAttributeString(s, Convert.ToString(_xValue,culture));

			s = StringDecoder.Decode("ᓂᒿᓊᓕᓞᓎ");
			if(props == null || isSelected == true || (serializeSelected == true && props.Contains(s)) || (serializeSelected == false && props.Contains(s) == false))
				tw.WriteAttributeString(s, Convert.ToString(_yValue,culture));

			s = StringDecoder.Decode("ᓁᒭᓊᓝᓎ");
			if(props == null || isSelected == true || (serializeSelected == true && props.Contains(s)) || (serializeSelected == false && props.Contains(s) == false))
				tw.WriteAttributeString(s, (string)d.ConvertTo(null,culture,_xDate,typeof(string)));

			s = StringDecoder.Decode("ᒲᓜᒭᓎᓏᓊᓞᓕᓝᒶᓊᓛᓔᓎᓛ");
			if(props == null || isSelected == true || (serializeSelected == true && props.Contains(s)) || (serializeSelected == false && props.Contains(s) == false))
				tw.WriteAttributeString(s, Convert.ToString(_isDefaultMarker, culture));
				
			s = StringDecoder.Decode("ᒶᓊᓛᓔᓎᓛ");
			if(props == null || isSelected == true || (serializeSelected == true && props.Contains(s)) || (serializeSelected == false && props.Contains(s) == false))
			{
				if(_marker!=null)
				{
					tw.WriteStartElement(s);
					// The marker gets the same dictionary and mode, so its own properties are
					// filtered by the same rules.
					_marker.Serialize(tw,propsDictionary,serializeSelected,culture);
					tw.WriteEndElement();
				}
			}
	
			// The base properties are written inside this element before it is closed, so the base
			// class must not close it itself.
			base.Serialize(tw,propsDictionary,serializeSelected,culture);

			tw.WriteEndElement();//DataPoint
		}

		/// <summary>
		/// Deserializes LineDataPoint and its property values from the XmlTextReader.
		/// </summary>
		/// <param name="tr">XmlTextReader from where LineDataPoint to be deserialized.</param>
		/// <param name="culture">Culture information.</param>
		public override void Deserialize(XmlTextReader tr, System.Globalization.CultureInfo culture)
		{
			DateTimeConverter d = new DateTimeConverter();

			if(tr.GetAttribute(StringDecoder.Decode("ᓁᒿᓊᓕᓞᓎ"))!=null)
			{
				// Attributes that are missing keep the current values, so a partial element only
				// overrides what it names.
				_xValue = Double.Parse(tr.GetAttribute(StringDecoder.Decode("ᓁᒿᓊᓕᓞᓎ")), culture);
			}

			if(tr.GetAttribute(StringDecoder.Decode("ᓂᒿᓊᓕᓞᓎ"))!=null)
			{
				_yValue = Double.Parse(tr.GetAttribute(StringDecoder.Decode("ᓂᒿᓊᓕᓞᓎ")), culture);
			}

			if(tr.GetAttribute(StringDecoder.Decode("ᓁᒭᓊᓝᓎ"))!=null)
			{
				_xDate = (DateTime)d.ConvertFrom(null,culture,tr.GetAttribute(StringDecoder.Decode("ᓁᒭᓊᓝᓎ")));
			}

			string s = tr.GetAttribute(StringDecoder.Decode("ᒲᓜᒭᓎᓏᓊᓞᓕᓝᒶᓊᓛᓔᓎᓛ"));
			if(s!=null)
			{
				// This runs before the marker is read, and the marker's change events then set the
				// flag to false. The saved value is therefore applied again once the marker
				// element has been read.
				_isDefaultMarker = System.Convert.ToBoolean(s,culture);
			}

			// A self-closing element has no children and no end tag, so the loop below would read
			// past it.
			if(tr.IsEmptyElement == true)
				return;
			
			do
			{
				// Reading stops at this type's end element. Nested elements other than the marker
				// are skipped here and are not handed to the base class.
				tr.Read();

				if(tr.NodeType == XmlNodeType.Element && tr.Name == StringDecoder.Decode("ᒶᓊᓛᓔᓎᓛ"))
				{
					_marker.Deserialize(tr,culture);
				}
			}
			while(tr.NodeType != XmlNodeType.EndElement || tr.Name != StringDecoder.Decode("ᒵᓒᓗᓎᒭᓊᓝᓊᒹᓘᓒᓗᓝ"));

			if(s!=null)
				_isDefaultMarker = System.Convert.ToBoolean(s,culture);
		}

		private void _OnPropertyChanged(object sender, EventArgs e)
		{
			// Any change to the marker's properties marks this point as having a customised
			// marker; nothing in this class sets the flag back to true.
			_isDefaultMarker = false;
		}
		
		private Marker _marker;
		private bool _isDefaultMarker;
		private DateTime _xDate;
		private double _yValue;
		private double _xValue;
		private static DateTime _defaultXDate = TextValueConverters.ConvertToDateTime(StringDecoder.Decode("ᒚᒕᒚᒕᒚ"));
		private static Marker _defaultMarker = new Marker(StringDecoder.Decode("ᒥᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒯᓒᓕᓕᒼᓝᓢᓕᓎᒐᒧᒥᓜᓞᓋᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓎᓐᓒᓗᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓕᓊᓌᓔᒐᒧᒥᒘᓜᓞᓋᓒᓝᓎᓖᒧᒥᓜᓞᓋᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒮᓗᓍᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᓀᓑᓒᓝᓎᒐᒧᒥᒘᓜᓞᓋᓒᓝᓎᓖᒧᒥᓜᓞᓋᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒰᓛᓊᓍᓒᓎᓗᓝᒼᓝᓢᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒭᓒᓊᓐᓘᓗᓊᓕᒾᓙᒐᒧᒥᒘᓜᓞᓋᓒᓝᓎᓖᒧᒥᓜᓞᓋᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓕᓎᓗᓍᒯᓘᓌᓞᓜᒐᒉᒿᓊᓕᓞᓎᒦᒐᒙᒐᒧᒥᒘᓜᓞᓋᓒᓝᓎᓖᒧᒥᓜᓞᓋᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓊᓌᓔᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓕᓊᓌᓔᒐᒧᒥᒘᓜᓞᓋᓒᓝᓎᓖᒧᒥᓜᓞᓋᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒯᓘᓛᓎᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᓀᓑᓒᓝᓎᒐᒧᒥᒘᓜᓞᓋᓒᓝᓎᓖᒧᒥᓜᓞᓋᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒱᓊᓝᓌᓑᒼᓝᓢᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒵᓊᓛᓐᓎᒰᓛᓒᓍᒐᒧᒥᒘᓜᓞᓋᓒᓝᓎᓖᒧᒥᓜᓞᓋᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒲᓖᓊᓐᓎᒹᓘᓜᓒᓝᓒᓘᓗᒐᒉᒿᓊᓕᓞᓎᒦᒐᒽᓒᓕᓎᒐᒧᒥᒘᓜᓞᓋᓒᓝᓎᓖᒧᒥᓜᓞᓋᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒯᓒᓕᓕᒽᓢᓙᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒬᓘᓕᓘᓛᒐᒧᒥᒘᓜᓞᓋᓒᓝᓎᓖᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒶᓊᓛᓔᓎᓛᒽᓢᓙᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒷᓘᓗᓎᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓘᓛᓍᓎᓛᒼᓝᓢᓕᓎᒐᒧᒥᓜᓞᓋᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓕᓊᓌᓔᒐᒧᒥᒘᓜᓞᓋᓒᓝᓎᓖᒧᒥᓜᓞᓋᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒭᓊᓜᓑᒬᓊᓙᒐᒉᒿᓊᓕᓞᓎᒦᒐᒯᓕᓊᓝᒐᒧᒥᒘᓜᓞᓋᓒᓝᓎᓖᒧᒥᓜᓞᓋᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᓀᓒᓍᓝᓑᒐᒉᒿᓊᓕᓞᓎᒦᒐᒚᒐᒧᒥᒘᓜᓞᓋᓒᓝᓎᓖᒧᒥᓜᓞᓋᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒭᓊᓜᓑᒼᓝᓢᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒼᓘᓕᓒᓍᒐᒧᒥᒘᓜᓞᓋᓒᓝᓎᓖᒧᒥᓜᓞᓋᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒵᓒᓗᓎᒳᓘᓒᓗᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓎᓟᓎᓕᒐᒧᒥᒘᓜᓞᓋᓒᓝᓎᓖᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒼᓑᓊᓍᓘᓠᒼᓝᓢᓕᓎᒐᒧᒥᓜᓞᓋᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒼᓑᓊᓍᓘᓠᒽᓢᓙᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒷᓘᓗᓎᒐᒧᒥᒘᓜᓞᓋᓒᓝᓎᓖᒧᒥᓜᓞᓋᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒼᓌᓊᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒚᒙᒙᒐᒧᒥᒘᓜᓞᓋᓒᓝᓎᓖᒧᒥᓜᓞᓋᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒸᓏᓏᓜᓎᓝᒐᒉᒿᓊᓕᓞᓎᒦᒐᒛᒕᒛᒐᒧᒥᒘᓜᓞᓋᓒᓝᓎᓖᒧᒥᓜᓞᓋᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᓀᓑᓒᓝᓎᒐᒧᒥᒘᓜᓞᓋᓒᓝᓎᓖᒧᒥᒘᓒᓝᓎᓖᒧᒥᒘᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧ"));
	}
}
