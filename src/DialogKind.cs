/// <summary>
/// The kind of message or error dialog a panel shows.
/// </summary>
internal enum DialogKind
{
	/// <summary>A plain message or error.</summary>
	General = 0
}
