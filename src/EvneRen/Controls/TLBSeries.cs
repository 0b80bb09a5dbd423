/*
 * Turns a price sequence into a line-break chart. Calculate walks the prices inherited from
 * XIndependentSeries and appends a TLBDataPoint block each time a price leaves the newest block's
 * range, with a stricter reversal test once three blocks run in one direction. Draw lays the
 * blocks out left to right in equal slots of doubleStep or dateStep starting at firstDouble or
 * firstDate, so a block's x position depends on its index, not on its own dates or values;
 * CalculateDataPoints picks the visible index range and DrawXLabelAtPoint adds tick labels.
 * Selection lives both in each block's isSelected flag and in selectedPointIndex, and insertions,
 * removals and clears of the collection raise OnPropertyChanged. Serialize and Deserialize write
 * and read the five style objects in place, around the base series' own element.
 */
using System;
using System.ComponentModel ;
using System.ComponentModel.Design ;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Collections;
using System.Collections.Specialized ;
using System.Windows.Forms;
using System.Xml ;
using System.Data ;
using System.Media ;
using System.Globalization;

using EvneRen.Common ;
using EvneRen.Collections ;

namespace EvneRen.Controls
{
    /// <summary>
    /// Represents TLB Series
    /// </summary>
    [ToolboxItem(false), ToolboxBitmap(typeof(TLBSeries),"TLBSeries.png")]
    public class TLBSeries : XIndependentSeries
    {
        #region Variables

        // Names of the block prices in GetData and the data point pairs.
        private const string BeginPriceText = "BeginPrice" ;
        private const string EndPriceText = "EndPrice" ;

        /// <summary>
        /// Shared defaults built once by the static constructor from the same init strings as the
        /// DefaultValue attributes; instances are not given these objects but take Clone() of them.
        /// </summary>
        private static LineStyle					stripeBorderDefaultStyle			= null ;
        private LineStyle							stripeBorderStyle					= null;

        private static FillStyle					upStripeFillDefaultStyle			= null ;
        private FillStyle							upStripeFillStyle					= null ;

        private static FillStyle					downStripeFillDefaultStyle			= null ;
        private FillStyle							downStripeFillStyle					= null ;

        /// <summary>
        /// Blocks produced by Calculate, which clears and refills this collection on each run;
        /// Draw, selection and GetData all index into it in order.
        /// </summary>
        private TLBDataPointCollection				points								= null ;
        /// <summary>
        /// Index of the selected block, or -1 for none. It can point past the end after blocks are
        /// removed, so ClearSelection checks the bound before using it.
        /// </summary>
        private int									selectedPointIndex					= -1 ;

        private static LineStyle					selectedBorderDefaultStyle			= null ;
        private LineStyle							selectedBorderStyle					= null ;

        private static FillStyle						selectedFillDefaultStyle			= null ;
        private FillStyle							selectedFillStyle					= null ;

        #endregion

        #region Contructors

        /// <summary>
        /// Creates new TLB Series
        /// </summary>
        public TLBSeries()
        {
            // Each style starts from Clone() of its static default. The runtime runs the static
            // constructor before any instance constructor, so the defaults are not null here.
            this.stripeBorderStyle = ( LineStyle ) stripeBorderDefaultStyle.Clone() ;
            this.upStripeFillStyle = ( FillStyle ) upStripeFillDefaultStyle.Clone() ;
            this.downStripeFillStyle = ( FillStyle ) downStripeFillDefaultStyle.Clone() ;
            this.selectedBorderStyle = ( LineStyle ) selectedBorderDefaultStyle.Clone() ;
            this.selectedFillStyle = ( FillStyle ) selectedFillDefaultStyle.Clone() ;
            this.selectedPointIndex = -1 ;
            this.points = new TLBDataPointCollection() ;
            // These values fix the slot layout used by Draw: block k starts at firstDouble + k *
            // doubleStep on a numeric axis, or at firstDate + k * dateStep on a date axis, and is
            // one step wide. With the values set here block 3 starts at 1 + 3 * 0.5 = 2.5 and ends
            // at 3.0, or 36 hours after firstDate. doublePeriod and timePeriod are the spacing of
            // periodic x labels.
            this.firstDate = DateTime.Now.Subtract( new TimeSpan( 9, 0, 0, 0 ) ) ;
            this.firstDouble = 1 ;
            this.doublePeriod = 0.5 ;
            this.timePeriod = new TimeSpan( 12, 0, 0 ) ;
            this.doubleStep = 0.5 ;
            this.dateStep = new TimeSpan( 12, 0, 0 ) ;

            // Only in debug mode does the up-stripe fill report its edits through
            // xseries_PropertyChanged, which raises OnPropertyChanged on the series.
            if ( ChartControl.DetectDebugMode() )
                this.upStripeFillStyle.PropertyChanged += new EventHandler( xseries_PropertyChanged ) ;

            // Insertions and removals raise OnPropertyChanged; a clear also recomputes the chart
            // area's scale steps and repaints it, see points_collectionCleared.
            this.points.ItemInserted += new TLBDataPointCollection.CollectionChangeHandler( points_ItemInserted ) ;
            this.points.ItemRemoved += new TLBDataPointCollection.CollectionChangeHandler( points_ItemRemoved ) ;
            this.points.collectionCleared += new TLBDataPointCollection.CollectionClearHandler( points_collectionCleared ) ;    

        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value which indicated the line style of the stripe's border.
        /// </summary>
        [DefaultValue(typeof(DefaultLineStyle), "<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>"), Category( "Appearance" ), Description( "Indicated the line style of the stripe's border." )]
        public LineStyle StripeBorderStyle
        {
            get
            {
                return this.stripeBorderStyle ;
            }

            set
            {
                this.stripeBorderStyle = value ;
            }
        }

        /// <summary>
        /// Gets or sets a value which indicated the the fill style of the stripe representing the price increase.
        /// </summary>
        [DefaultValue(typeof(DefaultFillStyle), "<InitString><item Name='BeginColor' Value='Black'></item><item Name='EndColor' Value='White'></item><item Name='GradientStyle' Value='DiagonalUp'></item><item Name='BlendFocus' Value='0'></item><item Name='BackColor' Value='Black'></item><item Name='ForeColor' Value='White'></item><item Name='HatchStyle' Value='LargeGrid'></item><item Name='ImagePosition' Value='Tile'></item><item Name='FillType' Value='Color'></item></InitString>"), Category( "Appearance" ), Description( "Indicated the the fill style of the stripe representing the price increase." )]
        public FillStyle UpStripeFillStyle
        {
            get
            {
                return this.upStripeFillStyle ;
            }

            set
            {
                // The handler is detached from the old style before the swap and attached to the
                // new one after it, so the old object stops raising changes for this series.
                // Removal works with a fresh delegate because delegates compare equal by target
                // and method. A null value is stored but never hooked.
                if ( ChartControl.DetectDebugMode() && this.upStripeFillStyle != null )
                    upStripeFillStyle.PropertyChanged -= new EventHandler( xseries_PropertyChanged ) ;

                this.upStripeFillStyle = value ;

                if ( ChartControl.DetectDebugMode() && this.upStripeFillStyle != null )
                    this.upStripeFillStyle.PropertyChanged += new EventHandler( xseries_PropertyChanged ) ;
            }
        }

        /// <summary>
        /// Gets or sets a value which indicated the fill style of the stripe representing the price decrease.
        /// </summary>
        [DefaultValue(typeof(DefaultFillStyle), "<InitString><item Name='BeginColor' Value='White'></item><item Name='EndColor' Value='White'></item><item Name='GradientStyle' Value='DiagonalUp'></item><item Name='BlendFocus' Value='0'></item><item Name='BackColor' Value='Black'></item><item Name='ForeColor' Value='Black'></item><item Name='HatchStyle' Value='LargeGrid'></item><item Name='ImagePosition' Value='Tile'></item><item Name='FillType' Value='Color'></item></InitString>"), Category( "Appearance" ), Description( "Indicated the fill style of the stripe representing the price decrease." )]
        public FillStyle DownStripeFillStyle
        {
            get
            {
                return this.downStripeFillStyle ;
            }

            set
            {
                this.downStripeFillStyle = value ;
            }
        }

        /// <summary>
        /// Gets the <see cref="TLBDataPointCollection"/> object holding the data points of this series.
        /// </summary>
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ), Browsable( false )]
        public TLBDataPointCollection DataPoints
        {
            // Returns the live collection held by the series; its content is replaced on every
            // Calculate, so blocks added here are lost on the next run.
            get
            {
                return this.points ;
            }
        }

