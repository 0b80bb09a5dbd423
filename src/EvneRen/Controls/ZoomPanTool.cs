/*
 * Turns mouse input on a Cartesian chart area into changes to the numeric or date-time ranges of
 * up to four axes. A left-button drag selects a rectangle to zoom into, the wheel widens or
 * narrows each range by a percentage, and a middle-button drag shifts the ranges. MouseDown arms a
 * selection and MouseMove records the clamped cursor. Draw builds and paints the frame into
 * _zoomRectangle, and MouseUp reads that rectangle back, so the repaint between move and release
 * is what gives the zoom its size. Wheel widening and panning stop at each scale's scroll limits,
 * and axes with an AxisForSyncScaling are never changed here. The settings and frame styles
 * round-trip through XML and can be cloned.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;
using EvneRen.Serialization;

namespace EvneRen.Controls
{
    [TypeConverter(typeof(ZoomPanToolDesignConverter))]
    public class ZoomPanTool : IChartDrawable, ICloneable, IXmlSerializable
    {
        /// <summary>
        /// Shared templates for the frame styles. Both constructors clone them, so editing one
        /// instance's style never alters these templates or another tool's styles.
        /// </summary>
        private static FillStyle _defaultZoomFillStyle = new FillStyle("<FillStyle FillType='Color' BackColor='150,132,184,242' ForeColor='150,132,184,242' BeginColor='114,129,148' EndColor='114,129,148' GradientStyle='DiagonalUp' BlendFocus='0' ImagePosition='Tile' HatchStyle='LargeGrid' />");
        private static LineStyle _defaultZoomLineStyle = new LineStyle("<LineStyle Color='114,129,148' Width='1' DashStyle='Solid' DashCap='Flat' LineJoin='Bevel' />");
        private bool _active;
        private bool _enabled = true;
        private bool _zoomBySelecting = true;
        private bool _panActive = true;
        /// <summary>
        /// True from a MouseDown with selection enabled until the next MouseUp. MouseMove and Draw
        /// act only while it is set, and MouseUp processes the selection only while it is set.
        /// </summary>
        private bool _mouseDown = false;
        private PointF _mouseDownPoint = PointF.Empty;
        /// <summary>
        /// Latest cursor position, clamped to the inset plot area. Together with _mouseDownPoint it
        /// gives the opposite corners of the frame.
        /// </summary>
        private PointF _mouseMovePoint = PointF.Empty;
        /// <summary>
        /// Last cursor position of a middle-button drag. Each pan step uses the difference from it
        /// and then replaces it, so each bit of movement is applied once.
        /// </summary>
        private PointF __middleButtonLastPoint = PointF.Empty;
        private EventHandler _onPropertyChanged;
        /// <summary>
        /// A click or a small drag is grown to at least this size in pixels before zooming.
        /// </summary>
        private Size _minimumAreaSize = new Size(50, 50);
        private Axis _primaryXAxis;
        private Axis _secondaryXAxis;
        private Axis _primaryYAxis;
        private Axis _secondaryYAxis;
        private ChartArea _parent;
        private FillStyle _zoomFillStyle;
        private LineStyle _zoomLineStyle;
        /// <summary>
        /// Written by Draw while a drag is painted and read by MouseUp; MouseDown resets it to
        /// empty.
        /// </summary>
        private RectangleF _zoomRectangle;
        private bool _zoomByWheel = true;
        /// <summary>
        /// Wheel step: each notch moves each end of the range by this percentage of the current
        /// span.
        /// </summary>
        private int _zoomPercent = 15;

        /// <summary>
        /// The styles are cloned before the debug-mode hooks are attached, so the handlers sit on
        /// this instance's own copies.
        /// </summary>
        public ZoomPanTool()
        {
            _zoomFillStyle = (FillStyle)_defaultZoomFillStyle.Clone();
            _zoomLineStyle = (LineStyle)_defaultZoomLineStyle.Clone();
            if (ChartControl.DetectDebugMode())
            {
                _zoomFillStyle.PropertyChanged += new EventHandler(OnZoomFillStyle_PropertyChanged);
                _zoomLineStyle.PropertyChanged += new EventHandler(OnZoomLineStyle_PropertyChanged);
            }
        }

        /// <summary>
        /// LoadFromXml runs before the hooks are attached, so when it replaces a style from the
        /// string, the hook lands on the loaded object rather than on the discarded default.
        /// </summary>
        internal ZoomPanTool(string initString)
        {
            _zoomFillStyle = (FillStyle)_defaultZoomFillStyle.Clone();
            _zoomLineStyle = (LineStyle)_defaultZoomLineStyle.Clone();
            LoadFromXml(initString);
            if (ChartControl.DetectDebugMode())
            {
                _zoomFillStyle.PropertyChanged += new EventHandler(OnZoomFillStyle_PropertyChanged);
                _zoomLineStyle.PropertyChanged += new EventHandler(OnZoomLineStyle_PropertyChanged);
            }
        }


        [Description("Specifies whether scrolling can be performed by dragging with the middle mouse button held.")]
        public bool PanActive
        {
            get
            {
                return _panActive;
            }
            set
            {
                _panActive = value;
            }
        }

        [Description("A flag specifying whether zoom can be performed by outlining an area on CharArea with the left mouse button.")]
        public bool ZoomBySelecting
        {
            get
            {
                return _zoomBySelecting;
            }
            set
            {
                _zoomBySelecting = value;
            }
        }

        [Description("A flag specifying whether zoom can be performed with the mouse wheel.")]
        public bool ZoomByWheel
        {
            get
            {
                return _zoomByWheel;
            }
            set
            {
                _zoomByWheel = value;
            }
        }

        [Description("A percent of the range from the minimal axis coordinate to the maximal one that is used to zoom with the mouse wheel.")]
        public int ZoomPercent
        {
            get
            {
                return _zoomPercent;
            }
            set
            {
                // Accepts 1 through 49 only. Zero, negative values and 50 or more throw
                // ArgumentException and leave the old percent in place.
                if (value > 0 && value < 50)
                {
                    this._zoomPercent = value;
                    return;
                }
                throw new ArgumentException("'value' should be between [0,50]", "ZoomPercent");
            }
        }

        [Description("Indicated the minimal size of the zoom area.")]
        public Size MinimumAreaSize
        {
            get
            {
                return _minimumAreaSize;
            }
            set
            {
                _minimumAreaSize = value;
                // Of the property setters, only this one and the two style setters raise
                // PropertyChanged.
                CallPropertyChanged();
            }
        }

        [DefaultValue(typeof(DefaultFillStyle), "<InitString><item Name='BeginColor' Value='Black'></item><item Name='EndColor' Value='White'></item><item Name='GradientStyle' Value='DiagonalUp'></item><item Name='BlendFocus' Value='0'></item><item Name='BackColor' Value='Black'></item><item Name='ForeColor' Value='150,132,184,242'></item><item Name='HatchStyle' Value='LargeGrid'></item><item Name='ImagePosition' Value='Tile'></item><item Name='FillType' Value='Color'></item></InitString>")]
        [Description("Indicated the fill style for the zoom frame.")]
        public FillStyle ZoomFillStyle
        {
            get
            {
                return this._zoomFillStyle;
            }
            set
            {
                // Unhooking before the swap stops the replaced style from raising this tool's
                // PropertyChanged. A null style is accepted and simply not hooked.
                if (ChartControl.DetectDebugMode() && _zoomFillStyle != null)
                {
                    _zoomFillStyle.PropertyChanged -= new EventHandler(OnZoomFillStyle_PropertyChanged);
                }
                this._zoomFillStyle = value;
                if (ChartControl.DetectDebugMode() && _zoomFillStyle != null)
                {
                    _zoomFillStyle.PropertyChanged += new EventHandler(OnZoomFillStyle_PropertyChanged);
                }
                CallPropertyChanged();
            }
        }

        [DefaultValue(typeof(DefaultLineStyle), "<InitString><item Name='Color' Value='114,129,148'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>")]
        [Description("Indicated the line style for the border of the zoom frame.")]
        public LineStyle ZoomLineStyle
        {
            get
            {
                return this._zoomLineStyle;
            }
            set
            {
                if (ChartControl.DetectDebugMode() && _zoomLineStyle != null)
                {
                    _zoomLineStyle.PropertyChanged -= new EventHandler(OnZoomLineStyle_PropertyChanged);
                }
                this._zoomLineStyle = value;
                if (ChartControl.DetectDebugMode() && _zoomLineStyle != null)
                {
                    _zoomLineStyle.PropertyChanged += new EventHandler(OnZoomLineStyle_PropertyChanged);
                }
                CallPropertyChanged();
            }
        }

        /// <summary>
        /// The mouse handling relies on this being a CartesianChartArea, whose plot area, minimum
        /// intervals and saved zoom states the methods use.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ChartArea Parent
        {
            get
            {
                return this._parent;
            }
            set
            {
                this._parent = value;
            }
        }

        #region Public Members

        #region Mouse

        public void MouseMove(PointF point)
        {
            if (this._mouseDown)
            {
                RectangleF rect = (_parent as CartesianChartArea).GetPlotArea();
                // Pins the cursor into the plot area shrunk by 2 pixels on each side, so the frame
                // never reaches the plot border. For example, a plot spanning x 10 to 210 gets the
                // limits 12 and 208, and a cursor at x 300 is stored as 208.
                rect.Inflate(-2, -2);

                float mouseMoveX;
                if (point.X > rect.Right) mouseMoveX = rect.Right;
                else if (point.X < rect.Left) mouseMoveX = rect.Left;
                else mouseMoveX = point.X;

                float mouseMoveY;
                if (point.Y > rect.Bottom) mouseMoveY = rect.Bottom;
                else if (point.Y < rect.Top) mouseMoveY = rect.Top;
                else mouseMoveY = point.Y;

                _mouseMovePoint = new PointF(mouseMoveX, mouseMoveY);

                // Invalidating the area's bounds triggers the repaint in which Draw rebuilds
                // _zoomRectangle from the two points.
                if (_parent != null && _parent.Parent != null) _parent.Parent.Invalidate(_parent.Bounds);
            }
        }

        /// <summary>
        /// Starts a selection only when selecting is enabled. Both points start at the press
        /// position, so the first frame has zero size. The previous selection is dropped, so a
        /// click that paints no frame zooms at the click.
        /// </summary>
        public void MouseDown(PointF point)
        {
            if (!_zoomBySelecting) return;
            this._mouseDown = true;
            _mouseDownPoint = point;
            _mouseMovePoint = point;
            _zoomRectangle = RectangleF.Empty;
        }
        
        public void MouseUp(PointF point)
        {
            if (this._mouseDown)
            {
                // Ensure some area is selected
                if (_zoomRectangle.Left == 0 || _zoomRectangle.Top == 0) _zoomRectangle.Location = point;
                //check miniumm area
                if (_zoomRectangle.Width < _minimumAreaSize.Width) _zoomRectangle.Width = _minimumAreaSize.Width;
                // Growing the width and height keeps the left and top edges, so the box extends
                // right and down. With the default minimum, a 20 x 80 drag from (100,100) becomes
                // 50 x 80.
                if (_zoomRectangle.Height < _minimumAreaSize.Height) _zoomRectangle.Height = _minimumAreaSize.Height;
                // and restriction
                CartesianChartArea caa = _parent as CartesianChartArea;
                if (caa != null)
                {
                    RectangleF rect = caa.GetPlotArea();
                    rect.Inflate(-2, -2);
                    // Intersect leaves an empty rectangle when the box lies wholly outside the
                    // inset plot area, and the check below turns that into no zoom.
                    _zoomRectangle.Intersect(rect);
                }
                if (caa != null)
                {
                    // The current ranges are saved only when at least one axis is still wider than
                    // its minimum interval, that is, when the zoom can still narrow something.
                    if (IsZoomedOnAxis(_primaryXAxis) || IsZoomedOnAxis(_secondaryXAxis) || IsZoomedOnAxis(_primaryYAxis) || IsZoomedOnAxis(_secondaryYAxis)) caa.SaveDefaultZoomStates();
                }
                // A click on the plot's 2 px inner edge leaves nothing to zoom into.
                if (!_zoomRectangle.IsEmpty) CalculateZoomOnVisibleAxes();
                // Clearing the flag ends the selection, so Draw stops painting the frame on the
                // repaint requested below.
                this._mouseDown = false;
            }
            
            if (_parent != null && _parent.Parent != null) _parent.Parent.Invalidate(_parent.Bounds);
        }

        /// <summary>
        /// Starts a pan. It records the anchor point, saves the current zoom states and marks the
        /// area as the layout's active element until MiddleButtonUp sets the active element back to
        /// null.
        /// </summary>
        public void MiddleButtonDown(PointF point)
        {
            __middleButtonLastPoint = point;
            CartesianChartArea caa = _parent as CartesianChartArea;
            if (caa != null)
            {
                caa.SaveDefaultZoomStates();
            }
            if (_parent != null)
            {
                if (_parent.Parent != null)
                {
                    ChartLayout layoutManager = _parent.Parent.GetLayoutManager();
                    if (layoutManager != null)
                    {
                        layoutManager.SetActiveElement((ChartElement)_parent);
                    }
                    _parent.Parent.Invalidate(_parent.Bounds);
                }
            }
        }

        public void MiddleButtonUp(PointF point)
        {
            if (_parent != null && _parent.Parent != null)
            {
                ChartLayout layoutManager = _parent.Parent.GetLayoutManager();
                if (layoutManager != null)
                {
                    layoutManager.SetActiveElement(null);
                }
                _parent.Parent.Invalidate(_parent.Bounds);
            }
        }

        /// <summary>
        /// ShiftAxis receives lastX minus X as its first argument and Y minus lastY as its second.
        /// Dragging 10 pixels to the right therefore passes -10 to horizontal axes, which lowers
        /// their range.
        /// </summary>
        public void MiddleButtonMouseMove(PointF point)
        {
            float xValue = point.Y - __middleButtonLastPoint.Y;
            float yValue = __middleButtonLastPoint.X - point.X;
            __middleButtonLastPoint = point;
            // All four axes get the same pixel deltas, and each one uses the delta that matches
            // its orientation.
            ShiftAxis(yValue, xValue, _primaryXAxis);
            ShiftAxis(yValue, xValue, _secondaryXAxis);
            ShiftAxis(yValue, xValue, _primaryYAxis);
            ShiftAxis(yValue, xValue, _secondaryYAxis);
        }

        /// <summary>
        /// Converts a pixel shift into a scale shift: the span divided by the plot's width
        /// (horizontal axis) or height (vertical axis) gives the value per pixel. For example, a
        /// range of 0..100 on a 500-pixel-wide plot gives 0.2 per pixel, so pixels = -10 moves the
        /// range to -2..98.
        /// </summary>
        internal void ShiftAxis(float xValue, float yValue, Axis axis)
        {
            CartesianChartArea caa = _parent as CartesianChartArea;
            // Axes with an AxisForSyncScaling are not shifted here.
            if (caa == null || axis.AxisForSyncScaling != null) return;

            double maxValue = axis.NumericScale.MaxValue;
            double minValue = axis.NumericScale.MinValue;
            DateTime minDate = axis.DateTimeScale.MinDate;
            DateTime maxDate = axis.DateTimeScale.MaxDate;
            double minScrollLimit = axis.NumericScale.MinScrollLimit;
            double maxScrollLimit = axis.NumericScale.MaxScrollLimit;
            DateTime minScrollDateTimeLimit = axis.DateTimeScale.MinScrollLimit;
            DateTime maxScrollDateTimeLimit = axis.DateTimeScale.MaxScrollLimit;
            Rectangle bounds = ResourceImages.ToRectangle(caa.GetPlotArea());


            float pixels = axis.IsVertical ? yValue : xValue;
            if (axis.AxisScale == AxisScale.Numeric)
            {
                double singlePixel = (maxValue - minValue) / (axis.IsVertical ? bounds.Height : bounds.Width);

                NumericScale numericScale = axis.NumericScale;
                double scrollByValues = pixels * singlePixel;
                bool leftValueBeyond = false;
                bool rightValueBeyond = false;
                // When a move would cross a scroll limit, the shift is cut so the range just
                // reaches it and keeps its span. With MinScrollLimit 0 and a range of 0..100,
                // pixels = -10 gives a shift of 0 and nothing moves. If both limits would be
                // crossed, the minimum is pinned and the maximum moves by the amount computed for
                // the upper limit.
                if (numericScale.MinValue + pixels * singlePixel < minScrollLimit)
                {
                    scrollByValues = minScrollLimit - numericScale.MinValue;
                    leftValueBeyond = true;
                }
                if (numericScale.MaxValue + pixels * singlePixel  > maxScrollLimit)
                {
                    scrollByValues = maxScrollLimit - numericScale.MaxValue;
                    rightValueBeyond = true;
                }

                if (leftValueBeyond)
                {
                    numericScale.MinValue = minScrollLimit;
                    numericScale.MaxValue += scrollByValues;
                }
                else if (rightValueBeyond)
                {
                    numericScale.MinValue += scrollByValues;
                    numericScale.MaxValue = maxScrollLimit;
                }
                else
                {
                    numericScale.MinValue += scrollByValues;
                    numericScale.MaxValue += scrollByValues;
                }
                axis.NumericScale = numericScale;
                return;
            }

            // The date branch repeats the same clamping in ticks. The shift is truncated to a
            // whole number of ticks before it is applied.
            double singlePixelDate = (double)(maxDate.Ticks - minDate.Ticks)/ (axis.IsVertical ? bounds.Height : bounds.Width);
            DateTimeScale dateTimeScale = axis.DateTimeScale;
            long scrollByTime = (long)(pixels * singlePixelDate);
            var leftDateTimeBeyond = false;
            var rightDateTimeBeyond = false;
            if (dateTimeScale.MinDate.Ticks + pixels * singlePixelDate < minScrollDateTimeLimit.Ticks)
            {
                scrollByTime = minScrollDateTimeLimit.Ticks - dateTimeScale.MinDate.Ticks;
                leftDateTimeBeyond = true;
            }

            if (dateTimeScale.MaxDate.Ticks + pixels * singlePixelDate > maxScrollDateTimeLimit.Ticks)
            {
                scrollByTime = maxScrollDateTimeLimit.Ticks - dateTimeScale.MaxDate.Ticks;
                rightDateTimeBeyond = true;
            }

            if (leftDateTimeBeyond)
            {
                dateTimeScale.MinDate = minScrollDateTimeLimit;
                dateTimeScale.MaxDate = new DateTime(dateTimeScale.MaxDate.Ticks + scrollByTime);
            }
            else if (rightDateTimeBeyond)
            {
                dateTimeScale.MinDate = new DateTime(dateTimeScale.MinDate.Ticks + scrollByTime);
                dateTimeScale.MaxDate = maxScrollDateTimeLimit;
            }
            else
            {
                dateTimeScale.MinDate = new DateTime(dateTimeScale.MinDate.Ticks + scrollByTime);
                dateTimeScale.MaxDate = new DateTime(dateTimeScale.MaxDate.Ticks + scrollByTime);
            }
            axis.DateTimeScale = dateTimeScale;
        }

        #endregion

        /// <summary>
        /// A negative delta widens each axis range; zero or a positive delta narrows it. The zoom
        /// states are saved first only if some axis can still be narrowed and either the wheel
        /// zooms in or some axis has not yet reached both scroll limits. So a zoom-out from a fully
        /// widened chart saves nothing.
        /// </summary>
        public void MouseWheel(int delta)
        {
            if (!_zoomByWheel)
            {
                return;
            }
            CartesianChartArea caa = _parent as CartesianChartArea;
            if (caa != null)
            {
                if (IsZoomedOnAxis(_primaryXAxis) || IsZoomedOnAxis(_secondaryXAxis) || IsZoomedOnAxis(_primaryYAxis) || IsZoomedOnAxis(_secondaryYAxis))
                {
                    if (delta >= 0 || !IsAxisAtLimit(_primaryXAxis) || !IsAxisAtLimit(_secondaryXAxis) || !IsAxisAtLimit(_primaryYAxis) || !IsAxisAtLimit(_secondaryYAxis))
                    {
                        caa.SaveDefaultZoomStates();
                    }
                }
            }
            // Each axis is zoomed by the percentage of its own span, so primary and secondary axes
            // of one direction can move by different amounts.
            ZoomOnAxis(_primaryXAxis, delta);
            ZoomOnAxis(_secondaryXAxis, delta);
            ZoomOnAxis(_primaryYAxis, delta);
            ZoomOnAxis(_secondaryYAxis, delta);
        }

        /// <summary>
        /// Both the numeric and the date step are computed from the current spans, but only the one
        /// matching AxisScale is applied. With a range of 0..100 and the default 15 percent, the
        /// step is 15: zooming out gives -15..115 before clamping, and zooming in gives 15..85.
        /// Zooming in stops once the span is no longer wider than the area's minimum interval for
        /// that axis.
        /// </summary>
        private void ZoomOnAxis(Axis axis, int rolledBy)
        {
            if (axis == null || axis.AxisForSyncScaling != null) return;
            double yVal = axis.NumericScale.MaxValue - axis.NumericScale.MinValue;
            yVal = yVal*_zoomPercent/100d;

            // The tick arithmetic is integer, so the date step is truncated to whole ticks.
            TimeSpan xVal = new TimeSpan((axis.DateTimeScale.MaxDate.Ticks - axis.DateTimeScale.MinDate.Ticks)*_zoomPercent/100);
            NumericScale numericScale;
            DateTimeScale dateTimeScale;
            if (axis.AxisScale == AxisScale.Numeric)
            {
                numericScale = axis.NumericScale;
                if (rolledBy < 0)
                {
                    // Each end is clamped separately, so widening near a limit is lopsided. With
                    // MaxScrollLimit 105 and a range of 0..100, a step of 15 gives a maximum of
                    // 105 while the minimum still drops by 15.
                    if (numericScale.MaxValue + yVal > numericScale.MaxScrollLimit)
                    {
                        numericScale.MaxValue = numericScale.MaxScrollLimit;
                    }
                    else
                    {
                        numericScale.MaxValue += yVal;
                    }
                    
                    if (numericScale.MinValue - yVal < numericScale.MinScrollLimit)
                    {
                        numericScale.MinValue = numericScale.MinScrollLimit;
                    }
                    else
                    {
                        numericScale.MinValue -= yVal;
                    }
                }
                else if (IsZoomedOnAxis(axis))
                {
                    numericScale.MaxValue = numericScale.MaxValue - yVal;
                    numericScale.MinValue = numericScale.MinValue + yVal;
                }

                axis.NumericScale = numericScale;
            }

            if (axis.AxisScale == AxisScale.DateTime)
            {
                dateTimeScale = axis.DateTimeScale;
                if (rolledBy < 0)
                {
                    if (dateTimeScale.MaxDate + xVal > dateTimeScale.MaxScrollLimit)
                    {
                        dateTimeScale.MaxDate = dateTimeScale.MaxScrollLimit;
                    }
                    else
                    {
                        dateTimeScale.MaxDate += xVal;
                    }
                    if (dateTimeScale.MinDate - xVal < dateTimeScale.MinScrollLimit)
                    {
                        dateTimeScale.MinDate = dateTimeScale.MinScrollLimit;
                    }
                    else
                    {
                        dateTimeScale.MinDate -= xVal;
                    }
                }
                else if (IsZoomedOnAxis(axis))
                {
                    dateTimeScale.MaxDate = dateTimeScale.MaxDate - xVal;
                    dateTimeScale.MinDate = dateTimeScale.MinDate + xVal;
                }

                axis.DateTimeScale = dateTimeScale;
            } 
        }

        /// <summary>
        /// True only when both ends exactly equal their scroll limits. Any AxisScale other than
        /// Numeric or DateTime yields false.
        /// </summary>
        internal bool IsAxisAtLimit(Axis axis)
        {
            bool isMax = false;
            if (axis.AxisScale == AxisScale.Numeric)
            {
                if (axis.NumericScale.MaxValue == axis.NumericScale.MaxScrollLimit)
                {
                    if (axis.NumericScale.MinValue == axis.NumericScale.MinScrollLimit)
                    {
                        isMax = true;
                    }
                }
            }
            else if (axis.AxisScale == AxisScale.DateTime)
            {
                if (axis.DateTimeScale.MaxDate == axis.DateTimeScale.MaxScrollLimit)
                {
                    if (axis.DateTimeScale.MinDate == axis.DateTimeScale.MinScrollLimit)
                    {
                        isMax = true;
                    }
                }
            }
            return isMax;
        }

        /// <summary>
        /// Compares the selection, wheel, enabled and _active flags and both styles by value. Pan,
        /// zoom percent, minimum size, parent and axes are not part of equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            ZoomPanTool zpt = obj as ZoomPanTool;
            if (zpt == null)
            {
                return false;
            }
            return this._active == zpt._active && this._zoomBySelecting == zpt._zoomBySelecting && this._zoomByWheel == zpt._zoomByWheel && this._zoomFillStyle.Equals(zpt._zoomFillStyle) && this._zoomLineStyle.Equals(zpt._zoomLineStyle) && this._enabled == zpt._enabled;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion Public Members

        #region Private Members
        #region Helpers

        /// <summary>
        /// Expects a root element whose children each carry Name and Value attributes. Only
        /// PanActive, ZoomFillStyle, ZoomLineStyle and ZoomByWheel are read, and any other name is
        /// ignored. Style items are passed whole, as their outer XML, to the style constructors.
        /// Boolean values go through Convert.ToBoolean, which throws FormatException on text other
        /// than true or false.
        /// </summary>
        internal void LoadFromXml(string initializationString)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver set, external DTDs and entities referenced by the string are not
            // fetched.
            doc.XmlResolver = null;
            doc.LoadXml(initializationString);
            XmlNode nd = doc.FirstChild.FirstChild;
            for (; nd != null; nd = nd.NextSibling)
            {
                XmlAttributeCollection atcoll = nd.Attributes;
                XmlAttribute name = atcoll["Name"];
                XmlAttribute val = atcoll["Value"];
                if (name.Value == "PanActive")
                {
                    this._panActive = Convert.ToBoolean(val.Value.ToString());
                }
                else if (name.Value == "ZoomFillStyle")
                {
                    this._zoomFillStyle = new FillStyle(nd.OuterXml);
                }
                else if (name.Value == "ZoomLineStyle")
                {
                    this._zoomLineStyle = new LineStyle(nd.OuterXml);
                }
                else if (name.Value == "ZoomByWheel")
                {
                    this._zoomByWheel = Convert.ToBoolean(val.Value.ToString());
                }
            }
        }

        /// <summary>
        /// The axis references come in through these setters; the mouse handlers read the fields
        /// but never assign them.
        /// </summary>
        internal Axis GetPrimaryXAxis()
        {
            return this._primaryXAxis;
        }

        internal void SetPrimaryXAxis(Axis axis)
        {
            this._primaryXAxis = axis;
        }

        internal Axis GetSecondaryXAxis()
        {
            return this._secondaryXAxis;
        }

        internal void SetSecondaryXAxis(Axis axis)
        {
            this._secondaryXAxis = axis;
        }

        internal Axis GetPrimaryYAxis()
        {
            return this._primaryYAxis;
        }

        internal void SetPrimaryYAxis(Axis axis)
        {
            this._primaryYAxis = axis;
        }

        internal Axis GetSecondaryYAxis()
        {
            return this._secondaryYAxis;
        }

        internal void SetSecondaryYAxis(Axis axis)
        {
            this._secondaryYAxis = axis;
        }

        /// <summary>
        /// Raises PropertyChanged with this tool as sender; with no subscribers it does nothing.
        /// </summary>
        private void CallPropertyChanged()
        {
            if (_onPropertyChanged != null)
            {
                _onPropertyChanged(this, EventArgs.Empty);
            }
        }

        #endregion Helpers


        #region Event Handlers

        /// <summary>
        /// Forwards a change inside the fill or line style as a change of the tool itself. These
        /// handlers are attached only when debug mode was detected.
        /// </summary>
        private void OnZoomFillStyle_PropertyChanged(object sender, EventArgs e)
        {
            CallPropertyChanged();
        }

        private void OnZoomLineStyle_PropertyChanged(object sender, EventArgs e)
        {
            CallPropertyChanged();
        }

        #endregion Event Handlers

        /// <summary>
        /// Normalizes the two corners so that a drag in any direction yields a positive-size
        /// rectangle. For example, a press at (200,150) and a move to (120,180) give left 120, top
        /// 150, width 80 and height 30. MouseUp later zooms into the stored rectangle.
        /// </summary>
        public void Draw(EvneRen.Common.PaintManager paintManager)
        {
            if (this._mouseDown)
            {
                float left = (_mouseMovePoint.X > _mouseDownPoint.X ? _mouseDownPoint.X : _mouseMovePoint.X);
                float top = (_mouseMovePoint.Y > _mouseDownPoint.Y ? _mouseDownPoint.Y : _mouseMovePoint.Y);
                float width = Math.Abs(_mouseMovePoint.X - _mouseDownPoint.X);
                float height = Math.Abs(_mouseMovePoint.Y - _mouseDownPoint.Y);
                _zoomRectangle = new RectangleF(left, top, width, height);
                paintManager.DrawRectangle(_zoomFillStyle, _zoomLineStyle, _zoomRectangle, null);
            }
        }

        /// <summary>
        /// Horizontal axes take the rectangle's left edge as their new minimum and the right edge
        /// as the maximum. Vertical axes take the bottom as minimum and the top as maximum, since
        /// screen Y grows downward. Null, invisible and synced axes, and axes already at their
        /// minimum interval, keep their ranges.
        /// </summary>
        private void CalculateZoomOnVisibleAxes()
        {
            if (_primaryXAxis != null && _primaryXAxis.Visible && (IsZoomedOnAxis(_primaryXAxis) && _primaryXAxis.AxisForSyncScaling == null))
            {
                SetMinMaxZoomValForAxis(_primaryXAxis, _zoomRectangle.Left, _zoomRectangle.Right);
            }
            if (_secondaryXAxis != null && _secondaryXAxis.Visible && (IsZoomedOnAxis(_secondaryXAxis) && _secondaryXAxis.AxisForSyncScaling == null))
            {
                SetMinMaxZoomValForAxis(_secondaryXAxis, _zoomRectangle.Left, _zoomRectangle.Right);
            }
            if (_primaryYAxis != null && _primaryYAxis.Visible && (IsZoomedOnAxis(_primaryYAxis) && _primaryYAxis.AxisForSyncScaling == null))
            {
                SetMinMaxZoomValForAxis(_primaryYAxis, _zoomRectangle.Bottom, _zoomRectangle.Top);
            }
            if (_secondaryYAxis != null && _secondaryYAxis.Visible && (IsZoomedOnAxis(_secondaryYAxis) && _secondaryYAxis.AxisForSyncScaling == null))
            {
                SetMinMaxZoomValForAxis(_secondaryYAxis, _zoomRectangle.Bottom, _zoomRectangle.Top);
            }
        }

        /// <summary>
        /// Returns true while the visible span is strictly wider than the area's minimum interval
        /// for that axis. The interval is looked up by reference among the area's axes in the order
        /// primary X, secondary X, primary Y, secondary Y. An axis matching none of them gets a
        /// zero interval, so any positive span counts. For example, a numeric range of 0..10
        /// against a step of 10 gives false.
        /// </summary>
        private bool IsZoomedOnAxis(Axis axis)
        {
            bool isZoomed = true;
            CartesianChartArea caa = this._parent as CartesianChartArea;
            AxisStep[] minIntervals = caa.MinIntervals();
            AxisStep minInterval = new AxisStep(new TimeSpan(0L), 0.0);
            if (object.ReferenceEquals(axis, caa.PrimaryXAxis))
            {
                minInterval = minIntervals[0];
            }
            else if (object.ReferenceEquals(axis, caa.SecondaryXAxis))
            {
                minInterval = minIntervals[1];
            }
            else if (object.ReferenceEquals(axis, caa.PrimaryYAxis))
            {
                minInterval = minIntervals[2];
            }
            else if (object.ReferenceEquals(axis, caa.SecondaryYAxis))
            {
                minInterval = minIntervals[3];
            }
            if (axis.AxisScale == AxisScale.Numeric)
            {
                double minValue = axis.NumericScale.MinValue;
                double maxValue = axis.NumericScale.MaxValue;
                double minStep = minInterval.ValueStep;
                isZoomed = (maxValue - minValue > minStep);
            }
            else
            {
                DateTime minDate = axis.DateTimeScale.MinDate;
                DateTime maxDate = axis.DateTimeScale.MaxDate;
                TimeSpan minTimeStep = minInterval.DateStep;
                isZoomed = (maxDate - minDate > minTimeStep);
            }
            return isZoomed;
        }

        /// <summary>
        /// Converts the two screen coordinates, truncated to whole pixels, into axis values. It
        /// then builds a new scale that keeps the old step and scroll limits, plus the interval
        /// mode for dates.
        /// </summary>
        private void SetMinMaxZoomValForAxis(Axis axis, float startPoint, float endPoint)
        {
            if (axis.AxisScale == AxisScale.Numeric)
            {
                double ndownvalue = axis.CoordinateConverter.FromScreenToDouble((int)startPoint);
                double nupvalue = axis.CoordinateConverter.FromScreenToDouble((int)endPoint);
                double nstep = axis.NumericScale.Step;
                axis.NumericScale = new NumericScale(ndownvalue, nupvalue, nstep, axis.NumericScale.MinScrollLimit, axis.NumericScale.MaxScrollLimit);
                return;
            }
            DateTime ddownvalue = axis.CoordinateConverter.FromScreenToDate((int)startPoint);
            DateTime dupvalue = axis.CoordinateConverter.FromScreenToDate((int)endPoint);
            TimeSpan dstep = axis.DateTimeScale.Step;
            axis.DateTimeScale = new DateTimeScale(ddownvalue, dupvalue, dstep, axis.DateTimeScale.IntervalMode, axis.DateTimeScale.MinScrollLimit, axis.DateTimeScale.MaxScrollLimit);
        }

        #region ICloneable

        /// <summary>
        /// Starts from a fresh instance, copies the settings and replaces the styles with deep
        /// clones when they are non-null. Parent, axes, mouse state and event subscribers are not
        /// copied, so the clone must be given an area and axes before it handles input.
        /// </summary>
        public object Clone()
        {
            ZoomPanTool zpt = new ZoomPanTool();
            zpt._active = this._active;
            zpt._zoomBySelecting = this._zoomBySelecting;
            zpt._zoomByWheel = this._zoomByWheel;
            zpt._panActive = this._panActive;
            zpt._enabled = this._enabled;
            zpt._minimumAreaSize = this._minimumAreaSize;
            zpt._zoomPercent = this._zoomPercent;
            if (_zoomFillStyle != null)
            {
                zpt._zoomFillStyle = (FillStyle)_zoomFillStyle.Clone();
            }
            if (_zoomLineStyle != null)
            {
                zpt._zoomLineStyle = (LineStyle)_zoomLineStyle.Clone();
            }
            return zpt;
        }

        #endregion ICloneable

        #endregion Private Members

        #region Events
        /// <summary>
        /// Subscriptions are combined into the single delegate field that CallPropertyChanged
        /// invokes.
        /// </summary>
        public event EventHandler PropertyChanged
        {
            add
            {
                this._onPropertyChanged = (EventHandler)Delegate.Combine(this._onPropertyChanged, value);
            }
            remove
            {
                this._onPropertyChanged = (EventHandler)Delegate.Remove(this._onPropertyChanged, value);
            }
        }

        #endregion Events

        #region IXmlSerializable Members

        /// <summary>
        /// Serializes an object in xml form using given XmlTextWriter.
        /// </summary>
        /// <param name="tw"><see cref="XmlTextWriter"/> used to write xml object data.</param>
        ///	<param name="propsDictionary"><see cref="IDictionary"/> containing properties and 
        ///	their values used for serialization, each xml object should serialize at least its name 
        ///	property. This argument is allowed to be null.</param>
        ///	<param name="serializeSelected">true if only selected properties (specified in <paramref name="propsDictionary"/>)
        ///	should be serialized, false if properties not contained in <paramref name="propsDictionary"/> value should be serialized.
        ///	If <paramref name="propsDictionary"/> is null this argument has no meaning.</param>
        ///	<param name="culture">Properties should be serialized based on this culture info.</param>
        public void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, System.Globalization.CultureInfo culture)
        {
            // The string list stored under the "Name" key decides what is written. Exclusive mode
            // with Name listed writes nothing, selective mode with a dictionary but no Name entry
            // writes nothing, and selective mode with Name listed writes every property. Otherwise
            // a property is written if it is listed in selective mode or unlisted in exclusive
            // mode. Everything is written when there is no dictionary, or when the list is missing
            // in exclusive mode.
            StringCollection props = new StringCollection();
            bool serializeTheName = false;
            string prop = "Name";
            if (propsDictionary != null)
                props = (StringCollection)propsDictionary[prop];

            if (!serializeSelected && props != null && props.Contains(prop))
                return;

            if (serializeSelected && propsDictionary != null && props == null)
                return;

            if (serializeSelected && props != null && props.Contains(prop))//empty prop values will be always serialized
                serializeTheName = true;

            // The size is converted with the given culture; Deserialize uses the same converter
            // type to read it back.
            System.Drawing.SizeConverter sizeConverter = new System.Drawing.SizeConverter();

            prop = "ZoomByWheel";
            if (propsDictionary == null || props == null || serializeTheName ||
                (serializeSelected && props.Contains(prop) || !serializeSelected && !props.Contains(prop)))
                tw.WriteAttributeString(prop, _zoomByWheel.ToString());

            prop = "ZoomBySelecting";
            if (propsDictionary == null || props == null || serializeTheName ||
                (serializeSelected && props.Contains(prop) || !serializeSelected && !props.Contains(prop)))
                tw.WriteAttributeString(prop, _zoomBySelecting.ToString());

            prop = "PanActive";
            if (propsDictionary == null || props == null || serializeTheName ||
                (serializeSelected && props.Contains(prop) || !serializeSelected && !props.Contains(prop)))
                tw.WriteAttributeString(prop, _panActive.ToString());

            prop = "Enabled";
            if (propsDictionary == null || props == null || serializeTheName ||
                (serializeSelected && props.Contains(prop) || !serializeSelected && !props.Contains(prop)))
                tw.WriteAttributeString(prop, _enabled.ToString());

            prop = "MinimumAreaSize";
            if (propsDictionary == null || props == null || serializeTheName ||
                (serializeSelected && props.Contains(prop) || !serializeSelected && !props.Contains(prop)))
                tw.WriteAttributeString(prop, (string)sizeConverter.ConvertTo(null, culture, _minimumAreaSize, typeof(string)));


            // The attributes come before these child elements because an XmlTextWriter cannot add
            // attributes once a child element has started. The same dictionary is passed on, so
            // each style applies the same selection rules to its own properties.
            prop = "ZoomFillStyle";
            if (propsDictionary == null || props == null || serializeTheName ||
                (serializeSelected && props.Contains(prop) || !serializeSelected && !props.Contains(prop)))
            {
                tw.WriteStartElement(prop);
                _zoomFillStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
                tw.WriteEndElement();
            }

            prop = "ZoomLineStyle";
            if (propsDictionary == null || props == null || serializeTheName ||
                (serializeSelected && props.Contains(prop) || !serializeSelected && !props.Contains(prop)))
            {
                tw.WriteStartElement(prop);
                _zoomLineStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
                tw.WriteEndElement();
            }
            

        }

        /// <summary>
        /// Deserializes an object in xml form using given XmlTextReader.
        /// </summary>
        /// <param name="tr"><see cref="XmlTextReader"/> used to get xml object data.</param>	
        ///	<param name="culture">Properties should be deserialized based on this culture info.</param>
        public void Deserialize(XmlTextReader tr, System.Globalization.CultureInfo culture)
        {
            // Reads attributes while the reader sits on the tool's own element. A missing
            // attribute keeps the current value, and a malformed boolean makes Boolean.Parse throw
            // FormatException.
            System.Drawing.SizeConverter sizeConverter = new System.Drawing.SizeConverter();

            if (tr.GetAttribute("ZoomByWheel") != null)
                _zoomByWheel = Boolean.Parse(tr.GetAttribute("ZoomByWheel"));

            if (tr.GetAttribute("ZoomBySelecting") != null)
                _zoomBySelecting = Boolean.Parse(tr.GetAttribute("ZoomBySelecting"));

            if (tr.GetAttribute("PanActive") != null)
                _panActive = Boolean.Parse(tr.GetAttribute("PanActive"));
            
            if (tr.GetAttribute("MinimumAreaSize") != null)
                _minimumAreaSize = (Size)sizeConverter.ConvertFrom(null, culture, tr.GetAttribute("MinimumAreaSize"));
            

            if (tr.GetAttribute("Enabled") != null)
                _enabled = Boolean.Parse(tr.GetAttribute("Enabled"));

            // A self-closing element has no children and no end tag, so looping to find one would
            // read past it.
            if (tr.IsEmptyElement)
                return;

            // Reads forward until the end tag with this element's name. Each ZoomFillStyle or
            // ZoomLineStyle child is handed to the existing style object, which updates in place.
            string ElementName = tr.Name;
            do
            {
                tr.Read();
                if (tr.NodeType == XmlNodeType.Element)
                {
                    if (tr.Name == "ZoomFillStyle")
                        _zoomFillStyle.Deserialize(tr, culture);
                    if (tr.Name == "ZoomLineStyle")
                        _zoomLineStyle.Deserialize(tr, culture);
                }

            } while (!(tr.NodeType == XmlNodeType.EndElement && tr.Name == ElementName));
        }

        #endregion
    }
}
