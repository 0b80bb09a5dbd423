/*
 * Runs an online extension request against a server for each limit and shows progress until the
 * requests finish. The constructor picks the progress animation: a marquee bar, or a one-second
 * timer that steps the bar itself. InitializePanel builds the cancel, retry and back buttons, and
 * PanelShown starts the requests once the panel is initialized. ShowCompleted and ShowFailed swap
 * which controls show. Retry restarts the animation and the requests, and cancel either aborts
 * pending requests or closes the panel. DestroyHandle cancels requests still running.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DeployLX.Licensing.v3;

partial class ExtendOnlinePanel : LicensePanelBase
{
    private ServerExtendRequest[] requests;
    private Limit[] limits;
    
    /// <summary>
    /// Created only when setting the marquee style throws, and then drives the bar by hand in
    /// OnTimerTick.
    /// </summary>
    private Timer progressTimer;
    private Button cancelButton;
    private Button backButton;
    private Button retryButton;
    private ProgressBar progressBar;
    private ShadowLabel statusLabel;
    private Panel errorPanel;
    private ShadowLabel errorLabel;
    private SkinnedButton detailsButton;
    private PictureBox errorPicture;
    private ShadowLabel resultLabel;

    public ExtendOnlinePanel(Limit[] limits)
        : base(null)
    {
        this.InitializeComponent();
        
        // If assigning Marquee throws, the catch creates the timer instead. Its ticks move the bar
        // one step per second through the 0..10 range that InitializeComponent sets.
        try
        {
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
        }
        catch
        {
            this.progressTimer = new Timer();
            this.progressTimer.Interval = 1000;
            this.progressTimer.Tick += new EventHandler(this.OnTimerTick);
        }

        this.errorPicture.Image = ImageResources.GetPicture06();
        
        this.limits = limits;
    }
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
    }
    
    private void InitializeComponent()
    {
        this.progressBar = new ProgressBar();
        this.statusLabel = new ShadowLabel();
        this.errorPanel = new Panel();
        this.errorPicture = new System.Windows.Forms.PictureBox();
        this.detailsButton = new DeployLX.Licensing.v3.SkinnedButton();
        this.errorLabel = new DeployLX.Licensing.v3.ShadowLabel();
        this.resultLabel = new DeployLX.Licensing.v3.ShadowLabel();
        this.errorPanel.SuspendLayout();
        this.SuspendLayout();
        // 
        // progressBar
        // 
        this.progressBar.Location = new System.Drawing.Point(146, 160);
        this.progressBar.Maximum = 10;
        this.progressBar.Name = StringDecoder.a("ᓈᓙᓛᓘᓐᓛᓎᓜᓜᓒᓗᓐ");
        this.progressBar.Size = new System.Drawing.Size(392, 23);
        this.progressBar.TabIndex = 0;
        // 
        // statusLabel
        // 
        this.statusLabel.AutoSize = true;
        this.statusLabel.Cursor = System.Windows.Forms.Cursors.Default;
        this.statusLabel.Location = new System.Drawing.Point(143, 131);
        this.statusLabel.Name = StringDecoder.a("ᓈᓎᓡᓝᓎᓗᓍᓒᓗᓐᒷᓘᓝᓒᓌᓎ");
        this.statusLabel.Size = new System.Drawing.Size(4, 17);
        this.statusLabel.TabIndex = 1;
        this.statusLabel.UseMediumFont = true;
        // 
        // errorPanel
        // 
        this.errorPanel.BackColor = System.Drawing.Color.Transparent;
        this.errorPanel.Controls.Add(this.errorPicture);
        this.errorPanel.Controls.Add(this.detailsButton);
        this.errorPanel.Controls.Add(this.errorLabel);
        this.errorPanel.Location = new System.Drawing.Point(146, 212);
        this.errorPanel.Name = StringDecoder.a("ᓈᓎᓛᓛᓘᓛᒹᓊᓗᓎᓕ");
        this.errorPanel.Size = new System.Drawing.Size(395, 116);
        this.errorPanel.TabIndex = 3;
        this.errorPanel.Visible = false;
        // 
        // errorPicture
        // 
        this.errorPicture.Location = new System.Drawing.Point(0, 0);
        this.errorPicture.Name = StringDecoder.a("ᓈᓎᓛᓛᓘᓛᒲᓖᓊᓐᓎ");
        this.errorPicture.Size = new System.Drawing.Size(48, 48);
        this.errorPicture.TabIndex = 6;
        this.errorPicture.TabStop = false;
        // 
        // detailsButton
        // 
        this.detailsButton.Location = new System.Drawing.Point(297, 88);
        this.detailsButton.Name = StringDecoder.a("ᓈᓍᓎᓝᓊᓒᓕᓜ");
        this.detailsButton.Size = new System.Drawing.Size(95, 25);
        this.detailsButton.TabIndex = 5;
        this.detailsButton.Text = StringDecoder.a("ᒌᒾᒲᓈᒭᓎᓝᓊᓒᓕᓜ");
        this.detailsButton.Click += new System.EventHandler(this.OnDetailsClick);
        // 
        // errorLabel
        // 
        this.errorLabel.Cursor = System.Windows.Forms.Cursors.Default;
        this.errorLabel.Location = new System.Drawing.Point(54, 0);
        this.errorLabel.Name = StringDecoder.a("ᓈᓎᓛᓛᓘᓛᒷᓘᓝᓒᓌᓎ");
        this.errorLabel.Size = new System.Drawing.Size(341, 72);
        this.errorLabel.TabIndex = 2;
        this.errorLabel.Text = StringDecoder.a("ᒌᒾᒲᓈᒮᓡᓝᓎᓗᓜᓒᓘᓗᒸᓗᓕᓒᓗᓎᒮᓛᓛᓘᓛᓜ");
        this.errorLabel.UseMediumFont = true;
        // 
        // resultLabel
        // 
        this.resultLabel.AutoSize = true;
        this.resultLabel.Cursor = System.Windows.Forms.Cursors.Default;
        this.resultLabel.Location = new System.Drawing.Point(144, 131);
        this.resultLabel.Name = StringDecoder.a("ᓈᓜᓞᓌᓌᓎᓜᓜᒵᓊᓋᓎᓕ");
        this.resultLabel.Size = new System.Drawing.Size(122, 17);
        this.resultLabel.TabIndex = 4;
        this.resultLabel.Text = StringDecoder.a("ᒌᒾᒲᓈᒮᓡᓝᓎᓗᓜᓒᓘᓗᒼᓞᓌᓌᓎᓜᓜ");
        this.resultLabel.UseMediumFont = true;
        this.resultLabel.Visible = false;
        // 
        // ExtendOnlinePanel
        // 
        this.Controls.Add(this.resultLabel);
        this.Controls.Add(this.errorPanel);
        this.Controls.Add(this.statusLabel);
        this.Controls.Add(this.progressBar);
        this.Name = StringDecoder.a("ᒮᓡᓝᓎᓗᓍᒸᓗᓕᓒᓗᓎᒹᓊᓗᓎᓕ");
        this.errorPanel.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
    
    protected override void DestroyHandle()
    {
        base.DestroyHandle();
        
        // When the window handle is destroyed, every request whose worker is still running is
        // cancelled. Requests with no Handle are skipped.
        if (requests != null)
        {
            for (int i = 0; i < requests.Length; i++)
            {
                ServerExtendRequest request = requests[i];
                if (request.Handle != null && !request.Handle.IsCompleted)
                    request.Handle.Cancel();
            }
        }
    }
    
    protected internal override void InitializePanel()
    {
        // The timer exists only in the fallback mode, so a marquee bar needs no restart here.
        if (this.progressTimer != null)
            this.progressTimer.Enabled = true;
        
        // The cancel button's caption depends on IsInitialized. Retry and back start hidden when
        // the panel is initialized.
        if (this.IsInitialized())
            this.cancelButton = this.CreateButton(StringDecoder.a("ᒾᒲᓈᒼᓝᓘᓙ"), 30);
        else
            this.cancelButton = this.CreateButton(StringDecoder.a("ᒾᒲᓈᒬᓊᓗᓌᓎᓕ"), 30);
        this.cancelButton.Click += new EventHandler(this.OnCancelClick);
        this.retryButton = this.CreateDefaultButton(StringDecoder.a("ᒾᒲᓈᒻᓎᓝᓛᓢ"));
        this.retryButton.Click += new EventHandler(this.OnRetryClick);
        this.retryButton.Visible = !this.IsInitialized();
        this.backButton = this.CreateDefaultButton(StringDecoder.a("ᒾᒲᓈᒰᓘᒫᓊᓌᓔ"));
        this.backButton.Click += new EventHandler(this.OnBackClick);
        this.backButton.Visible = !this.IsInitialized();
        // Registered with the skin host as its cancel and accept buttons, so retry is the default
        // action.
        this.GetSkinHost().CancelButton = this.cancelButton;
        this.GetSkinHost().AcceptButton = this.retryButton;
    }

    private void ShowCompleted()
    {
        TriBool triBool = TriBool.FromState(2);
        
        // One TriBool state is applied to the result label, progress bar, cancel button and status
        // label together. A new default button then runs Success | Closing and takes focus.
        this.ApplyTriBool(triBool, new Control[] { this.resultLabel, this.progressBar, this.cancelButton, this.statusLabel });
        
        this.Complete();
        
        Button button = this.CreateDefaultButton(StringDecoder.a("ᒾᒲᓈᒸᒴ"));
        button.Click += new EventHandler(this.OnOkClick);
        this.GetSkinHost().AcceptButton = button;
        button.Select();
    }
    void ShowFailed()
    {
        // The cancel button is relabelled, and the error panel, retry and back get their own
        // state. Blocks stops the marquee animation until OnRetryClick sets it back.
        this.cancelButton.Text = LocalizedText.Format(StringDecoder.a("ᒾᒲᓈᒬᓊᓗᓌᓎᓕ"));
        
        TriBool triBool = TriBool.FromState(1);
        
        this.ApplyTriBool(triBool, new Control[] { this.errorPanel, this.retryButton, this.backButton });
        
        this.retryButton.Select();
        
        this.progressBar.Style = ProgressBarStyle.Blocks;
    }
    private void OnOkClick(object sender, EventArgs e)
    {
        this.RunCommand(PanelCommand.Success | PanelCommand.Closing);
    }
    private void OnCancelClick(object sender, EventArgs e)
    {
        // The flag starts true and is ANDed with each worker's IsCompleted. With every request
        // done, the panel closes with Cancel | Closing. Otherwise every worker is cancelled and
        // the panel stays open.
        bool flag = true;
        
        for (int i = 0; i < this.requests.Length; i++)
        {
            ServerExtendRequest request = this.requests[i];
            flag &= request.Handle.IsCompleted;
        }
        
        if (flag)
        {
            this.RunCommand(PanelCommand.Cancel | PanelCommand.Closing);
        }
        else
        {
            for (int j = 0; j < this.requests.Length; j++)
            {
                ServerExtendRequest request2 = this.requests[j];
                request2.Handle.Cancel();
            }
        }
    }
    private void OnTimerTick(object sender, EventArgs e)
    {
        // The bar wraps: a value of 9 steps to 10, which equals Maximum, so it goes back to
        // Minimum.
        this.progressBar.Increment(1);
        
        if (this.progressBar.Value == this.progressBar.Maximum)
        {
            this.progressBar.Value = this.progressBar.Minimum;
        }
        
        // Any request still running returns early and keeps the timer on. A null Handle counts as
        // finished. Once none is pending, the timer stops and the bar resets.
        for (int i = 0; i < this.requests.Length; i++)
        {
            ServerExtendRequest request = this.requests[i];
            if (request.Handle != null && !request.Handle.IsCompleted)
            {
                return;
            }
        }
        
        this.progressTimer.Enabled = false;
        this.progressBar.Value = this.progressBar.Minimum;
    }
    private void OnBackClick(object sender, EventArgs e)
    {
        this.RunCommand(PanelCommand.Back);
    }
    private void OnRetryClick(object sender, EventArgs e)
    {
        // This reverses ShowFailed: the caption and control states go back, the animation restarts
        // by timer or marquee, and then the requests are sent again.
        this.cancelButton.Text = LocalizedText.Format(StringDecoder.a("ᒾᒲᓈᒼᓝᓘᓙ"));
        
        TriBool triBool = TriBool.FromState(0);
        
        this.ApplyTriBool(triBool, new Control[] { this.errorPanel, this.retryButton, this.backButton });
        
        if (this.progressTimer != null)
            this.progressTimer.Enabled = true;
        else
            this.progressBar.Style = ProgressBarStyle.Marquee;
        
        this.StartRequests();
    }

    private void OnDetailsClick(object sender, EventArgs e)
    {
        // Only the host context's last validation record is wrapped into a one-item collection for
        // the validation dialog. The dialog is opened with no callback.
        ValidationRecordCollection records = new ValidationRecordCollection(new ValidationRecord[]{
            this.GetSkinHost().Context.GetLastRecord()
        });
        
        this.NavigateToPanel(new LicenseValidationDialog(null, null, LocalizedText.Format(StringDecoder.a("ᒾᒲᓈᒮᓛᓛᓘᓛᓜᒬᓘᓗᓗᓎᓌᓝᓒᓗᓐᒽᓘᒼᓎᓛᓟᓎᓛ")), records, true), null);
    }
    protected internal override void PanelShown(bool safeToChange)
    {
        base.PanelShown(safeToChange);
        
        // Requests start only when the panel is initialized and the caller reports it is safe to
        // change.
        if (this.Initialized)
        {
            if (safeToChange)
                this.StartRequests();
        }
    }

    sealed partial class ServerExtendRequest
    {
        /// <summary>
        /// Holds the worker returned by ExtendAtServerAsync, which the panel polls, cancels and
        /// reads results from.
        /// </summary>
        public ValidationWorker Handle;
        private EventHandler completed;

        public ServerExtendRequest(ExtendableLimit2 limit, LicenseContext context, EventHandler completed)
        {
            this.result = 0;
            this.completed = completed;
            // The server call starts in the constructor, with OnRequestCompleted as its completion
            // handler.
            this.Handle = limit.ExtendAtServerAsync(context, true, new EventHandler(this.OnRequestCompleted));
        }

        public void OnRequestCompleted(object sender, EventArgs e)
        {
            // The worker's result is stored before the caller's completed handler runs, with the
            // original sender and arguments forwarded.
            this.result = Handle.GetResult();
            
            if (this.completed != null)
                this.completed(sender, e);
        }
    }
}
