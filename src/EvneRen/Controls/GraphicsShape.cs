using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Xml;
using EvneRen.Common;
using EvneRen.Serialization;

namespace EvneRen.Controls
{
	/// <summary>
	/// A line drawn through points given in chart coordinates on the primary axes of a
	/// <see cref="CartesianChartArea"/>.
	/// </summary>
	[ToolboxItem(false)]
	public class GraphicsShape : Component, IChartDrawable, IXmlSerializable
	{
		private ChartArea parent;
		private ShapePoint[] points;
		private LineStyle lineStyle;
		private EventHandler propertyChanged;

		/// <summary>
		/// Initializes a new instance of the <see cref="GraphicsShape"/> class with no points and
		/// a solid black line one pixel wide.
		/// </summary>
		public GraphicsShape()
		{
			points = new ShapePoint[0];
			lineStyle = new LineStyle("<InitString><item Name='Color' Value='Black'/><item Name='DashCap' Value='Flat'/><item Name='Width' Value='1'/><item Name='DashStyle' Value='Solid'/><item Name='LineJoin' Value='Bevel'/></InitString>");
			lineStyle.PropertyChanged += new EventHandler(OnLineStyleChanged);
		}

		/// <summary>
		/// Gets or sets the chart area the shape belongs to.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ChartArea Parent
		{
			get { return parent; }
			set { parent = value; }
		}

		/// <summary>
		/// Gets or sets the points the line is drawn through, in order.
		/// </summary>
		[Category("Data"), Description("Indicated the points the shape is drawn through.")]
		public ShapePoint[] Points
		{
			get { return points; }
			set
			{
				points = value == null ? new ShapePoint[0] : value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the style of the line.
		/// </summary>
		[Category("Appearance"), Description("Indicated the style of the shape's line.")]
		public LineStyle LineStyle
		{
			get { return lineStyle; }
			set
			{
				if (value == null)
					return;
				lineStyle.PropertyChanged -= new EventHandler(OnLineStyleChanged);
				lineStyle = value;
				lineStyle.PropertyChanged += new EventHandler(OnLineStyleChanged);
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Raised when a property of the shape or of its line style changes.
		/// </summary>
		public event EventHandler PropertyChanged
		{
			add { propertyChanged += value; }
			remove { propertyChanged -= value; }
		}

		/// <summary>
		/// Draws the line through the points, placed by the primary axes of the parent area. A date
		/// X axis takes each point's XDate, a numeric one its XValue. Nothing is drawn outside a
		/// Cartesian area or with fewer than two points.
		/// </summary>
		public void Draw(PaintManager paintManager)
		{
			CartesianChartArea area = parent as CartesianChartArea;
			if (area == null || points.Length < 2)
				return;

			Axis hAxis = area.PrimaryXAxis;
			Axis vAxis = area.PrimaryYAxis;
			PointF[] screenPoints = new PointF[points.Length];
			for (int i = 0; i < points.Length; i++)
			{
				float x;
				if (hAxis.AxisScale == AxisScale.DateTime)
					x = hAxis.CoordinateConverter.FromDateToScreen(points[i].XDate);
				else
					x = hAxis.CoordinateConverter.FromDoubleToScreen(points[i].XValue);
				float y = vAxis.CoordinateConverter.FromDoubleToScreen(points[i].YValue);
				screenPoints[i] = new PointF(x, y);
			}
			paintManager.DrawLines(screenPoints, lineStyle, null);
		}

		/// <summary>
		/// Writes the shape as its own element with the line style and the points, following the
		/// usual include/exclude rules for the key "GraphicsShape".
		/// </summary>
		public void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)
		{
			StringCollection props = null;
			bool all = false;
			if (propsDictionary != null)
				props = (StringCollection)propsDictionary["GraphicsShape"];
			if (!serializeSelected && props != null && props.Contains("GraphicsShape"))
				return;
			if (serializeSelected && propsDictionary != null && props == null)
				return;
			if (serializeSelected && props != null && props.Contains("GraphicsShape"))
				all = true;

			tw.WriteStartElement(DesignerProperties.GraphicsShape);

			string propName = "LineStyle";
			if (propsDictionary == null || props == null || all ||
				(serializeSelected && props.Contains(propName)) ||
				(!serializeSelected && !props.Contains(propName)))
			{
				tw.WriteStartElement(propName);
				lineStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			propName = "Points";
			if (propsDictionary == null || props == null || all ||
				(serializeSelected && props.Contains(propName)) ||
				(!serializeSelected && !props.Contains(propName)))
			{
				tw.WriteStartElement(propName);
				for (int i = 0; i < points.Length; i++)
				{
					tw.WriteStartElement("Point");
					tw.WriteAttributeString("XDate", points[i].XDate.ToString("o", CultureInfo.InvariantCulture));
					tw.WriteAttributeString("XValue", points[i].XValue.ToString("R", culture));
					tw.WriteAttributeString("YValue", points[i].YValue.ToString("R", culture));
					tw.WriteEndElement();
				}
				tw.WriteEndElement();
			}

			tw.WriteEndElement();
		}

		/// <summary>
		/// Reads the shape written by <see cref="Serialize"/>, with the reader on the shape's
		/// element; it stops on the shape's end tag.
		/// </summary>
		public void Deserialize(XmlTextReader tr, CultureInfo culture)
		{
			if (tr.IsEmptyElement)
				return;

			string endName = tr.Name;
			do
			{
				tr.Read();
				if (tr.NodeType == XmlNodeType.Element && tr.Name == "LineStyle")
				{
					lineStyle.Deserialize(tr, culture);
				}
				else if (tr.NodeType == XmlNodeType.Element && tr.Name == "Points" && !tr.IsEmptyElement)
				{
					ArrayList list = new ArrayList();
					do
					{
						tr.Read();
						if (tr.NodeType == XmlNodeType.Element && tr.Name == "Point")
						{
							list.Add(new ShapePoint(
								DateTime.Parse(tr.GetAttribute("XDate"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
								float.Parse(tr.GetAttribute("XValue"), culture),
								float.Parse(tr.GetAttribute("YValue"), culture)));
						}
					} while (tr.NodeType != XmlNodeType.EndElement || tr.Name != "Points");
					points = (ShapePoint[])list.ToArray(typeof(ShapePoint));
				}
			} while (tr.NodeType != XmlNodeType.EndElement || tr.Name != endName);
		}

		private void OnPropertyChanged()
		{
			if (propertyChanged != null)
				propertyChanged(this, EventArgs.Empty);
		}

		private void OnLineStyleChanged(object sender, EventArgs e)
		{
			OnPropertyChanged();
		}
	}
}
