using System;
using System.ComponentModel;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// A property-grid category given by a localization key, with the plain name as fallback.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	internal sealed class ExtensibleCategoryAttribute : CategoryAttribute
	{
		private string _name;

		/// <summary>
		/// Creates the attribute from a localization key and the category shown when the key has
		/// no text.
		/// </summary>
		public ExtensibleCategoryAttribute(string key, string name) : base(key)
		{
			_name = name;
		}

		/// <summary>
		/// Looks the key up in the localized texts, falling back to the plain name.
		/// </summary>
		protected override string GetLocalizedString(string value)
		{
			string text = LocalizedText.GetString(value);
			if (text == null || text.Length == 0)
				return _name;
			return text;
		}
	}
}
