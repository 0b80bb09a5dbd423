/*
 * Holds the settings for drawing and labelling an axis tick: its length, line style, label, and
 * the date and numeric format strings. Each new instance starts from shared default style and
 * label objects and clones them, so edits to one instance never reach the defaults or other
 * instances. Every property setter raises PropertyChanged, and changes made inside the nested line
 * style or label are forwarded only when ChartControl.DetectDebugMode() returns true at the time
 * they are attached. Serialize writes the scalar values as attributes and the style and label as
 * child elements, filtered by an optional property list. Deserialize reads them back, starting
 * with the reader on this object's start tag.
 */
#region
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using EvneRen.Serialization;
#endregion

namespace EvneRen.Controls
{
	/// <summary>
	/// The type converter lets property grids and designers edit these settings as a single
	/// expandable value.
	/// </summary>
	[TypeConverterAttribute (typeof(TickSettingsTypeConverter))]
	public class TickSettings : ICloneable, IXmlSerializable
	{
		/// <summary>
		/// Forwards its own changes only in debug mode; see the constructor.
		/// </summary>
		private LineStyle fLineStyle;
		private Label fLabel;
		private double fLength;
		/// <summary>
		/// Kept as given and never checked; only NumericFormat is validated on assignment.
		/// </summary>
		private string fDateFormat;
		private string fNumericFormat;

		#region Public Properties

		/// <summary>
		/// Shared template built once from an init string; instances must clone it rather than hold
		/// it, or an edit on one tick would change every tick's default.
		/// </summary>
		static LineStyle fDefaultLineStyle =new LineStyle("<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item>"+
			"<item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>");
		/// <summary>
		/// Shared label template; its backplane is already invisible in the init string, and the
		/// constructor sets that again on its own copy.
		/// </summary>
		static Label fDefaultLabel =new Label("<InitString><item Name='TextStyle'><subitem Name='FillStyle'><subsubitem Name='BeginColor' Value='Black'></subsubitem><subsubitem Name='EndColor' Value='White'></subsubitem>"+
			"<subsubitem Name='GradientStyle' Value='DiagonalUp'></subsubitem><subsubitem Name='BlendFocus' Value='0'></subsubitem><subsubitem Name='BackColor' Value='Black'></subsubitem>"+
			"<subsubitem Name='ForeColor' Value='Black'></subsubitem><subsubitem Name='HatchStyle' Value='LargeGrid'></subsubitem><subsubitem Name='ImagePosition' Value='Tile'></subsubitem>"+
			"<subsubitem Name='FillType' Value='Color'></subsubitem></subitem><subitem Name='BorderStyle'><subsubitem Name='Color' Value='Black'></subsubitem><subsubitem Name='DashCap' Value='Flat'></subsubitem>"+
			"<subsubitem Name='Width' Value='1'></subsubitem><subsubitem Name='DashStyle' Value='Solid'></subsubitem><subsubitem Name='LineJoin' Value='Bevel'></subsubitem></subitem>"+
			"<subitem Name='Font' Value='Arial; 8pt'></subitem><subitem Name='Orientation' Value='0'></subitem><subitem Name='ShadowStyle'><subsubitem Name='ShadowType' Value='None'></subsubitem>"+
			"<subsubitem Name='Scale' Value='100'></subsubitem><subsubitem Name='Offset' Value='2,2'></subsubitem><subsubitem Name='Color' Value='White'></subsubitem></subitem>"+
			"<subitem Name='DrawBorder' Value='False'></subitem></item><item Name='BackplaneStyle'><subitem Name='Visible' Value='False'></subitem><subitem Name='FillStyle'><subsubitem Name='BeginColor' Value='Black'>"+
			"</subsubitem><subsubitem Name='EndColor' Value='White'></subsubitem><subsubitem Name='GradientStyle' Value='DiagonalUp'></subsubitem><subsubitem Name='BlendFocus' Value='0'></subsubitem>"+
			"<subsubitem Name='BackColor' Value='Black'></subsubitem><subsubitem Name='ForeColor' Value='132,184,242'></subsubitem><subsubitem Name='HatchStyle' Value='LargeGrid'></subsubitem>"+
			"<subsubitem Name='ImagePosition' Value='Tile'></subsubitem><subsubitem Name='FillType' Value='Color'></subsubitem></subitem><subitem Name='ShadowStyle'><subsubitem Name='ShadowType' Value='None'>"+
			"</subsubitem><subsubitem Name='Scale' Value='100'></subsubitem><subsubitem Name='Offset' Value='2,2'></subsubitem><subsubitem Name='Color' Value='White'></subsubitem></subitem>"+
			"<subitem Name='BorderStyle'><subsubitem Name='Color' Value='Black'></subsubitem><subsubitem Name='DashCap' Value='Flat'></subsubitem><subsubitem Name='Width' Value='1'></subsubitem>"+
			"<subsubitem Name='DashStyle' Value='Solid'></subsubitem><subsubitem Name='LineJoin' Value='Bevel'></subsubitem></subitem><subitem Name='LeftTopCorner' Value='None; 10%'></subitem>"+
			"<subitem Name='RightTopCorner' Value='None; 10%'></subitem><subitem Name='LeftBottomCorner' Value='None; 10%'></subitem><subitem Name='RightBottomCorner' Value='None; 10%'></subitem></item>"+
			"<item Name='Orientation' Value='0'></item><item Name='Margins' Value='1;1;1;1'></item><item Name='Visible' Value='true'></item></InitString>");

