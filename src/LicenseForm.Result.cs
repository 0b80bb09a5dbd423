using System;
using System.Windows.Forms;
using DeployLX.Licensing.v3;

/// <summary>
/// The result half of the licence form: a panel ends with a PanelCommand. With panels on the back
/// stack the form returns to the previous one and hands it the command through its callbacks;
/// otherwise the command becomes the form's result and the form closes.
/// </summary>
internal sealed partial class LicenseForm
{
	PanelCommand m_result;
	PanelCommand m_pushedResult;
	Wizard m_wizard;

	/// <summary>
	/// Records the result the form returns once it closes.
	/// </summary>
	internal void SetResult(PanelCommand command)
	{
		m_result = command;
	}

	/// <summary>
	/// Ends the current panel with a command. The previous panel, if any, is shown again and its
	/// Callback (set by NavigateTo) and ReturnCallback (set by RunPanelAndWait) receive the
	/// command. With no previous panel, the command is the form's result and the form closes.
	/// </summary>
	internal void RunCommand(PanelCommand command)
	{
		if (InvokeRequired)
		{
			Invoke(new PanelCallback(RunCommand), command);
			return;
		}

		if (m_prevPanels.Count > 0)
		{
			LicensePanelBase previous = m_prevPanels.Pop() as LicensePanelBase;
			ShowPanelWithPush(previous, false);
			// Each callback runs once: it is cleared before it is called, so a callback that
			// navigates again can set a new one.
			PanelCallback callback = previous.Callback;
			previous.Callback = null;
			if (callback != null)
				callback(command);
			PanelCallback returnCallback = previous.ReturnCallback;
			previous.ReturnCallback = null;
			if (returnCallback != null)
				returnCallback(command);
			return;
		}

		SetResult(command);
		// dontExit keeps OnClosing and OnClosed from overwriting the result with Cancel.
		dontExit = true;
		Close();
	}

	/// <summary>
	/// The wizard whose options the panels read, made from the context's form settings.
	/// </summary>
	internal Wizard Wizard
	{
		get
		{
			if (m_wizard == null)
				m_wizard = new Wizard(context.LicenseSettings);
			return m_wizard;
		}
	}

	private delegate void SetVisibleCallback(TriBool visible, Control[] controls);
}
