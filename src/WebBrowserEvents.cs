using System;
using System.Runtime.InteropServices;

/// <summary>
/// The events of the ActiveX web browser (its DWebBrowserEvents2 dispatch interface), received
/// by WebBrowserHost through a connection point. Only the events the host handles are declared;
/// the browser finds each method by its dispatch id.
/// </summary>
[ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
internal interface IWebBrowserEvents
{
	/// <summary>The status bar text changed.</summary>
	[DispId(102)]
	void StatusTextChange([In, MarshalAs(UnmanagedType.BStr)] string Text);

	/// <summary>The download progress changed.</summary>
	[DispId(108)]
	void ProgressChange([In] int Progress, [In] int ProgressMax);

	/// <summary>A download started.</summary>
	[DispId(106)]
	void DownloadBegin();

	/// <summary>A download finished, failed or was stopped.</summary>
	[DispId(104)]
	void DownloadComplete();

	/// <summary>The document title changed.</summary>
	[DispId(113)]
	void TitleChange([In, MarshalAs(UnmanagedType.BStr)] string Text);

	/// <summary>A property set with PutProperty changed.</summary>
	[DispId(112)]
	void PropertyChange([In, MarshalAs(UnmanagedType.BStr)] string szProperty);

	/// <summary>Before a navigation; setting Cancel stops it.</summary>
	[DispId(250)]
	void BeforeNavigate2([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL, [In] ref object Flags,
		[In] ref object TargetFrameName, [In] ref object PostData, [In] ref object Headers, [In, Out] ref bool Cancel);

	/// <summary>A document (or frame) finished loading.</summary>
	[DispId(259)]
	void DocumentComplete([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL);

	/// <summary>The encryption level of the page changed.</summary>
	[DispId(269)]
	void SetSecureLockIcon([In] int SecureLockIcon);
}

/// <summary>
/// Commands for WebBrowserHost.ExecCommand (the browser's OLECMDID values; only print is
/// named).
/// </summary>
internal enum BrowserUrl
{
	/// <summary>Print.</summary>
	Print = 6
}

/// <summary>
/// How WebBrowserHost.ExecCommand runs a command (the browser's OLECMDEXECOPT values).
/// </summary>
internal enum BrowserFlags
{
	/// <summary>Ask the user.</summary>
	PromptUser = 1,
	/// <summary>Do not ask the user.</summary>
	DontPromptUser = 2
}

/// <summary>
/// Raised by WebBrowserHost when a document has finished loading.
/// </summary>
internal delegate void DocumentEventHandler(object sender, string url);

/// <summary>
/// Raised by WebBrowserHost when the page's encryption level changes.
/// </summary>
internal delegate void SecureLockHandler(object sender, int secureLockIcon);
