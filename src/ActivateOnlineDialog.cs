using System;
using System.Drawing;
using System.Windows.Forms;
using DeployLX.Licensing.v3;

/// <summary>
/// Online activation: sends the activation key to the limit's activation servers, one after the
/// other, on a worker thread, with a progress bar. The first server that accepts records the
/// activation and ends the panel with success; when all refuse, the error is shown with Retry
/// and Back.
/// </summary>
internal sealed class ActivateOnlineDialog : SidebarLicensePanel
{
	private ShadowLabel titleLabel;
	private ShadowLabel statusLabel;
	private ProgressBar progressBar;
	private Button retryButton;
	private ValidationWorker worker;

	/// <summary>
	/// Creates the panel for an activation limit.
	/// </summary>
	public ActivateOnlineDialog(ActivationLimit limit) : base(limit)
	{
		InitializeComponent();
	}

	private void InitializeComponent()
	{
		titleLabel = new ShadowLabel();
		statusLabel = new ShadowLabel();
		progressBar = new ProgressBar();
		ContentArea.SuspendLayout();
		SuspendLayout();
		InitializeTitleLabel(titleLabel);
		titleLabel.Text = "Activate Online";
		InitializeContentBlock(statusLabel, "statusLabel", 56, 120, 1);
		progressBar.Location = new Point(16, 190);
		progressBar.Name = "progressBar";
		progressBar.Size = new Size(482, 20);
		progressBar.Style = ProgressBarStyle.Marquee;
		progressBar.TabIndex = 2;
		ContentArea.Controls.Add(progressBar);
		ContentArea.Controls.Add(statusLabel);
		ContentArea.Controls.Add(titleLabel);
		Name = "ActivateOnlineDialog";
		ContentArea.ResumeLayout(false);
		ResumeLayout(false);
	}

	private ActivationLimit Activation
	{
		get { return (ActivationLimit)GetLimit(); }
	}

	protected internal override void InitializePanel()
	{
		retryButton = CreateDefaultButton("Retry");
		retryButton.Click += new EventHandler(OnRetryClick);
		retryButton.Visible = false;
		SkinHost.AcceptButton = retryButton;
		Button back = CreateDefaultButton("Back");
		back.Click += new EventHandler(OnBackClick);
		SkinHost.CancelButton = back;
	}

	protected internal override void PanelShown(bool safeToChange)
	{
		base.PanelShown(safeToChange);
		// As in ExtendOnlinePanel, the request starts once the panel is shown and safe to change.
		if (Initialized && safeToChange)
			StartActivation();
	}

	private void StartActivation()
	{
		statusLabel.Text = "Contacting the activation server...";
		progressBar.Visible = true;
		retryButton.Visible = false;
		worker = new ValidationWorker(new ValidationMethod(ActivateAtServers), GetSkinHost().Context, true, null, new EventHandler(OnActivationCompleted));
	}

	/// <summary>
	/// Runs on the worker: asks each server in turn to activate with the machine's activation
	/// key.
	/// </summary>
	private ValidationResult ActivateAtServers(LicenseContext context, bool reportError, object[] args)
	{
		ActivationLimit limit = Activation;
		LicenseValuesDictionary values = new LicenseValuesDictionary();
		values["LimitId"] = limit.Id;
		values["Key"] = context.BuildActivationKey(limit);
		foreach (string server in limit.Servers)
		{
			ServerResult result = context.ValidationManager.Send("Activate", server, limit, limit.License, values, reportError);
			if (result.Success && !result.Declined)
			{
				limit.RecordActivation();
				return ValidationResult.Valid;
			}
			if (reportError)
				context.ReportError("The activation server could not activate the license.", limit, result.Exception, ErrorSeverity.Normal, new object[] { server });
		}
		return ValidationResult.Invalid;
	}

	/// <summary>
	/// Runs on the worker's thread, so it moves to the UI thread first.
	/// </summary>
	private void OnActivationCompleted(object sender, EventArgs e)
	{
		if (InvokeRequired)
		{
			BeginInvoke(new EventHandler(OnActivationCompleted), new object[] { sender, e });
			return;
		}
		progressBar.Visible = false;
		if (worker != null && worker.GetResult() == ValidationResult.Valid)
		{
			RunCommand(PanelCommand.Success);
			return;
		}
		statusLabel.Text = ActivationLimit.GetActivationFailureDescription(Activation, GetSkinHost().Context);
		retryButton.Visible = true;
		retryButton.Select();
	}

	protected internal override void UpdateFromTheme()
	{
		base.UpdateFromTheme();
		SetTitleFont(titleLabel);
	}

	private void OnRetryClick(object sender, EventArgs e)
	{
		StartActivation();
	}

	private void OnBackClick(object sender, EventArgs e)
	{
		// A request still running is cancelled, so its answer comes to no panel.
		if (worker != null && !worker.IsCompleted)
			worker.Cancel();
		RunCommand(PanelCommand.Back);
	}
}
