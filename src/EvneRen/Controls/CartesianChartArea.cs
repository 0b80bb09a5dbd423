/*
 * Fits up to four axes (two X, two Y) over one rectangular plot region to series data, draws grid
 * bands, grid lines, axes, series and shapes, and routes mouse input to scroll tools, a zoom/pan
 * tool and a reset button. Series collection events drive UpdateScaleSteps, which keeps a minimum
 * step per axis in m_minValues. When AutoScaleMode is on they also drive RecalculateScales, which
 * folds each series' extent into the axes through AxisState records. Zoom history lives in four
 * stacks, indexed 0 primary X, 1 secondary X, 2 primary Y, 3 secondary Y: PushAxisState records a
 * range, and RestoreAxisState, UndoZoomPan and UndoAllZoomPan pop ranges back. UpdateLayout reruns
 * after changes to bounds, margins or any axis so each axis recomputes its screen placement before
 * the next Draw. Serialize and Deserialize write and read the area, its parts, its series and its
 * shapes as nested XML elements.
 */
namespace EvneRen.Controls
{
	using System;
	using System.ComponentModel;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Xml;
	using System.Globalization;

	using EvneRen.Common;
	using EvneRen.Collections;
  
	/// <summary>
	/// Represents a rectangular region defined by the axis bounds or by a rectangle and in which one (main) or two (main and synchronized) 
	/// cartesian coordinate systems are displayed.
	/// </summary><remarks>
	/// Use Series property of the CartesianChartArea class to access defined chart data.
	/// <br/><br/>
	/// You can create two cartesic coordinate systems within the ChartArea area by using the PrimaryXAxis, PrimaryYAxis, SecondaryXAxis and SecondaryYAxis properties of the CartesianChartArea class to manage their scaling, appearance and location within the 
	/// rectangular area</remarks>
	[ToolboxItem(false), ToolboxBitmap(typeof(CartesianChartArea), "CartesianChartArea.png")] 
	public class CartesianChartArea : ChartArea
	{
		#region private fields
		/// <summary>
		/// Working copy of one axis used during RecalculateScales. The ScalePrimary overloads write
		/// a fitted range into numericScale or dateTimeScale, and RecalculateScales then copies
		/// that range into the axis or merges it with the axis's range. The axisScale captured here
		/// decides which half is written back.
		/// </summary>
		private class AxisState
		{
			public Axis axis;
			public AxisScale axisScale;
			public NumericScale numericScale;
			public DateTimeScale dateTimeScale;
			/// <summary>
			/// Set by a ScalePrimary overload that found data, and only on the horizontal record it
			/// was given. Once any record has it, RecalculateScales switches from replacing axis
			/// ranges to widening them.
			/// </summary>
			public bool applied;

			/// <summary>
			/// applied is not set here, so it starts false for every record built in
			/// RecalculateScales.
			/// </summary>
			public AxisState(Axis axis, AxisScale axisScale, NumericScale numericScale, DateTimeScale dateTimeScale)
			{
				this.axis = axis;
				this.axisScale = axisScale;
				this.numericScale = numericScale;
				this.dateTimeScale = dateTimeScale;
			}
		}

		/// <summary>
		/// Default settings of the ZoomPanTool property.
		/// </summary>        
		private static ZoomPanTool m_defaultZoomPanTool = new ZoomPanTool("<InitString><item Name=\"Active\" Value=\"False\"></item><item Name=\"ZoomFillStyle\"><subitem Name=\"BeginColor\" Value=\"Black\"></subitem><subitem Name=\"EndColor\" Value=\"White\"></subitem><subitem Name=\"GradientStyle\" Value=\"DiagonalUp\"></subitem><subitem Name=\"BlendFocus\" Value=\"0\"></subitem><subitem Name=\"BackColor\" Value=\"Black\"></subitem><subitem Name=\"ForeColor\" Value=\"150,132,184,242\"></subitem><subitem Name=\"HatchStyle\" Value=\"LargeGrid\"></subitem><subitem Name=\"ImagePosition\" Value=\"Tile\"></subitem><subitem Name=\"FillType\" Value=\"Color\"></subitem></item><item Name=\"ZoomLineStyle\"><subitem Name=\"Color\" Value=\"114,129,148\"></subitem><subitem Name=\"DashCap\" Value=\"Flat\"></subitem><subitem Name=\"Width\" Value=\"1\"></subitem><subitem Name=\"DashStyle\" Value=\"Solid\"></subitem><subitem Name=\"LineJoin\" Value=\"Bevel\"></subitem></item><item Name=\"ScalePrimaryAxes\" Value=\"True\"></item></InitString>");

		/// <summary>
		/// Default settings of the InnerBorderStyle property.
		/// </summary>        
		private static LineStyle m_defaultInnerBorderStyle = new LineStyle("<InitString><item Name=\"Color\" Value=\"114,129,148\"></item><item Name=\"DashCap\" Value=\"Flat\"></item><item Name=\"Width\" Value=\"1\"></item><item Name=\"DashStyle\" Value=\"Solid\"></item><item Name=\"LineJoin\" Value=\"Bevel\"></item></InitString>");

		/// <summary>
		/// Back field for the PrimaryYAxis property.
		/// </summary>
		private Axis m_primaryYAxis;
		/// <summary>
		/// Back field for the PrimaryXAxis property.
		/// </summary>
		private Axis m_primaryXAxis;
		/// <summary>
		/// Back field for the SecondaryYAxis property.
		/// </summary>
		private Axis m_secondaryYAxis;
		/// <summary>
		/// Back field for the SecondaryXAxis property.
		/// </summary>
		private Axis m_secondaryXAxis;
		/// <summary>
		/// Back field for the AxisMargins property.
		/// </summary>
		private Margins m_axisMargins;
		/// <summary>
		/// Back field for the InnerBorderStyle property.
		/// </summary>
		private LineStyle m_innerBorderStyle;
		/// <summary>
		/// Back field for the ZoomTool property.
		/// </summary>
		private ZoomPanTool m_zoomPanTool;
		/// <summary>
		/// Back field for the ResetButton property.
		/// </summary>
		private ScrollToolButton m_resetButton;
		/// <summary>
		/// Back field for the GaphicsShapes property.
		/// </summary>
		private GraphicsShapeCollection m_graphicsShapes;
		/// <summary>
		/// Optional title box; it stays null until the TitleBox property is set, and Draw,
		/// Serialize and Dispose each check for null before using it.
		/// </summary>
		private TitleBox m_titleBox;
		/// <summary>
		/// Lets Dispose return at once on a second call instead of unhooking handlers and
		/// cancelling axis synchronization again.
		/// </summary>
		private bool m_disposed;
		/// <summary>
		/// When false, UpdateScaleSteps returns immediately and m_minValues keeps whatever steps it
		/// last held.
		/// </summary>
		private bool m_recalculateMinimumZoomArea;
		/// <summary>
		/// Smallest known step per axis, in the order primary X, secondary X, primary Y, secondary
		/// Y. Each slot is seeded from its axis's own numeric and date steps and can only be
		/// lowered by series steps in UpdateSeriesSteps. MinIntervals returns this array itself.
		/// </summary>
		private AxisStep[] m_minValues;
		/// <summary>
		/// Zoom history, one stack per axis in the same order as m_minValues. Each entry is an
		/// AxisScaleSnapshot that holds either a numeric range or a date range, depending on the
		/// axis's scale when it was pushed.
		/// </summary>
		private Stack[] m_axesStacks;
		/// <summary>
		/// Backs AutoScaleMode; while true, inserting or removing a series refits every axis
		/// through SetScaleToDefault.
		/// </summary>
		private bool autoScaleMode;
		#endregion


		#region constructors
		/// <summary>
		/// Initialize a new instances of the CartesianChartArea class.
		/// </summary>
		public CartesianChartArea() : base()
		{
			// Both styles start from Clone of the static defaults rather than from the shared
			// instances themselves.
			m_innerBorderStyle = (LineStyle)m_defaultInnerBorderStyle.Clone();
			m_zoomPanTool = (ZoomPanTool)m_defaultZoomPanTool.Clone();
			// Minimum-step tracking starts enabled; both arrays get four slots, one per axis in
			// stack order.
			m_recalculateMinimumZoomArea = true;
			m_minValues = new AxisStep[4];
			m_axesStacks = new Stack[4];
			autoScaleMode = true;

			// Only the primary pair starts visible. SetChartArea links each axis back to this
			// area, which the axis needs before UpdateLayout sizes it.
			m_primaryXAxis = new Axis(false, true, false);
			m_primaryXAxis.Visible = true;
			m_primaryXAxis.SetChartArea(this);
			
			m_primaryYAxis = new Axis(true, false, false);
			m_primaryYAxis.Visible = true;
			m_primaryYAxis.SetChartArea(this);
			
			m_secondaryXAxis = new Axis(false, false, true);
			m_secondaryXAxis.Visible = false;		
			m_secondaryXAxis.SetChartArea(this);
			
			m_secondaryYAxis = new Axis(true, true, true);
			m_secondaryYAxis.Visible = false;		
			m_secondaryYAxis.SetChartArea(this);

			m_primaryXAxis.CaptionLabel.Text = "Primary X Axis";
			m_primaryYAxis.CaptionLabel.Text = "Primary Y Axis";
			m_secondaryYAxis.CaptionLabel.Text = "Secondary Y Axis";
			m_secondaryXAxis.CaptionLabel.Text = "Secondary X Axis";

			// The Y axes' scroll tools switch to horizontal gradients for the normal, highlighted
			// and pressed states; the X axes keep the gradients Axis gives them.
			m_primaryYAxis.ScrollTool.ForeStyle.FillStyle.GradientStyle = GradientStyle.Horizontal;
			m_primaryYAxis.ScrollTool.HighlightedStyle.FillStyle.GradientStyle = GradientStyle.Horizontal;
			m_primaryYAxis.ScrollTool.PressedStyle.FillStyle.GradientStyle = GradientStyle.Horizontal;
			m_secondaryYAxis.ScrollTool.ForeStyle.FillStyle.GradientStyle = GradientStyle.Horizontal;
			m_secondaryYAxis.ScrollTool.HighlightedStyle.FillStyle.GradientStyle = GradientStyle.Horizontal;
			m_secondaryYAxis.ScrollTool.PressedStyle.FillStyle.GradientStyle = GradientStyle.Horizontal;
			
			// Default margin of 40 on every side between the area border and the axes;
			// UpdateLayout adds scroll-tool heights on top of these before laying out.
			m_axisMargins = new Margins(40, 40, 40, 40);

			// The zoom/pan tool is parented to this area and given all four axes; the ZoomPanTool
			// setter repeats this wiring for a replacement tool, and each axis setter passes its
			// new axis on.
			m_zoomPanTool.Parent = this;
			m_zoomPanTool.SetPrimaryXAxis(m_primaryXAxis);
			m_zoomPanTool.SetPrimaryYAxis(m_primaryYAxis);
			m_zoomPanTool.SetSecondaryXAxis(m_secondaryXAxis);
			m_zoomPanTool.SetSecondaryYAxis(m_secondaryYAxis);

			// The reset button starts hidden and draws three bitmap states (normal, highlighted,
			// pressed) loaded from embedded resources, stretched to the button, with transparent
			// borders.
			m_resetButton = new ScrollToolButton();
			m_resetButton.Visible = false;
			m_resetButton.NormalBackplane.FillStyle.FillType = FillType.Image;
			m_resetButton.NormalBackplane.FillStyle.Image = ResourceImages.LoadManifestBitmap("EvneRen.Controls.ResetButtonBase.png");
			m_resetButton.NormalBackplane.FillStyle.ImagePosition = ImagePosition.Stretch;
			m_resetButton.NormalBackplane.BorderStyle.Color = Color.Transparent;
			m_resetButton.HighlightedBackplane.FillStyle.FillType = FillType.Image;
			m_resetButton.HighlightedBackplane.FillStyle.Image = ResourceImages.LoadManifestBitmap("EvneRen.Controls.ResetButtonBaseHighlighted.png");
			m_resetButton.HighlightedBackplane.FillStyle.ImagePosition = ImagePosition.Stretch;
			m_resetButton.HighlightedBackplane.BorderStyle.Color = Color.Transparent;
			m_resetButton.SelectedBackplane.FillStyle.FillType = FillType.Image;
			m_resetButton.SelectedBackplane.FillStyle.Image = ResourceImages.LoadManifestBitmap("EvneRen.Controls.ResetButtonBasePressed.png");
			m_resetButton.SelectedBackplane.FillStyle.ImagePosition = ImagePosition.Stretch;
			m_resetButton.SelectedBackplane.BorderStyle.Color = Color.Transparent;

			// UpdateLayout runs only after all four axes and the reset button exist, so every axis
			// gets a position and the button gets bounds from the start.
			UpdateLayout();
			// IsResetButtonAllowed reads parent.ArrangementMode, so the validator is attached only
			// when a parent exists; otherwise the Parent setter attaches it later.
			if(parent != null)
			{				
				m_resetButton.SetVisibilityValidator(new ScrollToolButton.VisibilityValidator(IsResetButtonAllowed));
			}

			// Insert and remove handlers subscribe and unsubscribe each shape's PropertyChanged,
			// so edits to any shape surface through this area's OnPropertyChanged.
			m_graphicsShapes = new GraphicsShapeCollection(this);
			m_graphicsShapes.ItemInserted+=new EvneRen.Collections.GraphicsShapeCollection.CollectionChangeHandler(OnGraphicsShapesItemInserted);
			m_graphicsShapes.ItemRemoved+=new EvneRen.Collections.GraphicsShapeCollection.CollectionChangeHandler(OnGraphicsShapesItemRemoved);

			// A click saves the current ranges for undo and then resets all four scroll tools; see
			// OnResetButtonClicked.
			m_resetButton.Clicked +=new ScrollToolButton.ClickedEventHandler(OnResetButtonClicked);
			
			// Each AxisStep starts at zero and is overwritten just below with its axis's current
			// steps.
			this.m_minValues[0] = new AxisStep(new TimeSpan(0), 0);
			this.m_minValues[1] = new AxisStep(new TimeSpan(0), 0);
			this.m_minValues[2] = new AxisStep(new TimeSpan(0), 0);
			this.m_minValues[3] = new AxisStep(new TimeSpan(0), 0);

			this.m_axesStacks[0] = new Stack();
			this.m_axesStacks[1] = new Stack();
			this.m_axesStacks[2] = new Stack();
			this.m_axesStacks[3] = new Stack();

			// Seeds each slot from its axis's numeric and date steps, the same first half that
			// UpdateScaleSteps performs before its series pass.
			this.m_minValues[0].ValueStep = this.m_primaryXAxis.NumericScale.Step;
			this.m_minValues[0].DateStep = this.m_primaryXAxis.DateTimeScale.Step;
			this.m_minValues[1].ValueStep = this.m_secondaryXAxis.NumericScale.Step;
			this.m_minValues[1].DateStep = this.m_secondaryXAxis.DateTimeScale.Step;
			this.m_minValues[2].ValueStep = this.m_primaryYAxis.NumericScale.Step;
			this.m_minValues[2].DateStep = this.m_primaryYAxis.DateTimeScale.Step;
			this.m_minValues[3].ValueStep = this.m_secondaryYAxis.NumericScale.Step;
			this.m_minValues[3].DateStep = this.m_secondaryYAxis.DateTimeScale.Step;

			// Property-change relays are attached only when ChartControl.DetectDebugMode() returns
			// true. The axis setters, the InnerBorderStyle setter and Dispose test the same
			// condition, so these subscriptions and their removals stay paired.
			if(ChartControl.DetectDebugMode())
			{		
				this.m_primaryXAxis.PropertyChanged+=new EventHandler(OnAxisPropertyChanged);
				this.m_primaryYAxis.PropertyChanged+=new EventHandler(OnAxisPropertyChanged);
				this.m_secondaryXAxis.PropertyChanged+=new EventHandler(OnAxisPropertyChanged);
				this.m_secondaryYAxis.PropertyChanged+=new EventHandler(OnAxisPropertyChanged);
				this.InnerBorderStyle.PropertyChanged+=new EventHandler(OnLineStylePropertyChanged);
			}		

			// Insert and remove refresh the minimum steps and, in auto-scale mode, the axis
			// ranges; clearing refreshes the steps and repaints.
			this.Series.ItemInserted +=new EvneRen.Collections.SeriesCollection.CollectionChangeHandler(OnSeriesInserted);
			this.Series.ItemRemoved +=new EvneRen.Collections.SeriesCollection.CollectionChangeHandler(OnSeriesRemoved);
			this.Series.collectionCleared +=new EvneRen.Collections.SeriesCollection.CollectionClearHandler(OnSeriesCleared);
		}
		#endregion

