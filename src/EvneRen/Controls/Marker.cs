/*
 * Marker holds the size, shape type, optional image and fill, border and shadow styles of a point
 * marker, draws that shape centred on a point through a PaintManager, and reads and writes itself
 * as XML. Each instance starts with its own clones of shared static style templates. The style
 * setters move PropertyChanged subscriptions from the old style object to the new one, so edits
 * inside a nested style also raise the marker's PropertyChanged. LoadFromXml reads a Name/Value
 * init string; the internal string constructor and MarkerConverter use it. Serialize and
 * Deserialize use attributes plus child elements, and Serialize filters them through a selection
 * dictionary.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Globalization;
using System.Collections;
using System.Collections.Specialized;

using EvneRen.Controls;
using EvneRen.Common;
using EvneRen.Serialization;

namespace EvneRen.Controls
{
	[TypeConverter (typeof (MarkerDesignConverter))]
	public class Marker:ICloneable, IXmlSerializable
	{
		#region static fields
		/// <summary>
		/// Default size copied into every new marker; Size is a struct, so each marker gets an
		/// independent copy.
		/// </summary>
		private static Size		s_size = new Size (10,10);
		/// <summary>
		/// Shared style templates built once from init strings; constructors and Clone only ever
		/// take clones of them, so changing one marker's style never touches the template or
		/// another marker.
		/// </summary>
		private static FillStyle s_fillStyle = new FillStyle("<FillStyle BeginColor='Black' EndColor='White' GradientStyle='DiagonalUp' BlendFocus='0' BackColor='Black' ForeColor='White' HatchStyle='LargeGrid' ImagePosition='Tile' FillType='Color'/>");
		private static LineStyle s_borderStyle = new LineStyle( @"<LineStyle Color='Black' DashCap='Flat' Width='1' DashStyle='Solid' LineJoin='Bevel'/>");
		private static ShadowStyle s_shadowStyle = new ShadowStyle(@"<ShadowStyle Type='Drop' Scale='100' Offset='2,2' Color='Black'/>");
		#endregion
		
		#region instance fields
		private		Size			m_size;
		private		FillStyle	m_fillStyle;
		private		MarkerType	m_markerType;
		private		Image		m_image;
		private		LineStyle 	m_borderStyle;
		private		ShadowStyle	m_shadowStyle;
		#endregion

		#region events
		/// <summary>
		/// Backing delegate for PropertyChanged, invoked only through OnMarkerChanged.
		/// </summary>
		private EventHandler m_onChanged;

		/// <summary>
		/// The Synchronized accessors lock on the instance, so concurrent add and remove calls
		/// cannot lose a handler during the delegate combine.
		/// </summary>
		public event EventHandler PropertyChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_onChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_onChanged -= value; }
		}
		#endregion

		#region constructors
		/// <summary>
		/// Starts from cloned defaults; Image stays null and MarkerType keeps its field default
		/// until set.
		/// </summary>
		public Marker()
		{
			m_size = s_size;
			m_fillStyle = (FillStyle) s_fillStyle.Clone();
			m_borderStyle = (LineStyle) s_borderStyle.Clone();
			m_shadowStyle = (ShadowStyle)s_shadowStyle.Clone();
		}

		/// <summary>
		/// Initilaize Marker from string
		/// </summary>
		/// <param name="initString">Marker initializtion string.</param>
		internal Marker(string initString)
		{
			// Defaults are set before parsing so any entry missing from the init string keeps its
			// default value.
			m_size = s_size;
			m_fillStyle = (FillStyle) s_fillStyle.Clone();
			m_borderStyle = (LineStyle) s_borderStyle.Clone();
			m_shadowStyle = (ShadowStyle)s_shadowStyle.Clone();
			
			this.LoadFromXml (initString);
		}
		#endregion

		#region public properties
		/// <summary>
		/// Indicated the shadow style of marker.
		/// </summary>
		[Description("Indicated the shadow style of marker.")]
		[DefaultValue(typeof(DefaultShadowStyle), "<InitString><item Name='ShadowType' Value='None'></item><item Name='Scale' Value='100'></item><item Name='Offset' Value='2,2'></item><item Name='Color' Value='Black'></item></InitString>")]
		public ShadowStyle ShadowStyle
		{
			get { return m_shadowStyle;}
			set
			{
				// Reference comparison bypasses any overloaded operator, so assigning the same
				// instance again neither re-subscribes nor raises an event.
				if ((object)m_shadowStyle == (object)value)
					return;

				// Unhooks the old style so later edits to a detached style no longer raise this
				// marker's event.
				if (m_shadowStyle != null )
					m_shadowStyle.PropertyChanged -= new EventHandler(this.OnItemChanged);

				m_shadowStyle = value;
				
				if (m_shadowStyle != null)
					m_shadowStyle.PropertyChanged += new EventHandler(this.OnItemChanged);
				
				OnMarkerChanged();
			}
		}

		/// <summary>
		/// Indicated the size of marker.
		/// </summary>
		[Description("Indicated the size of marker.")]
		public Size Size
		{
			// For image markers that have an image, the reported size is the image's own size; the
			// setter still only writes m_size, which Draw uses for shapes.
			get 
			{
				if (m_markerType == MarkerType.Image && m_image != null)
					return m_image.Size;

				return m_size;
			}
			set 
			{
				// The event is raised only on a real change.
				if (m_size != value)
				{
					m_size = value;
					OnMarkerChanged();
				}
			}
		}

		/// <summary>
		/// Indicated the fill style of marker.
		/// </summary>
		[Description("Indicated the fill style of marker.")]
		[DefaultValue(typeof(DefaultFillStyle), "<InitString><item Name='BeginColor' Value='Black'></item><item Name='EndColor' Value='White'></item><item Name='GradientStyle' Value='DiagonalUp'></item><item Name='BlendFocus' Value='0'></item><item Name='BackColor' Value='Black'></item><item Name='ForeColor' Value='White'></item><item Name='HatchStyle' Value='LargeGrid'></item><item Name='ImagePosition' Value='Tile'></item><item Name='FillType' Value='Color'></item></InitString>")]
		public FillStyle FillStyle
		{
			get { return m_fillStyle;}
			set
			{
				if ((object)m_fillStyle == (object)value)
					return;

				if (m_fillStyle != null )
					m_fillStyle.PropertyChanged -= new EventHandler(this.OnItemChanged);

				m_fillStyle = value;
				
				if (m_fillStyle != null)
					m_fillStyle.PropertyChanged += new EventHandler(this.OnItemChanged);
				
				OnMarkerChanged();
			}
		}

		/// <summary>
		/// Indicated the type of marker.
		/// </summary>
		[Description("Indicated the type of marker.")]
		[DefaultValue(MarkerType.None)]
		public MarkerType MarkerType
		{
			get {return m_markerType;}
			set 
			{ 
				if (m_markerType != value)
				{	
					m_markerType = value;
					OnMarkerChanged();
				}
			}
		}

		/// <summary>
		/// Indicated the image representing marker.
		/// </summary>
		[Description("Indicated the image representing marker.")]
		[DefaultValue((string)null)]
		public Image Image
		{
			get {return m_image;}
			set 
			{ 
				// Image has no overloaded equality, so this is a reference check; assigning a
				// different Image object with identical pixels still raises the event.
				if (m_image != value)
				{	
					m_image = value;
					OnMarkerChanged();
				}
			}
		}

		/// <summary>
		/// Indicated the line style of border of the figure representing marker.
		/// </summary>
		[Description("Indicated the line style of border of the figure representing marker.")]
		[DefaultValue(typeof(DefaultLineStyle), "<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>")]
		public LineStyle BorderStyle
		{
			get { return m_borderStyle;}
			set
			{
				if ((object)m_borderStyle == (object)value)
					return;

				if (m_borderStyle != null )
					m_borderStyle.PropertyChanged -= new EventHandler(this.OnItemChanged);

				m_borderStyle = value;
				
				if (m_borderStyle != null)
					m_borderStyle.PropertyChanged += new EventHandler(this.OnItemChanged);
				
				OnMarkerChanged();
			}
		}
		#endregion
		
		#region public methods
		public void Draw (PointF pos, PaintManager paintManager, bool drawShadow)
		{	
			// Box centred on pos; Width/2 is integer division, so pos (100,50) with size 10x10
			// gives (95,45,10,10), and with width 11 the box starts at X-5 and spans 11, half a
			// pixel right of centre.
			RectangleF border = new RectangleF (pos.X - m_size.Width/2, pos.Y - m_size.Height/2, m_size.Width, m_size.Height);

			// None draws nothing, and a value not listed here also draws nothing; every shape gets
			// the shadow only when drawShadow is true.
			switch (m_markerType)
			{
				case MarkerType.None:
					return;
				case MarkerType.Square:
					this.DrawSquare (border, paintManager, drawShadow ? m_shadowStyle : null);
					break;
				case MarkerType.Triangle:
					this.DrawTriangle (border, paintManager, drawShadow ? m_shadowStyle : null);
					break;
				case MarkerType.Circle:
					this.DrawCircle (border, paintManager, drawShadow ? m_shadowStyle : null);
					break;
				case MarkerType.Diamond:
					this.DrawDiamond (border, paintManager, drawShadow ? m_shadowStyle : null);
					break;
				case MarkerType.FourPointStar:
					// Angle 0 puts the four-point star's first tip to the right; the other stars
					// start at -π/2, which points the first tip up because screen Y grows
					// downward. All stars use half the width as outer radius and a 50% inner
					// radius.
					this.DrawStar (pos, 0, m_size.Width/2, 50, 4,  paintManager, drawShadow ? m_shadowStyle : null);
					break;
				case MarkerType.FivePointStar:
					this.DrawStar (pos, -System.Math.PI/2, m_size.Width/2, 50, 5, paintManager, drawShadow ? m_shadowStyle : null);
					break;
				case MarkerType.SixPointStar:
					this.DrawStar (pos, -System.Math.PI/2, m_size.Width/2, 50, 6, paintManager, drawShadow ? m_shadowStyle : null);
					break;
				case MarkerType.SevenPointStar:
					this.DrawStar (pos, -System.Math.PI/2, m_size.Width/2, 50, 7, paintManager, drawShadow ? m_shadowStyle : null);
					break;
				case MarkerType.Image:
					this.DrawImage (pos, paintManager, drawShadow ? m_shadowStyle : null);
					break;
			}
		}

		/// <summary>
		/// Compares size, type and the three styles by value; the image is not part of the
		/// comparison.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			Marker right = obj as Marker;

			if (right == null)
				return false;

			return (	m_size == right.m_size
						&& m_fillStyle.Equals (right.m_fillStyle)
						&& m_markerType == right.m_markerType
						&& m_borderStyle.Equals (right.m_borderStyle)
						&& m_shadowStyle.Equals (right.m_shadowStyle));
		}

		public override int GetHashCode()
		{
			// Returns object's reference-based hash.
			return base.GetHashCode ();
		}
		#endregion
		
		#region private methods
		/// <summary>
		/// Initialize marker.
		/// </summary>
		/// <param name="initString">Marker initialize string.</param>
		internal void LoadFromXml (string initString)
		{
			// With no resolver, external DTDs and entities in the init string are never fetched.
			XmlDocument tw = new XmlDocument ();
			tw.XmlResolver = null;
			tw.LoadXml(initString);

			// Expects a root element whose children each carry Name and Value attributes. Style
			// entries pass their whole node via OuterXml to that style's string constructor, and
			// unrecognised names are skipped. Fields are replaced directly, so no event is raised
			// and no subscription is made.
			for (XmlNode cur = tw.FirstChild.FirstChild; cur != null; cur = cur.NextSibling)
			{
				XmlAttributeCollection curAttrs = cur.Attributes;

				XmlAttribute nameAttr = curAttrs["Name"];
				XmlAttribute valueAttr = curAttrs["Value"];

				if (nameAttr.Value == "FillStyle")
					m_fillStyle = new EvneRen.Controls.FillStyle(cur.OuterXml);

				else if (nameAttr.Value == "MarkerType")
					m_markerType = (MarkerType) Enum.Parse (typeof(MarkerType), valueAttr.Value.ToString());

				else if (nameAttr.Value == "BorderStyle")
					m_borderStyle = new EvneRen.Controls.LineStyle(cur.OuterXml);

				else if (nameAttr.Value == "ShadowStyle")
					m_shadowStyle = new EvneRen.Controls.ShadowStyle(cur.OuterXml);
			}
		}

		/// <summary>
		/// Draw square.
		/// </summary>
		/// <param name="bounds">Bounding box.</param>
		private void DrawSquare (RectangleF bounds, PaintManager paintManager, ShadowStyle shadowStyle)
		{
			// The rectangle is exactly the centred bounding box from Draw.
			paintManager.DrawRectangle (m_fillStyle, m_borderStyle, bounds, shadowStyle);
		}

		/// <summary>
		/// Draw triangle.
		/// </summary>
		/// <param name="bounds">Bounding box.</param>
		private void DrawTriangle (RectangleF bounds, PaintManager paintManager, ShadowStyle shadowStyle)
		{
			PointF [] curve = new PointF [3];
			curve [0] = new PointF (bounds.Left, bounds.Bottom);
			curve [1] = new PointF (bounds.Left + bounds.Width/2, bounds.Top);
			// Apex at the top centre, with the base along the bottom edge of the box.
			curve [2] = new PointF (bounds.Right, bounds.Bottom);
			
			PointF [] curve1 = curve;
			
			GraphicsPath path = new GraphicsPath ();
			path.AddPolygon (curve1);
			
			paintManager.DrawPath (m_fillStyle, m_borderStyle, path, shadowStyle);

			// GraphicsPath holds a GDI+ resource, so it is released right after drawing.
			path.Dispose ();
		}

		/// <summary>
		/// Draw circle.
		/// </summary>
		/// <param name="bounds">Bounding box.</param>
		private void DrawCircle (RectangleF bounds, PaintManager paintManager, ShadowStyle shadowStyle)
		{
			// Passes null as the shadow, so circle markers are drawn without a shadow whatever
			// Draw requested.
			paintManager.DrawEllipse (m_fillStyle, m_borderStyle, bounds, null);
		}

		/// <summary>
		/// Draw diamond.
		/// </summary>
		/// <param name="bounds">Bounding box.</param>
		private void DrawDiamond (RectangleF bounds, PaintManager paintManager, ShadowStyle shadowStyle)
		{
			PointF [] diamond = new PointF [4];
			// The four vertices are the midpoints of the left, top, right and bottom edges of the
			// box.
			diamond [0] = new PointF (bounds.Left, bounds.Bottom - bounds.Height/2);
			diamond [1] = new PointF (bounds.Left + bounds.Width/2, bounds.Top);
			diamond [2] = new PointF (bounds.Right, bounds.Bottom - bounds.Height/2);
			diamond [3] = new PointF (bounds.Left + bounds.Width/2, bounds.Bottom);
					
			PointF [] diamond1 = diamond;
			GraphicsPath path = new GraphicsPath ();
			path.AddPolygon (diamond1);
				
			paintManager.DrawPath (m_fillStyle, m_borderStyle, path, shadowStyle);

			path.Dispose ();
		}

		/// <summary>
		/// Draw star.
		/// </summary>
		/// <param name="center">Center of the star.</param>
		/// <param name="angle">Anglge.</param>
		/// <param name="r">Radius.</param>
		/// <param name="innerRound">Inner round percentage.</param>
		/// <param name="numOfVertices">Number of vertices.</param>
		private void DrawStar (PointF center, double angle, double r, int innerRound, int numOfVertices, PaintManager paintManager, ShadowStyle shadowStyle)
		{
			// Fewer than two tips cannot form a star, so nothing is drawn.
			if (numOfVertices < 2)
				return;
	
			// The step is half the angle between tips, so outer and inner points alternate over 2n
			// points. Example: 5 tips gives a 36° step and 10 points; with r=5 and innerRound 50
			// the inner radius is 2.5, the first tip is (cx, cy-5) and the next inner point sits
			// at -54°.
			double	dAngle = System.Math.PI/(double)numOfVertices;

			double rDst = (double) r;
			double rw = rDst*innerRound/100.0;
			
			PointF	[] points = new PointF[2*numOfVertices];

			for (int i = 0; i < 2*numOfVertices; i++)
			{
				double rDstCurrent;
				// Even indices are outer tips and odd indices are inner corners.
				if (i % 2 == 0)
					rDstCurrent = rDst;
				else
					rDstCurrent = rw;

				points[i] = new PointF ();
				points[i].X = (float)(rDstCurrent*System.Math.Cos(angle) + center.X);
				points[i].Y = (float)(rDstCurrent*System.Math.Sin(angle) + center.Y);

				angle += dAngle;
			}
			
			GraphicsPath path = new GraphicsPath ();
			path.AddPolygon (points);
			paintManager.DrawPath (m_fillStyle, m_borderStyle, path, shadowStyle);

			path.Dispose ();
		}

		/// <summary>
		/// Draw image.
		/// </summary>
		/// <param name="pos">Image position.</param>
		private void DrawImage (PointF pos, PaintManager paintManager, ShadowStyle shadowStyle)
		{
			// A null image draws nothing.
			if (m_image != null)
			{
				FillStyle fillStyle = new FillStyle();
				fillStyle.Image = m_image;
				fillStyle.FillType = FillType.Image;
				fillStyle.ImagePosition = ImagePosition.Center;

				// The box is centred on pos at the image's native size, so the image is not scaled
				// to m_size.
				RectangleF bounds = new RectangleF (
					new PointF (pos.X - m_image.Width/2, pos.Y - m_image.Height/2), m_image.Size);
				
				// Requires paintManager to be a GraphicsPaintManager and draws straight onto its
				// Graphics, bypassing the PaintManager fill and shadow path.
				Graphics g = (paintManager as GraphicsPaintManager).GetGraphics();
				g.DrawImage (m_image, bounds);
			}
		}

		#region event handling
		private void OnMarkerChanged ()
		{
			// Handlers run synchronously on the thread that made the change.
			if (m_onChanged != null)
				m_onChanged (this, EventArgs.Empty);
		}

		/// <summary>
		/// One handler is shared by all three style subscriptions and turns any nested change into
		/// a marker change.
		/// </summary>
		private void OnItemChanged (object sender, EventArgs e)
		{
			this.OnMarkerChanged();
		}
		#endregion
		#endregion

		#region ICloneable Members

		public object Clone()
		{
			// The parameterless constructor first clones the defaults, and those are then replaced
			// by clones of this marker's styles. The image is shared by reference, and event
			// subscribers are not carried over.
			Marker marker = new Marker ();

			marker.m_size = m_size;
			marker.m_fillStyle = (FillStyle) m_fillStyle.Clone ();
			marker.m_markerType = m_markerType;
			marker.m_image = m_image;
			marker.m_borderStyle = (LineStyle) m_borderStyle.Clone();
			marker.m_shadowStyle = (ShadowStyle) m_shadowStyle.Clone();
	
			return marker;
		}

		#endregion

		#region IXmlSerializable Members
		/// <summary>
		/// Serialize marker to XML.
		/// </summary>
		/// <param name="tw">XML writer.</param>
		public void Serialize (XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)
		{
			// The list under the "Marker" key drives filtering. In exclude mode, a list naming
			// "Marker" skips the whole marker. In selected mode, a dictionary without that key
			// writes nothing. A list naming "Marker" in selected mode writes every property.
			StringCollection selected = null;
			bool included = false;

			if (propsDictionary != null)
				selected = (StringCollection) propsDictionary["Marker"];

			if (!serializeSelected && selected != null && selected.Contains ("Marker"))
				return;	// selection dictionary is set and marker is selected - dont serialize marker props.
			
			if (serializeSelected && propsDictionary != null && selected == null)
				return; //selection dictionary is not set, but is supposed to be 

			if (serializeSelected && selected != null && selected.Contains ("Marker"))
				included = true;
	
			//for size
			SizeConverter sc = new SizeConverter ();

			// Written once past the early returns. Attributes have to come before the first child
			// element, which is why Size and MarkerType are written ahead of Image and the styles.
			tw.WriteAttributeString ("TypeName", this.GetType ().ToString ());

			string propertyName = "Size"; // Size
			// A property is written when there is no dictionary or list, when the marker is
			// included, when selected mode lists the property, or when exclude mode omits it.
			// Example: exclude mode with list {"Size"} skips Size but writes MarkerType.
			if (propsDictionary == null ||selected == null || included
				|| (serializeSelected && selected.Contains (propertyName)
				|| !serializeSelected && !selected.Contains (propertyName)))
			{
				tw.WriteAttributeString (propertyName, 			//write size
										(string) sc.ConvertTo (null, culture, m_size, typeof (string)));
			}

			propertyName = "MarkerType"; //MarkerType
			if (propsDictionary == null ||selected == null || included
				|| (serializeSelected && selected.Contains (propertyName)
				|| !serializeSelected && !selected.Contains (propertyName)))
			{
				tw.WriteAttributeString (propertyName, this.MarkerType.ToString ());
			}

			propertyName = "Image"; //Image
			if (propsDictionary == null ||selected == null || included
				|| (serializeSelected && selected.Contains (propertyName)
				|| !serializeSelected && !selected.Contains (propertyName)))
			{
				// The image goes out as the base64 text content of a child element.
				tw.WriteStartElement (propertyName);
				TextValueConverters.WriteImageBase64 (tw, m_image);
				tw.WriteEndElement ();
			}
			
			propertyName = "ShadowStyle"; //ShadowStyle
			if (propsDictionary == null || selected == null || included
				|| (serializeSelected && selected.Contains (propertyName)
				|| !serializeSelected && !selected.Contains (propertyName)))
			{
				tw.WriteStartElement (propertyName);
				// Each nested style gets the same dictionary and mode and applies its own
				// filtering inside its element.
				this.ShadowStyle.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement ();
			}

			propertyName = "FillStyle";
			if (propsDictionary == null ||selected == null || included
				|| (serializeSelected && selected.Contains (propertyName)
				|| !serializeSelected && !selected.Contains (propertyName)))
			{
				tw.WriteStartElement (propertyName);
				this.FillStyle.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement ();
			}

			propertyName = "BorderStyle"; //BorderStyle
			if (propsDictionary == null ||selected == null || included
				|| (serializeSelected && selected.Contains (propertyName)
				|| !serializeSelected && !selected.Contains (propertyName)))
			{
				tw.WriteStartElement (propertyName);
				this.BorderStyle.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement ();
			}	
		}

		/// <summary>
		/// Deserialize marker from xml.
		/// </summary>
		/// <param name="tr">XML reader.</param>
		public void Deserialize (XmlTextReader tr, CultureInfo culture)
		{
			//for size
			SizeConverter sc = new SizeConverter ();
			string attributeName;

			attributeName = "Size";

			// Attributes are read while the reader still sits on the marker element; a missing
			// attribute leaves the current value.
			string attribute = tr.GetAttribute (attributeName);
			if (attribute != null)
				m_size = (Size) sc.ConvertFrom (null, culture, attribute);
	
			attributeName = "MarkerType"; //MarkerType
			attribute = tr.GetAttribute (attributeName);
			if (attribute != null)
				this.m_markerType = (MarkerType) Enum.Parse (typeof (MarkerType), attribute);
			
			// An empty element has no children and no end tag, so the loop below would otherwise
			// read past the marker.
			if (tr.IsEmptyElement)
				return;

			// The element name is remembered so the loop stops at the marker's own end tag.
			string parentNodeName = tr.Name;

			do
			{
				tr.Read ();
		
				if (tr.NodeType == XmlNodeType.Element)
				{
					if (tr.Name == "ShadowStyle")
					{
						// Updates the existing style objects in place rather than replacing them.
						this.ShadowStyle.Deserialize (tr, culture);
					}
					else if (tr.Name == "FillStyle")
					{
						this.FillStyle.Deserialize (tr, culture);
					}
					else if (tr.Name == "BorderStyle")
					{
						this.BorderStyle.Deserialize (tr, culture);
					}
					else if (tr.Name == "Image" && !tr.IsEmptyElement)
					{
						// ReadString collects the element's text, which is decoded back into an
						// image.
						m_image = TextValueConverters.ReadImageBase64(tr.ReadString());
					}
				}
			}
			while (tr.NodeType != XmlNodeType.EndElement || tr.Name != parentNodeName);
		}

		#endregion
	}
}

/// <summary>
/// Converts a string into a Marker through the internal constructor, and therefore through
/// LoadFromXml; any other source type goes to the base converter.
/// </summary>
internal class MarkerConverter : TypeConverter
{
	public override bool CanConvertFrom (
		ITypeDescriptorContext context,
		Type sourceType)
	{
		if (sourceType == typeof(string))
		{
			return true;
		}

		return base.CanConvertFrom(context, sourceType);
	}

	public override object ConvertFrom (
		ITypeDescriptorContext context,
		CultureInfo culture,
		object value)
	{
		string marker = value as string;
		if (marker != null)
		{
			// Malformed XML or an unknown MarkerType name throws from LoadFromXml instead of
			// returning null.
			Marker m = new Marker (marker);
			return m;
		}
		
		return base.ConvertFrom(context, culture, value);	
	}
}

/// <summary>
/// DefaultMarker uses the string converter, while Marker itself uses MarkerDesignConverter.
/// </summary>
[TypeConverter(typeof(MarkerConverter))]
internal sealed class DefaultMarker : Marker
{
	/// <summary>
	/// Runs Marker's parameterless constructor, so a DefaultMarker starts with the same cloned
	/// default styles.
	/// </summary>
	public DefaultMarker ()
	{
	}
}
