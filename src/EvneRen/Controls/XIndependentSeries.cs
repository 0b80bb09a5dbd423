using System;
using System.Collections;
using System.ComponentModel;
using System.Xml;
using System.Collections.Specialized;
using System.Globalization;

namespace EvneRen.Controls
{
	/// <summary>
	/// Contains a base functionality of XY series.
	/// </summary>
	public abstract class XIndependentSeries : XYSeries
	{
		/// <summary>
		/// Constructs a new instance of the series.
		/// </summary>
		public XIndependentSeries()
		{
			defaultTick = new TickSettings();
			string xDate = "XDate";
			string xValue = "XValue";
			string price = "Price";
			// These names must match the case labels in GetData and SetData and the constants
			// below.
			validDataNames = new string[] { xDate, xValue, price };
		}

		#region Public and friend properties

		#region Dependent properties

		/// <summary>
		/// Gets or sets a number for X real axis, the first value to be displayed.
		/// </summary>
		[Category("Location"), DefaultValue(0.0),
		Description("Indicates the number the chart drawing begins from.")]
		public double FirstDouble
		{
			get	{ return firstDouble; }
			set	{ firstDouble = value; }
		}

		/// <summary>
		/// Gets or sets a date for X date axis, the first value to be displayed.
		/// </summary>
		[Category("Location"), DefaultValue(typeof(DateTime), "1,1,1"),
		Description("Indicates the date the chart drawing begins from.")]
		public DateTime FirstDate
		{
			get	{ return firstDate; }
			set	{ firstDate = value; }
		}

		/// <summary>
		/// Gets or sets default ticks settings.
		/// </summary>
		[Category("Axis"),
		Description("Indicates a default tick appearance.")]
		public TickSettings DefaultTick
		{
			get	{ return defaultTick; }
			set	{ defaultTick = value; }
		}

		/// <summary>
		/// Gets or sets a real number for labels period on X real axis.
		/// </summary>
		[Category("Location"), DefaultValue(1.0),
		Description("Indicates a period the ticks are drawn on the X real axis.")]
		public double DoublePeriod
		{
			get	{ return doublePeriod; }
			set	{ doublePeriod = value; }
		}

		/// <summary>
		/// Gets or sets a real date time length for labels period on X date axis.
		/// </summary>
		[Category("Location"), DefaultValue(typeof(TimeSpan), "1.00:00:00"),
		Description("Indicates a period the ticks are drawn on the X date axis.")]
		public TimeSpan TimePeriod
		{
			get	{ return timePeriod; }
			set	{ timePeriod = value; }
		}

		/// <summary>
		/// Gets or sets a type of ticks arrangement on X axis.
		/// </summary>
		[Category("Axis"), DefaultValue(XLabelsType.Period),
		Description("Indicates a type of ticks arrangement on the X axis.")]
		public XLabelsType XLabelsType
		{
			get	{ return xLabelsType; }
			set	{ xLabelsType = value; }
		}

		/// <summary>
		/// Gets or sets a real length of an interval between neighbour points.
		/// </summary>
		[Category("Location"), DefaultValue(0.0),
		Description("Indicates a real interval between data points.")]
		public double DoubleStep
		{
			get	{ return doubleStep; }
			set	{ doubleStep = value; }
		}

		/// <summary>
		/// Gets or sets a time length of an interval between neighbour points.
		/// </summary>
		[Category("Location"), DefaultValue(typeof(TimeSpan), "1.00:00:00"),
		Description("Indicated a time interval between data points.")]
		public TimeSpan DateStep
		{
			get	{ return dateStep; }
			set	{ dateStep = value; }
		}
		#endregion

		internal override AxisStep[] GetMinimumStep()
		{
			AxisStep sp = new AxisStep(new TimeSpan(0), 0.0);
			sp.DateStep = dateStep;
			sp.ValueStep = doubleStep;

			// Only the first slot carries this series' x step. The second slot is null.
			return new AxisStep[] { sp, null };
		}

