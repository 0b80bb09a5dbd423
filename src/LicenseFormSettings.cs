/// <summary>
/// The settings of the licence form: its caption, whether it animates panel changes, the
/// messages of its bottom-left banners, and what the validation dialog may show.
/// </summary>
internal sealed class LicenseFormSettings
{
	/// <summary>The form's caption.</summary>
	public string Text;
	/// <summary>Whether panel changes cross-fade and dialogs blur the form behind them.</summary>
	public bool ShowTransitions = true;
	/// <summary>A licence message shown as a banner, or null.</summary>
	public string LicenseMessage;
	/// <summary>The address behind the "licence problem" banner, or null for no banner.</summary>
	public string InvalidMessage;
	/// <summary>The serial-number banner text, or null for no banner.</summary>
	public string SerialMessage;
	/// <summary>Whether the validation dialog lists the loaded assemblies.</summary>
	public bool SupportVisible = true;
	/// <summary>Whether the validation dialog offers its details.</summary>
	public bool DetailsVisible = true;
	/// <summary>Whether the validation dialog shows the exceptions.</summary>
	public bool ExceptionsVisible = true;
	/// <summary>The mail client used to send a validation record; null hides the e-mail link.</summary>
	public string BrowserPath;
}

/// <summary>
/// The wizard the licence form runs its panels as; panels read its options.
/// </summary>
internal sealed class Wizard
{
	private readonly LicenseFormSettings _options;

	/// <summary>
	/// Creates the wizard over the form settings.
	/// </summary>
	public Wizard(LicenseFormSettings options)
	{
		_options = options;
	}

	/// <summary>
	/// The options panels read.
	/// </summary>
	public LicenseFormSettings Options
	{
		get { return _options; }
	}
}