		#region public properties
		/// <summary>
		/// Indicated whether the axes are scaled automatically when series are added or removed.
		/// </summary>
		[Description("A flag that indicates whether automatic scaling should be performed when data points are added to a series.")]
		[DefaultValue(true)]
		public bool AutoScaleMode
		{
			get { return autoScaleMode; }
			set
			{
				// Setting the current value is ignored, so no refit happens.
				if (autoScaleMode == value)
				{
					return;
				}
				autoScaleMode = value;
				// Turning auto scaling on refits the axes at once; turning it off leaves the
				// current ranges, including any zoom, as they are.
				if (autoScaleMode)
				{
					SetScaleToDefault();
				}
			}
		}

		/// <summary>
		/// Indicated whether the minimum zoom area is recalculated from the series data.
		/// </summary>
		[DefaultValue(true)]
		public bool RecalculateMinimumZoomArea
		{
			get { return m_recalculateMinimumZoomArea; }
			set
			{
				// There is no same-value check here, so each assignment of true recomputes the
				// steps; false stops later updates but keeps the values already stored.
				m_recalculateMinimumZoomArea = value;
				if (m_recalculateMinimumZoomArea)
				{
					UpdateScaleSteps();
				}
			}
		}

		/// <summary>
		/// Returns the minimum values for the zoom area.
		/// </summary>
		/// <returns></returns>
		internal AxisStep[] MinIntervals()
		{
			// Returns the live array rather than a copy, so callers see later UpdateScaleSteps
			// results, and assignments into its slots change the stored entries.
			return m_minValues;
		}
		/// <summary>
		/// Indicated the button reseting the scale to the maximum.
		/// </summary>
		[Description("Indicated the button reseting the scale to the maximum.")]
		public ScrollToolButton ResetButton
		{
			get{ return m_resetButton;}
			set
			{
				// The new button is hooked to OnResetButtonClicked; its position comes from the
				// next UpdateLayout call.
				m_resetButton = value; 
				m_resetButton.Clicked +=new ScrollToolButton.ClickedEventHandler(OnResetButtonClicked);		
			}
		}
			
		/// <summary>
		/// Indicated the main X axis.
		/// </summary>
		[Description("Indicated the main X axis."), Category("Axis")]
		public Axis PrimaryXAxis
		{
			get{ return m_primaryXAxis;}
			set
			{ 
				// The relay is removed from the outgoing axis first, so that axis no longer raises
				// this area's PropertyChanged after it is replaced.
				if(m_primaryXAxis != null)
				{
					if(ChartControl.DetectDebugMode()) m_primaryXAxis.PropertyChanged-=new EventHandler(OnAxisPropertyChanged);
				}
					
				m_primaryXAxis = value;			
				// value must not be null, since SetChartArea is called on it directly. The axis is
				// linked to this area and handed to the zoom/pan tool before UpdateLayout places
				// it within the current bounds and margins.
				m_primaryXAxis.SetChartArea(this);
				m_zoomPanTool.SetPrimaryXAxis(m_primaryXAxis);

				UpdateLayout();

				if(m_primaryXAxis != null)
				{
					if(ChartControl.DetectDebugMode()) m_primaryXAxis.PropertyChanged+=new EventHandler(OnAxisPropertyChanged);
				}

				// Invalidate with no argument repaints the whole parent; the other axis setters
				// pass ClientRectangle, which covers the same client area.
				if(parent != null)
				{
					parent.Invalidate();	
				}
			}
		}
		
		/// <summary>
		/// Indicated the main Y axis.
		/// </summary>
		[Description("Indicated the main Y axis."), Category("Axis")]
		public Axis PrimaryYAxis
		{
			get{ return m_primaryYAxis;}
			set
			{ 
				if(m_primaryYAxis != null)
				{
					if(ChartControl.DetectDebugMode()) m_primaryYAxis.PropertyChanged-=new EventHandler(OnAxisPropertyChanged);
				}
					
				// Same order as the PrimaryXAxis setter: detach the relay, link the axis, hand it
				// to the zoom/pan tool, lay out, reattach the relay, repaint.
				m_primaryYAxis = value;			
				m_primaryYAxis.SetChartArea(this);
				m_zoomPanTool.SetPrimaryYAxis(m_primaryYAxis);
				UpdateLayout();
				
				if(m_primaryYAxis != null)
				{
					if(ChartControl.DetectDebugMode()) m_primaryYAxis.PropertyChanged+=new EventHandler(OnAxisPropertyChanged);
				}

				if(parent != null)
				{
					parent.Invalidate(parent.ClientRectangle);
				}
			}
		}
		
		/// <summary>
		/// Indicated the secondary X axis.
		/// </summary>
		[Description("Indicated the secondary X axis."), Category("Axis")]
		public Axis SecondaryXAxis
		{
			get{ return m_secondaryXAxis;}
			set
			{ 
				if(m_secondaryXAxis != null)
				{
					if(ChartControl.DetectDebugMode()) m_secondaryXAxis.PropertyChanged-=new EventHandler(OnAxisPropertyChanged);
				}
					
				// The zoom/pan tool must receive the new secondary X axis, otherwise it would keep
				// rescaling the replaced one.
				m_secondaryXAxis = value;
				m_secondaryXAxis.SetChartArea(this);
				m_zoomPanTool.SetSecondaryXAxis(m_secondaryXAxis);
				UpdateLayout();

				if(m_secondaryXAxis != null)
				{
					if(ChartControl.DetectDebugMode()) m_secondaryXAxis.PropertyChanged+=new EventHandler(OnAxisPropertyChanged);
				}

				if(parent != null)
				{
					parent.Invalidate(parent.ClientRectangle);
				}
			}
		}
		
		/// <summary>
		/// Indicated the secondary Y axis.
		/// </summary>
		[Description("Indicated the secondary Y axis."), Category("Axis")]
		public Axis SecondaryYAxis
		{
			get{ return m_secondaryYAxis;}
			set
			{ 
				if(m_secondaryYAxis != null)
				{
					if(ChartControl.DetectDebugMode()) m_secondaryYAxis.PropertyChanged-=new EventHandler(OnAxisPropertyChanged);
				}
					
				// As with the other axes, UpdateLayout must follow the swap so the new axis gets
				// screen coordinates before the next paint.
				m_secondaryYAxis = value;
				m_secondaryYAxis.SetChartArea(this);
				m_zoomPanTool.SetSecondaryYAxis(m_secondaryYAxis);
				UpdateLayout();

				if(m_secondaryYAxis != null)
				{
					if(ChartControl.DetectDebugMode()) m_secondaryYAxis.PropertyChanged+=new EventHandler(OnAxisPropertyChanged);
				}

				if(parent != null)
				{
					parent.Invalidate(parent.ClientRectangle);
				}
			}
		}


		/// <summary>
		/// Indicated the margins between the CartesianChartArea border and axes.
		/// </summary>
		[Description("Indicated the margins between the CartesianChartArea border and axes.")]
		[Category("Axis")]
		public Margins AxisMargins
		{
			get{ return m_axisMargins;}
			set
			{ 
				// The new margins take effect through UpdateLayout, which widens them for visible
				// scroll tools before sizing the axes; the parent is then repainted.
				m_axisMargins = value;
				UpdateLayout();
				if(parent != null)
				{
					parent.Invalidate(parent.ClientRectangle);
				}
			}
		}
		/// <summary>
		/// Indicated the bounds of the given CartesianChartArea object relative to it's parent ChartControl.
		/// </summary>
		public override System.Drawing.Rectangle Bounds
		{
			get
			{return base.Bounds;}
			set
			{
				// The old rectangle is read before the base stores the new one, and layout is
				// redone only on a real change because UpdateLayout resizes all four axes.
				System.Drawing.Rectangle oldValue = this.Bounds;
				System.Drawing.Rectangle newValue = value;
				base.Bounds = newValue;
				if(oldValue != newValue) UpdateLayout();
			}
		}

		/// <summary>
		/// Indicated the location of the CartesianChartArea.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override System.Drawing.Point Location
		{
			get{ return base.Location;}
			// Hidden from designer serialization; Serialize writes the whole Bounds rectangle
			// instead.
			set{ base.Location = value;}
		}

		/// <summary>
		/// Indicated the size of the CartesianChartArea.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override System.Drawing.Size Size
		{
			get{ return base.Size;}
			set{ 
				// Passes through to the base; this property is also hidden from designer
				// serialization.
				base.Size = value;
			}
		}

		/// <summary>
		/// Indicated the style of the line that is drawn instead of invisible axes.
		/// </summary>
		[Description("Indicated the style of the line that is drawn instead of invisible axes.")]
		[DefaultValue(typeof(LineStyle), "<InitString><item Name='Color' Value='114,129,148'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>")]
		[Category("Appearance")]
		public LineStyle InnerBorderStyle
		{
			get{ return m_innerBorderStyle;}
			set
			{
				// Draw uses this style for the line that stands in for each invisible axis.
				if(m_innerBorderStyle != null)
				{
					if(ChartControl.DetectDebugMode()) m_innerBorderStyle.PropertyChanged-=new EventHandler(OnLineStylePropertyChanged);
				}
					
                m_innerBorderStyle = value;
				// OnPropertyChanged fires before the debug-mode relay is attached to the new
				// style.
				OnPropertyChanged();

				if(m_innerBorderStyle != null)
				{
					if(ChartControl.DetectDebugMode()) m_innerBorderStyle.PropertyChanged+=new EventHandler(OnLineStylePropertyChanged);
				}
			}
		}

		/// <summary>
		/// Returns the screen area of the CartesianChartArea.
		/// </summary>
		/// <returns></returns>
		internal RectangleF GetPlotArea()
		{
			// The top-left corner is the secondary X axis location, the width is the primary X
			// axis length and the height is the primary Y axis length. Draw clips series and
			// shapes to this rectangle, and mouse handling tests pan and hover against it.
			return new RectangleF(m_secondaryXAxis.GetLocation(), new SizeF(m_primaryXAxis.GetSize(), m_primaryYAxis.GetSize()));
		}
		/// <summary>
		/// Indicated the minimum bounds of the given CartesianChartArea in the current parent ChartContainer.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override System.Drawing.Size MinSize
		{
			// Each dimension is its two margins plus the base's minimum axis length. Example: left
			// and right margins of 40 and MinXAxisSize 100 give a minimum width of 180.
			// Scroll-tool space that UpdateLayout adds is not counted here.
			get{ return new System.Drawing.Size(m_axisMargins.LeftMargin + MinXAxisSize + m_axisMargins.RightMargin, m_axisMargins.TopMargin + MinYAxisSize + m_axisMargins.BottomMargin);}
		}

		/// <summary>
		/// Indicated the ZoomTool managing the scaling along the axes of the given CartesianChartArea.
		/// </summary>
		[Description("Indicated the ZoomTool managing the scaling along the axes of the given CartesianChartArea.")]
		[DefaultValue(typeof(ZoomPanTool), "<InitString><item Name='Active' Value='False'></item><item Name='ZoomFillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='150,132,184,242'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='ZoomLineStyle'><subitem Name='Color' Value='114,129,148'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='ScalePrimaryAxes' Value='True'></item></InitString>")]
		public ZoomPanTool ZoomPanTool
		{
			get{ return m_zoomPanTool;}
			set
			{ 
				// The replacement tool is parented and given all four current axes, as in the
				// constructor; axes assigned later reach it through the axis setters.
				m_zoomPanTool = value; 
				m_zoomPanTool.Parent = this;
				m_zoomPanTool.SetPrimaryXAxis(m_primaryXAxis);
				m_zoomPanTool.SetPrimaryYAxis(m_primaryYAxis);
				m_zoomPanTool.SetSecondaryXAxis(m_secondaryXAxis);
				m_zoomPanTool.SetSecondaryYAxis(m_secondaryYAxis);
			}
		}

		/// <summary>
		/// Indicated the graphics shapes drawn within the given CartesianChartArea.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public GraphicsShapeCollection GraphicsShapes
		{
			get{ return m_graphicsShapes;}
			set
			{ 
				m_graphicsShapes = value;
			}
		}

