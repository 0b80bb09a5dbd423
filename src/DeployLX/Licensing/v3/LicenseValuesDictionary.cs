using System;
using System.Collections;
using System.ComponentModel;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// Named string values kept with a license file, a license or a request. Keys are compared
	/// without regard to case. Every change raises Changed; once read-only, changes throw. Each is
	/// written as a Value element holding the value as text.
	/// </summary>
	[Serializable]
	internal sealed class LicenseValuesDictionary : NamedItemTable, IEnumerable
	{
		private bool _isReadOnly;

		/// <summary>
		/// Creates an empty dictionary.
		/// </summary>
		public LicenseValuesDictionary()
		{
		}

		/// <summary>
		/// The value under key, or null. Setting null removes it.
		/// </summary>
		public object this[string key]
		{
			get { return this.Items[key]; }
			set
			{
				CheckWritable();
				if(value == null)
				{
					if(!this.Items.ContainsKey(key)) return;
					object old = this.Items[key];
					this.Items.Remove(key);
					OnChanged(CollectionChangeAction.Remove, new DictionaryEntry(key, old));
					return;
				}
				this.Items[key] = value;
				OnChanged(CollectionChangeAction.Add, new DictionaryEntry(key, value));
			}
		}

		/// <summary>
		/// Adds a value; throws when the key is already there.
		/// </summary>
		public void Add(string key, string value)
		{
			CheckWritable();
			this.Items.Add(key, value);
			OnChanged(CollectionChangeAction.Add, new DictionaryEntry(key, value));
		}

		/// <summary>
		/// Removes every value.
		/// </summary>
		public override void Clear()
		{
			CheckWritable();
			base.Clear();
		}

		/// <summary>
		/// Makes the dictionary read-only.
		/// </summary>
		public void MakeReadOnly()
		{
			_isReadOnly = true;
		}

		/// <summary>
		/// Enumerates the values as DictionaryEntry items.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}

		private void CheckWritable()
		{
			if(_isReadOnly)
				throw new SecureLicenseException(Strings.CannotModifyReadOnlyObject);
		}

#region XML
		/// <summary>
		/// Value.
		/// </summary>
		protected override string ItemElementName
		{
			get { return "Value"; }
		}

		/// <summary>
		/// Sets the value read under its name.
		/// </summary>
		protected override void ReadItem(string name, string text)
		{
			this[name] = text;
		}

		/// <summary>
		/// The value as invariant text.
		/// </summary>
		protected override string FormatItem(object value)
		{
			return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}
#endregion
	}
}
