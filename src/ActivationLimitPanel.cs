/*
 * Runs the activation-limit panel, with a sidebar of usage summaries and an extend button, and a
 * content area with activate-online, activate-manually and postpone buttons plus a failure
 * description. InitializeComponent builds and places the controls. LoadPanel then fills them from
 * the limit and hides the buttons it does not permit, moving the rest up. InitializePanel adds the
 * cancel button and may start a countdown that holds the postpone button disabled. Clicks and the
 * F6/F7 keys reach the protected virtual Handle methods, which navigate to another panel or run a
 * panel command.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DeployLX.Licensing.v3;

internal partial class ActivationLimitPanel : SidebarLicensePanel
{
	private DeployLX.Licensing.v3.BufferedPanel actBottomPanel;

	private DeployLX.Licensing.v3.SkinnedButton actLaterButton;
	private DeployLX.Licensing.v3.ShadowLabel   actProductNameLabel;
	private DeployLX.Licensing.v3.SkinnedButton actManuallyButton;
	private DeployLX.Licensing.v3.SkinnedButton actOnlineButton;
	private DeployLX.Licensing.v3.SkinnedButton actExtendButton;
	private DeployLX.Licensing.v3.ShadowLabel actDescriptionLabel;	
	private DeployLX.Licensing.v3.BufferedPictureBox snagPictureBox;
	private DeployLX.Licensing.v3.ShadowLabel snagLabel;
	private DeployLX.Licensing.v3.ShadowLabel snagLearnMoreLabel;
	private System.Windows.Forms.Timer timer;
	/// <summary>
	/// Seconds left in the postpone countdown. InitializePanel sets it from the limit's delay, and
	/// OnTimer lowers it by one on each tick.
	/// </summary>
	private int seconds;

	public ActivationLimitPanel(ActivationLimit limit) : base(limit)
	{
		InitializeComponent();
	}
	protected override void Dispose(bool disposing) 
	{
		// The timer is created only when InitializePanel sees a positive delay, so it can still be
		// null here.
		if (timer != null)
		{
			timer.Dispose();
		}

		base.Dispose(disposing);
	}
	/// <summary>
	/// Layout is suspended on the sidebar, content area and panel while children are added and
	/// configured. The three content buttons sit 52 pixels apart (tops 125, 177, 229), the step
	/// LoadPanel uses when it hides buttons.
	/// </summary>
	private void InitializeComponent()
	{

		// actBottomPanel

		actBottomPanel = new DeployLX.Licensing.v3.BufferedPanel();

		// actExtendButton

		actExtendButton = new DeployLX.Licensing.v3.SkinnedButton();

		// actProductName

		actProductNameLabel = new DeployLX.Licensing.v3.ShadowLabel();

		// activation buttons

		actOnlineButton = new DeployLX.Licensing.v3.SkinnedButton();
		actManuallyButton = new DeployLX.Licensing.v3.SkinnedButton();
		actLaterButton = new DeployLX.Licensing.v3.SkinnedButton();

		// actDescription

		actDescriptionLabel = new DeployLX.Licensing.v3.ShadowLabel();

		// snagLearnMoreLabel

		snagLearnMoreLabel = new DeployLX.Licensing.v3.ShadowLabel();

		// snagPictureBox

		snagPictureBox = new DeployLX.Licensing.v3.BufferedPictureBox();

		// snagLabel

		snagLabel = new DeployLX.Licensing.v3.ShadowLabel();

		Sidebar.SuspendLayout();
		ContentArea.SuspendLayout();
		SuspendLayout();

		// Sidebar

		Sidebar.Controls.Add(actBottomPanel);

		Sidebar.Controls.Add(actExtendButton);
		Sidebar.Location = new System.Drawing.Point(0, 0);
		Sidebar.Size = new Size(170, 421);
		Sidebar.Controls.SetChildIndex(this.actExtendButton, 0);
		Sidebar.Controls.SetChildIndex(this.actBottomPanel, 0);

		// ContentArea
		ContentArea.Controls.Add(snagPictureBox);
		ContentArea.Controls.Add(snagLabel);
		ContentArea.Controls.Add(snagLearnMoreLabel);
		ContentArea.Controls.Add(actDescriptionLabel);
		ContentArea.Controls.Add(actLaterButton);
		ContentArea.Controls.Add(actManuallyButton);
		ContentArea.Controls.Add(actOnlineButton);
		ContentArea.Controls.Add(actProductNameLabel);
		ContentArea.Location = new System.Drawing.Point(170, 0);
		ContentArea.Size = new Size(514, 421);

		// actBottomPanel

		actBottomPanel.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left);
		actBottomPanel.BackColor = Color.Transparent;
		actBottomPanel.Location = new System.Drawing.Point(20, 141);
		actBottomPanel.Name = StringDecoder.Decode("ᓈᓜᓝᓊᓝᓞᓜᒹᓊᓗᓎᓕ");
		actBottomPanel.Size = new System.Drawing.Size(130, 217);
		actBottomPanel.TabIndex = 4;
		
		// actExtendButton
		
		actExtendButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
		actExtendButton.Location = new System.Drawing.Point(20, 364);
		actExtendButton.Name = StringDecoder.Decode("ᓈᓎᓡᓝᓎᓗᓍ");
		actExtendButton.Size = new System.Drawing.Size(130, 23);
		actExtendButton.TabIndex = 0;
		actExtendButton.Text = StringDecoder.Decode("ᒌᒾᒲᓈᒮᓗᓝᓎᓛᒮᓡᓝᓎᓗᓜᓒᓘᓗᒬᓘᓍᓎ");
		actExtendButton.Click += new System.EventHandler(this.OnExtend);
		
		// actProductNameLabel
		
		actProductNameLabel.AutoSize = true;
		actProductNameLabel.BackColor = System.Drawing.Color.Transparent;
		actProductNameLabel.Cursor = System.Windows.Forms.Cursors.Default;
		actProductNameLabel.Location = new System.Drawing.Point(16, 16);
		actProductNameLabel.Name = StringDecoder.Decode("ᓈᓊᓌᓝᓒᓟᓊᓝᓎᒽᓒᓝᓕᓎ");
		actProductNameLabel.Size = new System.Drawing.Size(86, 15);
		actProductNameLabel.TabIndex = 0;
		actProductNameLabel.Text = StringDecoder.Decode("ᒌᒾᒲᓈᒪᓌᓝᓒᓟᓊᓝᓎᒽᓒᓝᓕᓎ");
		actProductNameLabel.LocalizationID = null;
		actProductNameLabel.UseMediumFont = false;
		
		// actOnlineButton

		actOnlineButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
		actOnlineButton.Location = new System.Drawing.Point(16, 125);
		actOnlineButton.Name = StringDecoder.Decode("ᓈᓊᓌᓝᓒᓟᓊᓝᓎᒸᓗᓕᓒᓗᓎ");
		actOnlineButton.Size = new System.Drawing.Size(482, 36);
		actOnlineButton.TabIndex = 0;
		actOnlineButton.Text = StringDecoder.Decode("ᒌᒾᒲᓈᒪᓌᓝᓒᓟᓊᓝᓎᒸᓗᓕᓒᓗᓎ");
		actOnlineButton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		actOnlineButton.Click += new System.EventHandler(this.OnActivateOnline);
		
		// actManuallyButton
		
		actManuallyButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
		actManuallyButton.Location = new System.Drawing.Point(16, 177);
		actManuallyButton.Name = StringDecoder.Decode("ᓈᓊᓌᓝᓒᓟᓊᓝᓎᒶᓊᓗᓞᓊᓕᓕᓢ");
		actManuallyButton.Size = new System.Drawing.Size(482, 36);
		actManuallyButton.TabIndex = 1;
		actManuallyButton.Text = StringDecoder.Decode("ᒌᒾᒲᓈᒪᓌᓝᓒᓟᓊᓝᓎᒶᓊᓗᓞᓊᓕᓕᓢ");
		actManuallyButton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		actManuallyButton.Click += new System.EventHandler(this.OnActivateManually);
		
		// actLaterButton
		
		actLaterButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
		actLaterButton.Location = new System.Drawing.Point(16, 229);
		actLaterButton.Name = StringDecoder.Decode("ᓈᓊᓌᓝᓒᓟᓊᓝᓎᒵᓊᓝᓎᓛ");
		actLaterButton.Size = new System.Drawing.Size(482, 36);
		actLaterButton.TabIndex = 2;
		actLaterButton.Text = StringDecoder.Decode("ᒌᒾᒲᓈᒪᓌᓝᓒᓟᓊᓝᓎᒵᓊᓝᓎᓛ");
		actLaterButton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		actLaterButton.Click += new System.EventHandler(this.OnActivateLater);
		
		// actDescriptionLabel
		
		actDescriptionLabel.BackColor = System.Drawing.Color.Transparent;
		actDescriptionLabel.Cursor = System.Windows.Forms.Cursors.Default;
		actDescriptionLabel.Location = new System.Drawing.Point(16, 44);
		actDescriptionLabel.Name = StringDecoder.Decode("ᓈᓗᓘᓝᓒᓌᓎ");
		actDescriptionLabel.Size = new System.Drawing.Size(482, 61);
		actDescriptionLabel.TabIndex = 0;
		actDescriptionLabel.LocalizationID = null;
		actDescriptionLabel.UseMediumFont = true;
		
		// snagLearnMoreLabel

		snagLearnMoreLabel.BackColor = System.Drawing.Color.Transparent;
		snagLearnMoreLabel.Cursor = System.Windows.Forms.Cursors.Default;
		snagLearnMoreLabel.Location = new System.Drawing.Point(16, 354);
		snagLearnMoreLabel.Name = StringDecoder.Decode("ᓈᓠᓊᓛᓗᓒᓗᓐ");
		snagLearnMoreLabel.Size = new System.Drawing.Size(482, 48);
		snagLearnMoreLabel.TabIndex = 13;
		snagLearnMoreLabel.Text = StringDecoder.Decode("ᒌᒾᒲᓈᒪᓌᓝᓒᓟᓊᓝᓒᓘᓗᒶᓊᓌᓑᓒᓗᓎᓀᓊᓛᓗᓒᓗᓐ");
		snagLearnMoreLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
		snagLearnMoreLabel.LocalizationID = null;
		snagLearnMoreLabel.UseMediumFont = false;

		// snagPictureBox

		snagPictureBox.BackColor = System.Drawing.Color.Transparent;
		snagPictureBox.Location = new System.Drawing.Point(16, 294);
		snagPictureBox.Name = StringDecoder.Decode("ᓈᓛᓎᓚᓞᓒᓛᓎᓍᒲᓌᓘᓗ");
		snagPictureBox.SetOffsetBackgroundImage(false);
		snagPictureBox.Size = new System.Drawing.Size(16, 16);
		snagPictureBox.TabIndex = 16;
		snagPictureBox.TabStop = false;

		// snagLabel

		snagLabel.BackColor = System.Drawing.Color.Transparent;
		snagLabel.Cursor = System.Windows.Forms.Cursors.Default;
		snagLabel.Location = new System.Drawing.Point(38, 293);
		snagLabel.Name = StringDecoder.Decode("ᓈᓛᓎᓚᓞᓒᓛᓎᓍᒼᓞᓖᓖᓊᓛᓢ");
		snagLabel.Size = new System.Drawing.Size(460, 52);
		snagLabel.TabIndex = 15;
		snagLabel.LocalizationID = null;
		snagLabel.UseMediumFont = false;

		// ActivationLimitPanel

		Name = StringDecoder.Decode("ᒪᓌᓝᓒᓟᓊᓝᓒᓘᓗᒹᓊᓗᓎᓕ");
		
		Sidebar.ResumeLayout(false);
		ContentArea.ResumeLayout(false);
		ContentArea.PerformLayout();
		ResumeLayout(false);

	}

	protected internal override void LoadPanel(LicenseContext context)
	{
		base.LoadPanel (context);

		// The same limit object passed to the constructor, read back through the base panel.
		ActivationLimit actLimit = ((LicensePanelBase)this).GetLimit() as ActivationLimit;
		if(actLimit.Logo != null)
		{
			this.SetBannerImage(ValueConverter.LoadImageFromPath(actLimit.Logo));
		}

		// The description is a localized format filled with the product name of the host context's
		// license.
		this.actDescriptionLabel.Text = LocalizedText.Format(StringDecoder.Decode("ᒾᒲᓈᒪᓌᓝᓒᓟᓊᓝᓒᓘᓗᒷᓘᓝᓒᓌᓎ"), new object[] { ((LicensePanelBase)this).GetSkinHost().Context.License.ProductName });
		this.actOnlineButton.Image = ImageResources.GetPicture07();
		this.actManuallyButton.Image = ImageResources.GetPicture07();
		this.actLaterButton.Image = ImageResources.GetPicture07();

		snagPictureBox.Image = ImageResources.GetPicture10();
		snagLabel.Text = ActivationLimit.GetActivationFailureDescription(actLimit, context);

		// Tops are reset to their designer values first, so repeated loads do not pile up the
		// 52-pixel shifts below.
		actManuallyButton.Top = 177;
		actLaterButton.Top = 229;

		// With no servers, the online button is hidden and the others move up one slot: manual
		// goes from 177 to 125, and later from 229 to 177. If manual is also hidden, later ends at
		// 125.
		if(actLimit.Servers.Count == 0)
		{
			actOnlineButton.Enabled = false;
			actOnlineButton.Visible = false;

			actManuallyButton.Top -= 52;
			actLaterButton.Top -= 52;
		}

		// Manual activation is hidden when it is not allowed or when online activation is
		// required.
		if(!actLimit.AllowManualActivation || actLimit.RequireOnlineActivation)
		{
			actManuallyButton.Enabled = false;
			actManuallyButton.Visible = false;

			actLaterButton.Top -= 52;
		}
		
		// foundcancel records whether any extendable limit can be extended. ypos is the next free
		// vertical position in the bottom panel.
		bool foundcancel = false;
		int ypos = 0;

		// Clearing first keeps a reload from stacking duplicate rows.
		actBottomPanel.Controls.Clear();
		ExtendableLimit2[] summaries = ((LicensePanelBase)this).GetLimit().Profile.GetExtendableLimits();

		if (summaries != null)
		{
			foreach (ExtendableLimit2 sum in summaries)
			{
				int low;
				int high;
				int val;
				sum.GetUseRange(SkinHost.Context, out low, out high, out val);
				
				string desc = sum.GetUseDescription(SkinHost.Context);
				
				if(desc != null)
				{
					DeployLX.Licensing.v3.ShadowLabel txt = new DeployLX.Licensing.v3.ShadowLabel();
					txt.Width = actBottomPanel.Width;
					txt.Top = ypos;
					
					// With fewer than four summaries, rows are larger (40-pixel label, 24-pixel
					// bar, medium font). With four or more, they shrink to 30 and 16 so they fit
					// the 217-pixel panel.
					if(summaries.Length < 4)
					{
						txt.Height = 40;
						txt.UseMediumFont = true;
					}
					else
					{
						txt.Height = 30;
						txt.UseMediumFont = false;
					}
					
					txt.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
					txt.Text = desc;
					txt.BackColor = System.Drawing.Color.Transparent;
					this.actBottomPanel.Controls.Add(txt);
					
					// Each added control starts the next one 4 pixels below its bottom edge.
					ypos = txt.Bottom + 4;
					
					txt.BringToFront();
				}
				
				// A bar is shown only when val is non-negative and high is positive. Example: low
				// 0, high 30, val 10 gives Maximum 30 and Value max(20, 0) = 20.
				if ((val >= 0) && (high > 0))
				{
					ProgressBar prog = new ProgressBar();
					prog.Width = actBottomPanel.Width;
					prog.Top = ypos;
					if(summaries.Length < 4)
					{
						prog.Height = 24;
					}
					else
					{
						prog.Height = 16;
					}
					
					prog.Minimum = 0;
					prog.Maximum = high-low;
					prog.Value = Math.Max(high - val, low);
					prog.Step = 1;
					prog.Style = ProgressBarStyle.Continuous;
					this.actBottomPanel.Controls.Add(prog);
					
					ypos = prog.Bottom + 4;
					
					prog.BringToFront();
				}
				
				foundcancel |= sum.CanExtend;
			}
		}
		
		// If summaries is null, foundcancel stays false and the extend button is hidden.
		this.actExtendButton.Visible = foundcancel && !actLimit.Restricted;
		
	}
	protected internal override void InitializePanel()
	{
		ActivationLimit actLimit = ((LicensePanelBase)this).GetLimit() as ActivationLimit;

		// The default button runs the Cancel command and is also registered as the host's cancel
		// button.
		System.Windows.Forms.Button b = this.CreateDefaultButton(StringDecoder.Decode("ᒌᒾᒲᓈᒬᓊᓗᓌᓎᓕ"));
		b.Click += new System.EventHandler(this.OnClose);
		SkinHost.CancelButton = b;

		if(!actLimit.CanPostpone(SkinHost.Context))
		{
			actLaterButton.Visible = false;
			actLaterButton.Enabled = false;
		}
		else if(actLimit.Delay > 0)
		{
			// The timer is created and its handler attached only once, so calling this again
			// restarts the same timer.
			if(this.timer == null)
			{
				this.timer = new System.Windows.Forms.Timer();
				this.timer.Tick += new EventHandler(this.OnTimer);
			}

			this.timer.Interval = 1000;
			this.seconds = actLimit.Delay;
			this.timer.Start();

			this.actLaterButton.Enabled = false;
			
			// The panel is marked unsafe to change until OnTimer finishes the countdown.
			base.SetSafeToChange(false);
		}

		System.Windows.Forms.Label learnmore = this.CreateDefaultLabel(LocalizedText.Format(StringDecoder.Decode("ᒾᒲᓈᒽᓎᓕᓕᒶᓎᒶᓘᓛᓎᒪᓌᓝᓒᓟᓊᓝᓒᓘᓗ"), new object[0]), StringDecoder.Decode("ᒌ"), ImageResources.GetPicture10());
		learnmore.Click += new EventHandler(this.OnLearnMore);
		
		if(((LicensePanelBase)this).GetLimit().License.LicenseAgreement != null)
		{
			// When the license has an agreement, another default label is created whose click goes
			// through OnSync to HandleEula.
			learnmore = this.CreateDefaultLabel(LocalizedText.Format(StringDecoder.Decode("ᒾᒲᓈᒵᓒᓌᓎᓗᓜᓎᒪᓐᓛᓎᓎᓖᓎᓗᓝ"), new object[0]), StringDecoder.Decode("ᒌ"), ImageResources.GetPicture09());
			learnmore.Click += new EventHandler(this.OnSync);
		}
	}

	protected internal override void PanelShown(bool safeToChange)
	{
		base.PanelShown (safeToChange);

		// Focus moves to the next selectable control after the description label.
		this.SelectNextControl(actDescriptionLabel, true, true, true, true);

		// The legacy-mode message appears only when the panel is safe to change and already
		// initialized.
		if(((ActivationLimit)((LicensePanelBase)this).GetLimit()).LegacyMode)
		{
			if(safeToChange)
			{
				if(this.Initialized)
				{
					this.ShowMessage(StringDecoder.Decode("ᒾᒲᓈᒻᓎᓊᓌᓝᓒᓟᓊᓝᓒᓘᓗᒷᓘᓝᓒᓌᓎ"), null, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}
			}
		}
	}

	protected virtual void HandleActivateLater() 
	{
		ActivationLimit actLimit = (ActivationLimit)((LicensePanelBase)this).GetLimit();
		
		// CanPostpone is checked again at click time, so postponing happens only if it is still
		// allowed.
		if(actLimit.CanPostpone(SkinHost.Context))
		{
			base.RunCommand(PanelCommand.Postpone);
		}
	}
	
	protected virtual void HandleActivateOnline()
	{
		this.NavigateToPanel(new ActivateOnlineDialog(((LicensePanelBase)this).GetLimit() as ActivationLimit), new PanelCallback(this.OnOnlineActivationPanelClosing));
	}

	protected virtual void HandleActivateManually()
	{
		this.NavigateToPanel(new ActivateManuallyDialog(((LicensePanelBase)this).GetLimit() as ActivationLimit), new PanelCallback(this.OnManualActivationPanelClosing));
	}
	
	protected virtual void HandleExtend()
	{
		LimitProfile prof = ((LicensePanelBase)this).GetLimit().License.Profile;
		// The method returns without navigating when there are no extendable limits or none of
		// them can extend.
		Limit[] sums = prof.GetLimits(typeof(ExtendableLimit2), true);
		
		if((sums == null)||(sums.Length == 0))
		{
			return;
		}
		
		bool foundcancel = false;
		
		foreach(ExtendableLimit2 sum in sums)
		{
			if(sum.CanExtend)
			{
				foundcancel = true;
				break;
			}
		}
		
		if(!foundcancel)
		{
			return;
		}

		LimitProfile profile = ((LicensePanelBase)this).GetLimit().Profile;

		// The extension panel receives the negation of CanPostpone together with the extendable
		// limits of the limit's own profile.
		this.NavigateToPanel(new LicenseExtensionPanel(!((ActivationLimit)((LicensePanelBase)this).GetLimit()).CanPostpone(SkinHost.Context), profile.GetLimits(typeof(ExtendableLimit2), true)), new PanelCallback(this.OnExtendPanelClosing));
	}
	
	protected virtual void HandleTellMeMore()
	{
		base.NavigateToPanel(new TellMeMoreDialog(((LicensePanelBase)this).GetLimit() as ActivationLimit, true), null);
	}

	private void OnTimer(object sender, System.EventArgs e)
	{
		// Example with a delay of 3: the ticks show 2, then 1, and at 0 the timer stops. The
		// postpone button is then enabled according to CanPostpone, its plain text is restored,
		// and the panel becomes safe to change.
		this.seconds--;
		
		if(this.seconds > 0)
		{
			this.actLaterButton.Text = string.Format(StringDecoder.Decode("ᓤᒙᓦᒉᒑᓤᒚᓦᒒ"), LocalizedText.Format(StringDecoder.Decode("ᒾᒲᓈᒪᓌᓝᓒᓟᓊᓝᓎᒵᓊᓝᓎᓛ"), new object[0]), this.seconds);
		}
		else
		{
			this.timer.Stop();
			
			this.actLaterButton.Enabled = ((ActivationLimit)((LicensePanelBase)this).GetLimit()).CanPostpone(SkinHost.Context);
			this.actLaterButton.Text = LocalizedText.Format(StringDecoder.Decode("ᒾᒲᓈᒪᓌᓝᓒᓟᓊᓝᓎᒵᓊᓝᓎᓛ"), new object[0]);
			
			base.SetSafeToChange(true);
		}
	}

	private void OnActivateLater(object sender, System.EventArgs e) 
	{
		this.HandleActivateLater();
	}
	private void OnClose(object sender, System.EventArgs e)
	{                              
		base.RunCommand(PanelCommand.Cancel);
	}
	private void OnExtend(object sender, System.EventArgs e)
	{
		this.HandleExtend();
	}
	private void OnLearnMore(object sender, System.EventArgs e)
	{
		this.HandleTellMeMore();
	}
	private void OnActivateOnline(object sender, System.EventArgs e)
	{
		this.HandleActivateOnline();
	}
	private void OnActivateManually(object sender, System.EventArgs e)
	{
		this.HandleActivateManually();
	}
	private void OnSync(object sender, System.EventArgs e)
	{
		this.HandleEula();
	}

	protected internal override void UpdateFromTheme()
	{
		base.UpdateFromTheme();
	
		this.actOnlineButton.Font = ((LicensePanelBase)this).GetSkinHost().TitleFont;
		this.actManuallyButton.Font = ((LicensePanelBase)this).GetSkinHost().TitleFont;
		this.actLaterButton.Font = ((LicensePanelBase)this).GetSkinHost().TitleFont;
		// The product name uses the panel font 5 points larger and bold. The buttons take the
		// host's title font.
		this.actProductNameLabel.Font = new Font(this.Font.FontFamily, this.Font.Size + 5, System.Drawing.FontStyle.Bold);
	}

	protected internal override void HandleKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		switch(e.KeyCode)
		{
		// F6 calls the extend handler even when the extend button is hidden; HandleExtend itself
		// returns when nothing can extend.
		case (Keys.F6):
			e.Handled = true;
			this.OnExtend(this.actExtendButton, System.EventArgs.Empty);
			break;
			
		case (Keys.F7):
			// F7 checks only AllowManualActivation, not RequireOnlineActivation.
			if(((ActivationLimit)((LicensePanelBase)this).GetLimit()).AllowManualActivation)
			{
				this.OnActivateManually(this.actManuallyButton, System.EventArgs.Empty);
			}
			break;
		}

		// The base handler runs for every key, including the ones handled above.
		base.HandleKeyDown(sender, e);
	}
}
