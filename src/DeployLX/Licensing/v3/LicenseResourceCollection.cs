using System;
using System.ComponentModel;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// Named binary resources (images, documents) kept inside a license file or a license, served
	/// to the license forms through LicensedResourceHandler. Names are compared without regard to
	/// case; every change raises Changed. Each is written as a Resource element holding the bytes
	/// as base64 text.
	/// </summary>
	[Serializable]
	internal sealed class LicenseResourceCollection : NamedItemTable
	{
		/// <summary>
		/// Creates an empty collection.
		/// </summary>
		public LicenseResourceCollection()
		{
		}

		/// <summary>
		/// The bytes of the named resource, or null when there is none.
		/// </summary>
		public byte[] GetData(string name)
		{
			if(name == null) return null;
			return this.Items[name] as byte[];
		}

		private void Add(string name, byte[] data)
		{
			this.Items[name] = data;
			OnChanged(CollectionChangeAction.Add, name);
		}

#region XML
		/// <summary>
		/// Resource.
		/// </summary>
		protected override string ItemElementName
		{
			get { return "Resource"; }
		}

		/// <summary>
		/// Adds the resource whose bytes are the base64 text.
		/// </summary>
		protected override void ReadItem(string name, string text)
		{
			Add(name, Convert.FromBase64String(text));
		}

		/// <summary>
		/// The bytes as base64 text.
		/// </summary>
		protected override string FormatItem(object value)
		{
			return Convert.ToBase64String((byte[])value);
		}
#endregion
	}
}
