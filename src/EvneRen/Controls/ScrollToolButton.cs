using System;
using System.Drawing;
using System.ComponentModel;
using System.Collections;
using EvneRen.Serialization;
using System.Collections.Specialized;
using System.Xml;

namespace EvneRen.Controls
{
	/// <summary>
	/// ToolButton class is a GUI class that represents the actual button used on ScrollTool.
	/// </summary>
	[TypeConverter(typeof(ScrollToolButtonConverter))]
	public partial class ScrollToolButton : IXmlSerializable
	{
		private RectangleF m_BoundingRect;
		private BackplaneStyle m_normalBackplane;
		private BackplaneStyle m_highlightedBackplane;
		private BackplaneStyle m_selectedBackplane;
		private FillStyle m_fillStyle;
		private bool m_WithinClick;
		private bool m_highlighted;
		private bool m_Visible = true;
		private VisibilityValidator m_visibilityChanging;
		private ClickedEventHandler m_clocked;

		/// <summary>
		/// Create a new instance of ScrollToolButton class.
		/// </summary>
		/// <param name="boundingRect">Specify the bounding rectangle of the button on the chart tool canvas.</param>
		/// <param name="normalBackplane">Indicated the fill style for a button in the normal state.</param>
		/// <param name="highlightedBackplane">Indicated the fill style for a button in the highlighted state.</param>
		/// <param name="selectedBackplane">Indicated the fill style for a button in the pressed state.</param>
		public ScrollToolButton(System.Drawing.RectangleF boundingRect, BackplaneStyle normalBackplane, BackplaneStyle highlightedBackplane, BackplaneStyle selectedBackplane)
		{
			// Both constructors give the fill style a black fore colour.
			m_fillStyle = new FillStyle();
			m_BoundingRect	= boundingRect;
			// The given styles are stored as references, and a null style makes Serialize and
			// Deserialize throw.
			m_normalBackplane	= normalBackplane;
			m_highlightedBackplane	= highlightedBackplane;
			m_selectedBackplane	= selectedBackplane;
			m_fillStyle.ForeColor = System.Drawing.Color.Black;
		}

		/// <summary>
		/// Create a new instance of ScrollToolButton class.
		/// </summary>
		public ScrollToolButton()
		{
			m_fillStyle = new FillStyle();
			m_fillStyle.ForeColor = System.Drawing.Color.Black;
			// Each backplane gets its own instance, so a parameterless button always holds
			// non-null styles that Serialize and Deserialize can call into.
			m_normalBackplane = new BackplaneStyle();
			m_highlightedBackplane = new BackplaneStyle();
			m_selectedBackplane = new BackplaneStyle();
		}

		/// <summary>
		/// Gets the bounding rectangle of ScrollToolButton.
		/// </summary>
		internal System.Drawing.RectangleF GetBounds()
		{
			return this.m_BoundingRect;
		}

		/// <summary>
		/// Sets the bounding rectangle of ScrollToolButton.
		/// </summary>
		internal void SetBounds(System.Drawing.RectangleF value)
		{
			this.m_BoundingRect=value;
		}

		/// <summary>
		/// Indicate the fill style for a button in the normal state.
		/// </summary>
		[Description("Indicated the fill style for a button in the normal state.")]
		public BackplaneStyle NormalBackplane 
		{ 
			get { return this.m_normalBackplane; }
			set { this.m_normalBackplane=value; }
		}

		/// <summary>
		/// Indicate the fill style for a button in the high lightened state.
		/// </summary>
		[Description("Indicated the fill style for a button in the high lightened state.")]
		public BackplaneStyle HighlightedBackplane 
		{ 
			get { return this.m_highlightedBackplane; }
			set { this.m_highlightedBackplane=value; }
		}

		/// <summary>
		/// Indicate the fill style for a button in the pressed state.
		/// </summary>
		[Description("Indicated the fill style for a button in the pressed state.")]
		public BackplaneStyle SelectedBackplane 
		{ 
			get { return this.m_selectedBackplane; }
			set { this.m_selectedBackplane=value; }
		}

		/// <summary>
		/// Gets a value indicating whether the button is in the pressed state.
		/// </summary>
		internal bool GetPressed()
		{
			return this.m_WithinClick;
		}

