// Stand-in for the build's string decoder, which is not part of this repository.
// The code hides its own strings from a reader and calls this class to turn them
// back into text. By the owner's rule nothing is decoded here: each call hands its
// argument back unchanged, so a hidden string stays hidden wherever it is used.

/// <summary>
/// Stand-in: returns the hidden string it is given, unchanged.
/// </summary>
internal static class StringDecoder
{
	/// <summary>
	/// Returns <paramref name="value"/> unchanged.
	/// </summary>
	public static string a(string value)
	{
		return value;
	}

	/// <summary>
	/// Returns <paramref name="value"/> unchanged.
	/// </summary>
	public static string Decode(string value)
	{
		return value;
	}
}
