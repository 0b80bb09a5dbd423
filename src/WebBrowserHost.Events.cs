using System;

/// <summary>
/// The document event and command options of the embedded browser.
/// </summary>
internal sealed partial class WebBrowserHost
{
	private DocumentEventHandler ave;
	private SecureLockHandler avj;

	/// <summary>
	/// Runs a browser command with the given option, e.g. SetCommandOption's command 6 (print)
	/// with 1 (ask the user) or 2 (don't ask).
	/// </summary>
	public void SetProperty(int command, int option)
	{
		ExecCommand((BrowserUrl)command, (BrowserFlags)option);
	}

	/// <summary>
	/// The top document has loaded: loading is over and the document listeners are told its
	/// address. Frames report their own completion with another pDisp, which is not the top
	/// document.
	/// </summary>
	void IWebBrowserEvents.DocumentComplete(object pDisp, ref object URL)
	{
		if (pDisp != null && !ReferenceEquals(pDisp, ocx))
			return;
		documentLoading = false;
		if (ave != null)
			ave(this, URL as string);
	}
}
