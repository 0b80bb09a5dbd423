using System;
using System.Globalization;
using System.Xml;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// A limit that shares a number of licenses across a network: the license is checked out from
	/// a floating license server found on the local network and renewed while in use.
	/// </summary>
	[Serializable]
	internal sealed class FloatingLimit : Limit
	{
		private int _port;
		private int _renewInterval;
		private int _timeout;
		[NonSerialized]
		private FloatingLicenseClient _client;

		/// <summary>
		/// Creates a floating limit with a one-minute renewal and a five-second checkout wait.
		/// </summary>
		public FloatingLimit()
		{
			_renewInterval = 60;
			_timeout = 5000;
		}

		/// <summary>
		/// A sentence telling what the limit does.
		/// </summary>
		public override string Description
		{
			get { return LocalizedText.GetString("FloatingLimit_Description"); }
		}

		/// <summary>
		/// The display name of the limit.
		/// </summary>
		public override string Name
		{
			get { return "Floating"; }
		}

		/// <summary>
		/// The UDP port the floating license server listens on.
		/// </summary>
		public int Port
		{
			get { return _port; }
		}

		/// <summary>
		/// The time between renewals, in seconds.
		/// </summary>
		public int RenewInterval
		{
			get { return _renewInterval; }
		}

		/// <summary>
		/// Finds the floating server on the local network (once), checks a license out of it and
		/// keeps it renewed; refuses when no server grants one.
		/// </summary>
		public override ValidationResult Validate(LicenseContext context)
		{
			if(_client == null) _client = new FloatingLicenseClient(this);
			if(_client.GetServerAddress() == null) _client.Query(_timeout);
			if(_client.RequestCheckout(_timeout) != aJ.Validated)
				return context.ReportError("No floating license could be checked out.", this, new object[0]);
			_client.Start();
			return base.Validate(context);
		}

		/// <summary>
		/// Stops the renewals and releases the client.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && _client != null)
			{
				_client.Stop(1000);
				_client.Dispose();
				_client = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Reads the port, the renewal interval and the checkout wait.
		/// </summary>
		protected override bool ReadFromXml(XmlReader reader)
		{
			string value = reader.GetAttribute("Port");
			if(value == null) return false;
			_port = ValueConverter.ParseInt32(value);
			value = reader.GetAttribute("RenewInterval");
			_renewInterval = value == null ? 60 : ValueConverter.ParseInt32(value);
			value = reader.GetAttribute("Timeout");
			_timeout = value == null ? 5000 : ValueConverter.ParseInt32(value);
			return ReadLimits(reader);
		}

		/// <summary>
		/// Writes the port, and the renewal interval and checkout wait when not the defaults.
		/// </summary>
		protected override bool WriteToXml(XmlWriter writer, LicenseSigner signing)
		{
			writer.WriteAttributeString("Port", _port.ToString(CultureInfo.InvariantCulture));
			if(_renewInterval != 60) writer.WriteAttributeString("RenewInterval", _renewInterval.ToString(CultureInfo.InvariantCulture));
			if(_timeout != 5000) writer.WriteAttributeString("Timeout", _timeout.ToString(CultureInfo.InvariantCulture));
			return true;
		}
	}
}
