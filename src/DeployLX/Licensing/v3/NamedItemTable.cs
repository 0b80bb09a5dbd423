using System;
using System.Collections;
using System.ComponentModel;
using System.Xml;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// The base of the named items kept with a license file or a license (LicenseValuesDictionary,
	/// LicenseResourceCollection): names are compared without regard to case, every change raises
	/// Changed, and the items are read and written as child elements with a Name attribute and the
	/// value as text.
	/// </summary>
	[Serializable]
	internal abstract class NamedItemTable
	{
		private readonly Hashtable _items = new Hashtable(StringComparer.OrdinalIgnoreCase);
		[NonSerialized]
		private ChangeHandler _changed;

		/// <summary>
		/// Creates an empty table.
		/// </summary>
		protected NamedItemTable()
		{
		}

		/// <summary>
		/// Raised after an item was added, replaced or removed.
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
		/// The items by name.
		/// </summary>
		protected Hashtable Items
		{
			get { return _items; }
		}

		/// <summary>
		/// The name of the child element that holds one item.
		/// </summary>
		protected abstract string ItemElementName { get; }

		/// <summary>
		/// Stores an item read by ReadFromXml.
		/// </summary>
		protected abstract void ReadItem(string name, string text);

		/// <summary>
		/// The text an item's value is written as.
		/// </summary>
		protected abstract string FormatItem(object value);

		/// <summary>
		/// Removes every item.
		/// </summary>
		public virtual void Clear()
		{
			if(_items.Count == 0) return;
			_items.Clear();
			OnChanged(CollectionChangeAction.Refresh, null);
		}

		/// <summary>
		/// Raises Changed.
		/// </summary>
		protected void OnChanged(CollectionChangeAction action, object element)
		{
			ChangeHandler handler = _changed;
			if(handler != null) handler(this, new ItemChangedEventArgs(action, element));
		}

		/// <summary>
		/// Reads the items of the current element, written by WriteToXml: item children with a
		/// Name attribute and the value as text. The items read are added to those present.
		/// The element is consumed.
		/// </summary>
		public bool ReadFromXml(XmlReader reader)
		{
			if(!XmlChildReader.Enter(reader)) return true;
			while(XmlChildReader.MoveToNextChild(reader))
			{
				if(reader.Name == ItemElementName)
				{
					string name = reader.GetAttribute("Name");
					if(name == null) return false;
					ReadItem(name, reader.ReadElementString());
					continue;
				}
				reader.Skip();
			}
			return true;
		}

		/// <summary>
		/// Writes the items as an element of the given name; nothing is written when empty.
		/// </summary>
		public void WriteToXml(XmlWriter writer, string elementName)
		{
			if(_items.Count == 0) return;
			writer.WriteStartElement(elementName);
			foreach(DictionaryEntry entry in _items)
			{
				writer.WriteStartElement(ItemElementName);
				writer.WriteAttributeString("Name", (string)entry.Key);
				writer.WriteString(FormatItem(entry.Value));
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
	}
}
