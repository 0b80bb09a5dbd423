namespace EvneRen.Controls
{
	/// <summary>
	/// Names and messages shared by the Point &amp; Figure axes.
	/// </summary>
	internal static class Constants
	{
		/// <summary>
		/// Message of the exception thrown when a tick format cannot format a number.
		/// </summary>
		public const string EXCEPTION_NUMERICFORMAT = "The numeric format is not valid.";

		/// <summary>
		/// Element name of a Y axis; it is the name PFChartArea looks for inside its axis wrappers.
		/// </summary>
		public static readonly string NODE_PF_YAXIS = StringDecoder.Decode ("ᓂᒹᒯᒪᓡᓒᓜ");

		/// <summary>
		/// Element name of the base axis settings written by PFAxis inside each axis element.
		/// </summary>
		public const string NODE_PF_PLOTAREA = "PFAxis";

		/// <summary>
		/// Attribute holding the lowest box value of a Y axis.
		/// </summary>
		public const string ATTRIBUTE_MINVALUE = "MinValue";

		/// <summary>
		/// Attribute holding the highest box value of a Y axis.
		/// </summary>
		public const string ATTRIBUTE_MAXVALUE = "MaxValue";

		/// <summary>
		/// Attribute holding the tick format of a Y axis.
		/// </summary>
		public const string ATTRIBUTE_NUMERIC_FORMAT = "NumericFormat";
	}
}
