using System.Collections;
using System.Globalization;
using System.Xml;

namespace EvneRen.Serialization
{
	/// <summary>
	/// The chart's own XML persistence contract. propsDictionary maps a class key to a
	/// StringCollection of property names: with serializeSelected the names are the ones to write
	/// (the key itself listed means all), without it they are the ones to leave out (the key itself
	/// listed means none); a null dictionary writes everything. Deserialize is called with the
	/// reader on the element, reads its attributes first, then its child elements up to the
	/// matching end tag.
	/// </summary>
	public interface IXmlSerializable
	{
		/// <summary>
		/// Writes the object's properties into the writer's current element.
		/// </summary>
		void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture);

		/// <summary>
		/// Reads the object's properties from the reader's current element.
		/// </summary>
		void Deserialize(XmlTextReader tr, CultureInfo culture);
	}
}
