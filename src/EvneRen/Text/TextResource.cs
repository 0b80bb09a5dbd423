namespace EvneRen.Text
{
	/// <summary>
	/// The texts the chart shows in the designer, looked up by key.
	/// </summary>
	internal static class TextResource
	{
		/// <summary>
		/// Returns the text for the key; a key without text is returned as it is.
		/// </summary>
		public static string Get(string key)
		{
			if (key == "Space")
			{
				return " ";
			}
			return key;
		}
	}
}