		/// <summary>
		/// Indicated the title box of the given CartesianChartArea.
		/// </summary>
		[Browsable(false)]
		public TitleBox TitleBox
		{
			get{return m_titleBox;}
			set
			{
				// Assigning the same box again returns before the handler could be added a second
				// time.
				if(m_titleBox == value) return;

				if(m_titleBox != null)
				{
					m_titleBox.PropertyChanged-=new EventHandler(OnTitleBoxPropertyChanged);
				}

				m_titleBox = value;

				if(m_titleBox != null)
				{
					// The new box is tied to this area and to the parent control, given a
					// LegendName not used by another area's title box, and then subscribed so its
					// changes reach OnPropertyChanged.
					m_titleBox.ChartArea = this;
					m_titleBox.Parent = parent;
					this.GenerateUniqueName(m_titleBox);
					m_titleBox.PropertyChanged+=new EventHandler(OnTitleBoxPropertyChanged);
				}
			}
		}

		/// <summary>
		/// Assigns a new parent <see cref="EvneRen.Controls.ChartControl"/> for this instance.
		/// </summary>
		/// <param name="value">The new parent </param>
		public override ChartControl Parent
		{
			get
			{
				return base.Parent;
			}
			set
			{
				// The base stores the parent first, because the visibility validator attached next
				// reads parent.ArrangementMode.
				base.Parent = value;
				if(parent != null)
				{
					m_resetButton.SetVisibilityValidator(new ScrollToolButton.VisibilityValidator(IsResetButtonAllowed));
				}
			}
		}
		#endregion
        
		#region protected methods
		/// <summary>
		/// Pushes an axis's current range onto that axis's zoom stack so UndoZoomPan can return to
		/// it later. The value argument is not read.
		/// </summary>
		internal void PushAxisState(Axis axis, object value)
		{
			if(axis != null)
			{
				// Axes with a Scroll reference are not recorded; UndoZoomPan and UndoAllZoomPan
				// skip such axes too.
				if(axis.Scroll != null) return;

                Stack stack = null;

				// The stack is chosen by object identity against the four axis fields, in the
				// fixed order primary X, secondary X, primary Y, secondary Y.
				if (axis == m_primaryXAxis)
				{
					stack = m_axesStacks[0];
				}
				else if (axis == m_secondaryXAxis)
				{
					stack = m_axesStacks[1];
				}
				else if (axis == m_primaryYAxis)
				{
					stack = m_axesStacks[2];
				}
				else if (axis == m_secondaryYAxis)
				{
					stack = m_axesStacks[3];
				}
				
				// A snapshot fills only the half that matches the axis's current scale; the other
				// half is zeros or DateTime tick 0. A scale that is neither Numeric nor DateTime
				// pushes nothing.
				if(axis.AxisScale == AxisScale.Numeric)
				{
					stack.Push(new AxisScaleSnapshot(axis.NumericScale.MinValue, axis.NumericScale.MaxValue, new DateTime(0), new DateTime(0)));
				}
				else if(axis.AxisScale == AxisScale.DateTime)
				{
					stack.Push(new AxisScaleSnapshot(0, 0, axis.DateTimeScale.MinDate, axis.DateTimeScale.MaxDate));
				}
			}
		}
			
		/// <summary>
		/// Pushes the current range of every axis in stack order. OnResetButtonClicked calls this
		/// before resetting the scroll tools, so the view before the reset can be undone.
		/// </summary>
		internal void SaveDefaultZoomStates()
		{
			PushAxisState(m_primaryXAxis, null);
			PushAxisState(m_secondaryXAxis, null);
			PushAxisState(m_primaryYAxis, null);
			PushAxisState(m_secondaryYAxis, null);
		}

		/// <summary>
		/// Empties all four zoom stacks; afterwards UndoZoomPan and UndoAllZoomPan change nothing
		/// until new states are pushed.
		/// </summary>
		internal void ClearZoomHistory()
		{
			foreach(Stack stack in m_axesStacks)
			{
				stack.Clear();
			}
		}
		/// <summary>
		/// Restore the the former minimum and maximum axis values and/or axis step values.
		/// </summary>
		public override void UndoAllZoomPan()
		{
            object[] a = new object[4];
			Axis[] axis = {m_primaryXAxis,  m_secondaryXAxis, m_primaryYAxis, m_secondaryYAxis};

			// Each stack is popped down to its oldest entry. RestoreAxisState then pops and
			// applies that entry, so after this the stack is empty and the axis is back at its
			// first recorded range.
			for(int i = 0; i < 4; i++)
			{
				while(m_axesStacks[i].Count > 1)
				{
					a[i] = m_axesStacks[i].Pop();
				}

				// An axis with Scroll set is still trimmed to one entry by the loop above, but
				// that entry is not applied.
				if(m_axesStacks[i].Count != 0 && (axis[i].Scroll == null))
				{
					RestoreAxisState(axis[i]);
				}
			}
		}

		/// <summary>
		/// Pops the newest snapshot for the axis and applies its range while keeping the axis's
		/// current step and scroll limits, plus the interval mode for dates. An empty stack leaves
		/// the axis unchanged.
		/// </summary>
		internal void RestoreAxisState(Axis axis)
		{
			Stack stack = null;

			if(axis == m_primaryXAxis)
			{
				stack = m_axesStacks[0];
			}
			else if(axis == m_secondaryXAxis)
			{
				stack = m_axesStacks[1];
			}
			else if(axis == m_primaryYAxis)
			{
				stack = m_axesStacks[2];
			}
			else if(axis == m_secondaryYAxis)
			{
				stack = m_axesStacks[3];
			}
			
			if(stack.Count == 0) return;
			
			AxisScaleSnapshot snapshot = (AxisScaleSnapshot)stack.Pop();
			
            // The branch follows the axis's scale at restore time, not when the snapshot was
            // taken; any scale other than Numeric is handled as date-time.
            if(axis.AxisScale == AxisScale.Numeric)
			{
				// A whole new NumericScale is assigned through the property instead of editing
				// minimum and maximum in place.
				axis.NumericScale = new NumericScale(snapshot.MinValue, snapshot.MaxValue, axis.NumericScale.Step, 
					axis.NumericScale.MinScrollLimit, axis.NumericScale.MaxScrollLimit);
			}
			else
			{
				axis.DateTimeScale = new DateTimeScale(snapshot.MinDate, snapshot.MaxDate, axis.DateTimeScale.Step, 
					axis.DateTimeScale.IntervalMode, axis.DateTimeScale.MinScrollLimit, axis.DateTimeScale.MaxScrollLimit);
			}
		}
		/// <summary>
		/// Restores the previous minimum and maximum axis values.
		/// </summary>
		public override void UndoZoomPan()
		{
			// Each call moves every eligible axis back by one snapshot. Example: after two pushes
			// on primary X, the first call returns it to the second recorded range and the next
			// call to the first. Stacks whose axis has Scroll set are left alone.
			Axis[] axis = {m_primaryXAxis, m_secondaryXAxis, m_primaryYAxis, m_secondaryYAxis};

			for(int i = 0; i < 4; i++)
			{
				if(m_axesStacks[i].Count != 0 && (axis[i].Scroll == null))
				{
					RestoreAxisState(axis[i]);
				}
			}
		}

		/// <summary>
		/// Rebuilds m_minValues from scratch: each slot is reset to its axis's current steps, then
		/// every series may lower the slots of the axes it uses. Resetting first means a series
		/// that has been removed no longer holds a slot down.
		/// </summary>
		internal void UpdateScaleSteps()
		{
			if (m_recalculateMinimumZoomArea == false)
			{
				return;
			}

			this.m_minValues[0].ValueStep = this.m_primaryXAxis.NumericScale.Step;
			this.m_minValues[0].DateStep = this.m_primaryXAxis.DateTimeScale.Step;
			this.m_minValues[1].ValueStep = this.m_secondaryXAxis.NumericScale.Step;
			this.m_minValues[1].DateStep = this.m_secondaryXAxis.DateTimeScale.Step;
			this.m_minValues[2].ValueStep = this.m_primaryYAxis.NumericScale.Step;
			this.m_minValues[2].DateStep = this.m_primaryYAxis.DateTimeScale.Step;
			this.m_minValues[3].ValueStep = this.m_secondaryYAxis.NumericScale.Step;
			this.m_minValues[3].DateStep = this.m_secondaryYAxis.DateTimeScale.Step;
			// The series pass runs after all four slots are reset, so the result depends only on
			// the current axes and the current series.
			foreach (Series a in Series)
			{
				UpdateSeriesSteps(a);
			}
		}

		/// <summary>
		/// Lowers the minimum steps of the X and Y axes a series is bound to, using the series' own
		/// smallest steps: entry 0 applies to the horizontal axis and entry 1 to the vertical. The
		/// series must be an XYSeries, because the result of the as cast is used without a check.
		/// </summary>
		internal void UpdateSeriesSteps(Series series)
		{
			AxisStep[] dpa = series.GetMinimumStep();
			XYSeries xys = series as XYSeries;
			// A Primary binding selects slot 0 for X or slot 2 for Y; any other value selects the
			// secondary slot, 1 or 3.
			AxisStep hMinValues = (xys.XAxisType == AxisType.Primary)? this.m_minValues[0] : this.m_minValues[1];
			AxisStep vMinValues = (xys.YAxisType == AxisType.Primary)? this.m_minValues[2] : this.m_minValues[3];
			// A null step array from the series leaves both slots as they are.
			if(dpa != null)
			{
				// A zero series step counts as no value and is skipped, so it can never pull a
				// minimum down to zero. Example: axis step 10 with series step 2.5 gives 2.5;
				// series step 0 leaves 10.
				if ((dpa[0].ValueStep != 0) && (dpa[0].ValueStep < hMinValues.ValueStep))
				{
					hMinValues.ValueStep = dpa[0].ValueStep;
				}
				// Date steps follow the same rule compared by Ticks: zero is ignored and the
				// smaller value wins.
				if ((dpa[0].DateStep.Ticks != 0) && (dpa[0].DateStep.Ticks < hMinValues.DateStep.Ticks))
				{
					hMinValues.DateStep = dpa[0].DateStep;
				}
				if ((dpa[1].ValueStep != 0) && (dpa[1].ValueStep < vMinValues.ValueStep))
				{
					vMinValues.ValueStep = dpa[1].ValueStep;
				}
				if ((dpa[1].DateStep.Ticks != 0) && (dpa[1].DateStep.Ticks < vMinValues.DateStep.Ticks))
				{
					vMinValues.DateStep = dpa[1].DateStep;
				}
			}
		}
		

		/// <summary>
		/// Assigns the first name in the sequence Untitled, Untitled2, Untitled3 and so on that no
		/// CartesianChartArea title box on the parent already uses as LegendName. Without a parent
		/// the box keeps its existing name.
		/// </summary>
		private void GenerateUniqueName(TitleBox titleBox)
		{
			string candidate = "Untitled";
			int i = 1;
			int collisions = 0;

			if(parent == null) return;

			while(true)
			{
				// One match is enough to reject a candidate. The scan then starts over across all
				// areas with the next number. Example: if Untitled and Untitled2 are taken, the
				// result is Untitled3; Untitled1 is never produced because i goes from 1 straight
				// to 2.
				for(int k = 0; k < parent.ChartAreas.Count; k++)
				{
					CartesianChartArea area = parent.ChartAreas[k] as CartesianChartArea;
					if((area != null) && (area.TitleBox != null) && (area.TitleBox.LegendName == candidate))
					{
						collisions++;
						break;
					}
				}
				if(collisions > 0)
				{
					i++;
					candidate = "Untitled"+i.ToString();
					collisions = 0;
				}
				else break;
			}
			titleBox.LegendName =  candidate;
		}

		/// <summary>
		/// Fits a Kagi series into the AxisState records, not the axes. X spans the series
		/// positions, padded by half a period on each side. Y spans the lowest to highest begin or
		/// end price, padded by one Y step.
		/// </summary>
		private void ScalePrimary(
			KagiSeries series, 
			AxisState x, 
			AxisState y)
		{
			// An empty series returns before reading DataPoints[0] and leaves applied unset.
			if(series.DataPoints.Count == 0)
			{
				return;
			}
			
			Axis xAxis = x.axis;
			Axis yAxis = y.axis;

			if(xAxis.Scroll == null)
			{
				if(x.axisScale == AxisScale.Numeric)
				{
					double minValue, maxValue, halfPeriod;

					// Example, numeric X: FirstDouble 0, DoubleStep 1, DoublePeriod 1 and 5 points
					// give halfPeriod 0.5, minimum -0.5 and maximum 0 + 4*1 + 0.5 = 4.5, so the
					// first and last points sit half a period inside the edges.
					halfPeriod = series.DoublePeriod / 2;
					minValue = series.FirstDouble - halfPeriod;
					maxValue = series.FirstDouble + (series.DataPoints.Count - 1) * series.DoubleStep + halfPeriod;
					x.numericScale = new NumericScale(minValue, maxValue, x.numericScale.Step, x.numericScale.MinScrollLimit, x.numericScale.MaxScrollLimit); 
				}
				else
				{
					// Half of DateStep pads each side and the span covers Count whole steps.
					// Example: 4 points at one-day steps from day 1 give day 1 minus 12 hours to
					// day 5 plus 12 hours.
					TimeSpan halfPeriod = series.DateStep;
					halfPeriod = new TimeSpan(halfPeriod.Ticks / 2);
					DateTime minValue = series.FirstDate - halfPeriod;
					DateTime maxValue = series.FirstDate + new TimeSpan(series.DataPoints.Count * series.DateStep.Ticks) + halfPeriod;
					x.dateTimeScale = new DateTimeScale(minValue, maxValue, x.dateTimeScale.Step, x.dateTimeScale.IntervalMode, x.dateTimeScale.MinScrollLimit, x.dateTimeScale.MaxScrollLimit);
				}

			}
			

			// The Y range is fitted only for a numeric Y scale; a date Y record keeps the scale it
			// started with.
			if((yAxis.Scroll == null) && (y.axisScale == AxisScale.Numeric))
			{
				double minValue = System.Math.Min(series.DataPoints[0].BeginPrice, series.DataPoints[0].EndPrice);
				double maxValue = System.Math.Max(series.DataPoints[0].BeginPrice, series.DataPoints[0].EndPrice);

				// An else-if is enough, because min and max both start from the first point, and a
				// value above max cannot also be below min.
				foreach(KagiDataPoint p in series.DataPoints)
				{
					if(p.BeginPrice > maxValue)
					{
						maxValue = p.BeginPrice;
					}
					else if(p.BeginPrice < minValue)
					{
						minValue = p.BeginPrice;
					}
					if(p.EndPrice > maxValue)
					{
						maxValue = p.EndPrice;
					}
					else if(p.EndPrice < minValue)
					{
						minValue = p.EndPrice;
					}
				}
				// The padding uses the axis's current NumericScale step, while the new scale keeps
				// the record's step and limits. Example: prices 10 to 20 with step 5 give 5 to 25.
				y.numericScale = new NumericScale(minValue - yAxis.NumericScale.Step, maxValue + yAxis.NumericScale.Step, y.numericScale.Step, y.numericScale.MinScrollLimit, y.numericScale.MaxScrollLimit);
			}
			// Marks the horizontal record even if only Y was fitted; RecalculateScales reads this
			// to stop replacing ranges and start merging them.
			x.applied = true;
		}