		/// <summary>
		/// Sets a value indicating whether the button is in the pressed state.
		/// </summary>
		internal void SetPressed(bool value)
		{
			this.m_WithinClick=value;
		}

		/// <summary>
		/// Gets a value indicating whether the button is in the highlighted state.
		/// </summary>
		internal bool GetHighlighted()
		{
			return this.m_highlighted;
		}

		/// <summary>
		/// Sets a value indicating whether the button is in the highlighted state.
		/// </summary>
		internal void SetHighlighted(bool value)
		{
			this.m_highlighted=value;
		}

		/// <summary>
		/// Gets the state of the button.
		/// </summary>
		internal ButtonState GetState()
		{
			return this.state;
		}

		/// <summary>
		/// Sets the state of the button.
		/// </summary>
		internal void SetState(ButtonState value)
		{
			this.state=value;
		}

		/// <summary>
		/// Determines whether the control is visible or hidden.
		/// </summary>
		[DefaultValue(true)]
		[Description("Determines whether the control is visible or hidden.")]
		public bool Visible 
		{
			get 
			{
				return this.m_Visible;
			}
			set
			{
				// Only showing the button is checked by the validator; hiding it is always
				// allowed.
				if (value && m_visibilityChanging != null)
				{
					// A validator that returns false rejects the change and leaves the current
					// visibility as it was.
					if (!this.m_visibilityChanging())
						return;
				}

				this.m_Visible = value;
			}
		}

		/// <summary>
		/// Sets the delegate deciding whether the button may be visible.
		/// </summary>
		internal void SetVisibilityValidator(VisibilityValidator value)
		{
			this.m_visibilityChanging=value;
			// A newly set validator is checked at once, so a button that may not be shown is
			// hidden straight away; a validator that passes does not make the button visible
			// again.
			if (this.m_visibilityChanging != null && !this.m_visibilityChanging())
			{
				this.m_Visible = false;
			}
		}

		public void MouseMove(System.Drawing.PointF point)
		{
			// Highlight is cleared on every move and set again only while the pointer lies inside
			// the bounds with no press in progress, so a pressed button never shows as hovered.
			this.m_highlighted=false;
			if (m_BoundingRect.Contains(point) && !m_WithinClick)
			{
				m_highlighted=true;
			}
		}

		public void MouseDown(System.Drawing.PointF point)
		{
			// A press outside the bounds clears any earlier pressed state.
			m_WithinClick = false;
			if (m_BoundingRect.Contains(point)) 
			{
				m_WithinClick=true;
				// Clicked is raised on the press itself, with no matching release needed.
				this.OnClicked();
			}
		}