		/// <summary>
		/// Recalculates all data points.
		/// </summary>
		public virtual void Calculate()
		{
			// Derived classes should call this first, so a series without prices fails before any
			// calculation.
			if(prices == null)
				throw new ArgumentException("Recalculation of a series without data of prices is not possible.");
		}
		#endregion

		#region IChartSerializable Members
		/// <summary>
		/// Gets a pointer to stored data.
		/// </summary>
		/// <param name="seriesName">Name of the data.</param>
		/// <returns>Pointer to data.</returns>
		public override System.Array GetData(string seriesName)
		{
			// An unknown name returns null.
			System.Array arr = null;

			switch (seriesName)
			{
				case "XDate":
					arr = xDates;
					break;
				case "XValue":
					arr = xValues;
					break;
				case "Price":
					arr = prices;
					break;
			}
			return arr;
		}

		/// <summary>
		/// Reads data for specific property.
		/// </summary>
		/// <param name="data">Data to set.</param>
		/// <param name="seriesName">Series name of data.</param>
		/// <param name="validElements">Specifies valid elements of the array.</param>
		/// <param name="localeString">Current locale string.</param>
		public override void SetData(System.Array data, string seriesName,
			BitArray validElements, string localeString)
		{
			base.SetData(data, seriesName, validElements, localeString);
			// When validElements is given, it must match data in length. Only the flagged
			// positions are kept, so the stored array can be shorter than data.
			if(validElements != null && data.Length != validElements.Length)
				throw new ArgumentException("XIndependentSeries.SetData: length of data don not agree "+
					"with the legth of validElements.");

			ArrayList list = new ArrayList();
			if(validElements != null)
			{
				for(int i = 0; i < validElements.Count; i++)
				{
					if(validElements[i])
					{
						switch(seriesName)
						{
							case "XDate":
								// A string is parsed using localeString. Any other element is
								// unboxed directly, so it must already be a boxed DateTime or
								// double, or the cast throws.
								if(data.GetValue(i) is string)
									list.Add(DateTimeFromString(data.GetValue(i) as string, localeString));
								else
									list.Add((DateTime) data.GetValue(i));
								break;
							case "XValue":
								if(data.GetValue(i) is string)
									list.Add(DoubleFromString(data.GetValue(i) as string, localeString));
								else
									list.Add((double) data.GetValue(i));
								break;
							case "Price":
								if(data.GetValue(i) is string)
									list.Add(DoubleFromString(data.GetValue(i) as string, localeString));
								else
									list.Add((double) data.GetValue(i));
								break;
						}
					}
				}
			}
			else
			{
				for(int i = 0; i < data.Length; i++)
				{
					switch(seriesName)
					{
						case "XDate":
							if(data.GetValue(i) is string)
								list.Add(DateTimeFromString(data.GetValue(i) as string, localeString));
							else
								list.Add((DateTime) data.GetValue(i));
							break;
						case "XValue":
							if(data.GetValue(i) is string)
								list.Add(DoubleFromString(data.GetValue(i) as string, localeString));
							else
								list.Add((double) data.GetValue(i));
							break;
						case "Price":
							if(data.GetValue(i) is string)
								list.Add(DoubleFromString(data.GetValue(i) as string, localeString));
							else
								list.Add((double) data.GetValue(i));
							break;
					}
				}
			}

			// The array for the name replaces the previous one. Any other name stores nothing here
			// and is left to the base call above.
			switch(seriesName)
			{
				case "XDate":
					xDates = (DateTime[])list.ToArray(typeof(DateTime));
					break;
				case "XValue":
					xValues = (double[])list.ToArray(typeof(double));
					break;
				case "Price":
					prices = (double[])list.ToArray(typeof(double));
					break;
			}
		}
		#endregion

		#region ISortable Members