		/// <summary>
		/// Fits a line series in one pass over its points, collecting the minimum and maximum of
		/// YValue, XValue and XDate. Both X ranges, numeric and date, are refreshed so whichever
		/// scale the axis uses is ready, and each bound is padded by one axis step.
		/// </summary>
		private void ScalePrimary(LineSeries series, AxisState x, AxisState y)
		{

			if(series.DataPoints.Count == 0)
			{
				return;
			}

			Axis xAxis = x.axis;
			Axis yAxis = y.axis;

			// All extremes start from point 0, which is why the empty-series return above is
			// needed.
			double minYValue = series.DataPoints[0].YValue;
			double maxYValue = series.DataPoints[0].YValue;
			double minXValue = series.DataPoints[0].XValue;
			double maxXValue = series.DataPoints[0].XValue;
			DateTime minXDate = series.DataPoints[0].XDate;
			DateTime maxXDate = series.DataPoints[0].XDate;
			
			foreach(LineDataPoint p in series.DataPoints)
			{
				if(p.YValue > maxYValue)
				{
					maxYValue = p.YValue;
				}
				else if(p.YValue < minYValue)
				{
					minYValue = p.YValue;
				}

				if(p.XValue > maxXValue)
				{
					maxXValue = p.XValue;
				}
				else if(p.XValue < minXValue)
				{
					minXValue = p.XValue;
				}

				if(p.XDate > maxXDate)
				{
					maxXDate = p.XDate;		
				}
				else if(p.XDate < minXDate)
				{
					minXDate = p.XDate;
				}
			}

			// The Y range goes into numericScale whatever the Y axis scale is; RecalculateScales
			// applies it only when that record is numeric.
			if(yAxis.Scroll == null)
			{
				// Example: Y values 3 to 9 with a Y step of 1 give 2 to 10.
				y.numericScale = new NumericScale(minYValue - yAxis.NumericScale.Step, maxYValue + yAxis.NumericScale.Step, y.numericScale.Step, 
					y.numericScale.MinScrollLimit, y.numericScale.MaxScrollLimit);
			}

			if(xAxis.Scroll == null)
			{
				x.numericScale = new NumericScale(minXValue - xAxis.NumericScale.Step, maxXValue + xAxis.NumericScale.Step, x.numericScale.Step, 
					x.numericScale.MinScrollLimit, x.numericScale.MaxScrollLimit);
				// Dates are padded in raw ticks, one DateTimeScale step before the earliest date
				// and one after the latest.
				x.dateTimeScale = new DateTimeScale(new DateTime(minXDate.Ticks - xAxis.DateTimeScale.Step.Ticks), new DateTime(maxXDate.Ticks + 
					xAxis.DateTimeScale.Step.Ticks), x.dateTimeScale.Step, x.dateTimeScale.IntervalMode, x.dateTimeScale.MinScrollLimit, x.dateTimeScale.MaxScrollLimit);
			}
			
			x.applied = true;
		}

		/// <summary>
		/// Fits a stock series: Y spans the lowest LowValue to the highest HighValue, each padded
		/// by one Y step, and X is fitted like a line series on both numeric and date scales.
		/// </summary>
		private void ScalePrimary(StockSeries series, AxisState x, AxisState y)
		{
			if(series.DataPoints.Count == 0)
			{
				return;
			}
			
			Axis xAxis = x.axis;
			Axis yAxis = y.axis;

			double minValue = series.DataPoints[0].LowValue;
			double maxValue = series.DataPoints[0].HighValue;
			double minXValue = series.DataPoints[0].XValue;
			double maxXValue = series.DataPoints[0].XValue;
			DateTime minXDate = series.DataPoints[0].XDate;
			DateTime maxXDate = series.DataPoints[0].XDate;
			
			foreach(StockDataPoint p in series.DataPoints)
			{
				// High and low are tested independently, without an else, because max starts from
				// a high value and min from a low value, which are different fields.
				if(p.HighValue > maxValue)
				{
					maxValue = p.HighValue;
				}
				if(p.LowValue < minValue)
				{
					minValue = p.LowValue;
				}
				if(p.XValue > maxXValue)
				{
					maxXValue = p.XValue;
				}
				else if(p.XValue < minXValue)
				{
					minXValue = p.XValue;
				}
				if(p.XDate > maxXDate)
				{
					maxXDate = p.XDate;
				}
				else if(p.XDate < minXDate)
				{
					minXDate = p.XDate;
				}
			}
			
			if(yAxis.Scroll == null)
			{
				// Example: lows down to 95 and highs up to 110 with step 5 give a Y range of 90 to
				// 115.
				y.numericScale = new NumericScale(minValue - yAxis.NumericScale.Step, maxValue + yAxis.NumericScale.Step , 
					y.numericScale.Step, y.numericScale.MinScrollLimit, y.numericScale.MaxScrollLimit);
			}
			if(xAxis.Scroll == null)
			{
				x.numericScale = new NumericScale(minXValue - xAxis.NumericScale.Step, maxXValue + xAxis.NumericScale.Step, 
					x.numericScale.Step, x.numericScale.MinScrollLimit, x.numericScale.MaxScrollLimit);
				x.dateTimeScale = new DateTimeScale(new DateTime(minXDate.Ticks - xAxis.DateTimeScale.Step.Ticks), new DateTime(maxXDate.Ticks + xAxis.DateTimeScale.Step.Ticks), 
					x.dateTimeScale.Step, x.dateTimeScale.IntervalMode, x.dateTimeScale.MinScrollLimit, x.dateTimeScale.MaxScrollLimit);
			}

			x.applied = true;
		}

		/// <summary>
		/// Same structure as the Kagi overload, but the numeric X span covers Count steps rather
		/// than Count minus one. Example: FirstDouble 0, DoubleStep 1, DoublePeriod 1 and 5 points
		/// give -0.5 to 5.5.
		/// </summary>
		private void ScalePrimary(
			TLBSeries series, 
			AxisState x, 
			AxisState y)
		{
			if(series.DataPoints.Count == 0)
			{
				return;
			}
			
			Axis xAxis = x.axis;
			Axis yAxis = y.axis;

			if(xAxis.Scroll == null)
			{
				if(x.axisScale == AxisScale.Numeric)
				{
					double minValue, maxValue, halfPeriod;

					halfPeriod = series.DoublePeriod / 2;
					minValue = series.FirstDouble - halfPeriod;
					maxValue = series.FirstDouble + series.DataPoints.Count * series.DoubleStep + halfPeriod;
					x.numericScale = new NumericScale(minValue, maxValue, x.numericScale.Step, x.numericScale.MinScrollLimit, x.numericScale.MaxScrollLimit);
				}
				else
				{
					TimeSpan halfPeriod = series.DateStep;
					halfPeriod = new TimeSpan(halfPeriod.Ticks / 2);
					DateTime minValue = series.FirstDate - halfPeriod;
					DateTime maxValue = series.FirstDate + new TimeSpan(series.DataPoints.Count * series.DateStep.Ticks) + halfPeriod;
					x.dateTimeScale = new DateTimeScale(minValue, maxValue, x.dateTimeScale.Step, x.dateTimeScale.IntervalMode, x.dateTimeScale.MinScrollLimit, x.dateTimeScale.MaxScrollLimit);
				}
			}

			// As for Kagi, only a numeric Y scale is fitted, from begin and end prices padded by
			// the axis's current step.
			if((yAxis.Scroll == null) && (y.axisScale == AxisScale.Numeric))
			{
				double minValue = System.Math.Min(series.DataPoints[0].BeginPrice, series.DataPoints[0].EndPrice);
				double maxValue = System.Math.Max(series.DataPoints[0].BeginPrice, series.DataPoints[0].EndPrice);

				foreach(TLBDataPoint p in series.DataPoints)
				{
					if(p.BeginPrice > maxValue)
					{
						maxValue = p.BeginPrice;
					}
					else if(p.BeginPrice < minValue)
					{
						minValue = p.BeginPrice;
					}
					if(p.EndPrice > maxValue)
					{
						maxValue = p.EndPrice;
					}
					else if(p.EndPrice < minValue)
					{
						minValue = p.EndPrice;
					}
				}
				y.numericScale = new NumericScale(minValue - yAxis.NumericScale.Step, maxValue + yAxis.NumericScale.Step, y.numericScale.Step, 
					y.numericScale.MinScrollLimit, y.numericScale.MaxScrollLimit);
			}
			x.applied = true;
		}

		/// <summary>
		/// Sets the data ranges of the primary and secondary axes to their default values.
		/// </summary>
		public override void SetScaleToDefault()
		{
			// The default ranges are whatever the current series data produce; with no series,
			// RecalculateScales' loop never runs and the axes stay as they are.
			RecalculateScales();
		}
		/// <summary>
		/// Builds one AxisState per axis, runs the matching ScalePrimary overload for each series,
		/// and writes the records back into the axes after every series. Until a record is applied,
		/// the records replace the axis ranges; afterwards they are merged by taking the wider
		/// minimum and maximum, so the final ranges cover all series.
		/// </summary>
		internal void RecalculateScales()
		{			
			AxisState[] intClass;

			intClass = new AxisState[4];

			intClass[0] = new AxisState(m_primaryXAxis, m_primaryXAxis.AxisScale, 
				m_primaryXAxis.NumericScale, m_primaryXAxis.DateTimeScale);
			intClass[1] = new AxisState(m_primaryYAxis, m_primaryYAxis.AxisScale, 
				m_primaryYAxis.NumericScale, m_primaryYAxis.DateTimeScale);
			intClass[2] = new AxisState(m_secondaryXAxis, m_secondaryXAxis.AxisScale, 
				m_secondaryXAxis.NumericScale, m_secondaryXAxis.DateTimeScale);
			intClass[3] = new AxisState(m_secondaryYAxis, m_secondaryYAxis.AxisScale, 
				m_secondaryYAxis.NumericScale, m_secondaryYAxis.DateTimeScale);
			
			// Keyed by the axis objects, so a series' Primary or Secondary choice finds the record
			// for the axis it draws on.
			ListDictionary cDictionary = new ListDictionary();

			foreach(AxisState a in intClass)
			{
				cDictionary.Add(a.axis, a);
			}

			// Stays true until the first series with data has been fitted; until then the records
			// overwrite the axes instead of widening them.
			bool firstPass = true;
			
			foreach(Series series in this.Series)
			{
				KagiSeries kSeries = series as KagiSeries;
				LineSeries lSeries = series as LineSeries;
				StockSeries sSeries = series as StockSeries;
				TLBSeries tlbSeries = series as TLBSeries;

				// Series of types other than these four are not fitted, but the write-back below
				// still runs for them.
				if(kSeries != null)
				{
					Axis hAxis = (kSeries.XAxisType == AxisType.Primary)? m_primaryXAxis : m_secondaryXAxis;
					AxisState hClass = (AxisState)cDictionary[hAxis];
					Axis vAxis = (kSeries.YAxisType == AxisType.Primary)? m_primaryYAxis : m_secondaryYAxis;
					AxisState vClass = (AxisState)cDictionary[vAxis];

					ScalePrimary(kSeries, hClass, vClass);
				}
				else if(lSeries != null)
				{
					Axis hAxis = (lSeries.XAxisType == AxisType.Primary)? m_primaryXAxis : m_secondaryXAxis;
					AxisState hClass = (AxisState)cDictionary[hAxis];
					Axis vAxis = (lSeries.YAxisType == AxisType.Primary)? m_primaryYAxis : m_secondaryYAxis;
					AxisState vClass = (AxisState)cDictionary[vAxis];

					ScalePrimary(lSeries, hClass, vClass);
				}
				else if(sSeries != null)
				{
					Axis hAxis = (sSeries.XAxisType == AxisType.Primary)? m_primaryXAxis : m_secondaryXAxis;
					AxisState hClass = (AxisState)cDictionary[hAxis];
					Axis vAxis = (sSeries.YAxisType == AxisType.Primary)? m_primaryYAxis : m_secondaryYAxis;
					AxisState vClass = (AxisState)cDictionary[vAxis];

					ScalePrimary(sSeries, hClass, vClass);
				}
				else if(tlbSeries != null)
				{
					Axis hAxis = (tlbSeries.XAxisType == AxisType.Primary)? m_primaryXAxis : m_secondaryXAxis;
					AxisState hClass = (AxisState)cDictionary[hAxis];
					Axis vAxis = (tlbSeries.YAxisType == AxisType.Primary)? m_primaryYAxis : m_secondaryYAxis;
					AxisState vClass = (AxisState)cDictionary[vAxis];

					ScalePrimary(tlbSeries, hClass, vClass);
				}

				// Every record is written back after each series, including the axes this series
				// does not use; those records still hold an earlier series' fit or the scale the
				// axis started with.
				foreach(AxisState a in intClass)
				{
					if(a.axis.Scroll == null)
					{
						if(firstPass)
						{
							if(a.axisScale == AxisScale.Numeric)
							{
								// First pass: the fitted scale replaces the axis scale outright,
								// discarding any earlier range such as a zoom.
								a.axis.NumericScale = a.numericScale;
							}
							else
							{
								a.axis.DateTimeScale = a.dateTimeScale;
							}
						}
						else
						{
							if(a.axisScale == AxisScale.Numeric)
							{
								// Later passes widen the range: an axis at 0 to 10 and a record at
								// 5 to 20 give 0 to 20. The axis keeps its own step and scroll
								// limits.
								a.axis.NumericScale = new NumericScale(System.Math.Min(a.numericScale.MinValue, a.axis.NumericScale.MinValue), 
									System.Math.Max(a.numericScale.MaxValue, a.axis.NumericScale.MaxValue), a.axis.NumericScale.Step, 
									a.axis.NumericScale.MinScrollLimit, a.axis.NumericScale.MaxScrollLimit);
							}
							else
							{
								// The date merge keeps the earlier MinDate and the later MaxDate,
								// but takes the step, interval mode and limits from the record.
								DateTime minDate = (a.dateTimeScale.MinDate < a.axis.DateTimeScale.MinDate) ? a.dateTimeScale.MinDate : a.axis.DateTimeScale.MinDate;
								DateTime maxDate = (a.dateTimeScale.MaxDate > a.axis.DateTimeScale.MaxDate) ? a.dateTimeScale.MaxDate : a.axis.DateTimeScale.MaxDate;
								a.axis.DateTimeScale = new DateTimeScale(minDate, maxDate, a.dateTimeScale.Step, a.dateTimeScale.IntervalMode, 
									a.dateTimeScale.MinScrollLimit, a.dateTimeScale.MaxScrollLimit);
							}
						}
					}
				}

				// Once any record is applied, every later series merges rather than replaces; an
				// empty series changes nothing here.
				foreach(AxisState ic in intClass)
				{
					if(ic.applied)
					{
						firstPass = false;
						break;
					}
				}
			}
		}

