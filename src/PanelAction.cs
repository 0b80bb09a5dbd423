using System;

/// <summary>
/// The panel an action was taken on, handed to the diagnostics listeners of ActionDispatcher.
/// </summary>
internal sealed class PanelAction : EventArgs
{
	/// <summary>The panel the action was taken on.</summary>
	internal readonly LicensePanelBase Panel;

	/// <summary>
	/// Creates the action for a panel.
	/// </summary>
	public PanelAction(LicensePanelBase panel)
	{
		this.Panel = panel;
	}
}
