using System;
using System.Drawing;
using System.Windows.Forms;
using DeployLX.Licensing.v3;

/// <summary>
/// Manual activation: shows the activation key the user sends to the vendor, and takes the
/// activation code received back. A code that proves good for this license on this machine
/// activates it; any other is refused with an error. Back leads to the activation choices.
/// </summary>
internal sealed class ActivateManuallyDialog : SidebarLicensePanel
{
	private ShadowLabel titleLabel;
	private ShadowLabel instructionsLabel;
	private TextBox keyText;
	private LicenseCodeTextBox codeInput;

	/// <summary>
	/// Creates the panel for an activation limit.
	/// </summary>
	public ActivateManuallyDialog(ActivationLimit limit) : base(limit)
	{
		InitializeComponent();
	}

	private void InitializeComponent()
	{
		titleLabel = new ShadowLabel();
		instructionsLabel = new ShadowLabel();
		keyText = new TextBox();
		codeInput = new LicenseCodeTextBox();
		ContentArea.SuspendLayout();
		SuspendLayout();
		InitializeTitleLabel(titleLabel);
		titleLabel.Text = "Activate Manually";
		InitializeContentBlock(instructionsLabel, "instructionsLabel", 56, 80, 1);
		instructionsLabel.Text = "Send the activation key below to the vendor, then enter the activation code you received.";
		keyText.Location = new Point(16, 110);
		keyText.Name = "keyText";
		keyText.ReadOnly = true;
		keyText.Width = 482;
		keyText.TabIndex = 3;
		codeInput.Location = new Point(16, 150);
		codeInput.Name = "codeInput";
		codeInput.Width = 482;
		codeInput.TabIndex = 2;
		ContentArea.Controls.Add(codeInput);
		ContentArea.Controls.Add(keyText);
		ContentArea.Controls.Add(instructionsLabel);
		ContentArea.Controls.Add(titleLabel);
		Name = "ActivateManuallyDialog";
		ContentArea.ResumeLayout(false);
		ResumeLayout(false);
	}

	protected internal override void LoadPanel(LicenseContext context)
	{
		base.LoadPanel(context);
		keyText.Text = context.BuildActivationKey((ActivationLimit)GetLimit());
	}

	protected internal override void InitializePanel()
	{
		Button activate = CreateDefaultButton("Activate");
		activate.Click += new EventHandler(OnActivateClick);
		SkinHost.AcceptButton = activate;
		Button back = CreateDefaultButton("Back");
		back.Click += new EventHandler(OnBackClick);
		SkinHost.CancelButton = back;
	}

	protected internal override void UpdateFromTheme()
	{
		base.UpdateFromTheme();
		SetTitleFont(titleLabel);
	}

	private void OnActivateClick(object sender, EventArgs e)
	{
		if(codeInput.Text.Length > 0 && ((ActivationLimit)GetLimit()).ActivateByCode(SkinHost.Context, codeInput.Text))
		{
			RunCommand(PanelCommand.Success);
			return;
		}
		string message = codeInput.Text.Length == 0 ? "Enter an activation code." : "The activation code is not valid.";
		ShowMessage(message, "Activate Manually", MessageBoxButtons.OK, MessageBoxIcon.Hand);
	}

	private void OnBackClick(object sender, EventArgs e)
	{
		RunCommand(PanelCommand.Back);
	}
}
