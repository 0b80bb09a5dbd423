using System;
using System.Xml;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// Walks the child elements of the element a reader is on, as the license XML is read: an
	/// empty element is consumed at once; otherwise each child start element is visited in turn
	/// (the caller reads or skips it), and the first node that is not a start element is consumed
	/// as the element's end.
	/// <code>
	/// if(!XmlChildReader.Enter(reader)) return true;
	/// while(XmlChildReader.MoveToNextChild(reader))
	/// {
	///     if(reader.Name == "Item") { ...; continue; }
	///     reader.Skip();
	/// }
	/// </code>
	/// </summary>
	internal static class XmlChildReader
	{
		/// <summary>
		/// Moves into the current element. Returns false, with the element consumed, when it is
		/// empty.
		/// </summary>
		public static bool Enter(XmlReader reader)
		{
			if(reader.IsEmptyElement)
			{
				reader.Read();
				return false;
			}
			reader.Read();
			return true;
		}

		/// <summary>
		/// Returns true when the reader is on the next child start element. Otherwise the end of
		/// the element is consumed (or the input has ended) and false is returned.
		/// </summary>
		public static bool MoveToNextChild(XmlReader reader)
		{
			if(reader.EOF) return false;
			reader.MoveToContent();
			if(reader.IsStartElement()) return true;
			reader.Read();
			return false;
		}
	}
}