		internal override string GetDefaultName(int index)
		{
			// Example: index 3 gives CartesianChartArea3.
			return "CartesianChartArea" + index.ToString();
		}

		/// <summary>
		/// Releases the resources used by the CartesianChartArea instance.
		/// </summary>
		/// <param name="disposing">
		/// true if releasing managed and unmanaged resources; false if releasing unmanaged resources only.
		/// </param>
		/// <remarks>
		/// When the disposing parameter is true, this method releases all resources held by any managed objects that this CartesianChartArea references.
		/// This method invokes the Dispose() method of each referenced object.
		/// </remarks>
		protected override void Dispose(bool disposing)
		{
			// A repeat call returns here; m_disposed is set whether disposing is true or false.
			if(m_disposed)
			{
				return;
			}
				
			if(disposing)
			{	
				// Mirrors the debug-mode subscriptions made in the constructor and setters,
				// including the title box relay.
				if(ChartControl.DetectDebugMode())
				{
					m_primaryXAxis.PropertyChanged-=new EventHandler(OnAxisPropertyChanged);
					m_primaryYAxis.PropertyChanged-=new EventHandler(OnAxisPropertyChanged);
					m_secondaryXAxis.PropertyChanged-=new EventHandler(OnAxisPropertyChanged);
					m_secondaryYAxis.PropertyChanged-=new EventHandler(OnAxisPropertyChanged);		
					
					if(m_titleBox != null) m_titleBox.PropertyChanged-=new EventHandler(OnTitleBoxPropertyChanged);
				}

				// Synchronization is cancelled on every axis whenever disposing is true,
				// regardless of debug mode.
				m_primaryXAxis.CancelSynchronization();
				m_primaryYAxis.CancelSynchronization();
				m_secondaryXAxis.CancelSynchronization();
				m_secondaryYAxis.CancelSynchronization();
			}

			m_disposed = true;
			
			base.Dispose(disposing);
		}

		/// <summary>
		/// Gives the tick's position in whole steps, truncated toward zero by the int cast.
		/// Example: numeric value 25 with step 10 gives 2, -25 gives -2, and a date three days
		/// after tick 0 with a one-day step gives 3.
		/// </summary>
		internal int GetGridIndex(TickMarker tick, Axis axis)
		{			
			int index;
			
			if(axis.AxisScale == AxisScale.DateTime)
			{
				index = (int)(tick.DateValue.Ticks / axis.DateTimeScale.Step.Ticks);
			}
			else
			{
				index = (int)(tick.NumericValue / axis.NumericScale.Step);
			}

			return index;
		}
		#endregion
        
