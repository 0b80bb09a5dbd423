using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;

/// <summary>
/// Starts the user's mail client with a new message, through a mailto: address.
/// </summary>
internal static class MailHelper
{
	/// <summary>
	/// Opens a new message in the mail client at <paramref name="clientPath"/> (or the system's
	/// mailto: handler when it is null). Null recipients are left out. Returns false when the
	/// client cannot be started.
	/// </summary>
	public static bool Email(string clientPath, string to, string subject, string body, string cc, string bcc)
	{
		StringBuilder address = new StringBuilder("mailto:");
		if (to != null)
			address.Append(Uri.EscapeDataString(to));
		char separator = '?';
		AppendField(address, "subject", subject, ref separator);
		AppendField(address, "body", body, ref separator);
		AppendField(address, "cc", cc, ref separator);
		AppendField(address, "bcc", bcc, ref separator);

		ProcessStartInfo start = clientPath == null ? new ProcessStartInfo(address.ToString()) : new ProcessStartInfo(clientPath, "\"" + address.ToString() + "\"");
		start.UseShellExecute = true;
		try
		{
			Process process = Process.Start(start);
			if (process != null)
				process.Dispose();
			return true;
		}
		catch (Win32Exception)
		{
			return false;
		}
	}

	private static void AppendField(StringBuilder address, string name, string value, ref char separator)
	{
		if (value == null)
			return;
		address.Append(separator);
		address.Append(name);
		address.Append('=');
		address.Append(Uri.EscapeDataString(value));
		separator = '&';
	}
}
