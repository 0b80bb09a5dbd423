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
	/// This class defines how an area is filled: with one color, a gradient, a hatch pattern, an
	/// image, or not at all. The brush built from it spans <see cref="Bounds"/>, is kept by the
	/// style and rebuilt after a change.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	[Editor(typeof(FillStyleEditor), typeof(System.Drawing.Design.UITypeEditor))]
	public class FillStyle : ICloneable, IXmlSerializable
	{
		private FillType m_fillType;
		private Color m_foreColor;
		private Color m_backColor;
		private Color m_beginColor;
		private Color m_endColor;
		private GradientStyle m_gradientStyle;
		private float m_blendFocus;
		private HatchStyle m_hatchStyle;
		private Image m_image;
		private ImagePosition m_imagePosition;
		private RectangleF m_bounds;
		private Brush m_brush;
		private EventHandler m_event;

		/// <summary>
		/// Creates a white color fill; the gradient runs diagonally up from black to white, the
		/// hatch is a large grid, and an image would be tiled.
		/// </summary>
		public FillStyle()
		{
			m_fillType = FillType.Color;
			m_foreColor = Color.White;
			m_backColor = Color.Black;
			m_beginColor = Color.Black;
			m_endColor = Color.White;
			m_gradientStyle = GradientStyle.DiagonalUp;
			m_blendFocus = 0f;
			m_hatchStyle = HatchStyle.LargeGrid;
			m_imagePosition = ImagePosition.Tile;
		}

		/// <summary>
		/// Creates the style from an init string. The defaults are set first, so a property the
		/// string does not name keeps its default. Text that is not XML throws XmlException.
		/// </summary>
		/// <param name="initString">
		/// An XML element whose children carry Name and Value attributes
		/// (<c>&lt;InitString&gt;&lt;item Name='FillType' Value='Color'/&gt;...&lt;/InitString&gt;</c>, any root name,
		/// any child name), or whose own attributes are the properties
		/// (<c>&lt;FillStyle FillType='Color' BackColor='Black'/&gt;</c>), or a list of
		/// <c>&lt;item key='FillType'&gt;&lt;items Name='Color' Value='1'/&gt;&lt;/item&gt;</c> entries nested in any containers.
		/// </param>
		public FillStyle(string initString) : this()
		{
			// Unknown names are ignored.
			StyleInitString.Load(initString, new StyleInitString.PropertySetter(SetProperty));
		}

		/// <summary>
		/// Gets or sets the way the area is filled.
		/// </summary>
		[DefaultValue(FillType.Color)]
		[Description("Indicated the type of the fill.")]
		public FillType FillType
		{
			get { return m_fillType; }
			set
			{
				m_fillType = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the color of a color fill and the foreground of a hatch.
		/// </summary>
		[DefaultValue(typeof(Color), "White")]
		[Description("Indicated the color of the fill and the foreground color of the hatch.")]
		public Color ForeColor
		{
			get { return m_foreColor; }
			set
			{
				m_foreColor = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the background of a hatch and of a centered image.
		/// </summary>
		[DefaultValue(typeof(Color), "Black")]
		[Description("Indicated the background color of the hatch and of a centered image.")]
		public Color BackColor
		{
			get { return m_backColor; }
			set
			{
				m_backColor = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the color a gradient starts with.
		/// </summary>
		[DefaultValue(typeof(Color), "Black")]
		[Description("Indicated the begin color of the gradient.")]
		public Color BeginColor
		{
			get { return m_beginColor; }
			set
			{
				m_beginColor = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the color a gradient ends with.
		/// </summary>
		[DefaultValue(typeof(Color), "White")]
		[Description("Indicated the end color of the gradient.")]
		public Color EndColor
		{
			get { return m_endColor; }
			set
			{
				m_endColor = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the direction of a gradient.
		/// </summary>
		[DefaultValue(GradientStyle.DiagonalUp)]
		[Description("Indicated the direction of the gradient.")]
		public GradientStyle GradientStyle
		{
			get { return m_gradientStyle; }
			set
			{
				m_gradientStyle = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets where, from 0 to 1 along the gradient, the end color is reached; the
		/// gradient then runs back to the begin color. 0 gives a plain gradient from begin to end.
		/// </summary>
		[DefaultValue(0f)]
		[Description("Indicated the position (0 to 1) where the gradient reaches the end color.")]
		public float BlendFocus
		{
			get { return m_blendFocus; }
			set
			{
				m_blendFocus = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the pattern of a hatch fill.
		/// </summary>
		[DefaultValue(HatchStyle.LargeGrid)]
		[Description("Indicated the pattern of the hatch.")]
		public HatchStyle HatchStyle
		{
			get { return m_hatchStyle; }
			set
			{
				m_hatchStyle = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the image of an image fill.
		/// </summary>
		[DefaultValue(null)]
		[Description("Indicated the image of the fill.")]
		public Image Image
		{
			get { return m_image; }
			set
			{
				m_image = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets how the image of an image fill is placed.
		/// </summary>
		[DefaultValue(ImagePosition.Tile)]
		[Description("Indicated how the image is placed in the area.")]
		public ImagePosition ImagePosition
		{
			get { return m_imagePosition; }
			set
			{
				m_imagePosition = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the area the brush is laid out over; set it before reading
		/// <see cref="Brush"/>.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public RectangleF Bounds
		{
			get { return m_bounds; }
			set
			{
				if (m_bounds == value)
					return;
				m_bounds = value;
				ResetBrush();
			}
		}

		/// <summary>
		/// Gets the brush that paints this fill over <see cref="Bounds"/>, or null for FillType
		/// None, for an image fill without image, and for a gradient over empty bounds. The brush
		/// belongs to the style: callers must not dispose it.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Brush Brush
		{
			get
			{
				if (m_brush == null)
					m_brush = CreateBrush();
				return m_brush;
			}
		}

		/// <summary>
		/// Lays the brush out over the given rectangle, as setting <see cref="Bounds"/> does.
		/// </summary>
		public void SetGeometry(Rectangle rectangle)
		{
			this.Bounds = rectangle;
		}

		private Brush CreateBrush()
		{
			switch (m_fillType)
			{
				case FillType.Color:
					return new SolidBrush(m_foreColor);

				case FillType.Gradient:
				{
					// A gradient brush cannot be laid over an empty rectangle.
					if (m_bounds.Width <= 0 || m_bounds.Height <= 0)
						return null;
					float angle = 0f;
					if (m_gradientStyle == GradientStyle.Vertical)
						angle = 90f;
					else if (m_gradientStyle == GradientStyle.DiagonalUp)
						angle = -45f;
					LinearGradientBrush gradientBrush = new LinearGradientBrush(m_bounds, m_beginColor, m_endColor, angle, true);
					if (m_blendFocus > 0f)
						gradientBrush.SetBlendTriangularShape(m_blendFocus);
					return gradientBrush;
				}

				case FillType.Hatch:
					return new HatchBrush(m_hatchStyle, m_foreColor, m_backColor);

				case FillType.Image:
				{
					if (m_image == null)
						return null;
					TextureBrush textureBrush;
					if (m_imagePosition == ImagePosition.Stretch)
					{
						textureBrush = new TextureBrush(m_image, WrapMode.Clamp);
						textureBrush.TranslateTransform(m_bounds.X, m_bounds.Y);
						textureBrush.ScaleTransform(m_bounds.Width / m_image.Width, m_bounds.Height / m_image.Height);
					}
					else if (m_imagePosition == ImagePosition.Center)
					{
						textureBrush = new TextureBrush(m_image, WrapMode.Clamp);
						textureBrush.TranslateTransform(m_bounds.X + (m_bounds.Width - m_image.Width) / 2, m_bounds.Y + (m_bounds.Height - m_image.Height) / 2);
					}
					else
					{
						textureBrush = new TextureBrush(m_image, WrapMode.Tile);
						textureBrush.TranslateTransform(m_bounds.X, m_bounds.Y);
					}
					return textureBrush;
				}
			}
			return null;
		}

		private void ResetBrush()
		{
			if (m_brush != null)
			{
				m_brush.Dispose();
				m_brush = null;
			}
		}

		// Sets one property from its init-string text; the values are written in the invariant
		// culture.
		private void SetProperty(string name, string value)
		{
			if (name == "FillType")
				m_fillType = (FillType)Enum.Parse(typeof(FillType), value, true);
			else if (name == "ForeColor")
				m_foreColor = StyleInitString.ParseColor(value, CultureInfo.InvariantCulture);
			else if (name == "BackColor")
				m_backColor = StyleInitString.ParseColor(value, CultureInfo.InvariantCulture);
			else if (name == "BeginColor")
				m_beginColor = StyleInitString.ParseColor(value, CultureInfo.InvariantCulture);
			else if (name == "EndColor")
				m_endColor = StyleInitString.ParseColor(value, CultureInfo.InvariantCulture);
			else if (name == "GradientStyle")
				m_gradientStyle = (GradientStyle)Enum.Parse(typeof(GradientStyle), value, true);
			else if (name == "BlendFocus")
				m_blendFocus = float.Parse(value, CultureInfo.InvariantCulture);
			else if (name == "HatchStyle")
				m_hatchStyle = (HatchStyle)Enum.Parse(typeof(HatchStyle), value, true);
			else if (name == "ImagePosition")
				m_imagePosition = (ImagePosition)Enum.Parse(typeof(ImagePosition), value, true);
		}

		/// <summary>
		/// Two fill styles are equal when all their properties are; colors are compared by their
		/// ARGB value and the image by reference. The bounds are not compared.
		/// </summary>
		public override bool Equals(object obj)
		{
			FillStyle style = obj as FillStyle;
			if (style == null)
				return false;
			return m_fillType == style.m_fillType &&
				m_foreColor.ToArgb() == style.m_foreColor.ToArgb() &&
				m_backColor.ToArgb() == style.m_backColor.ToArgb() &&
				m_beginColor.ToArgb() == style.m_beginColor.ToArgb() &&
				m_endColor.ToArgb() == style.m_endColor.ToArgb() &&
				m_gradientStyle == style.m_gradientStyle &&
				m_blendFocus == style.m_blendFocus &&
				m_hatchStyle == style.m_hatchStyle &&
				m_image == style.m_image &&
				m_imagePosition == style.m_imagePosition;
		}

		/// <summary>
		/// Returns a hash code built from the properties, so equal styles give equal codes.
		/// </summary>
		public override int GetHashCode()
		{
			return ((int)m_fillType << 24) ^ m_foreColor.ToArgb() ^ (m_backColor.ToArgb() << 1) ^
				(m_beginColor.ToArgb() << 2) ^ (m_endColor.ToArgb() << 3) ^ ((int)m_gradientStyle << 16) ^
				m_blendFocus.GetHashCode() ^ ((int)m_hatchStyle << 8) ^ (int)m_imagePosition;
		}

		// The cached brush no longer matches, so it is dropped before the handlers run.
		private void OnPropertyChanged()
		{
			ResetBrush();
			if (m_event != null)
				m_event(this, EventArgs.Empty);
		}

		#region ICloneable Members

		/// <summary>
		/// Returns a copy with the same properties and bounds and no event handlers; the image is
		/// shared, not copied.
		/// </summary>
		public object Clone()
		{
			FillStyle style = new FillStyle();
			style.m_fillType = m_fillType;
			style.m_foreColor = m_foreColor;
			style.m_backColor = m_backColor;
			style.m_beginColor = m_beginColor;
			style.m_endColor = m_endColor;
			style.m_gradientStyle = m_gradientStyle;
			style.m_blendFocus = m_blendFocus;
			style.m_hatchStyle = m_hatchStyle;
			style.m_image = m_image;
			style.m_imagePosition = m_imagePosition;
			style.m_bounds = m_bounds;
			return style;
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
		/// Writes the properties as attributes of the writer's current element and the image, if
		/// any, as a child element "Image" holding the PNG bytes in base64. The "FillStyle" key of
		/// propsDictionary selects (serializeSelected) or excludes the property names; the key
		/// itself listed selects or excludes them all.
		/// </summary>
		public void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)
		{
			PropertySelection selection = new PropertySelection(propsDictionary, serializeSelected, "FillStyle");
			if (selection.WritesNothing)
				return;

			// Attributes must all come before the child element.
			if (selection.Writes("FillType"))
				tw.WriteAttributeString("FillType", m_fillType.ToString());
			if (selection.Writes("ForeColor"))
				tw.WriteAttributeString("ForeColor", StyleInitString.FormatColor(m_foreColor, culture));
			if (selection.Writes("BackColor"))
				tw.WriteAttributeString("BackColor", StyleInitString.FormatColor(m_backColor, culture));
			if (selection.Writes("BeginColor"))
				tw.WriteAttributeString("BeginColor", StyleInitString.FormatColor(m_beginColor, culture));
			if (selection.Writes("EndColor"))
				tw.WriteAttributeString("EndColor", StyleInitString.FormatColor(m_endColor, culture));
			if (selection.Writes("GradientStyle"))
				tw.WriteAttributeString("GradientStyle", m_gradientStyle.ToString());
			if (selection.Writes("BlendFocus"))
				tw.WriteAttributeString("BlendFocus", m_blendFocus.ToString("R", culture));
			if (selection.Writes("HatchStyle"))
				tw.WriteAttributeString("HatchStyle", m_hatchStyle.ToString());
			if (selection.Writes("ImagePosition"))
				tw.WriteAttributeString("ImagePosition", m_imagePosition.ToString());
			if (m_image != null && selection.Writes("Image"))
			{
				tw.WriteStartElement("Image");
				TextValueConverters.WriteImageBase64(tw, m_image);
				tw.WriteEndElement();
			}
		}

		/// <summary>
		/// Reads the properties from the attributes of the reader's current element, then an
		/// "Image" child, up to the element's end tag; a missing attribute keeps its value. Like
		/// the other styles it raises no PropertyChanged.
		/// </summary>
		public void Deserialize(XmlTextReader tr, CultureInfo culture)
		{
			string value = tr.GetAttribute("FillType");
			if (value != null)
				m_fillType = (FillType)Enum.Parse(typeof(FillType), value);
			value = tr.GetAttribute("ForeColor");
			if (value != null)
				m_foreColor = StyleInitString.ParseColor(value, culture);
			value = tr.GetAttribute("BackColor");
			if (value != null)
				m_backColor = StyleInitString.ParseColor(value, culture);
			value = tr.GetAttribute("BeginColor");
			if (value != null)
				m_beginColor = StyleInitString.ParseColor(value, culture);
			value = tr.GetAttribute("EndColor");
			if (value != null)
				m_endColor = StyleInitString.ParseColor(value, culture);
			value = tr.GetAttribute("GradientStyle");
			if (value != null)
				m_gradientStyle = (GradientStyle)Enum.Parse(typeof(GradientStyle), value);
			value = tr.GetAttribute("BlendFocus");
			if (value != null)
				m_blendFocus = float.Parse(value, culture);
			value = tr.GetAttribute("HatchStyle");
			if (value != null)
				m_hatchStyle = (HatchStyle)Enum.Parse(typeof(HatchStyle), value);
			value = tr.GetAttribute("ImagePosition");
			if (value != null)
				m_imagePosition = (ImagePosition)Enum.Parse(typeof(ImagePosition), value);
			// The cached brush was built from the old values.
			ResetBrush();

			if (tr.IsEmptyElement)
				return;

			string name = tr.Name;
			do
			{
				tr.Read();
				if (tr.NodeType == XmlNodeType.Element && tr.Name == "Image" && !tr.IsEmptyElement)
				{
					// ReadElementString leaves the reader after the Image end tag, which may be
					// this element's own end tag.
					m_image = TextValueConverters.ReadImageBase64(tr.ReadElementString());
				}
			}
			while (tr.NodeType != XmlNodeType.EndElement || tr.Name != name);
		}

		#endregion
	}
}
