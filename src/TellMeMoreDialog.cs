using System;
using System.Windows.Forms;
using DeployLX.Licensing.v3;

/// <summary>
/// Explains what activation is and why it failed or is needed, with a button back to the
/// activation panel.
/// </summary>
internal sealed class TellMeMoreDialog : SidebarLicensePanel
{
	private readonly bool _showBack;
	private ShadowLabel titleLabel;
	private ShadowLabel descriptionLabel;
	private ShadowLabel statusLabel;

	/// <summary>
	/// Creates the panel for an activation limit; <paramref name="showBack"/> gives it a Back
	/// button to the panel that opened it, otherwise a Close button that cancels.
	/// </summary>
	public TellMeMoreDialog(ActivationLimit limit, bool showBack) : base(limit)
	{
		_showBack = showBack;
		InitializeComponent();
	}

	private void InitializeComponent()
	{
		titleLabel = new ShadowLabel();
		descriptionLabel = new ShadowLabel();
		statusLabel = new ShadowLabel();
		ContentArea.SuspendLayout();
		SuspendLayout();
		InitializeTitleLabel(titleLabel);
		titleLabel.Text = "Activation";
		InitializeContentBlock(descriptionLabel, "descriptionLabel", 56, 120, 1);
		InitializeContentBlock(statusLabel, "statusLabel", 190, 120, 2);
		ContentArea.Controls.Add(statusLabel);
		ContentArea.Controls.Add(descriptionLabel);
		ContentArea.Controls.Add(titleLabel);
		Name = "TellMeMoreDialog";
		ContentArea.ResumeLayout(false);
		ResumeLayout(false);
	}

	protected internal override void LoadPanel(LicenseContext context)
	{
		base.LoadPanel(context);
		ActivationLimit limit = (ActivationLimit)GetLimit();
		descriptionLabel.Text = limit.Description;
		statusLabel.Text = ActivationLimit.GetActivationFailureDescription(limit, context);
	}

	protected internal override void InitializePanel()
	{
		Button button = CreateDefaultButton(_showBack ? "Back" : "Close");
		button.Click += new EventHandler(OnButtonClick);
		SkinHost.CancelButton = button;
	}

	protected internal override void UpdateFromTheme()
	{
		base.UpdateFromTheme();
		SetTitleFont(titleLabel);
	}

	private void OnButtonClick(object sender, EventArgs e)
	{
		RunCommand(_showBack ? PanelCommand.Back : PanelCommand.Cancel);
	}
}
