using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Web.UI;
using DeployLX.Licensing.v3;

/// <summary>
/// The part of LicenseContext the limits and the forms call: the kind of host, the server
/// client, the settings of reports and forms, the address factors, the decoding of extension
/// codes, activation codes and serial numbers, and the bodies of the page handler and the
/// delayed-limit thread.
/// </summary>
internal sealed partial class LicenseContext
{
	private LicenseServerClient validationManager;
	private ReportSettings reportOptions;
	private LicenseFormSettings licenseSettings;
	private readonly ClockReading webServicesClock = new ClockReading(null);
	private readonly ClockReading localClock = new ClockReading("Local");

#region Host
	/// <summary>
	/// True inside the development environment's own process.
	/// </summary>
	public bool IsDevelopmentMode()
	{
		try
		{
			return string.Compare(Process.GetCurrentProcess().ProcessName, "devenv", true, CultureInfo.InvariantCulture) == 0;
		}
		catch(Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// True when the license is asked for by a designer.
	/// </summary>
	public bool IsDesignMode()
	{
		return this.UsageMode == LicenseUsageMode.Designtime;
	}

	/// <summary>
	/// The type of the component being designed that hosts the licensed object, or null outside
	/// a designer.
	/// </summary>
	public Type GetClientType()
	{
		IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
		if(host == null || host.RootComponent == null) return null;
		return host.RootComponent.GetType();
	}
#endregion

#region Servers, reports and forms
	/// <summary>
	/// The license bound to the context (GetLicense), for the limits and the panels.
	/// </summary>
	public SecureLicense License
	{
		get { return this.license; }
	}

	/// <summary>
	/// The client of the license, activation and extension servers.
	/// </summary>
	public LicenseServerClient ValidationManager
	{
		get
		{
			if(this.validationManager == null) this.validationManager = new LicenseServerClient(this);
			return this.validationManager;
		}
	}

	/// <summary>
	/// What a support report includes.
	/// </summary>
	public ReportSettings ReportOptions
	{
		get
		{
			if(this.reportOptions == null) this.reportOptions = new ReportSettings();
			return this.reportOptions;
		}
	}

	/// <summary>
	/// The time given by a time web service; its ConnectTime stays MinValue until one answers.
	/// </summary>
	public ClockReading WebServicesClock
	{
		get { return this.webServicesClock; }
	}

	/// <summary>
	/// The local clock.
	/// </summary>
	public ClockReading LocalClock
	{
		get { return this.localClock; }
	}

	/// <summary>
	/// The settings of the license form.
	/// </summary>
	public LicenseFormSettings LicenseSettings
	{
		get
		{
			if(this.licenseSettings == null) this.licenseSettings = new LicenseFormSettings();
			return this.licenseSettings;
		}
	}

	/// <summary>
	/// True when the license form always shows its back arrow; a request shows it only when a
	/// panel can go back.
	/// </summary>
	public bool PersistentBackArrow
	{
		get { return false; }
	}
#endregion

#region Address factors
	/// <summary>
	/// The values about this machine that addresses may name: Culture, OSVersion, ClrVersion.
	/// </summary>
	public IDictionary UriClientFactors
	{
		get
		{
			Hashtable factors = new Hashtable();
			factors["Culture"] = CultureInfo.CurrentUICulture.Name;
			factors["OSVersion"] = Environment.OSVersion.Version.ToString();
			factors["ClrVersion"] = Environment.Version.ToString();
			return factors;
		}
	}

	/// <summary>
	/// The values about the licensed product that addresses may name: Assembly, Version, Type.
	/// </summary>
	public IDictionary UriProductFactors
	{
		get
		{
			Hashtable factors = new Hashtable();
			if(this.licensedType != null)
			{
				factors["Assembly"] = this.licensedType.Assembly.GetName().Name;
				factors["Version"] = this.licensedType.Assembly.GetName().Version.ToString();
				factors["Type"] = this.licensedType.FullName;
			}
			return factors;
		}
	}

	/// <summary>
	/// The values about the license that addresses may name: LicenseId, SerialNumber.
	/// </summary>
	public IDictionary UriLicenseFactors
	{
		get
		{
			Hashtable factors = new Hashtable();
			if(this.license != null)
			{
				factors["LicenseId"] = this.license.LicenseId;
				factors["SerialNumber"] = this.license.SerialNumber;
			}
			return factors;
		}
	}
#endregion

#region Codes
	/// <summary>
	/// Decodes an extension code for a limit (the inverse of how the extension server makes one,
	/// in the form BuildActivationKey writes): the optional prefix and dashes are dropped, the
	/// digits of the license's character set are read as 18 bytes (a 63 marker, one AES block
	/// made with the activation key, and a copy of the block's first byte) followed by a check
	/// digit. The block holds the new value, the 16-bit hash of the limit id and the reset time.
	/// Failed attempts are counted, and after five a new attempt must wait as many seconds as
	/// there were failures.
	/// </summary>
	internal bool DecodeExtensionCode(string code, ExtendableLimit2 limit, out int usageValue, out DateTime resetDate)
	{
		usageValue = 0;
		resetDate = DateTime.MinValue;
		this.ResetFailures();
		if(this.failureCount > 5 && (DateTime.Now - this.lastFailure).TotalSeconds < this.failureCount)
			return this.RecordFailure();
		if(code == null || limit == null || limit.License == null || this.activationKey == null || this.sessionKey == null)
			return this.RecordFailure();
		string characterSet = limit.License.U().t();
		string prefix = limit.License.U().f();
		code = code.Trim();
		if(prefix != null && code.StartsWith(prefix)) code = code.Substring(prefix.Length);
		code = code.Replace("-", string.Empty);
		if(code.Length < 2) return this.RecordFailure();
		string digits = code.Substring(0, code.Length - 1);
		int sum = 0;
		foreach(char ch in digits)
		{
			int digit = characterSet.IndexOf(ch);
			if(digit == -1) return this.RecordFailure();
			sum += digit;
		}
		if(characterSet[sum % characterSet.Length] != code[code.Length - 1]) return this.RecordFailure();
		byte[] data;
		try
		{
			data = BrowserLauncher.DecodeBytes(digits, characterSet, 18);
		}
		catch(FormatException)
		{
			return this.RecordFailure();
		}
		if(data[0] != 63 || data[17] != data[1]) return this.RecordFailure();
		byte[] block = new byte[16];
		Buffer.BlockCopy(data, 1, block, 0, block.Length);
		byte[] plain;
		try
		{
			plain = this.DecryptWithActivationKey(block, this);
		}
		catch(System.Security.Cryptography.CryptographicException)
		{
			return this.RecordFailure();
		}
		if(plain.Length < 14 || BitConverter.ToUInt16(plain, 4) != (ushort)BrowserLauncher.ShortHash(limit.Id))
			return this.RecordFailure();
		usageValue = BitConverter.ToInt32(plain, 0);
		long ticks = BitConverter.ToInt64(plain, 6);
		if(ticks != 0) resetDate = new DateTime(ticks, DateTimeKind.Utc);
		return this.ResetFailures();
	}

	/// <summary>
	/// Checks an activation code for a limit (what the activation server sends back for the key
	/// BuildActivationKey makes): base64, dashes and spaces aside, undone with the serialization
	/// key (bytes reversed, XORed, decrypted) into a signature, whose first byte is its length,
	/// followed by the signed line. The line must be the activation key of this license on this
	/// machine, and its signature the product's.
	/// </summary>
	internal bool CheckActivationCode(string code, ActivationLimit limit)
	{
		if(code == null || limit == null || limit.License == null || this.serializationKey == null || this.sessionKey == null)
			return false;
		try
		{
			byte[] data = Convert.FromBase64String(code.Replace("-", string.Empty).Replace(" ", string.Empty));
			data = this.DecryptWithSerializationKey(this.XorWithSerializationKey(this.ReverseBytes(data, this), this), this);
			byte[] signature = new byte[data[0]];
			Buffer.BlockCopy(data, 0, signature, 0, signature.Length);
			string line = System.Text.Encoding.UTF8.GetString(data, signature.Length, data.Length - signature.Length);
			this.VerifyLineSignature(line, signature);
			return line == this.BuildActivationKey(limit);
		}
		catch(Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// Decodes a serial number made for the given format: the prefix is dropped, the digits of
	/// the character set are read as 9 bytes and unscrambled with the product's key into a
	/// 24-bit seed, one byte of flags, and the 16-bit hash of the prefix.
	/// </summary>
	internal bool DecodeSerialNumber(string serialNumber, SerialNumberInfo info, out int seed, out byte[] flags)
	{
		seed = 0;
		flags = null;
		if(serialNumber == null || info == null || this.xorKey == null || this.sessionKey == null) return false;
		string prefix = info.GetPrefix();
		if(prefix != null)
		{
			if(!serialNumber.StartsWith(prefix)) return false;
			serialNumber = serialNumber.Substring(prefix.Length);
		}
		byte[] data;
		try
		{
			data = BrowserLauncher.DecodeBytes(serialNumber, info.GetCharacterSet(), 9);
		}
		catch(FormatException)
		{
			return false;
		}
		data = this.Unscramble(data, this);
		if(BitConverter.ToUInt16(data, 4) != (ushort)BrowserLauncher.ShortHash(prefix)) return false;
		seed = data[0] | (data[1] << 8) | (data[2] << 16);
		flags = new byte[] { data[3] };
		return true;
	}
#endregion

	/// <summary>
	/// What a support report includes.
	/// </summary>
	internal sealed class ReportSettings
	{
		/// <summary>The system section.</summary>
		public bool IncludeSystemInfo = true;
		/// <summary>The list of loaded assemblies.</summary>
		public bool IncludeAssemblyInfo = true;
	}

	/// <summary>
	/// A clock: the local clock, or a time service with the time it answered at.
	/// </summary>
	internal sealed class ClockReading
	{
		private readonly string _name;
		/// <summary>When the time service answered; MinValue until then.</summary>
		public DateTime ConnectTime = DateTime.MinValue;
		/// <summary>The time the service gave.</summary>
		public DateTime ServerTime = DateTime.MinValue;

		/// <summary>
		/// Creates a clock of the given name; null names the time service.
		/// </summary>
		public ClockReading(string name)
		{
			_name = name;
		}

		/// <summary>
		/// The clock's name and time: the local time now, or the service's time and when it was
		/// read.
		/// </summary>
		public override string ToString()
		{
			if(_name != null)
				return string.Format(CultureInfo.InvariantCulture, "{0}: {1:u} (UTC {2:u})", _name, DateTime.Now, DateTime.UtcNow);
			return string.Format(CultureInfo.InvariantCulture, "Service: {0:u} at {1:u}", ServerTime, ConnectTime);
		}
	}

	private sealed partial class PageContentHandler
	{
		/// <summary>
		/// The page's Init and Load handler: content placed at the top is added as the page's
		/// first control once the page has its controls; other content is written at PreRender.
		/// </summary>
		public void OnPageInitOrLoad(object sender, EventArgs e)
		{
			if(this.written || this.placement != PanelPlacement.Top) return;
			Page page = sender as Page;
			if(page == null || page.Controls.IsReadOnly) return;
			this.written = true;
			page.Controls.AddAt(0, new LiteralControl(this.message));
		}
	}

	private sealed partial class ei
	{
		/// <summary>
		/// The delayed-limit thread: runs the limit's delayed check. A failure marks the context
		/// failed and releases the license from the cache. The limit is then removed from the
		/// context and the context from the license's pending list.
		/// </summary>
		public void a()
		{
			try
			{
				ValidationResult result = this.limit.DelayedValidate(this.owner);
				if(!Limit.IsSuccess(result))
				{
					this.owner.MarkFailed(true);
					ActionDispatcher.ReleaseLicense(this.limit.License);
				}
			}
			catch(ThreadAbortException)
			{
			}
			catch(Exception ex)
			{
				this.owner.ReportError("The delayed check of {0} failed.", this.limit, ex, ErrorSeverity.High, new object[] { this.limit.Name });
				this.owner.MarkFailed(true);
			}
			finally
			{
				lock(this.owner)
				{
					if(this.owner.delayedLimits != null) this.owner.delayedLimits.Remove(this.limit.Id);
				}
				lock(ActionDispatcher.SyncRoot)
				{
					if(this.limit.License != null && this.limit.License._pendingContexts != null)
						this.limit.License._pendingContexts.Remove(this.owner);
				}
			}
		}
	}
}