		/// <summary>
		/// Orders sort points by XValue or by Date, according to the mode, and ignores Price.
		/// </summary>
		private class SortComparer : IComparer
		{
			SortingMode sortingMode;
			public SortComparer(SortingMode mode)
			{
				this.sortingMode = mode;
			}
			public int Compare(object x, object y)
			{
				SortPoint xx = (SortPoint) x;
				SortPoint yy = (SortPoint) y;

				if(sortingMode == SortingMode.SortByValue)
				{
					if(xx.XValue != yy.XValue)
					{
						if(xx.XValue < yy.XValue)
							return -1;
						else
							return 1;
					}
					else
						return 0;
				}
				else
				{
					if(xx.Date != yy.Date)
					{
						if(xx.Date < yy.Date)
							return -1;
						return 1;
					}
					else
						return 0;
				}
			}
		}

		/// <summary>
		/// Carries an x key together with its price, so both move as a unit while sorting.
		/// </summary>
		private struct SortPoint
		{
			public double XValue;
			public DateTime Date;
			public double Price;
		}

		/// <summary>
		/// Sorts series by specified order.
		/// </summary>
		/// <param name="sortingMode">Order to sort series.</param>
		/// <returns>True when series is modified and needs to be recalculated, false if
		/// series remains not modified.</returns>
		public override bool Sort(SortingMode sortingMode)
		{
			// Sorting needs prices, and prices must be at least as long as the sorted axis array,
			// because each price is paired with the x entry at the same index.
			if(prices == null)
				return false;

			bool modified = false;
			SortComparer sortHelper = new SortComparer(sortingMode);

			// Only the array for the chosen mode is reordered together with prices. The other axis
			// array keeps its order, so it no longer lines up index by index.
			if(sortingMode == SortingMode.SortByValue)
			{
				if(xValues != null)
				{
					int count = xValues.Length;
					SortPoint[] helpStucts = new SortPoint[count];
					for(int i = 0; i < count; i++)
					{
						helpStucts[i].XValue = xValues[i];
						helpStucts[i].Price = prices[i];
					}
					// Points with equal keys compare as 0. Array.Sort is not stable, so their
					// relative order, and so their prices, may change.
					Array.Sort(helpStucts, sortHelper);

					// New arrays are allocated rather than written in place, so references held
					// elsewhere to the old arrays keep the old order.
					xValues = new double[count];
					prices = new double[count];
					for(int i = 0; i < count; i++)
					{
						xValues[i] = helpStucts[i].XValue;
						prices[i] = helpStucts[i].Price;
					}

					// Modified is reported whenever a sort ran, even if the order was already
					// correct.
					modified = true;
				}
			}
			else if(sortingMode == SortingMode.SortByDate)
			{
				if(xDates != null)
				{
					int count = xDates.Length;
					SortPoint[] helpStucts = new SortPoint[count];
					for(int i = 0; i < count; i++)
					{
						helpStucts[i].Date = xDates[i];
						helpStucts[i].Price = prices[i];
					}
					Array.Sort(helpStucts, sortHelper);

					xDates = new DateTime[count];
					prices = new double[count];
					for(int i = 0; i < count; i++)
					{
						xDates[i] = helpStucts[i].Date;
						prices[i] = helpStucts[i].Price;
					}

					modified = true;
				}
			}
			
			return modified;
		}
		#endregion

		/// <summary>
		/// Occures when one of properties of a point changes.
		/// </summary>
		/// <param name="oldData">A collection of old point data.</param>
		/// <param name="newData">A collection of new point data.</param>
		/// <param name="changedPropertyIndex">Index of the changed property</param>
		internal override void NotifyDataPointChanged(Series.DataPointPair[] oldData, Series.DataPointPair[] newData, int changedPropertyIndex)
		{
		}

