using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using System.IO;
using System.Runtime.CompilerServices;

namespace DeployLX.Licensing.v3
{
	[Serializable, TypeConverter(typeof(ExpandableObjectConverter))]
	internal sealed partial class Skin
	{
		public event EventHandler Changed;
		private bool _isReadOnly;
		private Bitmap _image;
		private string _imageEncoding;
		private string _imageUrl;
		private Bitmap _flatImage;
		private Color _textColor;
		private int _edgeLeftWidth;
		private int _edgeRightWidth;
		private int _edgeTopHeight;
		private int _edgeBottomHeight;
		private int _textOffsetX;
		private int _textOffsetY;
		private int _downTextDeltaY;
		private int _downTextDeltaX;
		private DropShadow _shadow;

		/// <summary>
		/// Adds a handler that is called when a property value is changed on this
		/// object or its drop shadow.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void AddChanged(EventHandler handler)
		{
			// Synchronized locks on this instance, so adding and removing handlers are serialized
			// with each other.
			Changed += handler;
		}

		/// <summary>
		/// Removes a handler added with AddChanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void RemoveChanged(EventHandler handler)
		{
			Changed -= handler;
		}

		/// <summary>
		/// Runs on every setter call except TextColor, even when the new value equals the old one.
		/// </summary>
		private void OnChanged(EventArgs ea)
		{
			if (Changed != null)
				Changed(this, ea);
		}
		
		/// <summary>
		/// Creates a skin with default property values.
		/// </summary>
		public Skin()
		{
			_textColor = Color.Black;
			_edgeLeftWidth = 1;
			_edgeRightWidth = 1;
			_edgeTopHeight = 1;
			_edgeBottomHeight = 1;
			_downTextDeltaY = 1;
			_downTextDeltaX = 1;
			_shadow = new DropShadow();
			// The skin re-raises any shadow change as its own Changed event.
			_shadow.Changed += new EventHandler(this.OnShadowChanged);
		}
		
		/// <summary>
		/// Creates a skin as a copy of an existing skin.
		/// </summary>
		/// <param name="skin">The skin to copy.</param>
		public Skin(Skin skin)
		{
			_textColor = Color.Black;
			_edgeLeftWidth = 1;
			_edgeRightWidth = 1;
			_edgeTopHeight = 1;
			_edgeBottomHeight = 1;
			_downTextDeltaY = 1;
			_downTextDeltaX = 1;
			_shadow = new DropShadow();
			_downTextDeltaX = skin._downTextDeltaX;
			_downTextDeltaY = skin._downTextDeltaY;
			_edgeBottomHeight = skin._edgeBottomHeight;
			_edgeLeftWidth = skin._edgeLeftWidth;
			_edgeRightWidth = skin._edgeRightWidth;
			_edgeScalingBottom = skin._edgeScalingBottom;
			_edgeScalingCenter = skin._edgeScalingCenter;
			_edgeScalingLeft = skin._edgeScalingLeft;
			_edgeScalingRight = skin._edgeScalingRight;
			_edgeScalingTop = skin._edgeScalingTop;
			_edgeTopHeight = skin._edgeTopHeight;
			_textColor = skin._textColor;
			_textOffsetX = skin._textOffsetX;
			_textOffsetY = skin._textOffsetY;
			_flatImage = skin._flatImage;
			_imageEncoding = skin._imageEncoding;
			_imageUrl = skin._imageUrl;
			// The Bitmap instance is shared with the source skin, not duplicated. Disposing it
			// through one skin affects the other.
			_image = skin._image;
			// Detaches the handler from the fresh default shadow before replacing it with a copy
			// of the source's shadow.
			_shadow.Changed -= new EventHandler(this.OnShadowChanged);
			_shadow = new DropShadow(skin.Shadow);
			_shadow.Changed += new EventHandler(this.OnShadowChanged);
		}

		/// <summary>
		/// Changes coming from the shadow are forwarded with the shadow's EventArgs.
		/// </summary>
		private void OnShadowChanged(object sender, EventArgs e)
		{
			OnChanged(e);
		}

		/// <summary>
		/// Gets if the skin is read-only.
		/// </summary>
		public bool IsReadOnly
		{
			get { return _isReadOnly; }
		}

