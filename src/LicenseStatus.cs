using System;
using System.Globalization;
using System.Text;

/// <summary>
/// The version of an assembly as AssemblyNames.GetFileVersion finds it: the text as written in
/// the file version, and that text read as a Version (0.0 when it is not one).
/// </summary>
internal sealed class LicenseStatus
{
	private readonly string _text;
	private readonly Version _version;

	/// <summary>
	/// Creates the status for a version text such as "1.2.3.4".
	/// </summary>
	public LicenseStatus(string text)
	{
		_text = text;
		try
		{
			_version = new Version(text);
		}
		catch(Exception)
		{
			_version = new Version();
		}
	}

	/// <summary>
	/// Creates the status for a version.
	/// </summary>
	public LicenseStatus(Version version)
	{
		_version = version;
		_text = version.ToString();
	}

	/// <summary>
	/// The version.
	/// </summary>
	public Version Version
	{
		get { return _version; }
	}

	/// <summary>
	/// The version in a format where M, m, b and r stand for the major, minor, build and
	/// revision numbers and f for the whole text; other characters are kept.
	/// </summary>
	public string GetStringValue(string format)
	{
		if(format == null || format.Length == 0) return _text;
		StringBuilder sb = new StringBuilder();
		foreach(char ch in format)
		{
			switch(ch)
			{
				case 'M': sb.Append(_version.Major.ToString(CultureInfo.InvariantCulture)); break;
				case 'm': sb.Append(_version.Minor.ToString(CultureInfo.InvariantCulture)); break;
				case 'b': sb.Append(Math.Max(0, _version.Build).ToString(CultureInfo.InvariantCulture)); break;
				case 'r': sb.Append(Math.Max(0, _version.Revision).ToString(CultureInfo.InvariantCulture)); break;
				case 'f': sb.Append(_text); break;
				default: sb.Append(ch); break;
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// The version in a format (see GetStringValue), for the assembly list of a report.
	/// </summary>
	public string GetModuleData(string format)
	{
		return GetStringValue(format);
	}

	/// <summary>
	/// The version text.
	/// </summary>
	public override string ToString()
	{
		return _text;
	}
}
