/*
 * Holds the pen settings, shadow and open/close tick lengths of a stock bar, and draws one
 * high-low bar with its open and close ticks per data point. It keeps three LineStyle entries:
 * Color reads and writes only the first, while dash cap, width, dash style and line join are
 * written to all three and read from the first. The other setters raise PropertyChanged through
 * OnChanged, and changes inside the subscribed shadow are forwarded the same way. State comes from
 * an init string, from XML attributes plus a nested ShadowStyle element, or from Clone. Serialize
 * writes it back with per-property filtering. For non-Regular types, DrawBar keeps an up/down flag
 * between calls, so bars should be drawn in index order.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using System.Globalization;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;

using EvneRen.Collections;
using EvneRen.Common;
using EvneRen.Serialization;

namespace EvneRen.Controls
{
	/// <summary>
	/// Strock bar style.
	/// </summary>
	[TypeConverter(typeof(StockBarStyleConverter))]
	public class StockBarStyle : ICloneable, IXmlSerializable, IDisposable
	{
		/// <summary>
		/// Regular draws every bar with the first line style; any other value makes DrawBar pick
		/// the up or down style by comparing closing values.
		/// </summary>
		StockBarType stockType;

		/// <summary>
		/// Index 0 is the Regular style (black by default), 1 the up style (white) and 2 the down
		/// style (navy); Dispose(true) sets the array to null.
		/// </summary>
		LineStyle[] lines;
		
		/// <summary>
		/// Subscribed through OnPropertyChanged so that its changes surface as this object's
		/// PropertyChanged; the ShadowStyle setter moves that subscription.
		/// </summary>
		ShadowStyle stockBarShadow;

		/// <summary>
		/// Tick lengths in screen units, left of the bar for open and right for close; 0 makes
		/// DrawBar use Width * 4, e.g. 8 for the default width 2.
		/// </summary>
		double openLineLength;
		double closeLineLength;

		/// <summary>
		/// Lets Dispose(bool) release the line styles at most once.
		/// </summary>
		bool disposed = false;

		/// <summary>
		/// Backing delegate for PropertyChanged; it stays null until a handler is added, which
		/// OnChanged checks before invoking.
		/// </summary>
		EventHandler onChanged;

		/// <summary>
		/// Constructor.
		/// </summary>
		public StockBarStyle()
		{
			// All three lines share dash cap, width 2, solid dash and bevel join, and differ only
			// in color. The order fixes which entry is single, up and down.
			// The assembly version fills the Item elements' assembly names; {0} is the content.
			string version = typeof(StockBarStyle).Assembly.GetName().Version.ToString();
			// Each nested String.Format places the next item into the {0} of the one before,
			// building one ListDictionary of pen settings per LineStyle.
			this.lines = new LineStyle[] {
											 new LineStyle(String.Format("<Items type=\"System.Collections.ArrayList\">{0}</Items>",
												 String.Format("<Item type=\"EvneRen.Controls.LineStyle\" assembly=\"EvneRen.ChartControl, Version={1}, Culture=neutral, PublicKeyToken=67370b01db3a0e95\"><items type=\"System.Collections.Specialized.ListDictionary\">{0}</items></Item>",
												 String.Format("<item key=\"Color\" type=\"System.Drawing.Color\"><items Name=\"Color\" Value=\"Black\"></items></item>{0}",
												 String.Format("<item key=\"DashCap\" type=\"System.Drawing.Drawing2D.DashCap\"><items Name=\"Flat\" Value=\"0\"></items></item>{0}",
												 String.Format("<item key=\"Width\" type=\"System.Int32\"><items Name=\"Width\" Value=\"2\"></items></item>{0}",
												 String.Format("<item key=\"DashStyle\" type=\"System.Drawing.Drawing2D.DashStyle\"><items Name=\"Solid\" Value=\"0\"></items></item>{0}",
												 String.Format("<item key=\"LineJoin\" type=\"System.Drawing.Drawing2D.LineJoin\"><items Name=\"Bevel\" Value=\"2\"></items></item>"))))), version))), 
											 new LineStyle(String.Format("<Items type=\"System.Collections.ArrayList\">{0}</Items>",
												 String.Format("<Item type=\"EvneRen.Controls.LineStyle\" assembly=\"EvneRen.ChartControl, Version={1}, Culture=neutral, PublicKeyToken=67370b01db3a0e95\"><items type=\"System.Collections.Specialized.ListDictionary\">{0}</items></Item>",
												 String.Format("<item key=\"Color\" type=\"System.Drawing.Color\"><items Name=\"Color\" Value=\"White\"></items></item>{0}",
												 String.Format("<item key=\"DashCap\" type=\"System.Drawing.Drawing2D.DashCap\"><items Name=\"Flat\" Value=\"0\"></items></item>{0}",
												 String.Format("<item key=\"Width\" type=\"System.Int32\"><items Name=\"Width\" Value=\"2\"></items></item>{0}",
												 String.Format("<item key=\"DashStyle\" type=\"System.Drawing.Drawing2D.DashStyle\"><items Name=\"Solid\" Value=\"0\"></items></item>{0}",
												 String.Format("<item key=\"LineJoin\" type=\"System.Drawing.Drawing2D.LineJoin\"><items Name=\"Bevel\" Value=\"2\"></items></item>"))))), version))), 
											 new LineStyle(String.Format("<Items type=\"System.Collections.ArrayList\">{0}</Items>",
												 String.Format("<Item type=\"EvneRen.Controls.LineStyle\" assembly=\"EvneRen.ChartControl, Version={1}, Culture=neutral, PublicKeyToken=67370b01db3a0e95\"><items type=\"System.Collections.Specialized.ListDictionary\">{0}</items></Item>",
												 String.Format("<item key=\"Color\" type=\"System.Drawing.Color\"><items Name=\"Color\" Value=\"Navy\"></items></item>{0}",
												 String.Format("<item key=\"DashCap\" type=\"System.Drawing.Drawing2D.DashCap\"><items Name=\"Flat\" Value=\"0\"></items></item>{0}",
												 String.Format("<item key=\"Width\" type=\"System.Int32\"><items Name=\"Width\" Value=\"2\"></items></item>{0}",
												 String.Format("<item key=\"DashStyle\" type=\"System.Drawing.Drawing2D.DashStyle\"><items Name=\"Solid\" Value=\"0\"></items></item>{0}",
												 String.Format("<item key=\"LineJoin\" type=\"System.Drawing.Drawing2D.LineJoin\"><items Name=\"Bevel\" Value=\"2\"></items></item>"))))), version))) 
			};

			// The same init string appears in the DefaultValue attribute of the ShadowStyle
			// property, so designer defaults and the constructor agree.
			this.stockBarShadow = new ShadowStyle("<InitString><item Name='ShadowType' Value='None'></item><item Name='Scale' Value='100'></item><item Name='Offset' Value='2,2'></item><item Name='Color' Value='200,100,100,100'></item></InitString>");

			// Later changes to this default shadow raise this object's PropertyChanged until the
			// ShadowStyle setter replaces it.
			this.stockBarShadow.PropertyChanged += new EventHandler(OnPropertyChanged);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="initString">Initialization string.</param>
		internal StockBarStyle(string initString): this()
		{
			// Runs after the default constructor, so any property the string omits keeps its
			// default; each value found goes through the public setter.
			this.LoadFromInitString(initString);
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~StockBarStyle() {
			// The finalizer passes false, so only the disposed flag is set and the LineStyle
			// objects are left alone.
			this.Dispose(false);
		}

		/// <summary>
		/// Color of bar
		/// </summary>
		[Description("Indicated the bar color.")]
		[DefaultValue(typeof(Color), "Black")]
		[Editor(typeof(ColorEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public Color Color
		{
			get
			{
				// Only the first (Regular) style's color is exposed; the up and down colors are
				// not set through this property.
				return this.lines[0].Color;
			}
			set
			{
				lines[0].Color = value;
				OnChanged();
			}
		}

		/// <summary>
		/// Dash cap of line
		/// </summary>
		[Description("Indicated the dash cap.")]
		[DefaultValue(DashCap.Flat)]
		public DashCap DashCap
		{
			get
			{
				return this.lines[0].DashCap;
			}
			set
			{
				// Written to all three styles so Regular, up and down bars share one dash cap; the
				// getter reads the first.
				foreach (LineStyle style in lines) {
					style.DashCap = value;
				}
				OnChanged();
			}
		}
		
		/// <summary>
		/// Width of line
		/// </summary>
		[Description("Indicated the width of line.")]
		[DefaultValue(2)]
		public int Width
		{
			get
			{
				return this.lines[0].Width;
			}
			set
			{
				// Only widths 1 to 5 are accepted; e.g. 6 throws before any style changes and
				// before PropertyChanged is raised.
				if ((value < 1) || (value > 5))
					throw new ArgumentOutOfRangeException(String.Format("Width of the line must be between {0} and {1}.", 1, 5));

				foreach (LineStyle style in lines)
				{
					style.Width = value;
				}
				OnChanged();
			}
		}

		/// <summary>
		/// Dash style of line
		/// </summary>
		[Description("Indicated the dash style.")]
		[DefaultValue(DashStyle.Solid)]
		public DashStyle DashStyle
		{
			get
			{
				return this.lines[0].DashStyle;
			}
			set
			{
				// Like DashCap, written to all three styles and read from the first.
				foreach (LineStyle style in lines)
				{
					style.DashStyle = value;
				}
				OnChanged();
			}
		}
		
		/// <summary>
		/// Line joint style
		/// </summary>
		[Description("Indicated the line join.")]
		[DefaultValue(LineJoin.Bevel)]
		public LineJoin LineJoin
		{
			get
			{
				return this.lines[0].LineJoin;
			}
			set
			{
				foreach (LineStyle style in lines)
				{
					style.LineJoin = value;
				}
				OnChanged();
			}
		}

		/// <summary>
		/// Current stock bar type
		/// </summary>
		[Description("Indicated the chart type (Regular or Custom).")]
		[DefaultValue(StockBarType.Regular)]
		public StockBarType ChartType
		{
			get
			{
				return this.stockType;
			}
			set
			{
				// The up/down flag used by DrawBar is not reset here; a non-Regular draw at index
				// 0 sets it to up.
				this.stockType = value;
				OnChanged();
			}
		}

		/// <summary>
		/// Shadow style of a bar
		/// </summary>
		[Category("Appearance")]
		[Description("Indicates a shadow style for a bar.")]
		[DefaultValue(typeof(ShadowStyleConverter), "<InitString><item Name='ShadowType' Value='None'></item><item Name='Scale' Value='100'></item><item Name='Offset' Value='2,2'></item><item Name='Color' Value='200,100,100,100'></item></InitString>")]
		public ShadowStyle ShadowStyle
		{
			get
			{
				return this.stockBarShadow;
			}
			set
			{
				// The handler is moved from the old shadow to the new one, so the new shadow's
				// changes reach PropertyChanged.
				if( this.stockBarShadow != null )
					this.stockBarShadow.PropertyChanged -= new EventHandler(OnPropertyChanged);				
				
				// A null value is stored as is; Equals, Clone, Serialize and DrawBar call into the
				// shadow, so they need it non-null.
				this.stockBarShadow = value;
				
				if( this.stockBarShadow != null )
					this.stockBarShadow.PropertyChanged += new EventHandler(OnPropertyChanged);				
			}
		}

		/// <summary>
		/// Line length of the Open price
		/// </summary>
		[Category("Open")]
		[Description("Specifies a lenght of the line of opening price.")]
		[DefaultValue(0.000000)]
		public double OpenLineLength
		{
			get
			{
				return this.openLineLength;
			}
			set
			{
				// No range check is made; in DrawBar, 0 selects the Width * 4 default and a
				// negative value puts the open tick on the right of the bar.
				this.openLineLength = value;
				OnChanged();
			}
		}

		/// <summary>
		/// Line length of the Close price
		/// </summary>
		[Category("Close")]
		[Description("Indicates the a lenght of the line of closing price.")]
		[DefaultValue(0.000000)]
		public double CloseLineLength
		{
			get
			{
				return this.closeLineLength;
			}
			set
			{
				this.closeLineLength = value;
				OnChanged();
			}
		}

		/// <summary>
		/// Comapre two objects
		/// </summary>
		/// <param name="obj">Object to compare with</param>
		/// <returns>True, if equals, otherwise False</returns>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			
			StockBarStyle bs = obj as StockBarStyle;
			
			if (bs == null)
				return false;

			// Compares through the properties, so the pen settings come from the first line style
			// only; the shadow is compared with its own Equals.
			return (this.Color == bs.Color)
				&& (this.DashCap == bs.DashCap)
				&& (this.Width == bs.Width)
				&& (this.DashStyle == bs.DashStyle)
				&& (this.LineJoin == bs.LineJoin)
				&& (this.stockType == bs.stockType)
				&& (this.stockBarShadow.Equals(bs.stockBarShadow))
				&& (this.openLineLength == bs.openLineLength)
				&& (this.closeLineLength == bs.closeLineLength);
		}

		/// <summary>
		/// Get hash code
		/// </summary>
		/// <returns>Hash code</returns>
		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		/// <summary>
		/// Initialize object from a string
		/// </summary>
		/// <param name="barStyle">String to initialize</param>
		internal void LoadFromInitString(string barStyle)
		{
			// Expects a root element whose children carry Name and Value attributes, e.g.
			// <InitString><item Name='Width' Value='3'/></InitString> sets Width to 3; names it
			// does not know are skipped.
			ChartControl.WriteDebugInfo( "StockBarStyle::InitFromSting - begin" );

			ChartControl.WriteDebugInfo( "  String: " + barStyle );
			
            try 
            {
                XmlDocument xd = new XmlDocument();

                xd.LoadXml(barStyle);

                ColorConverter cnvClr = new ColorConverter();
                // Parsing follows en-US rules whatever the thread culture is, so an OpenLineLength
                // of '2.5' reads as 2.5.
                CultureInfo currentCulture = new CultureInfo( "en-US" );

                // Only the direct children of the document's first node are visited; deeper
                // elements are never read.
                for (XmlNode xnNode = xd.FirstChild.FirstChild; xnNode != null; xnNode = xnNode.NextSibling)
                {
					XmlAttributeCollection xmlAttrInfo = xnNode.Attributes;

					XmlAttribute attrItemName = xmlAttrInfo["Name"];
					XmlAttribute attrItemValue = xmlAttrInfo["Value"];

					if (attrItemName != null)
						ChartControl.WriteDebugInfo("  attrItemName.Value: " + attrItemName.Value );
					else
						ChartControl.WriteDebugInfo("  attrItemName is null");

					if (attrItemValue != null)
						ChartControl.WriteDebugInfo("  attrItemValue.Value: " + attrItemValue.Value );
					else
						ChartControl.WriteDebugInfo("  attrItemValue is null");

					// Each value passes through its setter, which validates and raises
					// PropertyChanged; an out-of-range Width or an unknown enum name throws and
					// stops the loop, leaving earlier items applied.
					if (attrItemName.Value == "Color")
						this.Color = (Color)cnvClr.ConvertFrom(null, currentCulture, attrItemValue.Value.ToString());
					else if (attrItemName.Value == "DashCap")
						this.DashCap = (DashCap)Enum.Parse(typeof(DashCap), attrItemValue.Value.ToString());
					else if (attrItemName.Value == "Width")
						this.Width = int.Parse(attrItemValue.Value.ToString(), NumberStyles.Number);
					else if (attrItemName.Value == "DashStyle")
						this.DashStyle = (DashStyle)Enum.Parse(typeof(DashStyle), attrItemValue.Value.ToString());
					else if (attrItemName.Value == "LineJoin")
						this.LineJoin = (LineJoin)Enum.Parse(typeof(LineJoin), attrItemValue.Value.ToString());
					else if (attrItemName.Value == "ChartType")
						this.ChartType = (StockBarType)Enum.Parse(typeof(StockBarType), attrItemValue.Value.ToString());
					else if (attrItemName.Value == "OpenLineLength")
						this.OpenLineLength = Double.Parse(attrItemValue.Value.ToString(), NumberStyles.Float, currentCulture);
					else if (attrItemName.Value == "CloseLineLength")
						this.CloseLineLength = Double.Parse(attrItemValue.Value.ToString(), NumberStyles.Float, currentCulture);
                }
            }
            catch (Exception ex)
            {
				// The error and any inner exception are logged, then rethrown with throw;, which
				// keeps the original stack trace.
				ChartControl.WriteDebugInfo( "  An error occured while StockBarStyle::InitFromSting parsed string." );
				ChartControl.WriteDebugInfo( ex.ToString() );
				if (ex.InnerException != null)
				{
					ChartControl.WriteDebugInfo( "  Inner Exception: " );
					ChartControl.WriteDebugInfo( ex.InnerException.ToString() );
				}
                throw;
            }
		}

		private void OnPropertyChanged( object sender, EventArgs e )
		{
			// Forwards a change in the shadow as this object's own change, with this object as
			// sender.
			this.OnChanged();
		}
		
		/// <summary>
		///		Call PropertyChanged event
		/// </summary>
		private void OnChanged()
		{
			// Raises with EventArgs.Empty; with no handlers attached nothing happens.
			if (this.onChanged != null)
				this.onChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Create copy of obejct
		/// </summary>
		/// <returns>Copy of obejct</returns>
		public object Clone()
		{
			// Starts from a fresh default object, so the up and down styles take their constructor
			// colors; it has no subscribers yet, so the setters below raise no events.
			StockBarStyle bs = new StockBarStyle();

			bs.Color = this.Color;
			bs.DashCap = this.DashCap;
			bs.DashStyle = this.DashStyle;
			bs.LineJoin = this.LineJoin;
			bs.Width = this.Width;
			bs.stockType = this.stockType;
			// The shadow is cloned rather than assigned, so the copy does not hold the same
			// ShadowStyle reference.
			bs.stockBarShadow = (ShadowStyle)this.stockBarShadow.Clone();
			bs.openLineLength = this.openLineLength;
			bs.closeLineLength = this.closeLineLength;

			return bs;
		}

		// Flag: Whether or not the we are drawing a down line or up line
		bool drawUpLine = false;

		/// <summary>
		/// Draws the bar.
		/// </summary>
		/// <param name="dps">DataPointCollection</param>
		/// <param name="index">Index of item</param>
		/// <param name="xAxis">Horisontal axis</param>
		/// <param name="yAxis">Vertical axis</param>
		/// <param name="rc">Rectangle</param>
		/// <param name="painter">Paint manager</param>
		internal void DrawBar(StockDataPointCollection dps, int index, Axis xAxis, Axis yAxis, RectangleF rc, PaintManager painter)
		{
			// Draws shadows first and then lines so the lines sit on top; the vertical line runs
			// between the converted high and low values at the center of rc.
			StockDataPoint sdp = dps[index];
			
			float highValue = yAxis.CoordinateConverter.FromDoubleToScreen(sdp.HighValue);
			float lowValue = yAxis.CoordinateConverter.FromDoubleToScreen(sdp.LowValue);
			// Horizontal center of the bar, e.g. rc.X 10 and rc.Width 6 give 13.
			float pos = rc.X + rc.Width / 2;

			LineStyle ls;

			if (this.ChartType == StockBarType.Regular)
			{
				ls = this.lines[0];
			}
			else
			{
				// Get the value to compare
				if (index == 0)
					this.drawUpLine = true;
				else
				{
					// A higher close than the previous point means up and a lower close means
					// down; an equal close keeps the flag from the last call, and index 0 always
					// starts as up.
					StockDataPoint sdpPrev = dps[index - 1];
					if (sdp.CloseValue > sdpPrev.CloseValue)
					{
						this.drawUpLine = true;
					}
					if (sdp.CloseValue < sdpPrev.CloseValue)
					{
						this.drawUpLine = false;
					}
				}
				// lines[1] is used for up bars and lines[2] for down bars.
				ls = this.drawUpLine ? this.lines[1] : this.lines[2];
			}
			
			// Open and close value lines
			float openY = (sdp.OpenValue > sdp.CloseValue) ? rc.Top : rc.Bottom;
			// The ticks take rc's top or bottom rather than converted open/close values; when open
			// exceeds close (e.g. open 12, close 10), open goes to rc.Top and close to rc.Bottom,
			// since screen Y grows downward.
			float closeY = (sdp.OpenValue > sdp.CloseValue) ? rc.Bottom : rc.Top;
			
			// Create line object and shadow line object
			Pen pen = ls.Pen;
			Pen penOpen = ls.Pen;
			Pen penClose = ls.Pen;

			double openLineLength = OpenLineLength;
			double closeLineLength = CloseLineLength;

			// A zero length falls back to four times the width; with Width 2 each tick is 8 units
			// long.
			if (openLineLength == 0)
				openLineLength = Width * 4;
			if (closeLineLength == 0)
				closeLineLength = Width * 4;

			// Draw shadows
			painter.DrawLineShadow( new PointF( pos, openY ), new PointF((float)(pos - openLineLength), openY), penOpen, this.stockBarShadow);
			// The close tick's shadow runs to the right of the center and the open tick's shadow
			// to the left, mirroring the lines drawn below.
			painter.DrawLineShadow( new PointF( pos, closeY ), new PointF((float)(pos + closeLineLength), closeY), penClose, this.stockBarShadow);
			painter.DrawLineShadow( new PointF( pos, highValue ), new PointF(pos, lowValue), pen, this.stockBarShadow);

			// Draw lines
			if (highValue != lowValue)
			{
				painter.DrawLine( new PointF( pos, openY ), new PointF((float)(pos - openLineLength), openY), ls, null );
				painter.DrawLine( new PointF( pos, closeY ), new PointF((float)(pos + closeLineLength), closeY), ls, null );
			}
			else
			{
				// When high and low map to the same screen Y, the ticks merge into one horizontal
				// line at openY, from pos minus the open length to pos plus the close length.
				painter.DrawLine( new PointF( (float)(pos - openLineLength), openY ), new PointF((float)(pos + closeLineLength), openY), ls, null );
			}
			// The high-low line is drawn in every case, last, over the ticks.
			painter.DrawLine( new PointF( pos, highValue ), new PointF(pos, lowValue), ls, null );
		}

		#region Properties Changed Event Handler

		/// <summary>
		/// PropertyChanged event.
		/// </summary>
		public event EventHandler PropertyChanged
		{
			// Synchronized locks on this instance for add and remove, so concurrent subscriptions
			// do not overwrite each other's changes to the delegate.
			[MethodImpl(MethodImplOptions.Synchronized)]
				add
			{
				this.onChanged += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
				remove
			{
				this.onChanged -= value;
			}
		}

		#endregion

		#region Serialization/Deserialization

		/// <summary>
		/// Serialize object into XML writer
		/// </summary>
		/// <param name="tw">XML writer</param>
		public void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)
		{
			// The filter list for this node is looked up under the key "StockBarStyle"; with no
			// dictionary, every property is written.
			StringCollection propertyTagHi = new StringCollection();
			string nodeName = "StockBarStyle";
			bool essential = false;

			if( propsDictionary != null )
				propertyTagHi = (StringCollection)propsDictionary[nodeName];

			// In exclusion mode (serializeSelected false), listing the node's own name skips the
			// whole object.
			if( serializeSelected == false && propertyTagHi != null && propertyTagHi.Contains(nodeName))
				return;

			// In selection mode, a dictionary with no entry for this node writes nothing.
			if( serializeSelected == true && propsDictionary != null && propertyTagHi == null )
				return;

			// In selection mode, listing the node's own name marks it essential, so every property
			// below is written.
			if( serializeSelected == true && propertyTagHi != null && propertyTagHi.Contains(nodeName))
				essential = true;
			
			SizeConverter sizeConv = new SizeConverter();
			ColorConverter colorConv = new ColorConverter();
			
			// A property is written when there is no filter, when the node is essential, when it
			// is listed in selection mode, or when it is not listed in exclusion mode; e.g. an
			// exclusion list of "Width" writes all but Width.
			if( propsDictionary == null || propertyTagHi == null || essential || (serializeSelected == true && propertyTagHi.Contains("Color") || serializeSelected == false && !propertyTagHi.Contains("Color")))
				tw.WriteAttributeString("Color", (string)colorConv.ConvertTo(null, culture, this.Color, typeof(string)));

			if( propsDictionary == null || propertyTagHi == null || essential || (serializeSelected == true && propertyTagHi.Contains("DashCap") || serializeSelected == false && !propertyTagHi.Contains("DashCap")))
				tw.WriteAttributeString("DashCap", this.DashCap.ToString());

			if( propsDictionary == null || propertyTagHi == null || essential || (serializeSelected == true && propertyTagHi.Contains("Width") || serializeSelected == false && !propertyTagHi.Contains("Width")))
				tw.WriteAttributeString("Width", this.Width.ToString());

			if( propsDictionary == null || propertyTagHi == null || essential || (serializeSelected == true && propertyTagHi.Contains("DashStyle") || serializeSelected == false && !propertyTagHi.Contains("DashStyle")))
				tw.WriteAttributeString("DashStyle", this.DashStyle.ToString());

			if( propsDictionary == null || propertyTagHi == null || essential || (serializeSelected == true && propertyTagHi.Contains("LineJoin") || serializeSelected == false && !propertyTagHi.Contains("LineJoin")))
				tw.WriteAttributeString("LineJoin", this.LineJoin.ToString());

			if( propsDictionary == null || propertyTagHi == null || essential || (serializeSelected == true && propertyTagHi.Contains("ChartType") || serializeSelected == false && !propertyTagHi.Contains("ChartType")))
				tw.WriteAttributeString("ChartType", this.ChartType.ToString());

			string propNameToSerialize = "OpenLineLength";
			if( propsDictionary == null || propertyTagHi == null || essential || (serializeSelected == true && propertyTagHi.Contains(propNameToSerialize) || serializeSelected == false && !propertyTagHi.Contains(propNameToSerialize)))
				tw.WriteAttributeString(propNameToSerialize, this.OpenLineLength.ToString(culture));

			propNameToSerialize = "CloseLineLength";
			if( propsDictionary == null || propertyTagHi == null || essential || (serializeSelected == true && propertyTagHi.Contains(propNameToSerialize) || serializeSelected == false && !propertyTagHi.Contains(propNameToSerialize)))
				tw.WriteAttributeString(propNameToSerialize, this.CloseLineLength.ToString(culture));

			//**Shadow
			propNameToSerialize = "ShadowStyle";
			if( propsDictionary == null || propertyTagHi == null || essential || (serializeSelected == true && propertyTagHi.Contains(propNameToSerialize) || serializeSelected == false && !propertyTagHi.Contains(propNameToSerialize)))
			{
				// The shadow goes in a child element after all attributes, because XmlTextWriter
				// cannot add attributes once child content has started; Deserialize finds it by
				// this element name.
				tw.WriteStartElement( propNameToSerialize );
				this.ShadowStyle.Serialize(tw, propsDictionary, serializeSelected, culture );
				tw.WriteEndElement();
			}
		}

		/// <summary>
		/// Deserialize object from XML reader
		/// </summary>
		/// <param name="tr">XML reader with serialized object</param>
		public void Deserialize(XmlTextReader tr, CultureInfo culture)
		{
			// The caller names the wrapping element (StockSeries writes "stockBarStyle"), so the
			// loop below stops at the end tag of the element the reader stands on.
			string endElementName = tr.Name;

			ColorConverter colorConv = new ColorConverter();

			// An absent attribute leaves the current value, so partial XML overrides only what it
			// names.
			if (tr.GetAttribute("Color") != null)
				this.Color = (Color)(colorConv.ConvertFrom( null, culture, tr.GetAttribute("Color") ));
			
			if (tr.GetAttribute("DashCap") != null)
				this.DashCap = (DashCap)Enum.Parse(typeof(DashCap), tr.GetAttribute("DashCap"));

			// Width still passes through the 1 to 5 check in its setter.
			if (tr.GetAttribute("Width") != null)
				this.Width = int.Parse(tr.GetAttribute("Width"), culture );

			if (tr.GetAttribute("DashStyle") != null)
				this.DashStyle = (DashStyle)Enum.Parse(typeof(DashStyle), tr.GetAttribute("DashStyle"));

			if (tr.GetAttribute("LineJoin") != null)
				this.LineJoin = (LineJoin)Enum.Parse(typeof(LineJoin), tr.GetAttribute("LineJoin"));

			if (tr.GetAttribute("ChartType") != null)
				this.ChartType = (StockBarType)Enum.Parse(typeof(StockBarType), tr.GetAttribute("ChartType"));

			if (tr.GetAttribute("OpenLineLength") != null)
				this.OpenLineLength = double.Parse(tr.GetAttribute("OpenLineLength"), culture );

			if (tr.GetAttribute("CloseLineLength") != null)
				this.CloseLineLength = double.Parse(tr.GetAttribute("CloseLineLength"), culture );
			
			// An empty element has no end tag, so reading further would move past this object into
			// the caller's content.
			if( tr.IsEmptyElement )
				return;

			while (true)
			{
				// Only ShadowStyle child elements are handled; any other node is read past until
				// the end tag matching the starting element.
				tr.Read();

				if (tr.NodeType == XmlNodeType.Element && tr.Name == "ShadowStyle")
					this.ShadowStyle.Deserialize(tr, culture );

				else if (tr.NodeType == XmlNodeType.EndElement && tr.Name == endElementName )
					break;
			}

			return;
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		///		Dispose object
		/// </summary>
		public void Dispose()
		{
			// Releases the line styles, then tells the GC that the finalizer no longer needs to
			// run.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		///		Dispose object
		/// </summary>
		protected virtual void Dispose(bool disposing) 
		{
			if( this.disposed )
				return;

			if (disposing)
			{
				// This is a good place to free any disposable resources
				// (e.g. brush, pen, etc.).
				if (this.lines != null)
				{
					// Each LineStyle is disposed only on the explicit path, and null entries are
					// skipped.
					foreach (LineStyle ls in this.lines)
						if (ls != null)
							ls.Dispose();
					this.lines = null;
				}
			}
            // Set on both paths, so a later Dispose call returns at once.
            this.disposed = true;
		}
		#endregion
	}
}
