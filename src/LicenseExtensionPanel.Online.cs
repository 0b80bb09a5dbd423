/// <summary>
/// What the extension panel does when the online extension it opened closes.
/// </summary>
partial class LicenseExtensionPanel
{
	/// <summary>
	/// An online extension that succeeded ends this panel with success too; after a failure or
	/// Back the user can still enter codes.
	/// </summary>
	private void OnOnlineExtensionFinished(PanelCommand command)
	{
		if ((command & PanelCommand.Success) == PanelCommand.Success && (command & PanelCommand.Cancel) == 0)
			this.RunCommand(PanelCommand.Success);
	}
}