		protected void OnClicked()
		{
			if(m_clocked != null )
				m_clocked();

		}
		public event ClickedEventHandler Clicked
		{
			add
			{
				this.m_clocked += value;
			}
			remove
			{
				this.m_clocked -= value;	
			}
		}
#region Serialization Implementation
		/// <summary>
		/// Serializes the visibility and the backplane styles of the button.
		/// </summary>
		public void Serialize(System.Xml.XmlTextWriter tw, System.Collections.IDictionary propsDictionary, bool serializeSelected, System.Globalization.CultureInfo culture)
		{
			// The property list lives in propsDictionary under this type's own key; with
			// serializeSelected it lists properties to write, otherwise properties to skip. A null
			// dictionary or missing list means every property is written.
			StringCollection whitelist = new StringCollection();
			bool proptestSelected = false;
			string prop = ResourceStrings.a("ᒼᓌᓛᓘᓕᓕᒽᓘᓘᓕᒫᓞᓝᓝᓘᓗ");
			if(propsDictionary != null)
				whitelist = (StringCollection) propsDictionary[prop];
			// When the type's own key appears in its skip list, the whole button is left out, so
			// nothing is written at all.
			if(!serializeSelected && whitelist != null && whitelist.Contains(prop))
				return; // never write anything if it is a never-serialized property
			if(serializeSelected && propsDictionary != null && whitelist == null)
				return; // if the whitelist doesn't exist, serializeSelected would yield zero properties, so just return now
			// With the type's own key in the selected list, every member is written and the
			// per-property checks below are bypassed.
			if(serializeSelected && whitelist != null && whitelist.Contains(prop))
				proptestSelected = true; // no use performing the check twice
			prop = ResourceStrings.a("ᒿᓒᓜᓒᓋᓕᓎ");
			// The visibility attribute is written before any child element because XmlTextWriter
			// accepts attributes only while the start tag is still open.
			if(propsDictionary == null || whitelist == null || proptestSelected ||
				(serializeSelected && whitelist.Contains(prop)) ||
				(!serializeSelected && !whitelist.Contains(prop)))
			{
				tw.WriteAttributeString(prop, this.m_Visible.ToString());
			}
			prop = ResourceStrings.a("ᒷᓘᓛᓖᓊᓕᒫᓊᓌᓔᓙᓕᓊᓗᓎ");
			if(propsDictionary == null || whitelist == null || proptestSelected ||
				(serializeSelected && whitelist.Contains(prop)) ||
				(!serializeSelected && !whitelist.Contains(prop)))
			{
				tw.WriteStartElement(prop);
				// The same dictionary and mode are passed down, so each backplane applies its own
				// list beneath this element.
				this.m_normalBackplane.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}
			prop = ResourceStrings.a("ᒱᓒᓐᓑᓕᓒᓐᓑᓝᓎᓍᒫᓊᓌᓔᓙᓕᓊᓗᓎ");
			if(propsDictionary == null || whitelist == null || proptestSelected ||
				(serializeSelected && whitelist.Contains(prop)) ||
				(!serializeSelected && !whitelist.Contains(prop)))
			{
				tw.WriteStartElement(prop);
				this.m_highlightedBackplane.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}
			prop = ResourceStrings.a("ᒼᓎᓕᓎᓌᓝᓎᓍᒫᓊᓌᓔᓙᓕᓊᓗᓎ");
			if(propsDictionary == null || whitelist == null || proptestSelected ||
				(serializeSelected && whitelist.Contains(prop)) ||
				(!serializeSelected && !whitelist.Contains(prop)))
			{
				tw.WriteStartElement(prop);
				this.m_selectedBackplane.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}
		}

		/// <summary>
		/// Deserialize the XML node.
		/// </summary>
		/// <param name="tr">XmlTextReader instance.</param>
		public void Deserialize(System.Xml.XmlTextReader tr, System.Globalization.CultureInfo culture)
		{
			// A missing attribute leaves the current visibility unchanged; Boolean.Parse accepts
			// only "True" or "False" in any letter case and throws on other text.
			if (tr.GetAttribute(ResourceStrings.a("ᒿᓒᓜᓒᓋᓕᓎ")) != null)
				this.m_Visible = Boolean.Parse(tr.GetAttribute(ResourceStrings.a("ᒿᓒᓜᓒᓋᓕᓎ")));
			// A self-closing element has no end tag, so the read loop below would never meet the
			// matching end element.
			if (tr.IsEmptyElement)
				return;

			// The loop stops at the end tag carrying this name, which leaves the reader positioned
			// on this button's own closing element.
			String parentTag = tr.Name;

			do
			{
				tr.Read();
				// Elements with unknown names are stepped past node by node rather than skipped as
				// a whole subtree.
				if (tr.NodeType == XmlNodeType.Element)
				{
					if (tr.Name == ResourceStrings.a("ᒷᓘᓛᓖᓊᓕᒫᓊᓌᓔᓙᓕᓊᓗᓎ"))
					{
						this.m_normalBackplane.Deserialize(tr, culture);
					}
					if (tr.Name == ResourceStrings.a("ᒱᓒᓐᓑᓕᓒᓐᓑᓝᓎᓍᒫᓊᓌᓔᓙᓕᓊᓗᓎ"))
					{
						this.m_highlightedBackplane.Deserialize(tr, culture);
					}
					if (tr.Name == ResourceStrings.a("ᒼᓎᓕᓎᓌᓝᓎᓍᒫᓊᓌᓔᓙᓕᓊᓗᓎ"))
					{
						this.m_selectedBackplane.Deserialize(tr, culture);
					}
				}
			}
			while ((tr.NodeType != XmlNodeType.EndElement || tr.Name != parentTag));
		}
#endregion

		public delegate void ClickedEventHandler();
		internal delegate bool VisibilityValidator();
	}
}