		#region public methods
		/// <summary>
		/// Draws the CartesianChartArea using the given PaintManager object.
		/// </summary>
		/// <param name="paintManager">PaintManager used for drawing</param>
		public override void Draw(PaintManager paintManager)
		{
			base.Draw(paintManager);

			DrawGrid(paintManager);

			if(m_primaryXAxis.Visible)
			{
				m_primaryXAxis.Draw(paintManager);
			}
			else
			{
				// A hidden X axis is replaced by a horizontal InnerBorderStyle line of the axis's
				// length, running right from its location.
				paintManager.DrawLine(m_primaryXAxis.GetLocation(), new PointF(m_primaryXAxis.GetLocation().X + m_primaryXAxis.GetSize(), m_primaryXAxis.GetLocation().Y), 
					m_innerBorderStyle, null);
			}

			if(m_secondaryXAxis.Visible)
			{
				m_secondaryXAxis.Draw(paintManager);
			}
			else
			{
				paintManager.DrawLine(m_secondaryXAxis.GetLocation(), new PointF(m_secondaryXAxis.GetLocation().X + m_secondaryXAxis.GetSize(), m_secondaryXAxis.GetLocation().Y), 
					m_innerBorderStyle, null);
			}

			if(m_primaryYAxis.Visible)
			{
				m_primaryYAxis.Draw(paintManager);
			}
			else
			{
				// For a hidden Y axis the line runs upward, from the location's Y minus the axis
				// length, because screen Y grows downward.
				paintManager.DrawLine(m_primaryYAxis.GetLocation(), new PointF(m_primaryYAxis.GetLocation().X, m_primaryYAxis.GetLocation().Y - m_primaryYAxis.GetSize()), 
					m_innerBorderStyle, null);
			}

			if(m_secondaryYAxis.Visible)
			{
				m_secondaryYAxis.Draw(paintManager);
			}
			else
			{
				paintManager.DrawLine(m_secondaryYAxis.GetLocation(), new PointF(m_secondaryYAxis.GetLocation().X, m_secondaryYAxis.GetLocation().Y - m_secondaryYAxis.GetSize()), 
					m_innerBorderStyle, null);
			}

			if(m_resetButton.Visible)
			{
				m_resetButton.Draw(paintManager);
			}
			
			if(m_titleBox != null) m_titleBox.Draw(paintManager);

			// The previous clip is saved so that the zoom overlay drawn after series and shapes is
			// not clipped to the plot area.
			Region oldRegion = paintManager.ClipRegion;
			// The clip is inset by one unit at the top-left of the plot area. Example: a plot area
			// at (40, 40) sized 300 by 200 clips to (41, 41) sized 299 by 199.
			paintManager.ClipRegion = new Region(ResourceImages.ToRectangle(new RectangleF(this.GetPlotArea().X + 1, this.GetPlotArea().Y + 1, 
				this.GetPlotArea().Width - 1, this.GetPlotArea().Height - 1)));

			foreach(Series series in Series)
			{
				series.Draw(paintManager);
			}
			
			for(int i = 0; i < m_graphicsShapes.Count; i++)
			{
				m_graphicsShapes[i].Draw(paintManager);
			}

			paintManager.ClipRegion = oldRegion;

			// The selection overlay is drawn only while zoom-by-selecting is enabled.
			if(m_zoomPanTool.ZoomBySelecting)
			{
				m_zoomPanTool.Draw(paintManager);				
			}
		}
		/// <summary>
		/// Draws the grid lines and background.
		/// </summary>
		/// <param name="paintManager"></param>
		protected virtual void DrawGrid(PaintManager paintManager)
		{
			// Requires a GraphicsPaintManager, whose Graphics is used directly to clip each band
			// pass. Fills alternating bands between major grid lines for each axis with
			// FillMajorGrid set, then draws minor and major grid lines, then up to three
			// horizontal reference lines. Band color parity comes from the value at the first band
			// edge divided by the step, so a band's color stays tied to its value range when the
			// view moves.
			System.Drawing.Graphics g = (paintManager as GraphicsPaintManager).GetGraphics();
			PointF p1, p2;

			if(m_primaryXAxis.FillMajorGrid)
			{
				Axis axis = m_primaryXAxis;

				int y2, regionHeight;
				y2 = m_primaryYAxis.GetSize();
				// Every band pass is clipped to the primary plot rectangle: left at the primary X
				// origin, top at that origin minus the primary Y length.
				Rectangle regionRectangle = new Rectangle(new Point(m_primaryXAxis.GetLocation().X, m_primaryXAxis.GetLocation().Y - m_primaryYAxis.GetSize()), new Size(m_primaryXAxis.GetSize(), m_primaryYAxis.GetSize()));
				Region r = g.Clip;
				g.Clip = new Region(regionRectangle);
				// Top edge of the X bands in screen coordinates.
				regionHeight = m_primaryXAxis.GetLocation().Y - y2;

				TickCollection coordinates = m_primaryXAxis.GridLines;
				PointF loc1, loc2;

				// Band width is the spacing of the first two grid lines, with the region edges
				// standing in when there are fewer lines. Example: lines at x=100 and x=150 give
				// width 50, and the first band starts at 50, one band left of the first line.
				loc1 = new PointF((coordinates.Count > 0)? axis.GetScreenCoordinatef(coordinates[0]).X : regionRectangle.Left, this.Location.Y);
				loc2 = new PointF((coordinates.Count > 1)? axis.GetScreenCoordinatef(coordinates[1]).X : regionRectangle.Right, this.Location.Y);

				float width = loc2.X - loc1.X;
				RectangleF r2 = new RectangleF(loc1.X - width, regionHeight, width + 1, y2);

				FillStyle[] fillStyles = {axis.FirstFillStyle, axis.SecondFillStyle};
				FillStyle fillStyle = null;
				int k = 0;

				LineStyle lineStyle = new LineStyle();
				lineStyle.Color = Color.Transparent;

				if(axis.AxisScale == AxisScale.Numeric)
				{
					// k is the step index of the value at the first band edge, and Abs(k) % 2
					// picks the fill. Example: a first line at 20 with step 10 gives k=2 and
					// fillStyles[0].
					k = (int)System.Math.Floor(axis.CoordinateConverter.FromScreenToDouble((int)loc1.X) / axis.NumericScale.Step);
				}
				else
				{
					k = (int)(axis.CoordinateConverter.FromScreenToDate((int)loc1.X).Ticks / axis.DateTimeScale.Step.Ticks);
				}	

				if(loc1.X == regionRectangle.Left) k++;//adjusting for cascaded axes
				
				// With no grid lines, a single band of one color covers the whole width.
				if(coordinates.Count == 0)
				{
					fillStyle = fillStyles[System.Math.Abs(k) % 2];
					paintManager.DrawRectangle(fillStyle, lineStyle, new RectangleF(regionRectangle.Left, r2.Top, regionRectangle.Width, r2.Height), null);
				}else if(coordinates.Count == 1)
				{
					// With one grid line, the region splits at that line into a left band and a
					// right band of alternating colors.
					fillStyle = fillStyles[System.Math.Abs(k) % 2];
						
					loc1 = axis.GetScreenCoordinatef(coordinates[0]);
						
					//draw it for coordinates less than the first coordinate value
					RectangleF r3 = new RectangleF(regionRectangle.Left, regionRectangle.Top, loc1.X - regionRectangle.Left, regionRectangle.Height);
					paintManager.DrawRectangle(fillStyle, lineStyle, r3, null);
						
					//draw a rectangle for coordinates that are greater than the first one
					k++;
					fillStyle = fillStyles[System.Math.Abs(k) % 2];
						
					r3 = new RectangleF(loc1.X, regionRectangle.Top, regionRectangle.Right - loc1.X, regionRectangle.Height);
					paintManager.DrawRectangle(fillStyle, lineStyle, r3, null);
				}
				else
				{
					// With several lines, r2 starts one band left of the first line; each
					// iteration paints it and then moves its left edge onto the next line, keeping
					// the width of the first spacing. The width's extra unit makes neighbouring
					// bands overlap by one. The band after the last line is painted after the
					// loop.
					foreach (TickMarker g1 in m_primaryXAxis.GridLines)
					{
						fillStyle = fillStyles[System.Math.Abs(k) % 2];
						k++;

						paintManager.DrawRectangle(fillStyle, lineStyle, r2, null);

						loc1 = axis.GetScreenCoordinatef(g1);
						r2.X = r2.X + (loc1.X - r2.X);
					}
				}				
				fillStyle = fillStyles[System.Math.Abs(k) % 2];

				if(coordinates.Count > 1)
				{
					paintManager.DrawRectangle(fillStyle, lineStyle, r2, null);
				}

				// Restores the Graphics clip saved before this pass.
				g.Clip = r;
			}
			// Horizontal bands for the primary Y axis follow the X pass turned sideways; each band
			// spans the primary X length.
			if(m_primaryYAxis.FillMajorGrid)
			{
				int x2;
				float vWidth;
				x2 = m_primaryXAxis.GetSize();

				Rectangle regionRectangle = new Rectangle(new Point(m_primaryXAxis.GetLocation().X, m_primaryXAxis.GetLocation().Y - m_primaryYAxis.GetSize()), new Size(m_primaryXAxis.GetSize(), m_primaryYAxis.GetSize()));
				Region r = g.Clip;
				g.Clip = new Region(regionRectangle);
	
				Axis vAxis = m_primaryYAxis;
				TickCollection vCoordinates = m_primaryYAxis.GridLines;
				PointF vLoc1, vLoc2;

				vLoc1 = new PointF(m_primaryXAxis.GetLocation().X, (vCoordinates.Count > 0)? vAxis.GetScreenCoordinatef(vCoordinates[0]).Y : regionRectangle.Top);
				vLoc2 = new PointF(m_primaryXAxis.GetLocation().X, (vCoordinates.Count > 1)? vAxis.GetScreenCoordinatef(vCoordinates[1]).Y : regionRectangle.Bottom);
				vWidth = vLoc1.Y - vLoc2.Y;

				// Abs keeps the band height positive whichever of the first two lines lies higher
				// on screen; the extra unit below adds the same one-unit overlap.
				vWidth = System.Math.Abs(vWidth);

				RectangleF vr2 = new RectangleF(vLoc1.X, vLoc1.Y, x2, vWidth + 1);

				FillStyle[] vFillStyles = {m_primaryYAxis.FirstFillStyle, m_primaryYAxis.SecondFillStyle};
				FillStyle vFillStyle = null;
				LineStyle vLineStyle = new LineStyle();
				vLineStyle.Color = Color.Transparent;

				int l = 0;

				if(vAxis.AxisScale == AxisScale.Numeric)
				{
					l = (int)System.Math.Floor(vAxis.CoordinateConverter.FromScreenToDouble((int)vLoc1.Y) / vAxis.NumericScale.Step);
				}
				else
				{
					l = (int)(vAxis.CoordinateConverter.FromScreenToDate((int)vLoc1.Y).Ticks / vAxis.DateTimeScale.Step.Ticks);
				}

				// When no grid line exists, the edge is the region's bottom and l is advanced by
				// one, as in the X pass.
				if(vLoc1.Y == regionRectangle.Bottom) l++;

				if(vCoordinates.Count == 0)
				{
					vFillStyle = vFillStyles[System.Math.Abs(l) % 2];
					paintManager.DrawRectangle(vFillStyle, vLineStyle, new RectangleF(vr2.Left, vr2.Top, regionRectangle.Width, vr2.Height), null);
				}else if(vCoordinates.Count == 1)
				{					
					// With one line, l is stepped back for the part above the line and forward
					// again for the part below.
					l--;

					vFillStyle = vFillStyles[System.Math.Abs(l) % 2];
					PointF p = vAxis.GetScreenCoordinatef(vCoordinates[0]);
					RectangleF r3 = new RectangleF(regionRectangle.Left, regionRectangle.Top, regionRectangle.Width, p.Y - regionRectangle.Top);
					paintManager.DrawRectangle(vFillStyle, vLineStyle, r3, null);
					
					l++;
					vFillStyle = vFillStyles[System.Math.Abs(l) % 2];					
					r3 = new RectangleF(regionRectangle.Left, p.Y, regionRectangle.Width, regionRectangle.Bottom - p.Y);					
					paintManager.DrawRectangle(vFillStyle, vLineStyle, r3, null);
				}
				else
				{					
					foreach(TickMarker gl in m_primaryYAxis.GridLines)
					{
						vFillStyle = vFillStyles[System.Math.Abs(l) % 2];
						l++;
						paintManager.DrawRectangle(vFillStyle, vLineStyle, vr2, null);
						p1 = m_primaryYAxis.GetScreenCoordinatef(gl);
						// Moves the band up so its bottom lands on the grid line. Example: a band
						// at Y 100 with height 51 (bottom 151) and a line at 120 moves to Y 69,
						// bottom 120.
						vr2.Y -= vr2.Bottom - p1.Y;
					}					
				}
				
				vFillStyle = vFillStyles[System.Math.Abs(l) % 2];
				if(vCoordinates.Count > 1)
				{
					paintManager.DrawRectangle(vFillStyle, vLineStyle, vr2, null);
				}

				g.Clip = r;
			}

			// Secondary X bands use the secondary axis's grid lines and fills, but are clipped to
			// the primary plot rectangle; their top edge is the secondary axis's own Y.
			if(m_secondaryXAxis.FillMajorGrid)
			{
				int y2, regionHeight;

				Axis vAxis = m_secondaryXAxis;
				y2 = m_primaryYAxis.GetSize();
				Rectangle regionRectangle = new Rectangle(new Point(m_primaryXAxis.GetLocation().X, m_primaryXAxis.GetLocation().Y - m_primaryYAxis.GetSize()), new Size(m_primaryXAxis.GetSize(), m_primaryYAxis.GetSize()));
				Region r = g.Clip;
				g.Clip = new Region(regionRectangle);
				regionHeight = m_secondaryXAxis.GetLocation().Y;

				TickCollection coordinates = m_secondaryXAxis.GridLines;
				PointF loc1, loc2;

				loc1 = new PointF((coordinates.Count > 0)? vAxis.GetScreenCoordinatef(coordinates[0]).X : regionRectangle.Left, this.Location.Y);
				loc2 = new PointF((coordinates.Count > 1)? vAxis.GetScreenCoordinatef(coordinates[1]).X : regionRectangle.Right, this.Location.Y);

				float width = loc2.X - loc1.X;
				RectangleF r2 = new RectangleF(loc1.X - width, regionHeight, width + 1, y2);

				FillStyle[] fillStyles = {m_secondaryXAxis.FirstFillStyle, m_secondaryXAxis.SecondFillStyle};
				FillStyle fillStyle = null;

				LineStyle lineStyle = new LineStyle();
				lineStyle.Color = Color.Transparent;

				int k = 0;
				if(m_secondaryXAxis.AxisScale == AxisScale.Numeric)
				{
					// Parity comes from the secondary axis's own converter and step, so its bands
					// can alternate differently from the primary X bands.
					k = (int)System.Math.Floor(vAxis.CoordinateConverter.FromScreenToDouble((int)loc1.X) / m_secondaryXAxis.NumericScale.Step);
				}
				else
				{
					k = (int)(vAxis.CoordinateConverter.FromScreenToDate((int)loc1.X).Ticks / m_secondaryXAxis.DateTimeScale.Step.Ticks);
				}

				if(loc1.X == regionRectangle.Left) k++;//adjusting for cascaded axes

				if(coordinates.Count == 0)
				{
					fillStyle = fillStyles[System.Math.Abs(k) % 2];
					paintManager.DrawRectangle(fillStyle, lineStyle, new RectangleF(regionRectangle.Left, r2.Top, regionRectangle.Width, r2.Height), null);
				}else if(coordinates.Count == 1)
				{
					fillStyle = fillStyles[System.Math.Abs(k) % 2];
						
					loc1 = m_secondaryXAxis.GetScreenCoordinatef(coordinates[0]);
						
					//draw it for coordinates less than the first coordinate value
					RectangleF r3 = new RectangleF(regionRectangle.Left, regionRectangle.Top, loc1.X - regionRectangle.Left, regionRectangle.Height);
					paintManager.DrawRectangle(fillStyle, lineStyle, r3, null);
						
					//draw a rectangle for coordinates that are greater than the first one
					k++;
					fillStyle = fillStyles[System.Math.Abs(k) % 2];
						
					r3 = new RectangleF(loc1.X, regionRectangle.Top, regionRectangle.Right - loc1.X, regionRectangle.Height);
					paintManager.DrawRectangle(fillStyle, lineStyle, r3, null);
				}
				else
				{		
					foreach (TickMarker gl in m_secondaryXAxis.GridLines)
					{
						fillStyle = fillStyles[System.Math.Abs(k) % 2];
						k++;

						paintManager.DrawRectangle(fillStyle, lineStyle, r2, null);

						loc1 = m_secondaryXAxis.GetScreenCoordinatef(gl);
						r2.X += (loc1.X - r2.X);
					}					
				}				
				fillStyle = fillStyles[System.Math.Abs(k) % 2];

				if(coordinates.Count > 1)
				{
					paintManager.DrawRectangle(fillStyle, lineStyle, r2, null);
				}

				g.Clip = r;
			}
			// Same procedure as the primary Y pass, using the secondary Y axis's grid lines,
			// converter and fills across the primary X length.
			if(m_secondaryYAxis.FillMajorGrid)
			{
				int x2;
				float vWidth;

				Axis vAxis = m_secondaryYAxis;
				x2 = m_primaryXAxis.GetSize();

				Rectangle regionRectangle = new Rectangle(new Point(m_primaryXAxis.GetLocation().X, m_primaryXAxis.GetLocation().Y - m_primaryYAxis.GetSize()), new Size(m_primaryXAxis.GetSize(), m_primaryYAxis.GetSize()));
				Region r = g.Clip;
				g.Clip = new Region(regionRectangle);
	
				TickCollection vCoordinates = m_secondaryYAxis.GridLines;
				PointF vLoc1, vLoc2;

				vLoc1 = new PointF(m_primaryXAxis.GetLocation().X, (vCoordinates.Count > 0)? vAxis.GetScreenCoordinatef(vCoordinates[0]).Y : regionRectangle.Top);
				vLoc2 = new PointF(m_primaryXAxis.GetLocation().X, (vCoordinates.Count > 1)? vAxis.GetScreenCoordinatef(vCoordinates[1]).Y : regionRectangle.Bottom);
				vWidth = vLoc1.Y - vLoc2.Y;

				vWidth = System.Math.Abs(vWidth);

				RectangleF vr2 = new RectangleF(vLoc1.X, vLoc1.Y, x2, vWidth + 1);

				FillStyle[] vFillStyles = {m_secondaryYAxis.FirstFillStyle, m_secondaryYAxis.SecondFillStyle};
				FillStyle vFillStyle = null;

				LineStyle vLineStyle = new LineStyle();
				vLineStyle.Color = Color.Transparent;

				int l = 0;

				if(vAxis.AxisScale == AxisScale.Numeric)
				{
					l = (int)System.Math.Floor(vAxis.CoordinateConverter.FromScreenToDouble((int)vLoc1.Y) / vAxis.NumericScale.Step);
				}
				else
				{
					l = (int)(vAxis.CoordinateConverter.FromScreenToDate((int)vLoc1.Y).Ticks / vAxis.DateTimeScale.Step.Ticks);
				}	

				if(vLoc1.Y == regionRectangle.Bottom) l++;

				if(vCoordinates.Count == 0)
				{
					vFillStyle = vFillStyles[System.Math.Abs(l) % 2];
					paintManager.DrawRectangle(vFillStyle, vLineStyle, new RectangleF(vr2.Left, vr2.Top, regionRectangle.Width, vr2.Height), null);
				}else if(vCoordinates.Count == 1)
				{
					l--;

					vFillStyle = vFillStyles[System.Math.Abs(l) % 2];
					PointF p = vAxis.GetScreenCoordinatef(vCoordinates[0]);
					RectangleF r3 = new RectangleF(regionRectangle.Left, regionRectangle.Top, regionRectangle.Width, p.Y - regionRectangle.Top);
					paintManager.DrawRectangle(vFillStyle, vLineStyle, r3, null);
					
					l++;
					vFillStyle = vFillStyles[System.Math.Abs(l) % 2];					
					r3 = new RectangleF(regionRectangle.Left, p.Y, regionRectangle.Width, regionRectangle.Bottom - p.Y);
					paintManager.DrawRectangle(vFillStyle, vLineStyle, r3, null);
				}
				else
				{			
					
					foreach(TickMarker gl in m_secondaryYAxis.GridLines)
					{
						vFillStyle = vFillStyles[System.Math.Abs(l) % 2];
						l++;
						paintManager.DrawRectangle(vFillStyle, vLineStyle, vr2, null);
						p1 = m_secondaryYAxis.GetScreenCoordinatef(gl);
						vr2.Y -= vr2.Bottom - p1.Y;
					}					
				}			
					
				vFillStyle = vFillStyles[System.Math.Abs(l) % 2];
				if(vCoordinates.Count > 1)
				{
					paintManager.DrawRectangle(vFillStyle, vLineStyle, vr2, null);
				}
				
				g.Clip = r;
			}
			

			// Vertical grid lines run up from primary X ticks and down from secondary X ticks, by
			// the primary Y length; horizontal ones run right from primary Y ticks and left from
			// secondary Y ticks, by the primary X length.
			int regionHeight2 = m_primaryYAxis.GetSize();
			if(m_primaryXAxis.DrawMinorGrid)
			{
				foreach(TickMarker gl in m_primaryXAxis.MinorGridLines)
				{
					p1 = m_primaryXAxis.GetScreenCoordinatef(gl);
					p2 = new PointF(p1.X, p1.Y - regionHeight2);
					paintManager.DrawLine(p1, p2, m_primaryXAxis.MinorGridStyle, null);
				}
			}
			if(m_primaryXAxis.DrawMajorGrid)
			{
				foreach(TickMarker gl in m_primaryXAxis.GridLines)
				{
					p1 = m_primaryXAxis.GetScreenCoordinatef(gl);
					p2 = new PointF(p1.X, p1.Y - regionHeight2);
					paintManager.DrawLine(p1, p2, m_primaryXAxis.MajorGridStyle, null);
				}
			}

			if(m_secondaryXAxis.DrawMinorGrid)
			{
				foreach(TickMarker gl in m_secondaryXAxis.MinorGridLines)
				{
					p1 = m_secondaryXAxis.GetScreenCoordinatef(gl);
					p2 = new PointF(p1.X, p1.Y + regionHeight2);
					paintManager.DrawLine(p1, p2, m_secondaryXAxis.MinorGridStyle, null);
				}
			}
			if(m_secondaryXAxis.DrawMajorGrid)
			{
				foreach(TickMarker gl in m_secondaryXAxis.GridLines)
				{
					p1 = m_secondaryXAxis.GetScreenCoordinatef(gl);
					p2 = new PointF(p1.X, p1.Y + regionHeight2);
					paintManager.DrawLine(p1, p2, m_secondaryXAxis.MajorGridStyle, null);
				}
			}
			regionHeight2 = m_primaryXAxis.GetSize();
			if(m_primaryYAxis.DrawMinorGrid)
			{
				foreach(TickMarker gl in m_primaryYAxis.MinorGridLines)
				{
					p1 = m_primaryYAxis.GetScreenCoordinatef(gl);
					p2 = new PointF(p1.X + regionHeight2, p1.Y);
					paintManager.DrawLine(p1, p2, m_primaryYAxis.MinorGridStyle, null);
				}
			}
			if(m_primaryYAxis.DrawMajorGrid)
			{
				foreach(TickMarker gl in m_primaryYAxis.GridLines)
				{
					p1 = m_primaryYAxis.GetScreenCoordinatef(gl);
					p2 = new PointF(p1.X + regionHeight2, p1.Y);
					paintManager.DrawLine(p1, p2, m_primaryYAxis.MajorGridStyle, null);
				}
			}
			if(m_secondaryYAxis.DrawMinorGrid)
			{
				foreach(TickMarker gl in m_secondaryYAxis.MinorGridLines)
				{
					p1 = m_secondaryYAxis.GetScreenCoordinatef(gl);
					p2 = new PointF(p1.X - regionHeight2, p1.Y);
					paintManager.DrawLine(p1, p2, m_primaryYAxis.MinorGridStyle, null);
				}
			}
			if(m_secondaryYAxis.DrawMajorGrid)
			{			
				foreach(TickMarker gl in m_secondaryYAxis.GridLines)
				{
					p1 = m_secondaryYAxis.GetScreenCoordinatef(gl);
					p2 = new PointF(p1.X - regionHeight2, p1.Y);
					paintManager.DrawLine(p1, p2, m_primaryYAxis.MajorGridStyle, null);
				}
			}

			{
				// Up to three reference lines in red at width 1 run across the plot at primary Y
				// values; each is drawn only when its value is above zero, so zero or a negative
				// value means no line.
				LineStyle lineStyle = new LineStyle();
				lineStyle.Color = Color.Red;
				lineStyle.Width = 1;

				PointF a1, a2;
				// The first minor grid line supplies the left X of the reference lines; this needs
				// a positive Y axis length and a minor grid entry at index 0.
				if((m_primaryYAxis.GetSize() > 0) && (m_primaryYAxis.MinorGridLines[0] != null))
				{
					a1 = m_primaryYAxis.GetScreenCoordinatef(m_primaryYAxis.MinorGridLines[0]);
					a2 = new PointF(a1.X + regionHeight2, a1.Y);
					// Values are converted with the primary Y axis's converter, so they are in
					// that axis's units.
					if(HorizontalLineValue1 > 0) paintManager.DrawLine(new PointF(a1.X, m_primaryYAxis.CoordinateConverter.FromDoubleToScreen(HorizontalLineValue1)), new PointF(a2.X, m_primaryYAxis.CoordinateConverter.FromDoubleToScreen(HorizontalLineValue1)), lineStyle, null);
					if(HorizontalLineValue2 > 0) paintManager.DrawLine(new PointF(a1.X, m_primaryYAxis.CoordinateConverter.FromDoubleToScreen(HorizontalLineValue2)), new PointF(a2.X, m_primaryYAxis.CoordinateConverter.FromDoubleToScreen(HorizontalLineValue2)), lineStyle, null);
					if(HorizontalLineValue3 > 0) paintManager.DrawLine(new PointF(a1.X, m_primaryYAxis.CoordinateConverter.FromDoubleToScreen(HorizontalLineValue3)), new PointF(a2.X, m_primaryYAxis.CoordinateConverter.FromDoubleToScreen(HorizontalLineValue3)), lineStyle, null);
				}
			}
		}