		/// <summary>
		/// Gets or sets the image of the skin.
		/// </summary>
		[ExtensibleCategory("Appearance", "Appearance")]
		public Bitmap Image
		{
			get { return _image; }
			set 
			{ 
				_image = value;
				// A directly assigned image no longer refers to the embedded data or path it was
				// read from.
				_imageEncoding = null;
				_imageUrl = null;
				OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the image of the skin for use when flat style buttons is enabled.
		/// </summary>
		[ExtensibleCategory("Appearance", "Appearance")]
		public Bitmap FlatImage
		{
			get { return _flatImage; }
			set 
			{ 
				_flatImage = value;
				OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the text color of the skin.
		/// </summary>
		[ExtensibleCategory("Appearance", "Appearance")]
		public Color TextColor
		{
			get { return _textColor; }
			set 
			{ 
				// Changed fires only when the colour actually differs.
				if (_textColor != value) {
					_textColor = value;
					OnChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets or sets the width of the skin's left edge.
		/// </summary>
		[Bindable(true), DefaultValue(1)]
		[ExtensibleCategory("Behavior", "Behavior")]
		public int EdgeLeftWidth
		{
			get 
			{
				return _edgeLeftWidth; 
			}
			set 
			{
				// Edge sizes must be at least 1. Zero or negative values throw, and the field and
				// Changed are left untouched.
				if (value < 1) {
					throw new ArgumentOutOfRangeException("EdgeLeftWidth");
				}
				_edgeLeftWidth = value;
				OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the width of the skin's right edge.
		/// </summary>
		[Bindable(true), DefaultValue(1)]
		[ExtensibleCategory("Behavior", "Behavior")]
		public int EdgeRightWidth
		{
			get 
			{
				return _edgeRightWidth; 
			}
			set 
			{
				if (value < 1) {
					throw new ArgumentOutOfRangeException("EdgeRightWidth");
				}
				_edgeRightWidth = value;
				OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the height of the skin's top edge.
		/// </summary>
		[Bindable(true), DefaultValue(1)]
		[ExtensibleCategory("Behavior", "Behavior")]
		public int EdgeTopHeight
		{
			get 
			{
				return _edgeTopHeight; 
			}
			set 
			{
				if (value < 1) {
					throw new ArgumentOutOfRangeException("EdgeHeight");
				}
				_edgeTopHeight = value;
				OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the height of the skin's bottom edge.
		/// </summary>
		[Bindable(true), DefaultValue(1)]
		[ExtensibleCategory("Behavior", "Behavior")]
		public int EdgeBottomHeight
		{
			get 
			{
				return _edgeBottomHeight; 
			}
			set 
			{
				if (value < 1) {
					throw new ArgumentOutOfRangeException("EdgeHeight");
				}
				_edgeBottomHeight = value;
				OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the edge scaling mode of the top edge.
		/// </summary>
		[Bindable(true), DefaultValue(EdgeScaleMode.Stretch)]
		[ExtensibleCategory("Behavior", "Behavior")]
		public EdgeScaleMode EdgeScalingTop
		{
			get { return _edgeScalingTop; }
			set 
			{ 
				_edgeScalingTop = value;
				OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the edge scaling mode of the bottom edge.
		/// </summary>
		[Bindable(true), DefaultValue(EdgeScaleMode.Stretch)]
		[ExtensibleCategory("Behavior", "Behavior")]
		public EdgeScaleMode EdgeScalingBottom
		{
			get { return _edgeScalingBottom; }
			set 
			{ 
				_edgeScalingBottom = value;
				OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the edge scaling mode of the right edge.
		/// </summary>
		[Bindable(true), DefaultValue(EdgeScaleMode.Stretch)]
		[ExtensibleCategory("Behavior", "Behavior")]
		public EdgeScaleMode EdgeScalingRight
		{
			get { return _edgeScalingRight; }
			set 
			{ 
				_edgeScalingRight = value;
				OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the edge scaling mode of the left edge.
		/// </summary>
		[Bindable(true), DefaultValue(EdgeScaleMode.Stretch)]
		[ExtensibleCategory("Behavior", "Behavior")]
		public EdgeScaleMode EdgeScalingLeft
		{
			get { return _edgeScalingLeft; }
			set 
			{ 
				_edgeScalingLeft = value;
				OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the edge scaling mode of the center.
		/// </summary>
		[Bindable(true), DefaultValue(EdgeScaleMode.Stretch)]
		[ExtensibleCategory("Behavior", "Behavior")]
		public EdgeScaleMode EdgeScalingCenter
		{
			get { return _edgeScalingCenter; }
			set 
			{ 
				_edgeScalingCenter = value;
				OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the horizontal offset of the text while drawing a skinned
		/// element.
		/// </summary>
		[DefaultValue(0), Bindable(true)]
		[ExtensibleCategory("Appearance", "Appearance")]
		public int TextOffsetX
		{
			get { return _textOffsetX; }
			set 
			{ 
				_textOffsetX = value;
				OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the vertical offset of the text inside while drawing a
		/// skinned element.
		/// </summary>
		[DefaultValue(0), Bindable(true)]
		[ExtensibleCategory("Appearance", "Appearance")]
		public int TextOffsetY
		{
			get { return _textOffsetY; }
			set 
			{ 
				_textOffsetY = value;
				OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the vertical offset of the content inside of a button control
		/// when the control is pressed.
		/// </summary>
		[DefaultValue(1), Bindable(true)]
		[ExtensibleCategory("Appearance", "Appearance")]
		public int DownTextDeltaY
		{
			get { return _downTextDeltaY; }
			set 
			{ 
				_downTextDeltaY = value;
				OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the horizontal offset of the content inside of a button control
		/// when the control is pressed.
		/// </summary>
		[DefaultValue(1), Bindable(true)]
		[ExtensibleCategory("Appearance", "Appearance")]
		public int DownTextDeltaX
		{
			get { return _downTextDeltaX; }
			set 
			{ 
				_downTextDeltaX = value;
				OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the drop shadow of the skin.
		/// </summary>
		[ExtensibleCategory("Appearance", "Appearance"), Bindable(true)]
		public DropShadow Shadow
		{
			get { return _shadow; }
			set 
			{
				// Unhook the old shadow first so it can no longer raise this skin's Changed event.
				if (_shadow != null)
					_shadow.Changed -= new EventHandler(this.OnShadowChanged);
				// Null becomes a new default shadow, so _shadow is never null after either
				// constructor or this setter.
				if (value == null)
					value = new DropShadow();
				_shadow = value;
				_shadow.Changed += new EventHandler(this.OnShadowChanged);
			}
		}

		/// <summary>
		/// Found by name by the designer serializer, together with ResetShadow. Whether Shadow is
		/// persisted depends only on the shadow's Enabled state.
		/// </summary>
		private bool ShouldSerializeShadow()
		{
			return _shadow.ShouldSerializeEnabled();
		}
		
		private void ResetShadow()
		{
			_shadow.ResetEnabled();
		}
		
		/// <summary>
		/// Used at design time to display in the property grid as the value of this
		/// property.
		/// </summary>
		/// <returns>String as the value of the object.</returns>
		public override string ToString()
		{
			// Empty so the property grid shows a blank value beside the expandable node.
			return "";
		}

		/// <summary>
		/// Reads the skin from XML.
		/// </summary>
		/// <param name="xr">The XmlReader to read from.</param>
		/// <returns>bool - true if read successfully; false if failed.</returns>
		public bool ReadXml(XmlReader xr)
		{
			SecurityChecks.ThrowIfNull(xr, "xr");
			// Returns false without moving the reader when it is not on a skin element.
			if (xr.Name != "skin")
				return false;

			// Each missing attribute resets its field to the constructor default. Reading replaces
			// every value rather than merging with the current ones.
			string attr;
			attr = xr.GetAttribute("textColor");
			if (attr != null) {
				_textColor = ColorCodec.ParseColor(attr);
			}
			else {
				_textColor = Color.Black;
			}
			attr = xr.GetAttribute("edgeLeftWidth");
			if (attr != null) {
				_edgeLeftWidth = ValueConverter.ParseInt32(attr);
			}
			else {
				_edgeLeftWidth = 1;
			}
			attr = xr.GetAttribute("edgeRightWidth");
			if (attr != null) {
				_edgeRightWidth = ValueConverter.ParseInt32(attr);
			}
			else {
				_edgeRightWidth = 1;
			}
			attr = xr.GetAttribute("edgeTopHeight");
			if (attr != null) {
				_edgeTopHeight = ValueConverter.ParseInt32(attr);
			}
			else {
				_edgeTopHeight = 1;
			}
			attr = xr.GetAttribute("edgeBottomHeight");
			if (attr != null) {
				_edgeBottomHeight = ValueConverter.ParseInt32(attr);
			}
			else {
				_edgeBottomHeight = 1;
			}
			attr = xr.GetAttribute("edgeScalingLeft");
			if (attr != null) {
				// The attribute holds the numeric value of the enum. It is cast without checking
				// that it names a defined member.
				_edgeScalingLeft = (EdgeScaleMode)ValueConverter.ParseInt32(attr);
			}
			else {
				_edgeScalingLeft = EdgeScaleMode.Stretch;
			}
			attr = xr.GetAttribute("edgeScalingRight");
			if (attr != null) {
				_edgeScalingRight = (EdgeScaleMode)ValueConverter.ParseInt32(attr);
			}
			else {
				_edgeScalingRight = EdgeScaleMode.Stretch;
			}
			attr = xr.GetAttribute("edgeScalingTop");
			if (attr != null) {
				_edgeScalingTop = (EdgeScaleMode)ValueConverter.ParseInt32(attr);
			}
			else {
				_edgeScalingTop = EdgeScaleMode.Stretch;
			}
			attr = xr.GetAttribute("edgeScalingBottom");
			if (attr != null) {
				_edgeScalingBottom = (EdgeScaleMode)ValueConverter.ParseInt32(attr);
			}
			else {
				_edgeScalingBottom = EdgeScaleMode.Stretch;
			}
			attr = xr.GetAttribute("edgeScalingCenter");
			if (attr != null) {
				_edgeScalingCenter = (EdgeScaleMode)ValueConverter.ParseInt32(attr);
			}
			else {
				_edgeScalingCenter = EdgeScaleMode.Stretch;
			}
			attr = xr.GetAttribute("textOffsetX");
			if (attr != null) {
				_textOffsetX = ValueConverter.ParseInt32(attr);
			}
			else {
				_textOffsetX = 0;
			}
			attr = xr.GetAttribute("textOffsetY");
			if (attr != null) {
				_textOffsetY = ValueConverter.ParseInt32(attr);
			}
			else {
				_textOffsetY = 0;
			}
			attr = xr.GetAttribute("downTextDeltaX");
			if (attr != null) {
				_downTextDeltaX = ValueConverter.ParseInt32(attr);
			}
			else {
				_downTextDeltaX = 1;
			}
			attr = xr.GetAttribute("downTextDeltaY");
			if (attr != null) {
				_downTextDeltaY = ValueConverter.ParseInt32(attr);
			}
			else {
				_downTextDeltaY = 1;
			}
			
			// Image state is cleared before child elements are read, so a skin with no image
			// element ends up with no image.
			_image = null;
			_imageUrl = null;
			_imageEncoding = null;

			// A self-closing skin element has no dropShadow child, so the shadow is reset here and
			// the reader moves past the element.
			if (xr.IsEmptyElement) {
				_shadow.ResetEnabled();
				xr.Read();
				return true;
			}
			
			xr.Read();
			while (!xr.EOF) {
				xr.MoveToContent();
				// Any non-start node here ends the loop, normally the closing skin tag, which is
				// consumed before breaking.
				if (xr.IsStartElement())
					switch (xr.Name) {
						case "image":
							// An href attribute means the image is loaded from a path. Otherwise
							// the element's text is base64 image data.
							_imageUrl = xr.GetAttribute("href");
							if (_imageUrl != null) {
								_image = ValueConverter.LoadImageFromPath(_imageUrl) as Bitmap;
								// Returns false when the file is not loaded as a Bitmap. The
								// reader then stays on the image element.
								if (_image == null)
									return false;
								xr.Skip();
							}
							else {
								// Embedded image data needs element content. A self-closing image
								// element makes the read fail.
								if (xr.IsEmptyElement)
									return false;
								xr.Read();
								_imageEncoding = xr.ReadString();
								xr.Read();
								// The stream stays open for the lifetime of the image, as GDI+ requires.
								MemoryStream ms = new MemoryStream(Convert.FromBase64String(_imageEncoding));
								_image = System.Drawing.Image.FromStream(ms) as Bitmap;
							}
							break;
						case "dropShadow":
							if (!(_shadow.ReadXml(xr)))
								return false;
							break;
						default:
							// Unknown child elements are skipped whole, including their content.
							xr.Skip();
							break;
					}
				else {
					xr.Read();
					break;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Marks the skin as read-only.
		/// </summary>
		public void MakeReadOnly()
		{
			// Only sets the flag reported by IsReadOnly.
			SetReadOnly(true);
		}
			
		internal void SetReadOnly(bool isReadOnly)
		{
			_isReadOnly = isReadOnly;
		}
	}
}
