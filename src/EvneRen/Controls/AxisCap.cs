/*
 * Holds the settings for the cap drawn at the end of a chart axis (shape style, size, fill,
 * outline and a curve coefficient) and draws it through a PaintManager as two lines, an ellipse, a
 * filled triangle or a curved arrow. A cap can be built from defaults or from an XML init string,
 * copied with Clone, compared with Equals, and written to or read from XML attributes and child
 * elements. Setting any of its properties raises PropertyChanged. Changes made inside the nested
 * fill or line style are forwarded as PropertyChanged only when ChartControl.DetectDebugMode()
 * returned true at the time the handler was attached.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;
using System.Globalization;

using EvneRen.Common;

namespace EvneRen.Controls
{
	/// <summary>
	/// Represents the cap drawn at the end of a chart axis.
	/// </summary>
	[TypeConverter(typeof(AxisCapConverter))]
	public class AxisCap : ICloneable,EvneRen.Serialization.IXmlSerializable
	{
		/// <summary>
		/// These defaults are shared by every instance, so each constructor takes a Clone of the
		/// fill and line defaults rather than storing the shared objects themselves.
		/// </summary>
		private static readonly System.Drawing.Size DefaultSize = TextValueConverters.ConvertToSize("20,10");
		private static readonly FillStyle DefaultFillStyle = new FillStyle("<InitString><item Name='BeginColor' Value='Black'></item><item Name='EndColor' Value='White'></item><item Name='GradientStyle' Value='DiagonalUp'></item><item Name='BlendFocus' Value='0'></item><item Name='BackColor' Value='Black'></item><item Name='ForeColor' Value='Black'></item><item Name='HatchStyle' Value='LargeGrid'></item><item Name='ImagePosition' Value='Tile'></item><item Name='FillType' Value='Color'></item></InitString>");
		private static readonly LineStyle DefaultLineStyle = new LineStyle("<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>");
		private AxisCapStyle style;
		private Size size;
		private FillStyle fillStyle;
		private LineStyle lineStyle;
		/// <summary>
		/// Fraction of the cap's height (vertical axis) or width (horizontal axis) that sets where
		/// the curve's middle point lies in FiguredArrow style; the setter does not check the
		/// documented 0 to 1 range.
		/// </summary>
		private float splineKoeff;
		/// <summary>
		/// Constructs a new instance of AxisCap class
		/// </summary>
		public AxisCap()
		{
			this.style=AxisCapStyle.Arrow;
			this.size=DefaultSize;
			this.fillStyle=(FillStyle)DefaultFillStyle.Clone();
			this.lineStyle=(LineStyle)DefaultLineStyle.Clone();
			this.splineKoeff=0.66f;

			// Forwarding of nested style changes is wired only in debug mode; otherwise editing
			// FillStyle or LineStyle contents raises no PropertyChanged on the cap.
			if(ChartControl.DetectDebugMode())
			{
				this.fillStyle.PropertyChanged+=new EventHandler(this.OnFillStyleChanged);
				this.lineStyle.PropertyChanged+=new EventHandler(this.OnLineStyleChanged);
			}
		}
		/// <summary>
		/// Starts from the same defaults as the public constructor, without the forwarding hooks,
		/// and then overlays the values found in the init string; any item not present keeps its
		/// default.
		/// </summary>
		internal AxisCap(string initString)
		{
			this.style=AxisCapStyle.Arrow;
			this.size=DefaultSize;
			this.fillStyle=(FillStyle)DefaultFillStyle.Clone();
			this.lineStyle=(LineStyle)DefaultLineStyle.Clone();
			this.splineKoeff=0.66f;

			this.LoadInitString(initString);
		}
		/// <summary>
		/// The style that is used to draw the axis cap.
		/// </summary>
		[Description("Indicated the style of the axis cap.")]
		[DefaultValue(AxisCapStyle.Arrow)]
		public AxisCapStyle Style
		{
			get{return this.style;}
			set{this.style=value;this.OnPropertyChanged();}
		}
		/// <summary>
		/// The size of the place which occupied by the axis cap.
		/// </summary>
		[Description("Indicated the size of the area occupied by the axis cap.")]
		public System.Drawing.Size Size
		{
			get{return this.size;}
			set{this.size=value;this.OnPropertyChanged();}
		}
		/// <summary>
		/// Fill style of the axis cap.
		/// </summary>
		[DefaultValue(typeof(DefaultFillStyle),"<InitString><item Name='BeginColor' Value='Black'></item><item Name='EndColor' Value='White'></item><item Name='GradientStyle' Value='DiagonalUp'></item><item Name='BlendFocus' Value='0'></item><item Name='BackColor' Value='Black'></item><item Name='ForeColor' Value='Black'></item><item Name='HatchStyle' Value='LargeGrid'></item><item Name='ImagePosition' Value='Tile'></item><item Name='FillType' Value='Color'></item></InitString>")]
		[Description("Indicated the fill style of the axis cap.")]
		public FillStyle FillStyle
		{
			get{return this.fillStyle;}
			set
			{
				// The handler is removed from the old style before it is replaced, so later edits
				// to a detached style no longer raise this cap's event; removal works with a fresh
				// delegate because delegates compare equal by target and method.
				if(ChartControl.DetectDebugMode() && this.fillStyle!=null)
				{
					this.fillStyle.PropertyChanged-=new EventHandler(this.OnFillStyleChanged);
				}
				this.fillStyle=value;
				if(ChartControl.DetectDebugMode() && this.fillStyle!=null)
				{
					this.fillStyle.PropertyChanged+=new EventHandler(this.OnFillStyleChanged);
				}
				this.OnPropertyChanged();
			}
		}
		/// <summary>
		/// Line style of the border of the axis cap.
		/// </summary>
		[DefaultValue(typeof(DefaultLineStyle),"<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>")]
		[Description("Indicated the line style of the border of the axis cap.")]
		public LineStyle LineStyle
		{
			get{return this.lineStyle;}
			set
			{
				if(ChartControl.DetectDebugMode() && this.lineStyle!=null)
				{
					this.lineStyle.PropertyChanged-=new EventHandler(this.OnLineStyleChanged);
				}
				this.lineStyle=value;
				if(ChartControl.DetectDebugMode() && this.lineStyle!=null)
				{
					this.lineStyle.PropertyChanged+=new EventHandler(this.OnLineStyleChanged);
				}
				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// The coefficient that is used to draw a figured arrow.
		/// The coefficient takes values from 0 to 1.
		/// </summary>
		[Description("Indicated the coefficient that is used to draw a figured arrow. The coefficient takes values from 0 to 1.")]
		[DefaultValue(0.66f)]
		public float SplineKoeff
		{
			get{return this.splineKoeff;}
			set
			{
				this.splineKoeff=value;
				this.OnPropertyChanged();
			}
		}
		/// <summary>
		/// Indicates whether this instance of axis cap class 
		/// contains the same values as an otrher instance.
		/// </summary>
		/// <param name="obj">Objct to test for equality.</param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			if(obj==null)
			{
				return false;
			}
			AxisCap _axisCap=obj as AxisCap;
			if(_axisCap==null)
			{
				return false;
			}
			// Value comparison of all five settings; nested styles are compared with their own
			// Equals.
			return ((this.style==_axisCap.style) &&
				(this.size==_axisCap.size) &&
				(this.fillStyle.Equals(_axisCap.fillStyle)) &&
				(this.lineStyle.Equals(_axisCap.lineStyle)) &&
				(this.splineKoeff==_axisCap.splineKoeff));
		}
		/// <summary>
		/// Gets the HashCode of the object
		/// </summary>
		/// <returns>Hash code</returns>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		/// <summary>
		/// Expects a root element whose children each carry Name and Value attributes, for example
		/// an item with Name 'Style' and Value 'Circle' sets the style to Circle. FillStyle and
		/// LineStyle items pass the item's whole outer XML to the style constructor, replacing the
		/// current style objects. Unmatched names, including Size, are ignored.
		/// </summary>
		internal void LoadInitString(string initString)
		{
			XmlDocument _xmlDocument=new XmlDocument();
			_xmlDocument.LoadXml(initString);
			XmlNode _xmlNode=_xmlDocument.FirstChild.FirstChild;
			while(_xmlNode!=null)
			{
				XmlAttributeCollection _xmlAttributeCollection=_xmlNode.Attributes;
				XmlAttribute _xmlAttributeName=_xmlAttributeCollection["Name"];
				XmlAttribute _xmlAttributeValue=_xmlAttributeCollection["Value"];
				if(_xmlAttributeName.Value=="Style")
				{
					this.style=(AxisCapStyle)System.Enum.Parse(typeof(AxisCapStyle),_xmlAttributeValue.Value.ToString());
				}else if(_xmlAttributeName.Value=="FillStyle")
				{
					this.fillStyle=new FillStyle(_xmlNode.OuterXml);
				}else if(_xmlAttributeName.Value=="LineStyle")
				{
					this.lineStyle=new LineStyle(_xmlNode.OuterXml);
				}else if(_xmlAttributeName.Value=="SplineKoeff")
				{
					try
					{
						// Parsed with en-US numbers and only a decimal point allowed, so "0.5"
						// gives 0.5, while a sign, a comma decimal or an exponent throws and is
						// swallowed, leaving the previous value.
						this.splineKoeff=float.Parse(_xmlAttributeValue.Value.ToString(),NumberStyles.AllowDecimalPoint,new CultureInfo("en-US",false).NumberFormat);
					}
					catch(Exception){}
				}
				_xmlNode=_xmlNode.NextSibling;
			}
		}
		private void OnPropertyChanged()
		{
			if(this.PropertyChanged!=null)
			{
				this.PropertyChanged(this,EventArgs.Empty);
			}
		}
		private void OnFillStyleChanged(object sender,EventArgs e)
		{
			this.OnPropertyChanged();
		}
		private void OnLineStyleChanged(object sender,EventArgs e)
		{
			this.OnPropertyChanged();
		}
		/// <summary>
		/// Draws the axis cap.
		/// </summary>
		/// <param name="paintManager">Paint manager used for drawing.</param>
		/// <param name="location">Position of the control nose.</param>
		/// <param name="vertical">True for a vertical axis, false for a horizontal one.</param>
		public void Draw(EvneRen.Common.PaintManager paintManager,PointF location,bool vertical)
		{
			// Vertical: the tip is at location and the base lies Height below it (GDI+ y grows
			// downward), split half Width either side. With size 20x10 at (100,50): point0
			// (90,60), point1 (100,50), point2 (110,60). Width/2 and Height/2 are integer
			// divisions, so width 21 still gives 10.
			PointF point0,point1,point2;
			if(vertical)
			{
				point0=new PointF(location.X-this.size.Width/2,location.Y+this.size.Height);
				point1=new PointF(location.X,location.Y);
				point2=new PointF(location.X+this.size.Width/2,location.Y+this.size.Height);
			}
			else
			{
				// Horizontal: the base lies Width to the left of the tip. With size 20x10 at
				// (100,50): point0 (80,45), point2 (80,55).
				point0=new PointF(location.X-this.size.Width,location.Y-this.size.Height/2);
				point1=new PointF(location.X,location.Y);
				point2=new PointF(location.X-this.size.Width,location.Y+this.size.Height/2);
			}
			switch(this.style)
			{
				// Arrow draws only the two outline strokes meeting at the tip; the fill style is
				// not used. Any style value without a case draws nothing.
				case AxisCapStyle.Arrow:
					paintManager.DrawLine(point0,point1,this.lineStyle,null);
					paintManager.DrawLine(point1,point2,this.lineStyle,null);
					break;
				case AxisCapStyle.Circle:
					RectangleF circleRectangle;
					// The ellipse's bounding box sits behind the tip, on the same side as the
					// arrow base, so the circle touches location.
					if(vertical)
					{
						circleRectangle=new RectangleF(location.X-this.size.Width/2,location.Y,this.size.Width,this.size.Height);
					}
					else
					{
						circleRectangle=new RectangleF(location.X-this.size.Width,location.Y-this.size.Height/2,this.size.Width,this.size.Height);
					}
					paintManager.DrawEllipse(this.fillStyle,this.lineStyle,circleRectangle,null);
					break;
				case AxisCapStyle.Triangle:
					GraphicsPath triangePath=new GraphicsPath();
					triangePath.AddPolygon(new PointF[]{point0,point1,point2});
					paintManager.DrawPath(this.fillStyle,this.lineStyle,triangePath,null);
					// The path is disposed right after drawing; PaintManager is not expected to
					// keep it.
					triangePath.Dispose();
					break;
				case AxisCapStyle.FiguredArrow:
					PointF point01;
					if(vertical)
					{
						// With koeff 0.66 and height 10 on a vertical axis at (100,50), point01 is
						// (100,56.6), pulling the curved base toward the tip.
						point01=new PointF(point1.X,point1.Y+this.size.Height*this.splineKoeff);
					}
					else
					{
						point01=new PointF(point1.X-this.size.Width*this.splineKoeff,point1.Y);
					}
					GraphicsPath axisEndPath=new GraphicsPath();
					// The curve runs from one base corner through point01 to the other, then
					// straight lines go back through the tip, forming a closed arrowhead with a
					// concave base.
					axisEndPath.AddCurve(new PointF[]{point0,point01,point2});
					axisEndPath.AddLines(new PointF[]{point2,point1,point0});
					paintManager.DrawPath(this.fillStyle,this.lineStyle,axisEndPath,null);
					axisEndPath.Dispose();
					break;
			}
		}
		#region ICloneable Members

		/// <summary>
		/// Create a copy of AxisCap object.
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// Fields are assigned directly, so the copy raises no PropertyChanged; if a style here
			// is null the copy keeps the default clone made by its constructor.
			AxisCap _axisCap=new AxisCap();

			_axisCap.style=this.style;
			_axisCap.size=this.size;
			if(this.fillStyle!=null)
			{
				_axisCap.fillStyle=(FillStyle)this.fillStyle.Clone();
			}
			if(this.lineStyle!=null)
			{
				_axisCap.lineStyle=(LineStyle)this.lineStyle.Clone();
			}
			_axisCap.splineKoeff=this.splineKoeff;

			return _axisCap;
		}
		#endregion

		/// <summary>
		/// Represent the event that occured if the axis cap was changed.
		/// </summary>
		public event System.EventHandler PropertyChanged;

		#region IXmlSerializable Members

		/// <summary>
		/// Serialie the axis cap
		/// </summary>
		/// <param name="tw">XmlTextWriter</param>
		/// <param name="propsDictionary">Properties to serialize</param>
		/// <param name="serializeSelected">Serialize the listed properties or all but the listed properties</param>
		/// <param name="culture">Culture</param>
		public void Serialize(System.Xml.XmlTextWriter tw,System.Collections.IDictionary propsDictionary,bool serializeSelected,System.Globalization.CultureInfo culture)
		{
			// The dictionary maps "AxisCap" to a list of property names. In exclude mode
			// (serializeSelected false) the list names what to skip, and listing "AxisCap" skips
			// everything. In select mode the list names what to write, listing "AxisCap" writes
			// all, and a dictionary with no "AxisCap" entry writes nothing. With no dictionary at
			// all, or in exclude mode with no entry, everything is written. Example: select mode
			// with the list containing "Size" writes only the Size attribute.
			StringCollection propertiesSC=new StringCollection();
			bool allSelected=false;
			if(propsDictionary!=null)
			{
				propertiesSC=(StringCollection)propsDictionary["AxisCap"];
			}
			if(!serializeSelected && propertiesSC!=null && propertiesSC.Contains("AxisCap"))
			{
				return;
			}
			if(serializeSelected && propsDictionary!=null && propertiesSC==null)
			{
				return;
			}
			if(serializeSelected && propertiesSC!=null && propertiesSC.Contains("AxisCap"))
			{
				allSelected=true;
			}
			SizeConverter _sizeConverter=new SizeConverter();


			if(propsDictionary==null ||propertiesSC==null ||allSelected ||(serializeSelected && propertiesSC.Contains("Style")) || (!serializeSelected && !propertiesSC.Contains("Style")))
			{
				// The three attributes are written before the child elements because an XML writer
				// accepts attributes only before any element content.
				tw.WriteAttributeString("Style",this.style.ToString());
			}

			if(propsDictionary==null ||propertiesSC==null ||allSelected ||(serializeSelected && propertiesSC.Contains("Size")) || (!serializeSelected && !propertiesSC.Contains("Size")))
			{
				tw.WriteAttributeString("Size",(string)_sizeConverter.ConvertTo(null,culture,this.size,typeof(string)));
			}

			if(propsDictionary==null ||propertiesSC==null ||allSelected ||(serializeSelected && propertiesSC.Contains("SplineKoeff")) || (!serializeSelected && !propertiesSC.Contains("SplineKoeff")))
			{
				// Written with the caller's culture, and Deserialize parses with the culture it is
				// given, so both sides must use the same culture; LoadInitString instead always
				// reads en-US.
				tw.WriteAttributeString("SplineKoeff",Convert.ToString(this.splineKoeff,culture));
			}

			if(propsDictionary==null ||propertiesSC==null ||allSelected ||(serializeSelected && propertiesSC.Contains("FillStyle")) || (!serializeSelected && !propertiesSC.Contains("FillStyle")))
			{
				tw.WriteStartElement("FillStyle");
				// The nested style receives the same dictionary and mode, so it applies its own
				// filtering.
				this.fillStyle.Serialize(tw,propsDictionary,serializeSelected,culture);
				tw.WriteEndElement();
			}
			if(propsDictionary==null ||propertiesSC==null ||allSelected ||(serializeSelected && propertiesSC.Contains("LineStyle")) || (!serializeSelected && !propertiesSC.Contains("LineStyle")))
			{
				tw.WriteStartElement("LineStyle");
				this.lineStyle.Serialize(tw,propsDictionary,serializeSelected,culture);
				tw.WriteEndElement();
			}
		}
		/// <summary>
		/// Deserialie the axis cap
		/// </summary>
		/// <param name="tr">XmlTextReader</param>
		/// <param name="culture">Culture</param>
		public void Deserialize(System.Xml.XmlTextReader tr,System.Globalization.CultureInfo culture)
		{
			// The reader must be positioned on this cap's element. Attributes that are absent
			// leave the current values untouched.
			SizeConverter _sizeConverter=new SizeConverter();
			
			if (tr.GetAttribute("Style") != null)
			{
				this.style=(AxisCapStyle)System.Enum.Parse(typeof(AxisCapStyle),tr.GetAttribute("Style"));
			}

			if (tr.GetAttribute("Size") != null)
			{
				this.size = (Size)_sizeConverter.ConvertFrom(null, culture, tr.GetAttribute("Size"));
			}

			if (tr.GetAttribute("SplineKoeff") != null)
			{
				this.splineKoeff = (System.Single)float.Parse(tr.GetAttribute("SplineKoeff"),culture);
			}

			if(tr.IsEmptyElement)
			{
				return;
			}
			

			// The element name is captured before reading ahead so the loop stops at this
			// element's own end tag.
			string name=tr.Name;
			do
			{
				tr.Read();
				if(tr.NodeType==XmlNodeType.Element)
				{
					if(tr.Name=="LineStyle")
					{
						// Child elements update the existing style objects in place rather than
						// replacing them, so any PropertyChanged hooks on them stay attached.
						this.lineStyle.Deserialize(tr,culture);
					}
					if(tr.Name=="FillStyle")
					{
						this.fillStyle.Deserialize(tr,culture);
					}
				}
			}while (!(tr.NodeType==XmlNodeType.EndElement && tr.Name==name));
		}

		#endregion
	}
}
