namespace EvneRen.Controls
{
	/// <summary>
	/// Attribute names of the Three Line Break series XML.
	/// </summary>
	internal static class XmlSerializableAttributeNames
	{
		/// <summary>
		/// The attribute holding the series' type name, from which the chart area recreates it.
		/// </summary>
		public const string SerializableClass = "type";
	}
}
