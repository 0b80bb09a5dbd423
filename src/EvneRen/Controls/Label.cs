/*
 * Represents a text label on a chart: it holds the text, a reference point, a rotation angle,
 * margins, visibility and two style objects, and draws a backplane rectangle sized to the text
 * plus margins with the text inset inside it. Public setters raise PropertyChanged, while the
 * internal Set methods change fields silently. When ChartControl.DetectDebugMode returns true, the
 * label also listens to its text and backplane styles and re-raises their changes as its own.
 * State comes from an init string of item nodes through LoadFromXml, or from Serialize and
 * Deserialize, which choose properties per call from a dictionary entry keyed "Label".
 */
namespace EvneRen.Controls
{
	using System;
	using System.Drawing;
	using System.Globalization;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Xml;
	using System.Drawing.Drawing2D;
	using System.ComponentModel;
	using EvneRen.Common;
	using EvneRen.Serialization;
	
	/// <summary>
	/// Is used to display the label on the chart 
	/// </summary>
	[TypeConverter (typeof(LabelConverter))]
	public class Label : IChartDrawable, ICloneable, IXmlSerializable
	{
		#region Private members

		//default properties
		private static TextStyle m_defaultTextStyle = new TextStyle ("<InitString>" +
			"<item Name='Text' Value='0.0'></item>"+
			"<item Name='TextAlignment' Value='CenterTop'></item>"+
			"<item Name='Flags' Value='LHCut8 Must_Fit'></item>"+
			"<item Name='Padding' Value='1;1;1;1'></item>"+
			"<item Name='Font' Value='Arial;8pt'></item>"+
			"<item Name='Orientation' Value='90'></item>"+
			"<item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item>" +
			"<item Name='TextAntialias' Value='True'></item>" +
			"<item Name='Contrast' Value='0'></item>" +
			"<item Name='BrightnessPercent' Value='0'></item>" +
			"<item Name='LineKerning' Value='0'></item>" +
			"<item Name='BrightnessPercent' Value='0'></item>" +
			"</InitString>");

		/// <summary>
		/// Shared default for every new label, built with its Visible item set to False;
		/// constructors call Clone on it so that each label edits and subscribes to its own object
		/// rather than this static one.
		/// </summary>
		private static BackplaneStyle m_defaultBackplaneStyle = new BackplaneStyle ("<InitString><item Name='Visible' Value='False'></item><item Name='FillStyle'><subitem Name='BeginColor' Value='White'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='Black'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item><item Name='BorderStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='LeftTopCorner' Value='None; 10%'></item><item Name='RightTopCorner' Value='None; 10%'></item><item Name='LeftBottomCorner' Value='None; 10%'></item><item Name='RightBottomCorner' Value='None; 10%'></item></InitString>");

		//default margin
		private static Margins m_defaultMargins = TextValueConverters.ConvertToMargins ("1;1;1;1");

		//text location
		private PointF m_location;

		//text styles
		private TextStyle m_textStyle;

		//the text value
		private string m_text;

		//the backplane style
		private BackplaneStyle m_backplaneStyle;

		//the orientation
		private int m_orientation;

		//the margins
		private Margins m_margins;

		//visible
		private bool m_visible;

		//eventhandler
		private EventHandler m_propertyChanged;

		#endregion

		#region ctor

		/// <summary>
		/// Creates an instance of the Label class
		/// </summary>
		public Label ()
		{
			// Each instance works on the object returned by Clone, never on the shared static
			// default, so handlers attached below belong to this label only.
			m_textStyle = (TextStyle) m_defaultTextStyle.Clone ();
			m_text = "";
			m_backplaneStyle = (BackplaneStyle) m_defaultBackplaneStyle.Clone ();
			m_margins = m_defaultMargins;
			m_visible = true;

			// Style change forwarding is wired only when DetectDebugMode is true; otherwise edits
			// made directly on the style objects raise no PropertyChanged on the label.
			if (ChartControl.DetectDebugMode ())
			{
				m_textStyle.PropertyChanged += new EventHandler (OnTextStyleChanged);
				m_backplaneStyle.PropertyChanged += new EventHandler (OnBackplaneStyleChanged);
			}
		}

