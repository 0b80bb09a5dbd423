/*
 * Base for panels hosted inside a LicenseForm (SkinHost). It paints a themed background, recolors
 * child controls from the host's theme, and sends button creation, dialogs, navigation and
 * commands through the host. SkinHost is never assigned in this class, and most helpers
 * dereference it without a null check, so the panel must be attached first; painting,
 * UpdateFromTheme and GetThemeColor fall back to defaults when it is null. Theme changes enter
 * through OnThemeChanged, which moves the work to the UI thread, reapplies the theme, raises
 * ThemeChanged subscribers and then repaints.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using DeployLX.Licensing.v3;
using System.Runtime.CompilerServices;

internal abstract partial class LicensePanelBase : UserControl
{
	/// <summary>
	/// Written by NavigateTo from its keepHistory argument; nothing in this class reads it.
	/// </summary>
	internal bool KeepHistory;
	/// <summary>
	/// Backing delegate for the ThemeChanged subscriptions; it may be null when there are no
	/// subscribers.
	/// </summary>
	private System.EventHandler ThemeChanged_event;
	internal LicenseForm SkinHost;

	private Limit context;
	private bool keepSupportVisible;
	internal bool Initialized;
	private bool safeToChange;

	protected internal abstract void InitializePanel();

	/// <summary>
	/// Synchronized locks on this instance, so concurrent add and remove calls cannot lose a
	/// handler while combining the delegate.
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]
	public void AddThemeChanged(System.EventHandler handler)
	{
		ThemeChanged_event += handler;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public void RemoveThemeChanged(System.EventHandler handler)
	{
		ThemeChanged_event -= handler;
	}

	protected internal virtual void OnThemeChanged(EventArgs e)
	{
		// When the call comes from a worker thread, Invoke blocks until the thunk has finished on
		// the control's thread.
		if (this.InvokeRequired)
		{
			this.Invoke(new EventHandler(ThemeChanged_event_Thunk), new object[] { this, e });
		}
		else
		{
			ThemeChanged_event_Thunk(this, e);
		}
	}

	/// <summary>
	/// UpdateFromTheme runs before the subscribers so they see the new colors, and Invalidate(true)
	/// repaints the child controls as well.
	/// </summary>
	private void ThemeChanged_event_Thunk(object sender, EventArgs e)
	{
		this.UpdateFromTheme();
		if(ThemeChanged_event != null)
			this.ThemeChanged_event(this, e);
		this.Invalidate(true);
	}

	protected LicensePanelBase(Limit limit)
	{
		// Both flags start true; SetSafeToChange is the only way to change safeToChange
		// afterwards.
		this.Initialized = true;
		this.safeToChange = true;
		
		this.context = limit;

		// UserPaint with AllPaintingInWmPaint and double buffering sends all drawing through
		// OnPaint, then PaintPanel, in one buffered pass.
		this.SetStyle(ControlStyles.ContainerControl|ControlStyles.UserPaint| ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);

		//	Set standard size
		this.Size = new System.Drawing.Size(684, 421);

		//	Set background
		this.BackColor = SuperFormTheme.DefaultBaseColor;
		this.DockPadding.All = 8;
		// With transparent back colors switched off, a later attempt to set a transparent
		// BackColor on this control throws.
		this.SetStyle(ControlStyles.SupportsTransparentBackColor, false);
		this.BackgroundImageLayout = ImageLayout.Stretch;
	}

	public LicenseForm GetSkinHost()
	{
		return this.SkinHost;
	}

	public Limit GetLimit()
	{
		return this.context;
	}

	/// <summary>
	/// The setter forwards the value to the host only if one is attached at that moment; a value
	/// set earlier is not pushed when the host arrives.
	/// </summary>
	public virtual bool KeepSupportVisible
	{
		get{return keepSupportVisible;}
		set
		{
			keepSupportVisible = value;

			//	Set host details
			if(SkinHost != null)
				SkinHost.SetHoverLocked(value);
		}
	}

	public bool IsInitialized()
	{
		return Initialized;
	}

	public bool IsSafeToChange()
	{
		return safeToChange;
	}

	public void SetSafeToChange(bool value)
	{
		safeToChange = value;
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		// Painting goes through PaintPanel so ContentHostPanel can reuse the same drawing for its
		// own area.
		this.PaintPanel(e);
	}

	internal void PaintPanel(PaintEventArgs e)
	{
		base.OnPaintBackground (e);
		base.OnPaint(e);
		Bitmap image = null;
		if(SkinHost != null)
			image = SkinHost.Theme.GetImages().FindImage(StringDecoder.Decode("ᒹᓊᓗᓎᓕ"), new string[] { StringDecoder.Decode("ᒫᓊᓜᓎ") });

		if(image != null)
		{
			// The source rectangle starts at the parent's location, or at the panel's own location
			// when there is no parent, so the panel shows the part of the themed image that
			// matches its position. For example, with the parent at (8,8) and a 684x421 panel, the
			// image region from (8,8) to (692,429) is drawn at (0,0).
			Point point = ((Parent == null) ? this.Location : this.Parent.Location);
			e.Graphics.DrawImage(image, 0, 0, new Rectangle(point.X, point.Y, this.Width, this.Height), GraphicsUnit.Pixel);
		}
		else
		{
			// With no themed image, a radial glow is drawn instead: for the standard 684x421 size
			// the ellipse sits at (284,121) and is centered at (634,421). That puts the glow at
			// Width-50 on the bottom edge, fading to transparent at the rim.
			Rectangle rect = new Rectangle(this.Width - 400, this.Height - 300, 700, 600);
			using(System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath())
			{
				path.AddEllipse(rect);

				using(System.Drawing.Drawing2D.PathGradientBrush pth = new System.Drawing.Drawing2D.PathGradientBrush(path))
				{
					pth.CenterColor = this.GetThemeColor(Color.FromArgb(119, 145, 191), StringDecoder.Decode("ᒹᓊᓗᓎᓕᒯᓊᓍᓎ"), StringDecoder.Decode("ᒫᓊᓜᓎᒵᓒᓐᓑᓝ"), StringDecoder.Decode("ᒫᓊᓜᓎ"));
					pth.SurroundColors = new Color[]{Color.Transparent};

					e.Graphics.FillPath(pth, path);
				}
			}
		}

		// At design time a black strip 170x21 is drawn in the bottom-left corner.
		if(this.DesignMode)
			e.Graphics.FillRectangle(System.Drawing.Brushes.Black, new Rectangle(0, this.Height - 21, 170, 21));
	}

	protected internal virtual void LoadPanel(LicenseContext context)
	{
		return;
	}

	protected internal virtual void PanelShown(bool safeToChange)
	{
		return;
	}

	/// <summary>
	/// The button is registered with the host through AddControl and then returned to the caller.
	/// </summary>
	protected Button CreateButton(string LocID, int tabIndex)
	{
		SkinnedButton button = new SkinnedButton();
		button.Height = 25;
		button.Top = 4;
		button.Text = LocalizedText.GetString(LocID);
		using(Graphics gph = button.CreateGraphics())
		{
			// HotkeyPrefix.Show makes an '&' mnemonic marker count as a prefix, not as a printed
			// character, when the text is measured.
			StringFormat format = new System.Drawing.StringFormat(System.Drawing.StringFormat.GenericTypographic);
			format.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;
			// The text is measured with this panel's Font, and the host's width is the layout
			// limit. A width over 70 gets a 20-pixel pad, so 82.1 becomes 103; anything up to 70
			// gets a fixed 90.
			SizeF size = gph.MeasureString(button.Text, Font, this.GetSkinHost().Width, format);
			if(size.Width > 70)
				button.Width = (int) Math.Ceiling(size.Width) + 20;
			else
				button.Width = 90;
		}

		AddControl(button, tabIndex);
		return button;
	}

	protected Button CreateDefaultButton(string LocID)
	{
		// Passes the same -1 tab index that AddControlToEnd uses.
		return this.CreateButton(LocID, -1);
	}

	protected Label CreateLabel(string localizedText, string id, Image image, int tabIndex)
	{
		ShadowLabel lbl = new ShadowLabel();
		// When localizedText is null, the id itself is shown as the text without a lookup.
		lbl.Text = localizedText == null ? id : LocalizedText.GetString(localizedText);
		lbl.LocalizationID = id;
		lbl.Image = image;
		lbl.AutoSize = true;
		lbl.TextAlign = ContentAlignment.MiddleLeft;
		lbl.BackColor = Color.Transparent;
		lbl.SetSubstituteFonts(StringDecoder.Decode("ᒯᓘᓘᓝᓎᓛᒵᓒᓗᓔᒽᓎᓡᓝ"), StringDecoder.Decode("ᒯᓘᓘᓝᓎᓛᒽᓎᓡᓝ"));
		lbl.Top = -1;

		AddControl(lbl, tabIndex);

		// The auto-sized width is read after the label is added and then frozen, so an auto width
		// of 120 becomes a fixed 128x32 label at Top 0.
		int w = lbl.Width;
		lbl.AutoSize = false;
		lbl.Height = 32;
		lbl.Width = w + 8;
		lbl.Top = 0;
		return lbl;
	}

	protected Label CreateDefaultLabel(string localizedText, string id, Image image)
	{
		return this.CreateLabel(localizedText, id, image, -1);
	}

	protected void AddControl(System.Windows.Forms.Control control, int tabIndex)
	{
		this.SkinHost.AddButton(control, tabIndex);
	}

	protected void AddControlToEnd(System.Windows.Forms.Control control)
	{
		this.SkinHost.AddButton(control, -1);
	}

	protected void Complete()
	{
		this.SkinHost.ResetButtons();
	}

	protected void ShowText(string title, string message)
	{
		this.SkinHost.ShowMessage(title, message);
	}

	protected void RunCommand(PanelCommand command)
	{
		this.SkinHost.RunCommand(command);
	}

	protected void NavigateTo(LicensePanelBase panel, PanelCallback callback, bool keepHistory)
	{
		// The callback and history flag are stored on this outgoing panel, not on the target,
		// before the host pushes the target.
		this.Callback = callback;
		this.KeepHistory = keepHistory;
		SkinHost.ShowPanelWithPush(panel, true);
	}

	protected void NavigateToPanel(LicensePanelBase panel, PanelCallback callback)
	{
		NavigateTo(panel, callback, false);
	}

	protected System.Windows.Forms.DialogResult ShowForm(System.Windows.Forms.Form form)
	{
		return this.SkinHost.ShowDialogForm(form);
	}

	protected System.Windows.Forms.DialogResult ShowErrorDialog(string text, Exception exception, string caption, DialogKind kind, MessageBoxButtons buttons)
	{
		// The blurred backdrop is put up before the error form is built and shown modally.
		this.SkinHost.ShowBlurredBackdrop();

		ErrorReporter err = ErrorReporter.CreateForm(this, text, exception, caption, kind, buttons);
		err.ShowHelp = true;    
		return this.ShowForm(err);
	}

	protected System.Windows.Forms.DialogResult ShowMessageDialog(string id, string text, string caption, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon, System.Windows.Forms.MessageBoxDefaultButton def, DialogKind kind, object txtparams)
	{
		// A null caption is replaced by a fixed default caption.
		if(caption == null)
			caption = StringDecoder.Decode("ᒾᒲᓈᒿᓊᓕᓒᓍᓊᓝᓒᓘᓗᒷᓘᓝᓒᓌᓎᒽᓒᓝᓕᓎ");

		// The message form is disposed once its modal call returns.
		using(ErrorReporter msg = new ErrorReporter(id, text, caption, buttons, icon, def, kind, txtparams))
		{
			msg.ShowHelp = true;    
			return this.ShowForm(msg);
		}
	}

	protected System.Windows.Forms.DialogResult ShowMessage(string text, string caption, System.Windows.Forms.MessageBoxButtons button, System.Windows.Forms.MessageBoxIcon icon)
	{
		return this.ShowMessageDialog(null, text, caption, button, icon, System.Windows.Forms.MessageBoxDefaultButton.Button1, DialogKind.General, null);
	}

	protected System.Windows.Forms.DialogResult ShowInfo(string text)
	{
		// Uses an OK button and no icon, and its null caption falls back to the default in
		// ShowMessageDialog.
		return this.ShowMessage(text, null, MessageBoxButtons.OK, MessageBoxIcon.None);
	}

	protected void ApplyTriBool(TriBool visibility, params System.Windows.Forms.Control[] exceptions)
	{
		this.GetSkinHost().SetControlsVisible(visibility, exceptions);
	}

	protected internal virtual void UpdateFromTheme()
	{
		if(SkinHost == null)
			return;

		// The panel's BackColor comes straight from the theme lookup, with no default applied.
		this.BackColor = this.SkinHost.Theme.GetColors().FindColor(StringDecoder.Decode("ᒹᓊᓗᓎᓕ"), new string[] { StringDecoder.Decode("ᒫᓊᓜᓎ") });
		this.UpdateControls(this.Controls, this, false);
	}

	private void UpdateControls(System.Windows.Forms.Control.ControlCollection controls, System.Windows.Forms.Control parent, bool merge)
	{
		// Outside any SkinnedPanel, text controls get the theme text color, or white by default.
		// Once a SkinnedPanel is met, merge stays true for all panels nested under it, and they
		// get a different themed color that defaults to black.
		Color c = this.GetThemeColor(Color.White, StringDecoder.Decode("ᒽᓎᓡᓝ"));
		if(parent is SkinnedPanel || merge)
		{
			c = this.GetThemeColor(Color.Black, StringDecoder.Decode("ᒰᓕᓊᓜᓜᒹᓊᓗᓎᓕᒽᓎᓡᓝ"));
			merge = true;
		}

		foreach(System.Windows.Forms.Control control in controls)
		{
			// A ShadowLabel matches this Label branch first, and it can then get the title font or
			// its own theme color on top of the shared one.
			if(control is System.Windows.Forms.Label)
			{
				control.ForeColor = c;

				ShadowLabel slabel = control as ShadowLabel;
				if(slabel != null)
				{
					if(slabel.UseMediumFont)
						control.Font= SkinHost.TitleFont;

					// The first ThemeColor entry is the primary key and the whole array is used as
					// alternates; if the lookup fails, the label keeps the shared color c.
					if(slabel.ThemeColor != null)
						slabel.ForeColor = this.GetThemeColor(c, slabel.ThemeColor[0], slabel.ThemeColor);
				}
			}
			else if(control is System.Windows.Forms.RadioButton)
			{
				control.ForeColor = c;
			}
			else if(control is System.Windows.Forms.CheckBox)
			{
				control.ForeColor = c;
			}
			else if(control is SkinnedButton)
				((SkinnedButton) control).Skin = SkinHost.Theme.GetButtonSkin();
			else if(control is System.Windows.Forms.Panel)
			{
				UpdateControls(control.Controls, control, merge);
			}
		}
	}

	protected Color GetThemeColor(Color defaultColor, string ID, params string[] alternates)
	{
		if(SkinHost == null) return defaultColor;

		Color clr = SkinHost.Theme.GetColors().FindColor(ID, alternates);
		// Color.Empty from the lookup means the theme has no matching entry, so the caller's
		// default is used.
		if(clr == Color.Empty)
			return defaultColor;
		return clr;
	}

	protected internal virtual void HandleKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		// Ctrl+Alt+F10 is the only key combination handled here.
		if(e.KeyData == (Keys.Control | Keys.Alt | Keys.F10))
			this.HandleSelectExistingLicense();
	}

	protected virtual void HandleSelectExistingLicense()
	{
		using(OpenFileDialog dlg = new OpenFileDialog())
		{
			dlg.Title = LocalizedText.GetString(StringDecoder.Decode("ᒾᒲᓈᒼᓎᓕᓎᓌᓝᒵᓒᓌᓎᓗᓜᓎᒯᓒᓕᓎ"));
			dlg.Filter = string.Format(StringDecoder.Decode("ᓤᒙᓦᒉᒑᒓᒗᓕᓒᓌᒒᓥᒓᒗᓕᓒᓌᒤᒓᒗᓕᓒᓌᒗᓡᓖᓕ"), LocalizedText.GetString(StringDecoder.Decode("ᒾᒲᓈᒵᓒᓌᓎᓗᓜᓎᒯᓒᓕᓎᓜ")));

			if(dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
			{
				try
				{
					// The file is loaded inside the try before anything is written, so an
					// exception here skips the copy and is shown in the error dialog.
					LicenseFile license = new LicenseFile(dlg.FileName);

					string path = Path.Combine(ProxySettings.GetUserStore(), Path.GetFileName(dlg.FileName));
					if(File.Exists(path))
					{
						// An existing file of the same name is overwritten only on Yes; No and
						// Cancel both end the method without applying the license.
						if(this.ShowMessage(StringDecoder.Decode("ᒾᒲᓈᒵᓒᓌᓎᓗᓜᓎᒯᓒᓕᓎᒮᓡᓒᓜᓝᓜ"), null, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation) != DialogResult.Yes)
							return;
					}

					license.SaveInternal(path, false, 0, false);
					// The copy is saved to the user store before the license is applied to the
					// host's context, and Success runs only after both succeed.
					this.SkinHost.Context.ApplyLicenseFile(license, null);

					this.RunCommand(PanelCommand.Success);
				}
				catch(Exception x)
				{
					this.ShowErrorDialog(null, x, null, DialogKind.General, MessageBoxButtons.OK);
				}
			}
		}
	}

	protected virtual void HandleEula()
	{
		// The agreement carried as text is shown as it is; otherwise it is read from its address.
		SecureLicense license = this.GetLimit().License;
		LicensePanelBase info = license.LicenseAgreement != null ? new EulaPanel(null, null, license.LicenseAgreement) : new EulaPanel(ValueConverter.ResolveUri(license.AgreementUrl, SkinHost.Context).ToString(), null, null);
		// The agreement panel opens with no callback and without keeping history.
		this.NavigateToPanel(info, null);
	}

	protected virtual void HandleBuyNow()
	{
		// Limits that do not implement IPurchasable make this a no-op.
		if(this.GetLimit() is IPurchasable)
			BrowserLauncher.StartDotNetBrowser(ValueConverter.ResolveUri(((IPurchasable) this.GetLimit()).PurchaseUrl, SkinHost.Context).ToString(), true);
	}
}
