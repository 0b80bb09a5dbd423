/*
 * Holds the settings of one legend entry and writes them to or reads them from XML. The settings
 * are a data string, an entry mode, a fill style and marker for its icon, and an optional
 * separator line. Serialize emits a LegendEntry element with the scalar values as attributes and
 * the three style objects as child elements, each written by that object's own Serialize.
 * Deserialize reverses this: it reads the attributes first, then child elements until the closing
 * LegendEntry tag. An extra object reference can be attached through the user-data methods and is
 * not serialized.
 */
namespace EvneRen.Controls {
	using System;
	using System.ComponentModel;
	using System.Runtime.CompilerServices;
	using System.Xml;
	
	[TypeConverter(typeof(LegendEntryConverter))]
	public class LegendEntry : System.Object, EvneRen.Serialization.IXmlSerializable {
		
		#region Privates Members
		private string _data;
		private bool _drawSeparatorLine;
		private FillStyle _iconFillStyle;
		private Marker _marker;
		private LegendEntryMode _mode;
		private LineStyle _separatorLineStyle;
		/// <summary>
		/// Arbitrary object stored by SetUserData and returned by GetUserData; Serialize does not
		/// write it.
		/// </summary>
		private object _parent;
		#endregion

		#region Constructor
		/// <summary>
		/// Creates the three style objects up front because Serialize and Deserialize call into
		/// each of them without checking for null.
		/// </summary>
		public LegendEntry() {
			this._data = "";
			this._iconFillStyle = new FillStyle();
			this._marker = new Marker();
			this._separatorLineStyle = new LineStyle();
		}
		#endregion
	
		#region Properties
		internal object GetUserData() {
			return this._parent;
		}
		internal void SetUserData(object value) {
			this._parent = value;
		}
		public string Data {
			get {
				return this._data;
			}
			set {
				this._data = value;
			}
		}
		public bool DrawSeparatorLine {
			get {
				return this._drawSeparatorLine;
			}
			set {
				this._drawSeparatorLine = value;
			}
		}
		public FillStyle IconFillStyle {
			get  {
				return this._iconFillStyle;
			}
			set {
				this._iconFillStyle = value;
			}
		}
		public Marker Marker {
			get {
				return this._marker;
			}
			set {
				this._marker = value;
			}
		}
		public LegendEntryMode EntryMode {
			get  {
				return this._mode;
			}
			set {
				this._mode = value;
			}
		}
		public LineStyle SeparatorLineStyle {
			get {
				return this._separatorLineStyle;
			}
			set {
				this._separatorLineStyle = value;
			}
		}
		#endregion

