using System;
using System.Collections;
using System.ComponentModel;
using System.Xml;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// Named binary resources (images, documents) kept inside a license file or a license, served
	/// to the license forms through LicensedResourceHandler. Names are compared without regard to
	/// case; every change raises Changed.
	/// </summary>
	[Serializable]
	internal sealed class LicenseResourceCollection
	{
		private readonly Hashtable _resources = new Hashtable(StringComparer.OrdinalIgnoreCase);
		[NonSerialized]
		private ChangeHandler _changed;

		/// <summary>
		/// Creates an empty collection.
		/// </summary>
		public LicenseResourceCollection()
		{
		}

		/// <summary>
		/// Raised after a resource was added or removed.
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
		/// The bytes of the named resource, or null when there is none.
		/// </summary>
		public byte[] GetData(string name)
		{
			if(name == null) return null;
			return _resources[name] as byte[];
		}

		/// <summary>
		/// Removes every resource.
		/// </summary>
		public void Clear()
		{
			if(_resources.Count == 0) return;
			_resources.Clear();
			ChangeHandler handler = _changed;
			if(handler != null) handler(this, new ItemChangedEventArgs(CollectionChangeAction.Refresh, null));
		}

		private void Add(string name, byte[] data)
		{
			_resources[name] = data;
			ChangeHandler handler = _changed;
			if(handler != null) handler(this, new ItemChangedEventArgs(CollectionChangeAction.Add, name));
		}

		/// <summary>
		/// Reads the Resource children of the current element: a Name attribute and the bytes as
		/// base64 text. The element is consumed.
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
					if(reader.Name == "Resource")
					{
						string name = reader.GetAttribute("Name");
						if(name == null) return false;
						Add(name, Convert.FromBase64String(reader.ReadElementString()));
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
		/// Writes the resources as an element of the given name; nothing is written when empty.
		/// </summary>
		public void WriteToXml(XmlWriter writer, string elementName)
		{
			if(_resources.Count == 0) return;
			writer.WriteStartElement(elementName);
			foreach(DictionaryEntry entry in _resources)
			{
				writer.WriteStartElement("Resource");
				writer.WriteAttributeString("Name", (string)entry.Key);
				writer.WriteString(Convert.ToBase64String((byte[])entry.Value));
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
	}
}
