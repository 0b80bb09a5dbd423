using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Xml;
using System.Globalization;
using EvneRen.Common;
using EvneRen.Collections;


namespace EvneRen.Controls
{
	/// <summary>
	/// Represents the broken line that visualizes the dependence of two-dimensional data.  Inherits from the <see cref="Series"/> class.
	/// </summary>
	[ToolboxBitmap(typeof(LineSeries), "LineSeries.png"), ToolboxItem(false)]
	public class LineSeries : XYSeries
	{
		private static LineStyle defaultLineStyle = new LineStyle("<InitString><item Name='Color' Value='Black'/><item Name='Width' Value='1'/><item Name='DashStyle' Value='Solid'/><item Name='DashCap' Value='Flat'/><item Name='LineJoin' Value='Bevel'/></InitString>"); 
		private static ShadowStyle defaultShadowStyle = new ShadowStyle("<InitString><item Name='ShadowType' Value='None'/><item Name='Scale' Value='100'/><item Name='Offset' Value='2,2'/><item Name='Color' Value='White'/></InitString>"); 
		private static Marker defaultMarker = new Marker("<InitString><item Name='BorderStyle'><subitem Name='Color' Value='Black'/><subitem Name='Width' Value='1'/><subitem Name='DashStyle' Value='Solid'/><subitem Name='DashCap' Value='Flat'/><subitem Name='LineJoin' Value='Bevel'/></item><item Name='FillStyle'><subitem Name='FillType' Value='Color'/><subitem Name='BeginColor' Value='Black'/><subitem Name='EndColor' Value='White'/><subitem Name='GradientStyle' Value='DiagonalUp'/><subitem Name='BlendFocus' Value='0'/><subitem Name='ForeColor' Value='White'/><subitem Name='BackColor' Value='Black'/><subitem Name='HatchStyle' Value='LargeGrid'/><subitem Name='ImagePosition' Value='Tile'/></item><item Name='MarkerType' Value='None'/><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'/><subitem Name='Scale' Value='100'/><subitem Name='Offset' Value='2,2'/><subitem Name='Color' Value='White'/></item></InitString>"); 
		private static Marker defaultSelectedMarker = new Marker("<InitString><item Name='BorderStyle'><subitem Name='Color' Value='Black'/><subitem Name='Width' Value='1'/><subitem Name='DashStyle' Value='Solid'/><subitem Name='DashCap' Value='Flat'/><subitem Name='LineJoin' Value='Bevel'/></item><item Name='FillStyle'><subitem Name='FillType' Value='Color'/><subitem Name='BeginColor' Value='Black'/><subitem Name='EndColor' Value='White'/><subitem Name='GradientStyle' Value='DiagonalUp'/><subitem Name='BlendFocus' Value='0'/><subitem Name='ForeColor' Value='White'/><subitem Name='BackColor' Value='Black'/><subitem Name='HatchStyle' Value='LargeGrid'/><subitem Name='ImagePosition' Value='Tile'/></item><item Name='MarkerType' Value='None'/><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'/><subitem Name='Scale' Value='100'/><subitem Name='Offset' Value='2,2'/><subitem Name='Color' Value='White'/></item></InitString>"); 

		private LineStyle lineStyle;
		private Marker marker;
		private LineDataPointCollection dataPoints;
		private ShadowStyle shadowStyle;
		private Marker selectedMarker;
		/// <summary>
		/// -1 means no point is selected; otherwise this is an index into dataPoints.
		/// </summary>
		private int selectedIndex;

		/// <summary>
		/// Initializes a new instance of the <see cref="LineSeries"/> class.
		/// </summary>
		public LineSeries()
		{
			// Each instance takes its own Clone instead of referencing the shared static defaults.
			lineStyle = (LineStyle) defaultLineStyle.Clone();
			marker = (Marker) defaultMarker.Clone();
			shadowStyle = (ShadowStyle) defaultShadowStyle.Clone();
			selectedMarker = (Marker) defaultSelectedMarker.Clone();
			selectedIndex = -1;

			// init collections
			dataPoints = new LineDataPointCollection();

			// init data names
			validDataNames = new string[]{"XDate", "YValue", "XValue"};

			// event subscription
			if (ChartControl.DetectDebugMode() && lineStyle != null)
				lineStyle.PropertyChanged += new EventHandler(LineStyle_PropertyChanged);
			// Change forwarding from lineStyle and the default marker is wired only when
			// DetectDebugMode is true, and the setters follow the same rule. SelectedStateMarker
			// always forwards.
			if (ChartControl.DetectDebugMode())
				marker.PropertyChanged += new EventHandler(DefaultMarker_PropertyChanged);
			// The collection handlers are attached here unconditionally, and the DataPoints setter
			// moves them to the new collection.
			dataPoints.ItemInserted += new LineDataPointCollection.CollectionChangeHandler(DataPoints_ItemInserted);
			dataPoints.ItemRemoved += new LineDataPointCollection.CollectionChangeHandler(DataPoints_ItemRemoved);
			dataPoints.collectionCleared += new LineDataPointCollection.CollectionClearHandler(DataPoints_CollectionCleared);
		}

