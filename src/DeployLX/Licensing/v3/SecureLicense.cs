using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// One license of a license file: who it is for (id, serial number, product), the limits that
	/// must pass for it to be valid, and the signature that proves it was issued with the product's
	/// key. The limits may be stored sealed (encrypted with the product's serialization key); they
	/// are unsealed by the context before validation. Once validated, the license is read-only.
	/// </summary>
	[Serializable]
	internal sealed class SecureLicense : License, IChangeNotifier
	{
#region Fields
		/// <summary>
		/// The file the license was read from; set by the file and by SecureLicenseCollection.
		/// </summary>
		internal LicenseFile _licenseFile;
		/// <summary>
		/// Contexts still running delayed limits of this license; guarded by ActionDispatcher.SyncRoot.
		/// </summary>
		internal ArrayList _pendingContexts;
		/// <summary>
		/// True while the license sits in ActionDispatcher's cache.
		/// </summary>
		internal bool _isCached;
		private string _licenseId;
		private string _productName;
		private string _licenseAgreement;
		private string _agreementUrl;
		private string _reportUrl;
		private string _signature;
		private object _source;
		private GrantMode _grantMode;
		private bool _isTemplate;
		private bool _isReadOnly;
		private bool _hasUnsavedNonBinding;
		private bool _rejected;
		private byte[] _sealedLimits;
		private readonly LimitCollection _limits;
		private readonly StringCollection _purposes;
		private readonly SerialNumberInfo _serialNumberInfo;
		private readonly LicenseValuesDictionary _values;
		private readonly LicenseResourceCollection _resources;
		private readonly object _syncRoot = new object();
		[NonSerialized]
		private Hashtable _extended;
		[NonSerialized]
		private ChangedEventHandler _changed;
		private static readonly Hashtable _globals = Hashtable.Synchronized(new Hashtable());
#endregion

		/// <summary>
		/// Creates an empty license with a new id.
		/// </summary>
		public SecureLicense()
		{
			_licenseId = Guid.NewGuid().ToString("D");
			_limits = new LimitCollection(this, this);
			_limits.CollectionChanged += new ChangeHandler(Part_Changed);
			_purposes = new StringCollection();
			_purposes.CollectionChanged += new ChangeHandler(Part_Changed);
			_serialNumberInfo = new SerialNumberInfo(this);
			((IChangeNotifier)_serialNumberInfo).Changed += new ChangedEventHandler(Child_Changed);
			_values = new LicenseValuesDictionary();
			_values.Changed += new ChangeHandler(Part_Changed);
			_resources = new LicenseResourceCollection();
			_resources.Changed += new ChangeHandler(Part_Changed);
		}

#region Properties
		/// <summary>
		/// The serial number, which is the license key.
		/// </summary>
		public override string LicenseKey
		{
			get { return this.SerialNumber; }
		}

		/// <summary>
		/// The file the license was read from, or null.
		/// </summary>
		public LicenseFile LicenseFile
		{
			get { return _licenseFile; }
		}

		/// <summary>
		/// The unique id of the license.
		/// </summary>
		public string LicenseId
		{
			get { return _licenseId; }
		}

		/// <summary>
		/// The serial number, or null for a license without one.
		/// </summary>
		public string SerialNumber
		{
			get { return _serialNumberInfo.GetSerialNumber(); }
		}

		/// <summary>
		/// The name of the licensed product.
		/// </summary>
		public string ProductName
		{
			get { return _productName; }
		}

		/// <summary>
		/// The text of the license agreement, or null.
		/// </summary>
		public string LicenseAgreement
		{
			get { return _licenseAgreement; }
		}

		/// <summary>
		/// The address of the license agreement, or null.
		/// </summary>
		public string AgreementUrl
		{
			get { return _agreementUrl; }
		}

		/// <summary>
		/// The support server a failure report is sent to, or null for none.
		/// </summary>
		public string ReportUrl
		{
			get { return _reportUrl; }
		}

		/// <summary>
		/// The signature: base64 RSA signature followed by the base64 key suffix.
		/// </summary>
		public string Signature
		{
			get { return _signature; }
		}

		/// <summary>
		/// Where the license was found; a cached license without a source is never reused.
		/// </summary>
		public object Source
		{
			get { return _source; }
			set { _source = value; }
		}

		/// <summary>
		/// When the limits are granted.
		/// </summary>
		public GrantMode GrantMode
		{
			get { return _grantMode; }
		}

		/// <summary>
		/// The purposes the license serves; empty means any.
		/// </summary>
		public StringCollection Purposes
		{
			get { return _purposes; }
		}

		/// <summary>
		/// The limits that must pass for the license to be valid.
		/// </summary>
		public LimitCollection Limits
		{
			get { return _limits; }
		}

		/// <summary>
		/// Lookups of the license's limits by type.
		/// </summary>
		public LimitProfile Profile
		{
			get { return new LimitProfile(_limits); }
		}

		/// <summary>
		/// The resources the license carries.
		/// </summary>
		public LicenseResourceCollection Resources
		{
			get { return _resources; }
		}

		/// <summary>
		/// A value stored with the license, or null.
		/// </summary>
		public object this[string key]
		{
			get { return _values[key]; }
		}

		/// <summary>
		/// True for the template license a file uses to fill new licenses.
		/// </summary>
		public bool IsTemplate
		{
			get { return _isTemplate; }
			set { _isTemplate = value; }
		}

		/// <summary>
		/// True while the license is being created: it is not signed yet.
		/// </summary>
		public bool IsCreation
		{
			get { return _signature == null || _signature.Length == 0; }
		}

		/// <summary>
		/// State kept for this license while the process runs (monitors, use trackers, markers).
		/// </summary>
		public Hashtable Extended
		{
			get
			{
				if(_extended == null) _extended = Hashtable.Synchronized(new Hashtable());
				return _extended;
			}
		}

		/// <summary>
		/// State shared by all licenses while the process runs.
		/// </summary>
		public Hashtable Globals
		{
			get { return _globals; }
		}

		/// <summary>
		/// The object to lock while changing the license's state.
		/// </summary>
		public object SyncRoot
		{
			get { return _syncRoot; }
		}

		/// <summary>
		/// A copy of the license as XML text, which CloneFrom reads back.
		/// </summary>
		public object Out
		{
			get { return ToXmlString(LicenseSigner.Complete, null); }
		}

		/// <summary>
		/// True while the limits are sealed.
		/// </summary>
		public bool IsSealed
		{
			get { return _sealedLimits != null; }
		}

		/// <summary>
		/// True once the license was found tampered with and must not be used.
		/// </summary>
		public bool IsRejected
		{
			get { return _rejected; }
		}

		/// <summary>
		/// True when the license has no file of its own, so it is named after the licensed assembly.
		/// </summary>
		public bool IsEmbedded
		{
			get { return _licenseFile == null || _licenseFile.Location == null; }
		}
#endregion

#region Names used by the license panels
		/// <summary>
		/// The serial number's format and value (SerialNumberInfo), under the name the panels use.
		/// </summary>
		public SerialNumberInfo U()
		{
			return _serialNumberInfo;
		}

		/// <summary>
		/// The serial number (SerialNumber), under the name the panels use.
		/// </summary>
		public string V()
		{
			return this.SerialNumber;
		}
#endregion

#region Change notification and editing
		event ChangedEventHandler IChangeNotifier.Changed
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
		/// Makes the license, its limits and its values read-only.
		/// </summary>
		public void MakeReadOnly()
		{
			if(_isReadOnly) return;
			foreach(Limit limit in _limits)
				((IChangeNotifier)limit).MakeReadOnly();
			_limits.MakeReadOnly();
			_purposes.MakeReadOnly();
			_values.MakeReadOnly();
			_isReadOnly = true;
		}

		/// <summary>
		/// Throws when the license is read-only.
		/// </summary>
		public void ThrowIfNotEditable()
		{
			if(_isReadOnly)
				throw new SecureLicenseException(Strings.CannotModifyReadOnlyObject);
		}

		/// <summary>
		/// Records whether the license has changes that are not bound by its signature and not
		/// saved yet.
		/// </summary>
		public void SetHasUnsavedNonBinding(bool value)
		{
			_hasUnsavedNonBinding = value;
		}

		/// <summary>
		/// Marks the license as tampered with; it is refused from then on. The reason is kept in
		/// the license's state.
		/// </summary>
		public void CancelExitCode(object reason)
		{
			_rejected = true;
			this.Extended["Rejected"] = reason == null ? (object)true : reason;
		}

		/// <summary>
		/// Takes over the signature of a fresh copy of this license returned by a license server.
		/// </summary>
		public void RefreshUID(SecureLicense other)
		{
			if(other == null || other._licenseId != _licenseId) return;
			_signature = other._signature;
			OnChanged("Signature");
		}

		private void OnChanged(string propertyName)
		{
			if(_changed != null)
			{
				CollectionChangeArgs e = new CollectionChangeArgs(propertyName, this);
				e.ItemStack.Push(this);
				_changed(this, e);
			}
		}

		private void Part_Changed(object sender, ItemChangedEventArgs e)
		{
			if(_changed != null)
			{
				CollectionChangeArgs args = new CollectionChangeArgs(null, this, e.Element, e.Action);
				args.ItemStack.Push(sender);
				_changed(this, args);
			}
			if(sender == _limits)
			{
				IChangeNotifier limit = e.Element as IChangeNotifier;
				if(limit != null)
				{
					if(e.Action == CollectionChangeAction.Add) limit.Changed += new ChangedEventHandler(Child_Changed);
					else if(e.Action == CollectionChangeAction.Remove) limit.Changed -= new ChangedEventHandler(Child_Changed);
				}
			}
		}

		private void Child_Changed(object sender, CollectionChangeArgs e)
		{
			e.ItemStack.Push(sender);
			if(_changed != null) _changed(this, e);
		}
#endregion

#region Sealing
		/// <summary>
		/// Decrypts the sealed limits with the serialization key and reads them into Limits.
		/// </summary>
		public void Unseal(byte[] key)
		{
			if(_sealedLimits == null) return;
			byte[] plain;
			using(RijndaelManaged rijndael = new RijndaelManaged())
			{
				rijndael.IV = new byte[16];
				rijndael.Key = key;
				plain = rijndael.CreateDecryptor().TransformFinalBlock(_sealedLimits, 0, _sealedLimits.Length);
			}
			XmlTextReader reader = new XmlTextReader(new MemoryStream(plain, false));
			reader.XmlResolver = null;
			reader.MoveToContent();
			_limits.Clear();
			if(!ReadLimits(reader)) throw new SecureLicenseException("The limits of license {0} could not be read.", new object[] { _licenseId });
			reader.Close();
			Array.Clear(plain, 0, plain.Length);
			_sealedLimits = null;
		}

		/// <summary>
		/// Encrypts the limits with the serialization key, so they are stored sealed.
		/// </summary>
		public void Seal(byte[] key)
		{
			byte[] plain;
			using(MemoryStream stream = new MemoryStream())
			{
				XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding(false));
				WriteLimits(writer, LicenseSigner.Complete);
				writer.Flush();
				plain = stream.ToArray();
			}
			using(RijndaelManaged rijndael = new RijndaelManaged())
			{
				rijndael.IV = new byte[16];
				rijndael.Key = key;
				_sealedLimits = rijndael.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
			}
			Array.Clear(plain, 0, plain.Length);
		}