		/// <summary>
		/// Creates an instance of the Label class
		/// </summary>
		internal Label (string initString)
		{
			m_textStyle = (TextStyle) m_defaultTextStyle.Clone ();
			m_text = "";
			m_backplaneStyle = (BackplaneStyle) m_defaultBackplaneStyle.Clone ();
			m_margins = m_defaultMargins;
			m_visible = true;

			// Defaults are set first, so any item missing from initString keeps its default value;
			// the handlers are attached afterwards because LoadFromXml may replace both style
			// objects, and subscribing earlier would leave the handlers on discarded objects.
			this.LoadFromXml (initString);

			if (ChartControl.DetectDebugMode ())
			{
				m_textStyle.PropertyChanged += new EventHandler (OnTextStyleChanged);
				m_backplaneStyle.PropertyChanged += new EventHandler (OnBackplaneStyleChanged);
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Indicated the text reference point
		/// </summary>
		[Browsable (false), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		public PointF Location
		{
			get
			{
				return this.m_location;
			}
			set
			{
				this.m_location = value;
				this.OnPropertyChanged ();
			}
		}
		
		/// <summary>
		/// Indicated the label's text style
		/// </summary>
		[Description ("Indicated the label's text style.")]
		[DefaultValue (typeof (DefaultTextStyle), "<InitString>" +
			  "<item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='Black'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item>"+
			  "<item Name='BorderStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item>"+
			  "<item Name='Font' Value='Arial;8pt'></item>"+
			  "<item Name='Orientation' Value='0'></item>"+
			  "<item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item>" +
			  "<item Name='DrawBorder' Value='False'></item>"+
			  "</InitString>")]
		public TextStyle TextStyle
		{
			get
			{
				return m_textStyle;
			}
			set
			{
				// The old style is detached before the field is replaced, so it no longer forwards
				// changes to this label; removing a fresh delegate works because delegates compare
				// equal by target and method. The null checks allow a null value to be assigned.
				if (ChartControl.DetectDebugMode () && m_textStyle != null)
					m_textStyle.PropertyChanged -= new EventHandler (OnTextStyleChanged);

				m_textStyle = value;

				if (ChartControl.DetectDebugMode () && m_textStyle != null)
					m_textStyle.PropertyChanged += new EventHandler (OnTextStyleChanged);

				OnPropertyChanged ();
			}
		}

		/// <summary>
		/// Indicated the the label's text
		/// </summary>
		[Description ("Indicated the the label's text.")]
		[DefaultValue ("")]
		public string Text
		{
			get
			{
				return m_text;
			}
			set
			{
				m_text = value;
				OnPropertyChanged ();
			}
		}

		/// <summary>
		/// Indicated the label's background settings
		/// </summary>
		[Description ("Indicated the label's background settings.")]
		[DefaultValue (typeof (DefaultBackplaneStyle), "<InitString><item Name='Visible' Value='True'></item><item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='White'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item><item Name='BorderStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='LeftTopCorner' Value='None; 10%'></item><item Name='RightTopCorner' Value='None; 10%'></item><item Name='LeftBottomCorner' Value='None; 10%'></item><item Name='RightBottomCorner' Value='None; 10%'></item></InitString>")]
		public BackplaneStyle BackplaneStyle
		{
			get
			{
				return m_backplaneStyle;
			}
			set
			{
				// Same detach, assign, attach sequence as the TextStyle setter, applied to the
				// backplane style.
				if (ChartControl.DetectDebugMode () && m_backplaneStyle != null)
					m_backplaneStyle.PropertyChanged -= new EventHandler (OnBackplaneStyleChanged);

				m_backplaneStyle = value;

				if (ChartControl.DetectDebugMode () && m_backplaneStyle != null)
					m_backplaneStyle.PropertyChanged += new EventHandler (OnBackplaneStyleChanged);

				OnPropertyChanged ();
			}
		}

		/// <summary>
		/// Indicated the angle of the label rotation relatively to the horizontal axis
		/// </summary>
		[Description ("Indicated the angle of the label rotation relatively to the horizontal axis.")]
		[DefaultValue (0)]
		public int Orientation
		{
			get
			{
				return m_orientation;
			}
			set
			{
				m_orientation = value;
				OnPropertyChanged ();
			}
		}

		/// <summary>
		/// Indicated the margins for the text area
		/// </summary>
		[Description ("Indicated the margins for the text area.")]
		[DefaultValue ( typeof(Margins), "1;1;1;1")]
		public Margins Margins
		{
			get
			{
				return m_margins;
			}
			set
			{
				m_margins = value;
				OnPropertyChanged ();
			}
		}
		
		/// <summary>
		/// Determines whether the control is visible or hidden.
		/// </summary>
		[Description ("Determines whether the control is visible or hidden.")]
		[DefaultValue (true)]
		public bool Visible
		{
			get
			{
				return m_visible;
			}
			set
			{
				m_visible = value;
				OnPropertyChanged ();
			}
		}

		#endregion

		#region Internal Properties

		/// <summary>
		/// Determines whether the control is visible or hidden without raising the changed event
		/// </summary>
		internal void SetVisible (bool visible)
		{
			// Unlike the Visible setter, this raises no PropertyChanged.
			this.m_visible = visible;
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Calculate the size of the label
		/// </summary>
		internal SizeF MeasureSize (PaintManager paintManager)
		{
			//measure the size of the font
			SizeF stringSize = paintManager.GetStringSize (m_text, m_textStyle.Font);

			//get the margins
			return (m_margins.Inflate (stringSize));
		}

		#endregion

		#region object overrides

		/// <summary>
		/// Determines whether the specified object is equal to this label
		/// </summary>
		public override bool Equals (object obj)
		{
			// Location, text, orientation, margins and visibility are compared with ==, and the
			// two styles through their own Equals; any single difference makes the labels unequal.
			if (obj == null)
				return false;

			Label label = obj as Label;

			if (label == null)
				return false;

			return
				(this.m_location == label.m_location) &&
				this.m_textStyle.Equals (label.m_textStyle) &&
				(this.m_text == label.m_text) &&
				m_backplaneStyle.Equals (label.m_backplaneStyle) &&
				(this.m_orientation == label.m_orientation) &&
				(this.m_margins == label.m_margins) &&
				(this.m_visible == label.m_visible);
		}

		/// <summary>
		/// Returns the hash code of this label
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#endregion

		#region IControlParametrization Members

		/// <summary>
		/// Initializes the parameters
		/// </summary>
		internal void LoadFromXml (string initString)
		{
			// The document's first child is taken as the root, so the string must start directly
			// with the root element; each child node is one item whose Name attribute selects a
			// field. Names not matched below are ignored, and a node without a Name attribute
			// throws because aName is dereferenced unchecked.
			XmlDocument doc = new XmlDocument ();
			doc.LoadXml (initString);

			MarginsConverter marginsConverter = new MarginsConverter ();

			for (XmlNode node = doc.FirstChild.FirstChild; node != null; node = node.NextSibling)
			{
				XmlAttributeCollection coll = node.Attributes;
				XmlAttribute aName = coll["Name"];
				XmlAttribute aValue = coll["Value"];

				if (aName.Value == "TextStyle")
				{
					// Style items replace the whole style object with one built from the item's
					// own outer XML, including its subitems, rather than merging into the current
					// style.
					m_textStyle = new TextStyle (node.OuterXml);
				}
				else if (aName.Value == "BackplaneStyle")
				{
					m_backplaneStyle = new BackplaneStyle (node.OuterXml);
				}
				else if (aName.Value == "Orientation")
				{
					// For example, an item with Name 'Orientation' and Value '45' sets the angle
					// to 45; a value that is not an integer makes Convert.ToInt32 throw
					// FormatException.
					m_orientation = Convert.ToInt32 (aValue.Value.ToString ());
				}
				else if (aName.Value == "Margins")
				{
					// Margins use the same semicolon-separated text form as the static default,
					// for example '1;1;1;1', parsed by MarginsConverter.
					m_margins = (Margins) marginsConverter.ConvertFrom (aValue.Value.ToString ());
				}
				else if (aName.Value == "Visible")
				{
					// Convert.ToBoolean accepts 'True' or 'False' in any letter case and throws on
					// other text.
					m_visible = Convert.ToBoolean (aValue.Value.ToString ());
				}
			}
		}

		/// <summary>
		/// Sets the location without raising the changed event
		/// </summary>
		internal void SetLocation (PointF location)
		{
			m_location = location;
		}

		/// <summary>
		/// Sets the orientation without raising the changed event
		/// </summary>
		internal void SetOrientation (int orientation)
		{
			m_orientation = orientation;
		}

		/// <summary>
		/// Sets the text without raising the changed event
		/// </summary>
		internal void SetText (string text)
		{
			m_text = text;
		}

		#endregion
	
		#region INotifyPropertyChanged Members

		/// <summary>
		/// Raises the PropertyChanged event
		/// </summary>
		protected void OnPropertyChanged ()
		{
			// Raises the event only when at least one handler is attached through the
			// PropertyChanged accessors.
			if (m_propertyChanged != null)
				m_propertyChanged (this, EventArgs.Empty);
		}

		/// <summary>
		/// Occurs when some of the label's property has changed
		/// </summary>
		private void OnTextStyleChanged (object sender, EventArgs e)
		{
			// Forwards a change inside the text style as a change of the label itself.
			OnPropertyChanged ();
		}

		/// <summary>
		/// Occurs when some of the label's property has changed
		/// </summary>
		private void OnBackplaneStyleChanged (object sender, EventArgs e)
		{
			// Forwards a change inside the backplane style as a change of the label itself.
			OnPropertyChanged ();
		}

		/// <summary>
		/// Handles the PropertyChanged event
		/// </summary>
		public event EventHandler PropertyChanged
		{
			// Handlers are kept in m_propertyChanged so that OnPropertyChanged can invoke them.
			add
			{
				m_propertyChanged += value;
			}
			remove
			{
				m_propertyChanged -= value;
			}
		}

		#endregion

		#region IDrawable Members

		/// <summary>
		/// Draws the label
		/// </summary>
		public void Draw (PaintManager paintManager)
		{
			// A hidden label paints nothing, neither the backplane nor the text.
			if (!m_visible)
				return;

			//measure the size of the font
			SizeF stringSize = this.MeasureSize (paintManager);

			// The backplane starts at m_location and covers the text plus margins; the text starts
			// offset by the left and top margins. For example, at location (10, 20) with all
			// margins 1, the rectangle starts at (10, 20) and the text at (11, 21).
			RectangleF backRect = new RectangleF (m_location, stringSize);

			// The label's angle is pushed into the text style on every Draw, before DrawText,
			// which receives only the style and not the angle; the backplane receives the same
			// angle directly as a float.
			m_textStyle.ApplyOrientation (m_orientation);

			//draw the backplane
			m_backplaneStyle.Paint (paintManager, backRect, (float)m_orientation);

			//use the text style orientation and paint it
			paintManager.DrawText (m_textStyle, new PointF (m_location.X + m_margins.LeftMargin, m_location.Y + m_margins.TopMargin), m_text, new StringFormat ());
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Creates an exact copy of this Label object
		/// </summary>
		public object Clone()
		{
			// The copy starts from a fresh default label and is filled through the public setters;
			// the new label has no subscribers yet, so those setters raise nothing. Both styles
			// are passed through Clone so the copy does not share style objects with this label.
			Label label = new Label ();
			label.BackplaneStyle = (BackplaneStyle) m_backplaneStyle.Clone ();	
			label.Margins = m_margins;
			label.Orientation = m_orientation;
			label.Text = m_text;
			label.TextStyle = (TextStyle) m_textStyle.Clone ();
			label.m_visible = m_visible;
			return label;
		}

		#endregion

		#region IXmlSerializable Members

		/// <summary>
		/// Serializes this object
		/// </summary>
		public void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)
		{
			// With no dictionary, this empty collection stays in place and every property is
			// written. With a dictionary, it becomes the entry under "Label", which is null when
			// that key is absent.
			StringCollection propsToSerialize = new StringCollection ();
			bool serializeDefaultValues = false;
			
			if (propsDictionary != null)
				propsToSerialize = (StringCollection) propsDictionary ["Label"];

			// In exclusion mode (serializeSelected false), listing "Label" itself suppresses the
			// whole label.
			if (!serializeSelected && propsToSerialize != null && propsToSerialize.Contains ("Label"))
				return;

			// In selection mode, a dictionary with no "Label" entry means nothing of this label
			// was selected.
			if (serializeSelected && propsDictionary != null && propsToSerialize == null)
				return;

			// In selection mode, listing "Label" itself selects every property of the label.
			if (serializeSelected && propsToSerialize != null && propsToSerialize.Contains ("Label"))
				serializeDefaultValues = true;

			// Each property is written when there is no dictionary or entry, when the whole label
			// is selected, when it is listed in selection mode, or when it is not listed in
			// exclusion mode. For example, in selection mode with the entry {"Text", "Margins"},
			// only the Text attribute and the Margins element are written. Attributes must all
			// come before the child elements, because once WriteStartElement opens a child, later
			// attributes would go to that child.
			if (propsDictionary == null || propsToSerialize == null || serializeDefaultValues || (serializeSelected && propsToSerialize.Contains ("Visible") || !serializeSelected && !propsToSerialize.Contains ("Visible")))
				tw.WriteAttributeString ("Visible", this.m_visible.ToString () );

			if (propsDictionary == null || propsToSerialize == null || serializeDefaultValues || (serializeSelected && propsToSerialize.Contains ("Orientation") || !serializeSelected && !propsToSerialize.Contains ("Orientation")))
				tw.WriteAttributeString ("Orientation", Convert.ToString (m_orientation, culture) );

			if (propsDictionary == null || propsToSerialize == null || serializeDefaultValues || (serializeSelected && propsToSerialize.Contains ("Text") || !serializeSelected && !propsToSerialize.Contains ("Text")))
				tw.WriteAttributeString ("Text", this.m_text );
			
			if (propsDictionary == null || propsToSerialize == null || serializeDefaultValues || (serializeSelected && propsToSerialize.Contains ("BackplaneStyle") || !serializeSelected && !propsToSerialize.Contains ("BackplaneStyle")))
			{
				// The same dictionary and mode are passed down, so the nested object makes its own
				// choice of what to write inside this element.
				tw.WriteStartElement ("BackplaneStyle");
				m_backplaneStyle.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement ();
			}

			if (propsDictionary == null || propsToSerialize == null || serializeDefaultValues || (serializeSelected && propsToSerialize.Contains ("Margins") || !serializeSelected && !propsToSerialize.Contains ("Margins")))
			{
				tw.WriteStartElement ("Margins");
				m_margins.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement ();
			}

			if (propsDictionary == null || propsToSerialize == null || serializeDefaultValues || (serializeSelected && propsToSerialize.Contains ("TextStyle") || !serializeSelected && !propsToSerialize.Contains ("TextStyle")))
			{
				tw.WriteStartElement ("TextStyle");
				m_textStyle.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement ();
			}
		}

		/// <summary>
		/// Deserializes this object
		/// </summary>
		public void Deserialize(XmlTextReader tr, CultureInfo culture)
		{
			// Attributes are read while the reader is still on the label's own start tag; any
			// attribute that is missing leaves the current value unchanged.
			if (tr.GetAttribute ("Visible") != null)
				m_visible = Boolean.Parse (tr.GetAttribute("Visible"));
			if (tr.GetAttribute ("Orientation") != null)
				m_orientation = Int32.Parse (tr.GetAttribute("Orientation"), culture);
			if (tr.GetAttribute ("Text") != null)
				m_text = tr.GetAttribute("Text");

			// An empty element has no children and no end tag, so the read loop below must not run
			// for it.
			if (tr.IsEmptyElement)
				return;
			
			// The label's element name is remembered so the loop stops at its matching end tag and
			// not at the end tag of a child.
			string rootMarker = tr.Name;
			
			do
			{
				// Each pass advances one node; child elements with a known name are handed to the
				// matching object's Deserialize with the reader on their start tag, and every
				// other node is skipped.
				tr.Read ();

				if ( tr.NodeType == XmlNodeType.Element && tr.Name == "BackplaneStyle" )
					m_backplaneStyle.Deserialize (tr, culture);
				if ( tr.NodeType == XmlNodeType.Element && tr.Name == "Margins" )
					m_margins.Deserialize (tr, culture);
				if ( tr.NodeType == XmlNodeType.Element && tr.Name == "TextStyle" )
					m_textStyle.Deserialize (tr, culture);

			}while( tr.NodeType != XmlNodeType.EndElement || tr.Name != rootMarker );
		}
		
		#endregion
	}
}
