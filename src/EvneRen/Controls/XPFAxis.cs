using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Globalization;
using System.Collections.Specialized;

namespace EvneRen.Controls
{
    /// <summary>
    /// Axis for the horizontal date scale; draws a tick and a date label per TimedPosition and adds
    /// a DateFormat attribute to the base axis XML.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(PFAxisConverter))]
    public  class XPFAxis : PFAxis
    {
        /// <summary>
        /// Tick positions set by the owning chart; may be null, in which case Draw only draws the
        /// base axis.
        /// </summary>
        private TimedPosition[] para;
        string  dateFormat  = "yyy";

        public XPFAxis(bool isVertical, bool drawInfoUnderAxis, bool isSecondaryAxis) :
            base(isVertical, drawInfoUnderAxis, isSecondaryAxis)
        {
        }

        /// <summary>
        /// Returns the stored array itself, so changes by the caller show up on the next Draw.
        /// </summary>
        internal   TimedPosition[] GetTicks()
        {
            return para;
        }

        internal   void SetTicks(TimedPosition[]  pl)
        {
            para = pl;
        }


        [System.ComponentModel.Description("Indicated the date format of the tick.")]
        [System.ComponentModel.DefaultValue("yyy")]
        public string DateFormat
        {
            set
            {
                dateFormat = value;
                // Raised after the field is set so listeners see the new format.
                OnPropertyChanged();
            }
            get
            {
                return dateFormat;
            }
        }

        public override void Draw(EvneRen.Common.PaintManager paintManager)
        {
            if (parent == null)
                return;
            float x0 = this.location.X;
            // Pixel width of one column; a tick position in columns is multiplied by it.
            double edge = parent.GetPixelsPerBox();
            int y0 = this.location.Y;
            int XPos = 0;
            if (para != null)
            {
                for (int i = 0; i < para.Length; i++)
                {

                    // The label object is shared, so its text and location are reset for every
                    // tick before it is drawn.
                    label.Text = para[i].Timestamp.ToString(dateFormat);
                    SizeF  labelTextSize = label.MeasureSize(paintManager);

                    // Column index plus the chart's first column offset, scaled to pixels, minus
                    // half a column so the tick sits at the column centre. With x0 = 10, edge = 8,
                    // position 3 and offset 0: round(10 + 24) - 4 = 30.
                    XPos = (int)(Math.Round(x0 + edge*(para[i].Position + parent.FirstColumnOffset)) - edge/2);
                    // Ticks on or beyond either end of the axis are skipped, so labels never draw
                    // outside the axis span.
                    if (XPos > this.location.X && XPos < this.location.X + this.length)
                    {
                        paintManager.DrawLine(new PointF(XPos, y0), new PointF(XPos, y0 + this.tickLength), this.tickLineStyle, null);// draw a ruler line seg
                        // The label is centred on the tick and placed 2 pixels under its lower
                        // end.
                        label.SetLocation(new PointF(XPos - labelTextSize.Width / 2, y0 + this.tickLength + 2)); // draw a guid text
                        label.Draw(paintManager);
                    }
                }
            
            
            }

            // Drawn last, so the base axis paints over the ticks.
            base.Draw(paintManager);
        }

        #region Serialization
        /// <summary>
        /// Writes an XPFAxis element holding DateFormat and, nested inside, whatever the base class
        /// writes; the dictionary and serializeSelected decide which properties are written.
        /// </summary>
        public override void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected,CultureInfo culture)
        {
            string elementName = "XPFAxis";
            StringCollection propsCol = null;
            bool serializeAll = false;

            if (propsDictionary != null)
            {
                // Get the StringCollection of the given object
                // --> properties of the current object
                propsCol = (StringCollection)propsDictionary[elementName];
            }

            // if the props are not explizit serialized and the collection does
            // contain the name of the element --> no need to serialize the element
            if (serializeSelected == false && propsCol != null && propsCol.Contains(elementName) == true)
                return;

            // if only selectec props should be serialized and the collection
            // is null --> no need to write an empty element
            if (serializeSelected == true && propsDictionary != null && propsCol == null)
                return;

            // if the element name is contained the serialize all properties of that object
            if (serializeSelected == true && propsCol != null && propsCol.Contains(elementName) == true)
                serializeAll = true;

            tw.WriteStartElement(elementName);  // my object

            string propertyName = "DateFormat";
            // A null dictionary or no entry for this element means write everything; otherwise the
            // list either selects properties or excludes them, depending on serializeSelected.
            if (propsDictionary == null || propsCol == null || serializeAll == true // serialize ALL
                || (serializeSelected == true && propsCol.Contains(propertyName)    // serialize SELECTED
                || serializeSelected == false && !propsCol.Contains(propertyName))) // serialize NOT SELECTED
                tw.WriteAttributeString(propertyName, this.dateFormat);

            // Serialize the base class properties --> let the base class decide which to serialize and which not
            base.Serialize(tw, propsDictionary, serializeSelected, culture);

            // end axis
            tw.WriteEndElement();

        }

        /// <summary>
        /// Expects the reader on the XPFAxis start element; it returns with the reader on the
        /// matching end element, or still on the start element if that element is empty.
        /// </summary>
        public override void Deserialize(XmlTextReader tr,CultureInfo culture)
        {
            // read my properties
            string propertyName = "DateFormat";
            string dtFormat = tr.GetAttribute(propertyName);
            // A missing attribute keeps the current format.
            if (dtFormat != null)
                this.dateFormat = dtFormat;

            // read the base class properties
            if (tr.IsEmptyElement == true) // our element is empty, there are no childs -> we can return
                return;

            // Reads forward until the closing XPFAxis tag and passes only a non-empty PFAxis child
            // to the base class; any other node is skipped.
            do
            {
                 tr.Read();


                 if (tr.NodeType == XmlNodeType.Element && tr.IsEmptyElement == false
                     && tr.Name == "PFAxis")
                     base.Deserialize(tr,culture);

             } while (! (tr.NodeType == XmlNodeType.EndElement && tr.Name == "XPFAxis"));

        }
        #endregion

    }// End class XPFaxis

}// End namespace
