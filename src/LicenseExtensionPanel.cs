/*
 * Lets the user extend a set of limits by typing a code for each, by going online, or by opening a
 * purchase link. The constructor lays the panel out for automatic or user-started requests.
 * InitializePanel folds all the limits into shared flags, sets the texts and buttons, and builds
 * one row per limit: a computed key, labels and a code text box tagged with its limit.
 * HandleExtend reads those rows back through each box's Tag and applies the codes, and
 * HandleExtendOnline hands the same limits to ExtendOnlinePanel. UpdateFromTheme enlarges the
 * title font.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DeployLX.Licensing.v3;

partial class LicenseExtensionPanel : SidebarLicensePanel
{
    private SkinnedPanel extensionPanel;
    private ShadowLabel instructionsLabel;
    private ShadowLabel expiredLabel;
    private BufferedPanel codesPanel;
    private ShadowLabel serialCaptionLabel;
    private ShadowLabel serialNumberLabel;
    private SkinnedButton purchaseButton;
    private ShadowLabel titleLabel;
    private Limit[] limits;

    public LicenseExtensionPanel(bool autoExtensionRequest, params Limit[] limits)
        : base(null)
    {
        this.InitializeComponent();
        this.extensionPanel.DockPadding.All = 15;
        
        this.limits = limits;
        // The expired label shows only for automatic requests.
        this.expiredLabel.Visible = autoExtensionRequest;
        
        // Without the expired label, instructions move up into its place, and extensionPanel moves
        // to 10 px below them and grows by the same amount, so its bottom stays fixed. With the
        // designer values, instructions move from 115 to 54, the panel top goes from 176 to 122,
        // and its height grows from 226 to 280, keeping the bottom at 402.
        if (!autoExtensionRequest)
        {
            instructionsLabel.Top = expiredLabel.Top;
            int prevBottom = extensionPanel.Bottom;
            extensionPanel.Top = instructionsLabel.Bottom + 10;
            extensionPanel.Height += prevBottom - extensionPanel.Bottom;
        }
    }
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
    }
    private void InitializeComponent()
    {
        this.extensionPanel = new SkinnedPanel();
        this.serialCaptionLabel = new ShadowLabel();
        this.serialNumberLabel = new ShadowLabel();
        this.codesPanel = new BufferedPanel();
        this.instructionsLabel = new ShadowLabel();
        this.titleLabel = new ShadowLabel();
        this.expiredLabel = new ShadowLabel();
        this.purchaseButton = new DeployLX.Licensing.v3.SkinnedButton();
        base.Sidebar.SuspendLayout();
        base.ContentArea.SuspendLayout();
        this.extensionPanel.SuspendLayout();
        this.SuspendLayout();
        // 
        // Sidebar
        // 
        base.Sidebar.Controls.Add(this.purchaseButton);
        base.Sidebar.Location = new System.Drawing.Point(0, 0);
        base.Sidebar.Size = new System.Drawing.Size(170, 421);
        base.Sidebar.TabIndex = 0;
        base.Sidebar.Controls.SetChildIndex(this.purchaseButton, 0);
        // 
        // ContentArea
        // 
        base.ContentArea.Controls.Add(this.expiredLabel);
        base.ContentArea.Controls.Add(this.instructionsLabel);
        base.ContentArea.Controls.Add(this.titleLabel);
        base.ContentArea.Controls.Add(this.extensionPanel);
        base.ContentArea.Location = new System.Drawing.Point(170, 0);
        base.ContentArea.Size = new System.Drawing.Size(514, 421);
        // 
        // extensionPanel
        // 
        this.extensionPanel.BackColor = System.Drawing.Color.Transparent;
        this.extensionPanel.Controls.Add(this.serialCaptionLabel);
        this.extensionPanel.Controls.Add(this.serialNumberLabel);
        this.extensionPanel.Controls.Add(this.codesPanel);
        this.extensionPanel.Location = new System.Drawing.Point(13, 176);
        this.extensionPanel.Name = StringDecoder.a("ᓈᓎᓡᓝᓎᓗᓜᓒᓘᓗᓜᒹᓊᓗᓎᓕ");
        this.extensionPanel.SetOffsetBackgroundImage(true);
        this.extensionPanel.Size = new System.Drawing.Size(491, 226);
        this.extensionPanel.TabIndex = 1;
        // 
        // serialCaptionLabel
        // 
        this.serialCaptionLabel.BackColor = System.Drawing.Color.Transparent;
        this.serialCaptionLabel.Cursor = System.Windows.Forms.Cursors.Default;
        this.serialCaptionLabel.Location = new System.Drawing.Point(15, 15);
        this.serialCaptionLabel.Name = StringDecoder.a("ᓈᓜᓎᓛᓒᓊᓕᒷᓞᓖᓋᓎᓛᒵᓊᓋᓎᓕ");
        this.serialCaptionLabel.Size = new System.Drawing.Size(300, 20);
        this.serialCaptionLabel.TabIndex = 3;
        this.serialCaptionLabel.Text = StringDecoder.a("ᒌᒾᒲᓈᒼᓎᓛᓒᓊᓕᒷᓞᓖᓋᓎᓛ");
        this.serialCaptionLabel.LocalizationID = null;
        this.serialCaptionLabel.UseMediumFont = false;
        // 
        // serialNumberLabel
        // 
        this.serialNumberLabel.BackColor = System.Drawing.Color.Transparent;
        this.serialNumberLabel.Cursor = System.Windows.Forms.Cursors.Default;
        this.serialNumberLabel.Font = new System.Drawing.Font(StringDecoder.a("ᒵᓞᓌᓒᓍᓊᒉᒬᓘᓗᓜᓘᓕᓎ"), 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.serialNumberLabel.Location = new System.Drawing.Point(28, 34);
        this.serialNumberLabel.Name = StringDecoder.a("ᓈᓜᓎᓛᓒᓊᓕᒷᓞᓖᓋᓎᓛ");
        this.serialNumberLabel.Size = new System.Drawing.Size(438, 19);
        this.serialNumberLabel.TabIndex = 2;
        this.serialNumberLabel.Text = StringDecoder.a("ᓁᓁᓁᓁᓁᒖᓁᓁᓁᓁᓁᒖᓁᓁᓁᓁᓁᒖ");
        this.serialNumberLabel.ThemeColor = new string[] { StringDecoder.a("ᒰᓕᓊᓜᓜᒹᓊᓗᓎᓕᒱᓒᓐᓑᓕᓒᓐᓑᓝᒽᓎᓡᓝ"), StringDecoder.a("ᒰᓕᓊᓜᓜᒹᓊᓗᓎᓕᒽᓎᓡᓝ") };
        this.serialNumberLabel.LocalizationID = null;
        this.serialNumberLabel.UseMediumFont = false;
        // 
        // codesPanel
        // 
        this.codesPanel.AutoScroll = true;
        this.codesPanel.BackColor = System.Drawing.Color.Transparent;
        this.codesPanel.Location = new System.Drawing.Point(18, 70);
        this.codesPanel.Name = StringDecoder.a("ᓈᓎᓡᓝᓎᓗᓜᓒᓘᓗᓜᒱᓘᓜᓝ");
        this.codesPanel.Size = new System.Drawing.Size(449, 138);
        this.codesPanel.TabIndex = 0;
        // 
        // instructionsLabel
        // 
        this.instructionsLabel.BackColor = System.Drawing.Color.Transparent;
        this.instructionsLabel.Cursor = System.Windows.Forms.Cursors.Default;
        this.instructionsLabel.Location = new System.Drawing.Point(16, 115);
        this.instructionsLabel.Name = StringDecoder.a("ᓈᓎᓡᓝᓎᓗᓜᓒᓘᓗᒷᓘᓝᓒᓌᓎ");
        this.instructionsLabel.Size = new System.Drawing.Size(482, 58);
        this.instructionsLabel.TabIndex = 15;
        this.instructionsLabel.LocalizationID = null;
        this.instructionsLabel.UseMediumFont = true;
        // 
        // titleLabel
        // 
        this.titleLabel.AutoSize = true;
        this.titleLabel.BackColor = System.Drawing.Color.Transparent;
        this.titleLabel.Cursor = System.Windows.Forms.Cursors.Default;
        this.titleLabel.Location = new System.Drawing.Point(16, 16);
        this.titleLabel.Name = StringDecoder.a("ᓈᓎᓡᓝᓎᓗᓜᓒᓘᓗᒽᓒᓝᓕᓎ");
        this.titleLabel.Size = new System.Drawing.Size(0, 13);
        this.titleLabel.TabIndex = 14;
        this.titleLabel.LocalizationID = null;
        this.titleLabel.UseMediumFont = false;
        // 
        // expiredLabel
        // 
        this.expiredLabel.BackColor = System.Drawing.Color.Transparent;
        this.expiredLabel.Cursor = System.Windows.Forms.Cursors.Default;
        this.expiredLabel.Location = new System.Drawing.Point(16, 54);
        this.expiredLabel.Name = StringDecoder.a("ᓈᓎᓡᓙᓒᓛᓎᓍᒷᓘᓝᓒᓌᓎ");
        this.expiredLabel.Size = new System.Drawing.Size(482, 61);
        this.expiredLabel.TabIndex = 15;
        this.expiredLabel.LocalizationID = null;
        this.expiredLabel.UseMediumFont = true;
        // 
        // purchaseButton
        // 
        this.purchaseButton.Location = new System.Drawing.Point(20, 148);
        this.purchaseButton.Name = StringDecoder.a("ᓈᓙᓞᓛᓌᓑᓊᓜᓎ");
        this.purchaseButton.Size = new System.Drawing.Size(130, 25);
        this.purchaseButton.TabIndex = 4;
        this.purchaseButton.Click += new System.EventHandler(this.OnBuyNowClick);
        // 
        // LicenseExtensionPanel
        // 
        this.KeepSupportVisible = true;
        this.Name = StringDecoder.a("ᒮᓡᓝᓎᓗᓜᓒᓘᓗᒹᓊᓗᓎᓕ");
        base.Sidebar.ResumeLayout(false);
        base.ContentArea.ResumeLayout(false);
        base.ContentArea.PerformLayout();
        this.extensionPanel.ResumeLayout(false);
        this.ResumeLayout(false);
    }
    /// <summary>
    /// Returns the array passed to the constructor itself.
    /// </summary>
    public Limit[] GetLimit()
    {
        return this.limits;
    }
    protected override void HandleBuyNow()
    {
        // Opens the purchase URL that InitializePanel stored in the button's Tag.
        BrowserLauncher.cga((string)this.purchaseButton.Tag, true);
    }
    protected virtual void HandleExtendOnline()
    {
        // The same limits go to ExtendOnlinePanel, and OnOnlineExtensionFinished is called when it
        // finishes.
        this.NavigateToPanel(new ExtendOnlinePanel(this.limits), new PanelCallback(this.OnOnlineExtensionFinished));
    }
    protected virtual void HandleExtend()
    {
        bool success = true;
        bool codeProvided = false;
        
        // Only LicenseCodeTextBox children count, and each is tied to its limit through Tag. Boxes
        // left empty or equal to the limit's U().f() value are skipped.
        foreach (object child in this.codesPanel.Controls)
        {
            LicenseCodeTextBox textBox = child as LicenseCodeTextBox;
            
            if (textBox != null)
            {
                try
                {
                    ExtendableLimit2 limit = textBox.Tag as ExtendableLimit2;
                    
                    if (textBox.Text.Length == 0 || textBox.Text == limit.License.U().f())
                        continue;
                    
                    codeProvided = true;
                    
                    // A false return or any exception marks failure, but the remaining boxes are
                    // still tried.
                    if (!limit.ExtendByCode(SkinHost.Context, textBox.Text))
                        success = false;
                }
                catch
                {
                    success = false;
                }
            }
        }
        
        // Command 1 runs only if at least one code was tried and every one succeeded. Otherwise a
        // message is shown: one text when a code failed, another when no code was entered at all,
        // since success stays true then.
        if (success)
        {
            if (codeProvided)
            {
                this.RunCommand((PanelCommand)1);
                return;
            }
        }
        
        string message = codeProvided ? StringDecoder.a("ᒌᒾᒲᓈᒲᓗᓟᓊᓕᓒᓍᒮᓡᓝᓎᓗᓜᓒᓘᓗᒬᓘᓍᓎ") : StringDecoder.a("ᒌᒾᒲᓈᒶᓒᓜᓜᓒᓗᓐᒮᓡᓝᓎᓗᓜᓒᓘᓗᒬᓘᓍᓎ");
        this.ShowMessage(message, StringDecoder.a("ᒾᒲᓈᒲᓗᓟᓊᓕᓒᓍᒮᓡᓝᓎᓗᓜᓒᓘᓗᒬᓘᓍᓎᒽᓒᓝᓕᓎ"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
    }
    protected internal override void InitializePanel()
    {
        bool isSubscription = true;
        bool online = false;
        bool codeInputAllowed = false;
        string purchaseUrl = null;
        
        // Every limit is cast to ExtendableLimit2, and a limit of another type throws here.
        // isSubscription stays true only if all limits are subscriptions. online and
        // codeInputAllowed become true if any limit qualifies. The purchase URL comes from the
        // first limit that has one, resolved against the host context.
        foreach (Limit genericLimit in this.limits)
        {
            ExtendableLimit2 limit = (ExtendableLimit2)(object)genericLimit;
            
            if (!limit.IsSubscription)
                isSubscription = false;
            
            if (limit.Servers.Count > 0 && limit.CanExtend)
                online = true;
            
            if (limit.CanExtendByCode)
                codeInputAllowed = true;
            
            if (purchaseUrl == null && limit.PurchaseUrl != null)
                purchaseUrl = ValueConverter.ResolveUri(limit.PurchaseUrl, this.SkinHost.Context).ToString();
        }
        
        if (isSubscription)
        {
            this.titleLabel.Text = LocalizedText.Format(StringDecoder.a("ᒾᒲᓈᒼᓞᓋᓜᓌᓛᓒᓙᓝᓒᓘᓗᒽᓒᓝᓕᓎ"));
            expiredLabel.Text = LocalizedText.Format(StringDecoder.a("ᒾᒲᓈᒼᓞᓋᓜᓌᓛᓒᓙᓝᓒᓘᓗᒮᓡᓙᓒᓛᓎᓍ"), this.SkinHost.Context.License.ProductName);
            // The instruction text depends on the mix: both online and code entry, online only, or
            // otherwise the third text.
            if (online && codeInputAllowed)
                this.instructionsLabel.Text = LocalizedText.Format(StringDecoder.a("ᒾᒲᓈᒼᓞᓋᓜᓌᓛᓒᓙᓝᓒᓘᓗᒹᓛᓘᓖᓙᓝ"));
            else if (online)
                this.instructionsLabel.Text = LocalizedText.Format(StringDecoder.a("ᒾᒲᓈᒼᓞᓋᓜᓌᓛᓒᓙᓝᓒᓘᓗᒹᓛᓘᓖᓙᓝᒸᓗᓕᓒᓗᓎᒸᓗᓕᓢ"));
            else
                this.instructionsLabel.Text = LocalizedText.Format(StringDecoder.a("ᒾᒲᓈᒼᓞᓋᓜᓌᓛᓒᓙᓝᓒᓘᓗᒹᓛᓘᓖᓙᓝᒬᓘᓍᓎᒸᓗᓕᓢ"));
        }
        else
        {
            this.titleLabel.Text = LocalizedText.Format(StringDecoder.a("ᒾᒲᓈᒮᓡᓝᓎᓗᓍᒽᓒᓝᓕᓎ"));
            expiredLabel.Text = LocalizedText.Format(StringDecoder.a("ᒾᒲᓈᒮᓡᓝᓎᓗᓜᓒᓘᓗᒮᓡᓙᓒᓛᓎᓍ"), this.SkinHost.Context.License.ProductName);
            if (online && codeInputAllowed)
                this.instructionsLabel.Text = LocalizedText.Format(StringDecoder.a("ᒾᒲᓈᒮᓡᓝᓎᓗᓜᓒᓘᓗᒹᓛᓘᓖᓙᓝ"));
            else if (online)
                this.instructionsLabel.Text = LocalizedText.Format(StringDecoder.a("ᒾᒲᓈᒮᓡᓝᓎᓗᓜᓒᓘᓗᒹᓛᓘᓖᓙᓝᒸᓗᓕᓒᓗᓎᒸᓗᓕᓢ"));
            else
                this.instructionsLabel.Text = LocalizedText.Format(StringDecoder.a("ᒾᒲᓈᒮᓡᓝᓎᓗᓜᓒᓘᓗᒹᓛᓘᓖᓙᓝᒬᓘᓍᓎᒸᓗᓕᓢ"));
        }
        
	    // Reads limits[0], so at least one limit is required. If V() is null, a localized text is
	    // shown instead.
	    serialNumberLabel.Text = this.limits[0].License.V() == null ? LocalizedText.Format(StringDecoder.a("ᒶᓈᒷᒪ")) : this.limits[0].License.V();

        if (purchaseUrl != null)
        {
            // Tag keeps the URL for HandleBuyNow. With no URL anywhere, the button is hidden.
            this.purchaseButton.Tag = purchaseUrl;
            this.purchaseButton.Text = isSubscription ? LocalizedText.Format(StringDecoder.a("ᒾᒲᓈᒼᓞᓋᓜᓌᓛᓒᓙᓝᓒᓘᓗᒹᓞᓛᓌᓑᓊᓜᓎ")) : LocalizedText.Format(StringDecoder.a("ᒾᒲᓈᒫᓞᓢᒷᓘᓠ"));
        }
        else
            this.purchaseButton.Visible = false;
        
        // The extend button exists only when some limit accepts codes, and it becomes the accept
        // button.
        if (codeInputAllowed)
        {
            Button b = this.CreateDefaultButton(StringDecoder.a("ᒌᒾᒲᓈᒮᓡᓝᓎᓗᓍ"));
            b.Click += new System.EventHandler(this.OnExtendClick);
            this.SkinHost.AcceptButton = b;
        }
        
        if (online)
        {
            Button b2 = this.CreateButton(StringDecoder.a("ᒌᒾᒲᓈᒮᓡᓝᓎᓗᓍᒸᓗᓕᓒᓗᓎ"), 30);
            b2.Click += new System.EventHandler(this.OnExtendOnlineClick);
        }

        // A back button is added only when the expired label is hidden, that is, for requests not
        // made automatically.
        if (!this.expiredLabel.Visible)
        {
            Button b = this.CreateDefaultButton(StringDecoder.a("ᒌᒾᒲᓈᒰᓘᒫᓊᓌᓔ"));
            b.Click += new System.EventHandler(this.OnCancelClick);
            this.SkinHost.CancelButton = b;
        }
        
        // InitializePanel runs on every show, so the rows of an earlier show are removed first.
        this.codesPanel.Controls.Clear();
        int y = 0;
        // Each row stacks two lines. The computed key is right-aligned at y, with its caption 8 px
        // to its left and the limit description at x 0, both 3 px lower. The code box full-width
        // below. y then advances by the key height, the box height and a 16 px gap.
        foreach (Limit genericLimit in this.limits)
        {
            ExtendableLimit2 limit = (ExtendableLimit2)(object)genericLimit;
            
            ShadowLabel predescription = new ShadowLabel();
            predescription.ThemeColor = new string[] { StringDecoder.a("ᒰᓕᓊᓜᓜᒹᓊᓗᓎᓕᒱᓒᓐᓑᓕᓒᓐᓑᓝᒽᓎᓡᓝ"), StringDecoder.a("ᒰᓕᓊᓜᓜᒹᓊᓗᓎᓕᒽᓎᓡᓝ"), StringDecoder.a("ᒽᓎᓡᓝ") };
            predescription.AutoSize = true;
            predescription.Font = this.serialNumberLabel.Font;
            predescription.Text = this.SkinHost.Context.ComputeKey(limit);
            codesPanel.Controls.Add(predescription);
            predescription.Location = new Point(this.codesPanel.Width - predescription.Width, y);
            predescription.Anchor = System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top;
            
            ShadowLabel expires = new ShadowLabel();
            expires.Text = LocalizedText.Format(StringDecoder.a("ᒾᒲᓈᒵᓒᓖᓒᓝᒬᓘᓍᓎ"));
            expires.AutoSize = true;
            codesPanel.Controls.Add(expires);
            expires.Location = new Point(predescription.Left - expires.Width - 8, y + 3);
            predescription.Anchor = System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top;

            ShadowLabel predescriptionSpacer = new ShadowLabel();
            predescriptionSpacer.Text = String.Format(StringDecoder.a("ᓤᒙᓦᒉᓤᒚᓦᒉᒑᓤᒛᓦᒒ"), isSubscription ? LocalizedText.Format(StringDecoder.a("ᒾᒲᓈᒻᓎᓗᓎᓠᒵᓊᓋᓎᓕ")) : LocalizedText.Format(StringDecoder.a("ᒾᒲᓈᒮᓡᓝᓎᓗᓍᒵᓊᓋᓎᓕ")), ((Limit)limit).Name, limit.GetUseDescription(this.SkinHost.Context));
            predescriptionSpacer.Location = new Point(0, y + 3);
            predescriptionSpacer.AutoSize = true;
            codesPanel.Controls.Add(predescriptionSpacer);

            y += predescription.Height;
            
            LicenseCodeTextBox codeInput = new LicenseCodeTextBox();
            // Masks that are null or shorter than 41 characters get 14-point text, longer ones
            // 12-point. For example, a 40-character mask is shown at 14 and a 45-character one at
            // 12.
            codeInput.Font = (limit.CodeMask == null || limit.CodeMask.Length < 41) ? new Font(StringDecoder.a("ᒵᓞᓌᓒᓍᓊᒉᒬᓘᓗᓜᓘᓕᓎ"), 14, FontStyle.Regular) : new Font(StringDecoder.a("ᒵᓞᓌᓒᓍᓊᒉᒬᓘᓗᓜᓘᓕᓎ"), 12, FontStyle.Regular);
            codeInput.SetMask(limit.CodeMask);
            codeInput.SetHideMaskOnLeave(true);
            // HandleExtend uses this Tag to find which limit a typed code belongs to.
            codeInput.Tag = limit;
            codeInput.BackColor = Color.Transparent;
            codeInput.CharacterSet = limit.License.U().t();
            codeInput.SetBounds(0, y, this.codesPanel.Width, codeInput.Height);
            codeInput.BackColor = SystemColors.Window;
            codeInput.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            codesPanel.Controls.Add(codeInput);

            y += codeInput.Height + 16;
        }
        
        // When the rows need less room than the panel has, both shrink to fit. For example, with y
        // = 59 after one row: 59 + 88 is less than 226, so codesPanel becomes 43 high, dropping
        // the final gap, and extensionPanel becomes 139.
        if (y + 88 < this.extensionPanel.Height)
        {
            this.codesPanel.SetBounds(18, 70, this.codesPanel.Width, y - 16);
            this.extensionPanel.Height = y + 80;
        }
        
        if (this.extensionPanel.Controls.Count > 1)
            this.extensionPanel.Controls[1].Select();
    }
    /// <summary>
    /// Click handlers only forward to the overridable Handle methods, so a derived panel can change
    /// the actions without rewiring events.
    /// </summary>
    private void OnExtendClick(object sender, EventArgs e)
    {
        this.HandleExtend();
    }

    private void OnBuyNowClick(object sender, EventArgs e)
    {
        this.HandleBuyNow();
    }

    private void OnExtendOnlineClick(object sender, EventArgs e)
    {
        this.HandleExtendOnline();
    }
    
    private void OnCancelClick(object sender, EventArgs e)
    {
        this.RunCommand(PanelCommand.Back);
    }
    
    protected internal override void UpdateFromTheme()
    {
        base.UpdateFromTheme();
        // The title is rebuilt from the current panel font after the base theme update, 5 points
        // larger and bold.
        this.titleLabel.Font = new Font(Font.FontFamily, Font.Size + 5, FontStyle.Bold);
    }
}
