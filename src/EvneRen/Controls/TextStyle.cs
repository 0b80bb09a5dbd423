/*
 * Holds the settings for drawing a piece of text: fill, border line, font, orientation, shadow and
 * a flag for whether the border is drawn. Setting any of them raises PropertyChanged. Every
 * instance starts from clones of shared static defaults, and the internal string constructor then
 * lays an init string over them through LoadFromXml. When ChartControl.DetectDebugMode returns
 * true, changes inside the nested fill, line and shadow styles are passed on as this object's own
 * PropertyChanged. Serialize writes simple values as attributes of the caller's open element and
 * nested styles as child elements, and Deserialize reads that same layout back.
 */
namespace EvneRen.Controls
{
	#region Using Directives

	using System;
	using System.Xml;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Globalization;
	using System.ComponentModel;
	using Serialization;

	#endregion
	// ========================================================================
	/// <summary>
	/// Specifies the style used to draw a text.
	/// </summary>
	// ========================================================================
	[TypeConverter(typeof(TextStyleConverter))]
	public class TextStyle: ICloneable, IXmlSerializable
	{

		// --------------------------------------------------------------------
		#region Member variables
		static FillStyle defaultFillStyle = new FillStyle("<InitString><item Name='BeginColor' Value='Black'/><item Name='EndColor' Value='White'/><item Name='GradientStyle' Value='DiagonalUp'/><item Name='BlendFocus' Value='0'/><item Name='BackColor' Value='Black'/><item Name='ForeColor' Value='White'/><item Name='HatchStyle' Value='LargeGrid'/><item Name='ImagePosition' Value='Tile'/><item Name='FillType' Value='Color'/></InitString>");

		/// <summary>
		/// The static defaults are shared by every instance, so the constructors clone each one;
		/// writing to these objects directly would change the starting style of every TextStyle
		/// created afterwards.
		/// </summary>
		static LineStyle defaultLineStyle = new LineStyle("<InitString><item Name='Color' Value='Black'/><item Name='DashCap' Value='Flat'/><item Name='Width' Value='1'/><item Name='DashStyle' Value='Solid'/><item Name='LineJoin' Value='Bevel'/></InitString>");

		/// <summary>
		/// Parsed once through TextValueConverters; each instance gets its own Font clone of it.
		/// </summary>
		static System.Drawing.Font defaultFont = TextValueConverters.ConvertToFont("Arial; 8pt");

		static ShadowStyle defaultShadowStyle = new ShadowStyle("<InitString><item Name='ShadowType' Value='None'/><item Name='Scale' Value='100'/><item Name='Offset' Value='2,2'/><item Name='Color' Value='White'/></InitString>");
		private FillStyle fillStyle;
		private LineStyle lineStyle;
		private System.Drawing.Font font;
		/// <summary>
		/// Starts at 0; it is set through Orientation, which raises PropertyChanged, or through
		/// ApplyOrientation, which does not.
		/// </summary>
		private int orientation;
		private ShadowStyle shadowStyle;
		/// <summary>
		/// Backs DrawBorder and is written to and read from XML under that name; it is false unless
		/// set.
		/// </summary>
		private bool drawLine;
		#endregion
		#region  Class Constructors and Destructor

		// --------------------------------------------------------------------
		/// <summary>
		/// Initialize a new instance of <see cref="TextStyle"/> class.
		/// </summary>
		public TextStyle()
		{
			// Cloning means that editing this instance's nested styles or font never changes the
			// shared defaults.
			this.fillStyle = (FillStyle) defaultFillStyle.Clone(); 
			this.lineStyle = (LineStyle) defaultLineStyle.Clone(); 
			this.font = (Font) defaultFont.Clone(); 
			this.shadowStyle = (ShadowStyle) defaultShadowStyle.Clone();
			// Nested styles pass on their changes only when DetectDebugMode returns true;
			// otherwise an edit inside a nested style raises no event on this object.
			if (ChartControl.DetectDebugMode())
			{
				this.fillStyle.PropertyChanged += new System.EventHandler(this.fillStyleChanged);
				this.lineStyle.PropertyChanged += new System.EventHandler(this.lineStyleChanged);
				this.shadowStyle.PropertyChanged += new System.EventHandler(this.shadowStyleChanged);
			}
		}