		/// <summary>
		/// Places all four axes inside Bounds using AxisMargins widened for visible scroll tools;
		/// each visible tool adds its height to one side. Example: margins of 40 with a visible
		/// primary X scroll tool of height 16 widen that side to 56.
		/// </summary>
		internal void UpdateLayout()
		{
			// Returns early while any axis is missing, which covers calls made before the
			// constructor has created all four.
			if(m_primaryXAxis == null || m_primaryYAxis == null || m_secondaryXAxis == null || m_secondaryYAxis == null) return;
			
			Margins axisMargins = m_axisMargins;
			if(m_primaryXAxis.ScrollTool.IsVisible()) 
				axisMargins.Inflate(0, 0, 0, m_primaryXAxis.ScrollTool.Height);
			if(m_primaryYAxis.ScrollTool.IsVisible()) 
				axisMargins.Inflate(m_primaryYAxis.ScrollTool.Height, 0, 0, 0);
			if(m_secondaryXAxis.ScrollTool.IsVisible())
				axisMargins.Inflate(0, m_secondaryXAxis.ScrollTool.Height, 0, 0);
			if(m_secondaryYAxis.ScrollTool.IsVisible())
				axisMargins.Inflate(0, 0, m_secondaryYAxis.ScrollTool.Height, 0);

			// All four axes get the same bounds and margins; each Axis works out its own position
			// from them.
			m_primaryXAxis.Update(Bounds, axisMargins);
			m_primaryYAxis.Update(Bounds, axisMargins);
			m_secondaryXAxis.Update(Bounds, axisMargins);
			m_secondaryYAxis.Update(Bounds, axisMargins);

			if(m_resetButton != null)
			{
				// The reset button sits 2 units below the primary Y scroll tool, sized to that
				// tool's height and the primary X tool's height, each less 2.
				m_resetButton.SetBounds(new RectangleF(m_primaryYAxis.ScrollTool.Bounds.Left, m_primaryYAxis.ScrollTool.Bounds.Bottom + 2, 
					m_primaryYAxis.ScrollTool.Height - 2, m_primaryXAxis.ScrollTool.Height - 2));
			}
		}

		/// <summary>
		/// Processes the MouseDown event. This event raises when parent control receives MouseDown event.
		/// </summary>
		/// <param name="e"><see cref="System.Windows.Forms.MouseEventArgs"/> object contains event parameters.</param>
		public override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			// Mouse input is handled only when ChartControl.DetectDebugMode() returns false. Left
			// button without Shift goes to every visible axis's scroll tool, to the zoom selection
			// only inside the plot area, and to the reset button; Shift with the left button, or
			// the middle button, starts a pan inside the plot area when panning is active.
			PointF mousePoint = new PointF((float)e.X, (float)e.Y);

			if(!ChartControl.DetectDebugMode())
			{
				if(e.Button == MouseButtons.Left)
				{
					// ModifierKeys must equal Shift exactly; Shift held together with Ctrl or Alt
					// takes the non-Shift branch.
					if(System.Windows.Forms.Control.ModifierKeys != Keys.Shift)
					{
						if(m_primaryXAxis.Visible)
						{
							m_primaryXAxis.ScrollTool.MouseDown(mousePoint);
						}

						if(m_secondaryXAxis.Visible)
						{
							m_secondaryXAxis.ScrollTool.MouseDown(mousePoint);
						}

						if(m_primaryYAxis.Visible)
						{
							m_primaryYAxis.ScrollTool.MouseDown(mousePoint);
						}

						if(m_secondaryYAxis.Visible)
						{
							m_secondaryYAxis.ScrollTool.MouseDown(mousePoint);
						}

						// IsWorkAreaContainsPoint tests the same rectangle that GetPlotArea
						// returns.
						if(m_zoomPanTool.ZoomBySelecting && IsWorkAreaContainsPoint(mousePoint))
						{
							m_zoomPanTool.MouseDown(mousePoint);
						}

						if(m_resetButton.Visible)
						{
							m_resetButton.MouseDown(mousePoint);
						}
					}
					else
					{
						if(m_zoomPanTool.PanActive)
						{
							RectangleF a = this.GetPlotArea();
							if(a.Contains(mousePoint))
							{
								m_zoomPanTool.MiddleButtonDown(mousePoint);
							}
						}
					}
				}
				else if(e.Button == MouseButtons.Middle)
				{
					if(m_zoomPanTool.PanActive)
					{
						if(this.GetPlotArea().Contains(mousePoint))
						{
							m_zoomPanTool.MiddleButtonDown(mousePoint);
						}
					}
				}
			}
		}
		/// <summary>
		/// Processes the MouseMove event. This event raises when parent control receives MoseMove event.
		/// </summary>
		/// <param name="e"><see cref="System.Windows.Forms.MouseEventArgs"/> object contains event parameters.</param>
		public override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			// Moves follow the same split as OnMouseDown. With no button held, hovering over the
			// plot area marks this area selected, which OnMouseWheel requires.
			PointF mousePoint = new PointF((float)e.X, (float)e.Y);

			if(!ChartControl.DetectDebugMode())
			{
				if(e.Button == MouseButtons.Left)
				{
					if(System.Windows.Forms.Control.ModifierKeys != Keys.Shift)
					{
						// The zoom selection is updated before the scroll tools receive the move.
						if(m_zoomPanTool.ZoomBySelecting)
						{
							m_zoomPanTool.MouseMove(mousePoint);
						}

						if(m_primaryXAxis.Visible)
						{
							m_primaryXAxis.ScrollTool.MouseMove(mousePoint);
						}

						if(m_secondaryXAxis.Visible)
						{
							m_secondaryXAxis.ScrollTool.MouseMove(mousePoint);
						}

						if(m_primaryYAxis.Visible)
						{
							m_primaryYAxis.ScrollTool.MouseMove(mousePoint);
						}

						if(m_secondaryYAxis.Visible)
						{
							m_secondaryYAxis.ScrollTool.MouseMove(mousePoint);
						}

						if(m_resetButton.Visible)
						{
							// The highlight state is compared before and after the move, so a
							// repaint happens only on a change and covers only the button's
							// rectangle.
							bool isHighlighted = m_resetButton.GetHighlighted();
							m_resetButton.MouseMove(mousePoint);
						
							RectangleF bounds = m_resetButton.Bounds;
							if(m_resetButton.GetHighlighted() != isHighlighted)
							{
								if(parent != null)
								{
									// The float bounds are truncated to int for the invalidation
									// rectangle.
									parent.Invalidate(new Rectangle((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height));
								}
							}
						}
					}
					else
					{
						if(m_zoomPanTool.PanActive)
						{
							m_zoomPanTool.MiddleButtonMouseMove(mousePoint);
						}
					}
				}
				else if(e.Button == MouseButtons.None)
				{
					if(this.GetPlotArea().Contains(mousePoint))
					{
						SetSelected(true);
					}
				}
				else if(e.Button == MouseButtons.Middle)
				{
					if(m_zoomPanTool.PanActive)
					{
						m_zoomPanTool.MiddleButtonMouseMove(mousePoint);
					}
				}
			}
		}
		/// <summary>
		/// Processes the MouseUp event. This event raises when parent control receives MouseUp event.
		/// </summary>
		/// <param name="e"><see cref="System.Windows.Forms.MouseEventArgs"/> object contains event parameters.</param>
		public override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			PointF mousePoint = new PointF((float)e.X, (float)e.Y);

