// Stand-in for the client of the vendor's licensing servers (the license server, the activation
// server and the extension server), which are not part of this repository and cannot be reached.
// Every request is refused: Send answers that the server could not be contacted and Validate
// answers Invalid. No request leaves the process.
using System;
using DeployLX.Licensing.v3;

/// <summary>
/// The message names of the server protocol.
/// </summary>
internal static class Messages
{
	/// <summary>Asks a license server for the state of a license.</summary>
	public const string FINDLICENSE = "FindLicense";
}

/// <summary>
/// Stand-in: the server client of a LicenseContext (LicenseContext.ValidationManager). It refuses
/// every request.
/// </summary>
internal sealed class LicenseServerClient
{
	private readonly LicenseContext _context;

	/// <summary>
	/// Creates the client of a context; refused requests are noted in that context.
	/// </summary>
	public LicenseServerClient(LicenseContext context)
	{
		_context = context;
	}

	/// <summary>
	/// Stand-in: always false.
	/// </summary>
	public bool IsDebugging
	{
		get { return false; }
	}

	/// <summary>
	/// Stand-in: refuses; the result says the server could not be contacted.
	/// </summary>
	public ServerResult Send(string message, string url, Limit limit, object license, object values, bool reportError)
	{
		return new ServerResult(false, new SecureLicenseException("The server {0} could not be contacted.", new object[] { url }), null, false);
	}

	/// <summary>
	/// Stand-in: always Invalid.
	/// </summary>
	public ValidationResult Validate(SecureLicense license, object arguments)
	{
		return ValidationResult.Invalid;
	}

	/// <summary>
	/// Adds the record of a refused request to the context's records.
	/// </summary>
	public void Report(ValidationRecord record)
	{
		if(_context != null) _context.AddRecord(record);
	}
}
