/// <summary>
/// Message keys of the errors the licensing objects throw; LocalizedText turns them into text.
/// </summary>
internal static class Strings
{
	/// <summary>A read-only object was changed.</summary>
	public const string CannotModifyReadOnlyObject = "The object is read-only and cannot be modified.";
	/// <summary>A character set holds other than digits and capital letters, or repeats one.</summary>
	public const string CharacterSetMustContainValues = "The character set must contain only digits and capital letters, each once.";
	/// <summary>More than eight serial number flags.</summary>
	public const string FlagCountExceeded = "A serial number can have at most 8 flags.";
	/// <summary>A serial number without the prefix; {0} is the prefix.</summary>
	public const string SerialDoesntMatchPrefix = "The serial number must begin with the prefix {0}.";
}
