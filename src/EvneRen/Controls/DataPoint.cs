/*
 * Holds a point's selection flag, which assembly-internal code reads and sets through a getter and
 * setter pair.
 */
namespace EvneRen.Controls
{
    using System.Collections;
    using System.Globalization;
    using System.Xml;
    using EvneRen.Serialization;

    public class DataPoint : IXmlSerializable
    {
        private bool pointMarked;

        public DataPoint()
        {
        }

        internal bool GetSelected()
        {
            return this.pointMarked;
        }

        internal void SetSelected(bool selected)
        {
            this.pointMarked = selected;
        }

        /// <summary>
        /// Empty, so the selection flag is neither written nor read back as XML.
        /// </summary>
        public virtual void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)
        {
        }

        public virtual void Deserialize(XmlTextReader tr, CultureInfo culture)
        {
        }
    }
}
