using System;
using System.Globalization;
using System.Xml;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// A limit with a value that can be extended: a number of uses or seconds. An extension comes
	/// either from a code typed in by the user (ExtendByCode) or from an extension server
	/// (ExtendAtServerAsync). Once extended, the new value is kept as a persistent value.
	/// </summary>
	[Serializable]
	internal abstract class ExtendableLimit2 : Limit
	{
#region Fields
		private int _extendableValue;
		private int _minExtendableValue;
		private StringCollection _servers;
		private bool _canExtendByCode;
		private string _codeMask;
		private string _purchaseUrl;
		private bool _isSubscription;
		private bool _useExtensionForm;
		/// <summary>
		/// What a use limit counts; assigned by UseLimit.
		/// </summary>
		protected UseLimitType _useLimitType;
#endregion

		/// <summary>
		/// Creates the limit with an empty server list.
		/// </summary>
		protected ExtendableLimit2()
		{
			_servers = new StringCollection();
			_servers.CollectionChanged += new ChangeHandler(Servers_Changed);
			_useExtensionForm = true;
		}

		private void Servers_Changed(object sender, ItemChangedEventArgs e)
		{
			OnPropertyChanged(sender, "Servers", e);
		}

#region Properties
		/// <summary>
		/// The value the limit allows, after any extension.
		/// </summary>
		public int ExtendableValue
		{
			get
			{
				object extended = GetPersistentValue("ExtendedValue", null, 3);
				if(extended != null && (int)extended > _extendableValue) return (int)extended;
				return _extendableValue;
			}
			set
			{
				CheckReadOnly();
				_extendableValue = value;
			}
		}

		/// <summary>
		/// The value the limit starts from (the lower end of its range).
		/// </summary>
		public int MinExtendableValue
		{
			get { return _minExtendableValue; }
		}

		/// <summary>
		/// The extension servers that may extend the limit.
		/// </summary>
		public StringCollection Servers
		{
			get { return _servers; }
		}

		/// <summary>
		/// True when the limit can be extended at all, by a server or by a code.
		/// </summary>
		public bool CanExtend
		{
			get { return _servers.Count > 0 || _canExtendByCode; }
		}

		/// <summary>
		/// True when the user may type in an extension code.
		/// </summary>
		public bool CanExtendByCode
		{
			get { return _canExtendByCode; }
		}

		/// <summary>
		/// The input mask of an extension code, or null for the default.
		/// </summary>
		public string CodeMask
		{
			get { return _codeMask; }
		}

		/// <summary>
		/// Where the user can buy an extension.
		/// </summary>
		public string PurchaseUrl
		{
			get { return _purchaseUrl; }
		}

		/// <summary>
		/// True when the extension is a renewable subscription.
		/// </summary>
		public bool IsSubscription
		{
			get { return _isSubscription; }
		}

		/// <summary>
		/// True when an expired limit shows the extension form.
		/// </summary>
		public bool UseExtensionForm
		{
			get { return _useExtensionForm; }
		}
#endregion

#region Extension
		/// <summary>
		/// The value used so far (uses counted, seconds elapsed).
		/// </summary>
		protected internal virtual int GetCurrentValue()
		{
			return 0;
		}

		/// <summary>
		/// True when the value used has reached maxAmount (-1 for the allowed value).
		/// </summary>
		protected virtual bool CheckLimitReached(int maxAmount)
		{
			return GetCurrentValue() >= (maxAmount == -1 ? ExtendableValue : maxAmount);
		}

		/// <summary>
		/// A sentence telling how much of the limit is left.
		/// </summary>
		public virtual string GetUseDescription(LicenseContext context)
		{
			return LocalizedText.Format("{0} of {1} used.", new object[] { GetCurrentValue(), ExtendableValue });
		}

		/// <summary>
		/// The range of the limit and the value used so far.
		/// </summary>
		public void GetUseRange(LicenseContext context, out int low, out int high, out int value)
		{
			low = _minExtendableValue;
			high = ExtendableValue;
			value = Math.Min(Math.Max(GetCurrentValue(), low), high);
		}

		/// <summary>
		/// True once the limit has been extended beyond the value its license gives.
		/// </summary>
		public bool IsExtended()
		{
			return GetPersistentValue("ExtendedValue", null, 3) != null;
		}

		/// <summary>
		/// Tries to extend the limit when it has run out: through the extension servers, without
		/// showing anything. True when the limit was extended.
		/// </summary>
		public bool AttemptExtension(LicenseContext context)
		{
			if(_servers.Count == 0) return false;
			ValidationWorker worker = ExtendAtServerAsync(context, false, null);
			return Limit.IsSuccess(worker.GetResult());
		}

		/// <summary>
		/// Checks an extension code against this limit and, when it is good, extends the limit to
		/// the value it carries.
		/// </summary>
		public bool ExtendByCode(LicenseContext context, string code)
		{
			SecurityChecks.ThrowIfNull(context, "context");
			if(!_canExtendByCode || code == null || code.Length == 0)
			{
				context.ReportError("The extension code is not valid for this limit.", this, new object[0]);
				return false;
			}
			int value;
			if(!context.TryValidate(code, this, out value)) return false;
			if(value <= ExtendableValue)
			{
				context.ReportError("The extension code is not valid for this limit.", this, new object[0]);
				return false;
			}
			SetPersistentValue("ExtendedValue", value, 3);
			FireChanged("ExtendableValue");
			return true;
		}

		/// <summary>
		/// Asks the extension servers, on a worker thread, to extend the limit to the value of
		/// the signed copy of the license a server sends back. done is called when the worker
		/// ends, whatever the result.
		/// </summary>
		public ValidationWorker ExtendAtServerAsync(LicenseContext context, bool reportError, EventHandler done)
		{
			return new ValidationWorker(new ValidationMethod(ExtendAtServers), context, reportError, null, done);
		}

		private ValidationResult ExtendAtServers(LicenseContext context, bool reportError, object[] args)
		{
			LicenseValuesDictionary values = new LicenseValuesDictionary();
			values["LimitId"] = this.Id;
			values["Key"] = context.ComputeKey(this);
			foreach(string server in _servers)
			{
				ServerResult result = context.ValidationManager.Send("Extend", server, this, this.License, values, reportError);
				ExtendableLimit2 copy = result.CopyLicense == null ? null : result.CopyLicense.Limits.FindLimitByName(this.Id) as ExtendableLimit2;
				if(result.Success && !result.Declined && copy != null && copy.ExtendableValue > ExtendableValue && context.ComputeStatus(result.CopyLicense) == aX.Valid)
				{
					SetPersistentValue("ExtendedValue", copy.ExtendableValue, 3);
					FireChanged("ExtendableValue");
					return ValidationResult.Valid;
				}
				if(reportError)
					context.ReportError("The extension server could not extend the limit.", this, result.Exception, ErrorSeverity.Normal, new object[] { server });
			}
			return ValidationResult.Invalid;
		}
#endregion

#region XML
		/// <summary>
		/// Reads the extension settings from the limit element's attributes.
		/// </summary>
		protected override bool ReadFromXml(XmlReader reader)
		{
			string value = reader.GetAttribute("Value");
			_extendableValue = value == null ? 0 : ValueConverter.ParseInt32(value);
			value = reader.GetAttribute("MinValue");
			_minExtendableValue = value == null ? 0 : ValueConverter.ParseInt32(value);
			_canExtendByCode = reader.GetAttribute("CanExtendByCode") == "true";
			_codeMask = reader.GetAttribute("CodeMask");
			_purchaseUrl = reader.GetAttribute("PurchaseUrl");
			_isSubscription = reader.GetAttribute("IsSubscription") == "true";
			_useExtensionForm = reader.GetAttribute("UseExtensionForm") != "false";
			_servers.Clear();
			return base.ReadFromXml(reader);
		}

		/// <summary>
		/// Writes the extension settings as attributes; defaults are left out.
		/// </summary>
		protected override bool WriteToXml(XmlWriter writer, LicenseSigner signing)
		{
			writer.WriteAttributeString("Value", _extendableValue.ToString(CultureInfo.InvariantCulture));
			if(_minExtendableValue != 0) writer.WriteAttributeString("MinValue", _minExtendableValue.ToString(CultureInfo.InvariantCulture));
			if(_canExtendByCode) writer.WriteAttributeString("CanExtendByCode", "true");
			if(_codeMask != null) writer.WriteAttributeString("CodeMask", _codeMask);
			if(_purchaseUrl != null) writer.WriteAttributeString("PurchaseUrl", _purchaseUrl);
			if(_isSubscription) writer.WriteAttributeString("IsSubscription", "true");
			if(!_useExtensionForm) writer.WriteAttributeString("UseExtensionForm", "false");
			return base.WriteToXml(writer, signing);
		}
#endregion
	}

	/// <summary>
	/// The name TimeLimit and UseLimit derive from; the same class as ExtendableLimit2.
	/// </summary>
	[Serializable]
	internal abstract class ExtendableLimit : ExtendableLimit2
	{
	}
}
