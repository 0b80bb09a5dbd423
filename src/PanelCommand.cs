using System;

/// <summary>
/// The result a licence panel hands to the form that shows it. Closing is a flag bit that is
/// combined with Success or Cancel; the form records Cancel | Closing when its window is closed.
/// </summary>
[Flags]
internal enum PanelCommand
{
	/// <summary>No result yet.</summary>
	None = 0,
	/// <summary>The panel's job succeeded.</summary>
	Success = 1,
	/// <summary>The panel was cancelled.</summary>
	Cancel = 2,
	/// <summary>Back to the previous panel (Success | Cancel).</summary>
	Back = 3,
	/// <summary>The user chose to do it later.</summary>
	Postpone = 4,
	/// <summary>Set when the result closes the panel or the form.</summary>
	Closing = 0x80000
}

/// <summary>
/// Called with the result of a panel that was navigated to, once the form returns from it.
/// </summary>
internal delegate void PanelCallback(PanelCommand command);