			if(!ChartControl.DetectDebugMode())
			{
				// A left release goes to every visible scroll tool and to the zoom tool regardless
				// of Shift, then clears the reset button's highlight and pressed states and ends
				// any pan in progress.
				if(e.Button == MouseButtons.Left)
				{
					if(m_primaryXAxis.Visible)
					{
						m_primaryXAxis.ScrollTool.MouseUp(mousePoint);
					}

					if(m_secondaryXAxis.Visible)
					{
						m_secondaryXAxis.ScrollTool.MouseUp(mousePoint);
					}

					if(m_primaryYAxis.Visible)
					{
						m_primaryYAxis.ScrollTool.MouseUp(mousePoint);
					}

					if(m_secondaryYAxis.Visible)
					{
						m_secondaryYAxis.ScrollTool.MouseUp(mousePoint);
					}

					if(m_zoomPanTool.ZoomBySelecting)
					{
						m_zoomPanTool.MouseUp(mousePoint);
					}

					m_resetButton.SetHighlighted(false);
					m_resetButton.SetPressed(false);

					if(m_zoomPanTool.PanActive)
					{
						m_zoomPanTool.MiddleButtonUp(mousePoint);
					}				
				
				}
				else if(e.Button == MouseButtons.Middle)
				{
					if(m_zoomPanTool.PanActive)
					{
						m_zoomPanTool.MiddleButtonUp(mousePoint);
					}
				}
			}
		}
		/// <summary>
		/// Determines whether the specified point is inside of the CartesianChartArea.
		/// </summary>
		/// <param name="point">Specified point</param>
		/// <returns>True if the specified point is inside CartesianChartArea, otherwise false</returns>
		public bool IsWorkAreaContainsPoint(PointF point)
		{
			// Example: secondary X axis at (40, 40), X length 300 and Y length 200 give the
			// rectangle 40 to 340 by 40 to 240; RectangleF.Contains excludes the right and bottom
			// edges.
			RectangleF s = new RectangleF(m_secondaryXAxis.GetLocation(), new SizeF(m_primaryXAxis.GetSize(), m_primaryYAxis.GetSize()));
			if(s.Contains(point)) return true;

			return false;
		}
		/// <summary>
		/// Sets the bounds of the CartesianChartArea and updates the layout of its axes.
		/// </summary>
		/// <param name="newBounds">New bounds.</param>
		protected internal override void SetBounds(System.Drawing.Rectangle newBounds)
		{
			// The base stores the rectangle first so that UpdateLayout reads the new Bounds.
			base.SetBounds(newBounds);
			UpdateLayout();
		}

		internal override bool CanStoreSeries(Series series)
		{
			// Accepts exactly the four series types that RecalculateScales can fit; subclasses
			// also pass, because is matches derived types.
			bool res = false;

			if(series is StockSeries) res = true;
			if(series is LineSeries) res = true;
			if(series is KagiSeries) res = true;
			if(series is TLBSeries) res = true;

			return res;
		}

		/// <summary>
		/// Serializes the object's properties to XML.
		/// </summary>
		/// <param name="tw"><see cref="System.Xml.XmlTextWriter"/> object, the XML text writer.</param>
		/// <param name="propsDictionary">Properties dictionary.</param>
		/// <param name="serializeSelected">If true only selected properties contains in the propsDictionary serializes, otherwise the propsDictionary indicates properties that not serialises.</param>
		/// <param name="culture">Culture information.</param>
		public override void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)
		{
			// propsDictionary maps a class name to property names. With serializeSelected false
			// the list names properties to skip, and a list containing CartesianChartArea skips
			// the whole element; with serializeSelected true the list names properties to write,
			// and containing CartesianChartArea writes everything.
			StringCollection p = new StringCollection();
			bool serializeAllProps = false;

			if (propsDictionary != null)
			{
				p = (StringCollection)propsDictionary["CartesianChartArea"];
			}

			if (!serializeSelected && p != null && p.Contains("CartesianChartArea")) return;

			// Selective mode with a dictionary that has no entry for this class writes nothing at
			// all.
			if (serializeSelected && propsDictionary != null && p == null) return;

			if (serializeSelected && p != null && p.Contains("CartesianChartArea"))
			{
				serializeAllProps = true;
			}

			RectangleConverter rc = new RectangleConverter();

			tw.WriteStartElement(DesignerProperties.ChartArea);
			tw.WriteAttributeString(DesignerProperties.Type, this.GetType().ToString());
			// Each gate writes the property when there is no filter, when everything is selected,
			// when it is named in selective mode, or when it is not excluded in exclusion mode.
			if (propsDictionary == null || p == null || serializeAllProps || (serializeSelected && p.Contains(DesignerProperties.DockStyle) || (!serializeSelected && !p.Contains(DesignerProperties.DockStyle))))
				tw.WriteAttributeString(DesignerProperties.DockStyle, dockStyle.ToString());
			if (propsDictionary == null || p == null || serializeAllProps || (serializeSelected && p.Contains(DesignerProperties.ZOrder) || (!serializeSelected && !p.Contains(DesignerProperties.ZOrder))))
				tw.WriteAttributeString(DesignerProperties.ZOrder, zOrder.ToString());
			if (propsDictionary == null || p == null || serializeAllProps || (serializeSelected && p.Contains(DesignerProperties.MinXAxisSize) || (!serializeSelected && !p.Contains(DesignerProperties.MinXAxisSize))))
				tw.WriteAttributeString(DesignerProperties.MinXAxisSize, minXAxisSize.ToString(culture));
			if (propsDictionary == null || p == null || serializeAllProps || (serializeSelected && p.Contains(DesignerProperties.MinYAxisSize) || (!serializeSelected && !p.Contains(DesignerProperties.MinYAxisSize))))
				tw.WriteAttributeString(DesignerProperties.MinYAxisSize, minYAxisSize.ToString(culture));
			if (propsDictionary == null || p == null || serializeAllProps || (serializeSelected && p.Contains(DesignerProperties.ChartAreaName) || (!serializeSelected && !p.Contains(DesignerProperties.ChartAreaName))))
				tw.WriteAttributeString(DesignerProperties.ChartAreaName, name);

			if (propsDictionary == null || p == null || serializeAllProps || (serializeSelected && p.Contains(DesignerProperties.Bounds) || (!serializeSelected && !p.Contains(DesignerProperties.Bounds))))
				tw.WriteAttributeString(DesignerProperties.Bounds, (string)rc.ConvertTo(null, culture, bounds, typeof(string)));

			//write back plane

			if (propsDictionary == null || p == null || serializeAllProps || (serializeSelected && p.Contains(DesignerProperties.BackplaneStyle) || (!serializeSelected && !p.Contains(DesignerProperties.BackplaneStyle))))
			{
				tw.WriteStartElement(DesignerProperties.BackplaneStyle);
				backplaneStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			string propName = DesignerProperties.TitleBox;

			if(m_titleBox != null)
			{
				if (serializeAllProps || propsDictionary == null || p == null || (serializeSelected && p.Contains(propName) || (!serializeSelected && !p.Contains(propName))))
				{
					// The title box writes its own element; the other parts are wrapped in a named
					// element here.
					m_titleBox.Serialize(tw, propsDictionary, serializeSelected, culture);
				}
			}

			propName = DesignerProperties.AxisMargins;

			if (propsDictionary == null || p == null || serializeAllProps || (serializeSelected && p.Contains(propName) || (!serializeSelected && !p.Contains(propName))))
			{
				tw.WriteStartElement(propName);
				m_axisMargins.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			
			propName = DesignerProperties.InnerBorderStyle;

			if (propsDictionary == null || p == null || serializeAllProps || (serializeSelected && p.Contains(propName) || (!serializeSelected && !p.Contains(propName))))
			{
				tw.WriteStartElement(propName);
				m_innerBorderStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			propName = DesignerProperties.ResetButton;

			if (propsDictionary == null || p == null || serializeAllProps || (serializeSelected && p.Contains(propName) || (!serializeSelected && !p.Contains(propName))))
			{
				tw.WriteStartElement(propName);
				m_resetButton.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			propName = DesignerProperties.ZoomPanTool;

			if (propsDictionary == null || p == null || serializeAllProps || (serializeSelected && p.Contains(propName) || (!serializeSelected && !p.Contains(propName))))
			{
				tw.WriteStartElement(propName);
				m_zoomPanTool.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			propName = DesignerProperties.Series;

			if (propsDictionary == null || p == null || serializeAllProps || (serializeSelected && p.Contains(propName) || (!serializeSelected && !p.Contains(propName))))
			{
				tw.WriteStartElement(propName);
				// Each series writes its own element, and Deserialize recreates it from that
				// element's Type attribute.
				foreach(Series series in this.Series)

				{
					series.Serialize(tw, propsDictionary, serializeSelected, culture);
				}
				tw.WriteEndElement();
			}

			propName = DesignerProperties.GraphicsShapes;

			if(propsDictionary == null || p == null || serializeAllProps || (serializeSelected && p.Contains(propName) || (!serializeSelected && !p.Contains(propName))))
			{
				tw.WriteStartElement(propName);
				foreach(GraphicsShape s in m_graphicsShapes)
				{
					s.Serialize(tw, propsDictionary, serializeSelected, culture);
				}
				tw.WriteEndElement();
			}
			
			propName = DesignerProperties.PrimaryXAxis;

			if (propsDictionary == null || p == null || serializeAllProps || (serializeSelected && p.Contains(propName) || (!serializeSelected && !p.Contains(propName))))
			{
				tw.WriteStartElement(propName);
				m_primaryXAxis.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			propName = DesignerProperties.PrimaryYAxis;

			if (propsDictionary == null || p == null || serializeAllProps || (serializeSelected && p.Contains(propName) || (!serializeSelected && !p.Contains(propName))))
			{
				tw.WriteStartElement(propName);
				m_primaryYAxis.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			propName = DesignerProperties.SecondaryXAxis;

			if (propsDictionary == null || p == null || serializeAllProps || (serializeSelected && p.Contains(propName) || (!serializeSelected && !p.Contains(propName))))
			{
				tw.WriteStartElement(propName);
				m_secondaryXAxis.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			propName = DesignerProperties.SecondaryYAxis;

			if (propsDictionary == null || p == null || serializeAllProps || (serializeSelected && p.Contains(propName) || (!serializeSelected && !p.Contains(propName))))
			{
				tw.WriteStartElement(propName);
				m_secondaryYAxis.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			// Closes the ChartArea element opened at the start; Deserialize reads until this
			// closing tag.
			tw.WriteEndElement();
			
		}

		/// <summary>
		/// Deserializes the object's properties from XML.
		/// </summary>
		/// <param name="tr"><see cref="System.Xml.XmlTextReader"/> object, the XML text reader.</param>
		/// <param name="culture">Culture information.</param>
		public override void Deserialize(XmlTextReader tr, CultureInfo culture)
		{
			// Reads attributes first, then child elements up to the closing ChartArea element.
			// Most parts are read into the existing objects; the title box, series and shapes are
			// created new. UpdateLayout runs at the end so the restored margins and axes are
			// placed.
			RectangleConverter rc = new RectangleConverter();

			// A missing attribute leaves the current value; a present one must parse, or
			// Enum.Parse or int.Parse throws.
			if (tr.GetAttribute(DesignerProperties.DockStyle) != null)
				dockStyle = (DockStyle)Enum.Parse(typeof(DockStyle), tr.GetAttribute(DesignerProperties.DockStyle));

			if (tr.GetAttribute(DesignerProperties.ZOrder) != null)
				zOrder = int.Parse(tr.GetAttribute(DesignerProperties.ZOrder), culture);
			if (tr.GetAttribute(DesignerProperties.MinXAxisSize) != null)
				minXAxisSize = int.Parse(tr.GetAttribute(DesignerProperties.MinXAxisSize), culture);
			if (tr.GetAttribute(DesignerProperties.MinYAxisSize) != null)
				minYAxisSize = int.Parse(tr.GetAttribute(DesignerProperties.MinYAxisSize), culture);
			if (tr.GetAttribute(DesignerProperties.ChartAreaName) != null)
				name = tr.GetAttribute(DesignerProperties.ChartAreaName);

			string bs = tr.GetAttribute(DesignerProperties.Bounds);
			if (bs != null)
				bounds = (Rectangle)rc.ConvertFrom(null, culture, bs);
			// An empty ChartArea element has no children, and this return also skips the final
			// UpdateLayout.
			if (tr.IsEmptyElement)
			{
				return;
			}

			do
			{
				tr.Read();
				if(tr.NodeType == XmlNodeType.Element)
				{
					if (tr.Name == DesignerProperties.BackplaneStyle)
						backplaneStyle.Deserialize(tr, culture);
					else if (tr.Name == DesignerProperties.PrimaryXAxis)
						m_primaryXAxis.Deserialize(tr, culture);
					else if (tr.Name == DesignerProperties.PrimaryYAxis)
						m_primaryYAxis.Deserialize(tr, culture);
					else if (tr.Name == DesignerProperties.SecondaryXAxis)
						m_secondaryXAxis.Deserialize(tr, culture);
					else if (tr.Name == DesignerProperties.SecondaryYAxis)
						m_secondaryYAxis.Deserialize(tr, culture);
					else if (tr.Name == DesignerProperties.AxisMargins)
						m_axisMargins.Deserialize(tr, culture);
					else if (tr.Name == DesignerProperties.InnerBorderStyle)
						m_innerBorderStyle.Deserialize(tr, culture);
					else if (tr.Name == DesignerProperties.ResetButton)
						m_resetButton.Deserialize(tr, culture);
					else if (tr.Name == DesignerProperties.ZoomPanTool)
						m_zoomPanTool.Deserialize(tr, culture);
					else if (tr.Name == DesignerProperties.TitleBox)
					{
						TitleBox t = new TitleBox();
						t.Deserialize(tr, culture);
						// Assigned through the TitleBox property so the new box is linked, named
						// and subscribed.
						TitleBox = t;
					}
					else if(tr.Name == DesignerProperties.Series)
					{
						// continue jumps to the outer loop condition; an empty Series element is
						// not an EndElement, so reading goes on from there.
						if (tr.IsEmptyElement) continue;

						string seriesName = DesignerProperties.Series;

						do
						{
							tr.Read();
							// Empty child elements inside Series are skipped.
							if((tr.NodeType == XmlNodeType.Element) && (!tr.IsEmptyElement))
							{
								// The series class comes from the element's Type attribute; a type
								// that does not resolve, or is not a Series, raises XmlException
								// instead of being created.
								Type seriesType = Type.GetType(tr.GetAttribute(DesignerProperties.Type));
								if(seriesType == null || !typeof(Series).IsAssignableFrom(seriesType))
								{
									throw new XmlException("Unsupported series type.");
								}
								Series s = (Series)Activator.CreateInstance(seriesType);	
								// The series is added before its data is read, so
								// OnSeriesInserted, and any auto scaling, runs on a series that
								// has no points yet.
								Series.Add((Series)s);	
								s.Deserialize(tr, culture);
							}
						}while(!(tr.NodeType == XmlNodeType.EndElement && tr.Name == seriesName));				
					}
					else if(tr.Name == DesignerProperties.GraphicsShapes)
					{
						if (tr.IsEmptyElement) continue;

						string graphicsShape = DesignerProperties.GraphicsShapes;

						do
						{
							tr.Read();
							// Only GraphicsShape elements inside GraphicsShapes are read; other
							// children are passed over.
							if((tr.NodeType == XmlNodeType.Element) && (tr.Name == DesignerProperties.GraphicsShape))
							{
								GraphicsShape s = new GraphicsShape();
								m_graphicsShapes.Add((GraphicsShape)s);	
								s.Deserialize(tr, culture);
							}
						}while(!(tr.NodeType == XmlNodeType.EndElement && tr.Name == graphicsShape));
					}
				}
			}while(!(tr.NodeType == XmlNodeType.EndElement && tr.Name == DesignerProperties.ChartArea));
		
			// Re-lays out the axes after the margins and axes have been read.
			UpdateLayout();
		}

		/// <summary>
		/// Outside the two master-slave arrangements the button is allowed. Within them it is
		/// refused once either primary axis has a Scroll reference. Needs a parent, which is why
		/// the validator is attached only when one exists.
		/// </summary>
		internal bool IsResetButtonAllowed()
		{
			if((parent.ArrangementMode != ArrangementMode.MasterSlaveHorizontal) && (parent.ArrangementMode != ArrangementMode.MasterSlaveVertical))
			{
				return true;
			}
			if( ((m_primaryXAxis != null) && (m_primaryXAxis.Scroll != null)) || ((m_primaryYAxis != null) && (m_primaryYAxis.Scroll != null)) )
			{
				return false;//it is already synchronized
			}
			return true;
		}
		#endregion
        
		#region private methods
		private void OnResetButtonClicked()
		{
			// The current ranges are pushed first so that UndoZoomPan can return to the view from
			// before the reset.
			SaveDefaultZoomStates();

			this.m_primaryXAxis.ScrollTool.Reset();
			this.m_primaryYAxis.ScrollTool.Reset();
			this.m_secondaryXAxis.ScrollTool.Reset();
			this.m_secondaryYAxis.ScrollTool.Reset();
		}

		/// <summary>
		/// These relays turn changes in child objects into this area's own PropertyChanged
		/// notification.
		/// </summary>
		private void OnAxisPropertyChanged(object sender, System.EventArgs e)
		{
			OnPropertyChanged();
		}
		private void OnLineStylePropertyChanged(object sender, System.EventArgs e)
		{
			OnPropertyChanged();
		}
		/// <summary>
		/// Each inserted shape is subscribed. Removal unsubscribes with a new delegate, which works
		/// because delegates to the same method on the same target compare equal.
		/// </summary>
		private void OnGraphicsShapesItemInserted(int index, GraphicsShape item)
		{
			item.PropertyChanged+=new EventHandler(OnGraphicsShapesItemPropertyChanged);
		}
		private void OnGraphicsShapesItemRemoved(int index, GraphicsShape item)
		{
			item.PropertyChanged-=new EventHandler(OnGraphicsShapesItemPropertyChanged);
		}

		private void OnGraphicsShapesItemPropertyChanged(object sender, System.EventArgs e)
		{
			OnPropertyChanged();
		}

		private void OnTitleBoxPropertyChanged(object sender, System.EventArgs e)
		{
			OnPropertyChanged();
		}

		private void OnSeriesInserted(int index, Series item)
		{
			// Steps are recomputed before auto scaling, so both reflect the collection after the
			// insert.
			UpdateScaleSteps();
			if (this.autoScaleMode)
			{
				this.SetScaleToDefault();
			}
		}
		private void OnSeriesRemoved(int index, Series item)
		{
			// Recomputing from scratch lets a removed series stop holding a minimum step down.
			UpdateScaleSteps();
			if (this.autoScaleMode)
			{
				this.SetScaleToDefault();
			}
		}

		/// <summary>
		/// Processes the MouseWheel event. This event raises when parent control receives MouseWheel event.
		/// </summary>
		/// <param name="e"></param>
		public override void OnMouseWheel(System.Windows.Forms.MouseEventArgs e)
		{
			// Wheel zoom needs the area to be selected (set by hovering in OnMouseMove) and
			// ZoomByWheel to be enabled; e.Delta is passed through unchanged.
			if(base.IsSelected() && m_zoomPanTool.ZoomByWheel)
			{
				m_zoomPanTool.MouseWheel(e.Delta);
			}
		}

		/// <summary>
		/// Clearing recomputes the steps and repaints, but unlike insert and remove it does not
		/// refit the axes.
		/// </summary>
		private void OnSeriesCleared()
		{
			UpdateScaleSteps();
			if(parent != null) parent.Invalidate(parent.ClientRectangle);
		}
		#endregion
		
	}
}
