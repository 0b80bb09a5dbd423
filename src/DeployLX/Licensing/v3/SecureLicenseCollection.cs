using System;
using System.ComponentModel;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// The licenses of a license file, of a context or of a failed request. When the collection
	/// belongs to a license file, every license added to it is pointed at that file.
	/// </summary>
	[Serializable]
	internal sealed class SecureLicenseCollection : WithEventsCollection
	{
		private readonly LicenseFile _owner;

		/// <summary>
		/// Creates a collection that belongs to no file.
		/// </summary>
		public SecureLicenseCollection()
		{
		}

		/// <summary>
		/// Creates the collection of a license file.
		/// </summary>
		public SecureLicenseCollection(LicenseFile owner)
		{
			_owner = owner;
		}

		/// <summary>
		/// The license at index.
		/// </summary>
		public SecureLicense this[int index]
		{
			get { return (SecureLicense)this.InnerList[index]; }
		}

		/// <summary>
		/// The license with the given id, or null.
		/// </summary>
		public SecureLicense this[string licenseId]
		{
			get
			{
				foreach(SecureLicense license in this)
				{
					if(license.LicenseId == licenseId) return license;
				}
				return null;
			}
		}

		/// <summary>
		/// Adds a license and returns its index.
		/// </summary>
		public int Add(SecureLicense license)
		{
			return this.InnerList.Add(license);
		}

		/// <summary>
		/// Adds a license unless the collection already holds it.
		/// </summary>
		public void AddUnique(SecureLicense license)
		{
			if(!this.InnerList.Contains(license)) this.InnerList.Add(license);
		}

		/// <summary>
		/// Adds every license of another collection that this one does not hold yet.
		/// </summary>
		public void AddRange(SecureLicenseCollection licenses)
		{
			if(licenses == null) return;
			foreach(SecureLicense license in licenses)
				this.AddUnique(license);
		}

		/// <summary>
		/// True when the collection holds the license.
		/// </summary>
		public bool Contains(SecureLicense license)
		{
			return this.InnerList.Contains(license);
		}

		/// <summary>
		/// Points a license added to a file's collection at that file.
		/// </summary>
		protected override void OnChanged(ItemChangedEventArgs e)
		{
			SecureLicense license = e.Element as SecureLicense;
			if(_owner != null && license != null && e.Action == CollectionChangeAction.Add)
				license._licenseFile = _owner;
			base.OnChanged(e);
		}
	}
}
