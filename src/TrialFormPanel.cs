/*
 * Shows the panel for a trial license and manages its buttons. LoadPanel fills the banner, the
 * product name, the terms, and a description row and usage bar for each extendable limit of the
 * license profile. InitializePanel adds Exit, then Buy Now and Extend when the trial allows them,
 * then Continue. When the limit has a continue delay, a one-second timer keeps Continue disabled
 * while it counts that delay down on the button. Extend opens a LicenseExtensionPanel, and when
 * that panel closes successfully LoadPanel runs again to rebuild the rows and bars. Continue and
 * Exit end the panel through RunCommand with Success and Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DeployLX.Licensing.v3;

/// <summary>
/// The trial panel: the product name, the trial terms and how much of each extendable limit is
/// used, with Continue (after the limit's continue delay), Buy Now, Extend and Exit.
/// </summary>
internal sealed class TrialFormPanel : SidebarLicensePanel
{
	private ShadowLabel titleLabel;
	private ShadowLabel termsLabel;
	private BufferedPanel usagePanel;
	private Button continueButton;
	/// <summary>
	/// Continue's caption without the countdown, put back when the delay ends.
	/// </summary>
	private string continueText;
	private Timer timer;
	/// <summary>
	/// Seconds left in the continue delay; OnTimer counts it down.
	/// </summary>
	private int seconds;

	/// <summary>
	/// Creates the panel for a trial limit.
	/// </summary>
	public TrialFormPanel(TrialLimit limit) : base(limit)
	{
		InitializeComponent();
	}

	protected override void Dispose(bool disposing)
	{
		// The timer exists only if a continue delay was started.
		if (timer != null)
			timer.Dispose();
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		titleLabel = new ShadowLabel();
		termsLabel = new ShadowLabel();
		usagePanel = new BufferedPanel();
		ContentArea.SuspendLayout();
		SuspendLayout();
		InitializeTitleLabel(titleLabel);
		InitializeContentBlock(termsLabel, "termsLabel", 56, 150, 1);
		InitializeContentBlock(usagePanel, "usagePanel", 216, 180, 2);
		ContentArea.Controls.Add(usagePanel);
		ContentArea.Controls.Add(termsLabel);
		ContentArea.Controls.Add(titleLabel);
		Name = "TrialFormPanel";
		ContentArea.ResumeLayout(false);
		ResumeLayout(false);
	}

	private TrialLimit Trial
	{
		get { return (TrialLimit)GetLimit(); }
	}

	protected internal override void LoadPanel(LicenseContext context)
	{
		base.LoadPanel(context);
		TrialLimit trial = Trial;
		if (trial.GetLogoResource() != null)
			SetBannerImage(ValueConverter.LoadImageFromPath(trial.GetLogoResource()));
		titleLabel.Text = context.License.ProductName;
		termsLabel.Text = trial.GetTerms();

		// One row a limit: its description, then a bar of what remains when it has a range.
		usagePanel.Controls.Clear();
		// The top of the next row or bar. The rows are cleared above because LoadPanel also runs
		// after an extension, and the old rows would otherwise stay beside the new ones.
		int y = 0;
		ExtendableLimit2[] limits = trial.License.Profile.GetExtendableLimits();
		// With no extendable limits the usage area stays empty, but the title and terms are
		// already set.
		if (limits == null)
			return;
		foreach (ExtendableLimit2 limit in limits)
		{
			string description = limit.GetUseDescription(context);
			// A limit with no description adds no row and leaves y unchanged, so its bar, if any,
			// starts at y.
			if (description != null)
			{
				ShadowLabel row = new ShadowLabel();
				row.BackColor = Color.Transparent;
				row.SetBounds(0, y, usagePanel.Width, 24);
				row.Text = description;
				usagePanel.Controls.Add(row);
				// A row is 24 high with a 4 gap below it; a bar is 16 high with an 8 gap.
				y = row.Bottom + 4;
			}
			int low;
			int high;
			int value;
			limit.GetUseRange(context, out low, out high, out value);
			// A bar is drawn only when the value is not negative and the range has a positive
			// upper end.
			if (value >= 0 && high > 0)
			{
				ProgressBar bar = new ProgressBar();
				bar.SetBounds(0, y, usagePanel.Width, 16);
				bar.Minimum = 0;
				// The bar shows what remains, clamped to its range. For example, low 0, high 30
				// and value 12 give Maximum 30 and Value 18; a value of 40 clamps to 0.
				bar.Maximum = high - low;
				bar.Value = Math.Min(bar.Maximum, Math.Max(high - value, 0));
				bar.Style = ProgressBarStyle.Continuous;
				usagePanel.Controls.Add(bar);
				y = bar.Bottom + 8;
			}
		}
	}

	protected internal override void InitializePanel()
	{
		TrialLimit trial = Trial;

		Button exit = CreateDefaultButton("Exit");
		exit.Click += new EventHandler(OnExitClick);
		SkinHost.CancelButton = exit;

		if (trial.PurchaseUrl != null)
		{
			Button buy = CreateDefaultButton("Buy Now");
			buy.Click += new EventHandler(OnBuyClick);
		}

		// Extend is offered only when the trial does not hide it and at least one extendable limit
		// can be extended.
		if (!trial.GetHideExtendButton() && CanExtend())
		{
			Button extend = CreateDefaultButton("Extend");
			extend.Click += new EventHandler(OnExtendClick);
		}

		continueButton = CreateDefaultButton("Continue");
		// The caption is saved before the count is appended, so OnTimer can show the countdown and
		// then restore the plain text.
		continueText = continueButton.Text;
		continueButton.Click += new EventHandler(OnContinueClick);
		SkinHost.AcceptButton = continueButton;

		// Continue stays disabled for the limit's delay, counting down on the button, and the
		// panel cannot be changed meanwhile.
		if (trial.GetContinueDelay() > 0)
		{
			// The timer is created once and its handler attached once; later InitializePanel calls
			// reuse it.
			if (timer == null)
			{
				timer = new Timer();
				timer.Interval = 1000;
				timer.Tick += new EventHandler(OnTimer);
			}
			seconds = trial.GetContinueDelay();
			continueButton.Enabled = false;
			continueButton.Text = string.Format("{0} ({1})", continueText, seconds);
			SetSafeToChange(false);
			timer.Start();
		}
	}

	private bool CanExtend()
	{
		ExtendableLimit2[] limits = Trial.License.Profile.GetExtendableLimits();
		if (limits == null)
			return false;
		foreach (ExtendableLimit2 limit in limits)
			if (limit.CanExtend)
				return true;
		return false;
	}

	private void OnTimer(object sender, EventArgs e)
	{
		// Each tick takes off one second. With a delay of 3 the button shows 3, then 2, then 1,
		// and the third tick reaches 0, stops the timer and enables Continue.
		seconds--;
		if (seconds > 0)
		{
			continueButton.Text = string.Format("{0} ({1})", continueText, seconds);
			return;
		}
		timer.Stop();
		continueButton.Text = continueText;
		continueButton.Enabled = true;
		SetSafeToChange(true);
	}

	private void OnContinueClick(object sender, EventArgs e)
	{
		RunCommand(PanelCommand.Success);
	}

	private void OnExitClick(object sender, EventArgs e)
	{
		RunCommand(PanelCommand.Cancel);
	}

	private void OnBuyClick(object sender, EventArgs e)
	{
		HandleBuyNow();
	}

	private void OnExtendClick(object sender, EventArgs e)
	{
		// The extension panel gets the profile's ExtendableLimit2 limits; OnExtendPanelClosing
		// runs when it closes.
		NavigateToPanel(new LicenseExtensionPanel(false, Trial.License.Profile.GetLimits(typeof(ExtendableLimit2), true)), new PanelCallback(OnExtendPanelClosing));
	}

	/// <summary>
	/// After a successful extension the rows and bars are rebuilt.
	/// </summary>
	private void OnExtendPanelClosing(PanelCommand command)
	{
		// The command is a set of flags, so the row rebuild needs the Success bit set and the
		// Cancel bit clear.
		if ((command & PanelCommand.Success) == PanelCommand.Success && (command & PanelCommand.Cancel) == 0)
			LoadPanel(GetSkinHost().Context);
	}

	protected internal override void UpdateFromTheme()
	{
		base.UpdateFromTheme();
		// The title label uses its own title font, which is set again from the new theme.
		SetTitleFont(titleLabel);
	}
}
