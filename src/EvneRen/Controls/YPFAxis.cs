/*
 * Lays out tick marks and numeric labels along the y direction for the box levels supplied by the
 * parent, formatting each level with a numeric format string. It also holds a minimum and maximum
 * box value. Setting either through its property raises ScaleChanged, while SetScale and
 * Deserialize change them silently. Serialize and Deserialize keep the two bounds and the format
 * as attributes of one element, with the base axis data nested inside it. Base drawing runs after
 * the labels are placed.
 */
using System;
using System.Drawing;
using System.Xml;
using System.ComponentModel;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Runtime.CompilerServices;
using EvneRen.Common;

namespace EvneRen.Controls {
	
	[TypeConverter(typeof(PFAxisConverter))]
	public class YPFAxis : PFAxis {
	
		/// <summary>
		/// .NET numeric format applied to every label; the NumericFormat setter checks it before
		/// storing it.
		/// </summary>
		private string _numericFormat;
		private double minValue;
		private double maxValue;

		public delegate void ScaleChangedEventHandler(object sender, double minBox, double maxBox);
		/// <summary>
		/// Backing delegate for ScaleChanged; it is null while no handler is attached.
		/// </summary>
		private ScaleChangedEventHandler _scaleChanged;
		
		/// <summary>
		/// These defaults match the DefaultValue attributes below: format F0, range 1 to 10.
		/// </summary>
		public YPFAxis(bool isVertical, bool drawInfoUnderAxis, bool isSecondaryAxis):base(isVertical, drawInfoUnderAxis, isSecondaryAxis) {
			_numericFormat = @"F0";
			minValue = 1;
			maxValue = 10;
			this.axisCap.Size = new Size(8, 5);
		}

		#region Properties
		/// <summary>Set the minimal value of the box on the Y axis. The value is rounded to the value of the box it corresponds to.</summary>
		[Category("Appearance")]
		[DefaultValue(1)]
		[Description("Set the maximal value of the box on the Y axis. The value is rounded to the value of the box it corresponds to.")]
		public double MinValue {
			get {
				return minValue;
			}
			set {
				// Raises ScaleChanged only on an actual change, so assigning the current value
				// fires nothing.
				if(minValue != value ) {
					minValue = value;
					OnScaleChanged(minValue, maxValue);
				}
			}
		}
		
		/// <summary>Set the maximal value of the box on the Y axis. The value is rounded to the value of the box it corresponds to.</summary>
		[Category("Appearance")]
		[DefaultValue(10)]
		[Description("Set the minimal value of the box on the Y axis. The value is rounded to the value of the box it corresponds to.")]
		public double MaxValue {
			get {
				return maxValue;
			}
			set {
				// As with MinValue, the event carries both bounds, including the unchanged
				// minimum.
				if(maxValue != value ) {
					maxValue = value;
					OnScaleChanged(minValue, maxValue);
				}
			}
		}
		
		/// <summary>Indicated the numeric format of the tick.</summary>
		[DefaultValue("F0")]
		[Description("Indicated the numeric format of the tick.")]
		public string NumericFormat {
			get {
				return _numericFormat;
			}
			set {
				// Validates by formatting the sample 0.1 through the composite string {0:value}.
				// With F2 this yields 0.10 or 0,10 depending on the current culture, and the value
				// is kept. If string.Format throws, the old format is restored and an
				// ArgumentException wrapping the error is thrown.
				string old = _numericFormat;
				string format = @"{0:" + value + @"}";
				
				try {
					double sample = 0.1;
					string s = string.Format(format, sample);
					_numericFormat = value;
					OnPropertyChanged();
				} catch(Exception e) {
					_numericFormat = old;
					OnPropertyChanged();
					throw new ArgumentException(Constants.EXCEPTION_NUMERICFORMAT, "NumericFormat", e);
				}

			}
		}
		#endregion

		#region Public Methods


		/// <summary>
		/// Sets both bounds without raising ScaleChanged.
		/// </summary>
		internal void SetScale(double minBox, double maxBox) {
			minValue = minBox;
			maxValue = maxBox;
		}
		
		#endregion

		#region Protected Methods

		/// <summary>
		/// Handlers receive the stored minValue and maxValue fields; the min and max arguments are
		/// not read.
		/// </summary>
		protected virtual void OnScaleChanged(double min, double max) {
			if(this._scaleChanged != null) {
				this._scaleChanged(this, minValue, maxValue);
			}
		}

		public override void Draw(EvneRen.Common.PaintManager paintManager) {
			// With no box levels nothing is labeled, but base drawing still runs.
			if(this.parent.GetBoxLevels() != null) {
				if(this.parent.GetBoxLevels().Length > 0) {
					double[] data = this.parent.GetBoxLevels();
					// Level i's tick sits incrementY*i pixels above location.Y, so location marks
					// the bottom end of the axis.
					float bottomBorder = this.location.Y;
					double incrementY = this.parent.GetPixelsPerBox();
					int y = 0;

					int seconaryLabelX = 0;
					int tickX = this.location.X;
					int secondaryTickX = 0;

					// A secondary axis puts ticks to the right of location.X and labels 3 pixels
					// right of it. A primary axis puts ticks to the left and right-aligns labels 3
					// pixels left; that label x is set per level below because it depends on text
					// width.
					if(this.isSecondaryAxis) {
						seconaryLabelX = this.location.X + 3;
						secondaryTickX = tickX + this.tickLength;
					} else {
						secondaryTickX = tickX - this.tickLength;
					}
										
					for(int i=0; i<data.Length; i++) {
						
						// One label object is reused: its text, measured size and location are
						// reset for each level before it draws.
						this.label.Text = this.GetTextValue(data[i]);

						SizeF textSize = this.label.MeasureSize(paintManager);

						y = (int) Math.Round(bottomBorder - (incrementY * i));

						paintManager.DrawLine(new PointF(tickX, y), new PointF(secondaryTickX, y), this.tickLineStyle, null);
						// Moves the label up half a box and centers it on that point, so it sits
						// midway in the box above the tick. Example: tick y 260, incrementY 20,
						// text height 12 gives 260 - 10 - 6 = 244.
						y = (int) Math.Round(y - incrementY/2.0 - textSize.Height/2.0F);

						if(!this.isSecondaryAxis) {
							// Example: location.X 50 and text width 30 put the label at x 17,
							// ending 3 pixels before the axis.
							seconaryLabelX = (int) Math.Round(this.location.X - 3 - textSize.Width);
						}

						this.label.Location = new PointF(seconaryLabelX, y);
						this.label.Draw(paintManager);
					}
				}
			}
			
			base.Draw(paintManager);
		}


