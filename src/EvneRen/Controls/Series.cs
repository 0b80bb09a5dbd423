using System;
using System.Drawing.Design;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Xml;
using System.Security.Permissions;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Globalization;
using EvneRen.Serialization;

using EvneRen.Common;

namespace EvneRen.Controls
{
	/// <summary>
	/// The Series is the abstract parent class for all series objects.
	/// </summary>
	public abstract class Series:Component,IChartDrawable,IXmlSerializable
	{
		protected string name;
		protected ChartArea parent;
		protected string[] validDataNames;
		private Binder binder;
		private bool disposed=false;
		private  EventHandler onPropertyChanged;
		/// <summary>
		/// Shared by every series type and never reset, so each call hands out a new number for the
		/// life of the process.
		/// </summary>
		private static int nextIndex=1;

		/// <summary>
		/// The initial constructor of the Series class.
		/// </summary>
		public Series()
		{
			// Every series starts with a binder already tied to it, so Binder is not null unless
			// it is later set to null.
			binder=new Binder(this);
		}

		/// <summary>
		/// Clears all data points of the series.
		/// </summary>
		public abstract void Clear();

		internal abstract AxisStep[] GetMinimumStep();
		/// <summary>
		/// Sorting the dataPoints array by axis values in either ascending or descending order.
		/// </summary>
		/// <param name="sortingMode">Indicates the sorting mode.</param>
		/// <returns>False if the operation was not successful, otherwise true.</returns>
		public abstract bool Sort(SortingMode sortingMode);

		internal abstract void ClearSelection(bool supressRedraw);

		internal struct DataPointPair
		{
			public string Key;
			public object Value;
		}
		internal abstract void SelectDataPoint(Series.DataPointPair[] pointData);

		internal abstract void NotifyDataPointChanged(Series.DataPointPair[] oldData, Series.DataPointPair[] newData,int changedPropertyIndex);

		internal abstract string GetDefaultName(int index);

		internal abstract bool GetSortingMode(out SortingMode sortingMode);

		/// <summary>
		/// Not synchronized: two threads calling this together can receive the same index.
		/// </summary>
		internal static int GetNextIndex()
		{
			int index=nextIndex;
			nextIndex++;
			return index;
		}

