using System;
using System.Xml;
using System.ComponentModel;
using System.Globalization;
using System.Collections;
using System.Collections.Specialized;
using EvneRen.Serialization;

namespace EvneRen.Controls
{
	/// <summary>
	/// Three Line Break point (one block) adding begin and end prices; its element wraps an
	/// XIndependentDataPoint element, which in turn wraps DataPoint.
	/// </summary>
	public class TLBDataPoint : XIndependentDataPoint, IXmlSerializable
	{
		private double _beginPrice;
		private double _endPrice;
		
		/// <summary>
		/// Creates a block with zero prices.
		/// </summary>
		public TLBDataPoint()
		{
		}

		/// <summary>
		/// Gets or sets whether the block is drawn as selected.
		/// </summary>
		internal bool isSelected
		{
			get
			{
				return GetSelected();
			}
			set
			{
				SetSelected(value);
			}
		}

		/// <summary>
		/// Gets or sets the price at which the block begins.
		/// </summary>		[DefaultValue(0d)]
		public double BeginPrice
		{
			get 
			{
				return _beginPrice;
			}
			set 
			{
				_beginPrice = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the price at which the block ends.
		/// </summary>
		[DefaultValue(0d)]
		public double EndPrice
		{
			get 
			{
				return _endPrice;
			}
			set 
			{
				_endPrice = value;
			}
		}
		/// <summary>
		/// Same filtering rules as XIndependentDataPoint.Serialize, keyed on "TLBDataPoint" in the
		/// dictionary.
		/// </summary>
		public override void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)
		{
			StringCollection props = null;
			bool serializeAll = false;
			if (propsDictionary != null)
			{
				props = (StringCollection) propsDictionary[typeof(TLBDataPoint).Name];
			}
			
			// nothing to serialize...
			if (!serializeSelected && props != null && props.Contains(typeof(TLBDataPoint).Name))
				return;
			
			// When serializeSelected is true --> serialize only the selected properties 
			if (serializeSelected && propsDictionary != null && props == null)
				return;
			if (serializeSelected && props != null && props.Contains(typeof(TLBDataPoint).Name))
				serializeAll = true;

			// Prices are written before the nested base element, and the order of attributes does
			// not matter to Deserialize.
			tw.WriteStartElement(typeof(TLBDataPoint).Name);
			tw.WriteAttributeString("Type", GetType().ToString());

			//BeginPrice
			string name="BeginPrice";
			if (propsDictionary == null || props == null || serializeAll || (serializeSelected && props.Contains(name) || !serializeSelected && !props.Contains(name))) 
			{
				tw.WriteAttributeString(name, Convert.ToString(BeginPrice,culture));
			}

			//EndPrice
			name="EndPrice";
			if (propsDictionary == null || props == null || serializeAll || (serializeSelected && props.Contains(name) || !serializeSelected && !props.Contains(name))) 
			{
				tw.WriteAttributeString(name, Convert.ToString(EndPrice,culture));
			}

			base.Serialize(tw, propsDictionary, serializeSelected, culture);

			tw.WriteEndElement();
		}
		
		/// <summary>
		/// Missing price attributes keep the current values; numbers are parsed with the given
		/// culture.
		/// </summary>
		public override void Deserialize(XmlTextReader tr, CultureInfo culture)
		{
			string name="BeginPrice";
			string sa = tr.GetAttribute(name);
			if (sa!=null) 
			{
				BeginPrice = Convert.ToDouble(sa,culture);
			}
			
			name="EndPrice";
			sa = tr.GetAttribute(name);
			if (sa!=null) 
			{
				EndPrice = Convert.ToDouble(sa,culture);
			}

			// Self-closing element: no nested XIndependentDataPoint to read and no end tag to stop
			// the loop.
			if (tr.IsEmptyElement) 
				return; //no children
			
			// Only a non-empty XIndependentDataPoint child is passed to the base class; other
			// nodes are skipped until this element's end tag.
			do 
			{		
				tr.Read();
				if (tr.NodeType == XmlNodeType.Element && !tr.IsEmptyElement) 
				{
					if (tr.Name == typeof(XIndependentDataPoint).Name) 
					{
						base.Deserialize(tr,culture);
					}
				}
			}
			while (!(tr.NodeType == XmlNodeType.EndElement && tr.Name == typeof(TLBDataPoint).Name));	
		}
		
	}
}
