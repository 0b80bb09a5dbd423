/*
 * Holds one price bar (high, low, open and close values, an X position as both a number and a
 * date, and a list of markers) and reads and writes it as XML. Serialize writes a "StockDataPoint"
 * element with the values as attributes, an optional "Markers" block, and then the base point's
 * content. Deserialize expects the reader to be on that element. It reads the attributes first,
 * then walks the child nodes up to the matching end tag, handing "DataPoint" children to the base
 * class and rebuilding markers from their stored type names.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Collections;
using System.Xml;
using EvneRen.Serialization;
using EvneRen.Collections;
using System.Globalization;
using System.Windows.Forms.Design;
using System.Collections.Specialized;
using System.Collections.Generic;


namespace EvneRen.Controls
{
	/// <summary>
	/// This data point is designed to work with <see cref="StockSeries"/>,
	/// but can be used in the standard <see cref="ChartDataSeries"/> as well.
	/// </summary>
	[TypeConverter(typeof(StockDataPointConverter))]
	public class StockDataPoint : DataPoint
	{
		private double	m_HighValue;
		private double	m_LowValue;
		private double	m_OpenValue;
		private double	m_CloseValue;
		private double	m_XValue;
		private DateTime m_XDate;
		private MarkerCollection m_Markers;

		// Supposed to be used as 'null'.
		private static DateTime dtMinInvalidValue = TextValueConverters.ConvertToDateTime("01/01/01");

		/// <summary>
		/// Initializes a new instance of the <see cref="StockDataPoint"/> class.
		/// </summary>
		public StockDataPoint()
		{
			m_XDate = dtMinInvalidValue;
			// Each point gets its own marker list, so markers read back by Deserialize have a list
			// to go into.
			m_Markers = new MarkerCollection();
			// XDate therefore starts as the moment the point is created.
			m_XDate = DateTime.Now;
		}

		[DefaultValue(0.0d)]
		public double HighValue
		{
			get{return m_HighValue;}
			set{m_HighValue = value;}
		}

		[DefaultValue(0.0d)]
		public double LowValue
		{
			get{return m_LowValue;	}
			set{m_LowValue = value;	}
		}

		[DefaultValue(0.0d)]
		public double OpenValue
		{
			get{return m_OpenValue;	}
			set{m_OpenValue = value;	}
		}
		[DefaultValue(0.0d)]
		public double CloseValue
		{
			get{return m_CloseValue;	}
			set{m_CloseValue = value;	}
		}

		[DefaultValue(0.0d)]
		public double XValue
		{
			get{return m_XValue;	}
			set{m_XValue = value;	}
		}
		[DefaultValue(typeof(DateTime), "1,1,1")]
		public DateTime XDate
		{
			get{return m_XDate;	}
			set{m_XDate = value;	}
		}

		/// <summary>
		/// Represents a set of <see cref="Marker"/> instances to highlight events or other important things on a <see cref="StockDataPoint"/>.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public MarkerCollection Markers
		{
			get{return m_Markers;}
			set{m_Markers = value;}
		}
	
		public override void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)
		{
			System.Collections.Specialized.StringCollection superSetOfProperties = null;
			bool blnSerializeAll = false;

			// The dictionary maps a type name to a list of property names, and this point looks up
			// its own entry under "StockDataPoint".
			if(propsDictionary != null)
				superSetOfProperties = (StringCollection) propsDictionary["StockDataPoint"];

			// When excluding (serializeSelected false), an entry that names "StockDataPoint"
			// itself drops the whole point, and nothing is written, not even the start element.
			if(!serializeSelected && superSetOfProperties != null)
				if(superSetOfProperties.Contains("StockDataPoint"))
					// if not structure in dictionary to serialize all skip it
					return;
			// When including, a dictionary with no entry for this type means none of its
			// properties were chosen, so nothing is written.
			if(serializeSelected && propsDictionary != null && superSetOfProperties == null)
				// skip the structure if selected property to serialize
				return;

			// When including, listing the type name itself selects every property.
			if(serializeSelected && superSetOfProperties != null)
				if(superSetOfProperties.Contains("StockDataPoint"))
					blnSerializeAll = true;

			DateTimeConverter dateConverter = new DateTimeConverter();

			tw.WriteStartElement("StockDataPoint");
			// The runtime type's full name is written so a reader can tell which class produced
			// the element.
			tw.WriteAttributeString("type", this.GetType().ToString());
			// XHighValue;
			string strProp = "HighValue";
			// Every property uses the same test: it is written when there is no filter, when all
			// are selected, when it is included by name, or when excluding and it is not named.
			// For example, serializeSelected true with the entry {"HighValue", "XDate"} writes
			// only those two attributes.
			if(propsDictionary == null || superSetOfProperties == null || blnSerializeAll || 
				(serializeSelected && superSetOfProperties.Contains(strProp)) ||
				(!serializeSelected && !superSetOfProperties.Contains(strProp))
				)
				tw.WriteAttributeString(strProp, Convert.ToString(HighValue, culture));				

			// XLowValue;
			strProp = "LowValue";
			if(propsDictionary == null || superSetOfProperties == null || blnSerializeAll || 
				(serializeSelected && superSetOfProperties.Contains(strProp)) ||
				(!serializeSelected && !superSetOfProperties.Contains(strProp))
				)
				tw.WriteAttributeString(strProp, Convert.ToString(LowValue, culture));				

			// XOpenValue;
			strProp = "OpenValue";
			if(propsDictionary == null || superSetOfProperties == null || blnSerializeAll || 
				(serializeSelected && superSetOfProperties.Contains(strProp)) ||
				(!serializeSelected && !superSetOfProperties.Contains(strProp))
				)
				tw.WriteAttributeString(strProp, Convert.ToString(this.OpenValue, culture));				

			// XCloseValue;
			strProp = "CloseValue";
			if(propsDictionary == null || superSetOfProperties == null || blnSerializeAll || 
				(serializeSelected && superSetOfProperties.Contains(strProp)) ||
				(!serializeSelected && !superSetOfProperties.Contains(strProp))
				)
				tw.WriteAttributeString(strProp, Convert.ToString(this.CloseValue, culture));				

			// XXValue;
			strProp = "XValue";
			if(propsDictionary == null || superSetOfProperties == null || blnSerializeAll || 
				(serializeSelected && superSetOfProperties.Contains(strProp)) ||
				(!serializeSelected && !superSetOfProperties.Contains(strProp))
				)
				tw.WriteAttributeString(strProp, Convert.ToString(XValue, culture));				

			// XXDate;
			strProp = "XDate";
			if(propsDictionary == null || superSetOfProperties == null || blnSerializeAll || 
				(serializeSelected && superSetOfProperties.Contains(strProp)) ||
				(!serializeSelected && !superSetOfProperties.Contains(strProp))
				)
				tw.WriteAttributeString(strProp, (string)dateConverter.ConvertTo(null, culture, this.m_XDate, typeof(string)));				

			strProp = "Markers";
			// The Markers block is written only when the filter passes and at least one marker
			// exists, so an empty list leaves no element behind.
			if(propsDictionary == null || superSetOfProperties == null || blnSerializeAll || 
				(serializeSelected && superSetOfProperties.Contains(strProp)) ||
				(!serializeSelected && !superSetOfProperties.Contains(strProp))
				)
				if(m_Markers != null && m_Markers.Count > 0)
				{
					tw.WriteStartElement(strProp);
					foreach(Marker marker in m_Markers)
					{
						tw.WriteStartElement("Marker");
						// The marker writes its type name into this element as "TypeName", which
						// loading reads back to recreate it. A marker without one is skipped.
						marker.Serialize(tw, propsDictionary, serializeSelected, culture);
						tw.WriteEndElement();
					}
					tw.WriteEndElement();
				}						

			// The base class writes its content inside this element with the same filter
			// arguments, before the element is closed.
			base.Serialize (tw	, propsDictionary, serializeSelected, culture);

			tw.WriteEndElement();		
		}

		public override void Deserialize(XmlTextReader tr, CultureInfo culture)
		{
			DateTimeConverter dateConverter = new DateTimeConverter();


			// Attributes are read before the reader moves. An absent attribute leaves the field's
			// current value unchanged, and values are parsed with the given culture, which must
			// match the one used when writing.
			string str = "HighValue";
			string strValue = tr.GetAttribute(str);
			if(strValue != null)
				m_HighValue = Convert.ToDouble(strValue, culture);
			
			str = "LowValue";
			strValue = tr.GetAttribute(str);
			if(strValue != null)
				m_LowValue = Convert.ToDouble(strValue, culture);
			
			str = "OpenValue";
			strValue = tr.GetAttribute(str);
			if(strValue != null)
				this.m_OpenValue = Convert.ToDouble(strValue, culture);
			
			str = "CloseValue";
			strValue = tr.GetAttribute(str);
			if(strValue != null)
				this.m_CloseValue = Convert.ToDouble(strValue, culture);
			
			str = "XValue";
			strValue = tr.GetAttribute(str);
			if(strValue != null)
				this.m_XValue = Convert.ToDouble(strValue, culture);
			
			str = "XDate";
			strValue = tr.GetAttribute(str);
			if(strValue != null)
				m_XDate = (DateTime)dateConverter.ConvertFrom(null, culture, strValue);

			// A self-closing element has no end tag, and the loop below only stops on one.
			if(tr.IsEmptyElement)
				return;

			// Reads node by node until the closing StockDataPoint tag, passing over any child
			// element it does not know.
			do
			{ 	
				tr.Read();
				if(tr.NodeType == XmlNodeType.Element)
				{
					if(tr.Name == "DataPoint")
					{
						base.Deserialize(tr, culture);
					}					
					else if(tr.Name == "Markers" )
					{
						if(!tr.IsEmptyElement)
						{
							str = "Markers";
							do
							{ 	
								// Every element node inside Markers is tried as a marker, and the
								// loop ends at the closing Markers tag.
								tr.Read();
								if(tr.NodeType == XmlNodeType.Element)
								{
									// Any exception while creating or reading a marker is
									// swallowed, so one bad marker does not stop the rest of the
									// load.
									try
									{
										string strType = tr.GetAttribute("TypeName");
										if(strType != null && strType.Length > 0)
										{
											// A name that Type.GetType cannot resolve, or a type
											// that is not a Marker, is skipped.
											Type markerType = Type.GetType(strType);
											if(markerType != null && typeof(Marker).IsAssignableFrom(markerType))
											{
												Marker marker = (Marker)Activator.CreateInstance(markerType);
												// Markers are appended to the existing list, which
												// is not cleared first, so loading into a point that
												// already has markers keeps them.
												m_Markers.Add(marker);
												marker.Deserialize(tr, culture);
											}
										}
									}
									catch(Exception)
									{
									}
								}
							}
							while(!(tr.NodeType == XmlNodeType.EndElement && tr.Name == str));
						}

					}	
				}
			}
			while(!(tr.NodeType == XmlNodeType.EndElement && tr.Name == "StockDataPoint"));
		}


	}
}