		// --------------------------------------------------------------------
		/// <summary>
		/// Initialize a new instance of <see cref="TextStyle"/> class.
		/// </summary>
		/// <param name="initString">A init <see langword="string"/> object.</param>
		internal TextStyle(string initString)
		{
			this.fillStyle = (FillStyle) defaultFillStyle.Clone(); 
			this.lineStyle = (LineStyle) defaultLineStyle.Clone(); 
			this.font = (Font) defaultFont.Clone(); 
			this.shadowStyle = (ShadowStyle) defaultShadowStyle.Clone();
			// This runs before the handlers are attached because LoadFromXml may swap in new fill,
			// line or shadow objects; hooking first would leave the handlers on the discarded
			// default clones.
			this.LoadFromXml(initString);
			if (ChartControl.DetectDebugMode())
			{
				this.fillStyle.PropertyChanged += new System.EventHandler(this.fillStyleChanged);
				this.lineStyle.PropertyChanged += new System.EventHandler(this.lineStyleChanged);
				this.shadowStyle.PropertyChanged += new System.EventHandler(this.shadowStyleChanged);
			}
		}

		#endregion
		#region Properties

		// --------------------------------------------------------------------
		/// <summary>
		/// Indicated the fill style of the text.
		/// </summary>
		/// <value>A <see cref="FillStyle"/> object.</value>
		[Description("Indicated the fill style of the text."),DefaultValue(typeof(DefaultFillStyle),"<InitString><item Name='BeginColor' Value='Black'></item><item Name='EndColor' Value='White'></item><item Name='GradientStyle' Value='DiagonalUp'></item><item Name='BlendFocus' Value='0'></item><item Name='BackColor' Value='Black'></item><item Name='ForeColor' Value='White'></item><item Name='HatchStyle' Value='LargeGrid'></item><item Name='ImagePosition' Value='Tile'></item><item Name='FillType' Value='Color'></item></InitString>")]
		public FillStyle FillStyle
		{
			get
			{
				return this.fillStyle;
			}
			set
			{
				// The old style is unhooked first so that later edits to it, if it is still used
				// elsewhere, no longer raise this object's event; the null check covers a previous
				// null value.
				if (ChartControl.DetectDebugMode() && this.fillStyle!=null)
				{
					this.fillStyle.PropertyChanged-=new System.EventHandler(this.fillStyleChanged);
				}
				// Null is accepted and stored, and hooking is then skipped.
				this.fillStyle = value;
				if (ChartControl.DetectDebugMode() && this.fillStyle!=null)
				{
					this.fillStyle.PropertyChanged+=new System.EventHandler(this.fillStyleChanged);
				}
				// Raised on every assignment, even when the same object is set again.
				OnPropertyChanged();
			}
		}

		// --------------------------------------------------------------------
		/// <summary>
		/// Indicated the border style of the text.
		/// </summary>
		/// <value>A <see cref="LineStyle"/> object.</value>
		[Description("Indicated the border style of the text."),DefaultValue(typeof(DefaultLineStyle),"<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>")]
		public LineStyle BorderStyle
		{
			get
			{
				return this.lineStyle;
			}
			set
			{
				// Same unhook, swap and hook sequence as FillStyle, tied to lineStyleChanged.
				if (ChartControl.DetectDebugMode() && this.lineStyle!=null)
				{
					this.lineStyle.PropertyChanged-=new System.EventHandler(this.lineStyleChanged);
				}
				this.lineStyle = value;
				if (ChartControl.DetectDebugMode() && this.lineStyle!=null)
				{
					this.lineStyle.PropertyChanged+=new System.EventHandler(this.lineStyleChanged);
				}
				OnPropertyChanged();
			}
		}

		// --------------------------------------------------------------------
		/// <summary>
		/// Indicated the font of the text.
		/// </summary>
		/// <value>A <see langword="Font"/> object.</value>
		[Description("Indicated the font of the text."),DefaultValue(typeof(System.Drawing.Font), "Arial; 8pt")]
		public System.Drawing.Font Font
		{
			get
			{
				return this.font;
			}
			set
			{
				// Stored as given, not cloned, so the caller and this style share the same Font
				// object.
				this.font = value;
				OnPropertyChanged();
			}
		}

		// --------------------------------------------------------------------
		/// <summary>
		/// Indicated the orientation of the text.
		/// </summary>
		/// <value>A <see langword="int"/> object.</value>
		[Description("Indicated the orientation of the text."),DefaultValue(0),Browsable(false)]
		public int Orientation
		{
			get
			{
				return this.orientation;
			}
			set
			{
				// Any int is accepted; no range check or normalisation is done here.
				this.orientation =  value ;
				OnPropertyChanged();
			}
		}