#endregion

#region XML
		/// <summary>
		/// Reads the license element the reader is on and consumes it. Sealed limits are kept
		/// sealed unless a key is given, in which case they are unsealed at once.
		/// </summary>
		public void ReadNativeXmlDeserialized(XmlReader reader, byte[] key)
		{
			_licenseId = reader.GetAttribute("Id");
			if(_licenseId == null) _licenseId = Guid.NewGuid().ToString("D");
			_productName = reader.GetAttribute("Product");
			_agreementUrl = reader.GetAttribute("AgreementUrl");
			_reportUrl = reader.GetAttribute("ReportUrl");
			_signature = reader.GetAttribute("Signature");
			string value = reader.GetAttribute("GrantMode");
			_grantMode = value == null ? GrantMode.DuringValidation : (GrantMode)ValueConverter.ParseInt32(value);
			_sealedLimits = null;
			_limits.Clear();
			_purposes.Clear();
			_values.Clear();
			_resources.Clear();
			if(!XmlChildReader.Enter(reader)) return;
			while(XmlChildReader.MoveToNextChild(reader))
			{
				switch(reader.Name)
				{
					case "Agreement":
						_licenseAgreement = reader.ReadElementString();
						continue;
					case "Purposes":
						if(!_purposes.ReadFromXml(reader, null, "Purposes", "Purpose", false)) throw new SecureLicenseException("The purposes of license {0} could not be read.", new object[] { _licenseId });
						continue;
					case "SerialNumberInfo":
						if(!_serialNumberInfo.LoadFromXml(reader)) throw new SecureLicenseException("The serial number of license {0} could not be read.", new object[] { _licenseId });
						continue;
					case "Values":
						_values.ReadFromXml(reader);
						continue;
					case "Resources":
						_resources.ReadFromXml(reader);
						continue;
					case "Limits":
						if(!ReadLimits(reader)) throw new SecureLicenseException("The limits of license {0} could not be read.", new object[] { _licenseId });
						continue;
					case "SealedLimits":
						_sealedLimits = Convert.FromBase64String(reader.ReadElementString());
						continue;
				}
				reader.Skip();
			}
			if(key != null && _sealedLimits != null) Unseal(key);
		}

		private bool ReadLimits(XmlReader reader)
		{
			if(!XmlChildReader.Enter(reader)) return true;
			while(XmlChildReader.MoveToNextChild(reader))
			{
				if(reader.Name == Limit.LimitElementName)
				{
					Limit limit = Limit.ReadLimit(reader, this);
					if(limit == null) return false;
					_limits.AddLimit(limit);
					continue;
				}
				reader.Skip();
			}
			return true;
		}

		private void WriteLimits(XmlWriter writer, LicenseSigner signing)
		{
			writer.WriteStartElement("Limits");
			foreach(Limit limit in _limits)
			{
				if(!limit.WriteLimit(writer, signing))
					throw new SecureLicenseException("The limit {0} could not be written.", new object[] { limit.Name });
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the license element. With the serialization key the limits are written sealed;
		/// without it, as they are. The signature is written with them; the signed form (see
		/// WriteSignedXml) leaves it out.
		/// </summary>
		internal void WriteToXml(XmlWriter writer, LicenseSigner signing, byte[] key)
		{
			writer.WriteStartElement(StringDecoder.Decode("ᒵᓒᓌᓎᓗᓜᓎ"));
			writer.WriteAttributeString("Id", _licenseId);
			if(_productName != null) writer.WriteAttributeString("Product", _productName);
			if(_agreementUrl != null) writer.WriteAttributeString("AgreementUrl", _agreementUrl);
			if(_reportUrl != null) writer.WriteAttributeString("ReportUrl", _reportUrl);
			if(_grantMode != GrantMode.DuringValidation) writer.WriteAttributeString("GrantMode", ((int)_grantMode).ToString(System.Globalization.CultureInfo.InvariantCulture));
			if(_signature != null) writer.WriteAttributeString("Signature", _signature);
			if(_licenseAgreement != null) writer.WriteElementString("Agreement", _licenseAgreement);
			if(_purposes.Count > 0)
			{
				writer.WriteStartElement("Purposes");
				foreach(string purpose in _purposes)
					writer.WriteElementString("Purpose", purpose);
				writer.WriteEndElement();
			}
			_serialNumberInfo.WriteToXml(writer, signing);
			_values.WriteToXml(writer, "Values");
			_resources.WriteToXml(writer, "Resources");
			if(_sealedLimits != null)
			{
				writer.WriteElementString("SealedLimits", Convert.ToBase64String(_sealedLimits));
			}
			else if(key != null)
			{
				Seal(key);
				writer.WriteElementString("SealedLimits", Convert.ToBase64String(_sealedLimits));
				_sealedLimits = null;
			}
			else
			{
				WriteLimits(writer, signing);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the form of the license that the signature covers: everything but the signature,
		/// with the limits unsealed. The mode is the serialization version (2).
		/// </summary>
		public void WriteSignedXml(XmlWriter writer, int mode, byte[] key)
		{
			if(_sealedLimits != null && key != null) Unseal(key);
			string signature = _signature;
			_signature = null;
			WriteToXml(writer, LicenseSigner.Default, null);
			_signature = signature;
		}

		/// <summary>
		/// The license element as text.
		/// </summary>
		internal string ToXmlString(LicenseSigner signing, byte[] key)
		{
			StringWriter text = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
			XmlTextWriter writer = new XmlTextWriter(text);
			WriteToXml(writer, signing, key);
			writer.Flush();
			return text.ToString();
		}

		/// <summary>
		/// Makes this license a copy of another: source is the Out text of that license.
		/// </summary>
		public void CloneFrom(object source)
		{
			string xml = source as string;
			if(xml == null) throw new ArgumentException("source");
			XmlTextReader reader = new XmlTextReader(xml, XmlNodeType.Element, null);
			reader.XmlResolver = null;
			reader.MoveToContent();
			ReadNativeXmlDeserialized(reader, null);
			reader.Close();
		}
#endregion

		/// <summary>
		/// Releases the limits; the license can no longer be validated.
		/// </summary>
		public override void Dispose()
		{
			_isCached = false;
			foreach(Limit limit in _limits)
				limit.Dispose();
			if(_extended != null) _extended.Clear();
		}

		/// <summary>
		/// The product and the serial number.
		/// </summary>
		public override string ToString()
		{
			return string.Concat(_productName, " ", this.SerialNumber);
		}
	}
}
