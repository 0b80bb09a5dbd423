using System;

namespace DeployLX.Licensing.v3
{
	#region ValidationResult
	/// <summary>
	/// The outcome of validating or granting a license or a limit. Zero is the failure value.
	/// </summary>
	internal enum ValidationResult
	{
		/// <summary>The license or limit failed.</summary>
		Invalid = 0,
		/// <summary>The license or limit is valid.</summary>
		Valid = 1,
		/// <summary>The limit does not apply here and neither grants nor refuses.</summary>
		None = 2,
		/// <summary>The limit was granted.</summary>
		Granted = 3,
		/// <summary>The limit refused.</summary>
		Denied = 4,
		/// <summary>The server or the user declined the request.</summary>
		Declined = 5,
		/// <summary>The validation was stopped before it finished.</summary>
		Aborted = 6
	}
	#endregion

	#region PeekResult
	/// <summary>
	/// What a limit expects to answer when validated, found without changing its state.
	/// </summary>
	internal enum PeekResult
	{
		/// <summary>The limit would fail.</summary>
		Invalid = 0,
		/// <summary>The limit would pass but is close to its end.</summary>
		Warning = 1,
		/// <summary>The limit would pass.</summary>
		Ok = 2,
		/// <summary>The limit needs an extension to pass.</summary>
		NeedsExtension = 3,
		/// <summary>The limit was already granted.</summary>
		Granted = 4,
		/// <summary>The limit has expired.</summary>
		Expired = 5
	}
	#endregion

	#region ErrorSeverity
	/// <summary>
	/// How serious a validation record is.
	/// </summary>
	internal enum ErrorSeverity
	{
		/// <summary>No severity given.</summary>
		NotSet = 0,
		/// <summary>Informational.</summary>
		Low = 1,
		/// <summary>An ordinary failure.</summary>
		Normal = 2,
		/// <summary>Same weight as Normal.</summary>
		Medium = 2,
		/// <summary>A serious failure.</summary>
		High = 3,
		/// <summary>A failure that stops the whole request.</summary>
		Critical = 4,
		/// <summary>A limit refused the license.</summary>
		ValidationFailure = 5
	}
	#endregion

	#region LicenseSigner
	/// <summary>
	/// How much of a license document is written: only what the license file keeps, or everything
	/// including the values that are signed.
	/// </summary>
	internal enum LicenseSigner
	{
		/// <summary>Write what the file keeps.</summary>
		Default = 0,
		/// <summary>Write everything.</summary>
		Complete = 1
	}
	#endregion

	#region GrantMode
	/// <summary>
	/// When the limits of a license are granted.
	/// </summary>
	internal enum GrantMode
	{
		/// <summary>Granted when the license is first validated.</summary>
		DuringValidation = 0,
		/// <summary>Granted when the licensed object asks for it.</summary>
		OnDemand = 1
	}
	#endregion

	#region LimitType
	/// <summary>
	/// How a time limit counts: a period from the first use, or a fixed end date.
	/// </summary>
	internal enum LimitType
	{
		/// <summary>A period that starts with the first use.</summary>
		Period = 0,
		/// <summary>A fixed end date.</summary>
		Expires = 1
	}
	#endregion

	#region UseLimitType
	/// <summary>
	/// What a use limit counts.
	/// </summary>
	internal enum UseLimitType
	{
		/// <summary>Each use of the software.</summary>
		Software = 0,
		/// <summary>Each licensed instance created.</summary>
		Instance = 1
	}
	#endregion

	#region FormDisplayMode
	/// <summary>
	/// When a limit shows its form.
	/// </summary>
	internal enum FormDisplayMode
	{
		/// <summary>Every time.</summary>
		Always = 0,
		/// <summary>Only when the limit fails.</summary>
		WhenInvalid = 1,
		/// <summary>Never.</summary>
		Never = 2
	}
	#endregion

	#region AccessFlags
	/// <summary>
	/// The kinds of host a service limit allows.
	/// </summary>
	[Flags]
	internal enum AccessFlags
	{
		/// <summary>Nothing allowed.</summary>
		None = 0,
		/// <summary>The development environment.</summary>
		Development = 1,
		/// <summary>A designer.</summary>
		DesignTime = 2,
		/// <summary>Run time inside a designer.</summary>
		RunTime = 4,
		/// <summary>A named service process.</summary>
		Service = 8,
		/// <summary>An ordinary application.</summary>
		Application = 16
	}
	#endregion

	#region SaveTarget
	/// <summary>
	/// Where a license file is saved; stored as an integer in the file.
	/// </summary>
	internal enum SaveTarget
	{
		/// <summary>Its own location.</summary>
		Default = 0,
		/// <summary>The user's isolated storage.</summary>
		IsolatedStorage = 1
	}
	#endregion

	#region LocationKind
	/// <summary>
	/// Whether a license file is where it was saved, or was copied or moved since.
	/// </summary>
	internal enum LocationKind
	{
		/// <summary>Where it was saved.</summary>
		Original = 0,
		/// <summary>Copied to another file.</summary>
		Copied = 1,
		/// <summary>The same file, moved.</summary>
		Moved = 2
	}
	#endregion

	#region DisposalMode
	/// <summary>
	/// What has happened to a license file since it was loaded.
	/// </summary>
	internal enum DisposalMode
	{
		/// <summary>Not touched.</summary>
		Untouched = 0,
		/// <summary>Used by a validation.</summary>
		Used = 1
	}
	#endregion

	#region aX
	/// <summary>
	/// The state of a license signature.
	/// </summary>
	internal enum aX
	{
		/// <summary>Missing or wrong.</summary>
		Invalid = 0,
		/// <summary>Signed by this product's key.</summary>
		Valid = 1,
		/// <summary>Signed by some other key.</summary>
		ForeignKey = 2
	}
	#endregion

	#region PanelPlacement
	/// <summary>
	/// Where HTML written by a license goes on a web page.
	/// </summary>
	internal enum PanelPlacement
	{
		/// <summary>The default place (the bottom).</summary>
		Default = 0,
		/// <summary>The top of the page.</summary>
		Top = 1
	}
	#endregion
}

/// <summary>
/// The kind of callback registered with ActionDispatcher.RegisterCallback.
/// </summary>
internal enum RegistrationKind
{
	/// <summary>Called for a type.</summary>
	Type = 0,
	/// <summary>Called for a license.</summary>
	License = 1
}
