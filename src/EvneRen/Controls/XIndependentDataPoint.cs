/*
 * Adds start and end dates and start and end values to the base data point, and converts them to
 * and from XML attributes. Serialize filters each property through the per-class include or
 * exclude list in propsDictionary. It writes the remaining properties on an element named after
 * this class and nests the base class's element inside it before closing. Deserialize reads
 * whichever attributes are present, then scans child nodes until its own end tag, handing the
 * base-class element to base.Deserialize. Dates pass through DateTimeConverter and numbers through
 * Convert, both using the caller's culture, so reading needs the culture that was used for
 * writing.
 */
using System;
using System.Xml;
using System.Globalization;
using System.ComponentModel;
using System.Collections;
using System.Collections.Specialized;

namespace EvneRen.Controls
{
	public class XIndependentDataPoint : DataPoint
	{
		/// <summary>
		/// new DateTime(1,1,1) equals DateTime.MinValue; it is the starting value of both date
		/// fields and matches the DefaultValue attributes below.
		/// </summary>
		private static DateTime defaultV = new DateTime(1,1,1);
		private double _startValue;
		private double _endValue;
		private DateTime _startDate = defaultV;
		private DateTime _endDate = defaultV;


		public XIndependentDataPoint()
		{
		}

		[DefaultValue(typeof(DateTime),"1,1,1")]
		public DateTime StartDate 
		{
			get 
			{
				return _startDate;
			}
			set 
			{
				_startDate =value;
			}
		}
		[DefaultValue(typeof(DateTime),"1,1,1")]
		public DateTime EndDate 
		{
			get 
			{
				return _endDate;
			}
			set 
			{
				_endDate =value;
			}
		}
		[DefaultValue(0d)]
		public double StartValue
		{
			get 
			{
				return _startValue;
			}
			set 
			{
				_startValue = value;
			}
		}
		[DefaultValue(0d)]
		public double EndValue
		{
			get 
			{
				return _endValue;
			}
			set 
			{
				_endValue = value;
			}
		}
		#region XML Serialization
		/// <summary>
		/// Writes nothing in two cases: excluding when the list names this class, or including when
		/// the dictionary has no entry for this class.
		/// </summary>
		public override void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)
		{
			StringCollection props = null;
			bool serializeAll = false;
			if (propsDictionary != null)
			{
				props = (StringCollection) propsDictionary[typeof(XIndependentDataPoint).Name];
			}
			
			// nothing to serialize...
			if (!serializeSelected && props != null && props.Contains(typeof(XIndependentDataPoint).Name))
				return;
			
			// When serializeSelected is true --> serialize only the selected properties 
			if (serializeSelected && propsDictionary != null && props == null)
				return;
			if (serializeSelected && props != null && props.Contains(typeof(XIndependentDataPoint).Name))
				serializeAll = true;

			// One converter serves both date attributes, and it formats with the supplied culture.
			DateTimeConverter dtc = new DateTimeConverter();
			tw.WriteStartElement(typeof(XIndependentDataPoint).Name);
			tw.WriteAttributeString("Type", GetType().ToString());

			//StartDate
			string name="StartDate";
			// The property is written when there is no filter, when including and the class name
			// or the property name is listed, or when excluding and the property name is absent.
			if (propsDictionary == null || props == null || serializeAll || (serializeSelected && props.Contains(name) || !serializeSelected && !props.Contains(name))) 
			{
				tw.WriteAttributeString(name, (string)dtc.ConvertTo(null, culture, StartDate, typeof(string)));
			}

			//EndDate
			name="EndDate";
			if (propsDictionary == null || props == null || serializeAll || (serializeSelected && props.Contains(name) || !serializeSelected && !props.Contains(name))) 
			{
				tw.WriteAttributeString(name, (string)dtc.ConvertTo(null, culture, EndDate, typeof(string)));
			}

			//StartValue
			name="StartValue";
			if (propsDictionary == null || props == null || serializeAll || (serializeSelected && props.Contains(name) || !serializeSelected && !props.Contains(name))) 
			{
				tw.WriteAttributeString(name, Convert.ToString(StartValue,culture));
			}

			//EndValue
			name="EndValue";
			if (propsDictionary == null || props == null || serializeAll || (serializeSelected && props.Contains(name) || !serializeSelected && !props.Contains(name))) 
			{
				tw.WriteAttributeString(name, Convert.ToString(EndValue,culture));
			}

			// Called before WriteEndElement so the base element lands inside this one, which is
			// where Deserialize looks for it.
			base.Serialize(tw, propsDictionary, serializeSelected, culture);

			tw.WriteEndElement();
		}
		
		public override void Deserialize(XmlTextReader tr, CultureInfo culture)
		{
			DateTimeConverter dtc = new DateTimeConverter();
			string name="StartDate";
			string sa = tr.GetAttribute(name);
			if (sa!=null) 
			{
				// ConvertFrom returns a DateTime for string input, which makes the cast valid;
				// text the culture cannot parse throws instead.
				StartDate = (DateTime)dtc.ConvertFrom(null, culture, sa);
			}
			
			name="EndDate";
			sa = tr.GetAttribute(name);
			if (sa!=null) 
			{
				EndDate = (DateTime)dtc.ConvertFrom(null, culture, sa);
			}

			name="StartValue";
			sa = tr.GetAttribute(name);
			if (sa!=null) 
			{
				StartValue = Convert.ToDouble(sa,culture);
			}
			
			name="EndValue";
			sa = tr.GetAttribute(name);
			if (sa!=null) 
			{
				EndValue = Convert.ToDouble(sa,culture);
			}

			// A self-closing element has no end tag of its own, so without this return the loop
			// below would read past it.
			if (tr.IsEmptyElement) return; //no children
			// Each Read advances one node; non-empty DataPoint children go to base.Deserialize,
			// and every other node is skipped until this class's end tag.
			do 
			{		
				tr.Read();
				if (tr.NodeType == XmlNodeType.Element && !tr.IsEmptyElement) 
				{
					if (tr.Name == typeof(DataPoint).Name) 
					{
						base.Deserialize(tr,culture);
					}
				}
			}
			while (!(tr.NodeType == XmlNodeType.EndElement && tr.Name == typeof(XIndependentDataPoint).Name));	
		}
		#endregion
	}
}
