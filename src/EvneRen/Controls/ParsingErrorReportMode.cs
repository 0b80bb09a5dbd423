namespace EvneRen.Controls
{
	/// <summary>
	/// How errors met while parsing bound data are reported.
	/// </summary>
	public enum ParsingErrorReportMode
	{
		ShowMessageBox,
		ThrowException
	}
}
