using System;
using System.Reflection;

/// <summary>
/// The document event and command options of the embedded browser.
/// </summary>
internal sealed partial class WebBrowserHost
{
	private DocumentEventHandler ave;
	private SecureLockHandler avj;

	/// <summary>
	/// Sets the browser's Offline mode, the property SetCommandOption names (its OFFLINE, 6):
	/// state 2 turns it on and 1 off.
	/// </summary>
	public void SetProperty(int property, int state)
	{
		ocxType.InvokeMember("Offline", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, ocx, new object[] { state == 2 });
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
