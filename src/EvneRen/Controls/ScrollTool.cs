/*
 * Draws and drives a scroll bar tied to one chart axis: two square end buttons and a draggable
 * thumb laid over a track. SetAxis links it to an axis and subscribes to scale changes. Each scale
 * change reruns UpdateLayout, which places the band beside the axis; UpdateScrollRects then sizes
 * the thumb from the ratio of the visible range to the scroll limits and caches the data-per-pixel
 * step. The owner forwards mouse input through MouseDown, MouseMove and MouseUp. Clicks and drags
 * end in MoveThumb, which moves the thumb in pixels and calls ScrollBy to shift the axis range by
 * the matching data amount, clamped to the scroll limits. Visibility follows whether the scale has
 * room to scroll unless AlwaysVisible forces it, and settings round-trip through an init string or
 * the Serialize/Deserialize pair.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using EvneRen.Common;
using EvneRen.Serialization;
using EvneRen.Controls.ChartRes;

namespace EvneRen.Controls
{
	#region ScrollTool class declaration

	/// <summary>
	/// Scroll bar shown along a chart axis for panning its visible range.
	/// </summary>
	[TypeConverter(typeof(ScrollToolConverter))]
	public class ScrollTool:ICloneable,IXmlSerializable
	{
		#region Member declaration section

		/// <summary>
		/// The four static styles are parsed once and serve as shared templates; each instance
		/// stores its own Clone of them in the fields below rather than holding the template
		/// objects.
		/// </summary>
		private static BackplaneStyle forestyle=new BackplaneStyle("<InitString><item Name=\"Visible\" Value=\"True\"></item><item Name=\"FillStyle\"><subitem Name=\"BeginColor\" Value=\"SkyBlue\"></subitem><subitem Name=\"EndColor\" Value=\"White\"></subitem><subitem Name=\"GradientStyle\" Value=\"Vertical\"></subitem><subitem Name=\"BlendFocus\" Value=\"0\"></subitem><subitem Name=\"FillType\" Value=\"Gradient\"></subitem></item><item Name=\"ShadowStyle\"><subitem Name=\"ShadowType\" Value=\"LeftBottom\"></subitem><subitem Name=\"Scale\" Value=\"100\"></subitem><subitem Name=\"Offset\" Value=\"2,2\"></subitem><subitem Name=\"Color\" Value=\"DarkGray\"></subitem></item><item Name=\"BorderStyle\"><subitem Name=\"Color\" Value=\"Black\"></subitem><subitem Name=\"DashCap\" Value=\"Flat\"></subitem><subitem Name=\"Width\" Value=\"1\"></subitem><subitem Name=\"DashStyle\" Value=\"Solid\"></subitem><subitem Name=\"LineJoin\" Value=\"Bevel\"></subitem></item><item Name=\"LeftTopCorner\" Value=\"None; 10%\"></item><item Name=\"RightTopCorner\" Value=\"None; 10%\"></item><item Name=\"LeftBottomCorner\" Value=\"None; 10%\"></item><item Name=\"RightBottomCorner\" Value=\"None; 10%\"></item></InitString>");
		private static BackplaneStyle backstyle=new BackplaneStyle("<InitString><item Name=\"Visible\" Value=\"True\"></item><item Name=\"FillStyle\"><subitem Name=\"BeginColor\" Value=\"White\"></subitem><subitem Name=\"EndColor\" Value=\"White\"></subitem><subitem Name=\"GradientStyle\" Value=\"Vertical\"></subitem><subitem Name=\"BlendFocus\" Value=\"0\"></subitem><subitem Name=\"FillType\" Value=\"Gradient\"></subitem></item><item Name=\"ShadowStyle\"><subitem Name=\"ShadowType\" Value=\"None\"></subitem><subitem Name=\"Scale\" Value=\"100\"></subitem><subitem Name=\"Offset\" Value=\"1,1\"></subitem><subitem Name=\"Color\" Value=\"White\"></subitem></item><item Name=\"BorderStyle\"><subitem Name=\"Color\" Value=\"Black\"></subitem><subitem Name=\"DashCap\" Value=\"Flat\"></subitem><subitem Name=\"Width\" Value=\"1\"></subitem><subitem Name=\"DashStyle\" Value=\"Solid\"></subitem><subitem Name=\"LineJoin\" Value=\"Bevel\"></subitem></item><item Name=\"LeftTopCorner\" Value=\"None; 10%\"></item><item Name=\"RightTopCorner\" Value=\"None; 10%\"></item><item Name=\"LeftBottomCorner\" Value=\"None; 10%\"></item><item Name=\"RightBottomCorner\" Value=\"None; 10%\"></item></InitString>");
		private static BackplaneStyle highlightedstyle=new BackplaneStyle("<InitString><item Name=\"Visible\" Value=\"True\"></item><item Name=\"FillStyle\"><subitem Name=\"BeginColor\" Value=\"SkyBlue\"></subitem><subitem Name=\"EndColor\" Value=\"LightGoldenrodYellow\"></subitem><subitem Name=\"GradientStyle\" Value=\"Vertical\"></subitem><subitem Name=\"BlendFocus\" Value=\"0\"></subitem><subitem Name=\"FillType\" Value=\"Gradient\"></subitem></item><item Name=\"ShadowStyle\"><subitem Name=\"ShadowType\" Value=\"RightBottom\"></subitem><subitem Name=\"Scale\" Value=\"100\"></subitem><subitem Name=\"Offset\" Value=\"2,2\"></subitem><subitem Name=\"Color\" Value=\"DarkGray\"></subitem></item><item Name=\"BorderStyle\"><subitem Name=\"Color\" Value=\"Black\"></subitem><subitem Name=\"DashCap\" Value=\"Flat\"></subitem><subitem Name=\"Width\" Value=\"1\"></subitem><subitem Name=\"DashStyle\" Value=\"Solid\"></subitem><subitem Name=\"LineJoin\" Value=\"Bevel\"></subitem></item><item Name=\"LeftTopCorner\" Value=\"None; 10%\"></item><item Name=\"RightTopCorner\" Value=\"None; 10%\"></item><item Name=\"LeftBottomCorner\" Value=\"None; 10%\"></item><item Name=\"RightBottomCorner\" Value=\"None; 10%\"></item></InitString>");
		private static BackplaneStyle selectedstyle=new BackplaneStyle("<InitString><item Name=\"Visible\" Value=\"True\"></item><item Name=\"FillStyle\"><subitem Name=\"BeginColor\" Value=\"SkyBlue\"></subitem><subitem Name=\"EndColor\" Value=\"SkyBlue\"></subitem><subitem Name=\"GradientStyle\" Value=\"Vertical\"></subitem><subitem Name=\"BlendFocus\" Value=\"0\"></subitem><subitem Name=\"FillType\" Value=\"Gradient\"></subitem></item><item Name=\"ShadowStyle\"><subitem Name=\"ShadowType\" Value=\"None\"></subitem><subitem Name=\"Scale\" Value=\"100\"></subitem><subitem Name=\"Offset\" Value=\"1,1\"></subitem><subitem Name=\"Color\" Value=\"White\"></subitem></item><item Name=\"BorderStyle\"><subitem Name=\"Color\" Value=\"Black\"></subitem><subitem Name=\"DashCap\" Value=\"Flat\"></subitem><subitem Name=\"Width\" Value=\"1\"></subitem><subitem Name=\"DashStyle\" Value=\"Solid\"></subitem><subitem Name=\"LineJoin\" Value=\"Bevel\"></subitem></item><item Name=\"LeftTopCorner\" Value=\"None; 10%\"></item><item Name=\"RightTopCorner\" Value=\"None; 10%\"></item><item Name=\"LeftBottomCorner\" Value=\"None; 10%\"></item><item Name=\"RightBottomCorner\" Value=\"None; 10%\"></item></InitString>");

		/// <summary>
		/// Axis being scrolled; null until SetAxis. The layout, visibility, mouse-down and
		/// mouse-move, click and reset paths return early while it is null.
		/// </summary>
		private Axis axis;

		/// <summary>
		/// Whether the band is shown and reacts to the mouse; changed through SetVisible,
		/// UpdateVisibility, AlwaysVisible, LoadFromXml and Deserialize.
		/// </summary>
		private bool visible=false;
		/// <summary>
		/// Thickness of the band across the axis in pixels; also the side length of each square end
		/// button.
		/// </summary>
		private int height=12;
		/// <summary>
		/// End buttons; which end each sits at depends on orientation (see UpdateLayout). Only
		/// these two raise clicks.
		/// </summary>
		private ScrollToolButton firstbutton=new ScrollToolButton();
		private ScrollToolButton secondbutton=new ScrollToolButton();
		/// <summary>
		/// Draggable part whose position and length mirror the visible part of the scroll range.
		/// </summary>
		private ScrollToolButton thumbbutton=new ScrollToolButton();
		private BackplaneStyle forebackplane=(BackplaneStyle)forestyle.Clone();
		private BackplaneStyle backbackplane=(BackplaneStyle)backstyle.Clone();
		private BackplaneStyle highlightedbackplane=(BackplaneStyle)highlightedstyle.Clone();
		private BackplaneStyle selectedbackplane=(BackplaneStyle)selectedstyle.Clone();

		/// <summary>
		/// Whole band including both buttons; the owner's hit tests use it.
		/// </summary>
		private RectangleF scrollrect=new RectangleF();
		/// <summary>
		/// Track between the two buttons, with a 1-pixel gap beside each; thumb positions and the
		/// data steps are measured along it.
		/// </summary>
		private RectangleF scrollbarrect=new RectangleF();

		
		/// <summary>
		/// True while the pointer is over the band or the thumb is being dragged; lets MouseMove
		/// clear the button highlights and repaint only once on leaving.
		/// </summary>
		private bool highlited=false;
		private ChartArea chartarea;
		/// <summary>
		/// Pixels the thumb moves per end-button click, one tenth of the track length.
		/// </summary>
		private float buttonstep;
		/// <summary>
		/// Data units per track pixel, set in UpdateScrollRects and used by ScrollBy to turn pixel
		/// offsets into range shifts.
		/// </summary>
		private double datastep;
		/// <summary>
		/// Same as datastep for DateTime scales, in ticks per pixel.
		/// </summary>
		private double datetimestep;
		/// <summary>
		/// Pointer position at the last drag step; each MouseMove offset is measured from it.
		/// </summary>
		private PointF beginDrawPoint;
		private bool active=false;
		private bool alwaysvisible=false;

		/// <summary>
		/// scrollOffset is the pixel offset handed to MoveThumb, positive to the right or downward
		/// on screen.
		/// </summary>
		public delegate void ScrollPositionChangedHandler(object source,float scrollOffset);
		#endregion
		
		#region Constructors
		/// <summary>
		/// Create new instance of ScrollTool class.
		/// </summary>
		public ScrollTool()
		{
			// The thumb gets no click handler because it is moved by dragging in MouseMove.
			firstbutton.Clicked+=new ScrollToolButton.ClickedEventHandler(FirstButtonClicked);
			secondbutton.Clicked+=new ScrollToolButton.ClickedEventHandler(SecondButtonClicked);
		}

		/// <summary>
		/// Create the instance of ScrollTool class based on string.
		/// </summary>
		/// <param name="initString">String that defines ScrollTool style.</param>
		internal ScrollTool(string initString)
		{
			firstbutton.Clicked+=new ScrollToolButton.ClickedEventHandler(FirstButtonClicked);
			secondbutton.Clicked+=new ScrollToolButton.ClickedEventHandler(SecondButtonClicked);

			
			// Items in the init string overwrite the field-initializer defaults; any item the
			// string omits keeps its default.
			LoadFromXml(initString);
		}
		#endregion
		
		#region Public properties

		/// <summary>
		/// Forcing the bar on shows it even when the scale has nothing to scroll or the axis is
		/// synchronized with another.
		/// </summary>
		[DefaultValue(false)]
		[Description("A property indicating whether ScrollTool should be always visible.")]
		public bool AlwaysVisible
		{
			get
			{
				return alwaysvisible;
			}
			
			set
			{
				// State is touched only on a real change, so setting the same value twice does not
				// trigger a relayout.
				if(value!=alwaysvisible)
				{
					// Active runs while alwaysvisible still holds the old value. When turning on,
					// its UpdateVisibility may leave the bar hidden; the direct write to visible
					// just below then shows it and skips SetVisible's sync check. When turning
					// off, Active has already hidden the bar.
					Active=value;
					visible=value;

					// The chart area has to re-layout because the band's space appears or
					// disappears; the cast expects a CartesianChartArea.
					if(chartarea!=null)
						(chartarea as CartesianChartArea).UpdateLayout();
				}

				alwaysvisible=value;
			}
		
		}

		/// <summary>
		/// Turning this on recomputes visibility from the scale, then rebuilds the band and thumb
		/// for the current axis position.
		/// </summary>
		[DefaultValue(false)]
		[Description("A property indicating whether ScrollTool should be dipalyed for scrolling.")]
		public bool Active
		{
			get
			{
				return active;
			}
			set
			{
				active=value;

				// Deactivating hides the bar at once through SetVisible, which also asks the chart
				// area to re-layout.
				if(active==false)
					SetVisible(false);
				else
				{
					// Visibility is decided first, then the band and thumb are placed for the
					// current scale.
					UpdateVisibility();
					UpdateLayout();
				}
			}
		}
		
		/// <summary>
		/// Gets the boundary rectangle of ScrollTool.
		/// </summary>
		[Browsable(false)]		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public RectangleF Bounds
		{
			// Meaningful only after UpdateLayout has run with an axis; before that it is the empty
			// rectangle.
			get { return scrollrect; }
			
		}

		internal bool GetVisible()
		{
			return visible; 
		}

		/// <summary>
		/// Whether the scroll bar is shown (<see cref="GetVisible"/>).
		/// </summary>
		internal bool IsVisible()
		{
			return GetVisible();
		}

		internal void SetVisible(bool value)
		{ 
			// When the axis is synchronized with another, a request to show is ignored unless
			// AlwaysVisible is on.
			// Hiding is always honoured.
			if(axis!=null && axis.AxisForSyncScaling!=null)
			{
				if(value==true && alwaysvisible==false)
					return;
			}

			visible=value; 
		
			// Any accepted call asks the chart area to re-layout, even when the value did not
			// change.
			if(chartarea!=null)
				(chartarea as CartesianChartArea).UpdateLayout();
		}
		
		internal ChartArea GetChartArea()
		{
			return chartarea;
		}

		internal void SetChartArea(ChartArea value)
		{
			chartarea=value;
		}

		/// <summary>
		/// Gets or sets the state of all button when the cursor is not over the button.
		/// </summary>
		[Description("Indicated the background style for buttons in normal state.")]
		[DefaultValue(typeof(DefaultBackplaneStyle), @"<InitString><item Name='Visible' Value='True'></item><item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='White'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item><item Name='BorderStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='LeftTopCorner' Value='None; 10%'></item><item Name='RightTopCorner' Value='None; 10%'></item><item Name='LeftBottomCorner' Value='None; 10%'></item><item Name='RightBottomCorner' Value='None; 10%'></item></InitString>")]
		public BackplaneStyle ForeStyle
		{
			get
			{
				return forebackplane;
			}
			set
			{
				forebackplane=value;
			}
		}
		
		/// <summary>
		/// Gets or sets the state of the backgorund of the scroll tool.
		/// </summary>
		[Description("Indicated the background style for the entire scroll tool.")]
		[DefaultValue(typeof(DefaultBackplaneStyle), @"<InitString><item Name='Visible' Value='True'></item><item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='White'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item><item Name='BorderStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='LeftTopCorner' Value='None; 10%'></item><item Name='RightTopCorner' Value='None; 10%'></item><item Name='LeftBottomCorner' Value='None; 10%'></item><item Name='RightBottomCorner' Value='None; 10%'></item></InitString>")]
		public BackplaneStyle BackStyle
		{
			get
			{
				return backbackplane;
			}
			set
			{
				backbackplane=value;
			}
		}
		
		/// <summary>
		/// Gets or sets the state of one button when the mouse is over that button.
		/// </summary>
		[Description("Indicated the fill style for buttons in the high lightened state.")]
		[DefaultValue(typeof(DefaultBackplaneStyle), @"<InitString><item Name='Visible' Value='True'></item><item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='White'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item><item Name='BorderStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='LeftTopCorner' Value='None; 10%'></item><item Name='RightTopCorner' Value='None; 10%'></item><item Name='LeftBottomCorner' Value='None; 10%'></item><item Name='RightBottomCorner' Value='None; 10%'></item></InitString>")]
		public BackplaneStyle HighlightedStyle
		{
			get
			{
				return highlightedbackplane;
			}
			set
			{
				highlightedbackplane=value;
			}
		}
		
		/// <summary>
		/// Gets or sets the state of one button when the button is selected.
		/// </summary>
		[Description("Indicated the background style for buttons in the pressed state.")]
		[DefaultValue(typeof(DefaultBackplaneStyle), @"<InitString><item Name='Visible' Value='True'></item><item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='White'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item><item Name='BorderStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='LeftTopCorner' Value='None; 10%'></item><item Name='RightTopCorner' Value='None; 10%'></item><item Name='LeftBottomCorner' Value='None; 10%'></item><item Name='RightBottomCorner' Value='None; 10%'></item></InitString>")]
		public BackplaneStyle PressedStyle
		{
			get
			{
				return selectedbackplane;
			}
			set
			{
				selectedbackplane=value;
			}
		}

		/// <summary>
		/// Gets or sets the height of the scroll bar in screen coordinates.
		/// </summary>
		[Description("Indicated the height of the scroll bar in the screen coordinates.")]
		[DefaultValue(12)]
		public int Height
		{
			get
			{
				return height;
			}
			set
			{
				height=value;
				
				UpdateLayout();
			}
		}
		#endregion Public properties
				
		#region Public methods
		internal Axis GetAxis()
		{
			return axis;
		}

		internal void SetAxis(Axis value)
		{
			axis=value;
			
			// The arrows point the way the buttons sit (see UpdateLayout): on a horizontal axis the
			// first button is at the left end and the second at the right, on a vertical axis the
			// first is at the bottom and the second at the top.
			if(axis.IsVertical==false)
			{
				firstbutton.SetState(ButtonState.Left);
				secondbutton.SetState(ButtonState.Right);
			}
			else
			{
				firstbutton.SetState(ButtonState.Down);
				secondbutton.SetState(ButtonState.Up);
			}

			// From here on, every scale change on the axis, such as a zoom or a scroll, reruns
			// UpdateLayout and keeps the thumb in step.
			axis.ScaleChanged+=new Axis.ScaleChangedHandler(OnAxisScaleChanged);
		}

		/// <summary>
		/// Returns whether the scale wants a scroll bar: true with AlwaysVisible; otherwise the
		/// numeric VisibilityCondition or the DateTime HasScrollRange decides. The result can be
		/// true while the bar stays hidden, because SetVisible ignores a show request on a
		/// synchronized axis.
		/// </summary>
		internal bool UpdateVisibility()
		{
            if (axis == null)
				return false;

			if(alwaysvisible)
			{
				// The field is set directly, skipping SetVisible and its chart-area relayout.
				visible=true;
				return true;
			}

			bool returnValue=false;

			if(axis.AxisScale==AxisScale.Numeric)
			{
				if(axis.NumericScale.VisibilityCondition==true)
				{
					returnValue=true;
					// Returning early when the bar already matches avoids calling SetVisible,
					// whose relayout would otherwise run on every check.
					if(visible==true)
						return returnValue;

					SetVisible(true);
				}
				else
				{
					returnValue=false;
					if(visible==false)
						return returnValue;

					SetVisible(false);
				}
				
			}
			else if(axis.AxisScale==AxisScale.DateTime)
			{
				if(axis.DateTimeScale.HasScrollRange())
				{
					returnValue=true;
					if(visible==true)
						return returnValue;

					SetVisible(true);
				}
				else
				{
					returnValue=false;
					if(visible==false)
						return returnValue;

					SetVisible(false);
				}
			}

			// An AxisScale that is neither Numeric nor DateTime leaves visible as it is and
			// reports false.
			return returnValue;
			
		}

		internal void ResetLayout()
		{
		}

		/// <summary>
		/// Rebuilds the band, both buttons and the track from the axis tail point and length.
		/// Example for a primary horizontal axis with tail (50,300), length 400 and height 12: band
		/// (50,300,400,12); buttons at x 50 and 438; track x 63, width 400-24-2 = 374; buttonstep
		/// 37.4.
		/// </summary>
		internal void UpdateLayout()
		{
            if (axis == null)
				return;

            if (!axis.IsVertical)
            {
                if (!axis.IsSecondaryAxis)
                {
                    // Primary horizontal: the band starts at the axis Y and extends downward.
                    scrollrect = new RectangleF(axis.TailPoint.X, (float)axis.TailPoint.Y, (float)axis.AxisLength, (float)height);
                    firstbutton.SetBounds(new RectangleF((axis.TailPoint), new SizeF(height, height)));
                    secondbutton.SetBounds(new RectangleF(scrollrect.Right - height, (float)scrollrect.Top, (float)height, (float)height));
                    scrollbarrect = new RectangleF(firstbutton.GetBounds().Right + 1, scrollrect.Y, scrollrect.Width - height * 2 - 2, (float)height);
                    buttonstep = scrollbarrect.Width / 10f;
                }
                else
                {
                    // Secondary horizontal: the band sits directly above the axis Y.
                    scrollrect = new RectangleF(axis.TailPoint.X, (float)(axis.TailPoint.Y - height), (float)axis.AxisLength, height);
                    firstbutton.SetBounds(new RectangleF(axis.TailPoint.X, axis.TailPoint.Y - height, height, height));
                    secondbutton.SetBounds(new RectangleF(scrollrect.Right - height, scrollrect.Top, height, height));
                    scrollbarrect = new RectangleF(firstbutton.GetBounds().Right + 1, scrollrect.Y, scrollrect.Width - height * 2 - 2, height);
                    buttonstep = scrollbarrect.Width / 10f;
                }
            }
            else
            {
                if (!axis.IsSecondaryAxis)
                {
                    // Primary vertical: the band lies left of the axis X. The first button is
                    // at the bottom and the second at the top, so the track starts below the
                    // second button.
                    scrollrect = new RectangleF(axis.TailPoint.X - height, axis.TailPoint.Y - axis.AxisLength, height, axis.AxisLength);
                    firstbutton.SetBounds(new RectangleF(scrollrect.Location.X, axis.TailPoint.Y - height, height, height));
                    secondbutton.SetBounds(new RectangleF(scrollrect.Location, new SizeF(height, height)));
                    scrollbarrect = new RectangleF(scrollrect.X, scrollrect.Y + secondbutton.GetBounds().Height + 1, height, scrollrect.Height - height * 2 - 2);
                    buttonstep = scrollbarrect.Height / 10f;
                }
                else
                {
                    // Secondary vertical: same as above, but the band lies right of the axis X.
                    scrollrect = new RectangleF(axis.TailPoint.X, axis.TailPoint.Y - axis.AxisLength, height, axis.AxisLength);
                    firstbutton.SetBounds(new RectangleF(scrollrect.Location.X, axis.TailPoint.Y - height, height, height));
                    secondbutton.SetBounds(new RectangleF(scrollrect.Location, new SizeF(height, height)));
                    scrollbarrect = new RectangleF(scrollrect.X, scrollrect.Y + secondbutton.GetBounds().Height + 1, height, scrollrect.Height - height * 2 - 2);
                    buttonstep = scrollbarrect.Height / 10f;
                }
			}

			// The thumb is placed last because its size and position are measured along the
			// scrollbarrect computed above.
			UpdateScrollRects();
		}

		/// <summary>
		/// The axis is compared by reference. Height, active and alwaysvisible are not part of the
		/// comparison.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(obj==null)
				return false;

			ScrollTool scrolltool=obj as ScrollTool;
		
			if(scrolltool==null)
				return false;

			return (axis==scrolltool.axis && 
				forebackplane.Equals(scrolltool.forebackplane) &&
				backbackplane.Equals(scrolltool.backbackplane) &&
				highlightedbackplane.Equals(scrolltool.highlightedbackplane) &&
				selectedbackplane.Equals(scrolltool.selectedbackplane) &&
				scrollrect==scrolltool.scrollrect &&
				scrollbarrect==scrolltool.scrollbarrect && 
				visible==scrolltool.visible );
		}

		/// <summary>
		/// Uses object's reference-based hash.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		/// <summary>
		/// Reads a flat init string: each child of the root element names one setting in its Name
		/// attribute.
		/// </summary>
		internal void LoadFromXml(string initString)
		{
			XmlDocument xml=new XmlDocument ();
			// With no resolver set, the parser fetches no external resources while loading the
			// string.
			xml.XmlResolver=null;
			xml.LoadXml (initString);
			
			// Visible and the height read their Value attribute. Each style is built from its
			// whole element, subitems included. Unrecognized names are skipped.
			for(XmlNode node=xml.FirstChild.FirstChild;node!=null;node=node.NextSibling)
			{
				XmlAttributeCollection attributes=node.Attributes;

				XmlAttribute item=attributes["Name"];
				XmlAttribute val=attributes["Value"];
			
				if(item.Value==Res.ItemVisible)
					visible=Convert.ToBoolean (val.Value.ToString ());
				else if(item.Value == Res.ItemForeStyle)
					forebackplane=new BackplaneStyle(node.OuterXml);
				else if(item.Value == Res.ItemBackStyle)
					backbackplane=new BackplaneStyle(node.OuterXml);
				else if(item.Value == Res.ItemHighlightedStyle)
					highlightedbackplane=new BackplaneStyle(node.OuterXml);
				else if(item.Value == Res.ItemSelectedStyle)
					selectedbackplane=new BackplaneStyle(node.OuterXml);
				else if(item.Value == Res.ItemScrollBarHeight)
					height=Convert.ToInt32 (val.Value.ToString ());
			}
		}
		#endregion
		
		#region Private methods and events

		/// <summary>
		/// Sizes and places the thumb so its share of the track equals the visible range's share of
		/// the scroll limits. It also caches datastep or datetimestep for ScrollBy.
		/// </summary>
		private void UpdateScrollRects()
		{
			if(axis!=null)
			{
				double maxlimit=0;
				double offsetlimit=0;
				double min=axis.NumericScale.MinScrollLimit;
				double max=axis.NumericScale.MaxScrollLimit;
				// Both scales' limits are read whichever scale is active; only the active one's
				// values are used below.
				System.DateTime mindatetime=axis.DateTimeScale.MinScrollLimit;
				System.DateTime maxdatetime=axis.DateTimeScale.MaxScrollLimit;

				if(axis.AxisScale==AxisScale.DateTime)
				{
					// maxlimit is the visible fraction of the scroll range, offsetlimit the pixel
					// distance from the track start to the visible minimum.
					maxlimit=(double)(axis.DateTimeScale.MaxDate.Ticks-axis.DateTimeScale.MinDate.Ticks)/(double)(maxdatetime.Ticks-mindatetime.Ticks);
					datetimestep=(double)(maxdatetime.Ticks-mindatetime.Ticks)/(axis.IsVertical?(double)scrollbarrect.Height:(double)scrollbarrect.Width);
					offsetlimit=(double)(axis.DateTimeScale.MinDate.Ticks-mindatetime.Ticks)/datetimestep;
				}
				else
				{
					// Example: limits 0..100, visible 20..40, track width 374. maxlimit = 20/100 =
					// 0.2, datastep = 100/374 ≈ 0.267, offsetlimit = 20/0.267 ≈ 74.8.
					maxlimit=(axis.NumericScale.MaxValue-axis.NumericScale.MinValue)/(max-min);
					this.datastep=(max-min)/(axis.IsVertical?(double)scrollbarrect.Height:(double)scrollbarrect.Width);
					offsetlimit=(axis.NumericScale.MinValue-min)/this.datastep;
				}
			
				// Rounding snaps the thumb start to a whole pixel; in the example 74.8 becomes 75,
				// so the thumb runs from x 138 with width 74.8.
				offsetlimit=System.Math.Round(offsetlimit);

				// On a vertical axis larger values sit higher, so the thumb is measured up from
				// the track bottom: its bottom edge is offsetlimit pixels above
				// scrollbarrect.Bottom.
				if(axis.IsVertical)
					thumbbutton.SetBounds(new RectangleF(scrollbarrect.Location.X,scrollbarrect.Bottom-(float)offsetlimit-(float)(scrollbarrect.Height*maxlimit),scrollbarrect.Width,(float)(scrollbarrect.Height*maxlimit)));
				else
					thumbbutton.SetBounds(new RectangleF(scrollbarrect.Location.X+(float)offsetlimit,scrollbarrect.Location.Y,(float)(scrollbarrect.Width*maxlimit),scrollbarrect.Height));
			}
		}

		/// <summary>
		/// Handles hover and thumb dragging; the thumb-drag branch is the only path by which
		/// pointer motion changes the axis range.
		/// </summary>
		public void MouseMove(PointF point)
		{
            if (axis == null)
				return;
			
			// The secondary axis never reacts to mouse moves here.
			if(visible==false || axis.IsSecondaryAxis)
				return;

			// While the thumb is pressed, the drag continues even after the pointer leaves the
			// band.
			if(!scrollrect.Contains(point) && !thumbbutton.GetPressed())
			{
				if(highlited==true)
				{
					firstbutton.SetHighlighted(false);
					firstbutton.SetPressed(false);
					
					secondbutton.SetHighlighted(false);
					secondbutton.SetPressed(false);

					thumbbutton.SetHighlighted(false);

					if(chartarea!=null && chartarea.Parent!=null && highlited==true)
						chartarea.Parent.Invalidate(new System.Drawing.Rectangle((int)scrollrect.X,(int)scrollrect.Y,(int)scrollrect.Width+1,(int)scrollrect.Height+1));

					highlited=false;
				}
			}
			else
			{ 
				highlited=true;

				firstbutton.MouseMove(point);
				secondbutton.MouseMove(point);
            
				thumbbutton.MouseMove(point);

				// The offset is the pointer movement since the previous event along the axis
				// direction. beginDrawPoint is advanced before MoveThumb so the next delta starts
				// from here.
				if(thumbbutton.GetPressed())
				{
					float offset;
					if(axis.IsVertical)
						offset=(point.Y-beginDrawPoint.Y);
					else
						offset=(point.X-beginDrawPoint.X);

					beginDrawPoint=point;

					MoveThumb(offset);
			
				}
			}
			
			// While the pointer is over the band, the whole chart area is repainted because a drag
			// may have moved the axis range.
			if(chartarea!=null && chartarea.Parent!=null && highlited==true)
					chartarea.Parent.Invalidate(chartarea.Bounds);

		}
		
		/// <summary>
		/// Shifts the visible range by a pixel offset converted with datastep or datetimestep. The
		/// shift is clamped so the range stays inside the scroll limits. Example: datastep 0.267,
		/// offset 10 → 2.67 units; 20..40 becomes 22.67..42.67, but 59..99 only moves by 1 to
		/// 60..100.
		/// </summary>
		internal void ScrollBy(float offset)
		{
			
				double max=axis.NumericScale.MaxScrollLimit;
				double min=axis.NumericScale.MinScrollLimit;
				System.DateTime mindatetime=axis.DateTimeScale.MinScrollLimit;
				System.DateTime maxdatetime=axis.DateTimeScale.MaxScrollLimit;
				
				double limit;

				if(axis.AxisScale==AxisScale.Numeric)
				{
					NumericScale numericscale=axis.NumericScale;
					limit=offset*datastep;
				
					if(numericscale.MinValue+offset*datastep<min)
						limit=min-numericscale.MinValue;
					if(numericscale.MaxValue+offset*datastep>max)
						limit=max-numericscale.MaxValue;

					numericscale.MinValue+=limit;
					numericscale.MaxValue+=limit;
					axis.ApplyNumericScale(numericscale);
				}
				else
				{
					DateTimeScale timescale=axis.DateTimeScale;
					// Converting to long drops fractional ticks from the pixel-to-tick product.
					long limitticks=(long)(offset*datetimestep);
					
					if(timescale.MinDate.Ticks+offset*datetimestep<mindatetime.Ticks)
						limitticks=mindatetime.Ticks-timescale.MinDate.Ticks;
					if(timescale.MaxDate.Ticks+offset*datetimestep>maxdatetime.Ticks)
						limitticks=maxdatetime.Ticks-timescale.MaxDate.Ticks;

					// The range bounds are rebuilt from adjusted tick counts; the shifted scale
					// takes effect through ApplyDateTimeScale.
					timescale.MinDate=new DateTime(timescale.MinDate.Ticks+limitticks);
					timescale.MaxDate=new DateTime(timescale.MaxDate.Ticks+limitticks);
					axis.ApplyDateTimeScale(timescale);
				}

		}

		/// <summary>
		/// Starts a press on the band: it records the drag anchor, forwards the press to the three
		/// buttons, and marks the chart area active in the layout's selection service.
		/// </summary>
		public void MouseDown(PointF point)
		{
            if (axis == null)
				return;
			
			if(visible==false)
				return;

			// A press outside the band leaves the anchor, the buttons and the selection untouched.
			if(!scrollrect.Contains(point))
				return;
			// The anchor is set only when the press lands on the thumb, before the buttons handle
			// the press, so the first drag delta is measured from the press point.
			if(thumbbutton.GetBounds().Contains(point))
				beginDrawPoint=point;

			firstbutton.MouseDown(point);
			secondbutton.MouseDown(point);
			
			thumbbutton.MouseDown(point);
			
			// The zoom state is saved before any drag changes the scale.
			if(thumbbutton.GetPressed())
			{
				CartesianChartArea area=chartarea as CartesianChartArea;
				if(area!=null)
					area.SaveDefaultZoomStates();
			}

			if(chartarea!=null && chartarea.Parent!=null)
			{
				ChartLayout selectionservice=chartarea.Parent.GetSelectionService ();
				if(selectionservice!=null)
					selectionservice.SetActiveElement(chartarea);

				chartarea.Parent.Invalidate(chartarea.Bounds);
			}
		}

		/// <summary>
		/// Ends any press or drag wherever the pointer is. Every button is cleared, the selection
		/// service's active element is reset, and the chart area is repainted.
		/// </summary>
		public void MouseUp(PointF point)
		{
			if(visible==false)
				return;

			    
			firstbutton.SetHighlighted(false);
			firstbutton.SetPressed(false);
					
			secondbutton.SetHighlighted(false);
			secondbutton.SetPressed(false);

			thumbbutton.SetHighlighted(false);
			thumbbutton.SetPressed(false);

			if(chartarea!=null && chartarea.Parent!=null)
			{
				ChartLayout selectionservice=chartarea.Parent.GetSelectionService ();
				if(selectionservice!=null)
					selectionservice.SetActiveElement(null);

				chartarea.Parent.Invalidate(chartarea.Bounds);
			}

		}
		
		/// <summary>
		/// The background is painted first so the buttons draw on top. Styles are reassigned on
		/// every paint, so a style replaced through ForeStyle, HighlightedStyle or PressedStyle
		/// shows on the next draw.
		/// </summary>
		public void Draw(EvneRen.Common.PaintManager paintManager)
		{
			if(visible==false)
				return;

			backbackplane.Paint (paintManager,scrollrect);

			firstbutton.HighlightedBackplane=this.highlightedbackplane;
			firstbutton.NormalBackplane=forebackplane;
			firstbutton.SelectedBackplane=this.selectedbackplane;
			
			secondbutton.HighlightedBackplane=this.highlightedbackplane;
			secondbutton.NormalBackplane=forebackplane;
			secondbutton.SelectedBackplane=this.selectedbackplane;
			
			thumbbutton.HighlightedBackplane=this.highlightedbackplane;
			thumbbutton.NormalBackplane=forebackplane;
			thumbbutton.SelectedBackplane=this.selectedbackplane;

			firstbutton.Draw(paintManager);
			secondbutton.Draw(paintManager);
			thumbbutton.Draw(paintManager);

		}

		/// <summary>
		/// Moves the thumb by a pixel offset and scrolls the axis by the matching amount. A move
		/// that would cross an end button snaps the thumb 1 pixel from that button, yet still
		/// passes the full offset to ScrollBy, which clamps the data range.
		/// </summary>
		internal void MoveThumb(float offset)
		{
			
			if(!axis.IsVertical)
			{
				// Example with button edges 62 and 438: a thumb at 138..212.8 moved by +20 lands
				// at 158..232.8, inside both edges, so it moves as asked.
				if(thumbbutton.GetBounds().Left+offset>firstbutton.GetBounds().Right && thumbbutton.GetBounds().Right+offset<secondbutton.GetBounds().Left)
				{
					thumbbutton.SetBounds(new RectangleF(thumbbutton.GetBounds().X+offset,thumbbutton.GetBounds().Y,thumbbutton.GetBounds().Width,thumbbutton.GetBounds().Height));
					ScrollBy(offset);
				}
				else if(offset<0 && thumbbutton.GetBounds().Left>firstbutton.GetBounds().Right+1)
				{						
					thumbbutton.SetBounds(new RectangleF(firstbutton.GetBounds().Right+1,thumbbutton.GetBounds().Y,thumbbutton.GetBounds().Width,thumbbutton.GetBounds().Height));
					ScrollBy(offset);
				}
				else if(offset>0 && thumbbutton.GetBounds().Right<secondbutton.GetBounds().Left-1)
				{		
					// Example: thumb width 74.8 with its right edge at 430, offset +20 would reach
					// 450, so its left edge snaps to 438-1-74.8 = 362.2.
					thumbbutton.SetBounds(new RectangleF(secondbutton.GetBounds().Left-1-thumbbutton.GetBounds().Width,thumbbutton.GetBounds().Y,thumbbutton.GetBounds().Width,thumbbutton.GetBounds().Height));
					ScrollBy(offset);
				}
			}
			else
			{
				if(thumbbutton.GetBounds().Bottom+offset<firstbutton.GetBounds().Top && thumbbutton.GetBounds().Top+offset>secondbutton.GetBounds().Bottom)
				{
					thumbbutton.SetBounds(new RectangleF(thumbbutton.GetBounds().X,thumbbutton.GetBounds().Y+offset,thumbbutton.GetBounds().Width,thumbbutton.GetBounds().Height));
					// Screen Y grows downward while values grow upward, so the data shift is the
					// negated pixel offset.
					ScrollBy(-offset);
				}
				else if(offset>0 && thumbbutton.GetBounds().Bottom<firstbutton.GetBounds().Top-1)
				{						
					thumbbutton.SetBounds(new RectangleF(thumbbutton.GetBounds().X,firstbutton.GetBounds().Top-1-thumbbutton.GetBounds().Height,thumbbutton.GetBounds().Width,thumbbutton.GetBounds().Height));
					ScrollBy(-offset);
				}
				else if(offset<0 && thumbbutton.GetBounds().Top>secondbutton.GetBounds().Bottom+1)
				{						
					thumbbutton.SetBounds(new RectangleF(thumbbutton.GetBounds().X,secondbutton.GetBounds().Bottom+1,thumbbutton.GetBounds().Width,thumbbutton.GetBounds().Height));
					ScrollBy(-offset);
				}

			}

			// Raised on every call with the requested offset, including when neither branch moved
			// the thumb.
			OnScrollPositionChanged (offset);
		}

		/// <summary>
		/// Rebuilding the layout on each axis scale change recomputes the thumb and the data steps
		/// for the new range.
		/// </summary>
		private void OnAxisScaleChanged(object sender,ScaleChangedEventArgs e)
		{
			UpdateLayout();
		}


		/// <summary>
		/// On a horizontal axis this button sits at the left and steps toward smaller values. On a
		/// vertical axis it sits at the bottom: a positive screen offset moves the thumb down, and
		/// MoveThumb negates it into a decreasing range.
		/// </summary>
		private void FirstButtonClicked()
		{
             if (axis == null)
				return;
			if(chartarea!=null)
				((CartesianChartArea)chartarea).SaveDefaultZoomStates();

			if(axis.IsVertical==false)
				MoveThumb(-buttonstep);
			else
				MoveThumb(buttonstep);
		}
		
		private void SecondButtonClicked()
		{
             if (axis == null)
				return;
			// The zoom state is saved before the click changes the scale, as for a thumb drag.
			if(chartarea!=null)
				((CartesianChartArea)chartarea).SaveDefaultZoomStates();
			if(axis.IsVertical==false)
				MoveThumb(buttonstep);
			else
				MoveThumb(-buttonstep);
		}
		
		/// <summary>
		/// Shows the whole scroll range again (<see cref="ResetScrollLimits"/>).
		/// </summary>
		internal void Reset()
		{
			ResetScrollLimits();
		}

		/// <summary>
		/// Widens the visible range to the full scroll limits of whichever scale is active and
		/// applies it to the axis.
		/// </summary>
		internal void ResetScrollLimits()
		{
            if (axis == null)
				return;

			if(this.axis.AxisScale==AxisScale.DateTime)
			{
				DateTimeScale timescale=axis.DateTimeScale;
				timescale.MinDate=timescale.MinScrollLimit;
				timescale.MaxDate=timescale.MaxScrollLimit;
				axis.ApplyDateTimeScale(timescale);
			}
			else
			{
				NumericScale numerictimescale=this.axis.NumericScale;
				numerictimescale.MinValue=numerictimescale.MinScrollLimit;
				numerictimescale.MaxValue=numerictimescale.MaxScrollLimit;
				axis.ApplyNumericScale(numerictimescale);
			}
		}

		public event ScrollPositionChangedHandler ScrollPositionChanged;
		/// <summary>
		/// Listeners get no notification while no axis is attached.
		/// </summary>
		protected void OnScrollPositionChanged(float scrollOffset)
		{
			if(ScrollPositionChanged!=null && axis!=null)
				ScrollPositionChanged(this,scrollOffset);
		}

		#endregion

		#region ICloneable Members
		
		/// <summary>
		/// Copies visibility, height and the four styles. Axis, chart area, active and
		/// alwaysvisible are not carried over, so the copy stays detached until SetAxis and
		/// SetChartArea. The constructor call still wires its end-button handlers.
		/// </summary>
		public object Clone()
		{
			
			ScrollTool scrollbar=new ScrollTool();
			scrollbar.visible=this.visible;
			if(forebackplane!=null)
				scrollbar.forebackplane=(BackplaneStyle)forebackplane.Clone ();
			if(backbackplane!=null)
				scrollbar.backbackplane=(BackplaneStyle)backbackplane.Clone ();
			if(highlightedbackplane!=null)
				scrollbar.highlightedbackplane=(BackplaneStyle)highlightedbackplane.Clone ();
			if(selectedbackplane!=null)
				scrollbar.selectedbackplane=(BackplaneStyle)selectedbackplane.Clone ();
			scrollbar.height=this.height;
			return scrollbar;
		}
		#endregion

		#region IXmlSerializable Members
		/// <summary>
		/// Writes height, visible and the always-visible flag as attributes and each style as a
		/// child element. propsDictionary entry for the init-string key picks which items to write.
		/// </summary>
		public void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)
		{
			StringCollection stringcollection=new StringCollection();
			bool writeAll=false;
		
			if(propsDictionary!=null)
                stringcollection = (StringCollection)propsDictionary[Res.ItemInitString];

			// When writing all but excluded items, listing the init-string key itself in the
			// exclusions suppresses the whole scroll tool.
			if(serializeSelected==false && stringcollection!=null && stringcollection.Contains(Res.ItemInitString))
				return;

			// When writing only selected items, having a dictionary with no entry for this object
			// means nothing is selected.
			if(serializeSelected==true && propsDictionary!=null && stringcollection==null)
				return;

			// When writing only selected items, the init-string key in the list selects every
			// item.
			if(serializeSelected==true && stringcollection!=null && stringcollection.Contains(Res.ItemInitString))
				writeAll=true;
			
			// Each item follows the same rule. A missing dictionary or list, or writeAll, writes
			// it. Otherwise the list selects it when serializeSelected is true and excludes it
			// when false.
			if(
				propsDictionary==null || stringcollection==null || writeAll==true ||
				(serializeSelected==true && stringcollection.Contains(Res.ItemScrollBarHeight))
				|| (serializeSelected==false && !stringcollection.Contains(Res.ItemScrollBarHeight))
				)
				tw.WriteAttributeString(Res.ItemScrollBarHeight,Convert.ToString(height,culture));
			
			if(
				propsDictionary==null || stringcollection==null || writeAll==true ||
				(serializeSelected==true && stringcollection.Contains(Res.ItemVisible))
				|| (serializeSelected==false && !stringcollection.Contains(Res.ItemVisible))
				)
				tw.WriteAttributeString(Res.ItemVisible,visible.ToString());

			if(
				propsDictionary==null || stringcollection==null || writeAll==true ||
				(serializeSelected==true && stringcollection.Contains(Res.ItemAllowVisible))
				|| (serializeSelected==false && !stringcollection.Contains(Res.ItemAllowVisible))
				)
				tw.WriteAttributeString(Res.ItemAllowVisible,alwaysvisible.ToString());


			if(
				propsDictionary==null || stringcollection==null || writeAll==true ||
				(serializeSelected==true && stringcollection.Contains(Res.ItemForeStyle))
				|| (serializeSelected==false && !stringcollection.Contains(Res.ItemForeStyle))
				)
			{
				tw.WriteStartElement(Res.ItemForeStyle);
				forebackplane.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			if(
				propsDictionary==null || stringcollection==null || writeAll==true ||
				(serializeSelected==true && stringcollection.Contains(Res.ItemBackStyle))
				|| (serializeSelected==false && !stringcollection.Contains(Res.ItemBackStyle))
				)
			{
				tw.WriteStartElement(Res.ItemBackStyle);
				backbackplane.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			if(
				propsDictionary==null || stringcollection==null || writeAll==true ||
				(serializeSelected==true && stringcollection.Contains(Res.ItemHighlightedStyle))
				|| (serializeSelected==false && !stringcollection.Contains(Res.ItemHighlightedStyle))
				)
			{
				tw.WriteStartElement(Res.ItemHighlightedStyle);
				highlightedbackplane.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			if(
				propsDictionary==null || stringcollection==null || writeAll==true ||
				(serializeSelected==true && stringcollection.Contains(Res.ItemSelectedStyle))
				|| (serializeSelected==false && !stringcollection.Contains(Res.ItemSelectedStyle))
				)
			{
				tw.WriteStartElement(Res.ItemSelectedStyle);
				selectedbackplane.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

		}
		#endregion

		#region IXmlDeserializable Members
		/// <summary>
		/// Reads the attributes Serialize writes, then the four style child elements. An attribute
		/// that is missing leaves the current value in place.
		/// </summary>
		public void Deserialize(XmlTextReader tr, CultureInfo culture)
		{
			// Attributes are read first, while the reader is still on the start element; the Read
			// calls below move it off.
			if(tr.GetAttribute(Res.ItemScrollBarHeight)!=null)
				height=Convert.ToInt32(tr.GetAttribute(Res.ItemScrollBarHeight),culture);	
		
			if(tr.GetAttribute(Res.ItemVisible)!=null)
				visible=Boolean.Parse(tr.GetAttribute(Res.ItemVisible));	

            if(tr.GetAttribute(Res.ItemAllowVisible)!=null)
				alwaysvisible=Boolean.Parse(tr.GetAttribute(Res.ItemAllowVisible));	

            

			// An empty element has no style children and no end tag to wait for.
			if(tr.IsEmptyElement)
				return;

			string localName=tr.Name;
			// Reads node by node until the end tag matching this element. Each style element is
			// handed to its style object, which reads its own subtree.
			do
			{
				tr.Read ();
				if(tr.NodeType==XmlNodeType.Element && tr.Name==Res.ItemForeStyle)
					this.forebackplane.Deserialize(tr,culture);
				if(tr.NodeType==XmlNodeType.Element && tr.Name==Res.ItemBackStyle)
					this.backbackplane.Deserialize(tr,culture);
				if(tr.NodeType==XmlNodeType.Element && tr.Name==Res.ItemHighlightedStyle)
					this.highlightedbackplane.Deserialize(tr,culture);
				if(tr.NodeType==XmlNodeType.Element && tr.Name==Res.ItemSelectedStyle)
					this.selectedbackplane.Deserialize(tr,culture);
			}
			while(tr.NodeType!=XmlNodeType.EndElement || tr.Name!=localName);
		}
		#endregion
	}
	#endregion
}
