using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;
using DeployLX.Licensing.v3;

/// <summary>
/// Helpers of the licensing engine: stable string hashes, the byte and character-set encodings
/// used for activation keys, extension codes and file ids, address checks and building, opening
/// an address in the browser, and the clipboard.
/// </summary>
internal static class BrowserLauncher
{
	/// <summary>
	/// The character set used when none is given.
	/// </summary>
	private const string DefaultCharacterSet = "BCDFGHJKLMNPQRSTVWXZ0123456789bcdfghjkmnpqrstvwxz";

#region Hashing
	/// <summary>
	/// A 32-bit FNV-1a hash of the string's UTF-16 code units; the same in every process, unlike
	/// String.GetHashCode. Null hashes like the empty string.
	/// </summary>
	public static int ComputeHash(string value)
	{
		uint hash = 2166136261;
		if(value != null)
		{
			foreach(char ch in value)
			{
				hash ^= (uint)(ch & 0xFF);
				hash *= 16777619;
				hash ^= (uint)(ch >> 8);
				hash *= 16777619;
			}
		}
		return (int)hash;
	}

	/// <summary>
	/// A 16-bit hash of the string (the low half of ComputeHash folded with the high half);
	/// zero for null.
	/// </summary>
	public static int ShortHash(string value)
	{
		if(value == null) return 0;
		int hash = ComputeHash(value);
		return (hash ^ (hash >> 16)) & 0xFFFF;
	}
#endregion

#region Character-set encoding
	/// <summary>
	/// Writes bytes as digits of the character set: the bytes are read as one big-endian number
	/// and written in base charset.Length, most significant digit first.
	/// </summary>
	public static string EncodeBytes(byte[] data, string characterSet)
	{
		return EncodeBytes(data, characterSet, -1, 0, data.Length, false);
	}

	/// <summary>
	/// Writes count bytes from offset as digits of the character set. The result is padded with
	/// the zero digit to width digits when width is positive. With checkDigit, one more digit is
	/// added: the sum of the other digits' values modulo the base.
	/// </summary>
	public static string EncodeBytes(byte[] data, string characterSet, int width, int offset, int count, bool checkDigit)
	{
		if(characterSet == null || characterSet.Length == 0) characterSet = DefaultCharacterSet;
		int radix = characterSet.Length;
		byte[] number = new byte[count];
		Buffer.BlockCopy(data, offset, number, 0, count);
		StringBuilder digits = new StringBuilder();
		while(!IsZero(number))
		{
			int remainder = 0;
			for(int index = 0; index < number.Length; index++)
			{
				int current = (remainder << 8) | number[index];
				number[index] = (byte)(current / radix);
				remainder = current % radix;
			}
			digits.Insert(0, characterSet[remainder]);
		}
		while(digits.Length < width) digits.Insert(0, characterSet[0]);
		if(digits.Length == 0) digits.Append(characterSet[0]);
		if(checkDigit)
		{
			int sum = 0;
			for(int index = 0; index < digits.Length; index++)
				sum += characterSet.IndexOf(digits[index]);
			digits.Append(characterSet[sum % radix]);
		}
		return digits.ToString();
	}

	/// <summary>
	/// Reads digits of the character set (see EncodeBytes) back into length bytes. Characters
	/// outside the set, such as dashes, are skipped. Throws when the number does not fit.
	/// </summary>
	public static byte[] DecodeBytes(string text, string characterSet, int length)
	{
		if(characterSet == null || characterSet.Length == 0) characterSet = DefaultCharacterSet;
		int radix = characterSet.Length;
		byte[] number = new byte[length];
		foreach(char ch in text)
		{
			int digit = characterSet.IndexOf(ch);
			if(digit == -1) continue;
			int carry = digit;
			for(int index = number.Length - 1; index >= 0; index--)
			{
				int current = number[index] * radix + carry;
				number[index] = (byte)(current & 0xFF);
				carry = current >> 8;
			}
			if(carry != 0) throw new FormatException("The value does not fit in " + length + " bytes.");
		}
		return number;
	}

	private static bool IsZero(byte[] number)
	{
		foreach(byte value in number)
		{
			if(value != 0) return false;
		}
		return true;
	}
#endregion

#region Bundle
	/// <summary>
	/// Turns the product bundle text of a ProductAttribute back into bytes: the text is base64
	/// and each byte is XOR-ed with the low byte of the key character at the same position
	/// (the key repeats).
	/// </summary>
	public static byte[] Unscramble(string data, string key)
	{
		byte[] bytes = Convert.FromBase64String(data);
		for(int index = 0; index < bytes.Length; index++)
			bytes[index] ^= (byte)key[index % key.Length];
		return bytes;
	}

