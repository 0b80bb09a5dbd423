/*
 * Decides the mode the licensed code runs in and checks it against a configured AccessFlags set.
 * The modes are development, design time, run time inside design mode, a named service, or an
 * ordinary application. GetAccessLevel works out the mode, and Validate and Peek defer to the base
 * limit only when AssertServiceMode passes. ReadFromXml restores the allowed flags and the list of
 * service names.
 */
using System;
using System.Text;
using System.Xml;
using System.Reflection;
using System.IO;

namespace DeployLX.Licensing.v3
{
	[Serializable()]
	internal partial class ServiceLimit: Limit
	{
		private StringCollection _serviceNames;

		public ServiceLimit()
		{
			this._serviceNames = new StringCollection();
			this._serviceNames.CollectionChanged += new ChangeHandler(this.OnServiceNamesChanged);
		}

		private void OnServiceNamesChanged(object sender, ItemChangedEventArgs e)
		{
			this.OnPropertyChanged(sender, "ServiceNamesChanged", e);
		}

		public StringCollection ServiceNames
		{
			get { return this._serviceNames; }
		}

		public AccessFlags AllowedFlags
		{
			get { return this._allowed; }
		}

		public override string Description
		{
			get { return LocalizedText.GetString("ServiceLimitDescription", new object[0]); }
		}

		public override string Name
		{
			get { return "Service"; }
		}

		public override string SummaryText
		{
			get { return this._allowed.ToString(); }
		}

		/// <summary>
		/// Checks in priority order: development, then design mode (DesignTime when there is a
		/// client type, otherwise RunTime), then the service names, then Application.
		/// </summary>
		protected AccessFlags GetAccessLevel(LicenseContext context)
		{
			if (context.IsDevelopmentMode())
			{
				return AccessFlags.Development;
			}
			if (context.IsDesignMode())
			{
				if (context.GetClientType() != null)
				{
					return AccessFlags.DesignTime;
				}
				return AccessFlags.RunTime;
			}
			if (this._serviceNames.Count > 0)
			{
				Assembly entry = Assembly.GetEntryAssembly();
				if (entry != null)
				{
					// Example: an entry assembly MyService.exe gives "MyService", which matches
					// "myservice". A name ending in ".exe" also matches when its first
					// processPath.Length characters equal processPath, so "MyService.exe" matches
					// too.
					string processPath = Path.GetFileNameWithoutExtension(entry.Location);
					if (processPath != null)
					{
						foreach (string serviceName in this._serviceNames)
						{
							if (string.Compare(serviceName, processPath, true) == 0)
							{
								return AccessFlags.Service;
							}
							else if (serviceName.Length > 4 && string.Compare(serviceName, serviceName.Length - 4, ".exe", 0, 4, true) == 0 && string.Compare(serviceName, 0, processPath, 0, processPath.Length, true) == 0)
							{
								return AccessFlags.Service;
							}
						}
					}
				}
			}
			return AccessFlags.Application;
		}

		public override ValidationResult Validate(LicenseContext context)
		{
			if (this.AssertServiceMode(context, true))
			{
				return base.Validate(context);
			}
			// A failed check returns None and the base checks are skipped.
			return ValidationResult.None;
		}

		public override PeekResult Peek(LicenseContext context)
		{
			if (!this.AssertServiceMode(context, false))
			{
				return PeekResult.Invalid;
			}
			return base.Peek(context);
		}

		protected override bool ReadFromXml(XmlReader reader)
		{
			this._serviceNames.Clear();
			// When the Allowed attribute is missing, no mode is allowed.
			string attribute = reader.GetAttribute("Allowed");
			if (attribute != null)
			{
				this._allowed = ValueConverter.ToAccessFlags(attribute);
			}
			else
			{
				this._allowed = AccessFlags.None;
			}
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return true;
			}
			reader.Read();
			while (!reader.EOF)
			{
				if (reader.IsStartElement())
				{
					switch (reader.Name)
					{
						case "ServiceNames":
							if (!this._serviceNames.ReadFromXml(reader, null, "ServiceNames", "Service", false))
							{
								return false;
							}
							break;
						case "Limits":
							if (!this.ReadLimits(reader))
							{
								return false;
							}
							break;
						default:
							// Unknown child elements are skipped whole, including their content.
							reader.Skip();
							break;
					}
				}
				else
				{
					reader.Read();
					break;
				}
			}
			return true;
		}
	}
}