		/// <summary>
		/// Starting values match the DefaultValue attributes on the properties, so a designer
		/// treats a fresh instance as unchanged.
		/// </summary>
		public TickSettings()
		{
			fLineStyle=(LineStyle)fDefaultLineStyle.Clone();
			fLabel=(Label)fDefaultLabel.Clone();
			fLength=5;
			fDateFormat="d";
			fNumericFormat="F0";
			fLabel.BackplaneStyle.Visible=false;
			// Outside debug mode, edits inside the line style or label raise nothing on this
			// object; only replacing them through the setters does.
			if (ChartControl.DetectDebugMode()==true)
			{
				fLineStyle.PropertyChanged+=new EventHandler(this.OnStyleChanged);
				fLabel.PropertyChanged+=new EventHandler(this.OnLabelChanged);
			}
		}

		[Description("Indicated the length of the tick.")]
		[DefaultValue(5d)]
		public double Length
		{
			get {return fLength;}
			// The event fires on every assignment, even when the value is the same.
			set {fLength=value;OnPropertyChanged();}
		}

		/// <summary>
		/// The init string equals the one used for fDefaultLineStyle, so a property left at its
		/// default compares equal here.
		/// </summary>
		[Description("Indicated the line style of the tick.")]
		[DefaultValue(typeof(DefaultLineStyle),"<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item>"+
			 "<item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>")]
		public LineStyle LineStyle
		{
			get {return fLineStyle;}
			set
			{
				// The old style is detached before it is replaced so that later edits to it no
				// longer raise events here; removing a new delegate works because delegates
				// compare equal by target and method.
				if (fLineStyle!=null && ChartControl.DetectDebugMode()==true)
					fLineStyle.PropertyChanged-=new EventHandler(OnStyleChanged);
				fLineStyle=value;
				OnPropertyChanged();
				if (fLineStyle!=null && ChartControl.DetectDebugMode()==true)
					fLineStyle.PropertyChanged+=new EventHandler(OnStyleChanged);
			}
		}