		/// <summary>
		/// Indicates the name of the series.
		/// </summary>
		[Description("The name of the series that can be used to identified the series object.")]
		[DefaultValue("")]
		public string SeriesName
		{
			get
			{
				return name;
			}
			set
			{
				name=value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Indicates the parent chart area which contains this series.		
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ChartArea Parent
		{
			get
			{
				return parent;
			}
			set
			{
				parent=value;
			}
		}

		/// <summary>
		/// Indicates the binder settings.
		/// </summary>
		[Category("Data source")]
		[Description("Indicated the binder settings.")]
		public Binder Binder
		{
			get
			{
				return binder;
			}
			set
			{
				// The new binder is re-pointed at this series. A null value fails on the SetSeries
				// call after the field has already been replaced.
				binder=value;
				binder.SetSeries(this);	
			}
		}


		#region IChartDrawable Members

		internal string[] GetValidDataNames()
		{
			return this.validDataNames;
		}


		/// <summary>
		/// Retrieving the specified series data.
		/// </summary>
		/// <param name="seriesName">Name of the data series to retrieve.</param>
		/// <returns>An object value.</returns>
		public virtual Array GetData(string seriesName)
		{
			// Throws only for unknown names. For a known name this base version returns null and
			// leaves the data to overriding classes.
			ArrayList etc1 = new ArrayList(validDataNames);            
			if (etc1.IndexOf(seriesName)==-1)
			{
				throw new ArgumentException("Series name [" +
					seriesName + "] is not a member of ValidDataNamesList");
			}	
			return null;
		}

		/// <summary>
		/// Sets the data series and retrieves data from a BitArray indicating
		/// which elements are valid.
		/// </summary>
		/// <param name="data">The array of data to retrieve.</param>
		/// <param name="seriesName">Name of the data series to set.</param>
		/// <param name="validElements">A BitArray indicating which elements from the data
		/// array are valid.</param>
		public virtual void SetData(Array data, string seriesName, BitArray validElements,string localeString)
		{
			// Only checks that the column name is known. The data, mask and locale are left to
			// overriding classes.
			ArrayList etc1 = new ArrayList(validDataNames);   
			if (etc1.IndexOf(seriesName)==-1)
			{
				throw new ArgumentException("Series name [" +
					seriesName + "] is not a member of ValidDataNamesList");
			}
		}
		#endregion

		

		/// <summary>
		/// Gets a double based on a data string and the locale.
		/// </summary>
		/// <param name="strValue">Data string to convert to double (for example, "0.34").</param>
		/// <param name="localeString">Locale to use if there is no overriding value</param>
		/// <returns>A double based on the data string.</returns>
		protected double DoubleFromString(string strValue, string localeString) 
		{
			// if no locale string is specified, see if 
			// there is one set for the axis, otherwise, use the current locale string.
			string _localeString = localeString ==null ? string.Empty : localeString;
			if ((_localeString.Length == 0) && (parent != null) && (parent.Parent != null)) 
			{
				_localeString = parent.Parent.Locale;
			}

			// If the locale is still empty, the invariant culture is used, not the thread's
			// current culture. An unknown locale name throws before any parsing happens.
			CultureInfo _localeInfo = new CultureInfo(_localeString);
			double val = 0.0;
			// NumberStyles.Float accepts a sign, a decimal point and an exponent but no group
			// separators, so "1,234" fails in an en-US locale.
			if (!double.TryParse(strValue, NumberStyles.Float, _localeInfo, out val)) 
			{
				throw new ChartException("Cannot create a double value from string [" + strValue + "].\r\n" +
					"The string was not in the correct format.\r\n" +
					"Please check the data values which are passed to the chart and make sure\r\n" +
					"that the values are semantically correct.\r\n" +
					"e.g. if you pass a year which has a value 195.3 to a decimal axis,\r\n" +
					"you may expect that the chart raises this messages. Please, set the value to something like 1953\r\n" +
					"on this you be happy."
					);                
			}
			return val;
		}

		/// <summary>
		/// Gets a System.DateTime structure similar to the one in the data string.
		/// </summary>
		/// <param name="strValue"> data string to convert to a time.</param>
		/// <param name="localeString"> the locale string for parsing the date</param>
		/// <returns>A System.DateTime structure similar to the one in the data string.</returns>
		protected DateTime DateTimeFromString(string strValue, string localeString) 
		{
			// if no locale string is specified, see if 
			// there is one set for the axis, otherwise, use the current locale string.
			string _localeString = localeString == null ? string.Empty : localeString;
			// The locale is resolved the same way as in DoubleFromString, so numbers and dates
			// from one series parse under the same culture.
			if ((_localeString.Length == 0) && (parent != null) && (parent.Parent != null)) 
			{
				_localeString = parent.Parent.Locale;
			}

			CultureInfo _localeInfo = new CultureInfo(_localeString);
			DateTime dt = new DateTime();
			try 
			{
				// Both FormatException and ArgumentException are turned into ChartException, so
				// callers only need to handle one exception type.
				dt = DateTime.Parse(strValue, _localeInfo);
			}
			catch(FormatException) 
			{
				throw new ChartException("Cannot create a DateTime value from string [" + strValue + "].\n" +
					"The string was not in the correct format.\n" +
					"Please check the data values which are passed to the chart and make sure\n" +
					"that the values are semantically correct.\n" +
					"e.g. if you pass a year which has a value 195.3 to a decimal axis,\n" +
					"you may expect that the chart raises this messages. Please, set the value to something like 1953\n" +
					"on this you be happy."
					);
			}
			catch (ArgumentException) 
			{
				throw new ChartException("Cannot create a DateTime value from string [" + strValue + "].\n" +
					"The string was not in the correct format.\n" +
					"Please check the data values which are passed to the chart and make sure\n" +
					"that the values are semantically correct.\n" +
					"e.g. if you pass a year which has a value 195.3 to a decimal axis,\n" +
					"you may expect that the chart raises this messages. Please, set the value to something like 1953\n" +
					"on this you be happy."
					);                
			}
			return dt;
		}

		protected override void Dispose(bool disposing)
		{		
			// This guard makes repeated Dispose calls return early, so base.Dispose runs only
			// once.
			if( disposed ) 
			{
				return;
			}
			disposed = true;
			base.Dispose(disposing);
		}

		protected void OnPropertyChanged()
		{
			// If no handler is attached, nothing is raised and the call is silent.
			if(this.onPropertyChanged!=null)
			{
				onPropertyChanged(this,EventArgs.Empty);

			}
		}

		public event EventHandler PropertyChanged
		{
			// Both add and remove lock on the instance, so subscribing from several threads does
			// not lose a handler.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.onPropertyChanged+=value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.onPropertyChanged-=value;
			}
		}

		public virtual void Draw(PaintManager paintManager)
		{
		}

		#region IXmlSerializable Members

		public virtual void Serialize(XmlTextWriter tw,IDictionary propsDictionary,bool serializeSelected,CultureInfo culture)
		{
			StringCollection serProps=null;

			// Check if, only selected properties must be serialized
			bool templateMode=false;
			// The writer looks up its own entry in the dictionary under the key "Series". A
			// missing key leaves serProps null.
			if(propsDictionary!=null)
			{
				serProps=(StringCollection)propsDictionary["Series"];
			}
			// In exclude mode, listing the element's own name in its collection skips the whole
			// element.
			if(serializeSelected==false && serProps!=null && serProps.Contains("Series"))
			{
				return;
			}
			// In include mode, a dictionary with no entry for this element writes nothing.
			if(serializeSelected && propsDictionary!= null && serProps==null)
			{
				// empty template
				return;
			}
			// In include mode, listing the element's own name writes every property of it.
			if(serializeSelected && serProps!=null && serProps.Contains("Series"))
			{
				templateMode=true;
			}

			tw.WriteStartElement("Series");
			tw.WriteAttributeString("type",this.GetType().ToString());

			// SeriesName (String)
			string propName="SeriesName";
			// Each property is written when there is no filter or template mode is on. Otherwise
			// it is written only if it is listed in include mode, or only if it is not listed in
			// exclude mode.
			if(propsDictionary==null||serProps==null || templateMode ||
				(serializeSelected && serProps.Contains(propName)) || 
				(!serializeSelected && !serProps.Contains(propName)))
			{
				tw.WriteAttributeString(propName,SeriesName);
			}

			// Binder
			propName="Binder";
			if(propsDictionary==null || serProps==null || templateMode ||
				(serializeSelected && serProps.Contains(propName)) || 
				(!serializeSelected && !serProps.Contains(propName)))
			{
				//Parse Property and set it's value in the attribute
				tw.WriteStartElement(propName);
				
				//---------Invoke the default serialization method------
				binder.Serialize(tw,propsDictionary,serializeSelected,culture);
				
				tw.WriteEndElement();
			}	
			tw.WriteEndElement();
		}

		public virtual void Deserialize(XmlTextReader tr,CultureInfo culture)
		{
			string propName="SeriesName";
			string val=tr.GetAttribute(propName);
			if(val!=null)
			{
				// The field is set directly, so loading a name does not raise PropertyChanged.
				name=val;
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
				// The reader is advanced before it is checked, and the loop stops on the </Series>
				// end tag. Unknown child elements are skipped.
				tr.Read();
				if(tr.NodeType==XmlNodeType.Element && tr.Name=="Binder")
				{
					binder.Deserialize(tr,culture);
				}
			}
			while(tr.NodeType!=XmlNodeType.EndElement || tr.Name!="Series");
		}

		#endregion
	}
}