		// --------------------------------------------------------------------
		/// <summary>
		/// Indicated the shadow style of the text.
		/// </summary>
		/// <value>A <see cref="ShadowStyle"/> object.</value>
		[Description("Indicated the shadow style of the text."),DefaultValue(typeof(ShadowStyleConverter),"<InitString><item Name='ShadowType' Value='None'></item><item Name='Scale' Value='100'></item><item Name='Offset' Value='2,2'></item><item Name='Color' Value='White'></item></InitString>")]
		public ShadowStyle ShadowStyle
		{
			get
			{
				return this.shadowStyle;
			}
			set
			{
				// Same unhook, swap and hook sequence as FillStyle, tied to shadowStyleChanged.
				if (ChartControl.DetectDebugMode() && this.shadowStyle!=null)
				{
					this.shadowStyle.PropertyChanged-=new System.EventHandler(this.shadowStyleChanged);
				}
				this.shadowStyle = value;
				if (ChartControl.DetectDebugMode() && this.shadowStyle!=null)
				{
					this.shadowStyle.PropertyChanged+=new System.EventHandler(this.shadowStyleChanged);
				}
				OnPropertyChanged();
			}
		}		
				
		// --------------------------------------------------------------------
		/// <summary>
		/// Determines whether the border of the text is visible or hidden.
		/// </summary>
		/// <value>A <see cref="bool"/> object.</value>
		[Description("Determines whether the border of the text is visible or hidden."),DefaultValue(false)]
		public bool DrawBorder
		{
			get
			{
				return this.drawLine;
			}
			set
			{
				this.drawLine = value;	
				OnPropertyChanged();
			}
		}
		#endregion
		#region Methods

		// --------------------------------------------------------------------
		/// <summary>
		/// Compares two <see cref="TextStyle"/>.
		/// </summary>
		/// <param name="obj">The <see cref="Object"/> to compare with the current <see cref="TextStyle"/>.</param>
		/// <returns><see langword="true"/> If the specified <see cref="Object"/> is a <see cref="TextStyle"/> and is equivalent to the this one.</returns>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			TextStyle ts=obj as TextStyle;
			if(ts == null)
				return(false);
			// Nested styles and the font are compared with their own Equals; orientation and the
			// border flag are compared by value.
			return fillStyle.Equals(ts.fillStyle)&& lineStyle.Equals(ts.lineStyle)&& font.Equals(ts.font)&& orientation==ts.orientation&& shadowStyle.Equals(ts.shadowStyle)&& this.drawLine==ts.drawLine;			
		}
		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		// --------------------------------------------------------------------
		/// <summary>
		/// Sets the init <see langword="string"/> of the current <see cref="TextStyle"/> object.
		/// </summary>
		/// <param name="initstring">A <see langword="string"/> object which specifies the init string.</param>
		internal void LoadFromXml(string initstring)
		{
			XmlDocument xd= new XmlDocument();
			// With no resolver, the parser fetches no external DTDs or entities while loading the
			// string.
			xd.XmlResolver = null;
			xd.LoadXml(initstring);
			// Created once and reused for any Font item in the loop.
			FontConverter fc=new FontConverter();
			// Walks the children of the document's first node, the root element such as
			// InitString; each child is an item whose Name attribute chooses the property to set.
			for(XmlNode xn=xd.FirstChild.FirstChild;xn!=null;xn=xn.NextSibling)
			{
				XmlAttributeCollection xac =xn.Attributes;
				XmlAttribute xanme=xac["Name"];
				XmlAttribute xavalue=xac["Value"];	
				// Unknown names are ignored, so an init string may set any subset of the
				// properties; a later item with the same name overwrites an earlier one.
				if(xanme.Value=="FillStyle")
				{
					// A nested style gets the item element's own outer XML as its init string, so
					// its settings are written as child items inside this item.
					fillStyle= new FillStyle(xn.OuterXml);
				}
				else
					if (xanme.Value=="LineStyle")
				{
					lineStyle=new LineStyle(xn.OuterXml);
				}
				else
					if (xanme.Value=="Font")
				{
					// ConvertFrom without a culture argument parses with the current culture,
					// turning a value such as "Arial; 8pt" into a Font.
					font=(System.Drawing.Font)fc.ConvertFrom(xavalue.Value.ToString ());
				}
				else
					if (xanme.Value=="Orientation")
				{
					// Parsed with the current culture, so a value of "90" gives 90.
					orientation =Convert.ToInt32(xavalue.Value.ToString ());
				}
				else if (xanme.Value=="ShadowStyle")
				{
					shadowStyle=new ShadowStyle(xn.OuterXml);
				}
				else if (xanme.Value=="DrawBorder")
				{
					// Convert.ToBoolean accepts "True" or "False" in any letter case.
					drawLine=Convert.ToBoolean(xavalue.Value.ToString ());
				}
			}
		}

