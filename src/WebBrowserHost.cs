/*
 * Hosts the web browser ActiveX control inside Windows Forms and drives it through late-bound
 * reflection calls on the object obtained in AttachInterfaces, so every browser call depends on
 * ocx and ocxType being set first. Navigations requested before then are held in pendingUrl and
 * replayed once CreateSink has connected this object as the event sink. From then on, browser
 * events are forwarded to the registered handler delegates. A static registry maps keys to
 * ProtocolBase objects. RegisterObject registers each object's scheme with the URL moniker session
 * through one shared ProtocolFactory, which creates a ProtocolHandler per request; that handler
 * finds the matching object and streams its resource data back to the browser.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

[AxHost.Clsid("{8856f961-340a-11d0-a96b-00c04fd705a2}")]
internal sealed partial class WebBrowserHost : AxHost, IWebBrowserEvents
{
	#region [ Private attributes ]
	/// <summary>
	/// The browser object returned by GetOcx and its runtime type. ocxType stays null until
	/// AttachInterfaces runs, and other methods test it to tell whether the control is attached.
	/// </summary>
	object ocx;
	Type ocxType;
	/// <summary>
	/// Holds the address asked for before the control was attached. Navigate overwrites it on each
	/// early call, so only the latest survives, and CreateSink replays and then clears it.
	/// </summary>
	string pendingUrl;
	/// <summary>
	/// Connection to the browser's event source, made in CreateSink and disconnected in DetachSink.
	/// </summary>
	AxHost.ConnectionPointCookie cookie;
	bool navigationLocked;
	/// <summary>
	/// Set in BeforeNavigate2 when the top-level document starts to load, and read by
	/// IsDocumentLoading.
	/// </summary>
	bool documentLoading;
	/// <summary>
	/// Created on the first registration and shared by every scheme, because RegisterObject passes
	/// this same instance to each RegisterNamespace call.
	/// </summary>
	private static ProtocolFactory factory;
	/// <summary>
	/// Maps the key given to RegisterObject to its ProtocolBase. ProtocolHandler.Start and
	/// ProtocolFactory.QueryInfo scan it, matching on each object's Scheme rather than on the key.
	/// </summary>
	internal static Hashtable protocolRegistry;
	#endregion

	/// <summary>
	/// A zero return means the session was obtained; RegisterObject registers nothing otherwise.
	/// </summary>
	[DllImport("urlmon", EntryPoint = "CoInternetGetSession")]
	private static extern int CoInternetGetSession(uint dwSessionMode, out IInternetSession ppIInternetSession, uint dwReserved);

	#region [ Events ]
	/// <summary>
	/// Each handler field is a multicast delegate: the Add and Remove methods combine into it or
	/// remove from it, and the matching IWebBrowserEvents method invokes it.
	/// </summary>
	private StatusTextHandler statusTextHandler;
	public void AddStatusText(StatusTextHandler handler)
	{
		statusTextHandler += handler;
	}

	public void RemoveStatusText(StatusTextHandler handler)
	{
		statusTextHandler -= handler;
	}

	private ProgressHandler progressHandler;
	public void AddProgress(ProgressHandler handler)
	{
		progressHandler += handler;
	}

	public void RemoveProgress(ProgressHandler handler)
	{
		progressHandler -= handler;
	}

	public void AddDocumentEvent(DocumentEventHandler handler)
	{
		ave += handler;
	}

	public void RemoveDocumentEvent(DocumentEventHandler handler)
	{
		ave -= handler;
	}

	private EventHandler downloadCompleteHandler;
	public void AddDownloadComplete(EventHandler handler)
	{
		downloadCompleteHandler += handler;
	}

	public void RemoveDownloadComplete(EventHandler handler)
	{
		downloadCompleteHandler -= handler;
	}

	private EventHandler downloadBeginHandler;
	public void AddDownloadBegin(EventHandler handler)
	{
		downloadBeginHandler += handler;
	}

	public void RemoveDownloadBegin(EventHandler handler)
	{
		downloadBeginHandler -= handler;
	}

	private StatusTextHandler titleChangeHandler;
	public void AddTitleChange(StatusTextHandler handler)
	{
		titleChangeHandler += handler;
	}

	public void RemoveTitleChange(StatusTextHandler handler)
	{
		titleChangeHandler -= handler;
	}

	private StatusTextHandler propertyChangeHandler;
	public void AddPropertyChange(StatusTextHandler handler)
	{
		propertyChangeHandler += handler;
	}

	public void RemovePropertyChange(StatusTextHandler handler)
	{
		propertyChangeHandler -= handler;
	}

	public void AddSecureLock(SecureLockHandler handler)
	{
		avj += handler;
	}

	public void RemoveSecureLock(SecureLockHandler handler)
	{
		avj -= handler;
	}

	private NavigateHandler navigateHandler;
	public void AddNavigate(NavigateHandler handler)
	{
		navigateHandler += handler;
	}

	public void RemoveNavigate(NavigateHandler handler)
	{
		navigateHandler -= handler;
	}
	#endregion

	#region [ Constructors and Finalizers ]
	/// <summary>
	/// The string passed to the base constructor is the same class id as the Clsid attribute, so
	/// AxHost creates the browser control from it.
	/// </summary>
	public WebBrowserHost() : base("8856F961-340A-11D0-A96B-00C04FD705A2")
	{
		this.BackgroundImageLayout = ImageLayout.None;
	}

	/// <summary>
	/// Runs once before the type is first used, so both handlers are registered before any instance
	/// navigates. If the session cannot be obtained, neither is added to protocolRegistry.
	/// </summary>
	static WebBrowserHost()
	{
		protocolRegistry = new Hashtable();
		RegisterObject(StringDecoder.a("ᓊᓜᓖᓛᓎᓜ"), new AssemblyResourceHandler());
		RegisterObject(StringDecoder.a("ᓕᓒᓌᓛᓎᓜ"), new LicensedResourceHandler());
	}
	#endregion

	#region [ Public implementation  ]
	#region -- Properties --------------------------------------------------------------
	/// <summary>
	/// Returns null before the control is attached, and also when LocationURL is not a string.
	/// </summary>
	public string GetUrl()
	{
		if (ocxType == null)
		{
			return null;
		}

		string url = ocxType.InvokeMember("LocationURL", BindingFlags.Instance | BindingFlags.Public |
			BindingFlags.GetProperty, null, ocx, new object[0]) as string;

		return url;
	}

	public void SetUrl(string value)
	{
		string data = value;

		if ((value == null) || (value.ToString().Length == 0))
		{
			// Do not allow the browser to navigate to a null page. This causes it to throw COM exceptions.
			data = "about:blank";
		}

		Navigate(data);
	}

	public bool IsNavigationLocked()
	{
		return navigationLocked;
	}

	public bool IsDocumentLoading()
	{
		return documentLoading;
	}
	#endregion

	#region -- Overriden methods -------------------------------------------------------
	/// <summary>
	/// Called by AxHost once the control exists. A null object throws NotSupportedException, so
	/// later reflection calls can rely on ocx and ocxType being set.
	/// </summary>
	protected override void AttachInterfaces()
	{
		ocx = GetOcx();
		if (ocx == null)
		{
			throw new NotSupportedException();
		}

		ocxType = ocx.GetType();
	}

	protected override void CreateSink()
	{
		// Create a new sink and advise on the browser.
		cookie = new AxHost.ConnectionPointCookie(ocx, this, typeof(IWebBrowserEvents));

		// The replay comes after the sink is connected, so events for the deferred navigation
		// reach the handlers. Clearing it afterwards stops a second replay if the sink is created
		// again.
		if (pendingUrl != null)
		{
			Navigate(pendingUrl);
			pendingUrl = null;
		}
	}

	/// <summary>
	/// Any failure while disconnecting is swallowed, so teardown never throws from here.
	/// </summary>
	protected override void DetachSink()
	{
		try
		{
			if (cookie != null)
			{
				cookie.Disconnect();
			}
		} catch {}
	}

	protected override void OnVisibleChanged(EventArgs e)
	{
		base.OnVisibleChanged(e);
		// Each time the control becomes visible after its handle already exists, the handle is
		// recreated; before the handle exists nothing extra happens.
		if (this.Visible && this.IsHandleCreated)
		{
			this.RecreateHandle();
		}
	}
	#endregion
	#endregion

	#region [ WebBrowser methods ]
	/// <summary>
	/// Navigates to the given address, or stores it until the control is attached.
	/// </summary>
	public void Navigate(string urlString)
	{
		// Before attachment nothing reaches the browser; the address waits in pendingUrl for
		// CreateSink.
		if (ocxType == null)
		{
			pendingUrl = urlString;
			return;
		}

		// A case-insensitive match on the first seven characters against a fixed prefix sends the
		// rest of the string to WriteDocument as markup instead of navigating. For a string of
		// exactly seven matching characters, the markup is empty.
		if (string.Compare(urlString, 0, StringDecoder.a("ᓑᓝᓖᓕᒣᒘᒘ"), 0, 7, true) == 0)
		{
			WriteDocument(urlString.Substring(7));
			return;
		}

		// Navigating may take the focus away, so move it and set it back afterwards.
		bool fFocus = this.ContainsFocus;
		if (fFocus)
		{
			this.SelectNextControl(this, true, true, true, true);
		}

		// Missing.Value fills the four optional parameters that follow the address in the
		// late-bound call.
		Object [] aobj = new Object[]
				{
					urlString, Missing.Value, Missing.Value,
					Missing.Value, Missing.Value
				};

		// An exact, case-sensitive match with the current LocationURL reloads the page instead of
		// navigating again.
		if (urlString == GetUrl())
		{
			Reload();
		}
		else
		{
			ocxType.InvokeMember(StringDecoder.a("ᒷᓊᓟᓒᓐᓊᓝᓎ"), BindingFlags.Instance | BindingFlags.Public |
				BindingFlags.InvokeMethod, null, ocx, aobj);
		}

		// Focus is restored here only when the control held it before the call.
		if (fFocus)
		{
			Focus();
		}
	}

	/// <summary>
	/// Renders the string "html" in the browser.
	/// </summary>
	public void WriteDocument(string html)
	{
		// Check to make sure that the actual ActiveX control is valid first
		if (ocx == null)
		{
			return;
		}

		// Focus is moved off first and restored at the end, as in Navigate.
		bool hasFocus = this.ContainsFocus;
		if (hasFocus)
		{
			SelectNextControl(this, true, true, true, true);
		}

		// Loading a blank page first gives a fresh document to write into. This goes through
		// Navigate, which does its own focus handling and reloads instead when the current address
		// is already the blank page.
		Navigate("about:blank");
		Reload();

		// get the DOM
		object doc = ocxType.InvokeMember("Document",
			BindingFlags.Instance | BindingFlags.Public |
			BindingFlags.GetProperty, null, ocx, new Object[0]);
		Type docType = doc.GetType();

		// write out the html
		docType.InvokeMember("write", BindingFlags.Instance | BindingFlags.Public |
			BindingFlags.InvokeMethod, null, doc, new object[] { html });
		// Closing the document ends the write sequence started by write.
		docType.InvokeMember("close", BindingFlags.Instance | BindingFlags.Public |
			BindingFlags.InvokeMethod, null, doc, new Object[0]);

		if (hasFocus)
		{
			Focus();
		}
	}

	/// <summary>
	/// Reloads the current page.
	/// </summary>
	public void Reload()
	{
		// Any exception is swallowed, including the one raised when ocxType is still null, so
		// callers get no sign of failure.
		try
		{
			ocxType.InvokeMember("Refresh", BindingFlags.Instance | BindingFlags.Public |
				BindingFlags.InvokeMethod, null, ocx, new Object[0]);
		}
		catch (Exception) {}
	}

	/// <summary>
	/// Navigates to the previous item in the history.
	/// </summary>
	public void GoBack()
	{
		// As in Reload, every failure is swallowed, including a call made before attachment.
		try
		{
			ocxType.InvokeMember("GoBack", BindingFlags.Instance | BindingFlags.Public |
				BindingFlags.InvokeMethod, null, ocx, new Object[0]);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Navigates to the next item in the history.
	/// </summary>
	public void GoForward()
	{
		// Failures are swallowed here as in GoBack.
		try
		{
			ocxType.InvokeMember("GoForward", BindingFlags.Instance | BindingFlags.Public |
				BindingFlags.InvokeMethod, null, ocx, new Object[0]);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Stops opening a page.
	/// </summary>
	public void Stop()
	{
		// Failures are swallowed here as in GoBack.
		try
		{
			ocxType.InvokeMember("Stop", BindingFlags.Instance | BindingFlags.Public |
				BindingFlags.InvokeMethod, null, ocx, new Object[0]);
		}
		catch
		{
		}
	}

	/// <summary>
	/// False maps to 1 and true to 2, and the chosen value is passed to SetProperty together with
	/// the id 6 held in OFFLINE.
	/// </summary>
	public void SetCommandOption(bool vValue)
	{
		const int OFFLINE = 6;

		int NewState;
		if (vValue == false)
		{
			NewState = 1;
		}
		else
		{
			NewState = 2;
		}

		SetProperty(OFFLINE, NewState);
	}

	/// <summary>
	/// Calls SetCommandOption with false.
	/// </summary>
	public void ResetCommandOption()
	{
		SetCommandOption(false);
	}

	/// <summary>
	/// Executes a command on the browser.
	/// </summary>
	public void ExecCommand(BrowserUrl olecmdid, BrowserFlags olecmdexecopt)
	{
		// The two trailing Missing.Value entries fill ExecWB's optional input and output
		// arguments.
		Object [] aobj = new Object[]
				{
					olecmdid, olecmdexecopt,
					Missing.Value, Missing.Value
				};

		// Unlike Reload and the history methods, this call is not wrapped in a catch. A call
		// before attachment or a rejected command therefore throws to the caller.
		ocxType.InvokeMember("ExecWB",
			BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null,
			ocx, aobj);
	}
	#endregion

	#region [ Event listeners ]
	void IWebBrowserEvents.StatusTextChange(string Text)
	{
		if (statusTextHandler != null)
		{
			statusTextHandler(this, Text);
		}
	}

	void IWebBrowserEvents.ProgressChange(int Progress, int ProgressMax)
	{
		if (progressHandler != null)
		{
			progressHandler(this, Progress, ProgressMax);
		}
	}

	void IWebBrowserEvents.DownloadBegin()
	{
		if (downloadBeginHandler != null)
		{
			downloadBeginHandler(this, EventArgs.Empty);
		}
	}

	void IWebBrowserEvents.DownloadComplete()
	{
		if (downloadCompleteHandler != null)
		{
			downloadCompleteHandler(this, EventArgs.Empty);
		}
	}

	void IWebBrowserEvents.TitleChange(string Text)
	{
		if (titleChangeHandler != null)
		{
			titleChangeHandler(this, Text);
		}
	}

	void IWebBrowserEvents.PropertyChange(string szProperty)
	{
		if (propertyChangeHandler != null)
		{
			propertyChangeHandler(this, szProperty);
		}
	}

	void IWebBrowserEvents.BeforeNavigate2(object pDisp, ref object URL, ref object Flags,
		ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel)
	{
		if (navigateHandler != null)
		{
			// For a multicast delegate only the last handler's return value is seen. True stops
			// the browser and sets Cancel, which the browser reads back through the ref parameter.
			// Each ref object is cast with as, so a value of another type reaches the handler as
			// null.
			if (navigateHandler(this, URL as string, TargetFrameName as string, PostData as byte[], Headers as string) == true)
			{
				Stop();
				Cancel = true;
			}
		}
		// The top document starts loading; DocumentComplete ends it.
		if (!Cancel && (pDisp == null || ReferenceEquals(pDisp, ocx)))
			documentLoading = true;
	}

	void IWebBrowserEvents.SetSecureLockIcon(int secureLockIcon)
	{
		if (avj != null)
		{
			avj(this, secureLockIcon);
		}
	}
	#endregion

	/// <summary>
	/// Registers an object for a given scheme and URL protocol.
	/// </summary>
	/// <param name="scheme">The key to register the object under.</param>
	/// <param name="info">The object that serves the requests for its scheme.</param>
	public static void RegisterObject(string scheme, ProtocolBase info)
	{
		// Both arguments are checked before any state changes, so a null argument leaves the
		// factory and the registry untouched.
		if (scheme == null)
		{
			throw new ArgumentNullException(StringDecoder.a("ᓗᓊᓖᓎ"));
		}
		if (info == null)
		{
			throw new ArgumentNullException(StringDecoder.a("ᓙᓛᓘᓝᓘᓌᓘᓕ"));
		}

		if (factory == null)
		{
			factory = new ProtocolFactory();
		}

		// Create a COM-Wrapper for the internet session ...
		IInternetSession session = null;
		// The session mode and reserved arguments are both zero. When the call fails, nothing is
		// registered and no error is raised, so the caller cannot tell that the object was
		// ignored.
		int internetSessionCreated = CoInternetGetSession(0, out session, 0);

		if (internetSessionCreated == 0)
		{
			// Create the registration guid for this browser object ...
			Guid objectRegistrationGuid = Marshal.GenerateGuidForType(typeof(ProtocolHandler));

			// Attach the scheme to the browser object and the corresponding object registration guid object ...
			int hresult = (int)session.RegisterNamespace(factory, ref objectRegistrationGuid, info.Scheme, 0, IntPtr.Zero, 0);
			if (hresult != 0)
			{
				Marshal.ThrowExceptionForHR(hresult);
			}

			// Add the browser object to the list ...
			protocolRegistry.Add(scheme, info);
		}
	}

	public delegate void StatusTextHandler(object sender, string text);

	public delegate void ProgressHandler(object sender, int progress, int max);

	/// <summary>
	/// Returning true cancels the navigation in BeforeNavigate2.
	/// </summary>
	public delegate bool NavigateHandler(object sender, string url, string targetFrame, byte[] postData, string headers);

	/// <summary>
	/// In these COM declarations, PreserveSig makes the HRESULT come back as the uint return value
	/// instead of being thrown, while IInternetSession members without it throw on failure.
	/// </summary>
	[ComImport, Guid("00000001-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	private interface IClassFactory
	{
		[PreserveSig]
		uint CreateInstance([In] IntPtr pUnkOuter, [In] ref Guid riid, out IntPtr ppvObject);

		[PreserveSig]
		uint LockServer([In] bool fLock);
	}

	/// <summary>
	/// The registration interface to CoInternetGetSession ...
	/// </summary>
	[ComImport,
	Guid("79eac9e7-baf9-11ce-8c82-00aa004ba90b"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	private interface IInternetSession
	{
		/// <summary>
		/// Called by RegisterObject with zero patterns and a null pattern pointer.
		/// </summary>
		[PreserveSig]
		uint RegisterNamespace(
			[In, MarshalAs(UnmanagedType.Interface)] IClassFactory pCF,
			[In] ref Guid rclsid,
			[In, MarshalAs(UnmanagedType.LPWStr)] string pwzProtocol,
			[In] uint cPatterns,
			[In] IntPtr ppwzPatterns,
			[In] uint dwReserved);

		void UnregisterNamespace(
			[In, MarshalAs(UnmanagedType.Interface)] IClassFactory pCF,
			[In, MarshalAs(UnmanagedType.LPWStr)] string pwzProtocol);

		void RegisterMimeFilter(
			[In, MarshalAs(UnmanagedType.Interface)] IClassFactory pCF,
			[In] ref Guid rclsid,
			[In, MarshalAs(UnmanagedType.LPWStr)] string pwzType);

		void UnregisterMimeFilter(
			[In, MarshalAs(UnmanagedType.Interface)] IClassFactory pCF,
			[In, MarshalAs(UnmanagedType.LPWStr)] string pwzType);

		void CreateBinding(
			[In] IntPtr pBC,
			[In, MarshalAs(UnmanagedType.LPWStr)] string swzUrl,
			[In] IntPtr pUnkOuter,
			[Out] IntPtr ppUnk,
			[Out] IntPtr ppOInetProt,
			[In] uint dwOption);

		void SetSessionOption(
			[In] uint dwOption,
			[In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] pBuffer,
			[In] uint dwBufferLength,
			[In] uint dwReserved);

		void GetSessionOption(
			[In] uint dwOption,
			[In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] pBuffer,
			[In, Out] ref uint pdwBufferLength,
			[In] uint dwReserved);
	}

	[ComImport,
	Guid("79eac9e4-baf9-11ce-8c82-00aa004ba90b"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	private interface IInternetProtocol
	{
		[PreserveSig]
		uint Start(
			[In, MarshalAs(UnmanagedType.LPWStr)] string szUrl,
			[In, MarshalAs(UnmanagedType.Interface)] IInternetProtocolSink pOIProtSink,
			[In, MarshalAs(UnmanagedType.Interface)] IInternetBindInfo pOIBindInfo,
			[In] uint grfPI,
			[In] IntPtr dwReserved);

		[PreserveSig]
		uint Continue([In] IntPtr pProtocolData);

		[PreserveSig]
		uint Abort(
			[In] uint hrReason,
			[In] uint dwOptions);

		[PreserveSig]
		uint Terminate([In] uint dwOptions);

		[PreserveSig]
		uint Suspend();

		[PreserveSig]
		uint Resume();

		[PreserveSig]
		uint Read(
			[In] IntPtr pv,
			[In] uint cb,
			[Out] out uint pcbRead);

		[PreserveSig]
		uint Seek(
			[In] Int64 dlibMove,
			[In] uint dwOrigin,
			[Out] out UInt64 plibNewPosition);

		[PreserveSig]
		uint LockRequest([In] uint dwOptions);

		[PreserveSig]
		uint UnlockRequest();
	}

	[ComImport,
	Guid("79eac9e5-baf9-11ce-8c82-00aa004ba90b"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	private interface IInternetProtocolSink
	{
		[PreserveSig]
		uint Switch([In] IntPtr pProtocolData);

		[PreserveSig]
		uint ReportProgress([In] uint ulStatusCode, [In, MarshalAs(UnmanagedType.LPWStr)] string szStatusText);

		[PreserveSig]
		uint ReportData([In] uint grfBSCF, [In] uint ulProgress, [In] uint ulProgressMax);

		[PreserveSig]
		uint ReportResult([In] uint hrResult, [In] uint dwError, [In, MarshalAs(UnmanagedType.LPWStr)] string szResult);
	}

	[ComImport,
	Guid("79eac9e1-baf9-11ce-8c82-00aa004ba90b"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	private interface IInternetBindInfo
	{
		[PreserveSig]
		uint GetBindInfo(
			out uint grfBINDF,
			[In, Out] IntPtr pbindinfo);

		[PreserveSig]
		uint GetBindString(
			[In] uint ulStringType,
			[In, Out, MarshalAs(UnmanagedType.LPWStr)] ref string ppwzStr,
			[In] uint cEl,
			[In, Out] ref uint pcElFecthed);
	}

	[ComImport,
	Guid("79eac9ec-baf9-11ce-8c82-00aa004ba90b"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	private interface IInternetProtocolInfo
	{
		[PreserveSig]
		uint ParseUrl(
			[MarshalAs(UnmanagedType.LPWStr)] string pwzUrl,
			uint ParseAction,
			uint dwParseFlags,
			IntPtr pwzResult,
			uint cchResult,
			out uint pcchResult,
			uint dwReserved);

		[PreserveSig]
		uint CombineUrl(
			[MarshalAs(UnmanagedType.LPWStr)] string pwzBaseUrl,
			[MarshalAs(UnmanagedType.LPWStr)] string pwzRelativeUrl,
			uint dwCombineFlags,
			IntPtr pwzResult,
			uint cchResult,
			out uint pcchResult,
			uint dwReserved);

		[PreserveSig]
		uint CompareUrl(
			[MarshalAs(UnmanagedType.LPWStr)] string pwzUrl1,
			[MarshalAs(UnmanagedType.LPWStr)] string pwzUrl2,
			uint dwCompareFlags);

		[PreserveSig]
		uint QueryInfo(
			[MarshalAs(UnmanagedType.LPWStr)] string pwzUrl,
			uint QueryOption,
			uint dwQueryFlags,
			IntPtr pBuffer,
			uint cbBuffer,
			ref uint pcbBuf,
			uint dwReserved);
	}

	#region [ProtocolHandler]
	/// <summary>
	/// Each instance serves a single request: Start picks the matching ProtocolBase and opens its
	/// stream, Read copies the data out in chunks, and Terminate or the end of data closes the
	/// stream.
	/// </summary>
	[Guid("22F8F04F-556F-4DE5-90D6-C3817ED609E8")]
	private sealed class ProtocolHandler : IInternetProtocol, IDisposable
	{
		/// <summary>
		/// The browser's sink, kept from Start so that Read can report progress and the final
		/// result.
		/// </summary>
		private IInternetProtocolSink sink;
		Stream stream;

		public void Dispose()
		{
			if (stream != null)
			{
				stream.Close();
			}
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Looks up the registered object for the address and starts serving its data.
		/// </summary>
		uint IInternetProtocol.Start(
			string szUrl,
			IInternetProtocolSink pOIProtSink,
			IInternetBindInfo pOIBindInfo,
			uint grfPI,
			IntPtr dwReserved)
		{
			if (grfPI == 1) //PI_PARSE_URL
			{
				return 0; // S_OK
			}
			else if (grfPI != 0)
			{
				return 0x800C0011; // INET_E_DEFAULT_ACTION
			}

			this.sink = pOIProtSink;
			sink.ReportProgress(1, StringDecoder.a("ᒵᓘᓌᓊᓝᓒᓗᓐᒉ") + szUrl);

			// An address that Uri cannot parse throws here, before any object is looked up.
			Uri uri = new Uri(szUrl);
			ProtocolBase browserObject = null;
			// The first entry whose Scheme matches case-insensitively and whose CanProcessUri
			// accepts the address wins. Hashtable enumeration order is unspecified, so with
			// several candidates the choice is not fixed.
			foreach (DictionaryEntry entry in protocolRegistry)
			{
				ProtocolBase obj = entry.Value as ProtocolBase;
				if (string.Compare(uri.Scheme, obj.Scheme, true) == 0 && obj.CanProcessUri(uri))
				{
					browserObject = obj;
					stream = browserObject.GetResourceStream(uri);
					break;
				}
			}

			// The object handles the request, but does not provide data
			if( browserObject != null && !browserObject.Navigate )
			{
				// An object whose Navigate is false is answered with no data and a NoContent
				// status, and its stream is not read here.
				this.sink.ReportData(
					4,
					0,
					0 );

				this.sink.ReportResult(
					0,
					(uint) System.Net.HttpStatusCode.NoContent,
					"" );

				return 0;
			}

			// Reached when no object matched or the matched object returned no stream.
			if (stream == null)
			{
				sink.ReportResult(
					0x800C0006, // INET_E_OBJECT_NOT_FOUND
					(uint)System.Net.HttpStatusCode.NotFound,
					StringDecoder.a("ᒷᓘᓝᒉᓏᓘᓞᓗᓍᒗ"));

				return 0x800C0006;
			}

			// The total length is reported up front, so the resource stream must support Length.
			this.sink.ReportData(4, 0, (uint)stream.Length);

			this.sink.ReportProgress(13, "");
			return 0;
		}

		uint IInternetProtocol.Continue(IntPtr pProtocolData)
		{
			return 0;
		}

		uint IInternetProtocol.Abort(
			uint hrReason,
			uint dwOptions)
		{
			return 0;
		}

		/// <summary>
		/// Closes and clears the stream, so a later Read returns S_FALSE with no data.
		/// </summary>
		uint IInternetProtocol.Terminate(uint dwOptions)
		{
			if (stream != null)
			{
				stream.Close();
				stream = null;
			}
			return 0;
		}
		uint IInternetProtocol.Suspend()
		{
			return 0;
		}

		uint IInternetProtocol.Resume()
		{
			return 0;
		}

		uint IInternetProtocol.Read(
			IntPtr pv,
			uint cb,
			out uint pcbRead)
		{
			if (stream == null)
			{
				pcbRead = 0;
				return 1; // S_FALSE
			}
			cb = (uint)Math.Min(cb, buffer.Length); // avoid buffer overflow

			// Example: a 10000-byte stream read with cb of 16384 is capped to 8192, copies 8192
			// bytes and returns 0. The next call copies 1808 bytes and returns 1. The one after
			// reads 0 bytes, reports completion, closes the stream and returns 1.
			pcbRead = (uint)stream.Read(buffer, 0, (int)cb);

			Marshal.Copy(buffer, 0, pv, (int)pcbRead);
			// A progress report is sent on every call, including the final empty read.
			sink.ReportProgress(5, StringDecoder.a("ᒭᓘᓠᓗᓕᓘᓊᓍᓒᓗᓐᒗᒗᒗ"));

			if (pcbRead == 0) // End of stream ...
			{
				sink.ReportData(4, 100, 100);
				sink.ReportResult(0, (uint)System.Net.HttpStatusCode.OK, StringDecoder.a("ᒛᒙᒙᒉᒼᒾᒬᒬᒮᒼᒼ"));

				if (stream != null)
				{
					stream.Close();
				}

				stream = null;
			}

			// Returns 1 whenever fewer bytes were copied than the capped request, and 0 when the
			// request was filled.
			return (pcbRead < cb) ? (uint)1 : (uint)0;
		}

		/// <summary>
		/// The stream is not moved; the new position is reported as 0 with success.
		/// </summary>
		uint IInternetProtocol.Seek(
			Int64 dlibMove,
			uint dwOrigin,
			out UInt64 plibNewPosition)
		{
			plibNewPosition = 0;
			return 0;
		}

		uint IInternetProtocol.LockRequest(uint dwOptions)
		{
			return 0;
		}

		uint IInternetProtocol.UnlockRequest()
		{
			return 0;
		}

		/// <summary>
		/// Staging buffer for the copy into the browser's memory; its length caps each Read.
		/// </summary>
		private byte[] buffer = new byte[8192];
	}
	#endregion

	#region [ProtocolFactory for CoInternetGetSession]
	/// <summary>
	/// Registered with the session once per scheme and shared by all of them; it creates handlers
	/// and answers URL queries.
	/// </summary>
	[Guid("12A06489-7498-4492-BB48-12D35A470AE9")]
	private sealed class ProtocolFactory : IClassFactory, IInternetProtocolInfo
	{
		uint IClassFactory.CreateInstance(
			IntPtr pUnkOuter,
			ref Guid riid,
			out IntPtr ppvObject)
		{
			ppvObject = IntPtr.Zero;

			// A non-null outer object means aggregation, which is refused.
			if (pUnkOuter != IntPtr.Zero)
			{
				return unchecked((uint) - 2147221232/*NoAggregation*/);
			}

			ppvObject = IntPtr.Zero;
			// Only the IInternetProtocol interface id, taken from that interface's Guid attribute,
			// gets a new ProtocolHandler. Any other id returns NoInterface with a null pointer.
			if( riid == Marshal.GenerateGuidForType( typeof( IInternetProtocol )))
			{
				ProtocolHandler instance = new ProtocolHandler();
				// Each request gets its own handler and stream, returned as a COM interface
				// pointer.
				ppvObject = Marshal.GetComInterfaceForObject(instance, typeof(IInternetProtocol));
				return 0;
			}

			return unchecked((uint) 0x80004002/*NoInterface*/);
		}

		uint IClassFactory.LockServer(bool fLock)
		{
			return 0;
		}

		public ProtocolFactory()
		{
		}

		/// <summary>
		/// ParseUrl, CombineUrl and CompareUrl return INET_E_DEFAULT_ACTION without writing a
		/// result, leaving that work to the default handling.
		/// </summary>
		uint IInternetProtocolInfo.ParseUrl(
			string pwzUrl,
			uint ParseAction,
			uint dwParseFlags,
			IntPtr pwzResult,
			uint cchResult,
			out uint pcchResult,
			uint dwReserved)
		{
			pcchResult = 0;
			return unchecked((uint)0x800C0011/*INET_E_DEFAULT_ACTION*/);
		}

		uint IInternetProtocolInfo.CombineUrl(
			string pwzBaseUrl,
			string pwzRelativeUrl,
			uint dwCombineFlags,
			IntPtr pwzResult,
			uint cchResult,
			out uint pcchResult,
			uint dwReserved)
		{
			pcchResult = 0;
			return unchecked((uint)0x800C0011/*INET_E_DEFAULT_ACTION*/);
		}

		uint IInternetProtocolInfo.CompareUrl(
			string pwzUrl1,
			string pwzUrl2,
			uint dwCompareFlags)
		{
			return unchecked((uint)0x800C0011/*INET_E_DEFAULT_ACTION*/);
		}

		uint IInternetProtocolInfo.QueryInfo(
			string pwzUrl,
			uint QueryOption,
			uint dwQueryFlags,
			IntPtr pBuffer,
			uint cbBuffer,
			ref uint pcbBuf,
			uint dwReserved)
		{
			// Only this option is answered. The URL's leading characters are compared
			// case-insensitively with each object's Scheme; for a Scheme of length 3, only the
			// first three characters of pwzUrl count. The first match writes four bytes into
			// pBuffer: 1 when that object's Navigate is true, 0 otherwise. URLs matching no scheme
			// fall through to INET_E_DEFAULT_ACTION.
			if (QueryOption == 7/*QUERY_RECOMBINE*/)
			{
				foreach (DictionaryEntry entry in protocolRegistry)
				{
					ProtocolBase obj = entry.Value as ProtocolBase;
					if (string.Compare(pwzUrl, 0, obj.Scheme, 0, obj.Scheme.Length, true) == 0)
					{
						System.Runtime.InteropServices.Marshal.Copy(obj.Navigate ? enable : disable, 0, pBuffer, 4);
						pcbBuf = 4;
						return 0;
					}
				}
			}
			return unchecked((uint)0x800C0011/*INET_E_DEFAULT_ACTION*/);
		}

		/// <summary>
		/// The integer 1 as four bytes in machine byte order, and four zero bytes for 0, both
		/// copied out by QueryInfo.
		/// </summary>
		private static readonly byte[] enable = BitConverter.GetBytes(1);
		private static readonly byte[] disable = new byte[4];
	}
	#endregion
}
