/*
 * Turns the price series held by the base class into Kagi segments and draws them on a Cartesian
 * chart area. Calculate walks the prices, extends the current segment while the price keeps its
 * direction, and starts a new KagiDataPoint when an opposing move reaches ReversalAmount. Draw
 * uses GetXRangeParams to find the visible index range, then draws each segment as a vertical line
 * at evenly stepped x positions, joined by horizontal connectors. The thin or thick style comes
 * from a direction flag that is passed from segment to segment. Selection is held as an index into
 * the data points, and the properties are written to and read from XML.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Collections.Specialized;
using System.Collections;
using System.Xml.Serialization;
using System.Xml;
using System.Globalization;
using System.Windows.Forms.Design;

namespace EvneRen.Controls
{
	/// <summary>
	/// Represents a Kagi chart series.
	/// </summary>
	[ToolboxBitmap(typeof(KagiSeries), "KagiSeries.png")]
	[ToolboxItem(false)]
	public class KagiSeries : XIndependentSeries
	{
		//must be here to show full collection editor from within property grid
		private EvneRen.Collections.KagiDataPointCollection m_dataPoints;
		
		/// <summary>
		/// Indicates the Begin Price field name
		/// </summary>
		protected const string beginPrice = "BeginPrice";
		/// <summary>
		/// Indicates the EndPrice field name.
		/// </summary>
		protected const string endPrice = "EndPrice";

		// XML names of the series element, its type attribute, the nested XIndependentSeries
		// element and the Kagi properties.
		private const string XML_SERIES = "KagiSeries";
		private const string XML_TYPE = "type";
		private const string XMLSeries = "XYSeries";
		private const string XMLPropDoubleReversalAmount = "ReversalAmount";
		private const string XMLPropThickLineStyle = "ThickLineStyle";
		private const string XMLPropThinLineStyle = "ThinLineStyle";
		private const string XMLPropSelectedThinLineStyle = "SelectedThinLineStyle";
		private const string XMLPropSelectedThickLineStyle = "SelectedThickLineStyle";

		/// <summary>
		/// Each init string is used twice: once to build a static default LineStyle and once in the
		/// DefaultValue attribute of its property. The thick styles have width 2, the thin ones
		/// width 1, and the selected variants are red instead of black.
		/// </summary>
		private const string s_init_string_thick_line_style = "<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='2'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>";
		private const string s_init_string_thin_line_style = "<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>";
		private const string s_init_string_selected_thin_line_style = "<InitString><item Name='Color' Value='Red'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>";
		private const string s_init_string_selected_thick_line_style = "<InitString><item Name='Color' Value='Red'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='2'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>";

		/// <summary>
		/// Minimum absolute move against the current direction that makes Calculate close a segment
		/// and open a new one. The comparison is &gt;=, so with a value of 2 a drop of exactly 2
		/// reverses.
		/// </summary>
		private double doubleReversalAmount;
		private LineStyle m_thickLineStyle;
		private LineStyle m_thinLineStyle;
		private LineStyle m_selectedThinLineStyle;
		private LineStyle m_selectedThickLineStyle;
		/// <summary>
		/// Set by Calculate from the sign of the first nonzero price move. Draw uses it as the
		/// starting direction, so the first segment is thin when prices first fell.
		/// </summary>
		private bool m_firstDown;

		/// <summary>
		/// Index into m_dataPoints of the selected point, or -1 for none. The index can outlive
		/// changes to the collection, which is why ClearSelection checks it against Count.
		/// </summary>
		private int m_selectedDataPoint;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public KagiSeries() 
		{
			doubleReversalAmount = 1;
			// Each series starts from a Clone of the static defaults rather than holding the
			// shared instances.
			m_thickLineStyle = (LineStyle) s_default_thick_line_style.Clone();
			m_thinLineStyle = (LineStyle) s_default_thin_line_style.Clone();
			m_selectedThinLineStyle = (LineStyle) s_default_selected_thin_line_style.Clone();
			m_selectedThickLineStyle = (LineStyle) s_default_selected_thick_line_style.Clone();
			m_selectedDataPoint = -1;
			m_dataPoints = new EvneRen.Collections.KagiDataPointCollection();
			// The x position of point n is firstDate + n * dateStep on a date axis, or firstDouble
			// + n * doubleStep on a numeric one. With these values, point 3 sits 36 hours after
			// firstDate, or at 2.5.
			firstDate = DateTime.Now - new TimeSpan(9,0,0,0);
			firstDouble = 1;
			// doublePeriod and timePeriod set the spacing of the evenly spaced x labels in
			// DrawKagiXLabel. doubleStep and dateStep set the spacing of the points themselves.
			doublePeriod = 0.5;
			timePeriod = new TimeSpan(12,0,0);
			doubleStep = 0.5;
			dateStep = new TimeSpan(12,0,0);
			// When ChartControl.DetectDebugMode is true, edits to the thin style raise this
			// series' PropertyChanged through OnChildPropertyChanged.
			if(ChartControl.DetectDebugMode())
			{
				m_thinLineStyle.PropertyChanged += new EventHandler(OnChildPropertyChanged);
			}
			// Each insert, removal or clear reported by the collection is forwarded as
			// OnPropertyChanged.
			m_dataPoints.ItemInserted +=new EvneRen.Collections.KagiDataPointCollection.CollectionChangeHandler(OnDataPointCollectionInserted);
			m_dataPoints.ItemRemoved += new EvneRen.Collections.KagiDataPointCollection.CollectionChangeHandler(OnDataPointCollectionRemoved);
			m_dataPoints.collectionCleared +=new EvneRen.Collections.KagiDataPointCollection.CollectionClearHandler(OnDataPointCollectionCleared);
		}

		#region XIndependentSeries Members

		/// <summary>
		/// Gets or sets the reversal amount.
		/// </summary>
		[Category("Calculation")]
		[Description("Indicated the reversal value the price should change to for a new column to appear on the chart."), DefaultValue(1d)]
		public double ReversalAmount
		{
			get {return doubleReversalAmount;}
			// The value is not checked. Calculate only looks at nonzero moves, so with a zero or
			// negative amount every opposing move starts a new segment.
			set {doubleReversalAmount = value;}
		}

		/// <summary>
		/// Gets or sets the thick line style.
		/// </summary>
		[Category("Appearance"), DefaultValue(typeof(DefaultLineStyle), s_init_string_thick_line_style), Description("Indicated the 'thick' line style.")]
		public LineStyle ThickLineStyle
		{
			get{return m_thickLineStyle;}
			set {m_thickLineStyle = value;}
		}
		/// <summary>
		/// Gets or sets the thin line style.
		/// </summary>
		[Category("Appearance"), DefaultValue(typeof(DefaultLineStyle), s_init_string_thin_line_style), Description("Indicated the 'thin' line style.")]
		public LineStyle ThinLineStyle
		{
			get{return m_thinLineStyle;}
			set	
			{
				// The handler is detached from the outgoing style before the field changes and
				// attached to the incoming one, so only the current style raises redraws. The null
				// checks allow assigning null.
				if(ChartControl.DetectDebugMode() && m_thinLineStyle != null)
				{
					m_thinLineStyle.PropertyChanged -= new EventHandler(OnChildPropertyChanged);
				}
				m_thinLineStyle = value;
				if(ChartControl.DetectDebugMode() && m_thinLineStyle != null)
				{
					m_thinLineStyle.PropertyChanged += new EventHandler(OnChildPropertyChanged);
				}
			}
		}
		/// <summary>
		/// Gets or sets the selected thin line style.
		/// </summary>
		[Category("Appearance"), DefaultValue(typeof(DefaultLineStyle), s_init_string_selected_thin_line_style), Description("Indicated the selected thin line style.")]
		public LineStyle SelectedThinLineStyle
		{
			get{return m_selectedThinLineStyle;}
			set {
				// Same detach and attach pattern as ThinLineStyle, for the style of selected thin
				// segments.
				if(ChartControl.DetectDebugMode() && m_selectedThinLineStyle != null)
				{
					m_selectedThinLineStyle.PropertyChanged -= new EventHandler(OnChildPropertyChanged);
				}
				m_selectedThinLineStyle = value;
				if(ChartControl.DetectDebugMode() && m_selectedThinLineStyle != null)
				{
					m_selectedThinLineStyle.PropertyChanged += new EventHandler(OnChildPropertyChanged);
				}
			}
		}
		/// <summary>
		/// Gets or sets the selected thick line style.
		/// </summary>
		[Category("Appearance"), DefaultValue(typeof(DefaultLineStyle), s_init_string_selected_thick_line_style), Description("Indicated the selected thick line style.")]
		public LineStyle SelectedThickLineStyle
		{
			get{return m_selectedThickLineStyle;}
			set 
			{
				// Same detach and attach pattern as ThinLineStyle, for the style of selected thick
				// segments.
				if(ChartControl.DetectDebugMode() && m_selectedThickLineStyle != null)
				{
					m_selectedThickLineStyle.PropertyChanged -= new EventHandler(OnChildPropertyChanged);
				}
				m_selectedThickLineStyle = value;
				if(ChartControl.DetectDebugMode() && m_selectedThickLineStyle != null)
				{
					m_selectedThickLineStyle.PropertyChanged += new EventHandler(OnChildPropertyChanged);
				}
			}
		}

		/// <summary>
		/// Gets the collection of data points.
		/// </summary>
		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public EvneRen.Collections.KagiDataPointCollection DataPoints
		{
			get{return m_dataPoints;}
		}

		#endregion

		/// <summary>
		/// Returns null when there are no points. Otherwise it takes the base steps and replaces
		/// element 1 with a step whose ValueStep is the smallest segment height |BeginPrice -
		/// EndPrice|. Heights of 4, 1.5 and 3 give 1.5.
		/// </summary>
		internal override AxisStep[] GetMinimumStep()
		{
			AxisStep[] xStepData = null;
			if(m_dataPoints.Count == 0 )
				return xStepData;
			xStepData = base.GetMinimumStep();
			AxisStep xam = new AxisStep(new TimeSpan(),0);
			double min = Math.Abs(m_dataPoints[0].BeginPrice - m_dataPoints[0].EndPrice);
			double temp;
			foreach(KagiDataPoint dp in m_dataPoints)
			{
				temp = Math.Abs(dp.BeginPrice - dp.EndPrice);
				if(temp < min)
					min = temp;
			}
			xam.ValueStep = min;
			xStepData[1] = xam;
			return xStepData;
		}

		/// <summary>
		/// Clears all data points.
		/// </summary>
		public override void Clear() 
		{
			// After the points are emptied, the owning chart area, if it is a CartesianChartArea,
			// recomputes its scale steps and resets its scale when it autoscales.
			m_dataPoints.Clear();
			CartesianChartArea cartesianChartArea = parent as CartesianChartArea;
			if(cartesianChartArea != null)
			{
				cartesianChartArea.UpdateScaleSteps();
				if(cartesianChartArea.AutoScaleMode)
				{
					cartesianChartArea.SetScaleToDefault();
				}
			}
		}
		
		/// <summary>
		/// Gets the underlying array for the specified series Returns the data array.
		/// </summary>
		/// <param name="seriesName">The name of the series.</param>		
		public override Array GetData(string seriesName) 
		{
			// Any non-null array from the base takes precedence. Only a null from the base makes
			// this method build an object array of boxed values for one field, one entry per
			// point. For example, "EndPrice" with three points gives three boxed doubles. An
			// unrecognized name leaves res false, so null is returned.
			Array arr = base.GetData(seriesName);
			if(arr != null)
				return arr;
			if(m_dataPoints == null || m_dataPoints.Count == 0)
				return null;
			bool res = false;
			int count = m_dataPoints.Count;
			object[] obj=new object[count]; 
			for(int i=0;i<count;i++)
			{
				KagiDataPoint dataPoint = m_dataPoints[i];
				switch (seriesName) 
				{
					case startDate:
						obj[i] = dataPoint.StartDate;
						res = true;
						break;
					case endDate:
						obj[i] = dataPoint.EndDate;
						res = true;
						break;
					case startValue:
						obj[i] = dataPoint.StartValue;
						res = true;
						break;
					case endValue:
						obj[i] = dataPoint.EndValue;
						res = true;
						break;
					case beginPrice:
						obj[i] = dataPoint.BeginPrice;
						res = true;
						break;
					case endPrice:
						obj[i] = dataPoint.EndPrice;
						res = true;
						break;
					default:
						continue;
				}
			}
			if(res)
				arr = obj;
			return arr;
		}

		/// <summary>
		/// The bound check guards against a selection index left over from an earlier collection.
		/// supressRedraw lets selection methods clear the old selection and raise a single
		/// notification themselves.
		/// </summary>
		internal override void ClearSelection(bool supressRedraw)
		{
			if(m_selectedDataPoint != -1)
			{
				if(m_selectedDataPoint < m_dataPoints.Count)
					m_dataPoints[m_selectedDataPoint].SetSelected(false);
				m_selectedDataPoint = -1;
				if(!supressRedraw)
					OnPropertyChanged();
			}
		}

		/// <summary>
		/// Builds a probe point from the key/value pairs and selects the first stored point whose
		/// start and end match the probe. It matches on values when sorting is by value and on
		/// dates otherwise. OnPropertyChanged runs even when nothing matched, so the cleared
		/// selection is still redrawn.
		/// </summary>
		internal override void SelectDataPoint(Series.DataPointPair[] pointData)
		{
			if(pointData == null) return;

			ClearSelection(true);
			KagiDataPoint dp = GetDataPoint(pointData);
			
			if (dp != null) 
			{
				SortingMode sf = SortingMode.SortByValue;
				GetSortingMode(out sf);
				int count = m_dataPoints.Count;
				int indx = -1;
				for(int i=0;i<count; i++)
				{
					KagiDataPoint tempDp = m_dataPoints[i];
					if(sf == SortingMode.SortByValue)
					{
						// A difference smaller than double.Epsilon can only be zero, so this test
						// is an exact match on both values.
						if(Math.Abs(tempDp.StartValue - dp.StartValue)<double.Epsilon && Math.Abs(tempDp.EndValue - dp.EndValue)<double.Epsilon)
						{
							indx = i;
							break;
						}
					}
					else
					{
						if(tempDp.StartDate == dp.StartDate && tempDp.EndDate == dp.EndDate)
						{
							indx = i;
							break;
						}
					}
				}
				if(indx != -1)
				{
					m_dataPoints[indx].SetSelected(true);
					m_selectedDataPoint = indx;
				}
			}
			OnPropertyChanged();
		}

		/// <summary>
		/// Selects the first point whose inclusive start-to-end range contains the given x value
		/// (value sorting) or date (date sorting). Keys that are missing leave 0 or
		/// default(DateTime), which match only a point whose range contains them.
		/// </summary>
		internal override void SelectDataPointBySourceData(Series.DataPointPair[] pointData)
		{
			if(pointData == null) return;

			ClearSelection(true);
			DateTime dateTime = new DateTime();
			double xValue = 0;
			double yValue = 0;
			foreach (Series.DataPointPair hd in pointData)
			{
				if (hd.Key == XIndependentSeries.xValue)
					xValue = (double )hd.Value;
				else if (hd.Key == XIndependentSeries.xDate)
					dateTime = (DateTime )hd.Value;
				else if (hd.Key == XIndependentSeries.price)
					yValue = (double )hd.Value;
			}
			SortingMode sf = SortingMode.SortByValue;
			GetSortingMode(out sf);
			int count = m_dataPoints.Count;
			for(int i=0;i<count; i++)
			{
				KagiDataPoint tempDp = m_dataPoints[i];
				if(sf == SortingMode.SortByValue)
				{
					if( xValue >= tempDp.StartValue && xValue <= tempDp.EndValue)
					{
						m_dataPoints[i].SetSelected(true);
						m_selectedDataPoint = i;
						break;
					}
				}
				else
				{
					if(dateTime >= tempDp.StartDate && dateTime <= tempDp.EndDate)
					{
						m_dataPoints[i].SetSelected(true);
						m_selectedDataPoint = i;
						break;
					}
				}
			}
			OnPropertyChanged();
		}

		/// <summary>
		/// These names are the field keys accepted by GetData and read by GetDataPoint.
		/// </summary>
		internal override string[] GetDataPointPropNames()
		{
			return new string[]{startDate, endDate, startValue, endValue, beginPrice, endPrice};
		}

		/// <summary>
		/// Draws the series.
		/// </summary>
		/// <param name="paintManager">Paint manager.</param>
		public override void Draw(EvneRen.Common.PaintManager paintManager) 
		{
			if(m_dataPoints.Count == 0 )
				return;
			// Both label objects are shared across the per-point calls below, which set their
			// properties as they go.
			TimestampedValue currentDateLabel = new TimestampedValue();
			TimestampedValue nextDateLabel = new TimestampedValue();
			// DrawKagiSeriesLinePoint changes this flag by ref when a segment breaks the previous
			// extreme, so the thin or thick state carries from one point to the next.
			bool down = m_firstDown;
			int startIndex;
			int endIndex;
			// A -1 from GetXRangeParams means no point position falls within the axis, so nothing
			// is drawn.
			GetXRangeParams(GetNextIndex(), m_dataPoints, out startIndex, out endIndex);
			if(startIndex == -1 || endIndex == -1)
				return;
			// Here "selected" means inside the visible index range, not user selection. Lines and
			// ticks are drawn only for points in [startIndex, endIndex]. Points outside the range
			// are still visited so that x positions and the direction flag keep advancing.
			bool selected = (startIndex == 0)? true: false;
			DrawKagiSeriesLinePoint(m_dataPoints[0], null, currentDateLabel, paintManager, true, ref down, selected);
			bool isDoingForFirstPoint = false;
			// Calculate stores StartValue -1 or StartDate DateTime.MinValue when it had no x
			// values or dates. In that case no x labels are drawn.
			if( (GetNextIndex().AxisScale == AxisScale.Numeric && m_dataPoints[0].StartValue == -1) 
				|| (GetNextIndex().AxisScale == AxisScale.DateTime && m_dataPoints[0].StartDate == DateTime.MinValue)
				)
				isDoingForFirstPoint = true;
			if(!isDoingForFirstPoint)
				DrawKagiXLabel(currentDateLabel, nextDateLabel, m_dataPoints[0],true, paintManager, selected);
			for(int i=1; i<m_dataPoints.Count; i++)
			{
				// For example, with startIndex 2 and endIndex 5, points 2 to 5 are drawn. The
				// other points only advance the shared state.
				selected = (i >= startIndex && (i <= endIndex))? true: false;
				DrawKagiSeriesLinePoint(m_dataPoints[i], m_dataPoints[i-1], currentDateLabel, paintManager, false, ref down, selected);
				if(!isDoingForFirstPoint)
					DrawKagiXLabel(currentDateLabel, nextDateLabel, m_dataPoints[i],false, paintManager, selected);
			}
		}

		/// <summary>
		/// Null values are skipped and unknown keys are ignored. A value of the wrong type for its
		/// key throws InvalidCastException at the cast.
		/// </summary>
		private KagiDataPoint GetDataPoint(Series.DataPointPair[] hdta)
		{
			if(hdta == null) return null;
			KagiDataPoint dp = new KagiDataPoint();
			
			foreach (Series.DataPointPair hd in hdta) 
			{
				if(hd.Value != null) 
				{
					if(hd.Key == KagiSeries.startDate)
						dp.StartDate = (DateTime)hd.Value;
					else if(hd.Key == KagiSeries.endDate)
						dp.EndDate = (DateTime) hd.Value;
					if(hd.Key == KagiSeries.startValue)
						dp.StartValue = (double) hd.Value;
					else if(hd.Key == KagiSeries.endValue)
						dp.EndValue = (double) hd.Value;
					else if(hd.Key == KagiSeries.beginPrice)
						dp.BeginPrice = (double) hd.Value;
					else if(hd.Key == KagiSeries.endPrice)
						dp.EndPrice = (double) hd.Value;
				}
			}
			return dp;
		}

		/// <summary>
		/// Draws one segment. It draws a horizontal connector at the segment's BeginPrice from the
		/// previous x position, then the vertical from BeginPrice to EndPrice at this point's x.
		/// The vertical is split where the segment crosses the previous segment's extreme.
		/// </summary>
		private void DrawKagiSeriesLinePoint(KagiDataPoint currentDp, KagiDataPoint prevDp, TimestampedValue currentDateLabel, EvneRen.Common.PaintManager paintManager, bool firstPoint, ref bool down, bool selected)
		{
			int prevDateVal = 0;
			int currentDateVal;
			Axis xAxis = GetNextIndex();
			Axis yAxis = GetValidDataNames();
			if(firstPoint)
			{
				currentDateLabel.Timestamp = firstDate;
				currentDateLabel.Weight = firstDouble;
			}
			else
			{
				// The previous x is read before the label advances, because the label still holds
				// the previous point's position at this moment.
				if(xAxis.AxisScale == AxisScale.DateTime)
					prevDateVal = xAxis.CoordinateConverter.FromDateToScreen(currentDateLabel.Timestamp);
				else
					prevDateVal = xAxis.CoordinateConverter.FromDoubleToScreen(currentDateLabel.Weight);
				// Both the date and the numeric position advance on every call, whatever the axis
				// scale, so either can be used later.
				currentDateLabel.Timestamp  = currentDateLabel.Timestamp + dateStep;
				currentDateLabel.Weight = currentDateLabel.Weight + doubleStep;
			}
			if(xAxis.AxisScale == AxisScale.DateTime)
				currentDateVal =  xAxis.CoordinateConverter.FromDateToScreen(currentDateLabel.Timestamp);
			else
				currentDateVal =  xAxis.CoordinateConverter.FromDoubleToScreen(currentDateLabel.Weight);
			int iup = yAxis.CoordinateConverter.FromDoubleToScreen(currentDp.BeginPrice);
			int idown = yAxis.CoordinateConverter.FromDoubleToScreen(currentDp.EndPrice);
			PointF p1 = new PointF(currentDateVal, iup);
			PointF p2 = new PointF(currentDateVal, idown);
			PointF p;
			if(!firstPoint)
			{
				// The connector always uses the unselected style for the current direction.
				PointF prevPoint = new PointF(prevDateVal, iup);
				if(selected)
					DrawLineForKagiSeries(prevPoint, p1, down, paintManager, false);
			}
			if (currentDp.BeginPrice > currentDp.EndPrice) 
			{
				if(prevDp != null)
				{
					double prevMinPrice = (prevDp.BeginPrice > prevDp.EndPrice)? prevDp.EndPrice: prevDp.BeginPrice;
					// Falling segment. If the previous direction was up and this segment drops
					// below the previous low, the vertical is split at the previous BeginPrice.
					// For example, previous 10→14 and current 14→9: the part from 14 to 10 is
					// drawn thick, then the direction flips to down and the part from 10 to 9 is
					// drawn thin.
					if(!down && currentDp.EndPrice < prevMinPrice)
					{
						p = new PointF(currentDateVal, yAxis.CoordinateConverter.FromDoubleToScreen(prevDp.BeginPrice));
						if(selected)
							DrawLineForKagiSeries(p1, p, down, paintManager, currentDp.GetSelected());
						down = true;
						if(selected)
							DrawLineForKagiSeries(p, p2, down, paintManager, currentDp.GetSelected());
					}
					else
					{
						if(selected)
							DrawLineForKagiSeries(p1, p2, down, paintManager, currentDp.GetSelected());
					}
				}
				else
				{
					if(selected)
						DrawLineForKagiSeries(p1, p2, down, paintManager, currentDp.GetSelected());
				}
			} 
			else 
			{
				if(prevDp != null)
				{
					double prevMaxPrice = (prevDp.BeginPrice < prevDp.EndPrice)? prevDp.EndPrice: prevDp.BeginPrice;
					// Rising mirror of the falling case. For example, previous 10→6 (down) and
					// current 6→12 is split at 10: the part from 6 to 10 is drawn thin, then the
					// direction flips and the part from 10 to 12 is drawn thick.
					if(down && currentDp.EndPrice > prevMaxPrice)
					{
						p = new PointF(currentDateVal, yAxis.CoordinateConverter.FromDoubleToScreen(prevDp.BeginPrice));
						if(selected)
							DrawLineForKagiSeries(p1, p, down, paintManager, currentDp.GetSelected());
						down = false;
						if(selected)
							DrawLineForKagiSeries(p, p2, down, paintManager, currentDp.GetSelected());
					}
					else
					{
						if(selected)
							DrawLineForKagiSeries(p1, p2, down, paintManager, currentDp.GetSelected());
					}
				}
				else
				{
					if(selected)
						DrawLineForKagiSeries(p1, p2, down, paintManager, currentDp.GetSelected());
				}
			}
		}

		/// <summary>
		/// Walks the same evenly stepped x positions that Draw uses and converts each one to screen
		/// coordinates. startIndex is the first position at or after the axis minimum, moved back
		/// by one so the connector from the earlier point shows. endIndex is the first position
		/// past the maximum, or else the last index. Both stay -1 when nothing is visible.
		/// </summary>
		private void GetXRangeParams(Axis xAxis, EvneRen.Collections.KagiDataPointCollection collection, out int startIndex, out int endIndex)
		{
			//axises should be already calculated
			startIndex = -1;
			endIndex = -1;
			if(collection.Count == 0 || xAxis == null)
				return;
			AxisScale axisScale = xAxis.AxisScale;
			int minVal;
			int maxVal;
			int count = collection.Count;
			double val = 0;
			int temp = 0;
			if(axisScale == AxisScale.Numeric)
			{
				minVal = xAxis.CoordinateConverter.FromDoubleToScreen(xAxis.NumericScale.MinValue);
				maxVal = xAxis.CoordinateConverter.FromDoubleToScreen(xAxis.NumericScale.MaxValue);
				count = collection.Count;
				val = firstDouble;
				for(int i = 0; i < count; i++)
				{
					temp = xAxis.CoordinateConverter.FromDoubleToScreen(val);
					if(temp >= minVal && startIndex == -1)
					{
						// The walk jumped from below the minimum to beyond the maximum in one
						// step. The visible window then lies between points i-1 and i, so both are
						// drawn. When this happens at i == 0, every point is past the maximum and
						// nothing is visible.
						if(temp > maxVal)
						{
							if(i == 0)
							{
								return;
							}
							startIndex = i - 1;
							endIndex = i;
							break;
						}
						else
						{
							if(i > 0)
								startIndex = i - 1;
							else
								startIndex = i;
						}
					}
					if(temp > maxVal && endIndex == -1)
					{
						endIndex = i;
					}
					if(endIndex != -1 && startIndex != -1)
						break;
					val += doubleStep;
				}
				// No position passed the maximum, so everything from startIndex to the last point
				// is visible. For example, with 10 points and the minimum at index 3's position,
				// the range is 2 to 9.
				if(startIndex != -1 && endIndex == -1)
				{
					endIndex = count - 1;
				}
				// No position reached the minimum, so both indices remain -1.
				if(startIndex == -1 && endIndex == -1)
				{
					return;
				}
			}
			else
			{
				// Date-scale mirror of the numeric walk, stepping from firstDate by dateStep.
				minVal = xAxis.CoordinateConverter.FromDateToScreen(xAxis.DateTimeScale.MinDate);
				maxVal = xAxis.CoordinateConverter.FromDateToScreen(xAxis.DateTimeScale.MaxDate);
				count = collection.Count;
				DateTime dateVal = firstDate;
				int tempDate = 0;
				for(int i = 0; i < count; i++)
				{
					tempDate = xAxis.CoordinateConverter.FromDateToScreen(dateVal);
					if(tempDate >= minVal && startIndex == -1)
					{
						if(tempDate > maxVal)
						{
							if(i == 0)
							{
								return;
							}
							startIndex = i - 1;
							endIndex = i;
							break;
						}
						else
						{
							if(i > 0)
								startIndex = i - 1;
							else
								startIndex = i;
						}
					}
					if(tempDate > maxVal && endIndex == -1)
					{
						endIndex = i;
					}
					if(endIndex != -1 && startIndex != -1)
						break;
					dateVal += dateStep;
				}
				if(startIndex != -1 && endIndex == -1)
				{
					endIndex = count - 1;
				}
				if(startIndex == -1 && endIndex == -1)
				{
					return;
				}
			}
		}

		private void DrawLineForKagiSeries(PointF p1, PointF p2, bool down, EvneRen.Common.PaintManager paintManager, bool selected)
		{
			// A downward direction draws with the thin styles and an upward one with the thick
			// styles. The selected flag picks the red variant of each.
			if(down)
				paintManager.DrawLine(p1, p2, (selected ? this.m_selectedThinLineStyle: this.m_thinLineStyle), null);
			else
				paintManager.DrawLine(p1, p2, (selected ? this.m_selectedThickLineStyle: this.m_thickLineStyle), null);
		}

		/// <summary>
		/// Draws the x label for one point. With AtSignificantPoints, every point gets a tick whose
		/// text is its EndDate or EndValue. Otherwise, nextLabel starts at the first point's start,
		/// and a point gets one tick when nextLabel falls inside its range. nextLabel then moves on
		/// by whole periods until it leaves the range. For a range of 0 to 2 with a period of 0.5,
		/// one tick is drawn and nextLabel ends at 2.5.
		/// </summary>
		private void DrawKagiXLabel(TimestampedValue currentLabel, TimestampedValue nextLabel, KagiDataPoint dp, bool isFirst, EvneRen.Common.PaintManager paintManager, bool isSelected)
		{
			TickMarker tick = new TickMarker();
			tick.Settings = defaultTick;
			if(XLabelsType != XLabelsType.AtSignificantPoints)
			{
				if(isFirst)
				{
					if(GetNextIndex().AxisScale == AxisScale.DateTime)
						nextLabel.Timestamp = dp.StartDate;
					else
						nextLabel.Weight = dp.StartValue;
				}
			}
			else
			{
				if(GetNextIndex().AxisScale == AxisScale.DateTime)
					tick.DateValue = dp.EndDate;
				else
					tick.NumericValue = dp.EndValue;
			}
			if(XLabelsType == XLabelsType.AtSignificantPoints)
				DrawTicks(tick, currentLabel, paintManager, isSelected);
			else 
			{
				if(CheckDate(dp, nextLabel))
				{
					// Both values are set so that FormatValue in DrawTicks finds the one that
					// matches the axis scale.
					tick.DateValue = nextLabel.Timestamp;
					tick.NumericValue = nextLabel.Weight;
					DrawTicks(tick, currentLabel, paintManager, isSelected);
					while(CheckDate(dp, nextLabel))
					{
						if(GetNextIndex().AxisScale == AxisScale.DateTime)
							nextLabel.Timestamp +=timePeriod;
						else
							nextLabel.Weight +=doublePeriod;
					}
				}
			}
		}
		
		/// <summary>
		/// Points outside the visible range get no tick. The label text is formatted from the
		/// tick's value before the tick is moved to the evenly spaced slot in xTickLabel. The text
		/// therefore shows the data value while the tick sits at the point's drawn position.
		/// </summary>
		private void DrawTicks(TickMarker tick, TimestampedValue xTickLabel, EvneRen.Common.PaintManager paintManager, bool selected)
		{
			if(!selected)
				return;
			tick.ParentAxis = GetNextIndex();
			tick.Settings.Label.Text = tick.FormatValue();
			if(GetNextIndex().AxisScale == AxisScale.DateTime)
			{
				tick.DateValue = xTickLabel.Timestamp;
			}
			else
			{
				tick.NumericValue = xTickLabel.Weight;
			}
			// paintManager must be a GraphicsPaintManager and parent a CartesianChartArea here.
			// The clip is limited to the plot area's width but spans the full height of the parent
			// control, so labels below the plot still show. The previous clip is restored after
			// drawing.
			Graphics gr= ((paintManager as GraphicsPaintManager).GetGraphics());
			Region clip = gr.Clip;
			Rectangle rect = parent.Parent.ClientRectangle;
			Rectangle rc = ResourceImages.ToRectangle((parent as CartesianChartArea).GetPlotArea());
			gr.Clip = new Region(new Rectangle(rc.Left, rect.Top, rc.Width, rect.Height));
			tick.Draw(paintManager);
			gr.Clip = clip;
		}
		
		/// <summary>
		/// Both ends of the range are inclusive, so a label exactly on a segment's end still counts
		/// as inside it.
		/// </summary>
		private bool CheckDate(XIndependentDataPoint kagiDataPoint, TimestampedValue xTickLabel)
		{
			bool result = false;
			if(GetNextIndex().AxisScale == AxisScale.DateTime)
				result = (xTickLabel.Timestamp >= kagiDataPoint.StartDate && xTickLabel.Timestamp <= kagiDataPoint.EndDate);
			else
				result = (xTickLabel.Weight >= kagiDataPoint.StartValue && xTickLabel.Weight <= kagiDataPoint.EndValue);
			return result;
		}

		/// <summary>
		/// Calculates all data points.
		/// </summary>
		public override void Calculate() 
		{
			// base.Calculate runs before prices, xValues and xDates are read. Fewer than two
			// prices leave the collection empty. For example, prices 10, 12, 11, 14, 12, 9 with a
			// ReversalAmount of 2 give two segments, 10→14 and 14→9: the dip to 11 is ignored, and
			// the drop from 14 to 12 reverses.
			base.Calculate();
			m_dataPoints.Clear();
			if(prices.Length < 2)
				return;
			bool isUp = false;
			KagiDataPoint kagiDataPoint = null;
			double price = prices[0];
			double temp = 0;
			for(int i = 1; i < prices.Length; i++)
			{
				temp = prices[i] - price;
				// Unchanged prices are skipped. If every price is equal, no point is ever created.
				if(Math.Abs(temp) > 0)
				{
					if(m_dataPoints.Count == 0)
					{
						kagiDataPoint = new KagiDataPoint();
						if(temp > 0)
						{
							isUp = true;
							m_firstDown = false;
						}
						else
						{
							isUp = false;
							m_firstDown = true;
						}
						kagiDataPoint.BeginPrice = price;
						price = price + temp;
						// The first point takes its start from x index 0, even when the first move
						// happened later.
						if(xValues != null)
							kagiDataPoint.StartValue = xValues[0];
						else
							kagiDataPoint.StartValue = -1;
						if(xDates != null)
							kagiDataPoint.StartDate = xDates[0];
						else
							kagiDataPoint.StartDate = DateTime.MinValue;
						m_dataPoints.Add(kagiDataPoint);
					}
					else
					{
						// price tracks the extreme reached in the current direction. An opposing
						// move smaller than the reversal amount leaves price unchanged, so later
						// moves are measured from the extreme.
						if(isUp)
						{
							if(temp > 0)
							{
								price = price + temp;
							}
							else
							{
								if(Math.Abs(temp) >= doubleReversalAmount)
								{
									// A reversal closes the current point at index i, with
									// EndPrice at the extreme. It then opens a new point at index
									// i that begins at that same extreme, so consecutive segments
									// share a price.
									UpdateDataPoint(kagiDataPoint, i, false);
									kagiDataPoint.EndPrice = price;
									isUp = false;
									kagiDataPoint = new KagiDataPoint();
									kagiDataPoint.BeginPrice = price;
									price = price + temp;
									UpdateDataPoint(kagiDataPoint, i, true);
									m_dataPoints.Add(kagiDataPoint);
								}
							}
						}
						else
						{
							if(temp < 0)
							{
								price = price + temp;
							}
							else
							{
								if(Math.Abs(temp) >= doubleReversalAmount)
								{
									UpdateDataPoint(kagiDataPoint, i, false);
									kagiDataPoint.EndPrice = price;
									isUp = true;
									kagiDataPoint = new KagiDataPoint();
									kagiDataPoint.BeginPrice = price;
									price = price + temp;
									UpdateDataPoint(kagiDataPoint, i, true);
									m_dataPoints.Add(kagiDataPoint);
								}
							}
						}
					}
				}
				// The last price closes whichever point is still open. When no move ever happened,
				// kagiDataPoint is null and nothing is closed.
				if(i == prices.Length - 1 && kagiDataPoint != null)
				{
					UpdateDataPoint(kagiDataPoint, i, false);
					kagiDataPoint.EndPrice = price;
				}
			}
			// As in Clear, the owning chart area refreshes its scale steps and resets its scale
			// when it autoscales.
			CartesianChartArea aArea = parent as CartesianChartArea;
			if(aArea != null)
			{
				aArea.UpdateScaleSteps();
				if(aArea.AutoScaleMode)
				{
					aArea.SetScaleToDefault();
				}
			}
		}

		/// <summary>
		/// Gets the default name for data series.
		/// </summary>
		/// <param name="index">The index of the data series.</param>
		/// <returns>Returns the data series name.</returns>
		internal override string GetDefaultName(int index)
		{
			// For example, index 3 gives "Kagi Series 3".
			return "Kagi Series " + index.ToString();
		}

		private void OnChildPropertyChanged(object sender, System.EventArgs e)
		{
			OnPropertyChanged();
		}
		
		private void OnDataPointCollectionCleared()
		{
			OnPropertyChanged();
		}

		private void OnDataPointCollectionInserted(int index, KagiDataPoint value)
		{
			OnPropertyChanged();
		}

		private void OnDataPointCollectionRemoved(int index, KagiDataPoint value)
		{
			OnPropertyChanged();
		}

		/// <summary>
		/// Serializes the object to the specified XmlTextWriter.
		/// </summary>
		/// <param name="tw">The XmlTextWriter.</param>
		/// <param name="propsDictionary">The properties IDictionary object.</param>
		/// <param name="serializeSelected">if set to <c>true</c> if only selected properties should be serialized.</param>
		/// <param name="culture">The CultureInfo.</param>
		public override void Serialize(System.Xml.XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture) 
		{
			StringCollection strCol = null;
			bool isAllPropsSerializable = false;
			if(propsDictionary != null)
			{
				// The property filter for this series is looked up by its full type name.
				strCol = (StringCollection)propsDictionary[GetType().ToString()];
			}
			// Without selection, a listed type name excludes the whole series. With selection, it
			// includes every property (isAllPropsSerializable). Otherwise each property is written only when its
			// name is listed (selected) or not listed (unselected).
			if(!serializeSelected && strCol != null && strCol.Contains(GetType().ToString()))
				return;
			// With selection on, a dictionary that has no entry for this type writes nothing at
			// all.
			if(serializeSelected && propsDictionary != null && strCol == null)
				return;
			if(serializeSelected && strCol != null && strCol.Contains(GetType().ToString()))
				isAllPropsSerializable = true;
			// The type attribute records the runtime type name.
			tw.WriteStartElement(XML_SERIES);
			tw.WriteAttributeString(XML_TYPE, this.GetType().ToString());
			
			if(propsDictionary == null || strCol == null || isAllPropsSerializable || 
				(serializeSelected && strCol.Contains(XMLPropDoubleReversalAmount)) ||
				(!serializeSelected && !strCol.Contains(XMLPropDoubleReversalAmount)))
			{
				tw.WriteAttributeString(XMLPropDoubleReversalAmount, Convert.ToString(doubleReversalAmount, culture));
			}

			if(propsDictionary == null || strCol == null || isAllPropsSerializable || 
				(serializeSelected && strCol.Contains(XMLPropThickLineStyle)) ||
				(!serializeSelected && !strCol.Contains(XMLPropThickLineStyle)))
			{
				tw.WriteStartElement(XMLPropThickLineStyle);
				ThickLineStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			if(propsDictionary == null || strCol == null || isAllPropsSerializable || 
				(serializeSelected && strCol.Contains(XMLPropThinLineStyle)) ||
				(!serializeSelected && !strCol.Contains(XMLPropThinLineStyle)))
			{
				tw.WriteStartElement(XMLPropThinLineStyle);
				ThinLineStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			if(propsDictionary == null || strCol == null || isAllPropsSerializable || 
				(serializeSelected && strCol.Contains(XMLPropSelectedThinLineStyle)) ||
				(!serializeSelected && !strCol.Contains(XMLPropSelectedThinLineStyle)))
			{
				tw.WriteStartElement(XMLPropSelectedThinLineStyle);
				m_selectedThinLineStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			if(propsDictionary == null || strCol == null || isAllPropsSerializable || 
				(serializeSelected && strCol.Contains(XMLPropSelectedThickLineStyle)) ||
				(!serializeSelected && !strCol.Contains(XMLPropSelectedThickLineStyle)))
			{
				tw.WriteStartElement(XMLPropSelectedThickLineStyle);
				m_selectedThickLineStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			// The base series data is written as the last child, before the KagiSeries element is
			// closed.
			base.Serialize(tw,  propsDictionary, serializeSelected, culture);
			tw.WriteEndElement();
		}

		/// <summary>
		/// Deserializes current object from the XmlTextReader.
		/// </summary>
		/// <param name="tr">The XmlTextReader.</param>
		/// <param name="culture">The CultureInfo.</param>
		public override void Deserialize(System.Xml.XmlTextReader tr, CultureInfo culture)
		{
			// The reader must be positioned on the KagiSeries element. The attribute is read
			// before any child is consumed.
			string value;

			value = tr.GetAttribute(XMLPropDoubleReversalAmount);
			if(value != null)
				doubleReversalAmount = Convert.ToDouble(value ,culture);
			// An empty element has no children, so the styles and base data keep their current
			// values.
			if(tr.IsEmptyElement)
				return;
			// The loop reads forward and dispatches each known child element to its owner. The
			// nested element named XYSeries goes to base.Deserialize. Other nodes are passed over,
			// and the loop stops at the closing KagiSeries tag.
			do 
			{
				tr.Read();
				if(tr.NodeType == XmlNodeType.Element)
				{
					if(tr.Name == XMLPropThickLineStyle)
					{
						ThickLineStyle.Deserialize(tr, culture);
					}
					else if(tr.Name == XMLPropThinLineStyle)
					{
						ThinLineStyle.Deserialize(tr, culture);
					}
					else if(tr.Name == XMLPropSelectedThinLineStyle)
					{
						m_selectedThinLineStyle.Deserialize(tr, culture);
					}
					else if(tr.Name == XMLPropSelectedThickLineStyle)
					{
						m_selectedThickLineStyle.Deserialize(tr, culture);
					}
					else if(tr.Name == XMLSeries)
					{
						base.Deserialize(tr, culture);
					}
				}
				else if(tr.NodeType == XmlNodeType.EndElement && tr.Name == XML_SERIES)
					break;
			} while(true);
		}

		#region Statics
		/// <summary>
		/// Shared default styles built once from the init strings. Constructors clone them instead
		/// of using them directly.
		/// </summary>
		private static LineStyle s_default_thick_line_style = new LineStyle(s_init_string_thick_line_style);
		
		static  private LineStyle s_default_thin_line_style = new LineStyle(s_init_string_thin_line_style);

		static private LineStyle s_default_selected_thick_line_style = new LineStyle(s_init_string_selected_thick_line_style);

		static private LineStyle s_default_selected_thin_line_style = new LineStyle(s_init_string_selected_thin_line_style);
		#endregion
	}
}
