using System;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;

/// <summary>
/// Looks up the text shown by the licensing engine and its forms. The text is kept in a string
/// table of the assembly; no table ships with this library, so a lookup gives back its key, and
/// the key is then formatted with the arguments as a composite format string.
/// </summary>
internal static class LocalizedText
{
	private static ResourceManager _table;
	private static bool _tableLoaded;

	/// <summary>
	/// The text for key, formatted with args.
	/// </summary>
	public static string Format(string key, params object[] args)
	{
		string text = GetString(key);
		if(text == null || args == null || args.Length == 0) return text;
		try
		{
			return string.Format(CultureInfo.CurrentCulture, text, args);
		}
		catch(FormatException)
		{
			return text;
		}
	}

	/// <summary>
	/// The text for key, formatted with args.
	/// </summary>
	public static string GetString(string key, object[] args)
	{
		return Format(key, args);
	}

	/// <summary>
	/// The text for key: the string table's entry, or the key itself when there is none.
	/// </summary>
	public static string GetString(string key)
	{
		if(key == null) return null;
		ResourceManager table = GetTable();
		if(table != null)
		{
			try
			{
				string text = table.GetString(key, CultureInfo.CurrentUICulture);
				if(text != null) return text;
			}
			catch(MissingManifestResourceException)
			{
			}
		}
		return key;
	}

	/// <summary>
	/// The text for a sentence written in English in the code.
	/// </summary>
	public static string Get(string text)
	{
		return GetString(text);
	}

	/// <summary>
	/// Replaces the text of a control (and, when recursive, of the controls inside it) with its
	/// looked-up text.
	/// </summary>
	public static void Apply(Control control, bool recursive)
	{
		if(control == null) return;
		if(control.Text != null && control.Text.Length > 0) control.Text = GetString(control.Text);
		if(!recursive) return;
		foreach(Control child in control.Controls)
			Apply(child, true);
	}

	private static ResourceManager GetTable()
	{
		if(!_tableLoaded)
		{
			string name = typeof(LocalizedText).Assembly.GetName().Name + ".Licensing";
			if(typeof(LocalizedText).Assembly.GetManifestResourceInfo(name + ".resources") != null)
				_table = new ResourceManager(name, typeof(LocalizedText).Assembly);
			_tableLoaded = true;
		}
		return _table;
	}
}
