// Stand-in for the build's resource-string decoder, which is not part of this repository.
// Like StringDecoder, it hands each hidden string back unchanged; nothing is decoded.

/// <summary>
/// Stand-in: returns the hidden string it is given, unchanged.
/// </summary>
internal static class ResourceStrings
{
	/// <summary>
	/// Returns <paramref name="value"/> unchanged.
	/// </summary>
	public static string a(string value)
	{
		return value;
	}
}