		#region Public Properties

		/// <summary>
		/// Gets or sets the line style.
		/// </summary>
		[Category("Appearance"), 
        Description("Indicated the line style for the broken line."),
        DefaultValue(typeof(DefaultLineStyle), "<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>")]
        public LineStyle LineStyle
		{
			get { return lineStyle; }
			set 
			{
				if (ChartControl.DetectDebugMode() && lineStyle != null)
					lineStyle.PropertyChanged -= new EventHandler(LineStyle_PropertyChanged);
				lineStyle = value;
                if (ChartControl.DetectDebugMode() && lineStyle != null)
					lineStyle.PropertyChanged += new EventHandler(LineStyle_PropertyChanged);
			}
		}

		/// <summary>
		/// Gets or sets the default marker.
		/// </summary>
		[Category("Appearance"), 
        Description("Indicated the default marker that is displayed in vertexes of the broken line."),
        DefaultValue(typeof(DefaultMarker), "<InitString><item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='White'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='MarkerType' Value='None'></item><item Name='BorderStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item></InitString>")]
			public Marker DefaultMarker
		{
			get { return marker; }
			set 
			{
				if (ChartControl.DetectDebugMode() && marker != null)
					marker.PropertyChanged -= new EventHandler(DefaultMarker_PropertyChanged);
				marker = value;
				if (ChartControl.DetectDebugMode() && marker != null)
					marker.PropertyChanged += new EventHandler(DefaultMarker_PropertyChanged);
			}
		}

		/// <summary>
		/// Gets or sets the selected state marker.
		/// </summary>
		[Category("Appearance"), 
        Description("A marker that is used for points in the selected state."),
        DefaultValue(typeof(Marker), "<InitString><item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='White'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='MarkerType' Value='None'></item><item Name='BorderStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item></InitString>")]
			public Marker SelectedStateMarker 
		{
			get { return selectedMarker; }
			set 
			{
                if (selectedMarker != null)
					selectedMarker.PropertyChanged -= new EventHandler(DefaultMarker_PropertyChanged);
				selectedMarker = value;
				if (selectedMarker != null)
					selectedMarker.PropertyChanged += new EventHandler(DefaultMarker_PropertyChanged);
			}
		}

