using System;
using System.Text;

/// <summary>
/// The platform the process runs on, for reports.
/// </summary>
internal sealed class ProcessIdProvider
{
	private static ProcessIdProvider _current;
	private readonly string _platform;

	private ProcessIdProvider()
	{
		_platform = string.Concat(Environment.OSVersion.Platform.ToString(), IntPtr.Size == 8 ? " 64-bit" : " 32-bit");
	}

	/// <summary>
	/// The platform of this process.
	/// </summary>
	public static ProcessIdProvider GetCurrent()
	{
		if(_current == null) _current = new ProcessIdProvider();
		return _current;
	}

	/// <summary>
	/// The operating system family and the pointer size.
	/// </summary>
	public override string ToString()
	{
		return _platform;
	}
}

/// <summary>
/// The machine code: a short code that tells this machine apart, used in reports and in the
/// HTML of branded limits.
/// </summary>
internal sealed class LicenseInfoProvider
{
	private static LicenseInfoProvider _current;
	private readonly string _machineCode;

	private LicenseInfoProvider()
	{
		string profile = string.Concat(Environment.MachineName, "|", Environment.UserDomainName, "|", Environment.ProcessorCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
		byte[] hash = BitConverter.GetBytes(BrowserLauncher.ComputeHash(profile));
		_machineCode = BrowserLauncher.EncodeBytes(hash, null, 7, 0, hash.Length, true);
	}

	/// <summary>
	/// The machine code of this machine.
	/// </summary>
	public static LicenseInfoProvider GetCurrent()
	{
		if(_current == null) _current = new LicenseInfoProvider();
		return _current;
	}

	/// <summary>
	/// The machine code.
	/// </summary>
	public string GetDescription()
	{
		return _machineCode;
	}
}