	/// <summary>
	/// Expands deflate-compressed bytes.
	/// </summary>
	public static byte[] Inflate(byte[] data)
	{
		using(MemoryStream output = new MemoryStream())
		{
			using(DeflateStream input = new DeflateStream(new MemoryStream(data, false), CompressionMode.Decompress))
			{
				byte[] buffer = new byte[4096];
				int read;
				while((read = input.Read(buffer, 0, buffer.Length)) > 0)
					output.Write(buffer, 0, read);
			}
			return output.ToArray();
		}
	}
#endregion

#region Addresses
	/// <summary>
	/// Throws when url is not an address the licensing engine can use: an absolute address must
	/// use one of UriCollection.ResourceSchemes when resources are allowed, or one of
	/// UriCollection.UrlSchemes when not. Relative and empty addresses pass.
	/// </summary>
	public static void ValidateUri(string url, bool allowResources)
	{
		if(url == null || url.Trim().Length == 0) return;
		Uri uri;
		if(!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri))
			throw new SecureLicenseException("The address {0} is not valid.", new object[] { url });
		if(!uri.IsAbsoluteUri) return;
		string[] schemes = allowResources ? UriCollection.ResourceSchemes : UriCollection.UrlSchemes;
		foreach(string scheme in schemes)
		{
			if(string.Compare(uri.Scheme, scheme, true) == 0) return;
		}
		throw new SecureLicenseException("The address {0} is not valid.", new object[] { url });
	}

	/// <summary>
	/// Builds an address from a template: each {name} in it is replaced by the escaped value of
	/// that name in the client, product or license factors (dictionaries of names and values;
	/// any may be null).
	/// </summary>
	public static Uri CombineUriParts(string uri, IDictionary clientFactors, IDictionary productFactors, IDictionary licenseFactors)
	{
		if(uri == null) return null;
		string result = Substitute(uri, clientFactors);
		result = Substitute(result, productFactors);
		result = Substitute(result, licenseFactors);
		return new Uri(result, UriKind.RelativeOrAbsolute);
	}

	private static string Substitute(string uri, IDictionary factors)
	{
		if(factors == null) return uri;
		foreach(DictionaryEntry entry in factors)
		{
			string value = entry.Value == null ? string.Empty : Uri.EscapeDataString(entry.Value.ToString());
			uri = uri.Replace("{" + entry.Key + "}", value);
		}
		return uri;
	}
#endregion

#region Browser and clipboard
	/// <summary>
	/// Opens the address in the user's browser. With showErrors, a failure is reported to the
	/// user; otherwise it is ignored. True when the browser was started.
	/// </summary>
	public static bool Open(string url, bool showErrors)
	{
		if(url == null || url.Length == 0) return false;
		try
		{
			ValidateUri(url, false);
			Process.Start(new ProcessStartInfo(url));
			return true;
		}
		catch(Exception ex)
		{
			if(showErrors) ErrorReporter.ShowError(ex);
			return false;
		}
	}

	/// <summary>
	/// Opens the address in the user's browser (Open, under the name the trial panel uses).
	/// </summary>
	public static bool StartDotNetBrowser(string url, bool showErrors)
	{
		return Open(url, showErrors);
	}

	/// <summary>
	/// Opens the address in the user's browser (Open, under the name the extension panel uses).
	/// </summary>
	public static bool cga(string url, bool showErrors)
	{
		return Open(url, showErrors);
	}

	/// <summary>
	/// Puts text on the clipboard in the given format; null clears the clipboard.
	/// </summary>
	public static void SetClipboardData(string format, string text)
	{
		if(text == null)
		{
			Clipboard.Clear();
			return;
		}
		DataObject data = new DataObject();
		data.SetData(format, text);
		Clipboard.SetDataObject(data, true);
	}

	/// <summary>
	/// The clipboard's data in the given format, or null.
	/// </summary>
	public static object GetClipboardData(string format)
	{
		IDataObject data = Clipboard.GetDataObject();
		if(data == null || !data.GetDataPresent(format)) return null;
		return data.GetData(format);
	}
#endregion
}