		#region Serialization		
		/// <summary>
		/// propsDictionary maps a node name to a StringCollection of property names. With
		/// serializeSelected false the collection lists what to leave out, and listing
		/// "LegendEntry" drops the whole element. With serializeSelected true it lists what to
		/// write: a missing collection writes nothing, and listing "LegendEntry" writes every
		/// property. A null dictionary, or a missing collection when not selecting, writes
		/// everything. Example: selecting with {"data"} produces only &lt;LegendEntry
		/// data="..."/&gt;.
		/// </summary>
		public void Serialize(XmlTextWriter tw, System.Collections.IDictionary propsDictionary, bool serializeSelected, System.Globalization.CultureInfo culture) {
			
			System.Collections.Specialized.StringCollection serializedProperties = null;
			bool serializeSelectedNode = false;

			if(propsDictionary != null) {
				serializedProperties = (System.Collections.Specialized.StringCollection) propsDictionary["LegendEntry"];
			}
			
			if(!serializeSelected && serializedProperties != null) {
				if(serializedProperties.Contains("LegendEntry")) {
					return;
				}
			}
			if(serializeSelected && propsDictionary != null) {
				if(serializedProperties == null) {
					return;
				} else if(serializedProperties.Contains("LegendEntry")) {
					serializeSelectedNode = true;
				}
			}
			
			tw.WriteStartElement("LegendEntry");

			string attributeName = "data";
			// Every property below repeats this test: write when the whole node is selected, when
			// there is no filter, or when the name's presence in the collection matches the mode.
			if(serializeSelectedNode || propsDictionary == null || serializedProperties == null || (serializeSelected && serializedProperties.Contains(attributeName)) || (!serializeSelected && !serializedProperties.Contains(attributeName)))
				tw.WriteAttributeString(attributeName, this._data);

			attributeName = "drawSeparatorLine";
			if(serializeSelectedNode || propsDictionary == null || serializedProperties == null || (serializeSelected && serializedProperties.Contains(attributeName)) || (!serializeSelected && !serializedProperties.Contains(attributeName)))
				tw.WriteAttributeString(attributeName, this._drawSeparatorLine.ToString());
			
			attributeName = "entryMode";
			if(serializeSelectedNode || propsDictionary == null || serializedProperties == null || (serializeSelected && serializedProperties.Contains(attributeName)) || (!serializeSelected && !serializedProperties.Contains(attributeName))) {
				// Writes the enum member name, which Enum.Parse in Deserialize turns back into the
				// value.
				tw.WriteAttributeString(attributeName, this._mode.ToString());
			}

			attributeName = "IconFillStyle";
			if(serializeSelectedNode || propsDictionary == null || serializedProperties == null || (serializeSelected && serializedProperties.Contains(attributeName)) || (!serializeSelected && !serializedProperties.Contains(attributeName))) {
				// Each style object is wrapped in an element of its own name, which Deserialize
				// matches to route the content; the same dictionary and mode are passed down.
				tw.WriteStartElement(attributeName);
					this._iconFillStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			attributeName = "Marker";
			if(serializeSelectedNode || propsDictionary == null || serializedProperties == null || (serializeSelected && serializedProperties.Contains(attributeName)) || (!serializeSelected && !serializedProperties.Contains(attributeName))) {
				tw.WriteStartElement(attributeName);
				this._marker.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			attributeName = "SeparatorLineStyle";
			if(serializeSelectedNode || propsDictionary == null || serializedProperties == null || (serializeSelected && serializedProperties.Contains(attributeName)) || (!serializeSelected && !serializedProperties.Contains(attributeName))) {
				tw.WriteStartElement(attributeName);
					this._separatorLineStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}
			
			tw.WriteEndElement();
		}
		
		/// <summary>
		/// Expects the reader on the LegendEntry start element, because GetAttribute reads from the
		/// current element. Missing attributes keep the current values; an unknown entryMode or
		/// non-boolean drawSeparatorLine throws from Enum.Parse or bool.Parse.
		/// </summary>
		public void Deserialize(XmlTextReader tr, System.Globalization.CultureInfo culture) {
			
			if(tr.GetAttribute("entryMode") != null) {
				this._mode = (LegendEntryMode) Enum.Parse(typeof(LegendEntryMode), tr.GetAttribute("entryMode"));
			}
			
			if(tr.GetAttribute("data") != null) {
				this._data = tr.GetAttribute("data");
			}
			
			if(tr.GetAttribute("drawSeparatorLine") != null) {
				this._drawSeparatorLine = bool.Parse(tr.GetAttribute("drawSeparatorLine"));
			}
			
			// A self-closing <LegendEntry .../> has no end tag, so the loop below, which stops
			// only on that tag, would read past the element.
			if(tr.IsEmptyElement) {
				return;
			}
			
			// Hands each recognized child element to its style object and skips any other node,
			// ending on the LegendEntry end tag.
			do {
				tr.Read();
				if(tr.NodeType == XmlNodeType.Element) {
					if(tr.Name =="IconFillStyle") {
						this._iconFillStyle.Deserialize(tr, culture);
					}
						if(tr.Name =="Marker") {
							this._marker.Deserialize(tr, culture);
						}
						if(tr.Name =="SeparatorLineStyle") {
							this._separatorLineStyle.Deserialize(tr, culture);
						}
				}
			}while(tr.NodeType != XmlNodeType.EndElement || tr.Name != "LegendEntry");
		}
		#endregion
	}
}
