using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// A blurred shadow drawn behind text and images: its colour, offset, blur size and opacity.
	/// Every change raises Changed, so the label or skin that owns it can repaint.
	/// </summary>
	[Serializable, TypeConverter(typeof(ExpandableObjectConverter))]
	internal sealed class DropShadow
	{
		private bool _enabled;
		private Color _color;
		private int _offsetX;
		private int _offsetY;
		private int _size;
		private int _opacity;

		/// <summary>
		/// Raised when any property of the shadow changes.
		/// </summary>
		public event EventHandler Changed;

		/// <summary>
		/// Creates a shadow with the default values.
		/// </summary>
		public DropShadow()
		{
			SetDefaults();
		}

		/// <summary>
		/// Creates a copy of another shadow.
		/// </summary>
		public DropShadow(DropShadow shadow)
		{
			SetDefaults();
			if (shadow == null)
				return;
			_enabled = shadow._enabled;
			_color = shadow._color;
			_offsetX = shadow._offsetX;
			_offsetY = shadow._offsetY;
			_size = shadow._size;
			_opacity = shadow._opacity;
		}

		private void SetDefaults()
		{
			_enabled = true;
			_color = Color.Black;
			_offsetX = 1;
			_offsetY = 1;
			_size = 4;
			_opacity = 128;
		}

		private void OnChanged()
		{
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}

		/// <summary>
		/// Gets or sets whether the shadow is drawn.
		/// </summary>
		[DefaultValue(true)]
		public bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; OnChanged(); }
		}

		/// <summary>
		/// Gets or sets the colour of the shadow.
		/// </summary>
		public Color Color
		{
			get { return _color; }
			set { _color = value; OnChanged(); }
		}

		/// <summary>
		/// Gets or sets the horizontal distance of the shadow from what casts it.
		/// </summary>
		[DefaultValue(1)]
		public int OffsetX
		{
			get { return _offsetX; }
			set { _offsetX = value; OnChanged(); }
		}

		/// <summary>
		/// Gets or sets the vertical distance of the shadow from what casts it.
		/// </summary>
		[DefaultValue(1)]
		public int OffsetY
		{
			get { return _offsetY; }
			set { _offsetY = value; OnChanged(); }
		}

		/// <summary>
		/// Gets or sets the size of the blur, in pixels.
		/// </summary>
		[DefaultValue(4)]
		public int Size
		{
			get { return _size; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException("Size");
				_size = value;
				OnChanged();
			}
		}

		/// <summary>
		/// Gets or sets the opacity of the whole shadow, 0 (invisible) to 255 (opaque).
		/// </summary>
		[DefaultValue(128)]
		public int Opacity
		{
			get { return _opacity; }
			set
			{
				if (value < 0 || value > 255)
					throw new ArgumentOutOfRangeException("Opacity");
				_opacity = value;
				OnChanged();
			}
		}

		/// <summary>
		/// Returns true when any value differs from its default.
		/// </summary>
		public bool ShouldSerialize()
		{
			return ShouldSerializeEnabled() || _color != Color.Black || _offsetX != 1 || _offsetY != 1 || _size != 4 || _opacity != 128;
		}

		/// <summary>
		/// Puts every value back to its default.
		/// </summary>
		public void Reset()
		{
			SetDefaults();
			OnChanged();
		}

		/// <summary>
		/// Returns true when the shadow has been turned off.
		/// </summary>
		public bool ShouldSerializeEnabled()
		{
			return !_enabled;
		}

		/// <summary>
		/// Turns the shadow back on.
		/// </summary>
		public void ResetEnabled()
		{
			Enabled = true;
		}

		/// <summary>
		/// Writes the shadow as a dropShadow element, the element ReadXml reads.
		/// </summary>
		public void WriteXml(XmlWriter xw)
		{
			SecurityChecks.ThrowIfNull(xw, "xw");
			xw.WriteStartElement("dropShadow");
			xw.WriteAttributeString("enabled", XmlConvert.ToString(_enabled));
			xw.WriteAttributeString("color", ColorCodec.ColorToString(_color));
			xw.WriteAttributeString("offsetX", XmlConvert.ToString(_offsetX));
			xw.WriteAttributeString("offsetY", XmlConvert.ToString(_offsetY));
			xw.WriteAttributeString("size", XmlConvert.ToString(_size));
			xw.WriteAttributeString("opacity", XmlConvert.ToString(_opacity));
			xw.WriteEndElement();
		}

		/// <summary>
		/// Reads the shadow from a dropShadow element. A missing attribute takes its default.
		/// Returns false, without moving the reader, when it is not on a dropShadow element.
		/// </summary>
		public bool ReadXml(XmlReader xr)
		{
			SecurityChecks.ThrowIfNull(xr, "xr");
			if (xr.Name != "dropShadow")
				return false;

			SetDefaults();
			string attr = xr.GetAttribute("enabled");
			if (attr != null)
				_enabled = XmlConvert.ToBoolean(attr);
			attr = xr.GetAttribute("color");
			if (attr != null)
				_color = ColorCodec.ParseColor(attr);
			attr = xr.GetAttribute("offsetX");
			if (attr != null)
				_offsetX = ValueConverter.ParseInt32(attr);
			attr = xr.GetAttribute("offsetY");
			if (attr != null)
				_offsetY = ValueConverter.ParseInt32(attr);
			attr = xr.GetAttribute("size");
			if (attr != null)
				_size = ValueConverter.ParseInt32(attr);
			attr = xr.GetAttribute("opacity");
			if (attr != null)
				_opacity = ValueConverter.ParseInt32(attr);

			// The element has no content of its own, so it is passed over whole.
			xr.Skip();
			OnChanged();
			return true;
		}
	}
}
