using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// The edge scaling and the theme-level XML of a skin. A theme stores its button skin as a
	/// ButtonSkin element that holds one skin element, the element ReadXml reads.
	/// </summary>
	internal sealed partial class Skin
	{
		private EdgeScaleMode _edgeScalingTop;
		private EdgeScaleMode _edgeScalingBottom;
		private EdgeScaleMode _edgeScalingLeft;
		private EdgeScaleMode _edgeScalingRight;
		private EdgeScaleMode _edgeScalingCenter;

		/// <summary>
		/// Returns true when the skin differs from a new default skin. With checkShadow, a changed
		/// drop shadow counts too.
		/// </summary>
		public bool ShouldSerialize(bool checkShadow)
		{
			if (_image != null || _imageUrl != null)
				return true;
			if (_textColor != Color.Black)
				return true;
			if (_edgeLeftWidth != 1 || _edgeRightWidth != 1 || _edgeTopHeight != 1 || _edgeBottomHeight != 1)
				return true;
			if (_edgeScalingTop != EdgeScaleMode.Stretch || _edgeScalingBottom != EdgeScaleMode.Stretch
				|| _edgeScalingLeft != EdgeScaleMode.Stretch || _edgeScalingRight != EdgeScaleMode.Stretch
				|| _edgeScalingCenter != EdgeScaleMode.Stretch)
				return true;
			if (_textOffsetX != 0 || _textOffsetY != 0 || _downTextDeltaX != 1 || _downTextDeltaY != 1)
				return true;
			return checkShadow && _shadow.ShouldSerialize();
		}

		/// <summary>
		/// Writes the skin as a ButtonSkin element holding a skin element. Only values that differ
		/// from their defaults are written, since ReadXml resets a missing attribute to its
		/// default.
		/// </summary>
		public void WriteTo(XmlWriter xw, LicenseSigner signing)
		{
			SecurityChecks.ThrowIfNull(xw, "xw");
			xw.WriteStartElement("ButtonSkin");
			xw.WriteStartElement("skin");
			if (_textColor != Color.Black)
				xw.WriteAttributeString("textColor", ColorCodec.ColorToString(_textColor));
			WriteInt(xw, "edgeLeftWidth", _edgeLeftWidth, 1);
			WriteInt(xw, "edgeRightWidth", _edgeRightWidth, 1);
			WriteInt(xw, "edgeTopHeight", _edgeTopHeight, 1);
			WriteInt(xw, "edgeBottomHeight", _edgeBottomHeight, 1);
			WriteInt(xw, "edgeScalingLeft", (int)_edgeScalingLeft, (int)EdgeScaleMode.Stretch);
			WriteInt(xw, "edgeScalingRight", (int)_edgeScalingRight, (int)EdgeScaleMode.Stretch);
			WriteInt(xw, "edgeScalingTop", (int)_edgeScalingTop, (int)EdgeScaleMode.Stretch);
			WriteInt(xw, "edgeScalingBottom", (int)_edgeScalingBottom, (int)EdgeScaleMode.Stretch);
			WriteInt(xw, "edgeScalingCenter", (int)_edgeScalingCenter, (int)EdgeScaleMode.Stretch);
			WriteInt(xw, "textOffsetX", _textOffsetX, 0);
			WriteInt(xw, "textOffsetY", _textOffsetY, 0);
			WriteInt(xw, "downTextDeltaX", _downTextDeltaX, 1);
			WriteInt(xw, "downTextDeltaY", _downTextDeltaY, 1);

			// A path is written as a reference, anything else as base64 PNG data (the encoding the
			// image was read with, when there is one).
			if (_imageUrl != null)
			{
				xw.WriteStartElement("image");
				xw.WriteAttributeString("href", _imageUrl);
				xw.WriteEndElement();
			}
			else if (_image != null)
			{
				string data = _imageEncoding;
				if (data == null)
				{
					using (MemoryStream ms = new MemoryStream())
					{
						_image.Save(ms, ImageFormat.Png);
						data = Convert.ToBase64String(ms.ToArray());
					}
				}
				xw.WriteElementString("image", data);
			}

			if (_shadow.ShouldSerialize())
				_shadow.WriteXml(xw);
			xw.WriteEndElement();
			xw.WriteEndElement();
		}

		private static void WriteInt(XmlWriter xw, string name, int value, int defaultValue)
		{
			if (value != defaultValue)
				xw.WriteAttributeString(name, XmlConvert.ToString(value));
		}

		/// <summary>
		/// Reads a ButtonSkin element written by WriteTo. An empty ButtonSkin leaves the default
		/// skin. Returns false when the reader is not on a ButtonSkin element or its skin element
		/// is malformed.
		/// </summary>
		public bool ReadFrom(XmlReader xr)
		{
			SecurityChecks.ThrowIfNull(xr, "xr");
			if (xr.Name != "ButtonSkin")
				return false;
			if (!XmlChildReader.Enter(xr))
				return true;

			while (XmlChildReader.MoveToNextChild(xr))
			{
				if (xr.Name == "skin")
				{
					if (!ReadXml(xr))
						return false;
				}
				else
					xr.Skip();
			}
			return true;
		}
	}
}