		/// <summary>
		/// Same init string as fDefaultLabel, so an unchanged label counts as the default.
		/// </summary>
		[DefaultValue(typeof(LabelConverter),"<InitString><item Name='TextStyle'><subitem Name='FillStyle'><subsubitem Name='BeginColor' Value='Black'></subsubitem><subsubitem Name='EndColor' Value='White'></subsubitem>"+
			"<subsubitem Name='GradientStyle' Value='DiagonalUp'></subsubitem><subsubitem Name='BlendFocus' Value='0'></subsubitem><subsubitem Name='BackColor' Value='Black'></subsubitem>"+
			"<subsubitem Name='ForeColor' Value='Black'></subsubitem><subsubitem Name='HatchStyle' Value='LargeGrid'></subsubitem><subsubitem Name='ImagePosition' Value='Tile'></subsubitem>"+
			"<subsubitem Name='FillType' Value='Color'></subsubitem></subitem><subitem Name='BorderStyle'><subsubitem Name='Color' Value='Black'></subsubitem><subsubitem Name='DashCap' Value='Flat'></subsubitem>"+
			"<subsubitem Name='Width' Value='1'></subsubitem><subsubitem Name='DashStyle' Value='Solid'></subsubitem><subsubitem Name='LineJoin' Value='Bevel'></subsubitem></subitem>"+
			"<subitem Name='Font' Value='Arial; 8pt'></subitem><subitem Name='Orientation' Value='0'></subitem><subitem Name='ShadowStyle'><subsubitem Name='ShadowType' Value='None'></subsubitem>"+
			"<subsubitem Name='Scale' Value='100'></subsubitem><subsubitem Name='Offset' Value='2,2'></subsubitem><subsubitem Name='Color' Value='White'></subsubitem></subitem>"+
			"<subitem Name='DrawBorder' Value='False'></subitem></item><item Name='BackplaneStyle'><subitem Name='Visible' Value='False'></subitem><subitem Name='FillStyle'><subsubitem Name='BeginColor' Value='Black'>"+
			"</subsubitem><subsubitem Name='EndColor' Value='White'></subsubitem><subsubitem Name='GradientStyle' Value='DiagonalUp'></subsubitem><subsubitem Name='BlendFocus' Value='0'></subsubitem>"+
			"<subsubitem Name='BackColor' Value='Black'></subsubitem><subsubitem Name='ForeColor' Value='132,184,242'></subsubitem><subsubitem Name='HatchStyle' Value='LargeGrid'></subsubitem>"+
			"<subsubitem Name='ImagePosition' Value='Tile'></subsubitem><subsubitem Name='FillType' Value='Color'></subsubitem></subitem><subitem Name='ShadowStyle'><subsubitem Name='ShadowType' Value='None'>"+
			"</subsubitem><subsubitem Name='Scale' Value='100'></subsubitem><subsubitem Name='Offset' Value='2,2'></subsubitem><subsubitem Name='Color' Value='White'></subsubitem></subitem>"+
			"<subitem Name='BorderStyle'><subsubitem Name='Color' Value='Black'></subsubitem><subsubitem Name='DashCap' Value='Flat'></subsubitem><subsubitem Name='Width' Value='1'></subsubitem>"+
			"<subsubitem Name='DashStyle' Value='Solid'></subsubitem><subsubitem Name='LineJoin' Value='Bevel'></subsubitem></subitem><subitem Name='LeftTopCorner' Value='None; 10%'></subitem>"+
			"<subitem Name='RightTopCorner' Value='None; 10%'></subitem><subitem Name='LeftBottomCorner' Value='None; 10%'></subitem><subitem Name='RightBottomCorner' Value='None; 10%'></subitem></item>"+
			"<item Name='Orientation' Value='0'></item><item Name='Margins' Value='1;1;1;1'></item><item Name='Visible' Value='true'></item></InitString>")]
		[Description("Indicated the label of the tick.")]
		public Label Label
		{
			get {return fLabel;}
			set
			{
				// Same detach, assign, reattach order as the LineStyle setter.
				if (fLabel!=null && ChartControl.DetectDebugMode()==true)
					fLabel.PropertyChanged-=new EventHandler(OnLabelChanged);
				fLabel=value;
				OnPropertyChanged();
				if (fLabel!=null && ChartControl.DetectDebugMode()==true)
					fLabel.PropertyChanged+=new EventHandler(OnLabelChanged);
			}
		}

		[DefaultValue("d")]
		[Description("Indicated the date format of the tick.")]
		public string DateFormat
		{
			get {return fDateFormat;}
			set {fDateFormat=value;OnPropertyChanged();}
		}

		[DefaultValue("F0")]
		[Description("Indicated the numeric format of the tick.")]
		public string NumericFormat
		{
			get {return fNumericFormat;}
			set
			{
				// The format is tried by formatting 0.1 with the composite string "{0:" + value +
				// "}"; for "F2" that is "{0:F2}", giving "0.10", and the value is kept.
				string oldValue=fNumericFormat;
				string testString="{0:"+value+"}";
				try
				{
					double testNumber=0.1;
					string.Format(testString, testNumber);
					fNumericFormat=value;
					OnPropertyChanged();
				}
				catch(Exception ex)
				{
					// When string.Format throws, the old value is put back and listeners are still
					// notified before an ArgumentException wrapping the original error reaches the
					// caller.
					fNumericFormat=oldValue;
					OnPropertyChanged();
					throw new ArgumentException("Failed to test the NumericFormat assigned to the TickSettings.", "NumericFormat", ex);
				}
			}
		}
		#endregion

		public event EventHandler PropertyChanged;
		/// <summary>
		/// Sends this object as sender and no event data; listeners must read the properties to
		/// learn what changed.
		/// </summary>
		private void OnPropertyChanged() {if (this.PropertyChanged!=null) this.PropertyChanged(this,EventArgs.Empty);}
		private void OnStyleChanged(object sender,System.EventArgs e){OnPropertyChanged();}
		private void OnLabelChanged(object sender,System.EventArgs e){OnPropertyChanged();}

		#region ICloneable Members
		/// <summary>
		/// The fields are set directly instead of through the setters, so no PropertyChanged fires
		/// on the copy and subscribers of this object are not copied over.
		/// </summary>
		public object Clone()
		{
			TickSettings def=new TickSettings();
			// Line style and label are deep-copied so the clone can be edited without touching
			// this instance.
			def.fLineStyle=(LineStyle)this.fLineStyle.Clone();
			def.fLabel=(Label)this.fLabel.Clone();
			def.fLength=this.Length;
			def.fDateFormat=this.fDateFormat;
			def.fNumericFormat=this.fNumericFormat;
			return def;
		}
		#endregion