		// --------------------------------------------------------------------
		/// <summary>
		/// Sets the orientation of the current <see cref="TextStyle"/> object.
		/// </summary>
		/// <param name="v">A <see langword="int"/> object which specifies the orientation.</param>
		internal void ApplyOrientation(int v)
		{
			// The field is set directly, so unlike the Orientation setter no PropertyChanged is
			// raised.
			this.orientation =  v;
		}
		#endregion
		#region Event Handlers
		private void OnPropertyChanged()
		{
			// The event field is null while nothing has subscribed.
			if (this.PropertyChanged!=null) 
			{
				this.PropertyChanged(this,EventArgs.Empty);
			}
		}

		// --------------------------------------------------------------------
		private void fillStyleChanged(object sender,EventArgs e)
		{
			// Passes a nested style's change on as a change to this whole TextStyle; these
			// handlers are attached only when DetectDebugMode returned true.
			OnPropertyChanged();
		}

		// --------------------------------------------------------------------
		private void lineStyleChanged(object sender,EventArgs e)
		{
			OnPropertyChanged();
		}

		// --------------------------------------------------------------------
		private void shadowStyleChanged(object sender,EventArgs e)
		{
			OnPropertyChanged();
		}
		#endregion
		#region ICloneable Members

		// --------------------------------------------------------------------
		/// <summary>
		/// Creating a copy of the current TextStyle object.
		/// </summary>
		/// <returns>A <see langword="object"/> that is a copy this instance.</returns>
		public object Clone()
		{
			// Starts from a fresh default instance, then the setters replace its default nested
			// objects with clones of this one's, so the copy shares no nested style or font with
			// the original; PropertyChanged subscribers are not copied.
			TextStyle ts = new TextStyle();
			ts.BorderStyle=(LineStyle)this.lineStyle.Clone();
			ts.DrawBorder=this.drawLine;
			ts.FillStyle=(FillStyle)this.fillStyle.Clone();
			ts.Font=(System.Drawing.Font)this.font.Clone();
			ts.Orientation=this.orientation;
			ts.ShadowStyle=(ShadowStyle)this.shadowStyle.Clone();
			return ts;
		}
		#endregion

		#region events

		// --------------------------------------------------------------------
		/// <summary>
		/// Raises when a value changed on the current <see cref="TextStyle"/> object.
		/// </summary>
		public event System.EventHandler PropertyChanged;
		#endregion