		/// <summary>
		/// Determines if sorting is specified.
		/// </summary>
		/// <param name="sortingMode">Receive sorting mode.</param>
		/// <returns>True if sorting is specified, false otherwise.</returns>
		internal override bool GetSortingMode(out SortingMode sortingMode)
		{
			Axis axis;
			bool specified = false;
			// With no axis, the mode defaults to by value and false is returned, so the caller
			// should ignore it.
			sortingMode = SortingMode.SortByValue;

			axis = GetNextIndex();
			if(axis != null)
			{
				// Only a date-scaled axis sorts by date; every other scale sorts by value.
				sortingMode = axis.AxisScale == AxisScale.DateTime ? SortingMode.SortByDate : SortingMode.SortByValue;
				specified = true;
			}
			
			return specified;
		}

		/// <summary>
		/// Selects the data point which matches the specified source data.
		/// </summary>
		/// <param name="pointData">Source data of the point.</param>
		internal abstract void SelectDataPointBySourceData(Series.DataPointPair[] pointData);

		internal abstract string[] GetDataPointPropNames();

		#region Private and protected methods

		/// <summary>
		/// Updates the XIndependentDataPoint.
		/// </summary>
		/// <param name="dataPoint">Data point to update.</param>
		/// <param name="index">Index of the data to update.</param>
		/// <param name="isFirstTime">Determines if the end or start data to update.</param>
		protected void UpdateDataPoint(XIndependentDataPoint dataPoint, int index, bool isFirstTime)
		{
			if(xValues != null)
			{
				// The first call for a point sets the start, and later calls set the end. So a
				// point spanning indices 2 to 5 is set with (2, true) and then (5, false).
				if(isFirstTime)
					dataPoint.StartValue = xValues[index];
				else
					dataPoint.EndValue = xValues[index];
			}
			else
			{
				// When the array is missing, both start and end are set to the sentinel -1.0
				// whatever isFirstTime is.
				dataPoint.StartValue = dataPoint.EndValue = -1.0;
			}
			if(xDates != null)
			{
				if(isFirstTime)
					dataPoint.StartDate = xDates[index];
				else
					dataPoint.EndDate = xDates[index];
			}
			else
			{
				// A missing date array sets both ends to DateTime tick zero.
				dataPoint.StartDate = dataPoint.EndDate = new DateTime(0);
			}
		}
		#endregion