		private string GetTextValue(double value) {
			// Uses the same composite form as the NumericFormat check, under the current culture;
			// a format loaded by Deserialize skips that check.
			string format = @"{0:" + this._numericFormat + @"}";
			return string.Format(format, value);
		}
		#endregion
			
		#region Serialization
		/// <summary>
		/// Uses the same include/exclude filter as other serializable objects, keyed by
		/// NODE_PF_YAXIS. A null dictionary writes everything. When selecting, a missing collection
		/// writes nothing and listing the node writes every attribute. When excluding, listing the
		/// node drops the element. Bounds are written with the given culture.
		/// </summary>
		public override void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture) {
			string nodeName = Constants.NODE_PF_YAXIS;

			StringCollection serializedProperties = null;
			bool serializeSelectedNode = false;
			
			if(propsDictionary != null) {
				serializedProperties = (StringCollection) propsDictionary[nodeName];
			}

			if(!serializeSelected && serializedProperties != null) {
				if(serializedProperties.Contains(nodeName)) {
					return;
				}
			}

			if(serializeSelected && propsDictionary != null) {
				if(serializedProperties == null) {
					return;
				} else if(serializedProperties.Contains(nodeName)) {
					serializeSelectedNode = true;
				}
			}
			
			tw.WriteStartElement(nodeName);

			string attributeName = Constants.ATTRIBUTE_MINVALUE;
			if(propsDictionary == null
				|| serializedProperties == null
				|| serializeSelectedNode
				|| (serializeSelected && serializedProperties.Contains(attributeName))
				|| (!serializeSelected && !serializedProperties.Contains(attributeName))) {
				tw.WriteAttributeString(attributeName, Convert.ToString(this.minValue, culture));
			}
			
			attributeName = Constants.ATTRIBUTE_MAXVALUE;
			if(propsDictionary == null
				|| serializedProperties == null
				|| serializeSelectedNode
				|| (serializeSelected && serializedProperties.Contains(attributeName))
				|| (!serializeSelected && !serializedProperties.Contains(attributeName))) {
				tw.WriteAttributeString(attributeName, Convert.ToString(this.maxValue, culture));
			}

			attributeName = Constants.ATTRIBUTE_NUMERIC_FORMAT;
			if(propsDictionary == null
				|| serializedProperties == null
				|| serializeSelectedNode
				|| (serializeSelected && serializedProperties.Contains(attributeName))
				|| (!serializeSelected && !serializedProperties.Contains(attributeName))) {
				tw.WriteAttributeString(attributeName, this._numericFormat);
			}
			
			// Base properties are written inside this element, before its end tag, with the same
			// filter arguments.
			base.Serialize(tw, propsDictionary, serializeSelected, culture);
			
			tw.WriteEndElement();
		}
		
		/// <summary>
		/// Assigns fields directly, so no ScaleChanged event fires and the format is not validated.
		/// Bounds are parsed with the supplied culture; text written under a culture with another
		/// decimal separator may fail or be misread.
		/// </summary>
		public override void Deserialize(XmlTextReader tr, CultureInfo culture) {

			string attributeName = Constants.ATTRIBUTE_MINVALUE;
			string attributeValue = tr.GetAttribute(attributeName);
			if(attributeValue != null) {
				this.minValue = double.Parse(attributeValue, culture);
			}
			
			attributeName = Constants.ATTRIBUTE_MAXVALUE;
			attributeValue = tr.GetAttribute(attributeName);
			if(attributeValue != null) {
				this.maxValue = double.Parse(attributeValue, culture);
			}

			attributeName= Constants.ATTRIBUTE_NUMERIC_FORMAT;
			attributeValue = tr.GetAttribute(attributeName);
			if(attributeValue != null) {
				this._numericFormat = attributeValue;
			}
			
			// A self-closing element has no end tag for the loop below to stop on.
			if(tr.IsEmptyElement) {
				return;
			}
			
			do {
				tr.Read();
				// Only non-empty child elements named NODE_PF_PLOTAREA reach base.Deserialize;
				// everything else is skipped until this element's end tag.
				if((tr.NodeType == XmlNodeType.Element) && !tr.IsEmptyElement) {
					if(tr.Name == Constants.NODE_PF_PLOTAREA) {
						base.Deserialize(tr, culture);
					}
				}		
			}while((tr.NodeType != XmlNodeType.EndElement) 
				|| (tr.Name != Constants.NODE_PF_YAXIS));
		}
		#endregion

		#region Public Events
		public event ScaleChangedEventHandler ScaleChanged {
			// Synchronized accessors lock on this instance while a handler is added or removed.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this._scaleChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this._scaleChanged -= value;
			}
		}
		#endregion
	}
}
