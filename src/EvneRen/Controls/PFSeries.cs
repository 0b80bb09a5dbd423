/*
 * Holds the price data (dates, close, high, low) for a point-and-figure chart, turns it into a
 * collection of boxes, and draws each box as one character on a PFChartArea parent. SetData
 * converts incoming arrays into typed arrays, and Sort reorders them by date in lockstep.
 * Calculate then builds the boxes from either the close values or the high/low values, sets year
 * ticks on the X axis, and regroups the boxes column by column sorted by price. Draw maps each
 * box's column and price level to pixel coordinates supplied by the chart area. Selection enables
 * boxes and records their positions so ClearSelection can disable them again; Serialize and
 * Deserialize carry box size, reversal amount, scale mode and the up and down text styles as XML.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Xml;
using System.ComponentModel;

using EvneRen.Common;
using EvneRen.Collections;

namespace EvneRen.Controls
{
    #region Point and Figure Chart

    /// <summary>
    /// Represents a Point and Figure chart.
    /// </summary>
    [ToolboxItem(false)]
    [ToolboxBitmap(typeof(PFSeries), "PFSeries.png")]
    public class PFSeries : Series
    {
        #region Constructors
        /// <summary>Default constructor.</summary>
        public PFSeries()
        {
            // Both start at 1, matching the DefaultValue attributes on BoxSize and ReversalAmount.
            m_boxSize = 1;
            m_reversalAmount = 1;

            // initialize style
            m_upStyle = s_defaultUpStyle;
            m_downStyle = s_defaultDownStyle;
            m_selectedStyle = s_defaultSelectedStyle;

            // -1 means no single box is selected through SelectBox; ClearSelection resets it to
            // -1.
            m_selectedBoxIndex = -1;

            // Dates come first, then High, Low and Close, each taken from c_names by position.
            validDataNames = new string[] { c_names[0], c_names[2], c_names[3], c_names[1] };

            // Stays empty until Calculate runs, so Draw draws nothing before then.
            m_boxes = new BoxCollection();
        }

        /// <summary>
        /// Returns the live collection rather than a copy; Calculate assigns a new instance, so a
        /// reference taken earlier goes stale after recalculation.
        /// </summary>
        internal BoxCollection BoxCollection
        {
            get
            {
                return m_boxes;
            }
        }

        #endregion
        #region Public Members

        #region Public Properties

        #region SelectedTextStyle
        /// <summary>
        /// Sets or gets the TextStyle object for the figure that are currently selected.
        /// </summary>
        [
            Category("Appearance"),
            Description("The text style that is used for figures (crosses, zeros, months) in the selected state."),
            DefaultValue(typeof(DefaultTextStyle), c_selectedStyle)
        ]
        public TextStyle SelectedTextStyle
        {
            get { return m_selectedStyle; }
            set
            {
                // Stores the reference and repaints the parent's bounds on its container; nothing
                // is redrawn while the series is not attached.
                m_selectedStyle = value;
                if (parent != null && parent.Parent != null)
                {
                    parent.Parent.Invalidate(parent.Bounds);
                }
            }
        }
        #endregion

        #region UpTextStyle
        /// <summary>
        /// Sets or gets the TextStyle object for the figures in an up-column.
        /// </summary>
        [
            Category("Appearance"),
            Description("The text style that is used for figures (crosses, zeros, months) in a column of the rising price trend."),
            DefaultValue(typeof(DefaultTextStyle), c_upStyle)
        ]
        public TextStyle UpTextStyle
        {
            get { return m_upStyle; }
            set
            {
                m_upStyle = value;
                if (parent != null && parent.Parent != null)
                {
                    parent.Parent.Invalidate(parent.Bounds);
                }
            }
        }
        #endregion
        #region DownTextStyle
        /// <summary>
        /// Sets or gets the TextStyle object for the figures in a down-column.
        /// </summary>
        [
            Category("Appearance"),
            Description("The text style that is used for figures (crosses, zeros, months) in a column of the rising price trend."),
            DefaultValue(typeof(DefaultTextStyle), c_downStyle)
        ]
        public TextStyle DownTextStyle
        {
            get { return m_downStyle; }
            set
            {
                m_downStyle = value;
                if (parent != null && parent.Parent != null)
                {
                    parent.Parent.Invalidate(parent.Bounds);
                }
            }
        }
        #endregion


        #region ScaleMode
        // encapsulates the scale mode
        PFScaleMode m_scaleMode = PFScaleMode.CustomBoxSize;

        /// <summary>
        /// Sets or gets a flag indicating the scale mode.
        /// </summary>
        /// <remarks>This is not a toggle!</remarks>
        [
        Category("Calculation"),
        Description("The mode of the box size (either specified by user or automatically set)"),
        DefaultValue(PFScaleMode.CustomBoxSize)
        ]
        public PFScaleMode ScaleMode
        {
            get { return m_scaleMode; }
            set
            {
                // Only box levels and grid spacing are recomputed here; the boxes in m_boxes keep
                // the previous mode's layout until Calculate runs again.
                m_scaleMode = value;
                if (parent != null)
                {
                    PFChartArea chartArea = parent as PFChartArea;

                    chartArea.RecalculateBoxLevels();
                    chartArea.UpdateGridSpacing();
                }
            }
        }
        #endregion
        #region BoxSize
        // encapsulates the box size
        double m_boxSize = 1;

        /// <summary>
        /// Sets or gets the value indicating the per-box amount.
        /// </summary>
        [
        Category("Calculation"),
        Description("The size fo a box on the chart in conventional units."),
        DefaultValue(1f)
        ]
        public double BoxSize
        {
            get { return m_boxSize; }
            set
            {
                // The value is not range-checked; Draw divides by it in CustomBoxSize mode, and
                // Calculate narrows it to float.
                m_boxSize = value;
                if (parent != null)
                {
                    PFChartArea chartArea = parent as PFChartArea;

                    chartArea.RecalculateBoxLevels();
                    chartArea.UpdateGridSpacing();
                }
            }
        }
        #endregion
        #region ReversalAmount
        // encapsulates the reversal amount
        int m_reversalAmount = 1;

        /// <summary>
        /// Sets or gets the number of crosses or oths to indicate a reversal.
        /// </summary>
        [
        Category("Calculation"),
        Description("Indicates the value the price should change to for a new column of crosses or ouths to be started."),
        DefaultValue(1)
        ]
        public int ReversalAmount
        {
            get { return m_reversalAmount; }
            set
            {
                // Zero and negative values throw; any positive count, including 1, is stored.
                // Unlike BoxSize, no recalculation or redraw follows.
                if (value <= 0)
                    throw new ArgumentException("The reversal amount should be number greater than 1.");
                m_reversalAmount = value;
            }
        }
        #endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns null, so this series reports no minimum axis step.
        /// </summary>
        internal override AxisStep[] GetMinimumStep()
        {
            return null;
        }

        internal override bool GetSortingMode(out SortingMode sortingMode)
        {
            // Reports date order as the mode, but the false return tells the caller that no
            // sorting mode is set.
            sortingMode = SortingMode.SortByDate;
            return false;
        }

        /// <summary>
        /// Left empty, so a change to one data point does not update the boxes; Calculate has to
        /// run again.
        /// </summary>
        internal override void NotifyDataPointChanged(DataPointPair[] oldData, DataPointPair[] newData, int changedPropertyIndex)
        {
            // we do not need this implementation for Point and Figure Chart!
        }

        /// <summary>
        /// Sorts data in the Point and Figure Chart according to the provided mode.
        /// </summary>
        public override bool Sort(SortingMode sortingMode)
        {
            // Sorting needs dates plus at least one value array; otherwise it returns false and
            // changes nothing.
            if (xDates == null)
                return false;
            if (highValues == null && lowValues == null && closeValues == null)
                return false;
            // Every value array that is present must be as long as the dates, or sorting throws
            // before any data is touched.
            if (closeValues != null && closeValues.Length != xDates.Length)
                throw new ApplicationException("The length of 'Close' series do not match the length of 'OlhcSeries_Dates' one.");
            if (highValues != null && highValues.Length != xDates.Length)
                throw new ApplicationException("The length of 'High' series do not match the length of 'OlhcSeries_Dates' one.");
            if (lowValues != null && lowValues.Length != xDates.Length)
                throw new ApplicationException("The length of 'Low' series do not match the length of 'OlhcSeries_Dates' one.");

            // Only SortByDate sets this to true; any other mode leaves the data unchanged and
            // returns false.
            bool res = false;
            PricePointDateComparer comparerDate = new PricePointDateComparer();

            // sort data by date
            if ((sortingMode == SortingMode.SortByDate) && (xDates != null))
            {
                int dataLength = xDates.Length;
                // Packing each index into one struct keeps dates and values together while
                // sorting. Missing arrays leave their struct fields at 0, and those fields are
                // never copied back.
                PricePoint[] dataPoints = new PricePoint[dataLength];
                for (int i = 0; i < dataLength; i++)
                {
                    dataPoints[i].Date = xDates[i];
                    if (lowValues != null)
                        dataPoints[i].Low = lowValues[i];
                    if (highValues != null)
                        dataPoints[i].High = highValues[i];
                    if (closeValues != null)
                        dataPoints[i].Close = closeValues[i];
                }

                // sorting by date
                Array.Sort(dataPoints, comparerDate);

                // distributing data to separate arrays
                xDates = new DateTime[dataLength];
                // Fresh arrays are created only for series that existed; a null series stays null.
                if (lowValues != null) lowValues = new double[dataLength]; ;
                if (highValues != null) highValues = new double[dataLength];
                if (closeValues != null) closeValues = new double[dataLength];

                for (int i = 0; i < dataLength; i++)
                {
                    xDates[i] = dataPoints[i].Date;
                    if (lowValues != null)
                        lowValues[i] = dataPoints[i].Low;
                    if (highValues != null)
                        highValues[i] = dataPoints[i].High;
                    if (closeValues != null)
                        closeValues[i] = dataPoints[i].Close;
                }

                // indicate success
                res = true;
            }

            return res;
        }

        /// <summary>
        /// Clears the data points of the Series.
        /// </summary>
        public override void Clear()
        {
            // Drops the boxes and all four data arrays. The selection indices are not reset, but
            // ClearSelection checks them against the now empty collection before use.
            m_boxes.Clear();

            xDates = null;
            closeValues = highValues = lowValues = null;

            if (parent != null && parent.Parent != null)
            {
                parent.Parent.Invalidate(parent.Bounds);
            }
        }

        /// <summary>
        /// Returns the data for the specified data value.
        /// </summary>
        /// <param name="seriesName">Name of the data type. Should be one of the items in the validDataNames array.</param>
        /// <returns>The array with the requested data.</returns>
        public override Array GetData(string seriesName)
        {
            // Any name other than the four in c_names returns null; matching is exact and
            // case-sensitive.
            Array res = null;

            if (seriesName == c_names[0])       // "OlhcSeries_Dates")
                res = xDates;
            else if (seriesName == c_names[1])  // "Close")
                res = closeValues;
            else if (seriesName == c_names[2])  //	"High")
                res = highValues;
            else if (seriesName == c_names[3])  //	"Low")
                res = lowValues;

            return res;
        }
        /// <summary>
        /// Sets the data for the specified data value.
        /// </summary>
        /// <param name="data">An array of data.</param>
        /// <param name="seriesName">Name of the data type. Should be one of the items in the validDataNames array.</param>
        /// <param name="validElements">Bit array of valid array elements.</param>
        /// <param name="localeString">A string indicating locale.</param>
        public override void SetData(Array data, string seriesName, BitArray validElements, string localeString)
        {
            // call the base
            base.SetData(data, seriesName, validElements, localeString);

            // additional checks
            if (validElements != null && data.Length != validElements.Length)
                throw new ArgumentException("When 'validElements' is supplied, it should have the same number of " +
                    "elements as data array.");

            // construct actual data
            ArrayList seriesData = new ArrayList();
            // With a mask, only elements whose bit is set are kept, so the result can be shorter
            // than data. For example, data [5, 6, 7] with bits [true, false, true] gives [5, 7].
            if (validElements != null)
            {
                for (int i = 0; i < validElements.Count; i++)
                {
                    if (validElements[i])
                    {
                        object item = data.GetValue(i);

                        // Strings are parsed with the given locale; any other item is unboxed by
                        // cast, so it must already be a DateTime or double (a boxed int fails the
                        // double cast). An unrecognised seriesName adds nothing.
                        switch (seriesName)
                        {
                            case "OlhcSeries_Dates":
                                if (item is string)
                                    seriesData.Add(DateTimeFromString(item as string, localeString));
                                else
                                    seriesData.Add((DateTime)item);
                                break;
                            case "Close":
                            case "High":
                            case "Low":
                                if (item is string)
                                    seriesData.Add(DoubleFromString(item as string, localeString));
                                else
                                    seriesData.Add((double)item);
                                break;
                        }
                    }
                }
            }
            else
            {
                // Without a mask, every element is converted in order.
                for (int i = 0; i < data.Length; i++)
                {
                    object item = data.GetValue(i);
                    switch (seriesName)
                    {
                        case "OlhcSeries_Dates":
                            if (item is string)
                                seriesData.Add(DateTimeFromString(item as string, localeString));
                            else
                                seriesData.Add((DateTime)item);
                            break;
                        case "Close":
                        case "High":
                        case "Low":
                            if (item is string)
                                seriesData.Add(DoubleFromString(item as string, localeString));
                            else
                                seriesData.Add((double)item);
                            break;
                    }
                }
            }

            // Only the named array is replaced; the others are untouched, so lengths can differ
            // until Sort or Calculate checks them. An unknown name leaves every array as it was.
            switch (seriesName)
            {
                case "OlhcSeries_Dates":
                    xDates = (DateTime[])seriesData.ToArray(typeof(DateTime));
                    break;
                case "Close":
                    closeValues = (double[])seriesData.ToArray(typeof(double));
                    break;
                case "High":
                    highValues = (double[])seriesData.ToArray(typeof(double));
                    break;
                case "Low":
                    lowValues = (double[])seriesData.ToArray(typeof(double));
                    break;
            }
        }

        #region static functions
        /// <summary>
        /// Builds the three shared default styles from their init strings once, before any instance
        /// is created.
        /// </summary>
        static PFSeries()
        {
            s_defaultUpStyle = new TextStyle(c_upStyle);
            s_defaultDownStyle = new TextStyle(c_downStyle);
            s_defaultSelectedStyle = new TextStyle(c_selectedStyle);
        }

        #endregion

        /// <summary>
        /// Renders the Series image on the surface provided.
        /// </summary>
        /// <param name="paintManager">A PaintManager instance used to paint series.</param>
        public override void Draw(PaintManager paintManager)
        {
            TextStyle style = null;                 // TextStyle for the figures that needs to be drawn

            // check parameters
            if (parent == null || m_boxes.Count == 0)
                return;

            // Box levels are treated as ascending: the first entry is the lowest visible price and
            // the last is the highest. The row positions give each level's Y pixel, and the array
            // from IsSelected gives the X pixel for each adjusted column index.
            PFChartArea chartArea = parent as PFChartArea;
            double[] rangePrices = chartArea.GetBoxLevels();
            double[] rangeDates = chartArea.GetRowPositions();
            double[] xCoords = chartArea.IsSelected();
            if (rangeDates == null || xCoords == null)
                return;

            // figure out bix sizes
            float minorBoxSize = (float)Math.Round(chartArea.GetPixelsPerBox());
            // The second argument is always one less than the first, so fontSize equals the
            // unrounded pixels per box.
            float fontSize = Math.Max((float)chartArea.GetPixelsPerBox(), (float)chartArea.GetPixelsPerBox() - 1);

            // recreate styles with appropriate size
            m_upStyle.Font = new Font(m_upStyle.Font.Name, fontSize, m_upStyle.Font.Style, GraphicsUnit.Pixel);
            m_downStyle.Font = new Font(m_downStyle.Font.Name, fontSize, m_downStyle.Font.Style, GraphicsUnit.Pixel);
            m_selectedStyle.Font = new Font(m_selectedStyle.Font.Name, fontSize, m_selectedStyle.Font.Style, GraphicsUnit.Pixel);

            // figure out the text box (for text alignment)
            StringFormat fmt = new StringFormat();
            // Measuring character range 0..1 of "X" gives the real glyph width inside a box-sized
            // rectangle, which feeds the horizontal nudges below.
            fmt.SetMeasurableCharacterRanges(new CharacterRange[] { new CharacterRange(0, 1) });
            int xAdjusted = 0;
            Graphics g = ((GraphicsPaintManager)paintManager).GetGraphics();
            SizeF textBoundingBox = g.MeasureCharacterRanges("X", m_upStyle.Font,
                                            new RectangleF((float)0, (float)0, minorBoxSize, minorBoxSize), fmt)[0].GetBounds(g).Size;

            // A quarter of the spare width. For example, a 12 px box with an 8 px wide X gives
            // xDistance 1.
            float xDistance = (minorBoxSize - textBoundingBox.Width) / 4;

            // Columns are shifted by the chart's first-column offset; XColumn is treated as
            // 1-based, so with offset 0, column 1 maps to xCoords[0].
            int firstColumnIndex = chartArea.FirstColumnOffset;
            int xRelocate = 0;

            // iterating through the boxes and drawing only those that fall within the scope of the chart
            double deltaVal = 0.0000001;
            // Boxes arrive grouped by ascending column (see Calculate), so once one lies beyond
            // the last X coordinate, every later box does too and the loop stops.
            foreach (PfBox box in m_boxes)
            {
                xAdjusted = firstColumnIndex + box.XColumn - 1;
                // quit out when we achieved the limit
                if (xAdjusted > xCoords.Length - 1)
                    break;

                // Boxes outside the visible price range are skipped but do not end the loop.
                if ((box.YBox >= rangePrices[0]) && (box.YBox <= rangePrices[rangePrices.Length - 1]))
                {
                    double yAdjusted;
                    if (m_scaleMode == PFScaleMode.CustomBoxSize)
                    {
                        // Row index = (price - lowest level) / box size. For example, YBox 13,
                        // lowest level 10 and box size 1 give row 3.
                        yAdjusted = rangeDates[(int)((box.YBox - rangePrices[0] + deltaVal) / m_boxSize)];
                    }
                    else
                    {
                        // In classic scale, box sizes vary, so the row is found by counting boxes
                        // from the lowest level instead of dividing.
                        int index = PointFigureMath.CountBoxesTo(rangePrices[0], box.YBox);
                        // workaround against index above bounds
                        if (index >= rangeDates.Length)
                            continue;
                        yAdjusted = rangeDates[index];
                    }

                    // Negative adjusted columns lie left of the visible area and are not drawn.
                    if (xAdjusted >= 0)
                    {
                        // An enabled box is drawn in the selected style; otherwise any trend other
                        // than Down uses the up style.
                        if (box.GetEnabled())
                            style = m_selectedStyle;
                        else
                        {
                            if (box.Trend != PfTrend.Down)
                                style = m_upStyle;
                            else
                                style = m_downStyle;
                        }

                        // Digits shift right by xDistance, X by half of it and O left by it. With
                        // xDistance 1.5 this gives 1, 0 and -1 pixels. Any other character reuses
                        // the shift left from the previous box.
                        if (char.IsDigit(box.BoxValue))
                            xRelocate = (int)xDistance;
                        else if (box.BoxValue == 'X')
                            xRelocate = (int)(xDistance / 2);
                        else if (box.BoxValue == 'O')
                            xRelocate = -(int)xDistance;

                        // One extra pixel is added to the column's X coordinate; Y is the row
                        // position computed above.
                        PointF locationPdf = new PointF((float)xCoords[xAdjusted] + xRelocate + 1,
                                                 (float)yAdjusted);

                        paintManager.DrawText(style, locationPdf, box.BoxValue.ToString(), null);
                    }
                }
            }
        }
        #endregion

        #region Internal Methods
        internal override void ClearSelection(bool supressRedraw)
        {
            // m_selectedBoxIndex2 holds positions in m_boxes from the last SelectDataPoints call.
            // Every such box still in the collection, plus the single selected box, is disabled.
            if (m_boxes != null && m_boxes.Count != 0 && m_selectedBoxIndex2 != null)
            {
                for (int i = 0; i < m_selectedBoxIndex2.Length; i++)
                    if (m_selectedBoxIndex2[i] < m_boxes.Count)
                        m_boxes[m_selectedBoxIndex2[i]].SetEnabled(false);
            }

            // Also disables the single box chosen by SelectBox, provided it is still within range,
            // and then marks nothing as selected.
            if (m_selectedBoxIndex >= 0)
            {
                if (m_boxes != null && m_selectedBoxIndex < m_boxes.Count)
                    m_boxes[m_selectedBoxIndex].SetEnabled(false);
                m_selectedBoxIndex = -1;
            }

            // Callers that redraw afterwards pass true to avoid a second invalidate.
            if (!supressRedraw && parent != null && parent.Parent != null)
            {
                parent.Parent.Invalidate(parent.Bounds);
            }
        }

        internal override void SelectDataPoint(DataPointPair[] pointData)
        {
            // A null array is ignored. Otherwise this only clears the old selection without
            // redrawing and raises a property change; it enables no box itself.
            if (pointData == null) return;

            // clear the previous selection
            ClearSelection(true);

            // set the default property
            OnPropertyChanged();
        }
        #endregion

        /// <summary>
        /// Recalculates point and figure chart.
        /// </summary>
        /// <remarks>If ScaleMode is set to Classic then the box size is not used at all. The use of box size is based 
        /// on conditions: either boxsize property or from close, or from high and low column data.
        /// </remarks>
        public void Calculate()
        {
            // The close path wins whenever close values and dates both exist; high/low is used
            // only otherwise.
            if (closeValues != null && xDates != null)
            {
                if (xDates.Length != closeValues.Length)
                    throw new ApplicationException("The length of 'Close' series do not match the length of 'OlhcSeries_Dates' one.");

                // calculation...
                if (m_scaleMode == PFScaleMode.CustomBoxSize)
                    m_boxes = PointAndFigureChart.ChartPointFigureByClose(closeValues, xDates, (float)m_boxSize, m_reversalAmount);
                else
                    m_boxes = PointAndFigureChart.ChartPointFigureByCloseAndCalssicScale(closeValues, xDates, m_reversalAmount);

            }
            else if (highValues != null && lowValues != null)
            {
                // All three arrays in the high/low path must have the same length, or this throws.
                if (xDates.Length != highValues.Length || highValues.Length != lowValues.Length)
                    throw new ApplicationException("The length of 'Close' series do not match the length of 'OlhcSeries_Dates' and 'Low' series. " +
                        "At this time Point & Figure chart is only based on length of 'Close' data.");

                // calculation...
                if (m_scaleMode == PFScaleMode.CustomBoxSize)
                    m_boxes = PointAndFigureChart.ChartPointFigureByHiLow(highValues, lowValues, xDates, (float)m_boxSize, m_reversalAmount);
                else
                    m_boxes = PointAndFigureChart.ChartPointFigureByHiLowAndClassicScale(highValues, lowValues, xDates, m_reversalAmount);
            }
            else
            {
                // Thrown when neither close values nor both high and low values are present;
                // m_boxes keeps its previous contents.
                throw new ApplicationException("Data not set: PointAndFigureChart requires the data series with Close, or High and Low values.");
            }

            // calculate the X Chart values
            int monthTest = 0;
            int columnTest = 0;
            ArrayList labels = new ArrayList();
            foreach (PfBox box in m_boxes)
            {
                DateTime date = box.XDateTime;
                if (date.Year != monthTest && box.XColumn != columnTest)
                {
                    labels.Add(new TimedPosition(box.XDateTime, box.XColumn));
                    monthTest = box.XDateTime.Year;
                    columnTest = box.XColumn;
                }
            }

            // Ticks are set only when the parent is a PFChartArea.
            PFChartArea chartArea = parent as PFChartArea;
            if (chartArea != null)
            {
                chartArea.XAxis.SetTicks((TimedPosition[])labels.ToArray(typeof(TimedPosition)));
            }

            // for every column sorting the boxes by YBox
            ArrayList chartRanges = new ArrayList();
            ArrayList range = null;
            int columnIndexPrev = 0;
            foreach (PfBox box in m_boxes)
            {
                if (box.XColumn > columnIndexPrev)
                {
                    columnIndexPrev = box.XColumn;
                    range = new ArrayList();
                    chartRanges.Add(range);
                }

                range.Add(box);
            }

            BoxCollection newCollection = new BoxCollection();
            foreach (ArrayList rng in chartRanges)
            {
                // Each column is sorted by price in the direction of its trend, as defined by
                // PfBoxComparer.
                rng.Sort(new PfBoxComparer());

                newCollection.AddRange((PfBox[])rng.ToArray(typeof(PfBox)));
            }

            // The groups are joined back in column order, which Draw's early break depends on.
            m_boxes = newCollection;
            // Each YBox is rounded to 5 decimal places after sorting; for example, 12.3000000001
            // becomes 12.3 before Draw compares and divides it.
            foreach(PfBox thisBox in m_boxes)
                thisBox.YBox = Math.Round(thisBox.YBox, 5);

            if (parent != null && parent.Parent != null)
            {
                parent.Parent.Invalidate(parent.Bounds);
            }
        }

        internal override string GetDefaultName(int index)
        {
            // For example, index 3 gives "PFSeries3".
            return c_objectIdentifier + index;
        }

        #region Private Methods
        void OnStyleChanged(object sender, EventArgs e)
        {
            // Forwards any style change as a property change of this series.
            OnPropertyChanged();
        }

        #endregion
        // index of the box under the cursor
        int m_selectedBoxIndex;
        /// <summary>
        /// Positions in m_boxes enabled by the last SelectDataPoints call; ClearSelection disables
        /// them.
        /// </summary>
        int[] m_selectedBoxIndex2;

        internal void SelectDataPoints(DataPointPair[] pointData)
        {
            // Nothing to select without points or calculated boxes; the old selection is cleared
            // without redrawing before the new one is set.
            if (pointData == null || m_boxes == null || m_boxes.Count == 0) return;

            ClearSelection(true);
            DateTime date = default(DateTime);

            foreach (DataPointPair p in pointData)
            {
                // The date comes from the last pair keyed "OlhcSeries_Dates"; if there is none,
                // default(DateTime) is used and only boxes with that exact value match.
                if (p.Key == "OlhcSeries_Dates")
                    date = (DateTime)p.Value;
            }

            // iteration...
            int pdfBoxesLength = m_boxes.Count;
            ArrayList searchResult = new ArrayList();
            for (int i = 0; i < pdfBoxesLength; i++)
            {
                // Matching needs exact equality, time of day included, and every matching box in
                // every column is enabled.
                if (m_boxes[i].XDateTime == date)
                {
                    m_boxes[i].SetEnabled(true);
                    searchResult.Add(i);
                }
            }
            m_selectedBoxIndex2 = (int[])searchResult.ToArray(typeof(int));

            if (parent != null && parent.Parent != null)
            {
                parent.Parent.Invalidate(parent.Bounds);
            }
        }

        internal void SelectBox(int boxIndex)
        {
            if (m_boxes == null || m_boxes.Count == 0) return;

            // The previous selection is not cleared here; a caller that wants exclusive selection
            // calls ClearSelection first.
            m_selectedBoxIndex = boxIndex;
            m_boxes[boxIndex].SetEnabled(true);
            if (parent != null && parent.Parent != null)
            {
                parent.Parent.Invalidate(parent.Bounds);
            }
        }

        #region Private
        /// <summary>
        /// Calculated boxes, grouped by column and sorted by price within each column once
        /// Calculate finishes.
        /// </summary>
        BoxCollection m_boxes;
        TextStyle m_upStyle;
        TextStyle m_downStyle;
        TextStyle m_selectedStyle;
        #endregion

        #endregion

        #region Serialization/Deserialization
        /// <summary>
        /// Serializes the Series information into the provided XmlTextWriter.
        /// </summary>
        /// <param name="tw">The XMLTextWriter where to write the serialized data to.</param>
        /// <param name="propsDictionary">Dictionary with selected properties.</param>
        /// <param name="serializeSelected">True if only selected properties are serialized, false if we only write non-selected properties.</param>
        /// <param name="culture">The culture string for localization/globalization.</param>
        public override void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, System.Globalization.CultureInfo culture)
        {
            //---see if this series was marked down for some kind of serialization and just check the rank of it
            StringCollection list = null;
            // list holds the property names marked for this series under the "PFSeries" key;
            // specifiedMode means the whole series is marked.
            bool specifiedMode = false;

            // A null dictionary means every property is written.
            if (propsDictionary != null)        // null would mean writing the entire stuff!
                list = (StringCollection)propsDictionary[c_objectIdentifier];

            // make decisions accordingly
            if (!serializeSelected)
            {
                // we write the non-selected items only
                if (list != null && list.Contains(c_objectIdentifier))
                    return;
            }
            else    // serializeSelected == true
            {
                // if mode is illegal, simply terminate request
                if (propsDictionary != null && list == null)
                    return;

                if (list != null && list.Contains(c_objectIdentifier))
                    specifiedMode = true;
            }

            // The Type attribute records the runtime type name next to the root element.
            tw.WriteStartElement(c_rootElement);
            tw.WriteAttributeString(c_typeStr, this.GetType().ToString());

            // serializing the members (attributes first, then elements)
            string strName = "BoxSize";
            // A property is written when there is no dictionary or list, when the whole series is
            // marked, or when its name's membership in list matches the mode. For example, with
            // serializeSelected false and list {"BoxSize"}, BoxSize is skipped and ReversalAmount
            // is written.
            if (propsDictionary == null || list == null || specifiedMode ||
                (serializeSelected == true && list.Contains(strName)) ||
                (serializeSelected == false && !list.Contains(strName)))
                tw.WriteAttributeString(strName, Convert.ToString(m_boxSize, culture));

            strName = "ReversalAmount";
            if (propsDictionary == null || list == null || specifiedMode ||
                (serializeSelected == true && list.Contains(strName)) ||
                (serializeSelected == false && !list.Contains(strName)))
                tw.WriteAttributeString(strName, Convert.ToString(m_reversalAmount, culture));

            strName = "ScaleMode";
            if (propsDictionary == null || list == null || specifiedMode ||
                (serializeSelected == true && list.Contains(strName)) ||
                (serializeSelected == false && !list.Contains(strName)))
                tw.WriteAttributeString(strName, m_scaleMode.ToString());


            strName = "DownTextStyle";
            if (propsDictionary == null || list == null || specifiedMode ||
                (serializeSelected == true && list.Contains(strName)) ||
                (serializeSelected == false && !list.Contains(strName)))
            {
                tw.WriteStartElement(strName);
                // The nested style receives the same dictionary and mode, so its own properties
                // are filtered the same way.
                m_downStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
                tw.WriteEndElement();
            }

            strName = "UpTextStyle";
            if (propsDictionary == null || list == null || specifiedMode ||
                (serializeSelected == true && list.Contains(strName)) ||
                (serializeSelected == false && !list.Contains(strName)))
            {
                tw.WriteStartElement(strName);
                m_upStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
                tw.WriteEndElement();
            }


            // Base properties are written inside the PFSeries element, before it is closed.
            base.Serialize(tw, propsDictionary, serializeSelected, culture);   // base serialization

            tw.WriteEndElement();
        }

        /// <summary>
        /// Deserializes the Series information from the provided XmlTextReader.
        /// </summary>
        /// <param name="tr">The XMLTextReader where to read the serialized data from.</param>
        /// <param name="culture">The culture string for localization/globalization.</param>
        public override void Deserialize(XmlTextReader tr, System.Globalization.CultureInfo culture)
        {
            string strName = "BoxSize";
            // A missing attribute leaves the current value in place.
            string val = tr.GetAttribute(strName);
            if (val != null)
                m_boxSize = Convert.ToDouble(val, culture);

            strName = "ReversalAmount";
            val = tr.GetAttribute(strName);
            if (val != null)
                m_reversalAmount = Convert.ToInt32(val, culture);

            strName = "ScaleMode";
            val = tr.GetAttribute(strName);
            if (val != null)
                m_scaleMode = (PFScaleMode)Enum.Parse(typeof(PFScaleMode), val);

            // An empty element has no child style or Series elements to read.
            if (tr.IsEmptyElement == true) return;

            // see if we can find any
            while (true)
            {
                tr.Read();

                if (tr.NodeType == XmlNodeType.Element)
                {

                    // the element Series.Serialize writes
                    if (tr.Name == "Series")
                        base.Deserialize(tr, culture);

                    else if (tr.Name == "DownTextStyle")
                    {
                        // A new style object replaces the field rather than changing the shared
                        // default it may reference.
                        TextStyle style = new TextStyle();
                        style.Deserialize(tr, culture);
                        m_downStyle = style;
                    }

                    else if (tr.Name == "UpTextStyle")
                    {
                        TextStyle style = new TextStyle();
                        style.Deserialize(tr, culture);
                        m_upStyle = style;
                    }
                }

                // Only the matching end element stops the loop.
                if (tr.NodeType == XmlNodeType.EndElement && tr.Name == c_rootElement)
                    break;
            }
        }

        #endregion
        #region Internal
        /// <summary>
        /// One row of Sort's parallel arrays, so a date and its values move together.
        /// </summary>
        internal struct PricePoint
        {
            public DateTime Date;
            public double Close;
            public double High;
            public double Low;
        }

        // helper is used for sorting
        private class PricePointDateComparer : IComparer
        {
            /// <summary>
            /// Orders points by ascending date; equal dates compare as 0.
            /// </summary>
            public int Compare(object x, object y)
            {
                PricePoint xValue = (PricePoint)x;
                PricePoint yValue = (PricePoint)y;

                if (xValue.Date == yValue.Date)
                    return 0;
                else if (xValue.Date < yValue.Date)
                    return -1;
                else
                    return 1;
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// The root element name and the dictionary key used in Serialize are the same string.
        /// </summary>
        const string c_rootElement = "PFSeries";
        const string c_typeStr = "Type";
        const string c_objectIdentifier = "PFSeries";

        /// <summary>
        /// GetData, validDataNames and SetData rely on these exact names; GetData reads them by
        /// position.
        /// </summary>
        static readonly string[] c_names = new string[] { "OlhcSeries_Dates", "Close", "High", "Low" };

        /// <summary>
        /// Init strings for the default styles, also used as DefaultValue for the style properties;
        /// the three differ only in ForeColor.
        /// </summary>
        const string c_upStyle = "<InitString><item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='Red'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='BorderStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='Font' Value='Arial;8pt'></item><item Name='Orientation' Value='0'></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item><item Name='DrawBorder' Value='False'></item></InitString>";
        const string c_downStyle = "<InitString><item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='Green'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='BorderStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='Font' Value='Arial;8pt'></item><item Name='Orientation' Value='0'></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item><item Name='DrawBorder' Value='False'></item></InitString>";
        const string c_selectedStyle = "<InitString><item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='Blue'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='BorderStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='Font' Value='Arial;8pt'></item><item Name='Orientation' Value='0'></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item><item Name='DrawBorder' Value='False'></item></InitString>";

        /// <summary>
        /// Created once in the static constructor and shared by reference by every series that
        /// keeps the defaults.
        /// </summary>
        static TextStyle s_defaultUpStyle;
        static TextStyle s_defaultDownStyle;
        static TextStyle s_defaultSelectedStyle;

        /// <summary>
        /// Parallel arrays indexed by data point; Sort and Calculate require equal lengths wherever
        /// both arrays are used.
        /// </summary>
        protected DateTime[] xDates;
        protected double[] closeValues;
        protected double[] highValues;
        protected double[] lowValues;
        #endregion

        #region class PfBoxComparer : IComparer
        /// <summary>
        /// Sorts boxes of one column by price. Equal YBox gives 0, and otherwise the first box's
        /// trend sets the direction: Up columns ascend (12, 10, 11 become 10, 11, 12) and Down
        /// columns descend (12, 11, 10). Any other trend compares as 0.
        /// </summary>
        private class PfBoxComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                PfBox xPdfBox = (PfBox)x;
                PfBox yPdfBox = (PfBox)y;
                int value = 0;

                if (xPdfBox.YBox == yPdfBox.YBox)
                {
                    value = 0;
                }
                else
                {
                    if (xPdfBox.Trend == PfTrend.Up)
                    {
                        value = (xPdfBox.YBox < yPdfBox.YBox) ? -1 : 1;
                    }
                    else if (xPdfBox.Trend == PfTrend.Down)
                    {
                        value = (xPdfBox.YBox < yPdfBox.YBox) ? 1 : -1;
                    }
                }

                return value;
            }
        }
        #endregion
    }

    #endregion
}
