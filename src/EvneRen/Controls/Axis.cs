namespace EvneRen.Controls {
	using System;
	using System.Collections;
	using System.Globalization;
	using System.Xml;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Drawing;

	using EvneRen.Common;
	using EvneRen.Serialization;

	/// <summary>
	/// A class which represents a control's chart area axis.
	/// </summary>
	/// <remarks>
	/// The object of the type <see cref="Axis"></see> is not a standalone object that could be used 
	/// outside the created control. Objects of the type <see cref="Axis"></see> are attached to
	/// an object of the type <see cref="ChartArea"></see> for example.
	/// </remarks>
	[TypeConverter(typeof(AxisConverter))]
	public class Axis : IChartDrawable, IXmlSerializable {
		/// <summary>
		///	Represents a method that handles the <see cref="ScaleChanged"></see> event of an <see cref="Axis"></see> object.
		///</summary>
		/// <param name="sender">
		/// The source of the event. 
		/// </param>
		/// <param name="args">
		/// The <see cref="ScaleChangedEventArgs"></see> object that contains the event data.
		/// </param>
		public delegate void ScaleChangedHandler(object sender, ScaleChangedEventArgs args);

		// data fields
		private	static	AxisCap	defaultAxisCap;
		private	static	Label	defaultCaptionLabel;
		private	static	ScrollTool	defaultScrollTool;
		private	static	LineStyle	defaultFirstGridLineStyle;
		private	static	FillStyle	defaultFillStyle1;
		private	static	FillStyle	defaultFillStyle2;
		private	static	LineStyle	defaultMajorGridLineStyle;
		private	static	LineStyle	defaultMinorGridLineStyle;
		private	static	NumericScale	defaultNumericScale = new NumericScale("0;10;1;0;10");
		private	Point		tailPoint;
		private	int			axisLength;
		private	bool		visible;
		private	LineStyle	lineStyle;			// a line object that represents the axis line style
		private	bool		isVertical;			// flag means whether the axis is vertical or horizontal
		private	bool		drawInfoUnderAxis;	// flag means whether ticks should be drawn under the axis or above it
		private	bool		isSecondaryAxis;	// flag means whether the axis is secondary or primary
		private	AxisCap		axisCap;			// specifies the axis cap
		private	NumericScale	numericScale;		// object that contains settings for the numeric scale
		private	DateTimeScale	dateTimeScale;		// object that contains settings for the join scale
		private	CoordinateConverter	coordinateConverter;// coordinate converter
		private	AxisScale	axisScale;			// axis scale
		private	Label		captionLabel;		// label that is used to draw the axis caption
		private	Alignment	captionAlignment;	// type of caption alignment
		private	float		captionOffset;		// offset of the caption
		private	TickSettings	defaultMajorTick;	// default mahor tick
		private	TickSettings	defaultMinorTick;	// default minor tick
		private	TickCollection	autoMajorTicks;		// auto major ticks
		private	TickCollection	autoMinorTicks;		// auto minor ticks
		private	ChartArea	chartArea;			// chart area corresponding to the current axis
		private	int			minorTickCount;		// number of minor ticks
		private	bool		autoCalcTicks;		// flag meand whether ticks should be calced en automatically
		private	bool		drawMinorTickLabel;	// flag means whether labels for minor ticks should be drawn or not
		private	bool		drawMajorGrid;		// flag means whether a grid should be drawn for major ticks or not
		private	LineStyle	majorGridLineStyle;	// major grid line style
		private	bool		drawMinorGrid;		// flag means whether a grid should be drawn for minor ticks or not
		private	LineStyle	minorGridLineStyle;	// minor grid line sty
		private	bool		fillMajorGrids;		// flag means whether fills should be drawn for major grids
		private	FillStyle	firstGridFillStyle;	// first fill style
		private	FillStyle	secondGridFillStyle;// second fill style
		private	ScrollTool	scrollTool;			// tool for scrolling the axis
		// used to store an axis for synchronized scaling
		private	Axis			axisForSyncScaling;	// synchronize with this axis
		private	bool			dateTimeScaleChangeSent;	// guards against recursive scale changed events for the date scale
		private	bool			numericScaleChangeSent;		// guards against recursive scale changed events for the numeric scale

		/// <summary>
		/// The defaults are built once from the init strings and are only ever cloned, never handed
		/// out directly.
		/// </summary>
		static Axis() {
			defaultAxisCap = new AxisCap (NTBase.DefaultAxisCapInitString);
			defaultCaptionLabel = new Label (NTBase.DefaultAxisCaptionLabelInitString);
			defaultScrollTool = new ScrollTool (NTBase.DefaultAxisScrollToolInitString);
			defaultFirstGridLineStyle = new LineStyle (NTBase.DefaultAxisLineStyleInitString);
			defaultFillStyle1 = new FillStyle (NTBase.DefaultAxisFirstFillStyleInitString);
			defaultFillStyle2 = new FillStyle (NTBase.DefaultAxisSecondFillStyleInitString);
			defaultMajorGridLineStyle = new LineStyle (NTBase.DefaultAxisMajorGridLineStyleInitString);
			defaultMinorGridLineStyle = new LineStyle (NTBase.DefaultAxisMinorGridLineStyleInitString);
		}

		/// <summary>
		/// A constructor.
		/// </summary>
		/// <param name="isVertical">
		/// <b>true</b> - if the created axis should be vertical, <b>false</b> - otherwise
		/// </param>
		/// <param name="drawInfoUnderAxis">
		/// <b>true</b> - if assosiated ticks and tick labels should be placed beneath the axis, 
		/// <b>false</b> - otherwise
		/// </param>
		/// <param name="isSecondaryAxis">
		/// <b>true</b> - if the created axis should be secondary, <b>false</b> - otherwise
		/// </param>
		public Axis(bool isVertical, bool drawInfoUnderAxis, bool isSecondaryAxis) : base () {
			// fields initialization
			lineStyle = (LineStyle) defaultFirstGridLineStyle.Clone();
			// Each axis clones the shared static defaults, so editing one axis's styles never
			// changes another axis or the defaults.
			axisCap = (AxisCap) defaultAxisCap.Clone();
			numericScale = defaultNumericScale;
			captionLabel = (Label) defaultCaptionLabel.Clone();
			captionAlignment = Alignment.Center;
			captionOffset = 20f;
			minorTickCount = 1;
			majorGridLineStyle = (LineStyle) defaultMajorGridLineStyle.Clone();
			minorGridLineStyle = (LineStyle) defaultMinorGridLineStyle.Clone();
			firstGridFillStyle = (FillStyle) defaultFillStyle1.Clone();
			secondGridFillStyle = (FillStyle) defaultFillStyle2.Clone();
			scrollTool = (ScrollTool) defaultScrollTool.Clone();
			autoCalcTicks = true;

			// sets settings for the created axis
			this.drawInfoUnderAxis = drawInfoUnderAxis;
			this.isSecondaryAxis = isSecondaryAxis;
			this.isVertical = isVertical;

			// set the default values for the numeric scale
			numericScale.MinValue = 0d;
			numericScale.MaxValue = 10d;
			numericScale.Step = 1d;
			// Scroll limits start equal to the range, so there is no scrolling room until the
			// limits or the range change.
			numericScale.MaxScrollLimit = 10d;
			numericScale.MinScrollLimit = 0d;

			// set the default values for the date join scale
			this.dateTimeScale = new DateTimeScale(DateTime.Now - new TimeSpan(10, 0, 0, 0), DateTime.Now, 
				new TimeSpan (1, 0, 0, 0), IntervalMode.None, DateTime.Now, DateTime.Now);
			// DateTime.Now is read several times above, so MinDate and MaxDate can differ slightly
			// from exactly ten days apart. The scroll limits copy them after construction.
			this.dateTimeScale.MaxScrollLimit = this.dateTimeScale.MaxDate;
			this.dateTimeScale.MinScrollLimit = this.dateTimeScale.MinDate;

			// create objects
			autoMajorTicks = new TickCollection (this);
			autoMinorTicks = new TickCollection (this);
			coordinateConverter = new CoordinateConverter (this);

			// CaptionAlignment
			if (isVertical)
				captionLabel.Text = NTBase.DefaultAxisCaptionText;
			else
				captionLabel.Text = NTBase.DefaultAxisCaptionText;

			// setup the default tick settings
			defaultMinorTick = new TickSettings();
			// The default tick settings must exist before CalculateTicks, because the tick
			// calculation reads defaultMinorTick.Label.
			defaultMinorTick.LineStyle.Color = Color.Gray;
			defaultMinorTick.Label.TextStyle.Font = new Font (NTBase.DefaultAxisMinorTickLabelFontName, 6f);
			defaultMinorTick.NumericFormat = NTBase.DefaultAxisMinorTickNumericFormat;
			// drawMinorTickLabel still has its field default here, so minor tick labels start
			// hidden.
			defaultMinorTick.Label.SetVisible (drawMinorTickLabel);
			defaultMinorTick.Length = 3;

			// setup the default tick settings
			defaultMajorTick = new TickSettings();
			defaultMajorTick.Length = 5;

			// setup the scroll tool
			scrollTool.SetAxis (this);
			// The scroll tool needs its axis before its layout can be reset.
			scrollTool.ResetLayout();

			// set the default scaling method for the axis
			autoMajorTicks.AddItemsHandler (new TickCollection.TickRequestHandler (InitNextMajorTick));
			autoMinorTicks.AddItemsHandler (new TickCollection.TickRequestHandler (InitNextMinorTick));

			// recalculate ticks
			CalculateTicks();

			// attach event handlers to propery changed events
			if (ChartControl.DetectDebugMode()) {
				// Child change notifications are hooked only when DetectDebugMode is true. Every
				// setter that replaces a child must unhook the old object and hook the new one
				// under the same condition.
				lineStyle.PropertyChanged += new EventHandler (OnChildPropertyChanged);
				axisCap.PropertyChanged += new EventHandler (OnChildPropertyChanged);
				captionLabel.PropertyChanged += new EventHandler (OnChildPropertyChanged);
				defaultMajorTick.PropertyChanged += new EventHandler (OnChildPropertyChanged);
				defaultMinorTick.PropertyChanged += new EventHandler (OnChildPropertyChanged);
				majorGridLineStyle.PropertyChanged += new EventHandler (OnChildPropertyChanged);
				minorGridLineStyle.PropertyChanged += new EventHandler (OnChildPropertyChanged);
				firstGridFillStyle.PropertyChanged += new EventHandler (OnChildPropertyChanged);
				secondGridFillStyle.PropertyChanged += new EventHandler (OnChildPropertyChanged);
			}
		}

		/// <summary>
		/// A property indicating whether automatic ticks should be drawn on axis after fixed steps.
		/// </summary>
		/// <remarks>
		/// When the value <b>false</b> is set, the axis doesn't calculate automatic ticks and saves system resources.
		/// </remarks>
		[DefaultValue (true), Description ("Indicates whether automatic ticks should be drawn on axis after fixed steps.")]
		public bool CalculateAutomaticTicks {
			get {
				return autoCalcTicks;
			}
			set {
				// Switching off clears both collections at once. Switching on rebuilds them.
				// Assigning the current value does nothing.
				if (autoCalcTicks && !value) {
					autoMajorTicks.Clear();
					autoMinorTicks.Clear();
					autoCalcTicks = value;
				} else if (!autoCalcTicks && value) {
					autoCalcTicks = value;
					CalculateTicks();
				}
			}
		}

		/// <summary>
		/// A property indicating the origin point of the axis line in pixels.
		/// </summary>
		/// <remarks>
		/// This property is used to draw the axis by the control.
		/// </remarks>
		internal	Point TailPoint {
			get {
				return tailPoint;
			}
		}

		/// <summary>
		/// A property indicating the length of the axis line in pixels.
		/// </summary>
		/// <remarks>
		/// It is length between the axis origin (see <see cref="TailPoint"></see>) and the axis's end.
		/// This property is used to draw the axis by the control.
		/// </remarks>
		internal	int AxisLength {
			get {
				return axisLength;
			}
		}

		/// <summary>
		/// The origin point of the axis line (<see cref="TailPoint"></see>).
		/// </summary>
		internal	Point GetLocation() {
			return tailPoint;
		}

		/// <summary>
		/// The length of the axis line (<see cref="AxisLength"></see>).
		/// </summary>
		internal	int GetSize() {
			return axisLength;
		}

		/// <summary>
		/// The drawing point of a tick (<see cref="TickToScreenPoint"></see>).
		/// </summary>
		internal	PointF GetScreenCoordinatef (TickMarker tick) {
			return TickToScreenPoint (tick);
		}

		/// <summary>
		/// The major ticks, at which the major grid lines are drawn (<see cref="AutoMajorTicks"></see>).
		/// </summary>
		internal	TickCollection GridLines {
			get {
				return autoMajorTicks;
			}
		}

		/// <summary>
		/// The minor ticks, at which the minor grid lines are drawn (<see cref="AutoMinorTicks"></see>).
		/// </summary>
		internal	TickCollection MinorGridLines {
			get {
				return autoMinorTicks;
			}
		}

		/// <summary>
		/// The axis whose scale this axis follows, or null when it is not synchronized
		/// (<see cref="AxisForSyncScaling"></see>).
		/// </summary>
		internal	Axis Scroll {
			get {
				return axisForSyncScaling;
			}
		}

		/// <summary>
		/// A property indicating the line style being used in drawing.
		/// </summary>
		[DefaultValue (typeof (DefaultLineStyle), "<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>"), Description ("Indicated the line style being used in drawing.")]
		public LineStyle LineStyle {
			get {
				return lineStyle;
			}
			set {
				// A new delegate for the same method on the same object compares equal, so it
				// removes the handler added earlier.
				if (lineStyle != null && ChartControl.DetectDebugMode()) lineStyle.PropertyChanged -= new EventHandler (OnChildPropertyChanged);
				lineStyle = value;
				SendPropertyChanged();
				if (lineStyle != null && ChartControl.DetectDebugMode()) lineStyle.PropertyChanged += new EventHandler (OnChildPropertyChanged);
			}
		}

		/// <summary>
		/// Indicates whether the axis is vertical.
		/// </summary>
		internal	bool IsVertical {
			get {
				return isVertical;
			}
		}

		/// <summary>
		/// Indicates whether ticks should be drawn under the axis or above it.
		/// </summary>
		internal	bool DrawInfoUnderAxis {
			get {
				return drawInfoUnderAxis;
			}
		}

		/// <summary>
		/// Indicates whether the axis is primary or secondary.
		/// </summary>
		internal	bool IsSecondaryAxis {
			get {
				return isSecondaryAxis;
			}
		}

		/// <summary>
		/// A property specifying whether the axis is visible or hidden.
		/// </summary>
		/// <remarks>
		/// When this property is set to <b>false</b>, the axis (with all its ticks and
		/// labels assigned to the axis) is completely hidden.
		/// </remarks>
		[DefaultValue (false), Description ("Determines whether the axis is visible or hidden.")]
		public bool Visible {
			get {
				return visible;
			}
			set {
				visible = value;
				SendPropertyChanged();
				// This invalidates the whole parent control, not only the area bounds.
				if (chartArea != null && chartArea.Parent != null)
					chartArea.Parent.Invalidate();
			}
		}

		/// <summary>
		/// A property which specifies the axis cap.
		/// </summary>
		/// <remarks>
		/// The default value is to use a cap of the figured arrow style.
		///	</remarks>
		[DefaultValue (typeof (DefaultAxisCap), "<InitString><item Name='Style' Value='FiguredArrow'></item><item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='105,140,204'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='LineStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='SplineKoeff' Value='0.66'></item></InitString>"), Description ("Indicated the style of the axis cap.")]
		public AxisCap AxisCap {
			get {
				return axisCap;
			}
			set {
				if (axisCap != null && ChartControl.DetectDebugMode()) axisCap.PropertyChanged -= new EventHandler (OnChildPropertyChanged);
				axisCap = value;
				SendPropertyChanged();
				if (chartArea != null && chartArea.Parent != null)
					chartArea.Parent.Invalidate (chartArea.Bounds);
				if (axisCap != null && ChartControl.DetectDebugMode()) axisCap.PropertyChanged += new EventHandler (OnChildPropertyChanged);
			}
		}

		/// <summary>
		/// A property specifying settings of axes, which display real numbers.
		/// </summary>
		/// <remarks>
		/// <p>This property contains range between the minimum and the maximum values
		/// of the axis, and an increment which is a constant value between major ticks.
		/// The property can be used, for example, to set a step for major ticks, to assign
		/// the axis bounds, and the bounds for scrolling.</p>
		/// </remarks>
		[DefaultValue (typeof (NumericScale), "0;10;1;0;10"), Description ("Indicated the NumericScale structure containing scale settings for the real numbers display mode of the axis.")]
		public NumericScale NumericScale {
			get {
				return numericScale;
			}
			set {
				// extend the scroll limits to the range
				if (value.MinValue < value.MinScrollLimit)
					value.MinScrollLimit = value.MinValue;
				// The scroll limits are widened to contain the visible range, never narrowed. A
				// range of -5..20 with limits 0..10 leaves limits of -5..20.
				if (value.MaxValue > value.MaxScrollLimit)
					value.MaxScrollLimit = value.MaxValue;

				// changes are made in the Step setting
				CartesianChartArea area = chartArea as CartesianChartArea;
				// The step is compared with the old scale. The new scale is stored before
				// UpdateScaleSteps so the area reads the new step.
				if (value.Step != numericScale.Step && chartArea != null && area != null) {
					numericScale = value;
					area.UpdateScaleSteps();
				} else
					numericScale = value;

				// save it
				numericScale = value;
				// Ticks are rebuilt before ScaleChanged is raised, so handlers already see ticks
				// for the new scale.
				CalculateTicks();

				// raise scale changed event
				if (!numericScaleChangeSent) {
					numericScaleChangeSent = true;
					OnScaleChanged (new ScaleChangedEventArgs (numericScale));
					numericScaleChangeSent = false;
				}

				// update the scroll bar
				if (scrollTool != null && scrollTool.Active) {
					scrollTool.UpdateVisibility();
					scrollTool.UpdateLayout();
				}

				// repaint the chart control
				SendPropertyChanged();
				if (chartArea != null && chartArea.Parent != null) chartArea.Parent.Invalidate (chartArea.Bounds);
			}
		}

		/// <summary>
		/// A property specifying settings of axes, which display dates.
		/// </summary>
		/// <remarks>
		/// <p>The step between ticks is taken from the interval mode of the scale; the
		/// <see cref="IntervalMode.None"></see> value means that the custom step of the scale is used.</p>
		///	<p>It is possible to set minimum and maximum values for the axis
		///	scroll bar via the properties of the join scale in the similar way.</p>
		/// </remarks>
		[Description ("Indicated the DateTimeScale structure containing scale settings for the date display mode of the axis.")]
		public DateTimeScale DateTimeScale {
			get {
				return dateTimeScale;
			}
			set {
				// changes are made in the range
				if (value.MinDate < value.MinScrollLimit)
					value.MinScrollLimit = value.MinDate;
				if (value.MaxDate > value.MaxScrollLimit)
					value.MaxScrollLimit = value.MaxDate;

				// changes are made in the join Step setting
				CartesianChartArea area = chartArea as CartesianChartArea;
				// The new scale is stored before UpdateScaleSteps so the area reads the new step,
				// as in NumericScale.
				if (value.Step != dateTimeScale.Step && chartArea != null && area != null) {
					dateTimeScale = value;
					area.UpdateScaleSteps();
				} else
					dateTimeScale = value;

				CalculateTicks();

				// raise scale changed event
				if (!dateTimeScaleChangeSent) {
					// The flag stops recursion through synchronized axes in the same way as the
					// numeric scale flag.
					dateTimeScaleChangeSent = true;
					OnScaleChanged (new ScaleChangedEventArgs (this.dateTimeScale));
					dateTimeScaleChangeSent = false;
				}

				// update the scroll bar
				if (scrollTool != null && scrollTool.Active) {
					scrollTool.UpdateVisibility();
					scrollTool.UpdateLayout();
				}

				// repaint the chart control
				SendPropertyChanged();
				if (chartArea != null && chartArea.Parent != null) chartArea.Parent.Invalidate (chartArea.Bounds);
			}
		}

		/// <summary>
		/// A property returning the axis converter object.
		/// </summary>
		/// <remarks>
		/// <p>The converter object is created for each axis and is used
		/// to convert coordinates in the chart area.</p>
		/// </remarks>
		[Browsable (false), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		public CoordinateConverter CoordinateConverter {
			get {
				return this.coordinateConverter;
			}
		}

		/// <summary>
		/// A property specifying the scale type of the values being displayed on the axis.
		/// </summary>
		[DefaultValue (AxisScale.Numeric), Description ("Indicated the type of the coordinates being displayed on the axis.")]
		public AxisScale AxisScale {
			get {
				return axisScale;
			}
			set {
				// Returning on an unchanged value keeps ticks, scroll layout and zoom history
				// intact. A real switch always clears the zoom history of a Cartesian area.
				if (value == axisScale) return;
				axisScale = value;

				// calulate automatic ticks
				CalculateTicks();

				// update the scroll bar
				if (scrollTool != null && scrollTool.Active) {
					scrollTool.UpdateVisibility();
					scrollTool.UpdateLayout();
				}

				// repaint the chart control
				SendPropertyChanged();
				if (chartArea != null) {
					CartesianChartArea area = chartArea as CartesianChartArea;
					if (area != null) 
						area.ClearZoomHistory();

					if (chartArea.Parent != null) chartArea.Parent.Invalidate (chartArea.Bounds);
				}
			}
		}

		/// <summary>
		/// A property specifying the axis caption label.
		/// </summary>
		[DefaultValue (typeof (LabelConverter), "<InitString><item Name='TextStyle'><subitem Name='FillStyle'><subsubitem Name='BeginColor' Value='Black'></subsubitem><subsubitem Name='EndColor' Value='White'></subsubitem><subsubitem Name='GradientStyle' Value='DiagonalUp'></subsubitem><subsubitem Name='BlendFocus' Value='0'></subsubitem><subsubitem Name='BackColor' Value='Black'></subsubitem><subsubitem Name='ForeColor' Value='White'></subsubitem><subsubitem Name='HatchStyle' Value='LargeGrid'></subsubitem><subsubitem Name='ImagePosition' Value='Tile'></subsubitem><subsubitem Name='FillType' Value='Color'></subsubitem></subitem><subitem Name='BorderStyle'><subsubitem Name='Color' Value='Black'></subsubitem><subsubitem Name='DashCap' Value='Flat'></subsubitem><subsubitem Name='Width' Value='1'></subsubitem><subsubitem Name='DashStyle' Value='Solid'></subsubitem><subsubitem Name='LineJoin' Value='Bevel'></subsubitem></subitem><subitem Name='Font' Value='Arial; 9pt;style=Bold'></subitem><subitem Name='Orientation' Value='0'></subitem><subitem Name='ShadowStyle'><subsubitem Name='ShadowType' Value='None'></subsubitem><subsubitem Name='Scale' Value='100'></subsubitem><subsubitem Name='Offset' Value='2,2'></subsubitem><subsubitem Name='Color' Value='White'></subsubitem></subitem><subitem Name='DrawBorder' Value='False'></subitem></item><item Name='BackplaneStyle'><subitem Name='Visible' Value='False'></subitem><subitem Name='FillStyle'><subsubitem Name='BeginColor' Value='Black'></subsubitem><subsubitem Name='EndColor' Value='White'></subsubitem><subsubitem Name='GradientStyle' Value='DiagonalUp'></subsubitem><subsubitem Name='BlendFocus' Value='0'></subsubitem><subsubitem Name='BackColor' Value='Black'></subsubitem><subsubitem Name='ForeColor' Value='White'></subsubitem><subsubitem Name='HatchStyle' Value='LargeGrid'></subsubitem><subsubitem Name='ImagePosition' Value='Tile'></subsubitem><subsubitem Name='FillType' Value='Color'></subsubitem></subitem><subitem Name='ShadowStyle'><subsubitem Name='ShadowType' Value='None'></subsubitem><subsubitem Name='Scale' Value='100'></subsubitem><subsubitem Name='Offset' Value='2,2'></subsubitem><subsubitem Name='Color' Value='White'></subsubitem></subitem><subitem Name='BorderStyle'><subsubitem Name='Color' Value='Black'></subsubitem><subsubitem Name='DashCap' Value='Flat'></subsubitem><subsubitem Name='Width' Value='1'></subsubitem><subsubitem Name='DashStyle' Value='Solid'></subsubitem><subsubitem Name='LineJoin' Value='Bevel'></subsubitem></subitem><subitem Name='LeftTopCorner' Value='None; 10%'></subitem><subitem Name='RightTopCorner' Value='None; 10%'></subitem><subitem Name='LeftBottomCorner' Value='None; 10%'></subitem><subitem Name='RightBottomCorner' Value='None; 10%'></subitem></item><item Name='Orientation' Value='0'></item><item Name='Margins' Value='1;1;1;1'></item><item Name='Visible' Value='true'></item></InitString>"), Description ("Indicated the object of the Label type that contains settings of the axis caption.")]
		public Label CaptionLabel {
			get {
				return captionLabel;
			}
			set {
				if (captionLabel != null && ChartControl.DetectDebugMode()) captionLabel.PropertyChanged -= new EventHandler (OnChildPropertyChanged);
				captionLabel = value;
				SendPropertyChanged();
				if (captionLabel != null && ChartControl.DetectDebugMode()) captionLabel.PropertyChanged += new EventHandler (OnChildPropertyChanged);
			}
		}

		/// <summary>
		///  A property specifying the axis caption alignment.
		/// </summary>
		[DefaultValue (Alignment.Center), Description ("Indicated the type of the axis caption alignment.")]
		public Alignment CaptionAlignment {
			get {
				return captionAlignment;
			}
			set {
				captionAlignment = value;
				SendPropertyChanged();
			}
		}

		/// <summary>
		/// A property specifying the axis caption offset.
		/// </summary>
		/// <remarks>
		/// The property allows to set how far the axis caption should 
		/// be from the axis. If scroll tool precents, the cation offset considers
		/// its width too.
		/// </remarks>
		[DefaultValue (20f), Description ("Indicated the offset of the caption against the axis (in pixels).")]
		public float CaptionOffset {
			get {
				return captionOffset;
			}
			set {
				captionOffset = value;
				SendPropertyChanged();
			}
		}

		/// <summary>
		/// A property indicating the object of the <see cref="TickSettings"></see> type. The object's 
		/// settings are used to draw all major ticks.
		/// </summary>
		[Description ("Indicated the object of the Tick class. The object's settings are used to draw all major ticks.")]
		public TickSettings DefaultMajorTick {
			get {
				return defaultMajorTick;
			}
			set {
				if (defaultMajorTick != null && ChartControl.DetectDebugMode()) defaultMajorTick.PropertyChanged -= new EventHandler (OnChildPropertyChanged);
				// Existing auto ticks still reference the previous settings object until the next
				// tick recalculation, because this setter does not rebuild them.
				defaultMajorTick = value;
				SendPropertyChanged();
				if (defaultMajorTick != null && ChartControl.DetectDebugMode()) defaultMajorTick.PropertyChanged += new EventHandler (OnChildPropertyChanged);
			}
		}

		/// <summary>
		/// A property indicating the objects of the <see cref="TickSettings"></see> type. The object's 
		/// settings are used to draw all minor ticks.
		/// </summary>
		[Description ("Indicated the object of the Tick class. The object's settings are used to draw all minor ticks.")]
		public TickSettings DefaultMinorTick {
			get {
				return defaultMinorTick;
			}
			set {
				if (defaultMinorTick != null && ChartControl.DetectDebugMode()) defaultMinorTick.PropertyChanged -= new EventHandler (OnChildPropertyChanged);
				defaultMinorTick = value;
				SendPropertyChanged();
				if (defaultMinorTick != null && ChartControl.DetectDebugMode()) defaultMinorTick.PropertyChanged += new EventHandler (OnChildPropertyChanged);
			}
		}

		/// <summary>
		/// A property indicating the chart area to which the axis is attached.
		/// </summary>
		internal	ChartArea ChartArea {
			get {
				return chartArea;
			}
		}

		/// <summary>
		/// Attaches the axis and its scroll tool to the given chart area.
		/// </summary>
		internal	void SetChartArea (ChartArea value) {
			// The scroll tool is given the same area, so both stay attached to one chart area.
			chartArea = value;
			this.scrollTool.SetChartArea (value);
		}

		/// <summary>
		/// A property indicating the collection of secondary ticks corresponding to the current axis.
		/// </summary>
		/// <remarks>
		/// This collection of ticks contains maximized set of ticks, calculated using settings of an object
		/// of the type <see cref="NumericScale"></see> or <see cref="DateTimeScale"></see>.
		/// </remarks>
		internal	TickCollection AutoMinorTicks {
			get {
				return autoMinorTicks;
			}
		}

		/// <summary>
		/// Replaces the collection of secondary ticks.
		/// </summary>
		internal	void SetMinorTicks (TickCollection value) {
			// The collection is used as given. The default-settings handlers are not attached to
			// it here, and the next CalculateTicks clears and refills it.
			autoMinorTicks = value;
		}

		/// <summary>
		/// A property indicating the collection of primary ticks corresponding to the current axis.
		/// </summary>
		/// <remarks>
		/// This collection of ticks contains maximized set of ticks, calculated using settings of an object
		/// of the type <see cref="NumericScale"></see> or <see cref="DateTimeScale"></see>.
		/// </remarks>
		internal	TickCollection AutoMajorTicks {
			get {
				return autoMajorTicks;
			}
		}

		/// <summary>
		/// Replaces the collection of primary ticks.
		/// </summary>
		internal	void SetMajorTicks (TickCollection value) {
			autoMajorTicks = value;
		}

		/// <summary>
		/// A property indicating a number of minor ticks to be drawn.
		/// </summary>
		/// <remarks>
		/// The property indicates how many minor ticks are drawn between 
		/// two major ticks.
		/// </remarks>
		[DefaultValue (1), Description ("Indicated the number of minor ticks between two major ticks.")]
		public int MinorTickcount {
			get {
				return minorTickCount;
			}
			set {
				// minorTickCount must not be negative. With -1 the minor step divides by zero: the
				// date routine throws, and the numeric routine gets an infinite step but adds no
				// minor ticks. Zero gives no minor ticks.
				minorTickCount = value;
				CalculateTicks();
				SendPropertyChanged();
				if (chartArea != null && chartArea.Parent != null) chartArea.Parent.Invalidate (chartArea.Bounds);
			}
		}

		/// <summary>
		/// A property indicating whether labels for minor ticks should be drawn or not.
		/// </summary>
		[Description ("Indicated the whether labels for minor ticks should be drawn or not.")]
		public bool DrawMinorTickLabel {
			get {
				return drawMinorTickLabel;
			}
			set {
				drawMinorTickLabel = value;
				// The label visibility must be set before CalculateTicks. The tick calculation
				// saves and restores this value, so setting it afterwards would be overwritten.
				defaultMinorTick.Label.SetVisible (drawMinorTickLabel);
				SendPropertyChanged();
				CalculateTicks();
				if (chartArea != null && chartArea.Parent != null) chartArea.Parent.Invalidate (chartArea.Bounds);
			}
		}

		/// <summary>
		/// A property indicating whether a grid for major ticks should be drawn or not.
		/// </summary>
		[DefaultValue (false), Description ("Indicated the whether a grid for major ticks should be drawn or not.")]
		public bool DrawMajorGrid {
			get {
				return drawMajorGrid;
			}
			set {
				drawMajorGrid = value;
				SendPropertyChanged();
				if (chartArea != null && chartArea.Parent != null) chartArea.Parent.Invalidate (chartArea.Bounds);
			}
		}

		/// <summary>
		/// A property indicating the line style that is used to draw the grid for major ticks.
		/// </summary>
		[DefaultValue (typeof (DefaultLineStyle), "<InitString><item Name='Color' Value='90,142,218'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>"), Description ("Indicated the line style that is used to draw the grid for major ticks.")]
		public LineStyle MajorGridStyle {
			get {
				return majorGridLineStyle;
			}
			set {
				if (majorGridLineStyle != null && ChartControl.DetectDebugMode()) majorGridLineStyle.PropertyChanged -= new EventHandler (OnChildPropertyChanged);
				majorGridLineStyle = value;
				SendPropertyChanged();
				if (chartArea != null && chartArea.Parent != null) chartArea.Parent.Invalidate (chartArea.Bounds);
				if (majorGridLineStyle != null && ChartControl.DetectDebugMode()) majorGridLineStyle.PropertyChanged += new EventHandler (OnChildPropertyChanged);
			}
		}

		/// <summary>
		/// A property indicating whether a grid for minor ticks should be drawn or not.
		/// </summary>
		[DefaultValue (false), Description ("Indicated the whether a grid for minor ticks should be drawn or not.")]
		public bool DrawMinorGrid {
			get {
				return drawMinorGrid;
			}
			set {
				drawMinorGrid = value;
				SendPropertyChanged();
				if (chartArea != null && chartArea.Parent != null) chartArea.Parent.Invalidate (chartArea.Bounds);
			}
		}

		/// <summary>
		/// A property indicating the line style that is used to draw the grid for minor ticks.
		/// </summary>
		[DefaultValue (typeof (DefaultLineStyle), "<InitString><item Name='Color' Value='145,183,228 '></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>"), Description ("Indicated the line style that is used to draw the grid for minor ticks.")]
		public LineStyle MinorGridStyle {
			get {
				return minorGridLineStyle;
			}
			set {
				if (minorGridLineStyle != null && ChartControl.DetectDebugMode()) minorGridLineStyle.PropertyChanged -= new EventHandler (OnChildPropertyChanged);
				minorGridLineStyle = value;
				SendPropertyChanged();
				if (chartArea != null && chartArea.Parent != null) chartArea.Parent.Invalidate (chartArea.Bounds);
				if (minorGridLineStyle != null && ChartControl.DetectDebugMode()) minorGridLineStyle.PropertyChanged += new EventHandler (OnChildPropertyChanged);
			}
		}

		/// <summary>
		/// A property indicating whether a grid for major ticks be filled in.
		/// </summary>
		[DefaultValue (false), Description ("Indicated the whether a grid for major ticks be filled in.")]
		public bool FillMajorGrid {
			get {
				return fillMajorGrids;
			}
			set {
				fillMajorGrids = value;
				SendPropertyChanged();
				if (chartArea != null && chartArea.Parent != null) chartArea.Parent.Invalidate (chartArea.Bounds);
			}
		}

		/// <summary>
		/// A property indicating the first of two fill styles that are used to fill the grid.
		/// </summary>
		[DefaultValue (typeof (DefaultFillStyle), "<InitString><item Name='BeginColor' Value='Black'></item><item Name='EndColor' Value='White'></item><item Name='GradientStyle' Value='DiagonalUp'></item><item Name='BlendFocus' Value='0'></item><item Name='BackColor' Value='Black'></item><item Name='ForeColor' Value='White'></item><item Name='HatchStyle' Value='LargeGrid'></item><item Name='ImagePosition' Value='Tile'></item><item Name='FillType' Value='Color'></item></InitString>"), Description ("Indicated the first of two fill styles for the grid.")]
		public FillStyle FirstFillStyle {
			get {
				return firstGridFillStyle;
			}
			set {
				if (firstGridFillStyle != null && ChartControl.DetectDebugMode()) firstGridFillStyle.PropertyChanged -= new EventHandler (OnChildPropertyChanged);
				firstGridFillStyle = value;
				SendPropertyChanged();
				if (chartArea != null && chartArea.Parent != null) chartArea.Parent.Invalidate (chartArea.Bounds);
				if (firstGridFillStyle != null && ChartControl.DetectDebugMode()) firstGridFillStyle.PropertyChanged += new EventHandler (OnChildPropertyChanged);
			}
		}

		/// <summary>
		/// A property indicating the second of two alternating fill styles that are used to fill the grid.
		/// </summary>
		[DefaultValue (typeof (DefaultFillStyle), "<InitString><item Name='BeginColor' Value='Black'></item><item Name='EndColor' Value='White'></item><item Name='GradientStyle' Value='DiagonalUp'></item><item Name='BlendFocus' Value='0'></item><item Name='BackColor' Value='Black'></item><item Name='ForeColor' Value='211, 226, 249'></item><item Name='HatchStyle' Value='LargeGrid'></item><item Name='ImagePosition' Value='Tile'></item><item Name='FillType' Value='Color'></item></InitString>"), Description ("Indicated the second of two alternating fill styles that are used to fill the grid.")]
		public FillStyle SecondFillStyle {
			get {
				return secondGridFillStyle;
			}
			set {
				if (secondGridFillStyle != null && ChartControl.DetectDebugMode()) secondGridFillStyle.PropertyChanged -= new EventHandler (OnChildPropertyChanged);
				secondGridFillStyle = value;
				SendPropertyChanged();
				if (chartArea != null && chartArea.Parent != null) chartArea.Parent.Invalidate (chartArea.Bounds);
				if (secondGridFillStyle != null && ChartControl.DetectDebugMode()) secondGridFillStyle.PropertyChanged += new EventHandler (OnChildPropertyChanged);
			}
		}

		/// <summary>
		/// A property indicating the scroll tool which performs scrolling of the axis.
		/// </summary>
		/// <remarks>
		/// <p>The scroll tool is drawn with a fore-backplane and a back-backplane. While the mouse is
		/// over the fore-backplane, the highlighted backplane is used; while the mouse button is pressed,
		/// the pressed backplane is used. When the user drags the fore-backplane the axis
		/// is scrolled correspondingly.</p>
		/// </remarks>
		[DefaultValue (typeof (ConvertibleScrollTool), "<InitString><item Name='Visible' Value='false'></item><item Name='ForeBackplaneStyle'><subitem Name='Visible' Value='True'></subitem><subitem Name='FillStyle'><subsubitem Name='BeginColor' Value='132,184,242'></subsubitem><subsubitem Name='EndColor' Value='91,129,176'></subsubitem><subsubitem Name='GradientStyle' Value='Vertical'></subsubitem><subsubitem Name='BlendFocus' Value='0.5'></subsubitem><subsubitem Name='BackColor' Value='Black'></subsubitem><subsubitem Name='ForeColor' Value='LightGray'></subsubitem><subsubitem Name='HatchStyle' Value='LargeGrid'></subsubitem><subsubitem Name='ImagePosition' Value='Tile'></subsubitem><subsubitem Name='FillType' Value='Gradient'></subsubitem></subitem><subitem Name='ShadowStyle'><subsubitem Name='ShadowType' Value='None'></subsubitem><subsubitem Name='Scale' Value='100'></subsubitem><subsubitem Name='Offset' Value='2,2'></subsubitem><subsubitem Name='Color' Value='White'></subsubitem></subitem><subitem Name='BorderStyle'><subsubitem Name='Color' Value='Black'></subsubitem><subsubitem Name='DashCap' Value='Flat'></subsubitem><subsubitem Name='Width' Value='1'></subsubitem><subsubitem Name='DashStyle' Value='Solid'></subsubitem><subsubitem Name='LineJoin' Value='Bevel'></subsubitem></subitem><subitem Name='LeftTopCorner' Value='None; 10%'></subitem><subitem Name='RightTopCorner' Value='None; 10%'></subitem><subitem Name='LeftBottomCorner' Value='None; 10%'></subitem><subitem Name='RightBottomCorner' Value='None; 10%'></subitem></item><item Name='BackBackplaneStyle'><subitem Name='Visible' Value='True'></subitem><subitem Name='FillStyle'><subsubitem Name='BeginColor' Value='Black'></subsubitem><subsubitem Name='EndColor' Value='White'></subsubitem><subsubitem Name='GradientStyle' Value='DiagonalUp'></subsubitem><subsubitem Name='BlendFocus' Value='0'></subsubitem><subsubitem Name='BackColor' Value='Black'></subsubitem><subsubitem Name='ForeColor' Value='127, 175, 239'></subsubitem><subsubitem Name='HatchStyle' Value='LargeGrid'></subsubitem><subsubitem Name='ImagePosition' Value='Tile'></subsubitem><subsubitem Name='FillType' Value='Color'></subsubitem></subitem><subitem Name='ShadowStyle'><subsubitem Name='ShadowType' Value='None'></subsubitem><subsubitem Name='Scale' Value='100'></subsubitem><subsubitem Name='Offset' Value='2,2'></subsubitem><subsubitem Name='Color' Value='White'></subsubitem></subitem><subitem Name='BorderStyle'><subsubitem Name='Color' Value='Black'></subsubitem><subsubitem Name='DashCap' Value='Flat'></subsubitem><subsubitem Name='Width' Value='1'></subsubitem><subsubitem Name='DashStyle' Value='Solid'></subsubitem><subsubitem Name='LineJoin' Value='Bevel'></subsubitem></subitem><subitem Name='LeftTopCorner' Value='None; 10%'></subitem><subitem Name='RightTopCorner' Value='None; 10%'></subitem><subitem Name='LeftBottomCorner' Value='None; 10%'></subitem><subitem Name='RightBottomCorner' Value='None; 10%'></subitem></item><item Name='HighlightedBackplaneStyle'><subitem Name='Visible' Value='True'></subitem><subitem Name='FillStyle'><subsubitem Name='BeginColor' Value='132,184,242'></subsubitem><subsubitem Name='EndColor' Value='100,142,193'></subsubitem><subsubitem Name='GradientStyle' Value='Vertical'></subsubitem><subsubitem Name='BlendFocus' Value='0.5'></subsubitem><subsubitem Name='BackColor' Value='Black'></subsubitem><subsubitem Name='ForeColor' Value='Gray'></subsubitem><subsubitem Name='HatchStyle' Value='LargeGrid'></subsubitem><subsubitem Name='ImagePosition' Value='Tile'></subsubitem><subsubitem Name='FillType' Value='Gradient'></subsubitem></subitem><subitem Name='ShadowStyle'><subsubitem Name='ShadowType' Value='None'></subsubitem><subsubitem Name='Scale' Value='100'></subsubitem><subsubitem Name='Offset' Value='2,2'></subsubitem><subsubitem Name='Color' Value='White'></subsubitem></subitem><subitem Name='BorderStyle'><subsubitem Name='Color' Value='Black'></subsubitem><subsubitem Name='DashCap' Value='Flat'></subsubitem><subsubitem Name='Width' Value='1'></subsubitem><subsubitem Name='DashStyle' Value='Solid'></subsubitem><subsubitem Name='LineJoin' Value='Bevel'></subsubitem></subitem><subitem Name='LeftTopCorner' Value='None; 10%'></subitem><subitem Name='RightTopCorner' Value='None; 10%'></subitem><subitem Name='LeftBottomCorner' Value='None; 10%'></subitem><subitem Name='RightBottomCorner' Value='None; 10%'></subitem></item><item Name='PressedBackplaneStyle'><subitem Name='Visible' Value='True'></subitem><subitem Name='FillStyle'><subsubitem Name='BeginColor' Value='132,184,242'></subsubitem><subsubitem Name='EndColor' Value='100,142,193'></subsubitem><subsubitem Name='GradientStyle' Value='Vertical'></subsubitem><subsubitem Name='BlendFocus' Value='0'></subsubitem><subsubitem Name='BackColor' Value='Black'></subsubitem><subsubitem Name='ForeColor' Value='132,184,242'></subsubitem><subsubitem Name='HatchStyle' Value='LargeGrid'></subsubitem><subsubitem Name='ImagePosition' Value='Tile'></subsubitem><subsubitem Name='FillType' Value='Gradient'></subsubitem></subitem><subitem Name='ShadowStyle'><subsubitem Name='ShadowType' Value='None'></subsubitem><subsubitem Name='Scale' Value='100'></subsubitem><subsubitem Name='Offset' Value='2,2'></subsubitem><subsubitem Name='Color' Value='White'></subsubitem></subitem><subitem Name='BorderStyle'><subsubitem Name='Color' Value='Black'></subsubitem><subsubitem Name='DashCap' Value='Flat'></subsubitem><subsubitem Name='Width' Value='1'></subsubitem><subsubitem Name='DashStyle' Value='Solid'></subsubitem><subsubitem Name='LineJoin' Value='Bevel'></subsubitem></subitem><subitem Name='LeftTopCorner' Value='None; 10%'></subitem><subitem Name='RightTopCorner' Value='None; 10%'></subitem><subitem Name='LeftBottomCorner' Value='None; 10%'></subitem><subitem Name='RightBottomCorner' Value='None; 10%'></subitem></item><item Name='Height' Value='14'></item></InitString>"), Description ("Indicated the scroll tool performing scrolling of the axis.")]
		public ScrollTool ScrollTool {
			get {
				return scrollTool;
			}
			set {
				// The value must not be null. Draw and CalcCaptionPoint call the scroll tool
				// without a null check.
				scrollTool = value;
				scrollTool.SetAxis (this);
				scrollTool.SetChartArea (ChartArea);
			}
		}

		/// <summary>
		/// A property for getting the axis for which the synchronization is set.
		/// </summary>
		internal	Axis AxisForSyncScaling {
			get {
				return axisForSyncScaling;
			}
		}
		///<summary>
		/// User this method to synchronize the DataRange of this axis with the DataRange of another axis.
		///</summary>
		/// <returns><b>true</b> - the synchronization was set succesfuly, <b>false</b> - otherwise</returns>
		public	bool SynchronizeWithAxis (Axis axis) {
			// An earlier synchronization is cancelled first, so the handler is never attached to
			// two source axes.
			if (axis == null) return false;
			if (axisForSyncScaling != null) 
				CancelSynchronization();
			// record the axis for synchronized scaling
			axisForSyncScaling = axis;
			// make the scroll bar of this axis not visible
			scrollTool.SetVisible (false);
			// add event handlers
			// size of the new axis changed ==> change the size of this axis
			axisForSyncScaling.ScaleChanged += new ScaleChangedHandler (OnAxisScaleChanged);
			// take over the scale of the parent axis
			if (axisForSyncScaling.AxisScale == AxisScale.Numeric) {
				// Only the scale that matches the source's AxisScale is copied. This axis's own
				// AxisScale is left as it is. The copy goes through the property, so scroll limits
				// are widened and ticks rebuilt.
				NumericScale = axisForSyncScaling.NumericScale;
			} else {
				DateTimeScale = axisForSyncScaling.DateTimeScale;
			}
			CartesianChartArea area = this.ChartArea as CartesianChartArea;
			if (area != null)
				area.ResetButton.Visible = false;
			return true;
		}

		/// <summary>
		/// Use this metod to cancel synchronization for both types: assignment of the same scales
		/// and synchronization of scrolling.
		/// </summary>
		public	void CancelSynchronization() {
			if (axisForSyncScaling == null) return;
			// Removing a delegate that is not attached has no effect, so both unsubscriptions can
			// run in any state.
			axisForSyncScaling.ScaleChanged -= new ScaleChangedHandler (OnAxisScaleChanged);
			if (axisForSyncScaling.ScrollTool != null) {
				axisForSyncScaling.ScrollTool.ScrollPositionChanged -= new ScrollTool.ScrollPositionChangedHandler (OnAxisScrollPositionChanged);
			}
			// This axis keeps the last scale it copied. Ticks are rebuilt from it under the axis's
			// own settings.
			axisForSyncScaling = null;
			// after cancelation all regualar settings are set by the axis
			CalculateTicks();
		}

		/// <summary>
		/// Use this method to draw the axis and grids that are assigned to this axis.
		/// </summary>
		/// <param name="paintManager">
		/// <see cref="PaintManager"></see> object to which the axis should be drawn.
		/// </param>
		public	void Draw (PaintManager paintManager) {
			// if is not visible, return
			if (!visible) return;
			// draw major grids
			foreach (TickMarker tick in autoMajorTicks) {
				// Ticks and grids are drawn first, so the axis line, scroll tool and caption end
				// up over them.
				tick.Draw (paintManager);
			}

			// draw minor grids
			foreach (TickMarker tick in autoMinorTicks) {
				tick.Draw (paintManager);
			}
			
			// draw the axis
			if (!scrollTool.IsVisible()) {
				// draw the axis cap
				if (isVertical) {
					// draw the axis line itself
					Point maxEndPoint = new Point (tailPoint.X, tailPoint.Y - axisLength);
					// Screen Y grows downward, so a vertical axis runs upward from the tail point
					// and the cap is at the smaller Y.
					paintManager.DrawLine (tailPoint, maxEndPoint, lineStyle, null);
					axisCap.Draw (paintManager, maxEndPoint, true);
				} else {
					// draw the axis line itself
					Point maxEndPoint = new Point (tailPoint.X + axisLength, tailPoint.Y);
					paintManager.DrawLine (tailPoint, maxEndPoint, lineStyle, null);
					axisCap.Draw (paintManager, maxEndPoint, false);
				}
			}//? if scroll tool isn't present at the axis
			
			// draw scrolling if it's enable
			scrollTool.Draw(paintManager);

			// draw the axis caption
			PointF pCaption = CalcCaptionPoint (paintManager);
			// rotate the label so that it is drawn by this axis
			if (isVertical) {
				// Only vertical captions are rotated, toward the side where the ticks are. A
				// horizontal caption keeps whatever orientation the label already has.
				if (drawInfoUnderAxis)
					captionLabel.SetOrientation (90);
				else
					captionLabel.SetOrientation (-90);
			}
			captionLabel.SetLocation (pCaption);
			captionLabel.Draw (paintManager);
		}

		/// <summary>
		/// Calculate a point for the axis caption.
		/// </summary>
		///	<param name="paintManager">
		///	Graphical object allowing to estimate a size of the label.
		///	</param>
		/// <returns>The drawing point of the caption label for the axis.</returns>
		private PointF CalcCaptionPoint (PaintManager paintManager) {
			// get caption size
			SizeF captionSize =  captionLabel.MeasureSize (paintManager);
			// calc caption drawing point based on the alignment
			PointF pCaption = PointF.Empty;
			// The float offset is truncated, so 20.7 acts as 20. A visible scroll tool pushes the
			// caption out by its height, for example 20 + 14 = 34.
			int captionOffset = (int)this.captionOffset;
			if (scrollTool.IsVisible())
				captionOffset += this.scrollTool.Height;

			// calculate the point
			switch (captionAlignment) {
				// For vertical axes the formulas treat the caption as rotated, so its width lies
				// along the axis and its height across it. axisLength/2 is integer division, so
				// 401 gives 200. Horizontal example: tail (50,300), length 400, caption 80 by 12,
				// offset 20, under the axis gives (210,320); above the axis Y becomes 300 - 20 -
				// 12 = 268.
				case Alignment.Center:
					if (isVertical)
						pCaption = new PointF (drawInfoUnderAxis ? tailPoint.X + captionOffset + captionSize.Height : tailPoint.X - captionOffset - captionSize.Height, 
							drawInfoUnderAxis ? tailPoint.Y - axisLength/2 - captionSize.Width/2 : tailPoint.Y - axisLength/2 + captionSize.Width/2);
					else
						pCaption = new PointF (tailPoint.X + axisLength/2 - captionSize.Width/2, 
							drawInfoUnderAxis ? tailPoint.Y + captionOffset : tailPoint.Y - captionOffset - captionSize.Height);
					break;
				// Far is the cap end of the axis: the right end for a horizontal axis, the top for
				// a vertical one.
				case Alignment.Far:
					if (isVertical)
						pCaption = new PointF (drawInfoUnderAxis ? tailPoint.X + captionOffset + captionSize.Height : tailPoint.X - captionOffset - captionSize.Height, 
							drawInfoUnderAxis ? tailPoint.Y - axisLength : tailPoint.Y - axisLength + captionSize.Width);
					else
						pCaption = new PointF (tailPoint.X + axisLength - captionSize.Width, 
							drawInfoUnderAxis ? tailPoint.Y + captionOffset : tailPoint.Y - captionOffset - captionSize.Height);
					break;
				// Near is the tail point end.
				case Alignment.Near:
					if (isVertical)
						pCaption = new PointF (drawInfoUnderAxis ? tailPoint.X + captionOffset + captionSize.Height : tailPoint.X - captionOffset - captionSize.Height, 
							drawInfoUnderAxis ? tailPoint.Y - captionSize.Width : tailPoint.Y);
					else
						pCaption = new PointF (tailPoint.X, 
							drawInfoUnderAxis ? tailPoint.Y + captionOffset : tailPoint.Y - captionOffset - captionSize.Height);
					break;
			}

			return pCaption;
		}

		/// <summary>
		/// A method raising all attached event handlers when the axis scale changes.
		/// </summary>
		/// <param name="args">
		///	Event arguments which contain the new scale.
		///	</param>
		/// <remarks>
		/// <p>This method uses the <see cref="Axis.ScaleChanged"></see>
		/// event to raise attached event handlers with the given arguments.</p>
		/// </remarks>
		protected	virtual void OnScaleChanged (ScaleChangedEventArgs args) {
			// Overrides must call this base method, or ScaleChanged is not raised and synchronized
			// axes stop following.
			if (ScaleChanged != null) ScaleChanged (this, args);
		}

		///<summary>
		/// Use this method to update the axis when it is resized/changed.
		///</summary>
		/// <param name="bounds">Bounds of the chart area to which the axis is attached.</param>
		/// <param name="axisMargins">Coordinates of margins.</param>
		///	<remarks>
		/// <p>This method updates the axis, when its chart area is eather resized or some 
		///	properties that relate to the whole axis, but not just to a specific
		///	axis scale are changed.</p>
		/// </remarks>
		public	void Update (Rectangle bounds, Margins axisMargins) {
			// calculate the tail point
			if (!isSecondaryAxis) {
				// Both primary axes share the lower-left corner of the inner rectangle. A
				// secondary vertical axis starts at the lower right and a secondary horizontal one
				// at the upper left. With bounds (0,0,500,400) and margins left 40, right 10, top
				// 10, bottom 30, the primary tail is (40,370), horizontal length is 450, vertical
				// length is 360, and secondary tails are (490,370) and (40,10). Nothing clamps the
				// length, so margins wider than the bounds give a negative value. Until this runs,
				// tailPoint and axisLength are zero.
				tailPoint = new Point (bounds.X + axisMargins.LeftMargin, bounds.Bottom - axisMargins.BottomMargin);
			} else {
				if (isVertical) tailPoint = new Point (bounds.Right - axisMargins.RightMargin, bounds.Bottom - axisMargins.BottomMargin);
				else tailPoint = new Point (bounds.Left + axisMargins.LeftMargin, bounds.Top + axisMargins.TopMargin);
			}

			// calculate axis size
			if (!isVertical)
				axisLength = bounds.Width - (axisMargins.LeftMargin + axisMargins.RightMargin);
			else
				axisLength = bounds.Height - (axisMargins.BottomMargin + axisMargins.TopMargin);

			// update coordinates of the scroll tool
			scrollTool.UpdateLayout();
		}

		/// <summary>
		/// Use this method to calculate ticks which would be drawn on the axis.
		/// </summary>
		private void CalculateTicks() {
			// While automatic ticks are off the collections stay as the setter left them, empty,
			// so Draw shows no ticks or grids.
			if (!autoCalcTicks) return;

			if (this.axisScale == AxisScale.Numeric) {
				CalculateFixedStepTicks();
			} else {
				// calculate ticks
				if (this.dateTimeScale.IntervalMode == IntervalMode.None) {
					RecalcCustomStepDateTicks();
				} else {
					// calculate ticks
					RecalcDateTicks();
				}
			}
		}

		/// <summary>
		/// Use this method to calculate ticks for real numbers, which would be drawn on the axis.
		/// </summary>
		private void CalculateFixedStepTicks() {
			// reinit collections
			autoMajorTicks.Clear();
			autoMinorTicks.Clear();

			// auxiliary data fields
			double minValue = numericScale.MinValue;
			double maxValue = numericScale.MaxValue;
			double step = numericScale.Step;

			// calculate the beginning point of the first major tick from
			int temp = (int) (minValue/step);
			// The first major tick is the smallest multiple of step that is not below minValue.
			// The cast truncates toward zero, so the correction is needed only when minValue is
			// positive and off-grid: 2.5 with step 1 gives 2, which is then raised to 3. For -2.5,
			// truncation already gives -2.
			double calculatedMinVal = temp * step;
			if (calculatedMinVal < minValue)
				calculatedMinVal = (temp+1) * step;

			// create major ticks
			TickMarker tick = null;
			// calculate minor tick step
			double minorTickStep = step/(minorTickCount+1);
			// calculate current position as the given step
			double curMinorTickPos;
			// The minor label visibility is read here and restored after the loop, so whatever the
			// caller set beforehand survives the recalculation.
			bool oldVisibleValue = defaultMinorTick.Label.Visible;
			this.defaultMinorTick.Label.Visible = false;
			double curPos = calculatedMinVal;
			// Step must be greater than zero, or curPos never moves past maxValue. Positions grow
			// by repeated addition, so rounding can push the last one out: 0.1 added three times
			// is 0.30000000000000004, and with maxValue 0.3 no tick is placed at 0.3.
			while (curPos <= maxValue) {
				// add major tick
				tick = new TickMarker ();
				tick.NumericValue = curPos;
				this.autoMajorTicks.Add (tick);

				// add minor ticks
				for (int i = 0; i < this.minorTickCount; ++i) {
					// Minor ticks are placed below each major tick, between it and the previous
					// one, and are kept only down to MinValue. With min 0, max 10, step 4 and one
					// minor tick, the major ticks are 0, 4 and 8 and the minor ticks are 2 and 6;
					// -2 is dropped.
					curMinorTickPos = curPos - (i+1)*minorTickStep;
					if (curMinorTickPos >= numericScale.MinValue) {
						// make an object
						tick = new TickMarker ();
						// init it with the computed values
						tick.NumericValue = curMinorTickPos;
						// add the current minor tick to the collection
						this.autoMinorTicks.Add (tick);
					}

					// Only the last major tick satisfies this test, since the next position ends
					// the loop. It adds the minor ticks that would lie below the next major tick,
					// so the gap up to MaxValue is filled. In the example above this adds a minor
					// tick at 12 - 2 = 10.
					double test = curPos + step;
					if (test > maxValue) {
						curMinorTickPos = test - (i+1)*minorTickStep;
						if (curMinorTickPos <= numericScale.MaxValue) {
							// make an object
							tick = new TickMarker ();
							// init it with the computed values
							tick.NumericValue = curMinorTickPos;
							// add the current minor tick to the collection
							this.autoMinorTicks.Add (tick);
						}
					}
				}

				// calculate the next tick position
				curPos += step;
			}
			this.defaultMinorTick.Label.SetVisible (oldVisibleValue);
		}


		/// <summary>
		/// Use this method to convert a tick value (measured in axis units) to a drawing point.
		/// </summary>
		/// <param name="tick">A tick to be converted.</param>
		/// <returns>A drawing point in pixel coordinates.</returns>
		internal	PointF TickToScreenPoint (TickMarker tick) {
			int heightValue;
			if (this.axisScale == AxisScale.Numeric) {
				// The converter result is used as an absolute pixel coordinate along the axis, not
				// as an offset from the tail point. The other coordinate is fixed by the tail
				// point.
				heightValue = coordinateConverter.FromDoubleToScreen (tick.NumericValue);
			} else {
				heightValue = coordinateConverter.FromDateToScreen (tick.DateValue);
			}

			PointF pos;
			if (isVertical) {
				Point tailPoint = this.TailPoint;
				pos = new PointF (tailPoint.X, heightValue);
			} else {
				pos = new PointF (heightValue, this.TailPoint.Y);
			}

			return pos;
		}

		/// <summary>
		/// Use this method to calculate ticks for date values with the fixed step.
		/// </summary>
		public	void RecalcCustomStepDateTicks() {
			// reinit collections
			this.autoMajorTicks.Clear();
			this.autoMinorTicks.Clear();

			// auxiliary data fields
			long minValue = this.dateTimeScale.MinDate.Ticks;
			long maxValue = this.dateTimeScale.MaxDate.Ticks;
			// The step is an integer tick count, and the divisions below throw
			// DivideByZeroException for a zero step. The same happens when minorTickCount is -1.
			long step = this.dateTimeScale.Step.Ticks;

			// calculate the beginning point of the first major tick from
			long temp = minValue / step;
			// Major ticks are aligned to multiples of the step counted from DateTime tick zero,
			// which is midnight. With a one-day step they fall on midnights. One minor tick splits
			// 864,000,000,000 ticks into 432,000,000,000, which is twelve hours.
			long calculatedMinVal = temp * step;
			if (calculatedMinVal < minValue)
				calculatedMinVal = (temp+1) * step;

			// create major ticks
			TickMarker tick = null;
			// calculate minor tick step
			long minorTickStep = step / (minorTickCount + 1);
			// calculate current position as the given step
			long curMinorTickPos;
			bool oldVisibleValue = this.defaultMinorTick.Label.Visible;
			this.defaultMinorTick.Label.Visible = false;
			long curPos = calculatedMinVal;
			while (curPos <= maxValue) {
				// add major tick
				tick = new TickMarker ();
				tick.DateValue = new DateTime (curPos);
				this.autoMajorTicks.Add (tick);

				// CalculateTicks calls this method only in IntervalMode.None. When it is called
				// directly in another mode, only major ticks are produced.
				if (this.dateTimeScale.IntervalMode == IntervalMode.None) {// recalc minor ticks only if they are equal to the major ones
					// add minor ticks
					for (int i = 0; i < this.minorTickCount; ++i) {
						curMinorTickPos = curPos - (i+1)*minorTickStep;
						if (curMinorTickPos >= this.dateTimeScale.MinDate.Ticks) {
							// make an object
							tick = new TickMarker ();
							// init it with the computed values
							tick.DateValue = new DateTime (curMinorTickPos);
							// add the current minor tick to the collection
							this.autoMinorTicks.Add (tick);
						}

						// As in the numeric routine, this runs only for the last major tick and
						// fills minor ticks up to MaxDate. Each DateTime is built only after the
						// range check, so it stays within MinDate..MaxDate.
						long test = curPos + step;
						if (test > maxValue) {
							curMinorTickPos = test - (i+1)*minorTickStep;
							if (curMinorTickPos <= this.dateTimeScale.MaxDate.Ticks) {
								// make an object
								tick = new TickMarker ();
								// init it with the computed values
								tick.DateValue = new DateTime (curMinorTickPos);
								// add the current minor tick to the collection
								this.autoMinorTicks.Add (tick);
							}
						}
					}
				}

				// calculate the next tick position
				curPos += step;
			}
			this.defaultMinorTick.Label.SetVisible (oldVisibleValue);
		}
		/// <summary>
		/// Use this method to calculate ticks for date values.
		/// </summary>
		public	void RecalcDateTicks() {
			// reinit collections
			this.autoMajorTicks.Clear();
			this.autoMinorTicks.Clear();

			System.DateTime	minValue	= this.dateTimeScale.MinDate;
			System.DateTime	maxValue	= this.dateTimeScale.MaxDate;

			// Unlike the fixed-step routines, the first tick is MinDate itself, not aligned to any
			// boundary. No minor ticks are produced here.
			System.DateTime	curValue = minValue;
			string	tickFormat = this.defaultMajorTick.DateFormat;
			// for usual ticks we don't need a value
			this.defaultMinorTick.Label.Visible = false;
			// until we reach the end of the given range
			while (curValue <= maxValue) {
				// create the current tick
				TickMarker t = new TickMarker ();
				t.DateValue = curValue;
				// update bounds
				this.autoMajorTicks.Add (t);

				// All auto major ticks share defaultMajorTick, so this changes the format for
				// every one of them. Once a January tick is met, the month-mode format stays in
				// effect for the rest of the loop.
				if (this.dateTimeScale.IntervalMode == IntervalMode.Month) {
					if (t.DateValue.Month == 1)
						this.defaultMajorTick.DateFormat = NTBase.DefaultAxisMajorTickDateFormatForMonthMode;
				}
				// go to the next time interval
				switch (this.dateTimeScale.IntervalMode) {
					// Only Year, Month and Day advance curValue. In any other mode curValue stays
					// the same and the loop does not end. CalculateTicks sends only modes other
					// than None here.
					case IntervalMode.Year:
						curValue = curValue.AddYears (1);
						break;
					// AddMonths clips to the end of shorter months and later ticks keep the
					// clipped day. A start on 31 January continues on 28 or 29 February, then on
					// the 28th or 29th of each later month. AddYears turns 29 February into 28
					// February the same way.
					case IntervalMode.Month:
						curValue = curValue.AddMonths (1);
						break;
					case IntervalMode.Day:
						curValue = curValue.AddDays (1);
						break;
						// other cases shouldn't occur
				} // switch
			}

			// The shared major tick format is put back, so the month-mode format lasts only while
			// the ticks are built.
			this.defaultMajorTick.DateFormat = tickFormat;
		}
		// assigns a new numeric scale without the scroll limit adjustments of the public property
		internal	void ApplyNumericScale (NumericScale numericScale) {
			// Unlike the NumericScale property, this skips the scroll limit widening, the step
			// update of the area, the recursion flag and PropertyChanged. It still raises
			// ScaleChanged, so synchronized axes follow.
			this.numericScale = numericScale;
			CalculateTicks();
			if (scrollTool != null && scrollTool.Active) {
				scrollTool.UpdateLayout();
				scrollTool.UpdateVisibility();
			}
			// ScaleChanged is raised here without the recursion flag. A handler that sets this
			// axis's scale through the property is stopped only by that property's own flag.
			OnScaleChanged (new ScaleChangedEventArgs (this.numericScale));
			if (chartArea != null && chartArea.Parent != null) chartArea.Parent.Invalidate (chartArea.Bounds);
		}
		// assigns a new date scale without the scroll limit adjustments of the public property
		internal	void ApplyDateTimeScale (DateTimeScale timeScale) {
			// Same rules as ApplyNumericScale, for the date scale.
			this.dateTimeScale = timeScale;
			CalculateTicks();
			if (scrollTool != null && scrollTool.Active) {
				scrollTool.UpdateLayout();
				scrollTool.UpdateVisibility();
			}
			OnScaleChanged (new ScaleChangedEventArgs (this.dateTimeScale));
			if (chartArea != null && chartArea.Parent != null) chartArea.Parent.Invalidate (chartArea.Bounds);
		}
		// raises the PropertyChanged event
		private	void SendPropertyChanged() {
			if (PropertyChanged != null) PropertyChanged (this, EventArgs.Empty);
		}
		// called when a child object attached to the axis changes its state
		private	void OnChildPropertyChanged (object sender, EventArgs args) {
			SendPropertyChanged();
		}
		// called when the scale of the synchronized axis changes
		private	void OnAxisScaleChanged (object sender, ScaleChangedEventArgs args) {
			if (axisForSyncScaling == null) return;
			// The cast follows the source axis's AxisScale. args.Scale must be of the matching
			// type, or the cast throws InvalidCastException. Setting through the property raises
			// this axis's ScaleChanged too, so a chain of synchronized axes follows the first.
			if (axisForSyncScaling.AxisScale == AxisScale.Numeric) {
				NumericScale = (NumericScale) args.Scale;
			} else {
				DateTimeScale = (DateTimeScale) args.Scale;
			}
			if (chartArea != null && chartArea.Parent != null) chartArea.Parent.Invalidate (chartArea.Bounds);
		}
		// called when the scroll position of the synchronized axis changes
		private	void OnAxisScrollPositionChanged (object sender, float position) {
			// Checking the synchronized axis ignores a position event that arrives after
			// CancelSynchronization.
			if (axisForSyncScaling != null && axisForSyncScaling.ScrollTool != null) {
				ScrollTool.MoveThumb (position);
			}
		}
		// assigns the default major tick settings to a newly added major tick
		private	void InitNextMajorTick (int index, TickMarker tick) {
			// Every auto major tick shares this one object, so changing a property of
			// DefaultMajorTick restyles all of them without a recalculation.
			tick.Settings = defaultMajorTick;
		}
		// assigns the default minor tick settings to a newly added minor tick
		private	void InitNextMinorTick (int index, TickMarker tick) {
			tick.Settings = defaultMinorTick;
		}
		/// <summary>
		/// Use this method to serialize an object of the type <see cref="Axis"></see>
		/// into the XML format. 
		/// </summary>
		/// <param name="tw">XML writer, into which the control will be serialized.</param>
		/// <param name="propsDictionary">A dictionary of serilized properties/objects.</param>
		/// <param name="serializeSelected"><b>true</b> - serialize selected objects/properties, <b>false</b> - exclude selected objects/properties.</param>
		/// <param name="culture">Object that represents culture specific attributes.</param>
		/// <remarks>This method is called by the chart control automatically.</remarks>
		public	void Serialize (XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture) {
			// Without a dictionary everything is written. In exclude mode a list holding the axis
			// tag skips the whole axis, a missing list writes everything, and listed names are
			// left out. In include mode a missing list writes nothing, a list holding the axis tag
			// writes everything, and otherwise only listed names are written. The same dictionary
			// goes to child objects, which look up their own tags.
			StringCollection	serializableItems = new StringCollection();
			bool				parentSelected = false;
			// save the name of this object
			string	curName = NTChartControlTags.Axe;
			// check whether this property is serialized
			// if properties informaion is present and no dictionary, should it be serialized
			if (propsDictionary != null) serializableItems = (StringCollection) propsDictionary[curName];
			// serialize unselected objects, but this is in the list ==> exit
			if (!serializeSelected && serializableItems != null && serializableItems.Contains (curName)) return;
			// if serilize selected objects, and dictionary is given, but the name is not present, return
			if (serializeSelected && propsDictionary != null && serializableItems == null) return;
			// if parent is selected, ignore disabled states
			if (serializeSelected && serializableItems != null && serializableItems.Contains (curName)) parentSelected = true;
			// start serialization at the current level
			curName = NTChartControlTags.AxisVisibility;
			// check if this object is in the list to serialize
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
					|| !serializeSelected && !serializableItems.Contains (curName))) 
				tw.WriteAttributeString (curName, visible.ToString());

			// save the name
			curName = NTChartControlTags.AxesScale;
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) 
				tw.WriteAttributeString (curName, this.axisScale.ToString());

			// save the name
			curName = NTChartControlTags.AxisCaptionAlignment;
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) 
				tw.WriteAttributeString (curName, captionAlignment.ToString());

			// save the name
			curName = NTChartControlTags.AxisCaptionOffset;
			// The offset and minor tick count are written with the given culture and must be read
			// back with the same one. For example, "20,5" written under a comma-decimal culture
			// parses as 205 under the invariant culture, because commas are accepted as group
			// separators.
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) 
				tw.WriteAttributeString (curName, Convert.ToString (captionOffset, culture));

			// save the name
			curName = NTChartControlTags.AxisMinorTickCount;
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName)))  
				tw.WriteAttributeString (curName, Convert.ToString (minorTickCount, culture));

			// save the name
			curName = NTChartControlTags.AxisDrawMinorTickLabel;
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName)))  
				tw.WriteAttributeString (curName, drawMinorTickLabel.ToString());

			// save the name
			curName = NTChartControlTags.AxisDrawMajorGrid;
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) 
				tw.WriteAttributeString (curName, drawMajorGrid.ToString());

			// save the name
			curName = NTChartControlTags.AxisDrawMinorGrid;
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) 
				tw.WriteAttributeString (curName, drawMinorGrid.ToString());
		
			// save the name
			curName = NTChartControlTags.AxisFillMajorGrid;
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) 
				tw.WriteAttributeString (curName, fillMajorGrids.ToString());

			// save the name
			curName = NTChartControlTags.AxisLineStyle;
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) {
				// All attributes are written before the first child element, because XmlTextWriter
				// cannot add attributes to an element once its content has started. The caller
				// must have opened the axis element.
				tw.WriteStartElement (curName);
				lineStyle.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			// save the name
			curName = NTChartControlTags.AxisMajorGridStyle;
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) {
				tw.WriteStartElement (curName);
				majorGridLineStyle.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			// save the name
			curName = NTChartControlTags.AxisMinorGridStyle;
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) {
				tw.WriteStartElement (curName);
				minorGridLineStyle.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			// save the name
			curName = NTChartControlTags.AxisFirstFillStyle;
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) {
				tw.WriteStartElement (curName);
				firstGridFillStyle.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			// save the name
			curName = NTChartControlTags.AxisSecondFillStyle;
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) {
				tw.WriteStartElement (curName);
				secondGridFillStyle.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			// save the name
			curName = NTChartControlTags.AxisCap;
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) {
				tw.WriteStartElement (curName);
				axisCap.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			// save the name
			curName = NTChartControlTags.AxisNumericScale;
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) {
				tw.WriteStartElement (curName);
				numericScale.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			// save the name
			curName = NTChartControlTags.AxisDateTimeScale;
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) {
				tw.WriteStartElement (curName);
				dateTimeScale.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			// save the name
			curName = NTChartControlTags.AxisCaptionLabel;
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) {
				tw.WriteStartElement (curName);
				captionLabel.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			// save the name
			curName = NTChartControlTags.AxisDefaultMajorTick;
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) {
				tw.WriteStartElement (curName);
				defaultMajorTick.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			// save the name
			curName = NTChartControlTags.AxisDefaultMinorTick;
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) {
				tw.WriteStartElement (curName);
				defaultMinorTick.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			// save the name
			curName = NTChartControlTags.AxisScrollTool;
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) {
				tw.WriteStartElement (curName);
				scrollTool.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}
		}

		/// <summary>
		/// Use this method to deserialize an object of the type <see cref="Axis"></see>
		/// from the XML format. 
		/// </summary>
		///<param name="tr">XML reader from which the object will be loaded.</param>
		/// <param name="culture">Object that represents culture specific attributes.</param>
		/// <remarks>This method is called by the chart control automatically.</remarks>
		public	void Deserialize (XmlTextReader tr, CultureInfo culture) {
			// set up attributes
			if (tr.GetAttribute (NTChartControlTags.AxisVisibility) != null)
				visible = bool.Parse (tr.GetAttribute (NTChartControlTags.AxisVisibility));
			// Values are set on the fields, bypassing the property setters, so no PropertyChanged
			// or ScaleChanged is raised and no scroll limits are adjusted. Booleans are written as
			// True or False, which bool.Parse accepts. Enum names must match exactly.
			if (tr.GetAttribute (NTChartControlTags.AxesScale) != null)
				axisScale = (AxisScale) Enum.Parse (typeof (AxisScale), tr.GetAttribute (NTChartControlTags.AxesScale));
			if (tr.GetAttribute (NTChartControlTags.AxisCaptionAlignment) != null)
				captionAlignment = (Alignment) Enum.Parse (typeof (Alignment), tr.GetAttribute (NTChartControlTags.AxisCaptionAlignment));
			if (tr.GetAttribute (NTChartControlTags.AxisCaptionOffset) != null)
				captionOffset = (float) float.Parse (tr.GetAttribute (NTChartControlTags.AxisCaptionOffset), culture);
			if (tr.GetAttribute (NTChartControlTags.AxisMinorTickCount) != null)
				minorTickCount = (int) int.Parse (tr.GetAttribute (NTChartControlTags.AxisMinorTickCount), culture);
			if (tr.GetAttribute (NTChartControlTags.AxisDrawMinorTickLabel) != null)
				drawMinorTickLabel = bool.Parse (tr.GetAttribute (NTChartControlTags.AxisDrawMinorTickLabel));
			if (tr.GetAttribute (NTChartControlTags.AxisDrawMajorGrid) != null)
				drawMajorGrid = bool.Parse (tr.GetAttribute (NTChartControlTags.AxisDrawMajorGrid));
			if (tr.GetAttribute (NTChartControlTags.AxisDrawMinorGrid) != null)
				drawMinorGrid = bool.Parse (tr.GetAttribute (NTChartControlTags.AxisDrawMinorGrid));
			if (tr.GetAttribute (NTChartControlTags.AxisFillMajorGrid) != null)
				fillMajorGrids = bool.Parse (tr.GetAttribute (NTChartControlTags.AxisFillMajorGrid));

			// after
			if (tr.IsEmptyElement) 
				return;
			// save the name of the current node
			string currentNodeName = tr.Name;

			// The loop stops only at the end tag of the element it started on, so the element must
			// be closed. An empty element returns before this point, without the tick
			// recalculation at the end.
			while (true) {
				// read the next node
				tr.Read();
				// Each child reads into the object the axis already holds, so its event hooks and
				// the shared tick settings stay in place. Elements with other names are passed
				// over.
				if (tr.NodeType == XmlNodeType.Element) {
					// serialize appropriate objects
					if (tr.Name == NTChartControlTags.AxisLineStyle) 
						lineStyle.Deserialize (tr, culture);
					if (tr.Name == NTChartControlTags.AxisMajorGridStyle) 
						majorGridLineStyle.Deserialize (tr, culture);
					if (tr.Name == NTChartControlTags.AxisMinorGridStyle)
						minorGridLineStyle.Deserialize (tr, culture);
					if (tr.Name == NTChartControlTags.AxisFirstFillStyle) 
						firstGridFillStyle.Deserialize (tr, culture);
					if (tr.Name == NTChartControlTags.AxisSecondFillStyle) 
						secondGridFillStyle.Deserialize (tr, culture);
					if (tr.Name == NTChartControlTags.AxisCap) 
						axisCap.Deserialize (tr, culture);
					if (tr.Name == NTChartControlTags.AxisNumericScale) 
						numericScale.Deserialize (tr, culture);
					if (tr.Name == NTChartControlTags.AxisDateTimeScale) 
						dateTimeScale.Deserialize (tr, culture);
					if (tr.Name == NTChartControlTags.AxisCaptionLabel) 
						captionLabel.Deserialize (tr, culture);
					if (tr.Name == NTChartControlTags.AxisDefaultMajorTick) 
						defaultMajorTick.Deserialize (tr, culture);
					if (tr.Name == NTChartControlTags.AxisDefaultMinorTick) 
						defaultMinorTick.Deserialize (tr, culture);
					if (tr.Name == NTChartControlTags.AxisScrollTool) 
						scrollTool.Deserialize (tr, culture);
				} // if is an element
				// if end of the current node, break
				if (tr.NodeType == XmlNodeType.EndElement && tr.Name == currentNodeName) 
					break;
			} // while reading xml

			// recalc ticks
			CalculateTicks();
		}

		///<summary>Event, raised when an <see cref="Axis"></see> object changes its scale.
		///<para>From .NET, use AddHandler and RemoveHandler to add or remove event handlers for this event.</para>
		///<para>From C#, use +=/-= to add or remove event handlers for this event.</para>
		///<para>From VisualBasic.NET, use the Handles statement in the procedure that handles this event, or use AddHandler and RemoveHandler.</para>
		///<para>To use .NET's event filtering, pass arguments (sender as object, e as ScaleChangedEventArgs) to the event handler,
		///where sender is the object raising the event and e is a <see cref="ScaleChangedEventArgs"></see> object that contains event data.</para></summary>
		public	event	ScaleChangedHandler		ScaleChanged;

		/// <summary>
		/// Event, raised when a property of the axis or of one of its child objects changes.
		/// </summary>
		public	event	EventHandler			PropertyChanged;
	}
}
