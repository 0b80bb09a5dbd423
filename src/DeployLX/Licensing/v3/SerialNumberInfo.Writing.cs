using System;
using System.Globalization;
using System.Text;
using System.Xml;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// The part of SerialNumberInfo that writes it back as the element LoadFromXml reads, and its
	/// summary.
	/// </summary>
	internal sealed partial class SerialNumberInfo
	{
		/// <summary>
		/// The number of the algorithm serial numbers are made with; read from the file.
		/// </summary>
		private int _algorithm;

		/// <summary>
		/// Writes the SerialNumberInfo element with the attributes LoadFromXml reads; the step,
		/// seed range and algorithm only when they differ from what LoadFromXml assumes.
		/// </summary>
		internal void WriteToXml(XmlWriter writer, LicenseSigner signing)
		{
			writer.WriteStartElement("SerialNumberInfo");
			if(_serialNumber != null) writer.WriteAttributeString("Serial", _serialNumber);
			if(_serialExternal) writer.WriteAttributeString("SerialExternal", "True");
			if(_prefix != null) writer.WriteAttributeString("Prefix", _prefix);
			if(_characterSet != null) writer.WriteAttributeString("CharacterSet", _characterSet);
			for(int index = 0; index < _flagNames.Count; index++)
				writer.WriteAttributeString("Flag" + index.ToString(CultureInfo.InvariantCulture), _flagNames[index]);
			if(_step != 1) writer.WriteAttributeString("Step", _step.ToString(CultureInfo.InvariantCulture));
			if(_minSeed != 0) writer.WriteAttributeString("Min", _minSeed.ToString(CultureInfo.InvariantCulture));
			if(_maxSeed != MaximumPossibleSeed) writer.WriteAttributeString("Max", _maxSeed.ToString(CultureInfo.InvariantCulture));
			if(_algorithm != 0) writer.WriteAttributeString("Algorithm", _algorithm.ToString(CultureInfo.InvariantCulture));
			writer.WriteEndElement();
		}

		/// <summary>
		/// One line telling the serial number format: the prefix, the seed range and step, and
		/// the flag names.
		/// </summary>
		public string GetSummary()
		{
			StringBuilder sb = new StringBuilder();
			if(_prefix != null)
			{
				sb.Append(_prefix);
				sb.Append(' ');
			}
			sb.AppendFormat(CultureInfo.CurrentCulture, "{0}-{1}", _minSeed, _maxSeed);
			if(_step != 1) sb.AppendFormat(CultureInfo.CurrentCulture, " step {0}", _step);
			if(_flagNames.Count > 0)
			{
				sb.Append(" (");
				for(int index = 0; index < _flagNames.Count; index++)
				{
					if(index > 0) sb.Append(", ");
					sb.Append(_flagNames[index]);
				}
				sb.Append(')');
			}
			return sb.ToString();
		}

		/// <summary>
		/// The character set (GetCharacterSet), under the name the extension panel uses.
		/// </summary>
		public string t()
		{
			return GetCharacterSet();
		}

		/// <summary>
		/// The prefix (GetPrefix), under the name the extension panel uses.
		/// </summary>
		public string f()
		{
			return GetPrefix();
		}
	}
}