        /// <summary>
        /// A line style that is used to draw a data point in the selected state.
        /// </summary>
        [DefaultValue(typeof(DefaultLineStyle), "<InitString><item Name='Color' Value='Red'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>"), Category( "Appearance" ), Description( "A line style that is used to draw a data point in the selected state." )]
        public LineStyle SelectedBorderStyle
        {
            get
            {
                return this.selectedBorderStyle ;
            }

            set
            {
                // Same detach, assign, attach order as UpStripeFillStyle, done only in debug mode.
                if ( ChartControl.DetectDebugMode() && selectedBorderStyle != null )
                    selectedBorderStyle.PropertyChanged -= new EventHandler( xseries_PropertyChanged ) ;

                this.selectedBorderStyle = value ;

                if ( ChartControl.DetectDebugMode() && selectedBorderStyle != null )
                    selectedBorderStyle.PropertyChanged += new EventHandler( xseries_PropertyChanged ) ;
            }
        }

        /// <summary>
        /// A fill style that is used to draw a data point in the selected state.
        /// </summary>
        [DefaultValue(typeof(DefaultFillStyle), "<InitString><item Name='BeginColor' Value='White'></item><item Name='EndColor' Value='White'></item><item Name='GradientStyle' Value='DiagonalUp'></item><item Name='BlendFocus' Value='0'></item><item Name='BackColor' Value='Black'></item><item Name='ForeColor' Value='Green'></item><item Name='HatchStyle' Value='LargeGrid'></item><item Name='ImagePosition' Value='Tile'></item><item Name='FillType' Value='Color'></item></InitString>"), Category( "Appearance" ), Description( "A fill style that is used to draw a data point in the selected state." )]
        public FillStyle SelectedFillStyle
        {
            get
            {
                return this.selectedFillStyle ;
            }

            set
            {
                if ( ChartControl.DetectDebugMode() && selectedFillStyle != null )
                    selectedFillStyle.PropertyChanged -= new EventHandler( xseries_PropertyChanged ) ;

                this.selectedFillStyle = value ;

                if ( ChartControl.DetectDebugMode() && selectedFillStyle != null )
                    selectedFillStyle.PropertyChanged += new EventHandler( xseries_PropertyChanged ) ;
            }
        }
        #endregion



        /// <summary>
        /// Returns null for an empty series. Otherwise it keeps the base result and puts a zero
        /// time step with the height of the lowest block into entry 1, which the base array must
        /// have. For blocks 10 to 12, 12 to 13 and 13 to 16 the heights are 2, 1 and 3, so
        /// ValueStep becomes 1.
        /// </summary>
        internal override AxisStep[] GetMinimumStep()
        {
            AxisStep[] retVal = null ;

            if ( this.points.Count == 0 )
                return null ;

            retVal = base.GetMinimumStep() ;

            AxisStep cur = new AxisStep( new TimeSpan( 0L ), ( double )0 ) ;
            // Seeded from block 0 so a one-block series yields that block's height; the loop then
            // visits block 0 again without effect.
            double minRange = Math.Abs( this.points[0].BeginPrice - this.points[0].EndPrice ) ;
            double delta ;
            foreach ( TLBDataPoint point in this.points )
            {
                delta = Math.Abs( point.BeginPrice - point.EndPrice ) ;
                if ( delta < minRange )
                    minRange = delta ;
            }
            cur.ValueStep = minRange ;
            // Entry 0 of the base result is kept; only entry 1 is replaced.
            retVal[1] = cur ;

            return retVal ;
        }

        #region Public Methods

        /// <summary>
        /// Removes all data points from the series
        /// </summary>
        public override void Clear()
        {
            // Empties the blocks, then recomputes the area's scale steps and, in AutoScaleMode,
            // resets the scale to its default. The area is not touched when the parent is not a
            // CartesianChartArea.
            this.points.Clear() ;
            CartesianChartArea area = this.parent as CartesianChartArea ;
            if ( area != null )
            {
                area.UpdateScaleSteps() ;
                if ( area.AutoScaleMode )
                    area.SetScaleToDefault() ;
            }
        }

