using System;
using System.IO;

/// <summary>
/// A handler for one pluggable URL scheme of the embedded browser (see
/// WebBrowserHost.RegisterObject): it says which addresses it serves and hands back their data.
/// </summary>
internal interface ProtocolBase
{
	/// <summary>The scheme the handler is registered for.</summary>
	string Scheme { get; }

	/// <summary>False when the handler only acts on a request and provides no page to show.</summary>
	bool Navigate { get; }

	/// <summary>True when the handler serves the address.</summary>
	bool CanProcessUri(Uri uri);

	/// <summary>The data at the address, or null when there is none.</summary>
	Stream GetResourceStream(Uri uri);
}