		/// <summary>
		/// Gets the collection of data points.
		/// </summary>
		[Category("Data source"), 
        Description("Indicated the collection of data points."), 
        DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
		public LineDataPointCollection DataPoints
		{
			get { return dataPoints; }
			set
			{
				if (dataPoints != null)
				{
					dataPoints.ItemInserted -= new LineDataPointCollection.CollectionChangeHandler(DataPoints_ItemInserted);
					dataPoints.ItemRemoved -= new LineDataPointCollection.CollectionChangeHandler(DataPoints_ItemRemoved);
					dataPoints.collectionCleared -= new LineDataPointCollection.CollectionClearHandler(DataPoints_CollectionCleared);
				}
				dataPoints = value;
				if (dataPoints != null)
				{
					dataPoints.ItemInserted += new LineDataPointCollection.CollectionChangeHandler(DataPoints_ItemInserted);
					dataPoints.ItemRemoved += new LineDataPointCollection.CollectionChangeHandler(DataPoints_ItemRemoved);
					dataPoints.collectionCleared += new LineDataPointCollection.CollectionClearHandler(DataPoints_CollectionCleared);
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the shadow style.
		/// </summary>
		[Category("Appearance"), 
        Description("Indicated the style of shadow for the broken line."), 
        DefaultValue(typeof(ShadowStyleConverter), "<InitString><item Name='ShadowType' Value='None'></item><item Name='Scale' Value='100'></item><item Name='Offset' Value='2,2'></item><item Name='Color' Value='DarkGray'></item></InitString>")]
        public ShadowStyle ShadowStyle
		{
			get { return shadowStyle; }
			set { shadowStyle = value; }
		}


		#endregion Public Properties
		
		#region Internal Methods

		/// <summary>
		/// Returns [0] the X step, which holds both a numeric and a date step, and [1] the Y step.
		/// Returns null with fewer than two points. Each step is the smallest gap between
		/// neighbours after sorting. Example: X values 0, 2, 5 give a range of 5 and gaps of 2 and
		/// 3, so the step is 2.
		/// </summary>
		internal override AxisStep[] GetMinimumStep()
		{
			if (dataPoints.Count < 2)
				return null;

			// for creating axis of the min render step
			AxisStep yDataStep = new AxisStep(new TimeSpan(0),0), xDataStep = new AxisStep(new TimeSpan(0),0);
			double[] yValues, yValue;
			double yStep = 0,minYStep = 0;
			int j;

			// GetData builds a fresh array, so sorting it here leaves dataPoints in its order.
			yValues = (double[])GetData("YValue"); 
			Array.Sort(yValues);
			// Start from the full range, which no neighbour gap can exceed. Duplicate Y values
			// make the Y step 0.
			minYStep = Math.Abs(yValues[0]  - yValues[yValues.Length-1]);
			for ( j = 0; j < yValues.Length - 1; j++)
			{
				yStep = Math.Abs(yValues[j] - yValues[j+1]);
				if (yStep < minYStep)
					minYStep = yStep;
			}
			yDataStep.ValueStep = minYStep;

			// This array holds the XValue column. The numeric X step stays zero when all values
			// are equal.
			yValue = (double[])GetData("XValue"); 
			Array.Sort(yValue);
			if (yValue[0]  != yValue[yValue.Length - 1])
			{
				minYStep = Math.Abs(yValue[0]  - yValue[yValue.Length - 1]);
				for ( j = 0; j < yValue.Length - 1; j++)
				{
					yStep = Math.Abs(yValue[j] - yValue[j+1]);
					if (yStep < minYStep)
						minYStep = yStep;
				}
				xDataStep.ValueStep = minYStep;
			}

			// The date step is computed whatever the axis scale. Both X steps go into the same
			// AxisStep.
			DateTime[] dateValues = (DateTime[])GetData("XDate"); 
			Array.Sort(dateValues);
			long minDateStep,DateStep;
			if (dateValues[0] != dateValues[dateValues.Length - 1])
			{

				minDateStep = Math.Abs(dateValues[0].Ticks - dateValues[dateValues.Length-1].Ticks);
				for (j = 0; j < dateValues.Length - 1; j++)
				{
					DateStep = Math.Abs(dateValues[j].Ticks - dateValues[j+1].Ticks);
					if (DateStep < minDateStep)
						minDateStep = DateStep;
				}
				xDataStep.DateStep = new TimeSpan(minDateStep);
			}
			
			AxisStep[] ret = new AxisStep[2];
			ret[0] = xDataStep;
			ret[1] = yDataStep;
			return ret;
		}


		#endregion Internal Methods

		#region Public Methods

		/// <summary>
		/// Clears collection of data points of <see cref="LineSeries"/>.
		/// </summary>
		public override void Clear()
		{
			// This fires the collection's cleared handler, which updates the steps. Clear
			// additionally resets the scale in auto-scale mode, which that handler doesn't.
			dataPoints.Clear();
			CartesianChartArea chartArea = parent as CartesianChartArea;
			
			if (chartArea != null)
			{
				chartArea.UpdateScaleSteps();
			
				if (chartArea.AutoScaleMode)
					chartArea.SetScaleToDefault();
			}
		}

		/// <summary>
		/// Gets an <see cref="Array"/> of <see cref="Series"/> that contains of all of the specified type of data. 
		/// </summary>
		/// <param name="seriesName">The <see cref="string"/> that contains name of the series from <see cref="Series.ValidDataNames"/> collection.</param>
		/// <returns>A <see cref="Array"/> of <see cref="Series"/> that contains of all of the specified type of data.</returns>
		public override Array GetData(string seriesName)
		{
			base.GetData(seriesName);

			double[] Values = null;
			DateTime[] dateValues = null;
			Array values;

			// create right array
			if (seriesName == "XDate")
			{
				dateValues = new DateTime[dataPoints.Count];
				values = dateValues;
			}
			else
			{
				Values = new double[dataPoints.Count];
				values = Values;
			}

			for (int i = 0; i < dataPoints.Count; i++)
			{
				switch (seriesName)
				{
						// XDate
					case "XDate":
						dateValues[i] = dataPoints[i].XDate;
						break;
						// XValue
					case "XValue":
						Values[i] = dataPoints[i].XValue;
						break;
						// YValue
					case "YValue":
						Values[i] = dataPoints[i].YValue;
						break;

				}
			}
			return values;
		}

		/// <summary>
		/// Sets collection of data for <see cref="LineSeries"/>.
		/// </summary>
		/// <param name="data">An <see cref="Array"/> of data that contains of all of the specified type of data.</param>
		/// <param name="seriesName">The <see cref="string"/> that contains name of the series from <see cref="Series.ValidDataNames"/> collection.</param>
		/// <param name="validElements">The <see cref="BitArray"/> that contains indexes of valid elements and allows add only defined count of <see cref="Series"/>.</param>
		/// <param name="localeString">A <see cref="string"/> that represent locale for string to data conversion.</param>
		public override void SetData(Array data, string seriesName, BitArray validElements, string localeString)
		{
			base.SetData(data, seriesName, validElements, localeString);
			if (validElements != null && data.Length != validElements.Length)
				throw new ArgumentException("An array must have the same length as validElements if validElements is not a null reference.");

			LineDataPoint dataPoint;
            int currentIndex = 0;

			// removes delegate to disable call of CollectionChangeHandler
			// for increasing of operation performance
			dataPoints.ItemInserted -= new LineDataPointCollection.CollectionChangeHandler(DataPoints_ItemInserted);
			try
			{
			// Valid elements are written in order into points 0, 1, 2 and so on. Existing points
			// are reused, and new ones are appended once the collection runs out. Example: four
			// values with validElements true, false, true, true fill points 0 to 2. Points past
			// the last one written keep their old values.
			for (int index = 0; index < data.Length; index++)
			{
				if (validElements == null || validElements[index])
				{
					if (currentIndex >= dataPoints.Count)
					{
						dataPoint = new LineDataPoint();
						dataPoints.Add(dataPoint);
					}
					else
                        dataPoint = dataPoints[currentIndex];
                    currentIndex++;
					SetSingleData(dataPoint, data.GetValue(index), seriesName, localeString);
				}
			}
			}
			finally
			{
				// adds delegate
				dataPoints.ItemInserted += new LineDataPointCollection.CollectionChangeHandler(DataPoints_ItemInserted);
			}
			
			// A single scale update stands in for the per-insert updates skipped while the handler
			// was detached.
			CartesianChartArea chartArea = parent as CartesianChartArea;
			
			if (chartArea != null)
			{
				if (chartArea.RecalculateMinimumZoomArea)
					chartArea.UpdateScaleSteps();
			
				if (chartArea.AutoScaleMode)
					chartArea.SetScaleToDefault();
			}
		
		}

		/// <summary>
		/// Sorts the <see cref="DataPoints"/> of <see cref="LineSeries"/> according to the specified type.
		/// </summary>
		/// <param name="sortingMode"> A SortingMode that represents the way of sorting.</param>
		/// <returns>A <see cref="bool"/> that represents the state of data porting (true - Success).</returns>
		public override bool Sort(SortingMode sortingMode)
		{
			SortModeComparer comparer = new SortModeComparer(sortingMode);
			bool success = true;

			// applying
			try
			{
				// Any exception, such as an item that isn't a LineDataPoint, is swallowed and
				// reported as false.
				dataPoints.Sort(comparer);
			}
			catch(Exception)
			{
				// if exception
				success = false;
			}
			return success;
		}

		#endregion Public Methods

		#region Internal Methods


		/// <summary>
		/// When nothing is selected, no change is raised.
		/// </summary>
		internal override void ClearSelection(bool supressRedraw)
		{
			if (selectedIndex != -1)
			{
				foreach (LineDataPoint p in dataPoints)
				{
					if (p.GetSelected())
						p.SetSelected(false);
				}
				selectedIndex = -1;
				if (!supressRedraw)
                    OnPropertyChanged();
			}
		}

		internal void SelectPointByValue(double xValue)
		{
			// clear previously selected
			ClearSelection(true);

			int count = dataPoints.Count;
			LineDataPoint p;

			// try to find appropriate dataPoint
			for (int i = 0; i < count; i++)
			{
				p = dataPoints[i];
				// double.Epsilon is the smallest positive double, so this match amounts to exact
				// equality. If several points share the X, each is marked selected and
				// selectedIndex ends at the last one.
				if (Math.Abs(p.XValue - xValue) <= double.Epsilon)
				{
					p.SetSelected(true);
					selectedIndex = i;
				}
			}
            // Raised even when no point matched, so the cleared selection is still redrawn.
            OnPropertyChanged();
		}

		internal void SelectPointByDate(DateTime xDate)
		{
			// clear previously selected
			ClearSelection(true);

			int count = dataPoints.Count;
			LineDataPoint p;

			// try to find appropriate dataPoint
			for (int i = 0; i < count; i++)
			{
				p = dataPoints[i];
				if (p.XDate == xDate)
				{
					p.SetSelected(true);
					selectedIndex = i;
				}
			}
			OnPropertyChanged();
		}

		internal override void SelectDataPoint(Series.DataPointPair[] pointData)
		{
			if (pointData == null)
				return;
			// Only the X part of pointData decides the match; the Y value is ignored. A numeric
			// axis matches on XValue, and any other scale matches on XDate.
			LineDataPoint dataPoint = CreateSingleData(pointData);
			if (dataPoint != null)
			{
				// check the sort mode && set the corresponding element as selected
				SortingMode mode = SortingMode.SortByValue;
				GetSortingMode(out mode);
				if (mode == SortingMode.SortByValue)
					SelectPointByValue(dataPoint.XValue);
				else
					SelectPointByDate(dataPoint.XDate);
			}
		}


		internal override void NotifyDataPointChanged(Series.DataPointPair[] oldData, Series.DataPointPair[] newData, int changedPropertyIndex)
		{
			// A null newData or a negative property index is ignored.
			if(newData == null || changedPropertyIndex < 0)
				return;

            LineDataPoint newDataPoint = CreateSingleData(newData);
			string changedName = newData[changedPropertyIndex].Key;
			// notifying of adding
			if(oldData == null)
			{
				// A null oldData means a point was added. It is sorted into place only when an
				// axis is present.
				dataPoints.Add(newDataPoint);
				SortingMode sortingMode;
				if (GetSortingMode(out sortingMode))
					Sort(sortingMode);
				
				OnPropertyChanged();
				return;
			}


			// The existing point is found by its old X, in the axis's mode, and only the first
			// match is updated. If none matches, nothing changes, but a redraw is still raised.
			LineDataPoint oldDataPoint = CreateSingleData(oldData);

			// get the current scale type
			bool axisValueType = true;
			Axis axis = GetNextIndex();
			int elementIndex = -1;
			if (axis != null)
				axisValueType = axis.AxisScale == AxisScale.Numeric;
		
			for (int i = 0, count = dataPoints.Count; i < count; i++)
			{
				LineDataPoint dataPoint = dataPoints[i];
				if ((axisValueType && oldDataPoint.XValue == dataPoint.XValue) ||
					(!axisValueType && oldDataPoint.XDate == dataPoint.XDate))
				{
					elementIndex = i;
					break;
				}
			}

			if(elementIndex != -1)
			{
				// The collection is re-sorted only when the changed field is the one the axis
				// orders by.
				if(changedName == validDataNames[2]) //"XValue"
				{
					dataPoints[elementIndex].XValue = newDataPoint.XValue;
					if (axisValueType)
						Sort(SortingMode.SortByValue);
				}
				else if(changedName ==  validDataNames[0]) //"XDate"
				{
					dataPoints[elementIndex].XDate = newDataPoint.XDate;
					if (!axisValueType)
						Sort(SortingMode.SortByDate);
				}
				else if(changedName == validDataNames[1]) //"YValue"
					dataPoints[elementIndex].YValue = newDataPoint.YValue;
			}

			OnPropertyChanged();
		}


		internal override string GetDefaultName(int index)
		{
			// Example: index 3 gives "LineSeries3".
			return "LineSeries" + index.ToString();
		}


		#endregion Internal Methods

		#region Private Methods

        // creates a new instance of the LineDataPoint class
        // with values of dataPoint specific type
		private LineDataPoint CreateSingleData(Series.DataPointPair[] dataPoint)
		{
			if (dataPoint == null)
				return null;
			LineDataPoint newDataPoint = new LineDataPoint();
			// validDataNames indices are 0 XDate, 1 YValue and 2 XValue, in the constructor's
			// order; reordering that array changes these matches. Keys that are missing or hold
			// null leave the LineDataPoint defaults, and unknown keys are ignored. The casts are
			// unboxing, so a value boxed as any type other than double or DateTime throws
			// InvalidCastException.
			foreach(Series.DataPointPair point in dataPoint)
			{
				// if indexer is XValue
				if(point.Key == validDataNames[2]  && point.Value != null)
					newDataPoint.XValue = (double)point.Value;
				// if indexer is XDate
				else if (point.Key == validDataNames[0] && point.Value != null)
					newDataPoint.XDate = (DateTime)point.Value;
				// if indexer is YValue
				else if (point.Key == validDataNames[1] && point.Value != null)
					newDataPoint.YValue = (double)point.Value;
			}
			return newDataPoint;
		}

		/// <summary>
		/// Returns false with SortByValue when there is no axis. A numeric scale maps to
		/// SortByValue and any other scale to SortByDate.
		/// </summary>
		internal override bool GetSortingMode(out SortingMode sortingMode)
		{
			bool success = false;
			sortingMode = SortingMode.SortByValue;
			Axis axis = GetNextIndex();
	
			if (axis != null)
			{
				AxisScale axisScale = axis.AxisScale;
				sortingMode =(axisScale == AxisScale.Numeric) ? SortingMode.SortByValue: SortingMode.SortByDate;
				success = true;
			}

			return success;
		}

		// sets the specified parameter of one data point
		private void SetSingleData(LineDataPoint dataPoint, object valueObj, string seriesName, string localeString)
		{
			// Each field accepts only its own type or a string; a boxed int or float throws
			// ArgumentException. Strings are parsed using localeString. An unknown name leaves the
			// point unchanged.
			switch (seriesName)
			{
					// XDate
				case "XDate":
					if (!((valueObj is DateTime) || (valueObj is string)))
						throw new ArgumentException("An object used to set value of the XDate property of LineDataPoint can have type of a DateTime or String only!");
					if(valueObj is string)				
						dataPoint.XDate = DateTimeFromString(valueObj as string, localeString);
					else
						dataPoint.XDate = (DateTime)valueObj;
					break;
					// XValue
				case "XValue":
					if (!((valueObj is  double) || (valueObj is String)))
						throw new ArgumentException("An object used to set value of the XValue property of LineDataPoint can have type of a double or String only!");					
					if(valueObj is string)
						dataPoint.XValue = DoubleFromString(valueObj as string, localeString);
					else
						dataPoint.XValue = (double)valueObj;
					break;
					// YValue
				case "YValue":
					if (!((valueObj is  double) || (valueObj is String)))
						throw new ArgumentException("An object used to set value of the YValue property of LineDataPoint can have type of a double or String only!");
					if(valueObj is string)
						dataPoint.YValue = DoubleFromString(valueObj as string, localeString);
					else
						dataPoint.YValue = (double)valueObj;
					break;

			}
		}


		// updating of the parent when a new element is added
		private void DataPoints_ItemInserted(int index, LineDataPoint obj)
		{
			CartesianChartArea chartArea = parent as CartesianChartArea;
			
			if (chartArea != null)
			{
				// On insert, steps are recalculated only when RecalculateMinimumZoomArea is set;
				// removals always recalculate them.
				if (chartArea.RecalculateMinimumZoomArea)
					chartArea.UpdateScaleSteps();
			
				if (chartArea.AutoScaleMode)
					chartArea.SetScaleToDefault();
			}

			OnPropertyChanged();
		}


		// updating of the parent when element is removed
		private void DataPoints_ItemRemoved(int index, LineDataPoint obj)
		{
			CartesianChartArea chartArea = parent as CartesianChartArea;
			
			if (chartArea != null)
			{
				chartArea.UpdateScaleSteps();
			
				if (chartArea.AutoScaleMode)
					chartArea.SetScaleToDefault();
			}

			OnPropertyChanged();
		}


		// updating of the parent when all elements were removed
		private void DataPoints_CollectionCleared()
		{
			OnPropertyChanged();
			
			CartesianChartArea chartArea = parent as CartesianChartArea;
			if (parent != null && chartArea != null)
			{
				chartArea.UpdateScaleSteps();
				if (parent.Parent != null)
					parent.Parent.Invalidate();
			}
		}

		private void DefaultMarker_PropertyChanged(object sender, EventArgs e)
		{
			OnPropertyChanged();
		}


		private void LineStyle_PropertyChanged(object sender, EventArgs e)
		{
			OnPropertyChanged();
		}

		#endregion Private Methods

		#region Internal methods
		/// <summary>
		/// Draws the broken line and its markers.
		/// </summary>
		/// <param name="paintManager">The <see cref="PaintManager"/> used for drawing.</param>
		public override void Draw(PaintManager paintManager)
		{			
			Axis hAxis = GetNextIndex(); // horizontal axis
			Axis vAxis = GetValidDataNames(); // vertical axis
			
			// Nothing is drawn without both axes, or when no point falls in or spans the visible
			// range.
			if (hAxis == null || vAxis == null)
				return;

			int maxIndex = -1;
			int minIndex = -1;
			FindIndexes(hAxis, dataPoints, out minIndex, out maxIndex);

			if (minIndex == -1 || maxIndex == -1)
				return; 

			// The array holds only the visible slice; point i goes to slot i - minIndex.
			PointF[] transformedPoints = new PointF[maxIndex - minIndex + 1];
			int i;
			// Markers are drawn before the line with the last argument true, then again after it.
			// The second pass gives non-selected points false and puts every marker on top of the
			// line.
			for (i = minIndex; i <= maxIndex; i++)
			{
				transformedPoints[i - minIndex] = GetTransformedPoint(dataPoints[i], hAxis, vAxis);

				LineDataPoint p = dataPoints[i];
				if (p.GetSelected())
					selectedMarker.Draw(transformedPoints[i - minIndex] , paintManager, true);
				else if (p.IsDefaultMarker)
					marker.Draw(transformedPoints[i - minIndex] , paintManager, true);
					else
						p.Marker.Draw(transformedPoints[i - minIndex] , paintManager, true);

			}

			// The line needs at least two points in the collection; a lone point shows only its
			// marker.
			if (dataPoints.Count > 1)
			{
				paintManager.DrawLines(transformedPoints, lineStyle, shadowStyle);
			}
			
			for (i = minIndex; i <= maxIndex; i++)
			{
				transformedPoints[i - minIndex] = GetTransformedPoint(dataPoints[i], hAxis, vAxis);

				LineDataPoint p = dataPoints[i];
				if (p.GetSelected())
					selectedMarker.Draw(transformedPoints[i - minIndex] , paintManager, true);
				else if (p.IsDefaultMarker)
					marker.Draw(transformedPoints[i - minIndex] , paintManager, false);
					else
						dataPoints[i].Marker.Draw(transformedPoints[i - minIndex] , paintManager, false);
			}
		}
		
		// finds index of dataPoints array element for left and right corner of axis
		// sets -1 if there aren't any
		private void FindIndexes(Axis axis, LineDataPointCollection dataPoints, out int minIndex, out int maxIndex)
		{
			// The scan assumes points are in ascending X order for the axis scale, as Sort leaves
			// them. It widens the range by one point on each side, so the segments that cross the
			// left and right edges are still drawn. Example: a range of 10..20 with X = 5, 8, 12,
			// 15, 25, 30 gives minIndex 1 (the 8) and maxIndex 4 (the 25).
			minIndex = -1;
			maxIndex = -1;

			if (dataPoints.Count == 0 || axis == null)
				return;

			AxisScale axisScale = axis.AxisScale;

			if(axisScale == AxisScale.Numeric)
			{
				NumericScale scale = axis.NumericScale;
				double minValue = scale.MinValue;
				double maxValue = axis.NumericScale.MaxValue;
				int count = dataPoints.Count;

				for(int i = 0; i< count; i++)
				{
					double currentValue = dataPoints[i].XValue;
					if (currentValue >= minValue && minIndex == -1)
					{
                        if(currentValue > maxValue)
						{
                            if(i == 0)
								return; // there isn't drawn dataPoints

                            // The first point at or past the left edge is already past the right
                            // edge, so only the single segment spanning the whole view is kept:
                            // the point before it and this one.
                            minIndex = i - 1;
							maxIndex = i;
							break;
						}
						else
						{
							if (i > 0)
								minIndex = i - 1;
							else
								minIndex = i;
						}
					} 
						
					if (currentValue > maxValue && maxIndex == -1)
					{
						maxIndex = i;
					}
                    if (maxIndex != -1 && minIndex != -1)
						break;
				}

				// No point lies past the right edge, so the range runs to the last point.
				if (minIndex != -1 && maxIndex == -1)
					maxIndex = count - 1;

				// Every point lies left of the view; both indexes stay -1 and Draw returns.
				if(minIndex == -1 && maxIndex == -1)
					return;
			}
			else
			{   // AxisScale.DateTime
				DateTimeScale scale = axis.DateTimeScale;
				DateTime minDate = scale.MinDate;
                DateTime maxDate = axis.DateTimeScale.MaxDate;
				int count = dataPoints.Count;
				
				for(int i = 0; i< count; i++)
				{
					DateTime currentDate = dataPoints[i].XDate;
					if (currentDate >= minDate && minIndex == -1)
					{
                        if(currentDate > maxDate)
						{
							if(i == 0)
								return; // there isn't drawn dataPoints

							minIndex = i - 1;
							maxIndex = i;
							break;
						}
						else
						{
							if (i > 0)
								minIndex = i - 1;
							else
								minIndex = i;	
						}
					} 
						
					if (currentDate > maxDate && maxIndex == -1)
					{
						maxIndex = i;
					}
                    if (maxIndex != -1 && minIndex != -1)
						break;
				}

				if (minIndex != -1 && maxIndex == -1)
					maxIndex = count - 1;
			}

		}

		private PointF GetTransformedPoint(LineDataPoint p, Axis hAxis, Axis vAxis)
		{	
			float x; // transformed x
			float y; // transformed y
			
			// transforming of x, depends on the axis type
			if (hAxis.AxisScale == AxisScale.DateTime)
			{
				x = hAxis.CoordinateConverter.FromDateToScreen(p.XDate);
			}
			else
			{
				x = hAxis.CoordinateConverter.FromDoubleToScreen(p.XValue);
			}
			
			// transforming of y
			y = vAxis.CoordinateConverter.FromDoubleToScreen(p.YValue);
			
			return new PointF(x, y);
		}

		#endregion Internal methods

		#region Internal Serialization Methods
		/// <summary>
		/// Serializes this instance with the specified parameters.
		/// </summary>
		/// <param name="tw">The <see cref="XmlTextWriter"/> object.</param>
		/// <param name="propsDictionary">A dictionary of <see cref="System.Collections.Specialized.StringCollection"/> of properties.</param>
		/// <param name="serializeSelected">A <see cref="bool"/> that determines whether only selected values should be serialized.</param>
		/// <param name="culture">A <see cref="CultureInfo"/> used for serialization.</param>
		public override void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)
		{
			// serialization type
			System.Collections.Specialized.StringCollection properties = null;
			// With serializeSelected false, the list under "LineSeries" excludes members, and
			// naming "LineSeries" itself skips the whole series. With it true, the list includes
			// members, and naming "LineSeries" writes them all.
			bool allSelected = false;
			if (propsDictionary != null)
			{
				properties = (System.Collections.Specialized.StringCollection)propsDictionary["LineSeries"];
			}
			// A dictionary with no entry for this type writes nothing when serializing selected
			// members.
			if (!serializeSelected && properties != null && properties.Contains("LineSeries")) // if global & the type is serialized
				return;
			else if (serializeSelected && propsDictionary != null && properties == null) // if single & the type isn't serialized
				return;
			else if (serializeSelected && properties != null && properties.Contains("LineSeries")) // if single & all members will be serialized
				allSelected = true;

			tw.WriteStartElement("LineSeries");
			
			// type
			tw.WriteAttributeString("type", this.GetType().ToString());

			// default marker

			string propName = "DefaultMarker";
            // A member is written when there is no dictionary or list, when all are selected, when
            // it is listed in selected mode, or when it is unlisted in global mode.
            if (propsDictionary == null || properties == null || allSelected
                || (serializeSelected && properties.Contains(propName))
                || (!serializeSelected && !properties.Contains(propName)))
            {
                tw.WriteStartElement(propName);
                marker.Serialize(tw, propsDictionary, serializeSelected, culture);
                tw.WriteEndElement();
            }

			// selected state marker
			propName = "SelectedStateMarker";
			if (propsDictionary == null || properties == null || allSelected
				|| (serializeSelected && properties.Contains(propName)) 
				|| (!serializeSelected && !properties.Contains(propName)))
			{
				tw.WriteStartElement(propName);
				selectedMarker.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			// line style 
			propName = "LineStyle";
			if (propsDictionary == null || properties == null || allSelected
				|| (serializeSelected && properties.Contains(propName)) 
				|| (!serializeSelected && !properties.Contains(propName)))
			{
				tw.WriteStartElement(propName);
				lineStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			// shadowStyle
			propName = "ShadowStyle";
			if (propsDictionary == null || properties == null || allSelected
				|| (serializeSelected && properties.Contains(propName)) 
				|| (!serializeSelected && !properties.Contains(propName)))
			{
				tw.WriteStartElement(propName);
				shadowStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			// dataPoints
			propName = "DataPoints";
			if (propsDictionary == null || properties == null || allSelected
				|| (serializeSelected && properties.Contains(propName)) 
				|| (!serializeSelected && !properties.Contains(propName)))
			{
				// An empty collection writes no DataPoints element, so loading leaves the existing
				// points as they are.
				if (dataPoints != null && dataPoints.Count > 0)
				{
					tw.WriteStartElement(propName);
					foreach(LineDataPoint p in dataPoints)
					{
						p.Serialize(tw, propsDictionary, serializeSelected, culture);
					}
					tw.WriteEndElement();
				}
			}

			// Base members are written last, inside the LineSeries element.
			base.Serialize(tw, propsDictionary, serializeSelected, culture);

			tw.WriteEndElement();
		}
		/// <summary>
		/// Deserializes XML text from <see cref="XmlTextReader"/> object based on the <see cref="CultureInfo"/> object.
		/// </summary>
		/// <param name="tr">The <see cref="XmlTextReader"/> object that contains serialized string.</param>
		/// <param name="culture">The <see cref="CultureInfo"/> object.</param>
		public override void Deserialize (XmlTextReader tr, CultureInfo culture)
		{
			if (tr.IsEmptyElement) // main element is empty
				return;

			// get the root element
			// reading of element's content while not end of this element's content
			do
			{
				// The loop reads until the end element named LineSeries. Children are handled by
				// name, and other elements are read past without action.
				tr.Read();
				if (tr.NodeType == XmlNodeType.Element)
				{
					// reading of series (the base writes its members as a nested XYSeries element)
					if (tr.Name == "XYSeries")
					{
						base.Deserialize(tr, culture);
					}
						// reading of default marker
					else if (tr.Name == "DefaultMarker")
					{
						marker.Deserialize(tr, culture);
					}
						// reading of selected state marker
					else if (tr.Name == "SelectedStateMarker")
					{
						selectedMarker.Deserialize(tr, culture);
					}
						// reading of lineStyle
					else if (tr.Name == "LineStyle")
					{
                        lineStyle.Deserialize(tr, culture);
					}
						// reading of shadow
					else if (tr.Name == "ShadowStyle")
					{
						shadowStyle.Deserialize(tr, culture);
					}
						// reading of dataPoints
					else if (tr.Name == "DataPoints")
					{
						string endElementName = "DataPoints";
						// if element isn't empty
						if (!tr.IsEmptyElement)
						{
							//reading of dataPoints items while not the end of dataPoints node
							do
							{
								tr.Read();
								if (tr.NodeType == XmlNodeType.Element)
								{
									// The Type attribute must name LineDataPoint or a subclass;
									// any other resolvable type throws InvalidCastException.
									System.Type pointType = System.Type.GetType(tr.GetAttribute("Type"));
									if (pointType != null && !typeof(LineDataPoint).IsAssignableFrom(pointType))
										throw new InvalidCastException("The type of a data point must be LineDataPoint or derived from it.");
									LineDataPoint p = (LineDataPoint)System.Activator.CreateInstance(pointType);
									// Loaded points are appended to the existing collection rather
									// than replacing it. The point is added before its own values
									// are read, so ItemInserted handlers see a default point.
									dataPoints.Add(p);
									p.Deserialize(tr, culture);
								}
							}
								// while not end of  dataPoints element
							while (tr.NodeType != XmlNodeType.EndElement || tr.Name != endElementName);
						}
					}
				}
			}
				// while not end of the series element
			while (tr.NodeType != XmlNodeType.EndElement || tr.Name != "LineSeries");
		}

		#endregion Serialization methods

		#region Internal classes

		/// <summary>
		/// Class designed for sorting <see cref="LineSeries"/>'s <see cref="LineDataPointCollection"/>
		/// </summary>
		private class SortModeComparer : System.Collections.IComparer 
		{
			// The type of value that is stored in the collection cells.
			private SortingMode type;

			public SortModeComparer(SortingMode mode) 
			{
				type = mode;
			}

			/// <summary>
			/// Ties return 0. A non-LineDataPoint argument throws InvalidCastException, which Sort
			/// turns into false.
			/// </summary>
			public int Compare(object x, object y) 
			{
				// casts
				LineDataPoint a = (LineDataPoint)x;
				LineDataPoint b = (LineDataPoint)y;
				if (type == SortingMode.SortByValue)
				{
					if (a.XValue != b.XValue)
					{
						if (a.XValue < b.XValue)
							return -1;
						else 
							return 1;
					}
					else
					{
						return 0;
					}
				}
				else // SortByDate
				{
					if (a.XDate != b.XDate)
					{
						if (a.XDate < b.XDate)
							return -1;
						else 
							return 1;
					}
					else
					{
						return 0;
					}
				}
			}
		}

		#endregion Internal classes
	}
}
