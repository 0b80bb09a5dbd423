/*
 * Models a chart annotation: text drawn inside a shaped outline (an oval, rectangular, cut-corner
 * or rounded callout, or a block arrow) whose pointer reaches toward a pivot point. Each setter
 * that affects the shape checks its value, updates the shared fields and calls GenerateAnnotation.
 * GenerateAnnotation rebuilds the backplane, arrow and annotation GraphicsPaths and the text
 * rectangle from those fields. Draw later paints only the annotation path and the text. Setters
 * then raise PropertyChanged, and in debug mode the style objects forward their own change events
 * to it. Serialize and Deserialize round-trip the state as XML attributes plus nested style
 * elements, and Deserialize ends by regenerating the paths.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
using System.ComponentModel;
using EvneRen.Common;
using EvneRen.Serialization;
using System.Globalization;

namespace EvneRen.Controls
{
	/// <summary>
	/// Contains properties of built-in annoattion.
	/// </summary>
	[ToolboxBitmap(typeof(Annotation), "Annotation.png"), ToolboxItem(false)]
	public class Annotation : System.ComponentModel.Component, IChartDrawable, ChartElement, IXmlSerializable
	{
		#region Constructors

		/// <summary>
		/// Builds the shared default styles once for the type from their init strings; instance
		/// constructors copy from these templates rather than using them directly.
		/// </summary>
		static Annotation()
		{
            defaultTextStyle = new TextStyle("<InitString><item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='White'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='BorderStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='Font' Value='Arial; 10pt;style=Bold'></item><item Name='Orientation' Value='0'></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item><item Name='DrawBorder' Value='False'></item></InitString>");
            defaultBorderStyle = new LineStyle("<InitString><item Name='Color' Value='114,129,148'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>");
            defaultFillStyle = new FillStyle("<InitString><item Name='BeginColor' Value='Black'></item><item Name='EndColor' Value='White'></item><item Name='GradientStyle' Value='DiagonalUp'></item><item Name='BlendFocus' Value='0'></item><item Name='BackColor' Value='Black'></item><item Name='ForeColor' Value='White'></item><item Name='HatchStyle' Value='LargeGrid'></item><item Name='ImagePosition' Value='Tile'></item><item Name='FillType' Value='Color'></item></InitString>");

            defaultShadowStyle = new ShadowStyle("<InitString><item Name='ShadowType' Value='None'></item><item Name='Scale' Value='100'></item><item Name='Offset' Value='2,2'></item><item Name='Color' Value='White'></item></InitString>");

            defaultMargins = TextValueConverters.ConvertToMargins("5;5;5;5");

        }

		/// <summary>
		/// Creates an instance of the Annotation.
		/// </summary>
		public Annotation()
		{
			annotationType = AnnotationType.OvalCallout;
			text = "Annotation";
			// Clone is called rather than assigning the static default, so the instance holds its
			// own style object and not the shared template that the next constructor call also
			// copies from.
			textStyle = (TextStyle)defaultTextStyle.Clone();
			borderStyle = (LineStyle)defaultBorderStyle.Clone();
			shadowStyle = (ShadowStyle)defaultShadowStyle.Clone();
			fillStyle = (FillStyle)defaultFillStyle.Clone();

			visible = true;
			location = new Point (100, 100);

			// Shape parameters start inside the ranges their setters enforce: ArrowPercent 1–99,
			// CutEdgePercent 1–50 and RoundPercent 1–25.
			arrowPercent = 30;
			widthPercent = 20;
			heightPercent = 50;
			cutEdgePercent = 10;
			roundPercent = 10;

			// All three paths must exist before GenerateAnnotation runs, because it begins by
			// calling Reset on each of them.
			backplane = new GraphicsPath ();
			arrow = new GraphicsPath ();
			annotation = new GraphicsPath ();
			location = new Point (100, 100);
			size = new Size(250, 50);
			// bounds duplicates location and size; the Location, Size and Bounds setters each keep
			// the three in step.
			bounds = new Rectangle(location, size);
			pivot = new Point (350,200);
			fillStyle.SetGeometry(new Rectangle(location, size));
			margins = new Margins(10, 10, 10, 10);
			// With the 250×50 box at 100,100 and margins of 10, the text area is 110,110 sized
			// 230×30; GenerateAnnotation recomputes it with the same formula.
			textBounds = new RectangleF(bounds.Left + margins.LeftMargin, bounds.Top + margins.TopMargin, bounds.Width - margins.LeftMargin - margins.RightMargin, bounds.Height - margins.TopMargin - margins.BottomMargin);

			// Builds the default oval callout. The pivot at 350,200 lies below the box, which
			// spans y 100–150, so the oval gets a pointer.
			GenerateAnnotation ();

			// Style change events are forwarded to PropertyChanged only when
			// ChartControl.DetectDebugMode returns true; otherwise edits made inside a style
			// object raise nothing on the annotation.
			if (ChartControl.DetectDebugMode())
			{
				this.textStyle.PropertyChanged  += new EventHandler(tStyle_PropertyChanged);

				this.borderStyle.PropertyChanged  += new EventHandler(lStyle_PropertyChanged);
				
				this.fillStyle.PropertyChanged  += new EventHandler(fStyle_PropertyChanged);
			}
		}

		#endregion

		#region Properties

		[DefaultValue(AnnotationType.OvalCallout), Description("Indicated the type of annotation."), Category("Annotation shape")]
		public AnnotationType AnnotationType	
		{
			get
			{
				return this.annotationType;
			}
			set
			{
				// An equal value returns early, so no regeneration or event fires; the setters
				// below follow the same pattern.
				if (this.annotationType == value)
					return;
				this.annotationType = value;
				// The path is rebuilt before the event is raised, so handlers that redraw already
				// see the new shape.
				GenerateAnnotation();
				OnPropertyChanged();
			}
		}

		[Description("Indicated the text displayed in annotation."), Category("Text")]
		public string Text	
		{
			get
			{
				return this.text;
			}
			set
			{
				// Text changes only the string drawn into textBounds, so no path needs
				// regenerating.
				if (this.text == value)
					return;
				this.text = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Indicates style of a text.
		/// </summary>
		[DefaultValue(typeof(TextStyleConverter), "<InitString><item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='White'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='BorderStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='Font' Value='Arial; 10pt;style=Bold'></item><item Name='Orientation' Value='0'></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item><item Name='DrawBorder' Value='False'></item></InitString>"),
		Description("Indicated the style of the text displayed in the control."), Category("Appearance")]
		public TextStyle TextStyle
		{
			get
			{
				return this.textStyle;
			}
			set
			{
				if (textStyle == value)
					return;
				// The handler is detached from the outgoing style before the replacement. Removing
				// with a freshly created delegate works because delegates compare equal by target
				// and method.
				if (textStyle != null && ChartControl.DetectDebugMode())
					this.textStyle.PropertyChanged -= new EventHandler(tStyle_PropertyChanged);
				this.textStyle = value;
				OnPropertyChanged();
				if (textStyle != null && ChartControl.DetectDebugMode())
					this.textStyle.PropertyChanged += new EventHandler(tStyle_PropertyChanged);
			}
		}
		
		/// <summary>
		/// Gets or sets style of a border.
		/// </summary>
		[DefaultValue(typeof(DefaultLineStyle), "<InitString><item Name='Color' Value='114,129,148'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>"),
		Description("Indicated the border style for the control."), Category("Appearance")]
		public LineStyle BorderStyle
		{
			get
			{
				return this.borderStyle;
			}
			set
			{
				if (borderStyle == value)
					return;
				if (borderStyle != null && ChartControl.DetectDebugMode())
					this.borderStyle.PropertyChanged -= new EventHandler(lStyle_PropertyChanged);
				this.borderStyle = value;
				OnPropertyChanged();
				if (borderStyle != null && ChartControl.DetectDebugMode())
					this.borderStyle.PropertyChanged += new EventHandler(lStyle_PropertyChanged);
			}
		}

		/// <summary>
		/// Indicates an additional margines for a text.
		/// </summary>
		[DefaultValue(typeof(Margins), "5;5;5;5"),
		Description("Indicated the structure to set additional margins for a text."), Category("Text")]
		public Margins Margins
		{
			get
			{
				return this.margins;
			}
			set
			{
				if (margins == value)
					return;
				// A negative value on any side rejects the whole value without an event. The
				// non-short-circuit | evaluates all four tests, which has no side effects here.
				if ((value.LeftMargin < 0 | value.RightMargin < 0 | value.TopMargin < 0 | value.BottomMargin < 0))
					return;
				// A margin set that leaves no positive text width or height is refused. For
				// example, on a 250-wide box, left 120 plus right 130 leaves 0 and is rejected.
				if (( bounds.Width - value.LeftMargin - value.RightMargin <= 0 ) || (bounds.Height - value.TopMargin - value.BottomMargin <= 0))
					return;
				this.margins = value;
				// Unlike the shape setters, this recomputes textBounds directly instead of calling
				// GenerateAnnotation, so the outline paths are left unchanged.
				textBounds = new RectangleF(bounds.Left + margins.LeftMargin, bounds.Top + margins.TopMargin, bounds.Width - margins.LeftMargin - margins.RightMargin, bounds.Height - margins.TopMargin - margins.BottomMargin);
				if (this.annotationType == AnnotationType.Arrow)
				{
					if (this.arrowOrintation == ArrowOrientationType.Bottom || this.arrowOrintation == ArrowOrientationType.Top)
					{
						// Vertical block arrows turn the text to 270 degrees and swap the text
						// box. With bounds 100,100 250×50 and margins of 10, the origin becomes
						// 110,140 (lower left of the inset box), with width 30 and height 230.
						// FindArrowEndPointsArrow applies the same layout.
						this.textStyle.Orientation = 270;
						textBounds.Location = new PointF(bounds.Location.X + margins.TopMargin, bounds.Bottom - margins.LeftMargin);
						textBounds.Height = bounds.Width - margins.TopMargin - margins.BottomMargin;
						textBounds.Width = bounds.Height - margins.LeftMargin - margins.RightMargin;
					}
				}
				OnPropertyChanged();
			}
		}
		
		/// <summary>
		/// Indicates style of background fill.
		/// </summary>
		[DefaultValue(typeof(DefaultFillStyle), "<InitString><item Name='BeginColor' Value='127,175,239'></item><item Name='EndColor' Value='211,226,249'></item><item Name='GradientStyle' Value='Horizontal'></item><item Name='BlendFocus' Value='0'></item><item Name='BackColor' Value='Black'></item><item Name='ForeColor' Value='LightGray'></item><item Name='HatchStyle' Value='LargeGrid'></item><item Name='ImagePosition' Value='Tile'></item><item Name='FillType' Value='Gradient'></item></InitString>"),
		Description("Indicated the style of background fill for the control."), Category("Appearance")]
		public FillStyle FillStyle
		{
			get
			{
				return this.fillStyle;
			}
			set
			{
				if (fillStyle == value)
					return;
				if (fillStyle != null && ChartControl.DetectDebugMode())
					this.fillStyle.PropertyChanged -= new EventHandler(fStyle_PropertyChanged);
				this.fillStyle = value;
				OnPropertyChanged();
				if (fillStyle != null && ChartControl.DetectDebugMode())
					this.fillStyle.PropertyChanged += new EventHandler(fStyle_PropertyChanged);
			}
		}

		/// <summary>
		/// Gets or sets a ShadowStyle of the control.
		/// </summary>
		[DefaultValue(typeof(ShadowStyleConverter), "<InitString><item Name='ShadowType' Value='None'></item><item Name='Scale' Value='100'></item><item Name='Offset' Value='2,2'></item><item Name='Color' Value='White'></item></InitString>"),
		Category("Appearance"), Description("Indicated the shadow style for the control.")]
		public ShadowStyle ShadowStyle
		{
			get
			{
				return this.shadowStyle;
			}
			set
			{
				if (shadowStyle == value)
					return;
				if (shadowStyle != null && ChartControl.DetectDebugMode())
					this.shadowStyle.PropertyChanged -= new EventHandler(sStyle_PropertyChanged);
				this.shadowStyle = value;
				OnPropertyChanged();
				if (shadowStyle != null && ChartControl.DetectDebugMode())
					this.shadowStyle.PropertyChanged += new EventHandler(sStyle_PropertyChanged);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the annotation should be displayed.
		/// </summary>
		[DefaultValue(true), Category("Layout"),
		Description("Determines whether the control is visible or hidden.")]
		public bool Visible
		{
			get
			{
				return this.visible;
			}
			set
			{
				if (this.visible == value)
					return;
				this.visible = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Indicates the location of an annotation.
		/// </summary>
		[Category("Layout"),
		Description("The position of left-top corner of the control with respect to its container."),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Point Location
		{
			get
			{
				return this.location;
			}
			set
			{
				// Moving keeps the size, so only bounds.Location is updated before the paths are
				// rebuilt at the new place; textBounds follows through GenerateAnnotation.
				if (location == value)
					return;
				this.location = value;
				bounds.Location = location;
				GenerateAnnotation();
				OnPropertyChanged();
			}
		}

		[Category("Layout"),
		Description("The size of control in pixels."),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Size Size
		{
			get
			{
				return this.size;
			}
			set
			{
				if (this.size == value)
					return;
				// A size must leave more than 10 pixels of text area on each axis. With margins of
				// 10, width 31 is accepted and width 30 is ignored.
				if (value.Width <= 10 + margins.LeftMargin + margins.RightMargin || value.Height <= 10 + margins.TopMargin + margins.BottomMargin)
					return;
				this.size = value;
				bounds.Size = value;
				GenerateAnnotation();
				OnPropertyChanged();
			}
		}
		
		/// <summary>
		/// Indicates the point that an arrow attached to an annotation points at.
		/// </summary>
		[Description("Indicated the point where an arrow that is connected to annotation should point out."), Category("Annotation shape")]
		public Point Pivot
		{
			get
			{
				return this.pivot;
			}
			set
			{
				if (this.pivot == value)
					return;
				this.pivot = value;
				GenerateAnnotation();
				OnPropertyChanged();
			}
		}
		
		/// <summary>
		/// Indicates the width of the fundamental side of an arrow relatively the length of an annotation side 
		/// in where it's attached to.
		/// </summary>
		[DefaultValue(30d), Category("Annotation shape"),
		Description("Indicated the width of arrow's foundation relatively to the length of an annotation's side (in per cent) when AnnotationType is not set to Arrow.")]
        public double ArrowPercent
		{
			get
			{
				return this.arrowPercent;
			}
			set
			{
				if (arrowPercent == value)
					return;
				// Values outside 1–99 are ignored without an event. The value is the pointer's
				// base width as a percent of the side it leaves through, so 30 on a 50-high side
				// gives a 15-pixel base.
				if (value > 99 || value < 1)
					return;
				this.arrowPercent = value;
				GenerateAnnotation();
				OnPropertyChanged();
			}
		}
		
		/// <summary>
		/// Detemines the width of an arrow in proportion to an annotation width.
		/// Used when AnnotationType set to Arrow.
		/// </summary>
		[DefaultValue(20f),
		Description("Indicated the part of annotation's width that is occupied by arrow (in per cent) when AnnotationType is set to Arrow."), Category("Annotation shape")]
		public float WidthPercent
		{
			get
			{
				return this.widthPercent;
			}
			set
			{
				if (widthPercent == value)
					return;
				// No range is checked here; the value scales the arrow head in
				// FindArrowEndPointsArrow directly.
				this.widthPercent = value;
				GenerateAnnotation();
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Detemines the height of an arrow in proportion to an annotation height.
		/// Used when AnnotationType set to Arrow.
		/// </summary>
		[DefaultValue(50f),
		Description("Indicated the part of annotation's height that is occupied by arrow (in per cent) when AnnotationType is set to Arrow."), Category("Annotation shape")]
		public float HeightPercent
		{
			get
			{
				return this.heightPercent;
			}
			set
			{
				if (heightPercent == value)
					return;
				// No range is checked. Right and Left arrows use it for how far the head juts
				// above and below the body; Top and Bottom arrows use it for the head's length.
				// Both are measured as a percent of body height.
				this.heightPercent = value;
				GenerateAnnotation();
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the arrow orientation.
		/// </summary>
		[DefaultValue(ArrowOrientationType.Right),
		Description("Indicated the arrow orientation when AnnotationType is set to Arrow."), Category("Annotation shape")]
		public ArrowOrientationType ArrowOrientation
		{
			get
			{
				return this.arrowOrintation;
			}
			set
			{
				if (this.arrowOrintation == value)
					return;
				// The orientation picks the corner order and head direction in
				// FindArrowEndPointsArrow, and the rotated text layout for Top and Bottom. Other
				// annotation types ignore it.
				this.arrowOrintation = value;
				GenerateAnnotation();
                OnPropertyChanged();
			}
		}
		
		/// <summary>
		/// Gets or sets size of a cut angle relatively the smallest side of an annotation
		/// Used when AnnotationType set to CutEdge.
		/// </summary>
		[DefaultValue(10), 
		Description("Indicated the part of the least side of annotation that is occupied by a cut angle (in per cent)."), Category("Annotation shape")]
		public int CutEdgePercent
		{
			get
			{
				return this.cutEdgePercent;
			}
			set
			{
				if (cutEdgePercent == value)
					return;
				// Limited to 1–50 percent. FindIntersectionsRound also reads this value to narrow
				// the side a pointer may use, so the pointer base stays off the cut corners.
				if (value > 50 || value < 1)
					return;
				this.cutEdgePercent = value;
				GenerateAnnotation();
                OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets size of tangents of a round angle passed by the smallest side of an annotation.
		/// Used when AnnotationType set to RoundRect.
		/// </summary>
		[DefaultValue(10),
		Description("Indicated the part of a length (in per cent) of the least annotation's side that is occupied by a rounded corner."), Category("Annotation shape")]
		public int RoundPercent
		{
			get
			{
				return this.roundPercent;
			}
			set
			{
				if (roundPercent == value)
					return;
				// Limited to 1–25 percent. As with CutEdgePercent, FindIntersectionsRound shrinks
				// the usable side by this percent so the pointer avoids the rounded corners.
				if (value > 25 || value < 1)
					return;
				this.roundPercent = value;
				GenerateAnnotation();
                OnPropertyChanged();
			}
		}

		/// <summary>
		/// Returns the chart control.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ChartControl Parent
		{
			get
			{
				return this.parent;
			}
			set
			{
				// Assigned by the owner. Within this class it is read only by ZOrder, to reach the
				// paint manager.
				this.parent = value;
			}
		}

        [DefaultValue(0), Category("Layout"), Description("Indicated the Z-order for the annotation.")]
        public int ZOrder
        {
            get
            {
                return this.zOrder;
            }
            set
            {
                // ZOrder does not skip equal values and does not raise PropertyChanged. It asks
                // the owning chart's paint manager to invalidate its front buffer, and does
                // nothing more when no parent is set.
                this.zOrder = value;
                if (parent != null)
                    parent.GetLayoutManager().GetPaintManager().InvalidateFrontbuffer();
            }
        }

		#endregion

		#region Methods

		/// <summary>
		/// Raises the PropertyChanged event.
		/// </summary>
		protected void OnPropertyChanged()
		{
			// The delegate field is null while no handler is attached, so the test avoids a
			// NullReferenceException.
			if(this.propertyChanged != null)
				this.propertyChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Generates annotation element, attached to a shape
		/// </summary>
		private void GenerateAnnotation()
		{
			// The three paths are emptied first because every case below only appends to them; the
			// CutEdge and RoundRect cases replace backplane with a new path instead.
			annotation.Reset();
			backplane.Reset();
			arrow.Reset();
            // Text orientation and textBounds are reset to the unrotated layout for every shape;
            // only the Top and Bottom arrow branches rotate them again inside
            // FindArrowEndPointsArrow.
            textStyle.Orientation = 0;
			textBounds = new RectangleF(bounds.Left + margins.LeftMargin, bounds.Top + margins.TopMargin, bounds.Width - margins.LeftMargin - margins.RightMargin, bounds.Height - margins.TopMargin - margins.BottomMargin);

			// Built from location and size, which the setters keep equal to bounds.
			Rectangle annotationBounds = new Rectangle(location, size);
			PointF[] arrowEnds;
			float[] vector;
			BackplaneStyle backplaneStyle;
			byte[] fillPathPoints;
			
			// Each case leaves its result either in annotation as a single merged outline, or in
			// backplane plus an optional arrow, which are combined after the switch.
			switch (annotationType)
			{
				case AnnotationType.RectangularCallout:
					// A pivot inside the box needs no pointer. Contains excludes the right and
					// bottom edges, so a pivot lying on them reaches FindArrowEndPointsRectC,
					// which then returns its (-1,-1) marker for both bases.
					if(annotationBounds.Contains(pivot) == false)
					{
						arrowEnds = FindArrowEndPointsRectC(annotationBounds, arrowPercent, pivot);
						// Equal first and last arrow ends mean FindIntersectionsRectC returned its
						// (-1,-1) marker for both bases, so no pointer is drawn.
						if (arrowEnds[0].X == arrowEnds[2].X && arrowEnds[0].Y == arrowEnds[2].Y)
							backplane.AddRectangle(annotationBounds);	
						else
						{
							backplane.AddRectangle(annotationBounds);	
							// IntersectGraphicsPath splices base, pivot and base into the
							// rectangle's corner list to form one closed outline. AddLines keeps
							// only the points, so every segment becomes a straight line.
							annotation.AddLines(IntersectGraphicsPath(backplane, out fillPathPoints, arrowEnds));	
							annotation.CloseFigure();				
						}
					}
					else
						backplane.AddRectangle(annotationBounds);	
					break;
				
				case AnnotationType.OvalCallout:
                    // Example: for box 100,100 250×50 and pivot 350,200, the pivot is outside. The
                    // ellipse is therefore drawn as an arc that leaves a gap between the pointer's
                    // two bases.
                    if (annotationBounds.Contains(pivot))
						backplane.AddEllipse(annotationBounds);				
					else
					{
						// GetEllipseSweepAngle shifts arrowEnds to the ellipse centre and back in
						// place, so the same array is in screen coordinates again when it is added
						// as the pointer lines.
						arrowEnds = FindArrowEndPointsOvalC(annotationBounds, arrowPercent, pivot);
						vector = GetEllipseSweepAngle(annotationBounds, arrowEnds);
						backplane.AddArc(annotationBounds, vector[0], vector[1]);
						arrow.AddLines(arrowEnds);
					}
					break;
				
				case AnnotationType.CutEdgeCallout:
					// Four equal Edge corners sized by cutEdgePercent; CreatePath supplies a new
					// backplane path built from them.
					backplaneStyle = new BackplaneStyle();
					backplaneStyle.LeftTopCorner = new Corner(cutEdgePercent, CornerStyle.Edge);
					backplaneStyle.RightTopCorner = new Corner(cutEdgePercent, CornerStyle.Edge);
					backplaneStyle.RightBottomCorner = new Corner(cutEdgePercent, CornerStyle.Edge);
					backplaneStyle.LeftBottomCorner = new Corner(cutEdgePercent, CornerStyle.Edge);
					backplane = backplaneStyle.CreatePath(annotationBounds);

					// No Contains test comes first here. A pivot inside yields
					// FindIntersectionsRound's (-1,-1) marker for both bases, and the comparison
					// below then keeps the plain outline.
					arrowEnds = FindArrowEndPointsRound(backplane.PathPoints, arrowPercent, pivot);
					if (arrowEnds[0].X != arrowEnds[2].X || arrowEnds[0].Y != arrowEnds[2].Y)
					{
						annotation.AddLines(IntersectGraphicsPath(backplane, out fillPathPoints, arrowEnds));	
						annotation.CloseFigure();				
						// Once the merged outline is in annotation, backplane is emptied; only
						// annotation is drawn.
						backplane.Reset();
					}
					break;

				case AnnotationType.RoundRectCallout:
					backplaneStyle = new BackplaneStyle();
					backplaneStyle.LeftTopCorner = new Corner(roundPercent, CornerStyle.Round);
					backplaneStyle.RightTopCorner = new Corner(roundPercent, CornerStyle.Round);
					backplaneStyle.RightBottomCorner = new Corner(roundPercent, CornerStyle.Round);
					backplaneStyle.LeftBottomCorner = new Corner(roundPercent, CornerStyle.Round);
					backplane = backplaneStyle.CreatePath(annotationBounds);

					arrowEnds = FindArrowEndPointsRound(backplane.PathPoints, arrowPercent, pivot);
					if (arrowEnds[0].X != arrowEnds[2].X || arrowEnds[0].Y != arrowEnds[2].Y)
					{
						annotation.Dispose();
						// Here the point types from IntersectGraphicsPath are passed along with
						// the points, so the curves of the rounded corners stay curves while the
						// inserted pointer points are lines. The old path is disposed because a
						// new object replaces it.
						annotation = new GraphicsPath(IntersectGraphicsPath(backplane, out fillPathPoints, arrowEnds), fillPathPoints);
						annotation.CloseFigure();
						backplane.Reset();
					}
					break;

				case AnnotationType.Arrow:
					// The block arrow needs no body path: its seven outline points form one closed
					// polygon in annotation, and backplane stays empty.
					arrowEnds = FindArrowEndPointsArrow(annotationBounds, pivot);
					annotation.AddLines(arrowEnds);
					annotation.CloseFigure();
					break;
			}

			// Shapes that produced no merged outline fall back to the body path plus any pointer
			// lines as separate, unconnected figures, which Draw fills together in winding mode.
			if (annotation.PointCount == 0)
			{
				annotation.AddPath(backplane, false);
				if (arrow.PointCount != 0)
					annotation.AddPath(arrow, false);
			}
		}

		/// <summary>
		/// Finds the arrow ends of the arrow for Oval Callout.
		/// </summary>
		/// <param name="backplane">An annotation to find the arrow ends for.</param>
		/// <param name="arrowPercent">A width of the arrows arend.</param>
		/// <param name="pivot">A point where the arrow ends of the arrow should direct.</param>
		/// <returns>The arrow ends of an arrow attached to the specified annotation.</returns>
		private PointF[] FindArrowEndPointsOvalC(RectangleF backplane, double arrowPercent, PointF pivot)
		{
			// These are the ellipse's semi-axes, unlike FindIntersectionsOvalC, which works with
			// the full width and height.
			float width;
			float height = 0;
			width = backplane.Width/2;
			height = backplane.Height/2;
			PointF center = new PointF(backplane.X + backplane.Width/2, backplane.Y + backplane.Height/2);
			
			// move source to the beginning of the coords
			float Xsh = center.X;
			float Ysh = center.Y;
			// All geometry below is relative to the ellipse centre, which becomes 0,0, so the
			// ellipse is x²/w² + y²/h² = 1 with w and h the semi-axes.
			center.X -= Xsh; center.Y -= Ysh;
			pivot.X -= Xsh; pivot.Y -= Ysh;

			float d = 0;
			float Dd = d;
			float Ddd = d;
			PointF[] arrowEnds = new PointF[3];
			// Returns two base points on the centre line across the pointer direction, offset by
			// half the pointer width. For a 50-high ellipse at ArrowPercent 30 with a sideways
			// pivot, they are 0,±7.5.
			PointF[] ellipseInters = FindIntersectionsOvalC(backplane,arrowPercent, center, pivot);

			float B = 0;
			float kt = 0;
			float D = 0;
			float ys = 0;
			float xs = 0;
			// For each base point, the line from it to the pivot is intersected with the ellipse,
			// and the crossing on the pivot's side becomes one pointer end.
			for(int i = 0; i < 2; i++)
			{
				xs = ellipseInters[i].X;
				// Y is negated so that slopes are measured with an upward y axis; the results are
				// negated back after solving.
				ys = -1f * ellipseInters[i].Y;
				if (pivot.X - xs != 0) 
				{
					// Slope kt and intercept B of the line through the base and the pivot, in the
					// form y = kt·x + B.
					kt = (-pivot.Y - ys) / (pivot.X - xs);
					B = ys - ((xs * (-pivot.Y - ys)) / (pivot.X - xs));

					// Substituting the line into the ellipse gives (h² + w²kt²)x² + 2w²ktB·x +
					// w²(B² − h²) = 0; D is the discriminant of that quadratic.
					D = (float)Math.Pow(((2f * width * width * kt * B)), 2) - (4f * width * width * ((height * height) + (width * width * kt * kt)) * ((B * B) - (height * height)));

					// D below zero would mean the line misses the ellipse. While the percent stays
					// below 100, each base point lies inside the ellipse, so the line crosses it
					// twice.
					if (D < 0) 
						throw new Exception("Discriminant = " + D + ";\nWas entered an invalid radius.");

					// The two roots: xs/ys and Dd/Ddd hold the two crossings, with y converted
					// back to the downward screen axis.
					xs = ((-2f * width * width * kt * B) - (float)Math.Sqrt(D))/(2f * ((height * height) + (width * width * kt * kt)));
					Dd = ((-2f * width * width * kt * B) + (float)Math.Sqrt(D))/(2f * ((height * height) + (width * width * kt * kt)));
					ys = -(kt * xs + B);
					Ddd = -(kt * Dd + B);
				}
				else
				{
					// A vertical line has no slope, so the pivot is shifted back to screen
					// coordinates and the whole computation is retried with a pointer 2 percent
					// narrower. That moves the base points off the pivot's x.
					pivot.X += Xsh;
					pivot.Y += Ysh;
					arrowEnds = FindArrowEndPointsOvalC(backplane, arrowPercent - 2, pivot);
					return arrowEnds;
				}
				// The crossing nearer the pivot is kept: a pivot to the left takes the smaller x,
				// and one above takes the smaller y. Pass 0 fills index 0 and pass 1 fills index
				// 2, leaving index 1 for the pivot.
				if (IsOrientedHorizontally(center, pivot))
				{
					if (pivot.X < center.X)
					{
						if(xs < Dd)
							if (i > 0)
								arrowEnds[i+1] = new PointF(xs, ys);
							else 
								arrowEnds[i] = new PointF(xs, ys);
						else
							if (i > 0)
								arrowEnds[i+1] = new PointF(Dd, Ddd);
							else 
								arrowEnds[i] = new PointF(Dd, Ddd);
					}
					else
					{
						if(xs > Dd)
							if (i > 0)
								arrowEnds[i+1] = new PointF(xs, ys);
							else 
								arrowEnds[i] = new PointF(xs, ys);
						else
							if (i > 0)
								arrowEnds[i+1] = new PointF(Dd, Ddd);
							else 
								arrowEnds[i] = new PointF(Dd, Ddd);
					}
				}
				else
				{
					if (pivot.Y < center.Y)
					{
						if ( ys < Ddd)
							if (i > 0)
								arrowEnds[i+1] = new PointF(xs, ys);
							else 
								arrowEnds[i] = new PointF(xs, ys);
						else
							if (i > 0)
								arrowEnds[i+1] = new PointF(Dd, Ddd);
							else 
								arrowEnds[i] = new PointF(Dd, Ddd);
					}
					else
					{
						if ( ys > Ddd)
							if (i > 0)
								arrowEnds[i+1] = new PointF(xs, ys);
							else 
								arrowEnds[i] = new PointF(xs, ys);
						else
							if (i > 0)
								arrowEnds[i+1] = new PointF(Dd, Ddd);
							else 
								arrowEnds[i] = new PointF(Dd, Ddd);
					}
				}

			}

			// Shifts back to screen coordinates. The result is base, pivot, base, which AddLines
			// draws as the pointer.
			pivot.X += Xsh;
			pivot.Y += Ysh;
            arrowEnds[1] = pivot;
            arrowEnds[0].X += Xsh;
            arrowEnds[0].Y += Ysh;
			arrowEnds[2].X += Xsh;
			arrowEnds[2].Y += Ysh;

			return arrowEnds;
		}

		/// <summary>
		/// Finds the arrow ends of the arrow for Rectangular Callout annotation.
		/// </summary>
		/// <param name="backplane">An annotation to find the arrow ends for.</param>
		/// <param name="arrowPercent">A width of the arrows arend.</param>
		/// <param name="pivot">A point where the arrow ends of the arrow should direct.</param>
		/// <returns>The arrow ends of an arrow attached to the specified annotation.</returns>
		private PointF[] FindArrowEndPointsRectC(RectangleF backplane, double arrowPercent, PointF pivot)
		{
			// Centre of the box, which FindIntersectionsRectC uses to decide which side the
			// pointer leaves from.
			PointF center = new PointF(backplane.X + backplane.Width/2, backplane.Y + backplane.Height/2);
	
			PointF[] arrowBases = new PointF[3];
			PointF[] ellipseInters = FindIntersectionsRectC(backplane,arrowPercent, center, pivot);

			// Ordered base, pivot, base so that IntersectGraphicsPath can splice all three after a
			// border vertex.
			arrowBases[0] = ellipseInters[0];	
			arrowBases[1] = pivot;	
			arrowBases[2] = ellipseInters[1];	

			return arrowBases;
		}

		/// <summary>
		/// Finds the arrow ends of the arrow for Cutted Edge and RoundRect annotations.
		/// </summary>
		/// <param name="borderPoints">Points of an annotation to find the arrow ends for.</param>
		/// <param name="arrowPercent">A width of the arrows arend.</param>
		/// <param name="pivot">A point where the arrow ends of the arrow should direct.</param>
		/// <returns>The arrow ends of an arrow attached to the specified annotation.</returns>
		private PointF[] FindArrowEndPointsRound(PointF[] borderPoints, double arrowPercent, PointF pivot)
		{
			PointF[] arrowEnds = new PointF[3];
			RectangleF backplane;
			
			// The box is recovered from the outline points: every point is used for cut corners,
			// but only whole-number coordinates for rounded ones.
			if (annotationType == AnnotationType.CutEdgeCallout)
			{
				backplane = FindBordersRect(borderPoints);
			}
			else
			{
				backplane = FindBordersRoundRect(borderPoints);
			}

			PointF center = new PointF(backplane.X + backplane.Width/2, backplane.Y + backplane.Height/2);
			
			
			// Same ordering as the rectangular callout; the first and last entries are both
			// (-1,-1) when the pivot lies beyond no side.
			PointF[] ellipseInters = FindIntersectionsRound(backplane,arrowPercent, center, pivot);

			arrowEnds[0] = ellipseInters[0];	
			arrowEnds[1] = pivot;	
			arrowEnds[2] = ellipseInters[1];	

			return arrowEnds;
		}

		/// <summary>
		/// Finds the arrow ends of the arrow for Arrow annotation.
		/// </summary>
		/// <param name="backplane">An annotation to find the arrow ends for.</param>
		/// <param name="pivot">A point where the arrow ends of the arrow should direct.</param>
		/// <returns>The arrow ends of an arrow attached to the specified annotation.</returns>
		private PointF[] FindArrowEndPointsArrow (RectangleF backplane, PointF pivot)
		{
			// Seven outline points in drawing order: the body's four corners starting at the head
			// end, then one head overhang, the tip, and the opposite overhang.
			PointF[] arrowEnds = new PointF[7];
			if ( arrowOrintation == ArrowOrientationType.Right)
			{
				arrowEnds[0].X = backplane.Right;
				arrowEnds[0].Y = backplane.Top;
				arrowEnds[1].X = backplane.Left;
				arrowEnds[1].Y = backplane.Top;
				arrowEnds[2].X = backplane.Left;
				arrowEnds[2].Y = backplane.Bottom;
				arrowEnds[3].X = backplane.Right;
				arrowEnds[3].Y = backplane.Bottom;
				// Right-pointing example with body 100,100 250×50, WidthPercent 20 and
				// HeightPercent 50: overhang 350,175, tip 400,125, overhang 350,75.
				arrowEnds[4].X = arrowEnds[3].X;
				arrowEnds[4].Y = arrowEnds[3].Y + backplane.Height*heightPercent / 100;
				arrowEnds[5].X = arrowEnds[0].X + backplane.Width*widthPercent / 100;
				arrowEnds[5].Y = arrowEnds[0].Y + backplane.Height / 2;
				arrowEnds[6].X = arrowEnds[0].X;
				arrowEnds[6].Y = backplane.Top - backplane.Height*heightPercent / 100;
			}
			if (arrowOrintation == ArrowOrientationType.Left)
			{
				arrowEnds[0].X = backplane.Left;
				arrowEnds[0].Y = backplane.Top;
				arrowEnds[1].X = backplane.Right;
				arrowEnds[1].Y = backplane.Top;
				arrowEnds[2].X = backplane.Right;
				arrowEnds[2].Y = backplane.Bottom;
				arrowEnds[3].X = backplane.Left;
				arrowEnds[3].Y = backplane.Bottom;
				arrowEnds[4].X = arrowEnds[3].X;
				arrowEnds[4].Y = arrowEnds[3].Y + backplane.Height*heightPercent / 100;
				arrowEnds[5].X = arrowEnds[0].X - backplane.Width*widthPercent / 100;
				arrowEnds[5].Y = arrowEnds[0].Y + backplane.Height / 2;
				arrowEnds[6].X = arrowEnds[0].X;
				arrowEnds[6].Y = backplane.Top - backplane.Height*heightPercent / 100;
			}
			// The downward arrow's head hangs below the bottom edge. With the same body, the
			// points after the corners are 400,150, then 225,175, then 50,150.
			if (arrowOrintation == ArrowOrientationType.Bottom)
			{
				arrowEnds[0].X = backplane.Left;
				arrowEnds[0].Y = backplane.Bottom;
				arrowEnds[1].X = backplane.Left;
				arrowEnds[1].Y = backplane.Top;
				arrowEnds[2].X = backplane.Right;
				arrowEnds[2].Y = backplane.Top;
				arrowEnds[3].X = backplane.Right;
				arrowEnds[3].Y = backplane.Bottom;
				arrowEnds[4].X = arrowEnds[3].X + backplane.Width*widthPercent / 100;
				arrowEnds[4].Y = arrowEnds[3].Y;
				arrowEnds[5].X = arrowEnds[0].X + backplane.Width / 2;
				arrowEnds[5].Y = arrowEnds[3].Y + backplane.Height*heightPercent / 100;
				arrowEnds[6].X = arrowEnds[0].X - backplane.Width*widthPercent / 100;
				arrowEnds[6].Y = arrowEnds[0].Y;

				// Vertical arrows set the rotated text layout here, after GenerateAnnotation has
				// reset it, so the rotation holds until the next regeneration.
				textStyle.Orientation = 270;
				textBounds.Location = new PointF(bounds.Location.X + margins.TopMargin, bounds.Bottom - margins.LeftMargin);
				textBounds.Height = bounds.Width - margins.TopMargin - margins.BottomMargin;
				textBounds.Width = bounds.Height - margins.LeftMargin - margins.RightMargin;
			}
			// Mirrors the downward case: the head sits above the top edge, with its tip at the top
			// centre raised by HeightPercent of the height.
			if (arrowOrintation == ArrowOrientationType.Top)
			{
				arrowEnds[0].X = backplane.Right;
				arrowEnds[0].Y = backplane.Top;
				arrowEnds[1].X = backplane.Right;
				arrowEnds[1].Y = backplane.Bottom;
				arrowEnds[2].X = backplane.Left;
				arrowEnds[2].Y = backplane.Bottom;
				arrowEnds[3].X = backplane.Left;
				arrowEnds[3].Y = backplane.Top;
				arrowEnds[4].X = arrowEnds[3].X - backplane.Width*widthPercent / 100;
				arrowEnds[4].Y = arrowEnds[3].Y;
				arrowEnds[5].X = arrowEnds[0].X - backplane.Width / 2;
				arrowEnds[5].Y = arrowEnds[3].Y - backplane.Height*heightPercent / 100;
				arrowEnds[6].X = arrowEnds[0].X + backplane.Width*widthPercent / 100;
				arrowEnds[6].Y = arrowEnds[0].Y;
				
				textStyle.Orientation = 270;
				textBounds.Location = new PointF(bounds.Location.X + margins.TopMargin, bounds.Bottom - margins.LeftMargin);
				textBounds.Height = bounds.Width - margins.TopMargin - margins.BottomMargin;
				textBounds.Width = bounds.Height - margins.LeftMargin - margins.RightMargin;
			}

			return arrowEnds;
		}

		/// <summary>
		/// Finds points of intersection of an ellipse and a ray, 
		/// defined by two points, with the ellipse middle in a begining of the ray.
		/// Used to generate Oval callout annotation.
		/// </summary>
		/// <param name="backplane">An annotation to find an intersections points for.</param>
		/// <param name="arrowPercent">A width of the arrows arend.</param>
		/// <param name="center">A center of the specified annotation.</param>
		/// <param name="pivot">A point where the arrow ends of the arrow should direct.</param>
		/// <returns>An intesections of an arrow attached to the specified annotation.</returns>
		private PointF[] FindIntersectionsOvalC(RectangleF backplane, double arrowPercent, PointF center, PointF pivot)
		{
			int width;
			int height = 0;
			// Full width and height, truncated to whole pixels; half the pointer width is the
			// percent of a full side, divided by 2.
			width = (int)backplane.Width;
			height = (int)backplane.Height;
			PointF[] arrowBases = new PointF[2];
			float ds = 0;
			// For a sideways pointer, the bases sit above and below the centre; height 50 at
			// ArrowPercent 30 gives ds 7.5.
			if (IsOrientedHorizontally(center, pivot))
			{
				ds = height * (float)arrowPercent / 100 / 2;
				arrowBases[0] = new PointF(center.X, center.Y + ds);
				arrowBases[1] = new PointF(center.X, center.Y - ds);
			}
			else
			{
				// For an upward or downward pointer, the bases sit left and right of the centre; a
				// width of 250 at 30 percent gives ds 37.5.
				ds = width * (float)arrowPercent / 100 / 2;
				arrowBases[0] = new PointF(center.X - ds, center.Y);
				arrowBases[1] = new PointF(center.X + ds, center.Y);
			}
			return arrowBases;
		}

		/// <summary>
		/// Finds points of intersection of an ellipse and a ray, 
		/// defined by two points, with the ellipse middle in a begining of the ray.
		/// Used to generate CutEdge and RoundRect annotations.
		/// </summary>
		/// <param name="backplane">An annotation to find an intersections points for.</param>
		/// <param name="arrowPercent">A width of the arrows arend.</param>
		/// <param name="center">A center of the specified annotation.</param>
		/// <param name="pivot">A point where the arrow ends of the arrow should direct.</param>
		/// <returns>An intesections of an arrow attached to the specified annotation.</returns>
		private PointF[] FindIntersectionsRound(RectangleF backplane, double arrowPercent, PointF center, PointF pivot)
		{
			float width;
			float height = 0;
			PointF[] arrowBases = new PointF[2];
			float ds = 0;
			bool flagIntersection = false;
			// Tries first the side facing the pivot's main direction, then the other axis if the
			// pivot is not beyond that side. count records the switch, so a second failure ends
			// the loop with the marker.
			bool flag = IsOrientedHorizontally(center, pivot);
			int count = 0;
			int reqular_size = 0;
			// The corner percent shrinks the side the pointer may use, keeping its base off the
			// cut or rounded corners.
			if (annotationType == AnnotationType.CutEdgeCallout)
				reqular_size = cutEdgePercent;
			else
				reqular_size = roundPercent;
			while(flagIntersection == false)
			{
				if (flag)
				{
					// The usable height is the full height minus twice the corner size, taken from
					// the shorter side at 0.1 below the percent. For 250×50 with RoundPercent 10
					// this is 50 − 9.9 = 40.1, and ArrowPercent 30 then gives ds of about 6.0.
					width = backplane.Width;
					if (backplane.Height <= backplane.Width)
						height = backplane.Height - 2 * (backplane.Height * (reqular_size - 0.1f)) / 100;
					else
						height = backplane.Height - 2 * (backplane.Width * (reqular_size - 0.1f)) / 100;
					ds = height * (float)arrowPercent / 100 / 2;
					if (center.X < pivot.X)
					{
						// The pivot must lie past the right edge for the pointer to leave through
						// it; otherwise the vertical test below runs.
						if (backplane.X + width < pivot.X)
						{
							arrowBases[0] = new PointF(backplane.X + width, center.Y - ds);
							arrowBases[1] = new PointF(backplane.X + width, center.Y + ds);
							flagIntersection = true;
						}
						else if (count > 0)
						{
							// A second failed attempt means the pivot is beyond neither side;
							// (-1,-1) for both bases tells the caller to draw no pointer.
							arrowBases[0] = new PointF(-1, -1);
							arrowBases[1] = new PointF(-1, -1);
							flagIntersection = true;
						}
					}
					else if (backplane.X > pivot.X)
					{
						arrowBases[0] = new PointF(backplane.X, center.Y - ds);
						arrowBases[1] = new PointF(backplane.X, center.Y + ds);
						flagIntersection = true;
					}
					else if (count > 0)
					{
						arrowBases[0] = new PointF(-1, -1);
						arrowBases[1] = new PointF(-1, -1);
						flagIntersection = true;
					}
				}
				// Reached on the first pass for pivots above or below, and after a failed sideways
				// test. For 250×50 with RoundPercent 10, the usable width is 240.1, so ds is about
				// 36.0.
				if (flagIntersection == false)
				{
					height = backplane.Height;
					if (backplane.Height <= backplane.Width)
						width = backplane.Width - 2 * (backplane.Height * (reqular_size - 0.1f)) / 100;
					else
						width = backplane.Width - 2 * (backplane.Width * (reqular_size - 0.1f)) / 100;
					ds = width*(float)arrowPercent/100/2;
					if (center.Y < pivot.Y)
					{
						if (backplane.Y + height < pivot.Y)
						{
							arrowBases[0] = new PointF(center.X - ds, backplane.Y + height);
							arrowBases[1] = new PointF(center.X + ds, backplane.Y + height);
							flagIntersection = true;
						}
						else
						{
							// Switches to the sideways test. The loop then ends on its next pass,
							// because once count is above 0 every sideways branch sets
							// flagIntersection.
							flag = true;
							count++;
						}
					}
					else
						if(backplane.Y > pivot.Y)
					{
						arrowBases[0] = new PointF(center.X - ds, backplane.Y);
						arrowBases[1] = new PointF(center.X + ds, backplane.Y);
						flagIntersection = true;
					}
					else
					{
						flag = true;
						count++;
					}
				}
			}
			return arrowBases;
		}

		/// <summary>
		/// Finds points of intersection of an ellipse and a ray, 
		/// defined by two points, with the ellipse middle in a begining of the ray.
		/// Used to generate Reactangular callout annotation.
		/// </summary>
		/// <param name="backplane">An annotation to find an intersections points for.</param>
		/// <param name="arrowPercent">A width of the arrows arend.</param>
		/// <param name="center">A center of the specified annotation.</param>
		/// <param name="pivot">A point where the arrow ends of the arrow should direct.</param>
		/// <returns>An intesections of an arrow attached to the specified annotation.</returns>
		private PointF[] FindIntersectionsRectC(RectangleF backplane, double arrowPercent, PointF center, PointF pivot)
		{
			int width;
			int height = 0;
			width = (int)backplane.Width;
			height = (int)backplane.Height;
			PointF[] arrowBases = new PointF[2];
			float ds = 0;
			bool flagIntersection = false;
			bool flag = IsOrientedHorizontally(center, pivot);
			int count = 0;
			// Trace for box 100,100 250×50 and pivot 350,200. The sideways test fails because 350
			// is not beyond the right edge at 350. The bottom test then succeeds with ds 37.5,
			// giving bases 187.5,150 and 262.5,150.
			while(flagIntersection == false)
			{
				if (flag)
				{
					// Uses the full height, unlike FindIntersectionsRound, which shortens it for
					// the corners.
					ds = height * (float)arrowPercent / 100 / 2;
					if (center.X < pivot.X)
					{
						if (backplane.X + width < pivot.X)
						{
							arrowBases[0] = new PointF(backplane.X + width, center.Y - ds);
							arrowBases[1] = new PointF(backplane.X + width, center.Y + ds);
							flagIntersection = true;
						}
						else if (count > 0)
						{
							arrowBases[0] = new PointF(-1, -1);
							arrowBases[1] = new PointF(-1, -1);
							flagIntersection = true;
						}
					}
					else if (backplane.X > pivot.X)
					{
						arrowBases[0] = new PointF(backplane.X, center.Y - ds);
						arrowBases[1] = new PointF(backplane.X, center.Y + ds);
						flagIntersection = true;
					}
					else if (count > 0)
					{
						arrowBases[0] = new PointF(-1, -1);
						arrowBases[1] = new PointF(-1, -1);
						flagIntersection = true;
					}
				}
				if (flagIntersection == false)
				{
					ds = width*(float)arrowPercent/100/2;
					if (center.Y < pivot.Y)
					{
						if (backplane.Y + height < pivot.Y)
						{
							arrowBases[0] = new PointF(center.X - ds, backplane.Y + height);
							arrowBases[1] = new PointF(center.X + ds, backplane.Y + height);
							flagIntersection = true;
						}
						else
						{
							// Same switch as in FindIntersectionsRound: the following sideways
							// pass always ends the loop.
							flag = true;
							count++;
						}
					}
					else
						if (backplane.Y > pivot.Y)
					{
						arrowBases[0] = new PointF(center.X - ds, backplane.Y);
						arrowBases[1] = new PointF(center.X + ds, backplane.Y);
						flagIntersection = true;
					}
					else
					{
						flag = true;
						count++;
					}
				}
			}
			return arrowBases;
		}

		/// <summary>
		/// Determines orientation of the ray, defined by 2 points:
		/// true if the ray is directed along the horizontal axis,
		/// false if the ray is directed along vertical axis.
		/// </summary>
		/// <param name="a">The ray beginning.</param>
		/// <param name="b">The ray end.</param>
		/// <returns>true or false.</returns>
		private bool IsOrientedHorizontally(PointF a, PointF b)
		{
			// The slope is taken with y negated so it reads on an upward axis. A vertical ray
			// divides by zero, giving an infinite slope that Atan turns into 90 degrees, so it
			// counts as vertical. When a equals b, the slope is NaN, both comparisons fail, and
			// true is returned.
			float k = -(b.Y - a.Y) / (b.X - a.X);
			double agl = Math.Atan((double)k) * 180 / Math.PI;
			// Exactly ±45 degrees counts as vertical. For example, centre 225,125 and pivot
			// 350,200 give slope −0.6, about −31 degrees, so the ray is horizontal.
			if (agl >= 45 || agl <= -45)
				return false;
			else
				return true;
		}

		/// <summary>
		/// Computes Sweep and Start angle of an ellipse starting from angle = 0, 
		/// depending on the arrow ends, starting from a center of an ellipse.
		/// </summary>
		/// <param name="backplane">An ellipse to draw sweep and start arc of.</param>
		/// <param name="arrowBases">Points to use to compute arc of ellipse.</param>
		/// <returns>The start angle and the sweep angle.</returns>
		private float[] GetEllipseSweepAngle(Rectangle backplane, PointF[] arrowBases)
		{
			// Angles are taken around the ellipse centre. Atan2 on screen coordinates, where y
			// points down, measures clockwise, which matches the angle convention of
			// GraphicsPath.AddArc.
			PointF center = new PointF(backplane.X + backplane.Width / 2.0f, backplane.Y + backplane.Height / 2.0f);
			float rx = center.X;
			float ry = center.Y;
			// The caller's array is shifted in place and restored before returning, because
			// GenerateAnnotation adds the same points as pointer lines afterwards.
			arrowBases[0].X -= rx;
			arrowBases[0].Y -= ry;
			arrowBases[1].X -= rx;
			arrowBases[1].Y -= ry;
			arrowBases[2].X -= rx;
			arrowBases[2].Y -= ry;
			center.X -= rx;
			center.Y -= ry;
			
			float[] vector = new float[2];
			// The branch chooses which base the arc starts at, depending on whether the pivot lies
			// above, below, right or left of the centre.
			if (IsOrientedHorizontally(center, arrowBases[1]) == false)
				if (arrowBases[1].Y < center.Y)
				{
					vector[0] = (float)(Math.Atan2((double)arrowBases[2].Y, (double)arrowBases[2].X) * 180 / Math.PI);
					vector[1] = 360 - (float)Math.Abs((float)(Math.Atan2((double)arrowBases[0].Y, (double)arrowBases[0].X) * 180 / Math.PI) - vector[0]);
				}
				else
				{
					vector[0] = (float)(Math.Atan2((double)arrowBases[0].Y, (double)arrowBases[0].X) * 180 / Math.PI);
					vector[1] = 360 - (float)Math.Abs((float)(Math.Atan2((double)arrowBases[2].Y, (double)arrowBases[2].X) * 180 / Math.PI) - vector[0]);
				}
			else
				if (arrowBases[1].X > center.X)
			{
				vector[0] = (float)(Math.Atan2((double)arrowBases[0].Y, (double)arrowBases[0].X) * 180 / Math.PI);
				vector[1] = 360 - (float)Math.Abs((float)(Math.Atan2((double)arrowBases[2].Y, (double)arrowBases[2].X) * 180 / Math.PI) - vector[0]);
			}
			else
			{
				vector[0] = (float)(Math.Atan2((double)arrowBases[2].Y, (double)arrowBases[2].X) * 180 / Math.PI);
				vector[1] = Math.Abs((float)(Math.Atan2((double)arrowBases[0].Y, (double)arrowBases[0].X) * 180 / Math.PI) - vector[0]);
			}

			// Forces the long way round: a computed sweep of 20 becomes 340, so the arc covers
			// everything except the gap at the pointer.
			if (vector[1] < 180)
				vector[1] = 360 - vector[1];
			
			
			
			arrowBases[0].X += rx;
			arrowBases[0].Y += ry;
			arrowBases[1].X += rx;
			arrowBases[1].Y += ry;
			arrowBases[2].X += rx;
			arrowBases[2].Y += ry;
			return vector;
		}
		
		/// <summary>
		/// Intersect an arrow with an annotation.
		/// </summary>
		/// <param name="graphicsPath">An annotation to intersect an arrow with.</param>
		/// <param name="pathPoints">Points of an annotation that are out of arrow.</param>
		/// <param name="arrowBases">Points of an arrow base.</param>
		/// <returns>Points of an annotation and an arrow base.</returns>
		private PointF[] IntersectGraphicsPath(GraphicsPath graphicsPath, out byte[] pathPoints, PointF[] arrowBases)
		{
			// Works on a copy of the border points; the path passed in is not modified here.
			PointF[] borderPoints = new PointF[graphicsPath.PointCount];
			graphicsPath.PathPoints.CopyTo(borderPoints, 0);

			int count = 0;
			// A closing point equal to the first is dropped, so the pointer is spliced among
			// distinct vertices only.
			if (borderPoints[0].X == borderPoints[borderPoints.Length - 1].X && borderPoints[0].Y == borderPoints[borderPoints.Length - 1].Y)
				count = borderPoints.Length - 1;
			else
				count = borderPoints.Length;

			// Room for every border vertex plus the three pointer points; pathPoints receives the
			// matching point types.
			PointF[] xybord = new PointF[count + arrowBases.Length];
			pathPoints = new byte[count + arrowBases.Length];

			bool flag = true;
			int i;
			// Type 1 is the GDI+ line point type, so the inserted pointer segments are straight.
			byte val = 1;
			try
			{
				// First looks for a vertex with a whole-number x lying on the bases' y. Upward and
				// downward pointers produce this, because their bases sit on the top or bottom
				// edge.
				for (i = 0; i < count; i++)
				{
					if ((borderPoints[i].Y == arrowBases[0].Y) && ((borderPoints[i].X - (int)borderPoints[i].X) == 0))
					{
						flag = false;
						break;
					}
				}
				if (flag == false)
				{
					for (int j = 0; j <= i; j++)
					{
						xybord[j] = borderPoints[j];
						pathPoints[j] = graphicsPath.PathTypes[j];
					}
					// Insertion order follows the path's direction along that edge. Example:
					// corners 100,100 350,100 350,150 100,150 with bases 187.5,150 and 262.5,150
					// match at 350,150. The next vertex lies to the left, so 262.5,150, the pivot,
					// then 187.5,150 are inserted before 100,150.
					if (borderPoints[i].X < borderPoints[(i + 1) % count].X)
					{
						xybord[i + 1] = arrowBases[0];
						xybord[i + 2] = arrowBases[1];
						xybord[i + 3] = arrowBases[2];
					}
					else
					{
						xybord[i + 1] = arrowBases[2];
						xybord[i + 2] = arrowBases[1];
						xybord[i + 3] = arrowBases[0];
					}
					pathPoints[i + 1] = val;
					pathPoints[i + 2] = val;
					pathPoints[i + 3] = val;
					// The remaining vertices shift three places to make room for the pointer.
					for (int j = i + 1; j < count; j++)
					{
						xybord[j + 3] = borderPoints[j];
						pathPoints[j + 3] = graphicsPath.PathTypes[j];
					}
				}
				else
				{
					// For sideways pointers, searches from the second vertex for one that has the
					// bases' x (the left or right edge) and a whole-number y.
					i = 1;
					for (; i < count; i++)
					{
						if ((borderPoints[i].X == arrowBases[0].X) && ((borderPoints[i].Y - (int)borderPoints[i].Y) == 0))
							break;
					}

					for (int j = 0; j <= i; j++)
					{
						xybord[j] = borderPoints[j];
						pathPoints[j] = graphicsPath.PathTypes[j];
					}
					if (i == count && borderPoints[i].Y < borderPoints[i + 1].Y)
					{
						xybord[i + 1] = arrowBases[0];
						xybord[i + 2] = arrowBases[1];
						xybord[i + 3] = arrowBases[2];
					}
					else
					{
						xybord[i + 1] = arrowBases[2];
						xybord[i + 2] = arrowBases[1];
						xybord[i + 3] = arrowBases[0];
					}
					pathPoints[i + 1] = val;
					pathPoints[i + 2] = val;
					pathPoints[i + 3] = val;
					for (int j = i + 1; j < count; j++)
					{
						xybord[j + 3] = borderPoints[j];
						pathPoints[j + 3] = graphicsPath.PathTypes[j];
					}
				}
			}
			catch(Exception)
			{
				
			}
			return xybord;
		}

		/// <summary>
		/// Finds borders of the smallest rectangle that can contain all the points in the "borderPoints" array.
		/// </summary>
		/// <param name="borderPoints">The points to be bounded.</param>
		/// <returns>The borders.</returns>
		private RectangleF FindBordersRect(PointF[] borderPoints)
		{
			int count;
			// A plain bounding box over every outline point, seeded with the first point.
			float topLeftCorX = borderPoints[0].X;
			float topLeftCorY = borderPoints[0].Y;
			float rightBottCorX = borderPoints[0].X;
			float rightBottCorY = borderPoints[0].Y;
			for (count = 0; count < borderPoints.Length; count++)
			{
				if (topLeftCorX > borderPoints[count].X)
					topLeftCorX = borderPoints[count].X;

				if (topLeftCorY > borderPoints[count].Y)
					topLeftCorY = borderPoints[count].Y;

				if (rightBottCorX < borderPoints[count].X)
					rightBottCorX = borderPoints[count].X;

				if (rightBottCorY < borderPoints[count].Y)
					rightBottCorY = borderPoints[count].Y;
			}
			RectangleF o = new RectangleF(topLeftCorX, topLeftCorY, rightBottCorX - topLeftCorX, rightBottCorY - topLeftCorY);
			return o;
		}

		/// <summary>
		/// Finds borders of the smallest rectangle that can contain all the points in the "borderPoints" array. 
		/// </summary>
		/// <param name="borderPoints">The points to be bounded.</param>
		/// <returns>The borders.</returns>
		private RectangleF FindBordersRoundRect(PointF[] borderPoints)
		{
			int count;
			// The seeds start far outside normal coordinates so the first qualifying point
			// replaces them.
			float topLeftCorX = +100000;
			float topLeftCorY = +100000;
			float rightBottCorX = -100000;
			float rightBottCorY = -100000;
			for (count = 0; count < borderPoints.Length; count++)
			{
				// Only coordinates without a fractional part are counted; any coordinate with a
				// fraction is skipped.
				if (topLeftCorX > borderPoints[count].X && borderPoints[count].X - (int)borderPoints[count].X == 0.0)
					topLeftCorX = borderPoints[count].X;

				if (topLeftCorY > borderPoints[count].Y && borderPoints[count].Y - (int)borderPoints[count].Y == 0.0)
					topLeftCorY = borderPoints[count].Y;

				if (rightBottCorX < borderPoints[count].X && borderPoints[count].X - (int)borderPoints[count].X == 0.0)
					rightBottCorX = borderPoints[count].X;

				if (rightBottCorY < borderPoints[count].Y && borderPoints[count].Y - (int)borderPoints[count].Y == 0.0)
					rightBottCorY = borderPoints[count].Y;
			}
			RectangleF o = new RectangleF(topLeftCorX, topLeftCorY, rightBottCorX - topLeftCorX, rightBottCorY - topLeftCorY);
			return o;
		}

		/// <summary>
		/// Draws an annotation element using the specified paint manager.
		/// </summary>
		/// <param name="paintManager">Paint manager to draw an Annotation element with.</param>
		public virtual void Draw(PaintManager paintManager)
		{
			// A null paint manager means nothing is drawn.
			if (paintManager == null) 
				return;
			if (this.Visible)
			{
				// Winding fill makes overlapping figures, such as the oval arc and its pointer
				// lines, fill as one area instead of leaving the overlap hollow.
				annotation.FillMode = FillMode.Winding;
				paintManager.DrawPath(fillStyle, borderStyle, annotation, shadowStyle);
				StringFormat strForm = new StringFormat();
				strForm.Alignment = StringAlignment.Center;
				strForm.LineAlignment = StringAlignment.Center;
				// Only vertical block arrows draw turned text; every other case applies
				// orientation 0, matching the layout GenerateAnnotation left in textBounds.
				if (annotationType == AnnotationType.Arrow)
				{
					if (arrowOrintation == ArrowOrientationType.Bottom || arrowOrintation == ArrowOrientationType.Top)
						textStyle.ApplyOrientation(270);
				}
				else
				{
					textStyle.ApplyOrientation(0);
				}
				// Text is centred on both axes inside textBounds, which already excludes the
				// margins.
				paintManager.DrawTextRectangle(textStyle, this.text, textBounds, strForm);
				strForm.Dispose();
			}
		}

		/// <summary>
		/// Gets or sets bounds of the Annotation element.
		/// </summary>
		[Category("Layout"),
		Description("Indicated the bounds of annotation.")]
		public virtual Rectangle Bounds
		{
			get
			{
				return this.bounds;
			}
			set
			{
				if (this.bounds == value)
					return;
				// Bounds must leave more than 10 pixels of text area on each axis, the same test
				// the Size setter applies.
				if ((value.Height - margins.TopMargin - margins.BottomMargin - 10 <= 0) ||
					(value.Width - margins.LeftMargin - margins.RightMargin - 10 <= 0))
					return;
				this.bounds = value;
				// The fields are assigned directly, so the Location and Size setters do not each
				// regenerate the paths and raise their own events.
				location = value.Location;
				size = value.Size;
				textBounds = new RectangleF(bounds.Left + margins.LeftMargin, bounds.Top + margins.TopMargin, bounds.Width - margins.LeftMargin - margins.RightMargin, bounds.Height - margins.TopMargin - margins.BottomMargin);
				GenerateAnnotation();
				OnPropertyChanged();
			}
		}
		
		/// <summary>
		/// Processes the mouse move event for the annotation element
		/// </summary>
		/// <param name="e">The mouse event</param>
		public virtual void OnMouseMove(MouseEventArgs e)
		{	
		}

		/// <summary>
		/// Processes the mouse up event for the annotation element
		/// </summary>
		/// <param name="e">The mouse event</param>
		public virtual void OnMouseUp (MouseEventArgs e)
		{		
		}

		/// <summary>
		/// Processes the mouse down event for the annotation element
		/// </summary>
		/// <param name="e">The mouse event</param>
		public virtual void OnMouseDown(MouseEventArgs e)
		{
		}

		/// <summary>
		/// Processes the mouse over event for the annotation element
		/// </summary>
		public virtual void OnMouseOver()
		{
		}

		/// <summary>
		/// Processes the MouseWheel event for the annotation element
		/// </summary>
		/// <param name="e">The mouse event</param>
		public void OnMouseWheel(MouseEventArgs e)
		{
		}

		/// <summary>
		/// Occurs when any of the options, that described the appearance of an object, changes.
		/// </summary>
		public event EventHandler PropertyChanged
		{
			// Synchronized locks the instance while a handler is added or removed.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.propertyChanged += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.propertyChanged -= value;
			}
		}

		/// <summary>
		/// Each style handler simply re-raises PropertyChanged from the annotation.
		/// </summary>
		private void tStyle_PropertyChanged(object sender, EventArgs e)
		{
			OnPropertyChanged();
		}

		private void lStyle_PropertyChanged(object sender, EventArgs e)
		{	
			OnPropertyChanged();
		}

		private void fStyle_PropertyChanged(object sender, EventArgs e)
		{	
			OnPropertyChanged();
		}
		private void sStyle_PropertyChanged(object sender, EventArgs e)
		{	
			OnPropertyChanged();
		}
		#endregion

		#region Fields

		/// <summary>
		/// Templates built by the static constructor; instances copy them with Clone.
		/// </summary>
		private static TextStyle defaultTextStyle;
		private static LineStyle defaultBorderStyle;
		private static FillStyle defaultFillStyle;
		private static ShadowStyle defaultShadowStyle;

		private static Margins defaultMargins;

		// processed properties
		private AnnotationType annotationType;
		private string text;
		private TextStyle textStyle;
		private LineStyle borderStyle;
		private ShadowStyle shadowStyle;
		private Margins margins;
		private FillStyle fillStyle;
		private bool visible;
		private Point location;
		private Size size;
		private Point pivot;

		/// <summary>
		/// arrowPercent is a double, while widthPercent and heightPercent are floats; Serialize and
		/// Deserialize convert each with its own type.
		/// </summary>
		private double arrowPercent;
		private float widthPercent;
		private float heightPercent;
		private ArrowOrientationType arrowOrintation;	
		private int cutEdgePercent;
		private int roundPercent;
		
		// non-processed properties
		private GraphicsPath backplane;
		/// <summary>
		/// Pointer lines for the oval callout only; the other shapes merge their pointer into
		/// annotation.
		/// </summary>
		private GraphicsPath arrow;
		/// <summary>
		/// The one path that Draw fills and outlines; GenerateAnnotation rebuilds it whenever a
		/// shape input changes.
		/// </summary>
		private GraphicsPath annotation;
		/// <summary>
		/// Mirrors location and size; the setters keep all three equal.
		/// </summary>
		private Rectangle bounds;
		private int zOrder;
		private ChartControl parent;
        /// <summary>
        /// Text area inside the margins, turned for vertical arrows; it is set by
        /// GenerateAnnotation, the Margins setter and the Bounds setter.
        /// </summary>
        private RectangleF textBounds;
        
        // events
		private EventHandler propertyChanged;

        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// Writes the data contained in the object to the string, specified by TextWriter.
        /// </summary>
        /// <param name="tw">Stream to write the data contained in the instance of annotation class.</param>
        /// <param name="propsDictionary">A dictionary of properties, to pass into generated xml StringBuilder(including in whice of them should be handled and included to serialized string).</param>
        public void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)
        {
            // propsDictionary maps element names to StringCollections. The Annotation entry acts
            // as an include list when serializeSelected is true and as an exclude list when it is
            // false.
            StringCollection propsContainer = null;
            bool flag = false;
            if (propsDictionary != null)
                propsContainer = (StringCollection)propsDictionary["Annotation"];
            // In exclude mode, listing Annotation itself skips the whole element.
            if (!serializeSelected && propsContainer != null && propsContainer.Contains("Annotation"))
                return;
            // In include mode, a dictionary with no Annotation entry writes nothing.
            if (serializeSelected && propsDictionary != null && propsContainer == null)
                return;
            // In include mode, listing Annotation itself selects every property through flag.
            if (serializeSelected && propsContainer != null && propsContainer.Contains("Annotation"))
                flag = true;


            PointConverter pointConv = new PointConverter();
            RectangleConverter rectConv = new RectangleConverter();

            tw.WriteStartElement("Annotation");

            // Every attribute follows one rule: it is written when there is no dictionary or
            // entry, when flag is set, when included by name, or when not excluded by name.
            string propName = "ZOrder";
            if (propsDictionary == null || propsContainer == null ||
                (flag || (serializeSelected && propsContainer.Contains(propName)) || (!serializeSelected && !propsContainer.Contains(propName))))
                tw.WriteAttributeString(propName, Convert.ToString(this.zOrder, culture));

            // These attribute names differ from the property names (Roundness, CuttedEdge,
            // HeightByPercent, WidthByPercent) and must match the names Deserialize reads.
            propName = "Roundness";
            if (propsDictionary == null || propsContainer == null ||
                (flag || (serializeSelected && propsContainer.Contains(propName)) || (!serializeSelected && !propsContainer.Contains(propName))))
                tw.WriteAttributeString(propName, Convert.ToString(this.roundPercent, culture));

            propName = "CuttedEdge";
            if (propsDictionary == null || propsContainer == null ||
                (flag || (serializeSelected && propsContainer.Contains(propName)) || (!serializeSelected && !propsContainer.Contains(propName))))
                tw.WriteAttributeString(propName, Convert.ToString(this.cutEdgePercent, culture));

            propName = "ArrowOrientation";
            if (propsDictionary == null || propsContainer == null ||
                (flag || (serializeSelected && propsContainer.Contains(propName)) || (!serializeSelected && !propsContainer.Contains(propName))))
                tw.WriteAttributeString(propName, this.arrowOrintation.ToString());

            propName = "HeightByPercent";
            if (propsDictionary == null || propsContainer == null ||
                (flag || (serializeSelected && propsContainer.Contains(propName)) || (!serializeSelected && !propsContainer.Contains(propName))))
                tw.WriteAttributeString(propName, Convert.ToString(this.heightPercent, culture));

            propName = "WidthByPercent";
            if (propsDictionary == null || propsContainer == null ||
                (flag || (serializeSelected && propsContainer.Contains(propName)) || (!serializeSelected && !propsContainer.Contains(propName))))
                tw.WriteAttributeString(propName, Convert.ToString(this.widthPercent, culture));

            propName = "ArrowPercent";
            if (propsDictionary == null || propsContainer == null ||
                (flag || (serializeSelected && propsContainer.Contains(propName)) || (!serializeSelected && !propsContainer.Contains(propName))))
                tw.WriteAttributeString(propName, Convert.ToString(this.arrowPercent, culture));

            // Numbers and the pivot point are formatted with the given culture, so writer and
            // reader must use the same culture; the bool and enum values are written as their
            // names.
            propName = "Pivot";
            if (propsDictionary == null || propsContainer == null ||
                (flag || (serializeSelected && propsContainer.Contains(propName)) || (!serializeSelected && !propsContainer.Contains(propName))))
                tw.WriteAttributeString(propName, (string)pointConv.ConvertTo(null, culture, this.pivot, typeof(string)));

            // Location and Size are not written separately; Bounds carries both.
            propName = "Bounds";
            if (propsDictionary == null || propsContainer == null ||
                (flag || (serializeSelected && propsContainer.Contains(propName)) || (!serializeSelected && !propsContainer.Contains(propName))))
                tw.WriteAttributeString(propName, (string)rectConv.ConvertTo(null, culture, this.bounds, typeof(string)));

            propName = "Visible";
            if (propsDictionary == null || propsContainer == null ||
                (flag || (serializeSelected && propsContainer.Contains(propName)) || (!serializeSelected && !propsContainer.Contains(propName))))
                tw.WriteAttributeString(propName, this.visible.ToString());

            propName = "Text";
            if (propsDictionary == null || propsContainer == null ||
                (flag || (serializeSelected && propsContainer.Contains(propName)) || (!serializeSelected && !propsContainer.Contains(propName))))
                tw.WriteAttributeString(propName, this.text);

            propName = "AnnotationType";
            if (propsDictionary == null || propsContainer == null ||
                (flag || (serializeSelected && propsContainer.Contains(propName)) || (!serializeSelected && !propsContainer.Contains(propName))))
                tw.WriteAttributeString(propName, this.annotationType.ToString());

            // Each nested style gets its own element and the same dictionary and mode, so it
            // applies its own filtering.
            propName = "TextStyle";
            if (propsDictionary == null || propsContainer == null ||
                (flag || (serializeSelected && propsContainer.Contains(propName)) || (!serializeSelected && !propsContainer.Contains(propName))))
            {
                tw.WriteStartElement(propName);
                this.textStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
                tw.WriteEndElement();
            }
            propName = "BorderStyle";
            if (propsDictionary == null || propsContainer == null ||
                (flag || (serializeSelected && propsContainer.Contains(propName)) || (!serializeSelected && !propsContainer.Contains(propName))))
            {
                tw.WriteStartElement(propName);
                this.borderStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
                tw.WriteEndElement();
            }
            propName = "Margins";
            if (propsDictionary == null || propsContainer == null ||
                (flag || (serializeSelected && propsContainer.Contains(propName)) || (!serializeSelected && !propsContainer.Contains(propName))))
            {
                tw.WriteStartElement(propName);
                this.margins.Serialize(tw, propsDictionary, serializeSelected, culture);
                tw.WriteEndElement();
            }
            propName = "FillStyle";
            if (propsDictionary == null || propsContainer == null ||
                (flag || (serializeSelected && propsContainer.Contains(propName)) || (!serializeSelected && !propsContainer.Contains(propName))))
            {
                tw.WriteStartElement(propName);
                this.fillStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
                tw.WriteEndElement();
            }
            propName = "ShadowStyle";
            if (propsDictionary == null || propsContainer == null ||
                (flag || (serializeSelected && propsContainer.Contains(propName)) || (!serializeSelected && !propsContainer.Contains(propName))))
            {
                tw.WriteStartElement(propName);
                this.shadowStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
                tw.WriteEndElement();
            }

            tw.WriteEndElement();
        }

        /// <summary>
        /// Sets data contained in the object with the ones, contained in the string, specified by TextReader.
        /// </summary>
        /// <param name="tr">Stream to read serialized data from.</param>
        public void Deserialize(XmlTextReader tr, CultureInfo culture)
        {
            // Absent attributes leave the current values. Most values are written to fields
            // directly, which skips the setters' range checks, events and regeneration.
            PointConverter pointConv = new PointConverter();
            RectangleConverter rectConv = new RectangleConverter();

            if (tr.GetAttribute("ZOrder") != null)
                this.zOrder = Convert.ToInt32(tr.GetAttribute("ZOrder"), culture);

            if (tr.GetAttribute("Roundness") != null)
                this.roundPercent = Convert.ToInt32(tr.GetAttribute("Roundness"), culture);

            if (tr.GetAttribute("CuttedEdge") != null)
                this.cutEdgePercent = Convert.ToInt32(tr.GetAttribute("CuttedEdge"), culture);

            // Enum.Parse throws on a name that is not a member, and the Convert calls throw on
            // badly formatted numbers.
            if (tr.GetAttribute("ArrowOrientation") != null)
                this.arrowOrintation = (ArrowOrientationType)Enum.Parse(typeof(ArrowOrientationType), tr.GetAttribute("ArrowOrientation"));

            if (tr.GetAttribute("HeightByPercent") != null)
                this.heightPercent = Convert.ToSingle(tr.GetAttribute("HeightByPercent"), culture);

            if (tr.GetAttribute("WidthByPercent") != null)
                this.widthPercent = Convert.ToSingle(tr.GetAttribute("WidthByPercent"), culture);

            if (tr.GetAttribute("ArrowPercent") != null)
                this.arrowPercent = Convert.ToDouble(tr.GetAttribute("ArrowPercent"), culture);

            if (tr.GetAttribute("Pivot") != null)
                this.pivot = (Point)pointConv.ConvertFrom(null, culture, tr.GetAttribute("Pivot"));

            // Bounds goes through its setter, which checks it against the margins held now, since
            // the Margins element is read later; a value that is too small is ignored. Passing
            // through the setter also updates location and size, regenerates the paths and raises
            // PropertyChanged.
            if (tr.GetAttribute("Bounds") != null)
                this.Bounds = (Rectangle)rectConv.ConvertFrom(null, culture, tr.GetAttribute("Bounds"));

            if (tr.GetAttribute("Visible") != null)
                this.visible = Boolean.Parse(tr.GetAttribute("Visible"));

            if (tr.GetAttribute("Text") != null)
                this.text = tr.GetAttribute("Text");

            // The type is read after Bounds, so any regeneration Bounds triggered used the old
            // type; the final GenerateAnnotation rebuilds with the new one.
            if (tr.GetAttribute("AnnotationType") != null)
                this.annotationType = (AnnotationType)Enum.Parse(typeof(AnnotationType), tr.GetAttribute("AnnotationType"));

            // An empty element has no nested styles; the shape is rebuilt from the attributes read
            // so far.
            if (tr.IsEmptyElement)
            {
                GenerateAnnotation();
                return;
            }

            // Nodes are read until the Annotation end tag, and each known element name hands the
            // reader to that object's Deserialize; other element names are ignored.
            do
            {
                tr.Read();
                if (tr.NodeType == XmlNodeType.Element)
                {
                    if (tr.Name == "TextStyle")
                        textStyle.Deserialize(tr, culture);
                    if (tr.Name == "BorderStyle")
                        borderStyle.Deserialize(tr, culture);
                    if (tr.Name == "Margins")
                        margins.Deserialize(tr, culture);
                    if (tr.Name == "FillStyle")
                        fillStyle.Deserialize(tr, culture);
                    if (tr.Name == "ShadowStyle")
                        shadowStyle.Deserialize(tr, culture);
                }
            }
            while (!(tr.NodeType == XmlNodeType.EndElement && tr.Name == "Annotation"));

            // Rebuilds the paths and textBounds from all the values just read, including the
            // nested margins.
            GenerateAnnotation();
        }

        #endregion
    }
}
