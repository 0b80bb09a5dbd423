using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Xml;
using EvneRen.Serialization;

namespace EvneRen.Controls
{
	/// <summary>
	/// This class defines the style of a line: its color, width, dash style, dash cap and line
	/// join. The pen built from it is kept by the style and rebuilt after a change.
	/// </summary>
	[TypeConverter(typeof(LineStyleConverter))]
	public class LineStyle : ICloneable, IXmlSerializable, IDisposable
	{
		private Color m_color;
		private int m_width;
		private DashStyle m_dashStyle;
		private DashCap m_dashCap;
		private LineJoin m_lineJoin;
		private Pen m_pen;
		private EventHandler m_event;

		/// <summary>
		/// Creates a solid black line one pixel wide with flat dash caps and bevel joins.
		/// </summary>
		public LineStyle()
		{
			m_color = Color.Black;
			m_width = 1;
			m_dashStyle = DashStyle.Solid;
			m_dashCap = DashCap.Flat;
			m_lineJoin = LineJoin.Bevel;
		}

		/// <summary>
		/// Creates the style from an init string. The defaults are set first, so a property the
		/// string does not name keeps its default. Text that is not XML throws XmlException.
		/// </summary>
		/// <param name="initString">
		/// An XML element whose children carry Name and Value attributes
		/// (<c>&lt;InitString&gt;&lt;item Name='Color' Value='Black'/&gt;...&lt;/InitString&gt;</c>, any root name, any
		/// child name), or whose own attributes are the properties
		/// (<c>&lt;LineStyle Color='Black' Width='1'/&gt;</c>), or a list of
		/// <c>&lt;item key='Color'&gt;&lt;items Name='Color' Value='Black'/&gt;&lt;/item&gt;</c> entries nested in any containers.
		/// </param>
		public LineStyle(string initString) : this()
		{
			// Unknown names are ignored.
			StyleInitString.Load(initString, new StyleInitString.PropertySetter(SetProperty));
		}

