using System;
using System.Collections;
using System.ComponentModel;
using System.Xml;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// Named string values kept with a license file, a license or a request. Keys are compared
	/// without regard to case. Every change raises Changed; once read-only, changes throw.
	/// </summary>
	[Serializable]
	internal sealed class LicenseValuesDictionary : IEnumerable
	{
		private readonly Hashtable _values = new Hashtable(StringComparer.OrdinalIgnoreCase);
		private bool _isReadOnly;
		[NonSerialized]
		private ChangeHandler _changed;

		/// <summary>
		/// Creates an empty dictionary.
		/// </summary>
		public LicenseValuesDictionary()
		{
		}

		/// <summary>
		/// Raised after a value was added, replaced or removed.
		/// </summary>
		public event ChangeHandler Changed
		{
			add
			{
				lock(this)
				{
					_changed += value;
				}
			}
			remove
			{
				lock(this)
				{
					_changed -= value;
				}
			}
		}

		/// <summary>
		/// The value under key, or null. Setting null removes it.
		/// </summary>
		public object this[string key]
		{
			get { return _values[key]; }
			set
			{
				CheckWritable();
				if(value == null)
				{
					if(!_values.ContainsKey(key)) return;
					object old = _values[key];
					_values.Remove(key);
					OnChanged(CollectionChangeAction.Remove, new DictionaryEntry(key, old));
					return;
				}
				_values[key] = value;
				OnChanged(CollectionChangeAction.Add, new DictionaryEntry(key, value));
			}
		}

		/// <summary>
		/// Adds a value; throws when the key is already there.
		/// </summary>
		public void Add(string key, string value)
		{
			CheckWritable();
			_values.Add(key, value);
			OnChanged(CollectionChangeAction.Add, new DictionaryEntry(key, value));
		}

		/// <summary>
		/// Removes every value.
		/// </summary>
		public void Clear()
		{
			CheckWritable();
			if(_values.Count == 0) return;
			_values.Clear();
			OnChanged(CollectionChangeAction.Refresh, null);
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
			return _values.GetEnumerator();
		}

		private void CheckWritable()
		{
			if(_isReadOnly)
				throw new SecureLicenseException(Strings.CannotModifyReadOnlyObject);
		}

		private void OnChanged(CollectionChangeAction action, object element)
		{
			ChangeHandler handler = _changed;
			if(handler != null) handler(this, new ItemChangedEventArgs(action, element));
		}

		/// <summary>
		/// Reads the values of the current element, written by WriteToXml as Value children with
		/// a Name attribute and the value as text. The values read are added to those present.
		/// The element is consumed.
		/// </summary>
		public bool ReadFromXml(XmlReader reader)
		{
			if(reader.IsEmptyElement)
			{
				reader.Read();
				return true;
			}
			reader.Read();
			while(!reader.EOF)
			{
				reader.MoveToContent();
				if(reader.IsStartElement())
				{
					if(reader.Name == "Value")
					{
						string name = reader.GetAttribute("Name");
						if(name == null) return false;
						this[name] = reader.ReadElementString();
						continue;
					}
					reader.Skip();
				}
				else
				{
					reader.Read();
					break;
				}
			}
			return true;
		}

		/// <summary>
		/// Writes the values as an element of the given name; nothing is written when empty.
		/// </summary>
		public void WriteToXml(XmlWriter writer, string elementName)
		{
			if(_values.Count == 0) return;
			writer.WriteStartElement(elementName);
			foreach(DictionaryEntry entry in _values)
			{
				writer.WriteStartElement("Value");
				writer.WriteAttributeString("Name", (string)entry.Key);
				writer.WriteString(Convert.ToString(entry.Value, System.Globalization.CultureInfo.InvariantCulture));
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
	}
}
