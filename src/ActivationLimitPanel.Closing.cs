/// <summary>
/// What the activation panel does when a panel it opened closes.
/// </summary>
internal partial class ActivationLimitPanel
{
	/// <summary>
	/// An online activation that succeeded ends this panel with success; otherwise the user is
	/// back on the choices.
	/// </summary>
	private void OnOnlineActivationPanelClosing(PanelCommand command)
	{
		if ((command & PanelCommand.Success) == PanelCommand.Success && (command & PanelCommand.Cancel) == 0)
			this.RunCommand(PanelCommand.Success);
	}

	/// <summary>
	/// As for online activation: success ends this panel with success.
	/// </summary>
	private void OnManualActivationPanelClosing(PanelCommand command)
	{
		if ((command & PanelCommand.Success) == PanelCommand.Success && (command & PanelCommand.Cancel) == 0)
			this.RunCommand(PanelCommand.Success);
	}

	/// <summary>
	/// After a successful extension the usage rows and bars are rebuilt, so they show the
	/// extended limits.
	/// </summary>
	private void OnExtendPanelClosing(PanelCommand command)
	{
		if ((command & PanelCommand.Success) == PanelCommand.Success && (command & PanelCommand.Cancel) == 0)
			this.LoadPanel(this.GetSkinHost().Context);
	}
}