        /// <summary>
        /// Retrieves an array of the specified series data.
        /// </summary>
        /// <param name="seriesName">The name of the data to be returned</param>
        /// <returns>An array of the specified data.</returns>
        /// <remarks>
        /// The following string values are supported: StartDate, EndDate, StartValue, EndValue, BeginPrice and EndPrice.
        /// </remarks>
        public override Array GetData( string seriesName )
        {
            // Keys the base series knows are answered there first; only when it returns null are
            // the block keys tried.
            Array retVal = base.GetData( seriesName ) ;
            if ( retVal != null )
                return retVal ;

            // A missing or empty collection returns null, not an empty array.
            if ( this.points == null || this.points.Count == 0 )
                return null ;

            bool isFound = false ;
            int count = points.Count ;
            // Values are boxed into an object array in collection order; for the key StartValue
            // and three blocks the result is three boxed doubles. An unknown key matches no case,
            // isFound stays false and the null from the base call is returned.
            object[] data = new object[count] ;
            for ( int i = 0 ; i < count ; i++ )
            {
                TLBDataPoint point = this.points[i] ;
                switch ( seriesName )
                {
                    case startDate:
                        data[i] = point.StartDate ;
                        isFound = true ;
                        break ;

                    case endDate:
                        data[i] = point.EndDate ;
                        isFound = true ;
                        break ;

                    case startValue:
                        data[i] = point.StartValue ;
                        isFound = true ;
                        break ;

                    case endValue:
                        data[i] = point.EndValue ;
                        isFound = true ;
                        break ;

                    case BeginPriceText:
                        data[i] = point.BeginPrice ;
                        isFound = true ;
                        break ;

                    case EndPriceText:
                        data[i] = point.EndPrice ;
                        isFound = true ;
                        break ;
                }
            }

            if ( isFound )
                retVal = data ;

            return retVal ;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Rendering method.
        /// </summary>
        /// <param name="paintManager">A class responsible for drawing the element of TLB series.</param>
        public override void Draw( PaintManager paintManager )
        {
            if ( points.Count == 0 )
                return ;

            // curPoint is the slot cursor that DrawDataPoint moves on for each block and that the
            // label methods read for placement.
            TimestampedValue curPoint = new TimestampedValue() ;
            // scale is only changed by the label method, which in periodic mode seeds
            // it from the first block's StartDate or StartValue.
            TimestampedValue scale = new TimestampedValue() ;
            int startIndex, endIndex ;
            // startIndex and endIndex bound the blocks inside the x axis range; -1 in either means
            // nothing is visible and nothing is drawn.
            CalculateDataPoints( this.GetNextIndex(), this.points, out startIndex, out endIndex ) ;
            if ( startIndex == -1 || endIndex == -1 )
                return ;

            // Block 0 goes first with first set to true, which seeds curPoint at firstDate and
            // firstDouble; it is painted only when it is itself the first visible block.
            bool isFirstBar = startIndex == 0 ;
            DrawDataPoint( this.points[0], curPoint, paintManager, true, isFirstBar ) ;
            bool isOutOfAxis = false ;
            // Calculate stores StartValue -1 or StartDate DateTime(0) in block 0 when it had no x
            // values or dates; if that holds for the current axis type, no block gets a label.
            if ( ( this.GetNextIndex().AxisScale == AxisScale.Numeric && this.points[0].StartValue == -1 ) ||
                ( this.GetNextIndex().AxisScale == AxisScale.DateTime && this.points[0].StartDate == new DateTime( 0 ) ) )
                isOutOfAxis = true ;
            if ( !isOutOfAxis )
                DrawXLabelAtPoint( curPoint, scale, this.points[0], true, paintManager, isFirstBar ) ;

            // DrawDataPoint runs for every block, visible or not, because each call moves curPoint
            // one slot on; skipping hidden blocks would shift every later block left by one slot.
            // isFirstBar only decides whether the block and its label are painted.
            for ( int i = 1 ; i < points.Count ; i++ )
            {
                isFirstBar = i >= startIndex && i <= endIndex ;
                DrawDataPoint( this.points[i], curPoint, paintManager, false, isFirstBar ) ;
                if ( !isOutOfAxis )
                    DrawXLabelAtPoint( curPoint, scale, this.points[i], false, paintManager, isFirstBar ) ;
            }
        }


        /// <summary>
        /// Clears selection on all data points in the series.
        /// </summary>
        internal override void ClearSelection( bool supressRedraw )
        {
            if ( selectedPointIndex != -1 )
            {
                // The stored index may lie past the end after blocks were removed or the series
                // recalculated; then only the index is reset.
                if ( selectedPointIndex < this.points.Count )
                    this.points[selectedPointIndex].isSelected = false ;
                selectedPointIndex = -1 ;
                // Callers that select right after clearing pass true, so the redraw happens once
                // at the end of their own work.
                if ( !supressRedraw )
                    OnPropertyChanged() ;
            }
        }

        /// <summary>
        /// Selects a data point on the chart control.
        /// </summary>
        /// <param name="pointData">Array of data point data.</param>
        /// <remarks>
        /// <para>Only the following keys are valid: StartDate, EndDate, StartValue, EndValue, BeginPrice, EndPrice.</para>
        /// <para>You can use this method to highlight a data point on the chart control. If more then one data point contains this point’s data, 
        /// the first one is selected.
        /// </para>
        /// </remarks>
        internal override void SelectDataPoint( Series.DataPointPair[] pointData )
        {
            // A null array returns before the old selection is cleared, so the current selection
            // stays.
            if ( pointData == null )
                return ;

            ClearSelection( true ) ;
            // Builds a template block from the keys; only StartValue and EndValue, or StartDate
            // and EndDate, are compared below, and BeginPrice and EndPrice play no part in the
            // match.
            TLBDataPoint point = GetDataPointFromArray( pointData ) ;

            if ( point != null )
            {
                SortingMode sortingMode = SortingMode.SortByValue ;
                // The sorting mode from the base series decides which pair of block bounds is
                // compared.
                GetSortingMode( out sortingMode ) ;
                int count = this.points.Count ;
                int pointIndex = -1 ;
                for ( int i = 0 ; i < count ; i++ )
                {
                    TLBDataPoint p = this.points[i] ;
                    if ( sortingMode == SortingMode.SortByValue )
                    {
                        // A nonzero difference between two doubles is never below double.Epsilon,
                        // so this is an exact match; a NaN value never matches.
                        if ( Math.Abs( p.StartValue - point.StartValue ) < double.Epsilon &&
                            Math.Abs( p.EndValue - point.EndValue ) < double.Epsilon )
                        {
                            pointIndex = i ;
                            break ;
                        }
                    }

                    else
                    {
                        if ( p.StartDate == point.StartDate && p.EndDate == point.EndDate )
                        {
                            pointIndex = i ;
                            break ;
                        }
                    }
                }

                // When no block matches, the selection stays cleared, and OnPropertyChanged is
                // still raised below.
                if ( pointIndex != -1 )
                {
                    this.points[pointIndex].isSelected = true ;
                    // The flag on the block makes DrawDataPoint use the selected styles; the index
                    // lets ClearSelection find that block again.
                    this.selectedPointIndex = pointIndex ;
                }
            }

            OnPropertyChanged() ;
        }

        /// <summary>
        /// Selects a data point on the chart control.
        /// </summary>
        /// <param name="pointData">Array of source data point data.</param>
        /// <remarks>
        /// <para>Only the following keys are valid: Value, Date, ClosePrice.</para>
        /// <para>You can use this method to highlight a data point on the chart control. If more then one data point contains this point’s data, 
        /// the first one is selected.
        /// </para>
        /// </remarks>
        internal override void SelectDataPointBySourceData( Series.DataPointPair[] pointData )
        {
            if ( pointData == null )
                return ;

            ClearSelection( true ) ;

            DateTime date = new DateTime() ;
            double price = 0 ;
            // Unboxing needs the exact type: the XValue entry must be a boxed double and the
            // XDate entry a boxed DateTime, or the cast throws. Keys left out keep 0 or
            // default(DateTime).
            foreach ( Series.DataPointPair data in pointData )
            {
                if ( data.Key == XIndependentSeries.xValue )
                    price = ( double ) data.Value ;
                else if ( data.Key == XIndependentSeries.xDate )
                    date = ( DateTime ) data.Value ;
                else if ( data.Key == XIndependentSeries.price )
                {
                    double closePrice = ( double ) data.Value ;
                }
            }

            // The loop selects the first block whose range contains the value or date, bounds
            // included, so a value on a boundary shared by two blocks selects the earlier one.
            // Example: blocks spanning 1 to 3 and 3 to 5 with value 3 select index 0. A key left
            // out compares as 0 or default(DateTime), which selects a block only if its range
            // covers that value.
            SortingMode sortingMode = SortingMode.SortByValue ;
            GetSortingMode( out sortingMode ) ;

            int count = this.points.Count ;
            TLBDataPoint p ;
            for ( int i = 0 ; i < count ; i++ )
            {
                p = this.points[i] ;
                if ( sortingMode == SortingMode.SortByValue )
                {
                    if ( price >= p.StartValue && price <= p.EndValue )
                    {
                        this.points[i].isSelected = true ;
                        this.selectedPointIndex = i ;
                        break ;
                    }
                }
                else
                {
                    if ( date >= p.StartDate && date <= p.EndDate )
                    {
                        this.points[i].isSelected = true ;
                        this.selectedPointIndex = i ;
                        break ;
                    }
                }
            }

            OnPropertyChanged() ;
        }

        /// <summary>
        /// Gets the property names for the <see cref="TLBDataPoint"/> class.
        /// </summary>
        internal override string[] GetDataPointPropNames()
        {
            // The same six keys that GetData and GetDataPointFromArray accept.
            string[] retVal ;
            string[] propStrings = new string[] { 
                                 startDate, 
                                 endDate,
                                 startValue, 
                                 endValue,
                                 BeginPriceText, 
                                 EndPriceText,                                  
                             } ;
            retVal = propStrings ;
            return retVal ;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Builds a template block from key and value pairs: pairs with a null value are skipped,
        /// unknown keys are ignored, and keys left out keep the block's initial values. Each value
        /// must be boxed in the exact type, DateTime for the two date keys and double for the rest,
        /// or the unboxing cast throws.
        /// </summary>
        private TLBDataPoint GetDataPointFromArray( Series.DataPointPair[] pointData )
        {
            if ( pointData == null )
                return null ;

            TLBDataPoint retVal = new TLBDataPoint() ;
            foreach ( Series.DataPointPair d in pointData )
            {
                if ( d.Value != null )
                {
                    if ( d.Key == startDate )
                        retVal.StartDate = ( DateTime ) d.Value ;
                    else
                        if ( d.Key == endDate )
                        retVal.EndDate = ( DateTime ) d.Value ;

                    // A separate chain from the date keys above; a key handled there matches
                    // nothing here, so no pair sets two fields.
                    if ( d.Key == startValue )
                        retVal.StartValue = ( double ) d.Value ;
                    else if ( d.Key == endValue )
                        retVal.EndValue = ( double ) d.Value ;
                    else if ( d.Key == BeginPriceText )
                        retVal.BeginPrice = ( double ) d.Value ;
                    else if ( d.Key == EndPriceText )
                        retVal.EndPrice = ( double ) d.Value ;
                }
            }

            return retVal ;
        }
        /// <summary>
        /// Calculate the index of the data points which will ne be drawen.
        /// </summary>
        /// <param name="scale">An x scale with which data will be drawing.</param>
        /// <param name="points">An array of data points.</param>
        /// <param name="from">A start index of points</param>
        /// <param name="to">An end index of points</param>
        private void CalculateDataPoints( Axis scale, TLBDataPointCollection points, out int from, out int to )
        {
            // Both outputs start at -1, which the caller reads as nothing to draw; an empty
            // collection or a null axis leaves them so.
            from = to = -1 ;
            if ( points.Count == 0 || scale == null )
                return ;

            AxisScale scaleType = scale.AxisScale ;
            if ( scaleType == AxisScale.Numeric )
            {
                // start and end are the screen x of the axis minimum and maximum; the tests below
                // assume x grows with the value.
                int start = scale.CoordinateConverter.FromDoubleToScreen( scale.NumericScale.MinValue ) ;
                int end = scale.CoordinateConverter.FromDoubleToScreen( scale.NumericScale.MaxValue ) ;
                int count = points.Count ;
                // curValue walks the same slots Draw uses, one doubleStep per block from
                // firstDouble, so block i is tested at the left edge of its slot.
                double curValue = firstDouble ;
                for ( int i = 0 ; i < count ; i++ )
                {
                    int curX = scale.CoordinateConverter.FromDoubleToScreen( curValue ) ;
                    // The first slot at or right of the axis start sets from, one block earlier,
                    // because that block's slot may reach into the view. Example: firstDouble 1,
                    // step 0.5 and an axis from 2 to 3 give slots at 1, 1.5, 2, 2.5, 3 and 3.5;
                    // block 2 starts at 2, so from becomes 1, and block 5 at 3.5 is the first past
                    // the end, so to becomes 5.
                    if ( curX >= start && from == -1 )
                    {
                        if ( curX > end )
                        {
                            // A data doesn't fit in the X scale
                            if ( i == 0 )
                                return ;
                            // This first slot already lies past the end, so only the block before
                            // it, whose slot may overlap the view, and this block are kept.
                            from = i - 1 ;
                            to = i ;
                            break ;
                        }
                        if ( i > 0 )
                            from = i - 1 ;
                        else
                            from = i ;
                    }
                    // Calculate last point that fits in the clip area
                    if ( curX > end && to == -1 )
                        to = i ;

                    // When every slot starts left of the axis, the last block still counts if its
                    // right edge, one step further on, reaches the start.
                    if ( from == -1 && i == count - 1 )
                    {
                        TLBDataPoint point = points[i] ;
                        // stepWidth is the slot's screen width, the distance to the next slot
                        // start.
                        float stepWidth = Math.Abs( scale.CoordinateConverter.FromDoubleToScreen( curValue + doubleStep ) - scale.CoordinateConverter.FromDoubleToScreen( curValue ) ) ;
                        if ( curX + stepWidth >= start )
                        {
                            to = i ;
                            from = i ;
                        }
                    }
                    // Once both bounds are known, the remaining blocks need not be visited.
                    if ( from != -1 && to != -1 )
                        break ;

                    curValue = curValue + doubleStep ;
                }
                if ( from != -1 && to == -1 )
                    // All data from first fit in the clip area
                    to = count - 1 ;
                if ( from == -1 && to == -1 )
                    return ;
            }

            else
            {
                // The same walk on a date axis with dateStep from firstDate. When even the last
                // block's slot ends before the axis start, this branch returns at once instead of
                // finishing the loop; both bounds are -1 in either case.
                int start = scale.CoordinateConverter.FromDateToScreen( scale.DateTimeScale.MinDate ) ;
                int end = scale.CoordinateConverter.FromDateToScreen( scale.DateTimeScale.MaxDate ) ;
                int count = points.Count ;
                DateTime curDate = firstDate ;
                for ( int i = 0 ; i < count ; i++ )
                {
                    int curX = scale.CoordinateConverter.FromDateToScreen( curDate ) ;
                    if ( curX >= start && from == -1 )
                    {
                        if ( curX > end )
                        {
                            // A data doesn't fit in the X scale
                            if ( i == 0 )
                                return ;
                            from = i - 1 ;
                            to = i ;
                            break ;
                        }
                        if ( i > 0 )
                            from = i - 1 ;
                        else
                            from = i ;
                    }
                    // Calculate last point that fits in the clip area
                    if ( curX > end && to == -1 )
                        to = i ;

                    if ( from == -1 && i == count - 1 )
                    {
                        TLBDataPoint point = points[i] ;
                        float stepWidth = Math.Abs( scale.CoordinateConverter.FromDateToScreen( curDate + dateStep ) - scale.CoordinateConverter.FromDateToScreen( curDate ) ) ;
                        if ( curX + stepWidth >= start )
                        {
                            to = i ;
                            from = i ;
                        }
                        else
                            return ;
                    }
                    if ( from != -1 && to != -1 )
                        break ;

                    curDate = curDate + dateStep ;
                }
                if ( from != -1 && to == -1 )
                    // All data from first fit in the clip area
                    to = count - 1 ;
                if ( from == -1 && to == -1 )
                    return ;
            }
        }

        /// <summary>
        /// Draws TLB data point.
        /// </summary>
        /// <param name="point">A data to draw.</param>
        /// <param name="scale">X scale.</param>
        /// <param name="paintManager">Paint manager.</param>
        /// <param name="first">Is this the first point in the series.</param>
        /// <param name="isFirstBar">Should Bar to be drawened.</param>
        private void DrawDataPoint( TLBDataPoint point, TimestampedValue scale, PaintManager paintManager, bool first, bool isFirstBar )
        {
            int curX = 0 ;
            float width = 0 ;
            Axis clAxis = this.GetNextIndex();
            Axis scaleAxis = this.GetValidDataNames() ;

            // The first call seeds the cursor; every later call moves both fields one step,
            // whatever the axis type, so the caller must pass the same TimestampedValue for all
            // blocks in order.
            if ( first )
            {
                scale.Timestamp = firstDate ;
                scale.Weight = firstDouble ;
            }
            else
            {
                scale.Timestamp += dateStep ;
                scale.Weight += doubleStep ;
            }

            // Calculate start of x pos
            if ( clAxis.AxisScale == AxisScale.DateTime )
            {
                // Width is the screen distance to the next slot, so blocks sit edge to edge; on a
                // date axis of 100 pixels per day with a 12-hour step each block is 50 pixels
                // wide.
                curX = clAxis.CoordinateConverter.FromDateToScreen( scale.Timestamp ) ;
                width = clAxis.CoordinateConverter.FromDateToScreen( scale.Timestamp + dateStep ) - curX ;
            }
            else
            {
                curX = clAxis.CoordinateConverter.FromDoubleToScreen( scale.Weight ) ;
                width = clAxis.CoordinateConverter.FromDoubleToScreen( scale.Weight + doubleStep ) - curX ;
            }

            // Prices map through the axis from GetValidDataNames, while x positions use the one
            // from GetNextIndex.
            int yStart = scaleAxis.CoordinateConverter.FromDoubleToScreen( point.BeginPrice ) ;
            int yEnd = scaleAxis.CoordinateConverter.FromDoubleToScreen( point.EndPrice ) ;

            // Only blocks in the visible range are painted; the cursor above has moved either way.
            if ( isFirstBar )
            {
                // The rectangle starts at the smaller screen y, so its height is never negative.
                // When BeginPrice maps to the smaller y the down fill is used, otherwise the up
                // fill, and equal values take the up fill with zero height. A selected block uses
                // the selected fill and border in place of both.
                if ( yStart < yEnd )
                {
                    if ( point.isSelected )
                        paintManager.DrawRectangle( this.selectedFillStyle, this.selectedBorderStyle, new RectangleF( curX, yStart, width, ( yEnd - yStart ) ), null ) ;
                    else
                        paintManager.DrawRectangle( this.downStripeFillStyle, this.stripeBorderStyle, new RectangleF( curX, yStart, width, ( yEnd - yStart ) ), null ) ;
                }
                else
                {
                    if ( point.isSelected )
                        paintManager.DrawRectangle( this.selectedFillStyle, this.selectedBorderStyle, new RectangleF( curX, yEnd, width, ( yStart - yEnd ) ), null ) ;
                    else
                        paintManager.DrawRectangle( this.upStripeFillStyle, this.stripeBorderStyle, new RectangleF( curX, yEnd, width, ( yStart - yEnd ) ), null ) ;
                }
            }
        }

        private void DrawXLabelAtPoint( TimestampedValue point, TimestampedValue scalePoint, TLBDataPoint dataPoint, bool first, PaintManager paintManager, bool isFirstBar )
        {
            TickMarker xLabelAtPoint = new TickMarker() ;
            xLabelAtPoint.Settings = defaultTick ;
            // In periodic mode the tick value is not set here: scalePoint is only seeded from
            // the first block, and the periodic branch below sets the value. In AtSignificantPoints
            // mode the tick shows the block's end.
            if ( this.XLabelsType != XLabelsType.AtSignificantPoints )
            {
                if ( first )
                {
                    if ( this.GetNextIndex().AxisScale == AxisScale.DateTime )
                        scalePoint.Timestamp = dataPoint.StartDate ;
                    else
                        scalePoint.Weight = dataPoint.StartValue ;
                }
            }
            else
            {
                if ( this.GetNextIndex().AxisScale == AxisScale.DateTime )
                    xLabelAtPoint.DateValue = dataPoint.EndDate ;
                else
                    xLabelAtPoint.NumericValue = dataPoint.EndValue ;
            }

            // AtSignificantPoints labels every visible block with its own end, placed at its slot.
            if ( XLabelsType == XLabelsType.AtSignificantPoints )
            {
                DrawXLabelAtPoint( xLabelAtPoint, point, paintManager, isFirstBar ) ;
            }
            else
            {
                // Periodic mode draws a label only when the period mark lies within this block's
                // StartDate to EndDate or StartValue to EndValue range, and the label shows the
                // mark itself. The mark then advances by timePeriod or doublePeriod until it
                // passes the block's end, so a block gets at most one label. Example: a block from
                // 2 to 4 with the mark at 2.5 and doublePeriod 0.5 draws 2.5 and leaves the mark
                // at 4.5. The loop ends only because the period is positive.
                if ( IsDomainPoint( dataPoint, scalePoint ) )
                {
                    // Both fields are copied, so the marker holds the mark whatever the axis type.
                    xLabelAtPoint.DateValue = scalePoint.Timestamp ;
                    xLabelAtPoint.NumericValue = scalePoint.Weight ;
                    DrawXLabelAtPoint( xLabelAtPoint, point, paintManager, isFirstBar ) ;
                    while ( IsDomainPoint( dataPoint, scalePoint ) )
                    {
                        if ( this.GetNextIndex().AxisScale == AxisScale.DateTime )
                            scalePoint.Timestamp += this.timePeriod ;
                        else
                            scalePoint.Weight += this.doublePeriod ;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing for blocks outside the visible range.
        /// </summary>
        private void DrawXLabelAtPoint( TickMarker xLabelAtPoint, TimestampedValue point, PaintManager paintManager, bool isFirstBar )
        {
            if ( !isFirstBar )
                return ;

            xLabelAtPoint.ParentAxis = this.GetNextIndex() ;
            // The text is taken while the marker still holds the caller's value; the lines below
            // then move the marker to the middle of the block's slot, so point.Weight 2.5 with
            // doubleStep 0.5 places it at 2.75.
            xLabelAtPoint.Settings.Label.Text = xLabelAtPoint.FormatValue() ;
            if ( this.GetNextIndex().AxisScale == AxisScale.DateTime )
                xLabelAtPoint.DateValue = point.Timestamp + new TimeSpan( dateStep.Ticks / 2 ) ;
            else
                xLabelAtPoint.NumericValue = point.Weight + doubleStep / 2 ;

            // Clips to the plot area's horizontal span but the chart's full height, so a label can
            // reach into the margin above or below the plot but not past its left or right edge;
            // the previous clip is restored after drawing.
            Graphics g = ( paintManager as GraphicsPaintManager ).GetGraphics() ;
            Region oldClip = g.Clip ;
            Rectangle chartBounds = parent.Parent.ClientRectangle ;
            Rectangle caBounds = ResourceImages.ToRectangle( ( parent as CartesianChartArea ).GetPlotArea() ) ;
            g.Clip = new Region( new Rectangle( caBounds.Left, chartBounds.Top, 
                caBounds.Width, chartBounds.Height ) ) ;
            xLabelAtPoint.Draw( paintManager ) ;
            g.Clip = oldClip ;
        }

        /// <summary>
        /// Inclusive on both ends: for a block from 2 to 4, marks 2 and 4 count and 4.5 does not.
        /// </summary>
        private bool IsDomainPoint( XIndependentDataPoint dataPoint, TimestampedValue xPoint )
        {
            bool retVal = false ;
            if ( this.GetNextIndex().AxisScale == AxisScale.DateTime )
                retVal = xPoint.Timestamp >= dataPoint.StartDate && xPoint.Timestamp <= dataPoint.EndDate ;
            else
                retVal = xPoint.Weight >= dataPoint.StartValue && xPoint.Weight <= dataPoint.EndValue ;

            return retVal ;
        }
        #endregion

        #region Calculate Series
        public override void Calculate()
        {
            base.Calculate() ;
            // Blocks are cleared before the length check, so a series that makes no block is left
            // empty.
            points.Clear() ;
            // With fewer than two prices there is nothing to compare, and no block is made.
            if ( this.prices.Length < 2 )
                return ;
            TLBDataPoint newPoint = null ;
            TLBDataPoint otherPoint = null ;
            // ybase holds the end price of the newest block and is the reference each price is
            // compared with; prices that add no block leave it unchanged.
            double ybase = this.prices[0] ;
            double change = 0 ;
            // direction counts the blocks of the current run, positive when rising and negative
            // when falling; at an absolute value of three or more the reversal rule below replaces
            // the plain range test.
            int direction = 0 ;
            for ( int i = 1 ; i < this.prices.Length ; i ++ )
            {
                change = this.prices[i] - ybase ;
                // A price equal to ybase changes nothing.
                if ( Math.Abs( change ) > 0 )
                {
                    // The first differing price opens block 0 from prices[0] to that price. Its
                    // start is taken from index 0 of xValues or xDates, with -1 or DateTime(0)
                    // when they are null; Draw reads those values to leave out all labels.
                    if ( this.points.Count == 0 )
                    {
                        newPoint = new TLBDataPoint() ;
                        newPoint.BeginPrice = ybase ;
                        ybase += change ;
                        newPoint.EndPrice = ybase ;
                        direction += change > 0 ? 1 : -1 ;
                        if ( this.xValues != null )
                            newPoint.StartValue = this.xValues[0] ;
                        else
                            newPoint.StartValue = -1 ;
                        if ( this.xDates != null )
                            newPoint.StartDate = this.xDates[0] ;
                        else
                            newPoint.StartDate = new DateTime( 0 ) ;
                        points.Add( newPoint ) ;
                    }
                    else
                        if ( Math.Abs( direction ) >= 3 )
                    {
                        // After three blocks in one direction, otherYmax and otherYmin come from
                        // the newest block, and otherPoint is the first of the last three blocks.
                        // A move against the run needs a price at or past that block's BeginPrice;
                        // a move with the run needs only a price past ybase.
                        otherPoint = ( TLBDataPoint ) points[points.Count - 1] ;
                        double otherYmax = Math.Max( otherPoint.BeginPrice, otherPoint.EndPrice ), otherYmin = Math.Min( otherPoint.BeginPrice, otherPoint.EndPrice ) ;
                        otherPoint = ( TLBDataPoint ) points[points.Count - 3] ;
                        // Example: the falling run 20 to 18, 18 to 16, 16 to 14 has direction -3
                        // and otherPoint 20 to 18. A price of 21 reaches 20, so a block from 16 up
                        // to 21 is added and direction becomes 1; a price of 19 adds nothing; a
                        // price of 13 adds a block from 14 to 13 and direction stays -3.
                        if ( direction < 0 )
                        {
                            if ( change > 0 )
                            {
                                if ( otherPoint.BeginPrice <= ybase + change )
                                {
                                    // The open block is passed with false at price index i and the
                                    // new block with true at the same index; this pair of calls
                                    // comes with every added block after the first.
                                    UpdateDataPoint( newPoint, i, false ) ;
                                    newPoint = new TLBDataPoint() ;
                                    newPoint.BeginPrice = otherYmax ;
                                    ybase += change ;
                                    newPoint.EndPrice = ybase ;
                                    points.Add( newPoint ) ;
                                    UpdateDataPoint( newPoint, i, true ) ;
                                    direction = 1 ;
                                }
                            }
                            else
                            {
                                UpdateDataPoint( newPoint, i, false ) ;
                                newPoint = new TLBDataPoint() ;
                                newPoint.BeginPrice = otherYmin ;
                                ybase += change ;
                                newPoint.EndPrice = ybase ;
                                points.Add( newPoint ) ;
                                UpdateDataPoint( newPoint, i, true ) ;
                            }
                        }
                        else
                        {
                            // Mirror for a rising run: a fall must reach the BeginPrice of the
                            // first of the last three blocks, and the new block starts at the
                            // newest block's bottom; a rise adds a block from its top and leaves
                            // direction as it is.
                            if ( change < 0 )
                            {
                                if ( otherPoint.BeginPrice >= ybase + change )
                                {
                                    UpdateDataPoint( newPoint, i, false ) ;
                                    newPoint = new TLBDataPoint() ;
                                    newPoint.BeginPrice = otherYmin ;
                                    ybase += change ;
                                    newPoint.EndPrice = ybase ;
                                    points.Add( newPoint ) ;
                                    UpdateDataPoint( newPoint, i, true ) ;
                                    direction = -1 ;
                                }
                            }
                            else
                            {
                                UpdateDataPoint( newPoint, i, false ) ;
                                newPoint = new TLBDataPoint() ;
                                newPoint.BeginPrice = otherYmax ;
                                ybase += change ;
                                newPoint.EndPrice = ybase ;
                                points.Add( newPoint ) ;
                                UpdateDataPoint( newPoint, i, true ) ;
                            }
                        }
                    }
                    else
                    {
                        // Any price outside the last block's range opens a block from the crossed
                        // edge to the price. Prices inside the range are ignored. Example: for a
                        // last block from 10 to 12, a price of 9 adds a block from 10 to 9, and a
                        // price of 11 adds nothing. direction counts the blocks of the current
                        // run (negative when falling), so the three-block test applies from the
                        // third block of a run on.
                        otherPoint = ( TLBDataPoint ) points[points.Count - 1] ;
                        double otherYmin = Math.Min( otherPoint.BeginPrice, otherPoint.EndPrice ), otherYmax = Math.Max( otherPoint.BeginPrice, otherPoint.EndPrice ) ;
                        if ( change < 0 )
                        {
                            if ( otherYmin > ybase + change )
                            {
                                UpdateDataPoint( newPoint, i, false ) ;
                                newPoint = new TLBDataPoint() ;
                                newPoint.BeginPrice = otherYmin ;
                                ybase += change ;
                                newPoint.EndPrice = ybase ;
                                points.Add( newPoint ) ;
                                UpdateDataPoint( newPoint, i, true ) ;
                                // A falling block extends a falling run or starts a new one at -1;
                                // the rising case below does the same upward.
                                direction = direction < 0 ? direction - 1 : -1 ;
                            }
                        }
                        else
                        {
                            if ( otherYmax < ybase + change )
                            {
                                UpdateDataPoint( newPoint, i, false ) ;
                                newPoint = new TLBDataPoint() ;
                                newPoint.BeginPrice = otherYmax ;
                                ybase += change ;
                                newPoint.EndPrice = ybase ;
                                points.Add( newPoint ) ;
                                UpdateDataPoint( newPoint, i, true ) ;
                                direction = direction > 0 ? direction + 1 : 1 ;
                            }
                        }
                    }
                }
                // At the last price the newest block is passed with false at the last index,
                // whether or not that price added a block. With no block made at all, newPoint is
                // null and this step is skipped.
                if ( i == prices.Length - 1 && newPoint != null )
                {
                    UpdateDataPoint( newPoint, i, false ) ;
                    newPoint.EndPrice = ybase ;
                }
            }

            // Scale steps are recomputed from the new blocks and the scale is reset in
            // AutoScaleMode, as in Clear.
            CartesianChartArea area = parent as CartesianChartArea ;
            if ( area != null )
            {
                area.UpdateScaleSteps() ;
                if ( area.AutoScaleMode )
                    area.SetScaleToDefault() ;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Index 3 gives the name Series 3.
        /// </summary>
        internal override string GetDefaultName( int index )
        {
            return "Series " + index.ToString() ;
        }

        /// <summary>
        /// Besides OnPropertyChanged, recomputes the area's scale steps and invalidates the area's
        /// bounds on its parent control, if there is one, so the emptied area repaints.
        /// </summary>
        private void points_collectionCleared()
        {
            this.OnPropertyChanged() ;
            CartesianChartArea ca = parent as CartesianChartArea ;
            if ( parent != null && ca != null )
            {
                ca.UpdateScaleSteps() ;

                if ( parent.Parent != null)
                    parent.Parent.Invalidate( parent.Bounds ); ;
            }
        }

        private void points_ItemInserted( int index, TLBDataPoint value )
        {
            this.OnPropertyChanged() ;
        }

        private void points_ItemRemoved( int index, TLBDataPoint value )
        {
            this.OnPropertyChanged() ;
        }

        /// <summary>
        /// Serializes object.
        /// </summary>
		public override void Serialize( XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture )
		{
            // propsDictionary maps element names to lists of property names. With
            // serializeSelected true the list names what to write, with false what to leave out;
            // the class's own name in the list stands for all of its properties.
            StringCollection selectedProps = null ;
            bool isAllPropsSerializable = false ;
            if ( propsDictionary != null )
                selectedProps = ( StringCollection ) propsDictionary[XmlSerializableElementNames.TLBSeries] ;
            // In leave-out mode with this class listed, nothing is written, not even the element.
            if ( !serializeSelected && selectedProps != null && selectedProps.Contains( XmlSerializableElementNames.TLBSeries ) )
                return ;
            // In write mode with a dictionary that has no entry for this class, nothing is
            // written.
            if ( serializeSelected && propsDictionary != null && selectedProps == null )
                return ;
            if ( serializeSelected && selectedProps != null && selectedProps.Contains( XmlSerializableElementNames.TLBSeries ) )
                isAllPropsSerializable = true ;

			tw.WriteStartElement(XmlSerializableElementNames.TLBSeries);
			tw.WriteAttributeString(XmlSerializableAttributeNames.SerializableClass, this.GetType().ToString());
            string idString = XmlSerializableElementNames.StripeBorderStyle ;
			// Each style is written when no filtering applies, when the whole class is selected,
			// when it is listed in write mode, or when it is not listed in leave-out mode.
			// Example: serializeSelected false with a list holding only the up fill name writes
			// every style but that one.
			if ( propsDictionary == null || selectedProps == null || isAllPropsSerializable || ( serializeSelected && selectedProps.Contains(idString) ) || ( !serializeSelected && !selectedProps.Contains(idString) ) )
			{
				// Write StripeBorderStyle
				tw.WriteStartElement(idString);
				StripeBorderStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

            idString = XmlSerializableElementNames.UpStripeFillStyle ;
			if ( propsDictionary == null || selectedProps == null || isAllPropsSerializable || ( serializeSelected && selectedProps.Contains(idString) ) || ( !serializeSelected && !selectedProps.Contains(idString) ) )
			{
				// Write UpStripeFillStyle
                tw.WriteStartElement( idString ) ;
                UpStripeFillStyle.Serialize( tw, propsDictionary, serializeSelected, culture ) ;
                tw.WriteEndElement() ;
			}

            idString = XmlSerializableElementNames.DownStripeFillStyle ;
			if ( propsDictionary == null || selectedProps == null || isAllPropsSerializable || ( serializeSelected && selectedProps.Contains(idString) ) || ( !serializeSelected && !selectedProps.Contains(idString) ) )
			{
				// Write DownStripeFillStyle
                tw.WriteStartElement( idString ) ;
                DownStripeFillStyle.Serialize( tw, propsDictionary, serializeSelected, culture ) ;
                tw.WriteEndElement() ;
			}

            idString = XmlSerializableElementNames.SelectedBorderStyle ;
			if ( propsDictionary == null || selectedProps == null || isAllPropsSerializable || ( serializeSelected && selectedProps.Contains(idString) ) || ( !serializeSelected && !selectedProps.Contains(idString) ) )
			{
				// Write SelectedBorderStyle
                tw.WriteStartElement( idString ) ;
                selectedBorderStyle.Serialize( tw, propsDictionary, serializeSelected, culture ) ;
                tw.WriteEndElement() ;
			}

            idString = XmlSerializableElementNames.SelectedFillStyle ;
			if ( propsDictionary == null || selectedProps == null || isAllPropsSerializable || ( serializeSelected && selectedProps.Contains(idString) ) || ( !serializeSelected && !selectedProps.Contains(idString) ) )
			{
				// Write SelectedFillStyle
				tw.WriteStartElement(idString);
				this.selectedFillStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}			
			
			// The base series writes its own element inside this one, after the styles;
			// Deserialize matches children by name, so their order does not matter there.
			base.Serialize(tw, propsDictionary, serializeSelected, culture);

			tw.WriteEndElement();			
		}

		public override void Deserialize(XmlTextReader tr, CultureInfo culture)
		{
			// An empty element leaves every style as it is.
			if(tr.IsEmptyElement)
				return;

			// Reads node by node and hands each known child element to the matching reader. Each
			// style reads into the object already held, so the styles must not be null. Other
			// element names are passed over, and the loop ends at the first end element named
			// after this class.
			do
			{
				tr.Read();
				if(tr.NodeType == XmlNodeType.Element)
				{
					if(tr.Name == XmlSerializableElementNames.GenericXSeries)
					{
						base.Deserialize(tr, culture);
					}
                    else if ( tr.Name == XmlSerializableElementNames.StripeBorderStyle )
                    {
                        StripeBorderStyle.Deserialize( tr, culture ) ;
                    }
                    else if ( tr.Name == XmlSerializableElementNames.UpStripeFillStyle )
                    {
                        UpStripeFillStyle.Deserialize( tr, culture ) ;
                    }
                    else if ( tr.Name == XmlSerializableElementNames.DownStripeFillStyle )
                    {
                        DownStripeFillStyle.Deserialize( tr, culture ) ;
                    }
                    else if ( tr.Name == XmlSerializableElementNames.SelectedBorderStyle )
                    {
                        selectedBorderStyle.Deserialize( tr, culture ) ;
                    }
                    else if ( tr.Name == XmlSerializableElementNames.SelectedFillStyle )
                    {
                        selectedFillStyle.Deserialize( tr, culture ) ;
                    }
				}
			}
			while(tr.NodeType != XmlNodeType.EndElement || !(tr.Name == XmlSerializableElementNames.TLBSeries));
		}
		#endregion

        /// <summary>
        /// Raised in debug mode by the hooked style objects and passed on as a change of the
        /// series.
        /// </summary>
        private void xseries_PropertyChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged() ;
        }

        /// <summary>
        /// Builds the shared defaults once. The init strings are the same as the DefaultValue
        /// attributes on the matching properties, so each pair must be changed together.
        /// </summary>
        static TLBSeries()
		{
            stripeBorderDefaultStyle = new LineStyle( "<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>" ) ;
            upStripeFillDefaultStyle = new FillStyle( "<InitString><item Name='BeginColor' Value='Black'></item><item Name='EndColor' Value='White'></item><item Name='GradientStyle' Value='DiagonalUp'></item><item Name='BlendFocus' Value='0'></item><item Name='BackColor' Value='Black'></item><item Name='ForeColor' Value='White'></item><item Name='HatchStyle' Value='LargeGrid'></item><item Name='ImagePosition' Value='Tile'></item><item Name='FillType' Value='Color'></item></InitString>" ) ;
            downStripeFillDefaultStyle = new FillStyle( "<InitString><item Name='BeginColor' Value='White'></item><item Name='EndColor' Value='White'></item><item Name='GradientStyle' Value='DiagonalUp'></item><item Name='BlendFocus' Value='0'></item><item Name='BackColor' Value='Black'></item><item Name='ForeColor' Value='Black'></item><item Name='HatchStyle' Value='LargeGrid'></item><item Name='ImagePosition' Value='Tile'></item><item Name='FillType' Value='Color'></item></InitString>" ) ;
            selectedBorderDefaultStyle = new LineStyle( "<InitString><item Name='Color' Value='Red'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>" ) ;
            selectedFillDefaultStyle = new FillStyle( "<InitString><item Name='BeginColor' Value='White'></item><item Name='EndColor' Value='White'></item><item Name='GradientStyle' Value='DiagonalUp'></item><item Name='BlendFocus' Value='0'></item><item Name='BackColor' Value='Black'></item><item Name='ForeColor' Value='Green'></item><item Name='HatchStyle' Value='LargeGrid'></item><item Name='ImagePosition' Value='Tile'></item><item Name='FillType' Value='Color'></item></InitString>" ) ;
		}
	}
}
