using System;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// An error of the licensing engine. The message key is kept in Key and the message text is
	/// the key looked up in LocalizedText and formatted with the arguments.
	/// </summary>
	[Serializable]
	internal class SecureLicenseException : Exception
	{
		private readonly string _key;
		private readonly object[] _args;
		private ErrorSeverity _alertType;
		private string _error;

		/// <summary>
		/// Creates the error for a message key.
		/// </summary>
		public SecureLicenseException(string key)
			: this(key, (Exception)null, ErrorSeverity.Normal, new object[0])
		{
		}

		/// <summary>
		/// Creates the error for a message key formatted with arguments.
		/// </summary>
		public SecureLicenseException(string key, params object[] args)
			: this(key, (Exception)null, ErrorSeverity.Normal, args)
		{
		}

		/// <summary>
		/// Creates the error for a message key, caused by another error.
		/// </summary>
		public SecureLicenseException(string key, Exception innerException)
			: this(key, innerException, ErrorSeverity.Normal, new object[0])
		{
		}

		/// <summary>
		/// Creates the error for a message key with a cause, a severity and arguments.
		/// </summary>
		public SecureLicenseException(string key, Exception innerException, ErrorSeverity severity, object[] args)
			: base(LocalizedText.Format(key, args), innerException)
		{
			_key = key;
			_args = args;
			_alertType = severity;
		}

		/// <summary>
		/// The message key.
		/// </summary>
		public string Key
		{
			get { return _key; }
		}

		/// <summary>
		/// How serious the error is.
		/// </summary>
		public ErrorSeverity AlertType
		{
			get { return _alertType; }
		}

		/// <summary>
		/// The message text to show: the text set by SetError, otherwise the formatted key.
		/// </summary>
		public string Translated
		{
			get { return _error != null ? _error : this.Message; }
		}

		/// <summary>
		/// Replaces the text shown for the error, for example with a script's own error text.
		/// </summary>
		public void SetError(string error)
		{
			_error = error;
		}

		/// <summary>
		/// The text set by SetError, or the formatted key.
		/// </summary>
		public override string Message
		{
			get { return _error != null ? _error : base.Message; }
		}
	}

	/// <summary>
	/// Thrown when a license request ends without a license. It carries the validation records of
	/// the request and the licenses that were tried.
	/// </summary>
	[Serializable]
	internal sealed class NoLicenseException : SecureLicenseException
	{
		private readonly SecureLicenseCollection _licenses;

		/// <summary>
		/// Creates the error for a request that found no license.
		/// </summary>
		public NoLicenseException(LicenseContext context)
			: base("No valid license was found for {0}.", (Exception)null, ErrorSeverity.High, new object[] { context.GetLicensedType() })
		{
			_licenses = new SecureLicenseCollection();
			context.ApplyNoLicense(this);
		}

		/// <summary>
		/// The licenses that were tried; read-only.
		/// </summary>
		public SecureLicenseCollection Licenses
		{
			get { return _licenses; }
		}
	}
}
