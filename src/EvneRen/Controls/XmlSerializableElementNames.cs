namespace EvneRen.Controls
{
	/// <summary>
	/// Element names of the Three Line Break series XML.
	/// </summary>
	internal static class XmlSerializableElementNames
	{
		/// <summary>
		/// The element of a TLBSeries.
		/// </summary>
		public const string TLBSeries = "TLBSeries";

		/// <summary>
		/// The border style of the blocks.
		/// </summary>
		public const string StripeBorderStyle = "StripeBorderStyle";

		/// <summary>
		/// The fill style of the rising blocks.
		/// </summary>
		public const string UpStripeFillStyle = "UpStripeFillStyle";

		/// <summary>
		/// The fill style of the falling blocks.
		/// </summary>
		public const string DownStripeFillStyle = "DownStripeFillStyle";

		/// <summary>
		/// The border style of the selected block.
		/// </summary>
		public const string SelectedBorderStyle = "SelectedBorderStyle";

		/// <summary>
		/// The fill style of the selected block.
		/// </summary>
		public const string SelectedFillStyle = "SelectedFillStyle";

		/// <summary>
		/// The element the XIndependentSeries base writes.
		/// </summary>
		public const string GenericXSeries = "XYSeries";
	}
}