		/// <summary>
		/// Gets or sets the color of the line.
		/// </summary>
		[DefaultValue(typeof(Color), "Black")]
		[Description("Indicated the color of the line.")]
		public Color Color
		{
			get { return m_color; }
			set
			{
				m_color = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the width of the line in pixels.
		/// </summary>
		[DefaultValue(1)]
		[Description("Indicated the width of the line.")]
		public int Width
		{
			get { return m_width; }
			set
			{
				m_width = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the dash style of the line.
		/// </summary>
		[DefaultValue(DashStyle.Solid)]
		[Description("Indicated the dash style of the line.")]
		public DashStyle DashStyle
		{
			get { return m_dashStyle; }
			set
			{
				m_dashStyle = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the cap style of the dashes of the line.
		/// </summary>
		[DefaultValue(DashCap.Flat)]
		[Description("Indicated the cap style of the dashes.")]
		public DashCap DashCap
		{
			get { return m_dashCap; }
			set
			{
				m_dashCap = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the join style of the line segments.
		/// </summary>
		[DefaultValue(LineJoin.Bevel)]
		[Description("Indicated the join style of the line segments.")]
		public LineJoin LineJoin
		{
			get { return m_lineJoin; }
			set
			{
				m_lineJoin = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets the pen that draws this line. The pen belongs to the style: callers must not
		/// dispose or change it.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Pen Pen
		{
			get
			{
				if (m_pen == null)
				{
					m_pen = new Pen(m_color, m_width);
					m_pen.DashStyle = m_dashStyle;
					m_pen.DashCap = m_dashCap;
					m_pen.LineJoin = m_lineJoin;
				}
				return m_pen;
			}
		}

		// Sets one property from its init-string text; the values are written in the invariant
		// culture.
		private void SetProperty(string name, string value)
		{
			if (name == "Color")
				m_color = StyleInitString.ParseColor(value, CultureInfo.InvariantCulture);
			else if (name == "Width")
				m_width = int.Parse(value, CultureInfo.InvariantCulture);
			else if (name == "DashStyle")
				m_dashStyle = (DashStyle)Enum.Parse(typeof(DashStyle), value, true);
			else if (name == "DashCap")
				m_dashCap = (DashCap)Enum.Parse(typeof(DashCap), value, true);
			else if (name == "LineJoin")
				m_lineJoin = (LineJoin)Enum.Parse(typeof(LineJoin), value, true);
		}

		/// <summary>
		/// Two line styles are equal when all their properties are; colors are compared by their
		/// ARGB value.
		/// </summary>
		public override bool Equals(object obj)
		{
			LineStyle style = obj as LineStyle;
			if (style == null)
				return false;
			return m_color.ToArgb() == style.m_color.ToArgb() && m_width == style.m_width &&
				m_dashStyle == style.m_dashStyle && m_dashCap == style.m_dashCap && m_lineJoin == style.m_lineJoin;
		}

		/// <summary>
		/// Returns a hash code built from the properties, so equal styles give equal codes.
		/// </summary>
		public override int GetHashCode()
		{
			return m_color.ToArgb() ^ (m_width << 24) ^ ((int)m_dashStyle << 16) ^ ((int)m_dashCap << 8) ^ (int)m_lineJoin;
		}

		// The cached pen no longer matches, so it is dropped before the handlers run.
		private void OnPropertyChanged()
		{
			ResetPen();
			if (m_event != null)
				m_event(this, EventArgs.Empty);
		}

		#region ICloneable Members

		/// <summary>
		/// Returns a copy with the same properties and no event handlers.
		/// </summary>
		public object Clone()
		{
			LineStyle style = new LineStyle();
			style.m_color = m_color;
			style.m_width = m_width;
			style.m_dashStyle = m_dashStyle;
			style.m_dashCap = m_dashCap;
			style.m_lineJoin = m_lineJoin;
			return style;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Releases the pen kept by the style; the next read of Pen builds a new one.
		/// </summary>
		public void Dispose()
		{
			ResetPen();
		}

		private void ResetPen()
		{
			if (m_pen != null)
			{
				m_pen.Dispose();
				m_pen = null;
			}
		}

		#endregion

		#region Event

		/// <summary>
		/// This event is raised when a property of the style has been changed.
		/// </summary>
		public event EventHandler PropertyChanged
		{
			add { m_event += value; }
			remove { m_event -= value; }
		}

		#endregion

		#region IXmlSerializable

		/// <summary>
		/// Writes the properties as attributes of the writer's current element. The "LineStyle"
		/// key of propsDictionary selects (serializeSelected) or excludes the property names; the
		/// key itself listed selects or excludes them all.
		/// </summary>
		public void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)
		{
			PropertySelection selection = new PropertySelection(propsDictionary, serializeSelected, "LineStyle");
			if (selection.WritesNothing)
				return;

			if (selection.Writes("Color"))
				tw.WriteAttributeString("Color", StyleInitString.FormatColor(m_color, culture));
			if (selection.Writes("Width"))
				tw.WriteAttributeString("Width", m_width.ToString(culture));
			if (selection.Writes("DashStyle"))
				tw.WriteAttributeString("DashStyle", m_dashStyle.ToString());
			if (selection.Writes("DashCap"))
				tw.WriteAttributeString("DashCap", m_dashCap.ToString());
			if (selection.Writes("LineJoin"))
				tw.WriteAttributeString("LineJoin", m_lineJoin.ToString());
		}

		/// <summary>
		/// Reads the properties from the attributes of the reader's current element; a missing
		/// attribute keeps its value. Like the other styles it raises no PropertyChanged.
		/// </summary>
		public void Deserialize(XmlTextReader tr, CultureInfo culture)
		{
			string value = tr.GetAttribute("Color");
			if (value != null)
			{
				m_color = StyleInitString.ParseColor(value, culture);
			}
			value = tr.GetAttribute("Width");
			if (value != null)
			{
				m_width = int.Parse(value, culture);
			}
			value = tr.GetAttribute("DashStyle");
			if (value != null)
			{
				m_dashStyle = (DashStyle)Enum.Parse(typeof(DashStyle), value);
			}
			value = tr.GetAttribute("DashCap");
			if (value != null)
			{
				m_dashCap = (DashCap)Enum.Parse(typeof(DashCap), value);
			}
			value = tr.GetAttribute("LineJoin");
			if (value != null)
			{
				m_lineJoin = (LineJoin)Enum.Parse(typeof(LineJoin), value);
			}
			// The cached pen was built from the old values.
			ResetPen();
		}

		#endregion
	}
}