		#region Serialization and deserialization
		/// <summary>
		/// Serializes an object by using XmlTextWriter.
		/// </summary>
		/// <param name="tw">XmlTextWriter to serialize to.</param>
		/// <param name="propsDictionary">Properties to serialize or deserialize.</param>
		/// <param name="serializeSelected">Determines if serialize selected properties or vice versa.</param>
		/// <param name="culture">Culture information.</param>
		public override void Serialize(XmlTextWriter tw, IDictionary propsDictionary,
			bool serializeSelected, CultureInfo culture)
		{
			StringCollection ownProps = null;
			bool serializeAll = false;

			if(propsDictionary != null)
				ownProps = (StringCollection) propsDictionary["XYSeries"];
			// A list of "XYSeries" under its own key marks the whole element. When excluding,
			// nothing is written. When including, every property is written (serializeAll).
			if(serializeSelected == false && ownProps != null &&  ownProps.Contains("XYSeries"))
				return;
			// When including with a dictionary that has no entry for this element, the element is
			// left out entirely.
			if(serializeSelected == true && propsDictionary != null && ownProps == null)
				return;
			if(serializeSelected == true && ownProps != null && ownProps.Contains("XYSeries"))
				serializeAll = true;

			TimeSpanConverter timeConverter = new TimeSpanConverter();
			DateTimeConverter dateConverter = new DateTimeConverter();

			tw.WriteStartElement("XYSeries");
			tw.WriteAttributeString("type", this.GetType().ToString());
			// Each attribute follows the same rule. With no dictionary or no list it is always
			// written. In include mode it is written only if listed, and in exclude mode only if
			// not listed. A property added here must repeat this condition and get a matching read
			// in Deserialize.
			if(propsDictionary == null || ownProps == null || serializeAll == true ||
				(serializeSelected == true && ownProps.Contains("FirstDouble")) ||
				(serializeSelected == false && !ownProps.Contains("FirstDouble")))
					tw.WriteAttributeString("FirstDouble", Convert.ToString(FirstDouble, culture));
			if(propsDictionary == null || ownProps == null || serializeAll == true ||
				(serializeSelected == true && ownProps.Contains("FirstDate")) ||
				(serializeSelected == false && !ownProps.Contains("FirstDate")))
				tw.WriteAttributeString("FirstDate", (string) dateConverter.ConvertTo(null, culture, FirstDate, typeof(string)));
			if(propsDictionary == null || ownProps == null || serializeAll == true ||
				(serializeSelected == true && ownProps.Contains("TimePeriod")) ||
				(serializeSelected == false && !ownProps.Contains("TimePeriod")))
				tw.WriteAttributeString("TimePeriod", (string) timeConverter.ConvertTo(null, culture, TimePeriod, typeof(string)));
			if(propsDictionary == null || ownProps == null || serializeAll == true ||
				(serializeSelected == true && ownProps.Contains("DoublePeriod")) ||
				(serializeSelected == false && !ownProps.Contains("DoublePeriod")))
				tw.WriteAttributeString("DoublePeriod", Convert.ToString(DoublePeriod, culture));
			if(propsDictionary == null || ownProps == null || serializeAll == true ||
				(serializeSelected == true && ownProps.Contains("XLabelsType")) ||
				(serializeSelected == false && !ownProps.Contains("XLabelsType")))
				tw.WriteAttributeString("XLabelsType", XLabelsType.ToString());
			if(propsDictionary == null || ownProps == null || serializeAll == true ||
				(serializeSelected == true && ownProps.Contains("DoubleStep")) ||
				(serializeSelected == false && !ownProps.Contains("DoubleStep")))
				tw.WriteAttributeString("DoubleStep", Convert.ToString(DoubleStep, culture));
			if(propsDictionary == null || ownProps == null || serializeAll == true ||
				(serializeSelected == true && ownProps.Contains("DateStep")) ||
				(serializeSelected == false && !ownProps.Contains("DateStep")))
				tw.WriteAttributeString("DateStep", (string) timeConverter.ConvertTo(null, culture, DateStep, typeof(string)));
			if(propsDictionary == null || ownProps == null || serializeAll == true ||
				(serializeSelected == true && ownProps.Contains("DefaultTick")) ||
				(serializeSelected == false && !ownProps.Contains("DefaultTick")))
			{
				tw.WriteStartElement("DefaultTick");
				DefaultTick.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			// The base class writes its own content here, as a nested XYSeries element inside this
			// one. Deserialize hands that child back to the base.
			base.Serialize(tw, propsDictionary, serializeSelected, culture);

			// The three array elements are written even when their array is null, leaving an empty
			// element. Deserialize then leaves that array null rather than empty.
			tw.WriteStartElement("XValues");
			if(xValues != null)
			{
				for(int i = 0; i < xValues.Length; i++)
				{
					tw.WriteStartElement("XValue");
					tw.WriteAttributeString("Value", (string)Convert.ToString(xValues[i], culture));
					tw.WriteEndElement();
				}
			}
			tw.WriteEndElement();

			tw.WriteStartElement("XDates");
			if(xDates != null)
			{
				for(int i = 0; i < xDates.Length; i++)
				{
					tw.WriteStartElement("XDate");
					tw.WriteAttributeString("Value", (string) dateConverter.ConvertTo(null, culture, xDates[i], typeof(string)));
					tw.WriteEndElement();
				}
			}
			tw.WriteEndElement();

			tw.WriteStartElement("Prices");
			if(prices != null)
			{
				for(int i = 0; i < prices.Length; i++)
				{
					tw.WriteStartElement("Price");
					tw.WriteAttributeString("Value", (string) Convert.ToString(prices[i], culture));
					tw.WriteEndElement();
				}
			}
			tw.WriteEndElement();

			tw.WriteEndElement();
		}

		/// <summary>
		/// Deserializes an object by using XmlTextWriter.
		/// </summary>
		/// <param name="tr">XmlSerializationReader to deserialize from.</param>
		/// <param name="culture">Culture information.</param>
		public override void Deserialize(XmlTextReader tr, CultureInfo culture)
		{
			TimeSpanConverter timeConverter = new TimeSpanConverter();
			DateTimeConverter dateConverter = new DateTimeConverter();

			// The arrays are cleared first, so a section missing from the XML leaves null instead
			// of data from an earlier load.
			xValues = null;
			xDates = null;
			prices = null;

			string attr = "FirstDouble";
			string att = tr.GetAttribute(attr);
			if(att != null)
				FirstDouble = Convert.ToDouble(att, culture);

			attr = "FirstDate";
			att = tr.GetAttribute(attr);
			if(att != null)
				firstDate = (DateTime) dateConverter.ConvertFrom(null, culture, att);

			attr = "TimePeriod";
			att = tr.GetAttribute(attr);
			if(att != null)
				TimePeriod = (TimeSpan) timeConverter.ConvertFrom(null, culture, att);

			attr = "DoublePeriod";
			att = tr.GetAttribute(attr);
			if(att != null)
				DoublePeriod = Convert.ToDouble(att, culture);

			attr = "XLabelsType";
			att = tr.GetAttribute(attr);
			if(att != null)
				xLabelsType = (XLabelsType)Enum.Parse(typeof(XLabelsType), att);

			attr = "DoubleStep";
			att = tr.GetAttribute(attr);
			if(att != null)
				DoubleStep = Convert.ToDouble(att, culture);

			attr = "DateStep";
			att = tr.GetAttribute(attr);
			if(att != null)
				DateStep = (TimeSpan) timeConverter.ConvertFrom(null, culture, att);

			// A self-closing XYSeries has no children, and reading on would consume the following
			// sibling nodes.
			if(!tr.IsEmptyElement)
			{
				while(tr.Read())
				{
					if(tr.NodeType == XmlNodeType.Element)
					{
						if(tr.Name == "DefaultTick")
							defaultTick.Deserialize(tr, culture);
						else if(tr.Name == "XValues")
						{
							if(!tr.IsEmptyElement)
							{
								// The capacity of 20 is only an initial size; the list grows as
								// needed.
								ArrayList localXValues = new ArrayList(20);
								attr = "XValues";
								// Each inner loop stops at its own end tag, so the outer loop goes
								// on with the next child. Value attributes that are missing or
								// empty are skipped, which can make the arrays differ in length.
								while(tr.Read())
								{
									if(tr.NodeType == XmlNodeType.Element)
									{
										att = tr.GetAttribute("Value");
										if(att != null && att.Length > 0)
											localXValues.Add(Convert.ToDouble(att, culture));
									}
									if(tr.NodeType == XmlNodeType.EndElement && tr.Name == attr)
										break;
								}
								xValues = (double[])localXValues.ToArray(typeof(double));
							}
						}
						else if(tr.Name == "XDates")
						{
							if(!tr.IsEmptyElement)
							{
								ArrayList localXDates = new ArrayList(20);
								attr = "XDates";
								while(tr.Read())
								{
									if(tr.NodeType == XmlNodeType.Element)
									{
										att = tr.GetAttribute("Value");
										if(att != null && att.Length > 0)
											localXDates.Add(dateConverter.ConvertFrom(null, culture, att));
									}
									if(tr.NodeType == XmlNodeType.EndElement && tr.Name == attr)
										break;
								}
								xDates = (DateTime[])localXDates.ToArray(typeof(DateTime));
							}
						}
						else if(tr.Name == "Prices")
						{
							if(!tr.IsEmptyElement)
							{
								ArrayList localPrices = new ArrayList(20);
								attr = "Prices";
								while(tr.Read())
								{
									if(tr.NodeType == XmlNodeType.Element)
									{
										att = tr.GetAttribute("Value");
										if(att != null && att.Length > 0)
											localPrices.Add(Convert.ToDouble(att, culture));
									}
									if(tr.NodeType == XmlNodeType.EndElement && tr.Name == attr)
										break;
								}
								prices = (double[])localPrices.ToArray(typeof(double));
							}
						}
						else if(tr.Name == "XYSeries")
						{
							// The base stops on the nested element's own end tag, which must not
							// end this loop.
							base.Deserialize(tr, culture);
							continue;
						}
					}

					// The loop stops at this element's end tag, leaving the reader positioned for
					// the caller.
					if(tr.NodeType == XmlNodeType.EndElement && tr.Name == "XYSeries")
						break;
				}
			}
		}
		#endregion

		#region Helper methods for XDate and XValue series

		#region Static fields

		/// <summary>
		/// Specifies the index for an undefined uninitialized variable.
		/// </summary>
		protected const int UndefinedIndex = -1;

		/// <summary>
		/// 864000000000 ticks is one day: 86,400 seconds times 10,000,000 ticks per second. The
		/// DefaultValue attributes give the same day as "1.00:00:00", so the field defaults and the
		/// designer defaults agree and a day-long period or step is not written to designer code.
		/// </summary>
		private static TimeSpan defaultTimeSpan = new TimeSpan(864000000000);
		private static DateTime defaultFirstDate = TextValueConverters.ConvertToDateTime("1,1,1");
		/// <summary>
		/// Specifies name of xDate data.
		/// </summary>
		protected const string xDate = "XDate";
		/// <summary>
		/// Specifies name of xValue data.
		/// </summary>
		protected const string xValue = "XValue";
		/// <summary>
		/// Specifies name of price (common) data.
		/// </summary>
		protected const string price = "Price";
		/// <summary>
		/// Specifies name of startDate data.
		/// </summary>
		protected const string startDate = "StartDate";
		/// <summary>
		/// Specifies name of endDate data.
		/// </summary>
		protected const string endDate = "EndDate";
		/// <summary>
		/// Specifies name of startValue data.
		/// </summary>
		protected const string startValue = "StartValue";
		/// <summary>
		/// Specifies name of endValue data.
		/// </summary>
		protected const string endValue = "EndValue";
		#endregion

		#region Private and protected fields

		/// <summary>
		/// Default ticks settings.
		/// </summary>
		protected TickSettings defaultTick;
		/// <summary>
		/// Dates of x axis data.
		/// </summary>
		protected System.DateTime[] xDates;
		/// <summary>
		/// Values of x axis data.
		/// </summary>
		protected double[] xValues;
		/// <summary>
		/// Prices.
		/// </summary>
		protected double[] prices;

		/// <summary>
		/// Length of a real time period. All labels are displayed after this period.
		/// </summary>
		protected TimeSpan timePeriod = defaultTimeSpan;
		/// <summary>
		/// A real number period between labels.
		/// </summary>
		protected double doublePeriod = 1.0;
		/// <summary>
		/// Labels type on the X axis.
		/// </summary>
		protected XLabelsType xLabelsType;

		/// <summary>
		/// The date the chart drawing begins from.
		/// </summary>
		protected DateTime firstDate = defaultFirstDate;
		/// <summary>
		/// The real number the chart drawing begins from.
		/// </summary>
		protected double firstDouble;

		/// <summary>
		/// Real interval between data points.
		/// </summary>
		protected double doubleStep;
		/// <summary>
		/// Date interval between data points.
		/// </summary>
		protected TimeSpan dateStep = defaultTimeSpan;
		#endregion
		#endregion
	}
}
