using System;
using System.Drawing.Design;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Xml;
using System.Security.Permissions;
using System.Collections.Specialized;
using System.Globalization;

using EvneRen.Common;

namespace EvneRen.Controls
{
	/// <summary>
	/// The XYSeries is the abstract parent class for series related to an X and a Y axis.
	/// </summary>
	public abstract class XYSeries:Series
	{
		protected AxisType xAxisType;
		protected AxisType yAxisType;
		/// <summary>
		/// The initial constructor of the XYSeries class.
		/// </summary>
		public XYSeries()
		{
		}

		/// <summary>
		/// Indicated XAxis the series is related to
		/// </summary>
		[Category("Axis")]
		[Description("Indicated the type X axis.")]
		[DefaultValue(AxisType.Primary)]
		public AxisType XAxisType
		{
			get
			{
				return xAxisType;
			}
			set
			{
				// The area's scale steps are recalculated only when the axis really changes and
				// the series sits in a Cartesian area.
				bool changed=xAxisType!=value;
				xAxisType=value;
				if(parent!=null && changed)
				{
					CartesianChartArea area=parent as CartesianChartArea;
					if(area!=null)
						area.UpdateScaleSteps();
				}
			}
		}

		/// <summary>
		/// Indicated YAxis the series is related to
		/// </summary>
		[Category("Axis")]
		[Description("Indicated the type Y axis.")]
		[DefaultValue(AxisType.Primary)]
		public AxisType YAxisType
		{
			get
			{
				return yAxisType;
			}
			set
			{
				// Same rule as XAxisType: a value that has not changed does not trigger a rescale.
				bool changed=yAxisType!=value;
				yAxisType=value;
				if(parent!=null && changed)
				{
					CartesianChartArea area=parent as CartesianChartArea;
					if(area!=null)
						area.UpdateScaleSteps();
				}
			}
		}

		/// <summary>
		/// Hides the static base method and returns the X axis in use. It returns null when the
		/// series has no parent and throws when the parent is not Cartesian.
		/// </summary>
		internal new Axis GetNextIndex()
		{
			// the parent  could be null, when the series is not added to a chart area
			if(parent==null)
				return null;

			CartesianChartArea ch=parent as CartesianChartArea;
			if(ch==null)
				throw new ApplicationException("XAxis Type can only be used for Cartesian Chart areas");
			
			return XAxisType==AxisType.Primary? ch.PrimaryXAxis:ch.SecondaryXAxis;
		}

		/// <summary>
		/// Hides the base method and returns the Y axis in use, but only when that axis has a
		/// numeric scale. Otherwise it returns null.
		/// </summary>
		internal new Axis GetValidDataNames()
		{
			// the parent  could be null, when the series is not added to a chart area
			if(parent==null)
				return null;

			CartesianChartArea ch=parent as CartesianChartArea;
			if(ch==null)
				throw new Exception("XAxis Type can only be used for Cartesian Chart areas");
			
			Axis axis=YAxisType==AxisType.Primary? ch.PrimaryYAxis:ch.SecondaryYAxis;
			if(axis.AxisScale!=AxisScale.Numeric)
				return null;
			return axis;
		}




		#region override of serialization methods
		/// <summary>
		/// Serializes the object to an XmlTextWriter.
		/// </summary>
		/// <param name="tw">Xml writer.</param>
		/// <param name="propsDictionary">Dictionary of the properties to serialize.</param>
		/// <param name="serializeSelected">True to retreive all selected properties or false to get all except selected properties.</param>
		/// <param name="culture">CultureInfo that should be used.</param>
		public override void Serialize(XmlTextWriter tw,IDictionary propsDictionary,bool serializeSelected,CultureInfo culture)
		{
			StringCollection serProps=null;

			// Check if, only selected properties must be serialized
			bool templateMode=false;
			if(propsDictionary!=null)
			{
				// This uses the same filtering rules as Series.Serialize, with the key "XYSeries".
				serProps=(StringCollection)propsDictionary["XYSeries"];
			}
			if(serializeSelected==false && serProps!=null && serProps.Contains("XYSeries"))
			{
				return;
			}
			if(serializeSelected && propsDictionary!= null && serProps==null)
			{
				// empty template
				return;
			}
			if(serializeSelected && serProps!=null && serProps.Contains("XYSeries"))
			{
				templateMode=true;
			}

			tw.WriteStartElement("XYSeries");
			tw.WriteAttributeString("type",this.GetType().ToString());

			// XAxisType (AxisType)
			string propName="XAxisType";
			if(propsDictionary==null || serProps==null || templateMode ||
				(serializeSelected && serProps.Contains(propName)) || 
				(!serializeSelected && !serProps.Contains(propName)))
			{
				tw.WriteAttributeString(propName,XAxisType.ToString());
			}

			// YAxisType (AxisType)
			propName="YAxisType";
			if(propsDictionary==null || serProps==null || templateMode ||
				(serializeSelected && serProps.Contains(propName)) || 
				(!serializeSelected && !serProps.Contains(propName)))
			{
				tw.WriteAttributeString(propName,YAxisType.ToString());
			}

			// serialize parent class
			base.Serialize(tw,propsDictionary,serializeSelected,culture);

			tw.WriteEndElement();
		}

		/// <summary>
		/// Deserializes the object from a XmlTextReader.
		/// </summary>
		/// <param name="tr">Xml reader.</param>
		/// <param name="culture">CultureInfo that should be used.</param>
		public override void Deserialize(XmlTextReader tr,CultureInfo culture)
		{
			// X-Axis Type
			string propName="XAxisType";
			string val=tr.GetAttribute(propName);
			if(val!=null)
			{
                // Enum.Parse is case-sensitive and throws on unknown names. Fields are set
                // directly, so no rescale happens while loading.
                xAxisType=(AxisType)Enum.Parse(typeof(AxisType),val);
			}

			// Y-Axis Type
			propName="YAxisType";
			val=tr.GetAttribute(propName);
			if(val!=null)
			{
				yAxisType=(AxisType)Enum.Parse(typeof(AxisType),val);
			}

			// get out, if it is an empty element
			if(tr.IsEmptyElement)
			{
				return;
			}
			// iterate over all elements until we have our
			// own end element
			do
			{
				tr.Read();
				// An empty <Series/> child is skipped because base.Deserialize would return on it
				// without moving the reader. The base loop stops on </Series>, and this loop keeps
				// reading until </XYSeries>.
				if(tr.NodeType==XmlNodeType.Element && !tr.IsEmptyElement && tr.Name=="Series")
				{
					base.Deserialize(tr,culture);
				}
			}
			while(tr.NodeType!=XmlNodeType.EndElement || tr.Name!="XYSeries");
		}
		#endregion
	}
}
