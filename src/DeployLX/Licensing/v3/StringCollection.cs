using System;
using System.Collections;
using System.Xml;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// A list of strings that reports its changes (see WithEventsCollection) and can read itself
	/// from a list element of item elements.
	/// </summary>
	[Serializable]
	internal sealed class StringCollection : WithEventsCollection
	{
		/// <summary>
		/// Creates an empty list.
		/// </summary>
		public StringCollection()
		{
		}

		/// <summary>
		/// The string at index.
		/// </summary>
		public string this[int index]
		{
			get { return (string)this.InnerList[index]; }
			set { this.InnerList[index] = value; }
		}

		/// <summary>
		/// Adds a string and returns its index.
		/// </summary>
		public int Add(string value)
		{
			return this.InnerList.Add(value);
		}

		/// <summary>
		/// Adds each string of the array; a null array adds nothing.
		/// </summary>
		public void AddRange(string[] values)
		{
			if(values == null) return;
			foreach(string value in values)
				this.Add(value);
		}

		/// <summary>
		/// Inserts a string at index.
		/// </summary>
		public void Insert(int index, string value)
		{
			this.InnerList.Insert(index, value);
		}

		/// <summary>
		/// Removes the first occurrence of a string.
		/// </summary>
		public void Remove(string value)
		{
			this.InnerList.Remove(value);
		}

		/// <summary>
		/// Removes the string at index.
		/// </summary>
		public void RemoveAt(int index)
		{
			this.InnerList.RemoveAt(index);
		}

		/// <summary>
		/// True when the list holds the string.
		/// </summary>
		public bool Contains(string value)
		{
			return this.InnerList.Contains(value);
		}

		/// <summary>
		/// Copies the strings into an array from index on.
		/// </summary>
		public void CopyTo(string[] array, int index)
		{
			this.InnerList.CopyTo(array, index);
		}

		/// <summary>
		/// Reads the items of a list element: &lt;listElement&gt;&lt;itemElement&gt;text&lt;/itemElement&gt;…
		/// When valueAttribute is given, an item's value is that attribute rather than its text.
		/// Without append, the list is cleared first. The list element is consumed.
		/// </summary>
		public bool ReadFromXml(XmlReader reader, string valueAttribute, string listElement, string itemElement, bool append)
		{
			if(reader.Name != listElement) return false;
			if(!append) this.Clear();
			if(!XmlChildReader.Enter(reader)) return true;
			while(XmlChildReader.MoveToNextChild(reader))
			{
				if(reader.Name == itemElement)
				{
					if(valueAttribute != null)
					{
						string value = reader.GetAttribute(valueAttribute);
						if(value == null) return false;
						this.Add(value);
						reader.Skip();
					}
					else
					{
						this.Add(reader.ReadElementString());
					}
					continue;
				}
				reader.Skip();
			}
			return true;
		}

	}
}