		#region IXmlSerializable Members
		public void Serialize(XmlTextWriter tw, IDictionary propsDictionary,bool serializeSelected, CultureInfo culture)
		{
			// The dictionary holds a StringCollection of property names under the key "TextStyle";
			// that list, together with serializeSelected, decides what is written.
			StringCollection stringCollectionName=new StringCollection();
			bool boolselectall=false;
			if (propsDictionary!=null)
			{
				stringCollectionName=(StringCollection) propsDictionary["TextStyle"];
			}	
			// Exclude mode: when the list names TextStyle itself, the whole object is left out.
			if (serializeSelected==false && stringCollectionName!=null && stringCollectionName.Contains("TextStyle"))
			{
				return;
			}
			// Include mode with a dictionary but no TextStyle entry writes nothing.
			if (serializeSelected==true && (propsDictionary!=null && stringCollectionName==null)) 
			{
				return ;
			}
			// Include mode that names TextStyle itself selects every property below.
			if (serializeSelected==true && (stringCollectionName!=null && stringCollectionName.Contains("TextStyle"))) 
			{
				boolselectall=true;
			};
			System.Drawing.FontConverter converter=new System.Drawing.FontConverter();
			// A property is written when there is no dictionary or list, when all properties are
			// selected, when include mode lists it, or when exclude mode does not. For example,
			// with serializeSelected false and a list holding only Font, DrawBorder, Orientation
			// and the three nested styles are written, but Font is not.
			if (propsDictionary == null || stringCollectionName == null || boolselectall || (serializeSelected && stringCollectionName.Contains("DrawBorder") || (!serializeSelected && !stringCollectionName.Contains("DrawBorder")))) 
			{
				// Attributes come before any child element, because the writer must put attributes
				// on the open element before it writes content.
				tw.WriteAttributeString("DrawBorder",this.drawLine.ToString());
			}
			if (propsDictionary == null || stringCollectionName == null || boolselectall || (serializeSelected && stringCollectionName.Contains("Font") || (!serializeSelected && !stringCollectionName.Contains("Font")))) 
			{
				// Written with the given culture so that Deserialize, given the same culture, can
				// parse the string back.
				tw.WriteAttributeString("Font",converter.ConvertTo(null,culture,this.font,typeof(string)) as string);
			}
			if (propsDictionary == null || stringCollectionName == null || boolselectall || (serializeSelected && stringCollectionName.Contains("Orientation") || (!serializeSelected && !stringCollectionName.Contains("Orientation")))) 
			{
				tw.WriteAttributeString("Orientation",Convert.ToString(this.orientation,culture));
			}
			if (propsDictionary == null || stringCollectionName == null || boolselectall || (serializeSelected && stringCollectionName.Contains("FillStyle") || (!serializeSelected && !stringCollectionName.Contains("FillStyle")))) 
			{
				tw.WriteStartElement("FillStyle");
				// The same dictionary and mode are passed down, so each nested style filters its
				// own properties under its own key.
				this.fillStyle.Serialize(tw,propsDictionary,serializeSelected,culture);
				tw.WriteEndElement();
			}
			if (propsDictionary == null || stringCollectionName == null || boolselectall || (serializeSelected && stringCollectionName.Contains("LineStyle") || (!serializeSelected && !stringCollectionName.Contains("LineStyle")))) 
			{
				tw.WriteStartElement("LineStyle");
				this.lineStyle.Serialize(tw,propsDictionary,serializeSelected,culture);
				tw.WriteEndElement();
			}
			if (propsDictionary == null || stringCollectionName == null || boolselectall || (serializeSelected && stringCollectionName.Contains("ShadowStyle") || (!serializeSelected && !stringCollectionName.Contains("ShadowStyle")))) 
			{
				tw.WriteStartElement("ShadowStyle");
				this.shadowStyle.Serialize(tw,propsDictionary,serializeSelected,culture);
				tw.WriteEndElement();
			}
		}

		public void Deserialize(XmlTextReader tr,CultureInfo culture)
		{
			FontConverter converter=new FontConverter();
			// Attributes are read first, while the reader is still on this object's element; the
			// Read calls below move the reader away from it.
			if (tr.GetAttribute("DrawBorder")!=null)
			{
				drawLine=bool.Parse(tr.GetAttribute("DrawBorder"));
			}
			if (tr.GetAttribute("Orientation")!=null)
			{
				// Parsed with the given culture, matching how Serialize writes it.
				orientation=int.Parse(tr.GetAttribute("Orientation"),culture);
			}
			if (tr.GetAttribute("Font")!=null)
			{
				this.font=(System.Drawing.Font)converter.ConvertFrom(null,culture,tr.GetAttribute("Font"));
			}

			// A self-closing element has no children and no end tag, so the loop below would never
			// reach its stopping point.
			if (tr.IsEmptyElement)
			{
				return;
			}
			// The element name is kept so the loop stops at this element's matching end tag.
			string strelement=tr.Name;
			do
			{
				tr.Read();
				if(tr.NodeType==XmlNodeType.Element&&tr.Name=="FillStyle")
				{
					// Nested styles are filled in place rather than replaced, so any handlers
					// attached to them stay attached.
					fillStyle.Deserialize(tr,culture);
				}
				if(tr.NodeType==XmlNodeType.Element&&tr.Name=="LineStyle")
				{
					lineStyle.Deserialize(tr,culture);
				}
				if(tr.NodeType==XmlNodeType.Element&&tr.Name=="ShadowStyle")
				{
					shadowStyle.Deserialize(tr,culture);
				}
			}while(!(tr.NodeType==XmlNodeType.EndElement && tr.Name ==strelement));
		}
		#endregion
	}
}
