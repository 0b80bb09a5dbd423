using System;
using System.Globalization;
using System.Xml;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// A limit that requires the license to be activated on the machine, online through one of
	/// the activation servers or by hand with an activation code. Until then the user may postpone
	/// the activation for a number of days from the first use.
	/// </summary>
	[Serializable]
	internal sealed class ActivationLimit : SuperFormLimit
	{
#region Fields
		private UriCollection _servers;
		private bool _allowManualActivation;
		private bool _requireOnlineActivation;
		private bool _restricted;
		private bool _legacyMode;
		private int _delay;
		private int _postponeDays;
		private string _logo;
		private string _machineProfile;
#endregion

		/// <summary>
		/// Creates an activation limit that allows manual activation.
		/// </summary>
		public ActivationLimit()
		{
			_servers = new UriCollection();
			_servers.CollectionChanged += new ChangeHandler(Servers_Changed);
			_allowManualActivation = true;
			_shouldShowForm = FormDisplayMode.WhenInvalid;
		}

		private void Servers_Changed(object sender, ItemChangedEventArgs e)
		{
			OnPropertyChanged(sender, "Servers", e);
		}

#region Properties
		/// <summary>
		/// A sentence telling what the limit does.
		/// </summary>
		public override string Description
		{
			get { return LocalizedText.GetString("ActivationLimit_Description"); }
		}

		/// <summary>
		/// The display name of the limit.
		/// </summary>
		public override string Name
		{
			get { return "Activation"; }
		}

		/// <summary>
		/// The activation servers.
		/// </summary>
		public UriCollection Servers
		{
			get { return _servers; }
		}

		/// <summary>
		/// True when an activation code may be typed in by hand.
		/// </summary>
		public bool AllowManualActivation
		{
			get { return _allowManualActivation; }
		}

		/// <summary>
		/// True when only online activation is accepted.
		/// </summary>
		public bool RequireOnlineActivation
		{
			get { return _requireOnlineActivation; }
		}

		/// <summary>
		/// True when the user may not move on without activating.
		/// </summary>
		public bool Restricted
		{
			get { return _restricted; }
		}

		/// <summary>
		/// Seconds the activation form waits before it can be postponed.
		/// </summary>
		public int Delay
		{
			get { return _delay; }
		}

		/// <summary>
		/// True for the key format of older versions.
		/// </summary>
		public bool LegacyMode
		{
			get { return _legacyMode; }
		}

		/// <summary>
		/// The logo shown on the activation form.
		/// </summary>
		public string Logo
		{
			get { return _logo; }
		}

		/// <summary>
		/// The profile of this machine (its machine code). It is hashed into the activation key;
		/// the license is activated when the profile stored with the limit is this one.
		/// </summary>
		public string MachineProfile
		{
			get { return LicenseInfoProvider.GetCurrent().GetDescription(); }
		}
#endregion

#region Validation
		/// <summary>
		/// True while the activation can still be put off: the postpone period, counted from the
		/// first validation, has not ended and the limit is not restricted.
		/// </summary>
		public bool CanPostpone(LicenseContext context)
		{
			if(_restricted || _postponeDays <= 0) return false;
			object first = GetPersistentValue("FirstUse", null, 3);
			if(first == null) return true;
			return DateTime.FromFileTimeUtc((long)first).AddDays(_postponeDays) > context.GetExpiryDate();
		}

		/// <summary>
		/// The limit shows the activation form (ActivationLimitPanel).
		/// </summary>
		public override bool IsGui
		{
			get { return true; }
		}

		/// <summary>
		/// Passes once activated on this machine, while the activation can be postponed, or when
		/// Granted can show the activation form; otherwise refuses.
		/// </summary>
		public override ValidationResult Validate(LicenseContext context)
		{
			if(GetPersistentValue("FirstUse", null, 3) == null)
				SetPersistentValue("FirstUse", context.GetExpiryDate().ToFileTimeUtc(), 3);
			if(_machineProfile == MachineProfile || CanPostpone(context) || (_shouldShowForm == FormDisplayMode.WhenInvalid && context.CanRun()))
				return base.Validate(context);
			return context.ReportError(GetActivationFailureDescription(this, context), this, new object[0]);
		}

		/// <summary>
		/// While the license is not activated on this machine, the activation form is shown
		/// (display mode WhenInvalid) where the process can show one; a cancelled form refuses, as
		/// in LimitSource.Granted, and so does a license still not activated that can no longer be
		/// postponed. Then the child limits are granted.
		/// </summary>
		public override ValidationResult Granted(LicenseContext context)
		{
			if(_machineProfile != MachineProfile && _shouldShowForm == FormDisplayMode.WhenInvalid && context.CanRun())
			{
				PanelCommand result = context.ShowLimitDialog(this, "Main");
				if((result & PanelCommand.Cancel) == PanelCommand.Cancel && result != PanelCommand.Back)
					return context.ReportError("The form of {0} was cancelled.", this, new object[] { this.Name });
			}
			if(_machineProfile != MachineProfile && !CanPostpone(context))
				return context.ReportError(GetActivationFailureDescription(this, context), this, new object[0]);
			return base.Granted(context);
		}

		/// <summary>
		/// Checks an activation code against this license on this machine (see
		/// LicenseContext.CheckActivationCode) and, when it is good, records the activation.
		/// </summary>
		public bool ActivateByCode(LicenseContext context, string code)
		{
			if(!context.CheckActivationCode(code, this)) return false;
			RecordActivation();
			return true;
		}

		/// <summary>
		/// Records the activation of the license on this machine.
		/// </summary>
		internal void RecordActivation()
		{
			_machineProfile = MachineProfile;
			FireChanged("MachineProfile");
		}

		/// <summary>
		/// The built-in activation panel for the "Main" page when no custom form is set; any
		/// other page, or a custom form, comes from the base class.
		/// </summary>
		protected internal override LicensePanelBase CreatePanel(string pageId, LicenseContext context)
		{
			if(CustomForm == null && pageId == "Main")
				return new ActivationLimitPanel(this);
			return base.CreatePanel(pageId, context);
		}

		/// <summary>
		/// A sentence telling why the license is not activated.
		/// </summary>
		public static string GetActivationFailureDescription(ActivationLimit limit, LicenseContext context)
		{
			if(limit.Servers.Count == 0 && !limit.AllowManualActivation)
				return LocalizedText.Format("The license {0} cannot be activated on this machine.", new object[] { limit.License == null ? null : limit.License.SerialNumber });
			return LocalizedText.Format("The license {0} must be activated before it can be used.", new object[] { limit.License == null ? null : limit.License.SerialNumber });
		}
#endregion

#region XML
		/// <summary>
		/// Reads the activation settings and the activation servers.
		/// </summary>
		protected override bool ReadFromXml(XmlReader reader)
		{
			_servers.Clear();
			_allowManualActivation = reader.GetAttribute("AllowManualActivation") != "false";
			_requireOnlineActivation = reader.GetAttribute("RequireOnlineActivation") == "true";
			_restricted = reader.GetAttribute("Restricted") == "true";
			_legacyMode = reader.GetAttribute("LegacyMode") == "true";
			string value = reader.GetAttribute("Delay");
			_delay = value == null ? 0 : ValueConverter.ParseInt32(value);
			value = reader.GetAttribute("PostponeDays");
			_postponeDays = value == null ? 0 : ValueConverter.ParseInt32(value);
			_logo = reader.GetAttribute("Logo");
			_machineProfile = reader.GetAttribute("Profile");
			if(!XmlChildReader.Enter(reader)) return true;
			while(XmlChildReader.MoveToNextChild(reader))
			{
				if(reader.Name == "Server")
				{
					value = reader.GetAttribute("Url");
					if(value == null) return false;
					_servers.AddUri(value);
					reader.Skip();
					continue;
				}
				if(reader.Name == Limit.LimitElementName)
				{
					if(!ReadExtendedSettings(reader)) return false;
					continue;
				}
				reader.Skip();
			}
			return true;
		}

		/// <summary>
		/// Writes the activation settings; defaults are left out.
		/// </summary>
		protected override bool WriteToXml(XmlWriter writer, LicenseSigner signing)
		{
			if(!_allowManualActivation) writer.WriteAttributeString("AllowManualActivation", "false");
			if(_requireOnlineActivation) writer.WriteAttributeString("RequireOnlineActivation", "true");
			if(_restricted) writer.WriteAttributeString("Restricted", "true");
			if(_legacyMode) writer.WriteAttributeString("LegacyMode", "true");
			if(_delay != 0) writer.WriteAttributeString("Delay", _delay.ToString(CultureInfo.InvariantCulture));
			if(_postponeDays != 0) writer.WriteAttributeString("PostponeDays", _postponeDays.ToString(CultureInfo.InvariantCulture));
			if(_logo != null) writer.WriteAttributeString("Logo", _logo);
			if(_machineProfile != null) writer.WriteAttributeString("Profile", _machineProfile);
			foreach(string url in _servers)
			{
				writer.WriteStartElement("Server");
				writer.WriteAttributeString("Url", url);
				writer.WriteEndElement();
			}
			return true;
		}
#endregion
	}
}
