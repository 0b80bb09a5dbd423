namespace EvneRen.ChartControl.Properties
{
	/// <summary>
	/// The strings ColorCodec writes and reads colours with. ColorToString formats "#RRGGBB" and
	/// "#RRGGBBAA" (alpha as the last pair); ParseColor takes the pairs after the one-character
	/// HEX prefix, so writer and reader agree.
	/// </summary>
	internal sealed class Resources
	{
		private Resources()
		{
		}

		/// <summary>Format of an opaque colour: red, green and blue as two hex digits each.</summary>
		internal static string GraphicsManager_3Result
		{
			get { return "#{0:X2}{1:X2}{2:X2}"; }
		}

		/// <summary>Format of a colour with alpha: red, green, blue, then alpha.</summary>
		internal static string GraphicsManager_4Result
		{
			get { return "#{0:X2}{1:X2}{2:X2}{3:X2}"; }
		}

		/// <summary>The prefix that marks a hex colour.</summary>
		internal static string GraphicsManager_HEX
		{
			get { return "#"; }
		}
	}
}