		#region IXmlSerializable Members

		public void Serialize(System.Xml.XmlTextWriter tw,IDictionary propsDictionary, bool serializeSelected,CultureInfo culture)
		{
			// propsDictionary["PropertyList"] holds property names. With serializeSelected false
			// it is an exclusion list, and with true an inclusion list; the same dictionary is
			// passed down to LineStyle and Label.
			StringCollection propsDict=new StringCollection();
			bool all=false;
			if (propsDictionary!=null)
				propsDict=(StringCollection)propsDictionary["PropertyList"];
			// An exclusion list that names "PropertyList" itself suppresses this whole object.
			if (serializeSelected==false && propsDict!=null && propsDict.Contains("PropertyList")) return;
			// In selective mode a dictionary without a list selects nothing, so nothing is
			// written.
			if (serializeSelected==true && propsDictionary!=null && propsDict==null) return;
			// In selective mode a list naming "PropertyList" selects every property.
			if (serializeSelected==true && propsDict!=null && propsDict.Contains("PropertyList")) all=true;

			// Example: serializeSelected true with the list {"Length","Label"} writes the Length
			// attribute and the Label element only; with serializeSelected false the same list
			// writes everything except those two.
			if (propsDictionary==null 
				|| propsDict==null 
				|| all	
				||(serializeSelected==true && propsDict.Contains("Length")==true) 
				||(serializeSelected==false && propsDict.Contains("Length")==false))
				tw.WriteAttributeString("Length",Convert.ToString(Length,culture));

			if (propsDictionary==null 
				|| propsDict==null 
				|| all
				||(serializeSelected==true && propsDict.Contains("DateFormat")==true) 
				||(serializeSelected==false && propsDict.Contains("DateFormat")==false))
				tw.WriteAttributeString("DateFormat",DateFormat);

			if (propsDictionary==null 
				|| propsDict==null 
				|| all
				||(serializeSelected==true && propsDict.Contains("NumericFormat")==true) 
				||(serializeSelected==false && propsDict.Contains("NumericFormat")==false))
				tw.WriteAttributeString("NumericFormat",NumericFormat);

			// The three attributes are written before any child element because once a child
			// element is started the writer can no longer add attributes to this element.
			if (propsDictionary==null 
				|| propsDict==null 
				|| all
				||(serializeSelected==true && propsDict.Contains("LineStyle")==true) 
				||(serializeSelected==false && propsDict.Contains("LineStyle")==false))
			{
				tw.WriteStartElement("LineStyle");
				// The nested style applies the same dictionary and mode to its own property names.
				LineStyle.Serialize(tw,propsDictionary,serializeSelected,culture);
				tw.WriteEndElement();
			}

			if (propsDictionary==null 
				|| propsDict==null 
				|| all
				||(serializeSelected==true && propsDict.Contains("Label")==true) 
				||(serializeSelected==false && propsDict.Contains("Label")==false))
			{
				tw.WriteStartElement("Label");
				Label.Serialize(tw,propsDictionary,serializeSelected,culture);
				tw.WriteEndElement();
			}
		}

		public void Deserialize(System.Xml.XmlTextReader tr,CultureInfo culture)
		{
			// Attributes that are missing leave the current values in place. Length is parsed with
			// the given culture, so it must match the culture used when writing.
			if (tr.GetAttribute("Length")!=null) fLength=Convert.ToDouble(tr.GetAttribute("Length"),culture);
			if (tr.GetAttribute("DateFormat")!=null) fDateFormat=tr.GetAttribute("DateFormat");
			// Assigned directly, so the format test in the NumericFormat setter is skipped and no
			// event is raised.
			if (tr.GetAttribute("NumericFormat")!=null) fNumericFormat=tr.GetAttribute("NumericFormat");

			// A self-closing element has no child elements and no end tag to wait for.
			if (tr.IsEmptyElement) return;
			// The element name is saved so the loop can stop at this element's own end tag.
			string callerNode=tr.Name;
			do
			{
				// Reading first moves past the start tag, so the opening element is not processed
				// twice.
				tr.Read();
				if (tr.NodeType==System.Xml.XmlNodeType.Element && tr.Name=="LineStyle")
					LineStyle.Deserialize(tr,culture);
				if (tr.NodeType==System.Xml.XmlNodeType.Element && tr.Name=="Label")
					Label.Deserialize(tr,culture);
			}
			while (!(tr.NodeType==System.Xml.XmlNodeType.EndElement && tr.Name==callerNode));
		}

		#endregion
	}
}
