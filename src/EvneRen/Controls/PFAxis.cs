namespace EvneRen.Controls {
	using System;
	using System.Collections;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Drawing;
	using System.Globalization;
	using System.Xml;

	using EvneRen.Common;
	using EvneRen.Serialization;

	/// <summary>
	/// The base of the axes of a Point &amp; Figure chart area (<see cref="XPFAxis"></see> and
	/// <see cref="YPFAxis"></see>).
	/// </summary>
	/// <remarks>
	/// The axis keeps its place and length from the chart area's bounds and margins and draws its
	/// line and cap. The derived axes draw their ticks and labels along the area's columns and
	/// box levels, which they read from the parent <see cref="PFChartArea"></see>.
	/// </remarks>
	public abstract class PFAxis : IXmlSerializable {
		// data fields

		private	static	LineStyle	defaultLineStyle = new LineStyle ("<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>");

		/// <summary>
		/// The chart area the axis belongs to.
		/// </summary>
		protected	PFChartArea	parent;
		/// <summary>
		/// The origin of the axis line in pixels: its left end, or its lower end for a vertical axis.
		/// </summary>
		protected	Point		location;
		/// <summary>
		/// The length of the axis line in pixels.
		/// </summary>
		protected	int			length;
		/// <summary>
		/// The length of a tick in pixels.
		/// </summary>
		protected	int			tickLength;
		/// <summary>
		/// The line style of the ticks.
		/// </summary>
		protected	LineStyle	tickLineStyle;
		/// <summary>
		/// The label used to draw the tick texts.
		/// </summary>
		protected	Label		label;
		/// <summary>
		/// The cap drawn at the end of the axis line.
		/// </summary>
		protected	AxisCap		axisCap;
		/// <summary>
		/// Whether the axis is secondary (right or top) or primary.
		/// </summary>
		protected	bool		isSecondaryAxis;

		private	bool		isVertical;			// whether the axis is vertical or horizontal
		private	bool		drawInfoUnderAxis;	// whether ticks are drawn under the axis or above it
		private	bool		visible;
		private	LineStyle	lineStyle;			// the style of the axis line

		/// <summary>
		/// A constructor.
		/// </summary>
		/// <param name="isVertical">
		/// <b>true</b> - if the created axis should be vertical, <b>false</b> - otherwise
		/// </param>
		/// <param name="drawInfoUnderAxis">
		/// <b>true</b> - if ticks and tick labels should be placed beneath the axis, <b>false</b> - otherwise
		/// </param>
		/// <param name="isSecondaryAxis">
		/// <b>true</b> - if the created axis should be secondary, <b>false</b> - otherwise
		/// </param>
		public PFAxis (bool isVertical, bool drawInfoUnderAxis, bool isSecondaryAxis) {
			this.isVertical = isVertical;
			this.drawInfoUnderAxis = drawInfoUnderAxis;
			this.isSecondaryAxis = isSecondaryAxis;

			lineStyle = (LineStyle) defaultLineStyle.Clone();
			tickLineStyle = (LineStyle) defaultLineStyle.Clone();
			axisCap = new AxisCap();
			label = new Label();
			label.BackplaneStyle.Visible = false;
			tickLength = 5;

			// attach event handlers to property changed events; the label is left out, because
			// the derived axes set its text and place on every Draw
			if (ChartControl.DetectDebugMode()) {
				lineStyle.PropertyChanged += new EventHandler (OnChildPropertyChanged);
				tickLineStyle.PropertyChanged += new EventHandler (OnChildPropertyChanged);
				axisCap.PropertyChanged += new EventHandler (OnChildPropertyChanged);
			}
		}

		#region Properties

		/// <summary>
		/// A property specifying whether the axis is visible or hidden.
		/// </summary>
		/// <remarks>
		/// A hidden axis is replaced by the chart area's inner border line.
		/// </remarks>
		[DefaultValue (false), Description ("Determines whether the axis is visible or hidden.")]
		public bool Visible {
			get {
				return visible;
			}
			set {
				visible = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The origin of the axis line in pixels.
		/// </summary>
		[Browsable (false)]
		public Point Location {
			get {
				return location;
			}
		}

		/// <summary>
		/// The length of the axis line in pixels, for the vertical axes too.
		/// </summary>
		[Browsable (false)]
		public int Width {
			get {
				return length;
			}
		}

		/// <summary>
		/// Indicates whether the axis is vertical.
		/// </summary>
		internal bool IsVertical {
			get {
				return isVertical;
			}
		}

		/// <summary>
		/// Indicates whether ticks are drawn under the axis or above it.
		/// </summary>
		internal bool DrawInfoUnderAxis {
			get {
				return drawInfoUnderAxis;
			}
		}

		/// <summary>
		/// Indicates whether the axis is primary or secondary.
		/// </summary>
		internal bool IsSecondaryAxis {
			get {
				return isSecondaryAxis;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Attaches the axis to its chart area, whose box levels and columns it draws.
		/// </summary>
		internal void SetParent (PFChartArea parent) {
			this.parent = parent;
		}

		/// <summary>
		/// Draws the axis line and its cap. The derived axes draw their ticks and labels first.
		/// </summary>
		/// <param name="paintManager">
		/// <see cref="PaintManager"></see> object to which the axis should be drawn.
		/// </param>
		public virtual void Draw (PaintManager paintManager) {
			if (!visible) return;
			// Screen Y grows downward, so a vertical axis runs upward from its location.
			Point maxEndPoint;
			if (isVertical)
				maxEndPoint = new Point (location.X, location.Y - length);
			else
				maxEndPoint = new Point (location.X + length, location.Y);
			paintManager.DrawLine (location, maxEndPoint, lineStyle, null);
			axisCap.Draw (paintManager, maxEndPoint, isVertical);
		}

		///<summary>
		/// Use this method to update the axis when its chart area is resized.
		///</summary>
		/// <param name="bounds">Bounds of the chart area to which the axis is attached.</param>
		/// <param name="axisMargins">Space between the area's bounds and the axes.</param>
		public void Update (Rectangle bounds, Margins axisMargins) {
			// Both primary axes start at the lower-left corner of the inner rectangle; a secondary
			// vertical axis starts at the lower right, a secondary horizontal one at the upper left.
			if (!isSecondaryAxis) {
				location = new Point (bounds.X + axisMargins.LeftMargin, bounds.Bottom - axisMargins.BottomMargin);
			} else {
				if (isVertical) location = new Point (bounds.Right - axisMargins.RightMargin, bounds.Bottom - axisMargins.BottomMargin);
				else location = new Point (bounds.Left + axisMargins.LeftMargin, bounds.Top + axisMargins.TopMargin);
			}

			if (!isVertical)
				length = bounds.Width - (axisMargins.LeftMargin + axisMargins.RightMargin);
			else
				length = bounds.Height - (axisMargins.BottomMargin + axisMargins.TopMargin);
		}

		/// <summary>
		/// Raises the <see cref="PropertyChanged"></see> event.
		/// </summary>
		protected void OnPropertyChanged() {
			if (PropertyChanged != null) PropertyChanged (this, EventArgs.Empty);
		}

		// called when a child object attached to the axis changes its state
		private	void OnChildPropertyChanged (object sender, EventArgs args) {
			OnPropertyChanged();
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Writes a PFAxis element holding the visibility and the styles of the axis line, the
		/// ticks, the cap and the tick label. The derived axes write it inside their own element.
		/// </summary>
		/// <param name="tw">XML writer, into which the axis will be serialized.</param>
		/// <param name="propsDictionary">A dictionary of serialized properties/objects.</param>
		/// <param name="serializeSelected"><b>true</b> - serialize selected objects/properties, <b>false</b> - exclude selected objects/properties.</param>
		/// <param name="culture">Object that represents culture specific attributes.</param>
		public virtual void Serialize (XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture) {
			StringCollection	serializableItems = null;
			bool				parentSelected = false;
			string	curName = Constants.NODE_PF_PLOTAREA;
			if (propsDictionary != null) serializableItems = (StringCollection) propsDictionary[curName];
			// serialize unselected objects, but this is in the list ==> exit
			if (!serializeSelected && serializableItems != null && serializableItems.Contains (curName)) return;
			// if serialize selected objects, and dictionary is given, but the name is not present, return
			if (serializeSelected && propsDictionary != null && serializableItems == null) return;
			// if parent is selected, ignore disabled states
			if (serializeSelected && serializableItems != null && serializableItems.Contains (curName)) parentSelected = true;

			tw.WriteStartElement (curName);

			curName = "Visible";
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) 
				tw.WriteAttributeString (curName, visible.ToString());

			curName = "TickLength";
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) 
				tw.WriteAttributeString (curName, Convert.ToString (tickLength, culture));

			curName = "LineStyle";
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) {
				tw.WriteStartElement (curName);
				lineStyle.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			curName = "TickLineStyle";
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) {
				tw.WriteStartElement (curName);
				tickLineStyle.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			curName = "AxisCap";
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) {
				tw.WriteStartElement (curName);
				axisCap.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			curName = "Label";
			if (propsDictionary == null || serializableItems == null || parentSelected ||
				(serializeSelected && serializableItems.Contains (curName)
				|| !serializeSelected && !serializableItems.Contains (curName))) {
				tw.WriteStartElement (curName);
				label.Serialize (tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			tw.WriteEndElement();
		}

		/// <summary>
		/// Reads the PFAxis element written by <see cref="Serialize"></see>; the reader stands on
		/// its start tag and is left on its end tag. Missing items keep their current values.
		/// </summary>
		/// <param name="tr">XML reader positioned on the PFAxis element.</param>
		/// <param name="culture">The culture the numbers were written with.</param>
		public virtual void Deserialize (XmlTextReader tr, CultureInfo culture) {
			string sa = tr.GetAttribute ("Visible");
			if (sa != null)
				visible = bool.Parse (sa);
			sa = tr.GetAttribute ("TickLength");
			if (sa != null)
				tickLength = int.Parse (sa, culture);

			if (tr.IsEmptyElement) 
				return;

			// The loop stops at the end tag of the axis element; each child reads into the object
			// the axis already holds, so its event hooks stay in place.
			while (true) {
				tr.Read();
				if (tr.NodeType == XmlNodeType.Element) {
					if (tr.Name == "LineStyle") 
						lineStyle.Deserialize (tr, culture);
					else if (tr.Name == "TickLineStyle") 
						tickLineStyle.Deserialize (tr, culture);
					else if (tr.Name == "AxisCap") 
						axisCap.Deserialize (tr, culture);
					else if (tr.Name == "Label") 
						label.Deserialize (tr, culture);
				}
				if (tr.NodeType == XmlNodeType.EndElement && tr.Name == Constants.NODE_PF_PLOTAREA) 
					break;
			}
		}

		#endregion

		/// <summary>
		/// Event, raised when a property of the axis or of one of its child objects changes.
		/// </summary>
		public	event	EventHandler	PropertyChanged;
	}
}
