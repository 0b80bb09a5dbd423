/*
 * Hosts a sequence of license panels inside a themed dialog. ShowPanelById and ShowPanel both go
 * through ShowPanelWithPush, which swaps the panel into m_panelContainer and can push the
 * displaced panel and current theme onto stacks; a later non-push call pops a theme back. When
 * transitions are enabled and no debugger is attached, CapturePanel takes snapshots before and
 * after each change and hands them to the BlurOverlay, whose completion event finishes showing the
 * panel. Theme changes are debounced by a one-shot thread timer and applied by UpdateTheme, which
 * marshals to the UI thread and resolves colors through fallback names. A banner strip at the
 * bottom left, built once in DoFormInit, stays collapsed to the product label and expands while
 * the mouse is over it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Reflection;
using DeployLX.Licensing.v3;
using System.Threading;

internal sealed partial class LicenseForm : Form
{
	/// <summary>
	/// Themes saved by push navigations; each non-push navigation pops one and restores it if it
	/// differs from the current theme.
	/// </summary>
	readonly Stack m_themeStack = new Stack();
	readonly FillPanel m_fillPanel;
	/// <summary>
	/// Covers the form during animated changes; it is added to the form itself rather than to
	/// mainContentPanel, so swapping panels never removes it.
	/// </summary>
	readonly BlurOverlay transitionPicture;
	LicensePanelBase m_panel;
	GradientPanel gradientPanel1;
	GradientPanel gradientPanel2;
	ShadowLabel m_productLabel;
	GradientPanel messagePanel;
	ShadowLabel m_titleLabel;
	ShadowLabel m_messageLabel;
	BufferedPanel mainContentPanel;
	BufferedPanel m_panelContainer;
	GradientPanel headerPanel;
	GradientPanel footerPanel;
	GradientPanel buttonPanel;
	PictureBox m_topLeftPicture;
	SkinnedButton m_backButton;
	System.Threading.Timer _bannerTimer;
	readonly LicenseContext context;
	SuperFormTheme m_theme = new SuperFormTheme(SuperFormTheme.DefaultBaseColor);
	Font m_titleFont;
	Font m_bannerTitleFont;
	/// <summary>
	/// Set on the first activation and cleared by the DestroyHandle override, so OnActivated calls
	/// Activate once more after each reset.
	/// </summary>
	bool m_visible;
	/// <summary>
	/// Panel requested while the form was hidden; SetVisibleCore shows it, with m_pendingPush, once
	/// the form becomes visible.
	/// </summary>
	LicensePanelBase m_pendingPanel;
	bool m_pendingPush;
	/// <summary>
	/// Every panel that has been loaded, so that LoadPanel runs once per instance and Dispose can
	/// release them all.
	/// </summary>
	ArrayList m_panels = new ArrayList();
	/// <summary>
	/// Panels displaced by push navigations; FillPanel placeholders are never stored here.
	/// </summary>
	Stack m_prevPanels = new Stack();
	bool m_formDisplayed = false;
	/// <summary>
	/// Distance in pixels from the button panel's right edge where AddButton places the next
	/// button; ResetButtons sets it back to 8.
	/// </summary>
	int m_buttonPosition = 8;

	// Variables used for banner display
	bool m_userMessage; // True if a user-initiated message is to be displayed
	/// <summary>
	/// While true, closing neither clears history nor sets a Cancel result, and the wait loop in
	/// RunPanelAndWait ends; showing any non-null panel clears it.
	/// </summary>
	private bool dontExit;
	/// <summary>
	/// Set by a null-panel call to ShowPanelWithPush; the next call is then forced to act as
	/// non-push and clears the flag.
	/// </summary>
	private bool centeringImage;
	/// <summary>
	/// Previous panels awaiting their ReturnCallback; RunPanelAndWait spins until OnImportReady
	/// pops one.
	/// </summary>
	private Stack pendingImports = new Stack();
	/// <summary>
	/// Created only when DoFormInit adds banners; each 100 ms tick collapses the banner strip
	/// again.
	/// </summary>
	private System.Windows.Forms.Timer bannerRefreshTimer;
	private bool bannerHoverLocked;

	/// <summary>
	/// m_panelContainer is added before messagePanel and footerPanel because WinForms docks from
	/// the back of the z-order: the top and bottom strips claim their space first, and the Fill
	/// container takes what is left. gradientPanel1 is not docked; it floats over the container,
	/// anchored bottom-left.
	/// </summary>
	void InitializeComponent()
	{
		m_topLeftPicture = new PictureBox();
		mainContentPanel = new BufferedPanel();
		gradientPanel1 = new GradientPanel();
		gradientPanel2 = new GradientPanel();
		m_productLabel = new ShadowLabel();
		m_panelContainer = new BufferedPanel();
		messagePanel = new GradientPanel();
		m_messageLabel = new ShadowLabel();
		headerPanel = new GradientPanel();
		m_titleLabel = new ShadowLabel();
		footerPanel = new GradientPanel();
		buttonPanel = new GradientPanel();
		m_backButton = new SkinnedButton();
		mainContentPanel.SuspendLayout();
		gradientPanel1.SuspendLayout();
		gradientPanel2.SuspendLayout();
		messagePanel.SuspendLayout();
		footerPanel.SuspendLayout();
		buttonPanel.SuspendLayout();
		SuspendLayout();
		m_topLeftPicture.BackColor = Color.Transparent;
		m_topLeftPicture.Location = new Point(3, 3);
		m_topLeftPicture.Name = "m_topLeftPicture";
		m_topLeftPicture.Size = new Size(134, 27);
		m_topLeftPicture.TabIndex = 1;
		m_topLeftPicture.TabStop = false;
		m_topLeftPicture.Click += new EventHandler (OnPictureClick);
		mainContentPanel.Controls.Add(gradientPanel1);
		mainContentPanel.Controls.Add(m_panelContainer);
		mainContentPanel.Controls.Add(messagePanel);
		mainContentPanel.Controls.Add(footerPanel);
		mainContentPanel.Dock = DockStyle.Fill;
		mainContentPanel.Location = new Point(0, 0);
		mainContentPanel.Name = "mainContentPanel";
		mainContentPanel.Size = new Size(684, 463);
		mainContentPanel.TabIndex = 0;
		gradientPanel1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		gradientPanel1.BackColor2 = Color.FromArgb(183, 213, 251);
		gradientPanel1.Controls.Add(gradientPanel2);
		gradientPanel1.GradientAngle = 135f;
		gradientPanel1.Location = new Point(-1, 404);
		gradientPanel1.Name = "gradientPanel1";
		gradientPanel1.Size = new Size(170, 19);
		gradientPanel1.TabIndex = 5;
		gradientPanel2.BackColor2 = Color.FromArgb(55, 88, 148);
		gradientPanel2.Controls.Add(m_productLabel);
		gradientPanel2.GradientStart = new Point(140, 0);
		gradientPanel2.GradientEnd = new Point(25, 0);
		gradientPanel2.Location = new Point(0, 1);
		gradientPanel2.Name = "gradientPanel2";
		gradientPanel2.Size = new Size(170, 20);
		gradientPanel2.TabIndex = 1;
		m_productLabel.BackColor = Color.Transparent;
		m_productLabel.ForeColor = Color.White;
		m_productLabel.Location = new Point(7, 1);
		m_productLabel.Name = "gradientPanel2";
		m_productLabel.Size = new Size(90, 15);
		m_productLabel.TabIndex = 1;
		m_productLabel.Text = "Product Name";
		m_panelContainer.Dock = DockStyle.Fill;
		m_panelContainer.Location = new Point(0, 59);
		m_panelContainer.Name = "m_panelContainer";
		m_panelContainer.Size = new Size(684, 362);
		m_panelContainer.TabIndex = 0;
		messagePanel.BackColor = Color.FromArgb(1, 53, 103);
		messagePanel.BackColor2 = Color.FromArgb(1, 36, 71);
		messagePanel.Controls.Add(m_messageLabel);
		messagePanel.Controls.Add(headerPanel);
		messagePanel.Controls.Add(m_titleLabel);
		messagePanel.Dock = DockStyle.Top;
		messagePanel.GradientAngle = 90f;
		messagePanel.GradientStart = new Point(0, 10);
		messagePanel.BorderWidth = 1;
		messagePanel.Location = new Point(0, 0);
		messagePanel.Name = "messagePanel";
		messagePanel.Size = new Size(684, 59);
		messagePanel.TabIndex = 1;
		messagePanel.Visible = false;
		m_messageLabel.BackColor = Color.Transparent;
		m_messageLabel.ForeColor = Color.White;
		m_messageLabel.Location = new Point(18, 29);
		m_messageLabel.Name = "m_messageLabel";
		m_messageLabel.Size = new Size(660, 23);
		m_messageLabel.TabIndex = 1;
		headerPanel.BackColor = Color.FromArgb(64, 105, 174);
		headerPanel.BackColor2 = Color.FromArgb(183, 213, 251);
		headerPanel.Dock = DockStyle.Bottom;
		headerPanel.BorderWidth = 1;
		headerPanel.Location = new Point(0, 57);
		headerPanel.Name = "gradientPanel1";
		headerPanel.Size = new Size(684, 2);
		headerPanel.TabIndex = 0;
		m_titleLabel.BackColor = Color.Transparent;
		m_titleLabel.ForeColor = Color.White;
		m_titleLabel.Location = new Point(9, 12);
		m_titleLabel.Name = "m_titleLabel";
		m_titleLabel.Size = new Size(669, 30);
		m_titleLabel.TabIndex = 0;
		footerPanel.BackColor = Color.White;
		footerPanel.BackColor2 = Color.FromArgb(204, 204, 220);
		footerPanel.Controls.Add(buttonPanel);
		footerPanel.Dock = DockStyle.Bottom;
		footerPanel.GradientAngle = 90f;
		footerPanel.Location = new Point(0, 421);
		footerPanel.Name = "footerPanel";
		footerPanel.Size = new Size(684, 42);
		footerPanel.TabIndex = 0;
		buttonPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		buttonPanel.BackColor = Color.FromArgb(204, 204, 220);
		buttonPanel.BackColor2 = Color.White;
		buttonPanel.Controls.Add(m_backButton);
		buttonPanel.GradientAngle = -90f;
		buttonPanel.Location = new Point(0, 5);
		buttonPanel.Name = "buttonPanel";
		buttonPanel.Size = new Size(684, 32);
		buttonPanel.TabIndex = 0;
		m_backButton.ShowFocusRectangle = false;
		m_backButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		m_backButton.Location = new Point(6, 4);
		m_backButton.Name = "m_backButton";
		m_backButton.DrawBorder = false;
		m_backButton.Size = new Size(24, 24);
		m_backButton.TabIndex = 0;
		m_backButton.Visible = false;
		m_backButton.Click += new EventHandler(OnBackButtonClick);
		ClientSize = new Size(684, 463);
		Controls.Add(mainContentPanel);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		KeyPreview = true;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "LXLicenseForm";
		StartPosition = FormStartPosition.CenterScreen;
		KeyDown += OnKeyDown;
		KeyUp += OnKeyUp;
		mainContentPanel.ResumeLayout(false);
		gradientPanel1.ResumeLayout(false);
		gradientPanel2.ResumeLayout(false);
		gradientPanel2.PerformLayout();
		messagePanel.ResumeLayout(false);
		footerPanel.ResumeLayout(false);
		buttonPanel.ResumeLayout(false);
		ResumeLayout(false);
	}

	/// <summary>
	/// InitializeComponent must run first because the overlay is sized from m_panelContainer. A
	/// FillPanel serves as the placeholder m_panel until a real panel is shown. DoFormInit builds
	/// the banner strip from the context's settings.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public LicenseForm(LicenseContext context)
	{
		this.context = context;
		InitializeComponent();
		this.BackColor = SuperFormTheme.DefaultBaseColor;
		this.BackgroundImageLayout = ImageLayout.None;
		this.Icon = ImageResources.GetIcon14();
		transitionPicture = new BlurOverlay();
		// The overlay matches the container's size but sits at the form origin, and it is anchored
		// on all four sides so it follows resizes.
		transitionPicture.SetBounds(0, 0, m_panelContainer.Width, m_panelContainer.Height);
		transitionPicture.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
		transitionPicture.Anchor |= AnchorStyles.Right;
		transitionPicture.Visible = false;
		transitionPicture.AddTransitionCompleted(new EventHandler(OnTransitionLostFocus));
		Controls.Add(transitionPicture);
		m_fillPanel = new FillPanel();
		m_fillPanel.SkinHost = this;
		m_panel = m_fillPanel;
		m_panelContainer.Controls.Add(m_fillPanel);
		if (context != null && context.LicenseSettings != null)
			this.Text = context.LicenseSettings.Text;
		else
			this.Text = null;
		m_theme.Changed += new ChangedEventHandler(OnThemeChanged);
		m_backButton.Image = ImageResources.GetPicture08();
		m_productLabel.Font = BoldFont;
		m_titleLabel.Font = BoldFont;
		TopMost = true;
		DoFormInit();
	}

	/// <summary>
	/// Each theme change restarts a 100 ms one-shot timer, so a burst of changes leads to a single
	/// UpdateTheme call. The callback runs on a thread-pool thread.
	/// </summary>
	void OnThemeChanged(object sender, CollectionChangeArgs args)
	{
		if (_bannerTimer == null)
			_bannerTimer = new System.Threading.Timer(new TimerCallback(OnThemeTimer), null, Timeout.Infinite, Timeout.Infinite);
		_bannerTimer.Change(100, Timeout.Infinite);
	}

	void OnThemeTimer(object state)
	{
		// The timer can fire after the form has been torn down, so it does nothing then.
		if (IsDisposed || Disposing)
			return;
		UpdateTheme();
	}

	/// <summary>
	/// When called off the UI thread, this reposts itself with BeginInvoke and returns. Otherwise
	/// it disposes every loaded panel, both cached fonts and the theme timer, then destroys the
	/// handle through the base class.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (InvokeRequired)
		{
			if (IsDisposed)
				return;
			BeginInvoke(new DisposeCallback(Dispose), disposing);
			return;
		}

		if (IsDisposed)
			return;
		if (!disposing)
			base.Dispose(disposing);
		foreach (IDisposable panel in m_panels)
			panel.Dispose();
		if (m_titleFont != null)
			m_titleFont.Dispose();
		if (m_bannerTitleFont != null)
			m_bannerTitleFont.Dispose();
		if (_bannerTimer != null)
			_bannerTimer.Dispose();
		// The base implementation is called directly because this class's DestroyHandle override
		// only clears m_visible.
		base.DestroyHandle();
		base.Dispose(disposing);
	}

	public LicenseContext Context
	{
		get { return context; }
	}

	/// <summary>
	/// A null value is replaced by a fresh default theme. The Changed handler moves from the old
	/// theme to the new one, so only the current theme triggers debounced updates. A replacement is
	/// applied immediately rather than through the timer.
	/// </summary>
	public SuperFormTheme Theme
	{
		get { return m_theme; }
		set
		{
			if (value == null)
				value = new SuperFormTheme(SuperFormTheme.DefaultBaseColor);
			if (!ReferenceEquals(m_theme, value))
			{
				m_theme.Changed -= new ChangedEventHandler(OnThemeChanged);
				m_theme = value;
				m_theme.Changed += new ChangedEventHandler(OnThemeChanged);
				UpdateTheme();
			}
		}
	}

	/// <summary>
	/// Created on first use, 3 points larger than the form font (8.25 becomes 11.25), then cached
	/// and released in Dispose.
	/// </summary>
	public Font TitleFont
	{
		get
		{
			if (m_titleFont == null)
				m_titleFont = new Font(this.Font.FontFamily, this.Font.Size + 3f, this.Font.Style);
			return m_titleFont;
		}
	}

	/// <summary>
	/// Bold and 1 point larger than the form font; used for the product and title labels and
	/// disposed with the form.
	/// </summary>
	public Font BoldFont
	{
		get
		{
			if (m_bannerTitleFont == null)
				m_bannerTitleFont = new Font(this.Font.FontFamily, this.Font.Size + 1f, this.Font.Style | FontStyle.Bold);
			return m_bannerTitleFont;
		}
	}

	internal PanelCommand CurrentResult
	{
		get { return m_result; }
	}

	/// <summary>
	/// Only marks the form as not visible and does not call the base. The native handle is
	/// destroyed when Dispose calls base.DestroyHandle.
	/// </summary>
	protected override void DestroyHandle()
	{
		m_visible = false;
	}

	protected override void OnActivated(EventArgs e)
	{
		base.OnActivated(e);
		if (!m_visible)
		{
			m_visible = true;
			Activate();
		}
		// The form stays TopMost while active and drops TopMost in OnDeactivate, so other windows
		// can come in front of it.
		TopMost = true;
	}

	protected override void OnDeactivate(EventArgs e)
	{
		base.OnDeactivate(e);
		TopMost = false;
	}

	protected override void OnClosing(CancelEventArgs e)
	{
		base.OnClosing(e);
		// Closing is vetoed while the current panel reports it is not safe to change. Otherwise
		// the history is cleared and the result becomes Cancel combined with Closing.
		if (m_panel != null && !m_panel.IsSafeToChange())
		{
			e.Cancel = true;
			return;
		}
		if (!dontExit)
		{
			m_prevPanels.Clear();
			SetResult(PanelCommand.Cancel | PanelCommand.Closing);
		}
	}

	protected override void SetVisibleCore(bool value)
	{
		// Hiding calls Control's non-public SetState through reflection and returns without
		// calling the base. base.SetVisibleCore is reached only if the reflection call throws.
		if (!value)
		{
			try
			{
				MethodInfo setState = typeof(Control).GetMethod("SetState", BindingFlags.Instance | BindingFlags.NonPublic);
				setState.Invoke(this, new object[] { 2, false });
				return;
			}
			catch (Exception ex)
			{
				ErrorReporter.Report(ex);
			}
			base.SetVisibleCore(value);
		}
		else
		{
			Activate();
			base.SetVisibleCore(value);
			// A panel requested while the form was hidden is shown now, and StartPosition switches
			// to Manual after this first display.
			if (m_pendingPanel != null)
			{
				ShowPanelWithPush(m_pendingPanel, m_pendingPush);
				StartPosition = FormStartPosition.Manual;
			}
		}
	}

	protected override void OnClosed(EventArgs e)
	{
		base.OnClosed(e);
		if (!dontExit)
		{
			m_prevPanels.Clear();
			m_result = PanelCommand.Cancel;
		}
		// Showing a null panel clears m_panel and sets centeringImage, but leaves the old controls
		// in the container.
		ShowPanelWithPush(null, false);
	}

	void OnPictureClick (object sender, EventArgs args)
	{
		// Tag holds the Uri resolved from the theme's PictureUrl in UpdateTheme; without one, a
		// click does nothing.
		Uri url = m_topLeftPicture.Tag as Uri;
		if (url != null)
			BrowserLauncher.Open(url.ToString(), true);
	}

	internal void ShowPanelById(LimitSource limit, string pageId)
	{
		if (InvokeRequired)
		{
			Invoke(new ShowPanelCallback(ShowPanelById), limit, pageId);
			return;
		}

		// The limit builds the panel for the page id. A null result throws, naming the limit and
		// the page, and a built panel is always shown as a push.
		LicensePanelBase panel = limit.CreatePanel(pageId, context);
		if (panel == null)
			throw new SecureLicenseException("Unable to create panel {0} with page settings '{1}'", ((Limit)limit).Name, pageId);
		ShowPanelWithPush(panel, true);
	}

	public void ShowPanel(LicensePanelBase panel)
	{
		ShowPanelWithPush(panel, false);
	}

	/// <summary>
	/// When the form is hidden, the request is only stored, and this happens on any thread before
	/// marshaling. Otherwise the pre-change content is snapshotted, the displaced panel and theme
	/// are saved or restored, and the new panel is loaded, themed and localized. Finally it is
	/// either swapped in behind the overlay animation or shown at once.
	/// </summary>
	internal void ShowPanelWithPush(LicensePanelBase panel, bool backing)
	{
		if (!Visible)
		{
			m_pendingPanel = panel;
			m_pendingPush = backing;
			return;
		}
		m_pendingPanel = null;
		using (ValueConverter.SetThreadPriorityScope(ThreadPriority.Highest))
		{
			Thread.CurrentThread.Priority = ThreadPriority.Highest;
			Bitmap newPicture = null;
			Bitmap oldPicture = null;

			if (InvokeRequired)
			{
				Invoke(new SetPanelCallback(ShowPanelWithPush), panel, backing);
				return;
			}

			// After a null-panel call, the next call is forced to be non-push, so nothing is
			// pushed and a saved theme is popped.
			if (centeringImage)
			{
				backing = false;
				centeringImage = false;
			}

			// The snapshot here is of the content before the change.
			bool transition = context.LicenseSettings.ShowTransitions && !ValueConverter.IsDebugging();
			if (transition)
				newPicture = CapturePanel();

			// Focus is moved out of the button panel and the panel container before their contents
			// are cleared.
			if (buttonPanel.ContainsFocus)
				SelectNextControl(buttonPanel, true, true, true, true);
			if (backing && m_panelContainer.Controls.Count > 0 && !(m_panelContainer.Controls[0] is FillPanel))
				m_prevPanels.Push(m_panelContainer.Controls[0]);
			if (m_panelContainer.ContainsFocus)
				SelectNextControl(m_panelContainer, true, true, true, true);
			m_userMessage = false;

			if (transition && newPicture != null)
				transitionPicture.SetBackgroundImages(newPicture, null, 0);

			// Handle color theme
			if (backing)
			{
				// The current theme is frozen with MakeReadOnly and saved. Stack.ToArray returns
				// the top entry first, so the last element is the oldest entry. With themes A then
				// B pushed, the array is [B, A] and Theme becomes A.
				m_themeStack.Push(m_theme);
				m_theme.MakeReadOnly();
				if (m_themeStack.Count > 1)
				{
					object[] array = m_themeStack.ToArray();
					Theme = array[array.Length - 1] as SuperFormTheme;
				}
			}
			else if (m_themeStack.Count > 0)
			{
				// Non-push navigation restores the most recently saved theme, and only replaces
				// the current theme when the reference differs.
				SuperFormTheme oldTheme = m_themeStack.Pop() as SuperFormTheme;
				if (oldTheme != m_theme)
					Theme = oldTheme;
			}

			AcceptButton = null;
			CancelButton = null;
			if (panel != null)
			{
				m_panel = panel;
				ResetButtons();
				panel.SkinHost = this;
				// LoadPanel runs once per panel instance, while InitializePanel runs each time the
				// panel is shown.
				if (!m_panels.Contains(panel))
				{
					m_panels.Add(panel);
					panel.LoadPanel(this.Context);
				}
				panel.Dock = DockStyle.Fill;
				panel.InitializePanel();
				// In WinForms, a button whose DialogResult is not None closes a modal form when
				// clicked, so each Button here is reset to None.
				foreach (Control child in buttonPanel.Controls)
					if (child is Button)
						(child as Button).DialogResult = DialogResult.None;
				UpdateTheme();
				LocalizedText.Apply(panel, true);
				// Panels that keep support visible lock the banner strip expanded; all others
				// collapse it to the product label.
				SetHoverLocked(panel.KeepSupportVisible);
				if (!panel.KeepSupportVisible)
					ApplyVisualBannerMargins();
			}

			// m_userMessage was cleared above, so the top banner stays visible only if the new
			// panel called ShowMessage during setup and at least one label has text.
			if (m_titleLabel.Text.Length == 0 && m_messageLabel.Text.Length == 0)
				messagePanel.Visible = false;
			else
				messagePanel.Visible = m_userMessage;

			if (panel != null)
			{
				// Display transition
				if (transition && newPicture != null)
				{
					// The panel is added and told PanelShown(false), and a second snapshot is
					// taken for the overlay. PanelShown(true) is deferred to OnTransitionLostFocus
					// when the animation completes.
					m_panelContainer.Controls.Clear();
					m_panelContainer.Controls.Add(panel);
					panel.PanelShown (false);
					oldPicture = CapturePanel();
					transitionPicture.SetBackgroundImages(newPicture, oldPicture, 65);
				}
				else
				{
					m_panelContainer.Controls.Clear();
					m_panelContainer.Controls.Add(panel);
					panel.PanelShown(false);
					panel.PanelShown(true);
					panel.Initialized = false;
				}
				dontExit = false;
			}
			else
			{
				centeringImage = true;
				m_panel = null;
			}
		}
	}

	/// <summary>
	/// Raised when the overlay's transition completes; it finishes the display that
	/// ShowPanelWithPush deferred.
	/// </summary>
	void OnTransitionLostFocus(object sender, EventArgs e)
	{
		if (m_panel != null)
		{
			m_panel.PanelShown(true);
			m_panel.Initialized = false;
		}
	}

	/// <summary>
	/// Snapshots mainContentPanel, then draws a separate capture of the visible banner strip at its
	/// location on top. It returns null if the capture fails, and the caller owns the bitmap.
	/// </summary>
	Bitmap CapturePanel()
	{
		using (ValueConverter.SetThreadPriorityScope(ThreadPriority.Highest))
		{
			Bitmap formPicture = ValueConverter.CaptureControlBitmap(mainContentPanel);
			if (formPicture == null)
				return null;
			if (gradientPanel1.Visible)
			{
				using (Bitmap footerPicture = ValueConverter.CaptureControlBitmap(gradientPanel1))
				{
					using (Graphics g = Graphics.FromImage(formPicture))
						g.DrawImage(footerPicture, gradientPanel1.Location);
				}
			}
			return formPicture;
		}

	}

	internal PanelCommand RunPanelAndWait()
	{
		// With history, the top previous panel gets a return callback and is pushed on
		// pendingImports. Messages are pumped every 10 ms until the stack count changes, the form
		// is disposed, or dontExit is set, and the pushed result is returned. Without history, the
		// current result is returned at once.
		if (m_prevPanels.Count > 0)
		{
			LicensePanelBase previous = m_prevPanels.Peek() as LicensePanelBase;
			previous.ReturnCallback = new PanelCallback(OnImportReady);
			pendingImports.Push(previous);
			int startingCount = pendingImports.Count;
			while (pendingImports.Count == startingCount && !IsDisposed && !dontExit)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return m_pushedResult;
		}
		return m_result;
	}

	void OnImportReady(PanelCommand command)
	{
		pendingImports.Pop();
		m_pushedResult = command;
	}

	/// <summary>
	/// Buttons fill from right to left. With a 684-wide panel, m_buttonPosition 8 and a 75-wide
	/// button, Left is 684-8-75 = 601; a position of -1 means 8, so m_buttonPosition becomes 91,
	/// and the next 75-wide button lands at 518. A button with Top 0 is centered vertically.
	/// </summary>
	internal void AddButton(Control button, int position)
	{
		buttonPanel.Controls.Add (button);
		button.Left = buttonPanel.Right - m_buttonPosition - button.Width;
		if (position == -1)
			position = 8;
		m_buttonPosition += position + button.Width ;
		if (button.Top == 0)
			button.Top = (buttonPanel.Height - button.Height) / 2;
        if (button.TabStop)
        {
            // Each tab-stop button is given TabIndex 0 as it arrives.
            button.BringToFront();
            button.TabIndex = 0;
        }
        button.Anchor = AnchorStyles.Top | AnchorStyles.Right;
    }


	/// <summary>
	/// Called for each new panel before it adds its buttons. The picture's left offset equals its
	/// Top, giving equal margins, or it is placed 8 px past the back arrow when that arrow is
	/// shown.
	/// </summary>
	internal void ResetButtons()
	{
		buttonPanel.Controls.Clear();
		buttonPanel.Controls.Add(m_topLeftPicture);
		m_backButton.Visible = context.PersistentBackArrow;
		if (context.PersistentBackArrow)
		{
			buttonPanel.Controls.Add(m_backButton);
			m_topLeftPicture.Left = m_backButton.Right + 8 + m_topLeftPicture.Top;
		}
		else
			m_topLeftPicture.Left = m_topLeftPicture.Top;
		m_buttonPosition = 8; // Padding from right. Each subsequent button is padded using the previous button as a reference
	}

	/// <summary>
	/// Displays a title and an optional message in the banner at the top of the form.
	/// </summary>
	/// <param name="title"></param>
	/// <param name="message"></param>
	internal void ShowMessage(string title, string message)
	{
		m_userMessage = true;
		// The animated toggle runs only when the form is visible, no transition is running, the
		// panel exists and is not yet initialized, and the banner's visibility is actually about
		// to flip. Otherwise visibility is set directly.
		if (Visible && messagePanel.Visible == (title == null) && !transitionPicture.IsTransitioning && (m_panel != null && !m_panel.IsInitialized()))
		{
			TriBool visible = TriBool.True(title != null);
			SetControlsVisible(visible, messagePanel, m_titleLabel, m_messageLabel);
		}
		else
			messagePanel.Visible = (title != null);
		m_titleLabel.Text = LocalizedText.Format (title, new object[0]);
		m_messageLabel.Text = LocalizedText.Format (message, new object[0]);

		// A second line of message text shrinks the title to 18 px to make room; without it, the
		// title gets the full 30 px.
		if (message != null)
		{
			m_titleLabel.Height = 18;
			m_messageLabel.Visible = true;
		}
		else
		{
			m_messageLabel.Visible = false;
			m_titleLabel.Height = 30;
		}
	}

	/// <summary>
	/// Displays a modal dialog over the form.
	/// </summary>
	/// <param name="box"></param>
	/// <returns></returns>
	internal DialogResult ShowDialogForm(Form box)
	{
		// Without transitions, the dialog is shown directly. With them, the blurred backdrop is
		// queued through BeginInvoke so it runs once the modal loop pumps messages; afterwards the
		// overlay is reset to the pre-dialog snapshot and hidden. The form is the owner only when
		// called on its own thread.
		SecurityChecks.ThrowIfNull(box, "StatusBox");

		if (!context.LicenseSettings.ShowTransitions || ValueConverter.IsDebugging())
		{
			if (box.InvokeRequired)
				return (DialogResult) box.Invoke(new ShowDialogCallback(box.ShowDialog));
			else
				return box.ShowDialog (InvokeRequired ? null : this);
		}
		using (Bitmap oldFormPicture = CapturePanel())
		{
			BeginInvoke(new MethodInvoker(ShowBlurredBackdrop));
			DialogResult rtn;
			if (box.InvokeRequired)
				rtn = (DialogResult) box.Invoke(new ShowDialogCallback(box.ShowDialog));
			else
				rtn = box.ShowDialog (InvokeRequired ? null : this);
			transitionPicture.SetBackgroundImages(oldFormPicture, null, 0);
            if (transitionPicture.InvokeRequired)
            {
                transitionPicture.Invoke(new MethodInvoker(transitionPicture.Update));
                transitionPicture.Invoke(new MethodInvoker(transitionPicture.Hide));
            }
            else
            {
                transitionPicture.Update();
                transitionPicture.Hide();
            }
			return rtn;
		}
	}

	internal void SetControlsVisible(TriBool visible, params Control[] controls)
	{
		if (InvokeRequired)
		{
			Invoke(new SetVisibleCallback(SetControlsVisible), visible, controls);
			return;
		}

		bool blur = context.LicenseSettings.ShowTransitions && !ValueConverter.IsDebugging();
		Bitmap oldFormPicture = null;
		Bitmap newFormPicture = null;
		if (blur)
		{
			oldFormPicture = CapturePanel();
			if (oldFormPicture != null)
				transitionPicture.SetBackgroundImages(oldFormPicture, null, 0);
		}

		// NotSet toggles each control separately; any other value sets all of them to the same
		// state.
		if (visible == TriBool.NotSet)
		{
			foreach (Control child in controls)
				child.Visible = !child.Visible;
		}
		else
		{
			bool value = visible.IsTrueish(true);
			foreach (Control child in controls)
				child.Visible = value;
		}

		// The overlay animates from the before snapshot to the after snapshot, and only when the
		// first capture succeeded.
		if (blur && oldFormPicture != null)
		{
			newFormPicture = CapturePanel();
			transitionPicture.SetBackgroundImages(oldFormPicture, newFormPicture, 100);
		}
	}

	internal void ShowBlurredBackdrop()
	{
		if (!context.LicenseSettings.ShowTransitions)
			return;

		// Lets pending messages run before the form is captured.
		Thread.Sleep(10);
		Application.DoEvents();

		using (ValueConverter.SetThreadPriorityScope(ThreadPriority.Highest))
		{
			Bitmap oldFormPicture = CapturePanel();
			if (oldFormPicture == null)
				return;
			// The backdrop is a blurred copy of the form with the theme BorderColor laid over it
			// at alpha 64 (about 25%).
			Bitmap newFormPicture = ColorCodec.ConvolveBitmap(oldFormPicture, ColorCodec.GetKernel(6f));
			using (Graphics g = Graphics.FromImage(newFormPicture))
			{
				using (SolidBrush br = new SolidBrush(Color.FromArgb(64, this.Theme.GetColors().GetColor("BorderColor"))))
					g.FillRectangle(br, 0, 0, newFormPicture.Width, newFormPicture.Height);
			}
			transitionPicture.SetBackgroundImages(oldFormPicture, newFormPicture, 50, true);
		}
	}

	/// <summary>
	/// m_formDisplayed makes this run once. The strip grows 8 px and then by each banner. A license
	/// message under 20 characters gets TitleFont and 8 px of extra spacing. The serial banner's
	/// detail text drops a leading "Error: " (7 characters), while its Url keeps the full message.
	/// </summary>
	void DoFormInit()
	{
		if (m_formDisplayed)
			return;
		m_formDisplayed = true;

		if (InvokeRequired)
		{
			Invoke(new MethodInvoker(DoFormInit));
			return;
		}

		bool banners = false;
		gradientPanel1.Height += 8;
		if (context.LicenseSettings.LicenseMessage != null)
		{
			ShadowLabel message1 = new ShadowLabel();
			message1.Text = context.LicenseSettings.LicenseMessage;
			if (message1.Text.Length < 20)
			{
				message1.Font = TitleFont;
				AddBanner(message1, null, 8);
			}
			else
				AddBanner(message1, null, 0);
			banners = true;
		}

		if (context.LicenseSettings.InvalidMessage != null)
		{
			ShadowLabel heading2 = new ShadowLabel();
			heading2.Text = LocalizedText.Format("LicenseProblem", new object[0]);
			heading2.Url = string.Format("{0}", context.LicenseSettings.InvalidMessage);
			AddBanner(heading2, context.LicenseSettings.InvalidMessage, 0);
			banners = true;
		}

		if (context.LicenseSettings.SerialMessage != null)
		{
			ShadowLabel heading = new ShadowLabel();
			string message = context.LicenseSettings.SerialMessage;
			heading.Text = LocalizedText.Format("SerialNumberLabel", new object[0]);
			heading.Url = message;
			string m = message;
			if (m.StartsWith("Error: "))
				m = m.Substring(7);
			AddBanner(heading, m, 0);
			banners = true;
		}

		if (banners)
		{
			LocalizedText.Apply(gradientPanel1, true);
            gradientPanel1.Top = footerPanel.Top - gradientPanel1.Height;
			// Tag keeps the fully expanded bounds for restoreVisualBanners; the strip is then
			// collapsed to its product-label height.
			gradientPanel1.Tag = gradientPanel1.Bounds;
            ApplyVisualBannerMargins();
			gradientPanel1.MouseEnter += new EventHandler(bannerMouseOver);
			m_productLabel.MouseEnter += new EventHandler(bannerMouseOver);
			gradientPanel2.MouseEnter += new EventHandler(bannerMouseOver);
			gradientPanel1.MouseLeave += new EventHandler(bannerMouseOut);
			m_productLabel.MouseLeave += new EventHandler(bannerMouseOut);
			gradientPanel2.MouseLeave += new EventHandler(bannerMouseOut);
			bannerRefreshTimer = new System.Windows.Forms.Timer();
			bannerRefreshTimer.Interval = 100;
			bannerRefreshTimer.Tick += new EventHandler(bannerResetter);
		}
		else
		{
			gradientPanel1.Visible = false;
		}
	}

	/// <summary>
	/// Locking also expands the strip at once. While locked, mouse-out never starts the collapse
	/// timer.
	/// </summary>
	internal void SetHoverLocked(bool mouseOver)
	{
		bannerHoverLocked = mouseOver;
		if (mouseOver)
			restoreVisualBanners();
	}

	/// <summary>
	/// Each banner is stacked below the strip's current height, which then grows by the banner
	/// height plus captionSpacing. Only ShadowLabel banners get link clicks and a shadow opacity of
	/// 32.
	/// </summary>
	void AddBanner(Control banner, string details, int captionSpacing)
	{
		banner.BackColor = Color.Transparent;
		banner.Left = 8;
		banner.Top = gradientPanel1.Height;
		banner.Width = gradientPanel1.Width - 16;
		gradientPanel1.Height += banner.Height + captionSpacing;
		gradientPanel1.Controls.Add(banner);
		banner.MouseEnter += new EventHandler(bannerMouseOver);
		banner.MouseLeave += new EventHandler(bannerMouseOut);
		ShadowLabel sl = banner as Label as ShadowLabel;
		if (sl != null)
		{
			sl.LinkClicked += new EventHandler(OnBannerClick);
			sl.DropShadow.Opacity = 32;
		}

		if (details != null)
		{
			Label label = new Label();
			label.Text = details;
			label.Font = new Font(this.Font.FontFamily, 7.5f, FontStyle.Regular);
			label.Left = 16;
			// The detail label sits a little above the strip bottom: with height 40 and font size
			// 8.25, Top is (int)(40-8.25+3) = 34. The strip then grows to the label's bottom.
			label.Top = (int)(gradientPanel1.Height - this.Font.Size + 3f);
			label.Width = gradientPanel1.Width - 24;
			label.BackColor = Color.Transparent;
			label.ForeColor = Color.White;
			gradientPanel1.Height = label.Bottom;
			gradientPanel1.Controls.Add(label);
			label.BringToFront();
			label.MouseEnter += new EventHandler(bannerMouseOver);
			label.MouseLeave += new EventHandler(bannerMouseOut);
		}
	}

	/// <summary>
	/// Collapses the strip to gradientPanel2's height plus 1, bottom-aligned on the footer. With
	/// the designer sizes, that is 21 px high at Top 421-21 = 400.
	/// </summary>
	void ApplyVisualBannerMargins()
	{
		gradientPanel1.SetBounds(0, footerPanel.Top - gradientPanel2.Height - 1,
			gradientPanel1.Width, gradientPanel2.Height + 1);
	}

	void restoreVisualBanners()
	{
		// Tag is null when no banners were added, and the refresh timer then does not exist.
		if (gradientPanel1.Tag == null)
			return;
		Rectangle bounds = (Rectangle)gradientPanel1.Tag;
		gradientPanel1.SetBounds(bounds.X, footerPanel.Top - bounds.Height, bounds.Width, bounds.Height);
		bannerRefreshTimer.Stop();
		bannerRefreshTimer.Interval = 100;
	}

	void bannerMouseOver(object sender, EventArgs e)
	{
		restoreVisualBanners();
		bannerRefreshTimer.Stop();
	}

	void bannerMouseOut(object sender, EventArgs e)
	{
		// After the mouse leaves, the timer collapses the strip on each 100 ms tick until a
		// mouse-over or restore stops it.
		if (!bannerHoverLocked)
			bannerRefreshTimer.Start();
	}

	void bannerResetter(object sender, EventArgs e)
	{
		ApplyVisualBannerMargins();
	}

	void OnBannerClick(object sender, EventArgs e)
	{
		ShadowLabel banner = sender as ShadowLabel;
		BrowserLauncher.Open(banner.Url, true);
	}

	/// <summary>
	/// FindColor tries the first name, then each fallback in order. Banner labels other than the
	/// product label get BannerForeColor. Footer labels without a ThemeColor get FooterMessageColor
	/// when they carry a Url, and FooterTextColor otherwise. A header image hides the thin header
	/// line, and a footer image makes the button panel transparent. Finally the current panel is
	/// notified.
	/// </summary>
	void UpdateTheme()
	{
		if (InvokeRequired)
		{
			Invoke(new MethodInvoker(UpdateTheme));
			return;
		}

		ColorBag colors = m_theme.GetColors();
		messagePanel.BackColor = colors.FindColor ("MessageBackgroundColor", new string[] { "BorderColor" });
		messagePanel.BackColor2 = colors.FindColor ("MessageBackgroundColor2", new string[] { "BorderColor2" });
		gradientPanel2.BackColor = colors.FindColor ("BannerBackgroundColor2", new string[] { "BannerBackgroundColor" });
		gradientPanel2.BackColor2 = colors.FindColor ("BannerBorderColor2", new string[] { "BorderColor" });
		gradientPanel1.BackColor = colors.FindColor ("BannerBackgroundColor3", new string[] { "BannerBackgroundColor" });
		gradientPanel1.BackColor2 = colors.FindColor ("BannerBorderColor3", new string[] { "BannerBorderColor" });
		headerPanel.BackColor2 = colors.FindColor ("HeaderBackgroundColor", new string[] { "HeaderBorderColor" });
		headerPanel.BackColor = colors.FindColor ("HeaderBackgroundColor2", new string[] { "MessageBackgroundColor", "BorderColor" });
		m_titleLabel.ForeColor = colors.FindColor ("ProductTitleColor", new string[] { "TitleColor", "DefaultTextColor" });
		m_messageLabel.ForeColor = colors.FindColor ("ProductMessageColor", new string[] { "ProductTitleColor", "TitleColor", "DefaultTextColor" });
		m_productLabel.ForeColor = colors.FindColor ("ProductHeadingColor", new string[] { "TitleColor", "DefaultTextColor" });

		Color defaultForeColor = colors.FindColor ("BannerForeColor", new string[] { "DefaultTextColor" });
		foreach (Control control in gradientPanel1.Controls)
		{
			if (!(control is Label))
				continue;
			if (control == m_productLabel)
				continue;
			control.ForeColor = defaultForeColor;
		}

		this.BackColor = colors.FindColor ("FormBackgroundColor", new string[] { "BannerBackgroundColor" });
		foreach (Control control in buttonPanel.Controls)
		{
			if (control is SkinnedButton)
				(control as SkinnedButton).Skin = m_theme.GetButtonSkin();
			if (control is Label)
			{
				ShadowLabel shadowLabel = control as ShadowLabel;
				if (shadowLabel == null || shadowLabel.ThemeColor == null)
				{
					if (shadowLabel == null || shadowLabel.Url == null)
						control.ForeColor = colors.FindColor ("FooterTextColor", new string[] { "DefaultTextColor" });
					else
						control.ForeColor = colors.FindColor ("FooterMessageColor", new string[] { "FooterTextColor", "DefaultTextColor" });
				}
			}
		}

		gradientPanel1.BackgroundImage = m_theme.GetImages().GetImage ("BackgroundImage");
		gradientPanel2.BackgroundImage = m_theme.GetImages().GetImage ("BackgroundImage2");
		gradientPanel2.BackgroundImage = m_theme.GetImages().GetImage("BackgroundImage3");
		Bitmap headerImage = m_theme.GetImages().GetImage("HeaderImage");
		if (headerImage != null)
		{
			headerPanel.Visible = false;
			messagePanel.BackgroundImage = headerImage;
		}
		else
			headerPanel.Visible = true;

		Bitmap footerImage = m_theme.GetImages().GetImage("FooterImage");
		if (footerImage != null)
		{
			buttonPanel.BackColor = Color.Transparent;
			buttonPanel.BackColor2 = Color.Empty;
			footerPanel.BackgroundImageLayout = ImageLayout.Stretch;
		}
		else
		{
			footerPanel.BackColor = colors.GetColor("FooterBackgroundColor");
			footerPanel.BackColor2 = colors.GetColor("FooterBorderColor");
			buttonPanel.BackColor = footerPanel.BackColor;
			buttonPanel.BackColor2 = footerPanel.BackColor2;
		}
		footerPanel.BackgroundImage = footerImage;

		m_topLeftPicture.Image = m_theme.GetImages().GetImage("PictureImage");
		if (m_topLeftPicture.Image != null)
		{
			if (m_theme.GetProperties().GetProperty("PictureUrl") != null)
				m_topLeftPicture.Tag = ValueConverter.ResolveUri(m_theme.GetProperties().GetProperty("PictureUrl"), context);
			else
				m_topLeftPicture.Tag = null;
			// when a new image is chosen, we must resize and center it
			int height = Math.Min(27, m_topLeftPicture.Image.Height);
			int vTop = (buttonPanel.Height - height) / 2;
			m_topLeftPicture.SetBounds((m_backButton.Visible ? m_backButton.Right + 8 : 0) + vTop, vTop, Math.Min(134, m_topLeftPicture.Image.Width), height);
		}

		m_topLeftPicture.Cursor = m_topLeftPicture.Tag == null ? Cursors.Default : Cursors.Hand;
		if (m_panel != null)
			m_panel.OnThemeChanged(EventArgs.Empty);
	}

	/// <summary>
	/// With KeyPreview on, the form sees keys first and passes them to the panel. Keys the panel
	/// leaves unhandled are checked next: F8 copies a report to the clipboard and Ctrl+F7 opens
	/// diagnostics. Errors from either are reported, not thrown.
	/// </summary>
	void OnKeyDown(object sender, KeyEventArgs e)
	{
		if (m_panel != null)
			m_panel.HandleKeyDown(sender, e);

		if (!e.Handled)
		{
			switch (e.KeyData)
			{
				case Keys.F8:
					e.Handled = true;
					try
					{
						BrowserLauncher.SetClipboardData(DataFormats.Text, ValueConverter.BuildReport("", context.LicenseSettings, context));
					}
					catch (Exception ex)
					{
						ErrorReporter.Report(ex);
					}
					break;
				case Keys.F7 | Keys.Control:
					try
					{
						using (DiagnosticsForm window = new DiagnosticsForm(null, "Diagnostics"))
							ShowDialogForm(window);
					}
					catch (Exception ex)
					{
						ErrorReporter.Report(ex);
					}
					break;
				default:
					break;
			}
		}
	}

	void OnKeyUp(object sender, KeyEventArgs e)
	{
	}

	void OnBackButtonClick(object sender, EventArgs e)
	{
		if (m_panel != null)
			ActionDispatcher.RaiseDiagnostics(new PanelAction(m_panel));
	}

	/// <summary>
	/// These delegates match the methods that re-enter themselves through Invoke or BeginInvoke on
	/// the UI thread.
	/// </summary>
	private delegate void DisposeCallback(bool disposing);
	private delegate void ShowPanelCallback(LimitSource limit, string pageId);
	private delegate void SetPanelCallback(LicensePanelBase panel, bool push);
	private delegate DialogResult ShowFormCallback(Form form);
	private delegate DialogResult ShowDialogCallback();
}
