using System;
using System.Diagnostics;
using System.Windows.Forms;

/// <summary>
/// The part of ErrorReporter the licensing engine calls: whether the notes of a license request
/// go to the trace, and the report shown to a developer when a request found no license.
/// </summary>
internal sealed partial class ErrorReporter
{
	private static bool _traceEnabled;

	/// <summary>
	/// Turns writing reports to the trace on or off for the requests that follow.
	/// </summary>
	public static void SetTraceEnabled(bool enabled)
	{
		_traceEnabled = enabled;
	}

	/// <summary>
	/// Shows a report in a message box over owner (a window, or null), and writes it to the trace
	/// when tracing is on.
	/// </summary>
	public static void ShowReport(string text, object owner)
	{
		if(_traceEnabled) Trace.WriteLine(text);
		using(ErrorReporter reporter = new ErrorReporter(null, text, null, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, DialogKind.General, null))
		{
			reporter.ShowDialog(owner as IWin32Window);
		}
	}
}
