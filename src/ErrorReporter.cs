using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The message and error box of the licence form: a message with an icon, optional error
/// details and the usual message-box buttons. ShowHelp adds a Help button that shows the
/// details. The statics report errors.
/// </summary>
internal sealed partial class ErrorReporter : Form
{
	private PictureBox iconBox;
	private Label messageLabel;
	private TextBox detailsText;
	private FlowLayoutPanel buttonPanel;
	private Button helpButton;

	/// <summary>
	/// Creates a message box. <paramref name="text"/> is a format filled with
	/// <paramref name="txtparams"/> (an object[] or a single value); <paramref name="id"/> names
	/// the message for support and may be null.
	/// </summary>
	public ErrorReporter(string id, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton def, DialogKind kind, object txtparams)
	{
		InitializeComponent();
		Text = caption;
		object[] args = txtparams as object[];
		if (args == null && txtparams != null)
			args = new object[] { txtparams };
		messageLabel.Text = args == null || text == null ? text : string.Format(text, args);
		iconBox.Image = GetIconImage(icon);
		AddButtons(buttons, def);
	}

	private void InitializeComponent()
	{
		iconBox = new PictureBox();
		messageLabel = new Label();
		detailsText = new TextBox();
		buttonPanel = new FlowLayoutPanel();
		helpButton = new Button();
		SuspendLayout();
		iconBox.Location = new Point(12, 12);
		iconBox.Size = new Size(32, 32);
		iconBox.SizeMode = PictureBoxSizeMode.CenterImage;
		messageLabel.Location = new Point(56, 12);
		messageLabel.Size = new Size(372, 64);
		messageLabel.Name = "messageLabel";
		detailsText.Location = new Point(12, 84);
		detailsText.Size = new Size(416, 120);
		detailsText.Multiline = true;
		detailsText.ReadOnly = true;
		detailsText.ScrollBars = ScrollBars.Both;
		detailsText.Visible = false;
		detailsText.Name = "detailsText";
		buttonPanel.FlowDirection = FlowDirection.RightToLeft;
		buttonPanel.Dock = DockStyle.Bottom;
		buttonPanel.Height = 35;
		buttonPanel.Name = "buttonPanel";
		helpButton.Text = "&Details";
		helpButton.Visible = false;
		helpButton.Click += new EventHandler(OnHelpClick);
		ClientSize = new Size(440, 120);
		Controls.Add(iconBox);
		Controls.Add(messageLabel);
		Controls.Add(detailsText);
		Controls.Add(buttonPanel);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
		Name = "ErrorReporter";
		ResumeLayout(false);
	}

	private static Image GetIconImage(MessageBoxIcon icon)
	{
		switch (icon)
		{
			case MessageBoxIcon.Hand:
				return SystemIcons.Error.ToBitmap();
			case MessageBoxIcon.Exclamation:
				return SystemIcons.Warning.ToBitmap();
			case MessageBoxIcon.Question:
				return SystemIcons.Question.ToBitmap();
			case MessageBoxIcon.Asterisk:
				return SystemIcons.Information.ToBitmap();
			default:
				return null;
		}
	}

	private void AddButtons(MessageBoxButtons buttons, MessageBoxDefaultButton def)
	{
		DialogResult[] results;
		string[] texts;
		switch (buttons)
		{
			case MessageBoxButtons.OKCancel:
				results = new DialogResult[] { DialogResult.OK, DialogResult.Cancel };
				texts = new string[] { "OK", "Cancel" };
				break;
			case MessageBoxButtons.AbortRetryIgnore:
				results = new DialogResult[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
				texts = new string[] { "&Abort", "&Retry", "&Ignore" };
				break;
			case MessageBoxButtons.YesNoCancel:
				results = new DialogResult[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
				texts = new string[] { "&Yes", "&No", "Cancel" };
				break;
			case MessageBoxButtons.YesNo:
				results = new DialogResult[] { DialogResult.Yes, DialogResult.No };
				texts = new string[] { "&Yes", "&No" };
				break;
			case MessageBoxButtons.RetryCancel:
				results = new DialogResult[] { DialogResult.Retry, DialogResult.Cancel };
				texts = new string[] { "&Retry", "Cancel" };
				break;
			default:
				results = new DialogResult[] { DialogResult.OK };
				texts = new string[] { "OK" };
				break;
		}

		int defaultIndex = def == MessageBoxDefaultButton.Button3 ? 2 : (def == MessageBoxDefaultButton.Button2 ? 1 : 0);
		if (defaultIndex >= results.Length)
			defaultIndex = 0;
		// The panel flows right to left, so the buttons are added last first.
		for (int i = results.Length - 1; i >= 0; i--)
		{
			Button button = new Button();
			button.Text = texts[i];
			button.DialogResult = results[i];
			buttonPanel.Controls.Add(button);
			if (i == defaultIndex)
				AcceptButton = button;
			if (results[i] == DialogResult.Cancel || results.Length == 1)
				CancelButton = button;
		}
		buttonPanel.Controls.Add(helpButton);
	}

	/// <summary>
	/// Gets or sets whether the Details button is shown; it is shown only when there are
	/// details.
	/// </summary>
	public bool ShowHelp
	{
		get { return helpButton.Visible; }
		set { helpButton.Visible = value && detailsText.Text.Length > 0; }
	}

	private void OnHelpClick(object sender, EventArgs e)
	{
		detailsText.Visible = !detailsText.Visible;
		ClientSize = new Size(ClientSize.Width, detailsText.Visible ? 250 : 120);
	}

	/// <summary>
	/// Creates the error box for an exception: the text (or the exception's message) with the
	/// exception as the details.
	/// </summary>
	public static ErrorReporter CreateForm(Control owner, string text, Exception exception, string caption, DialogKind kind, MessageBoxButtons buttons)
	{
		if (text == null && exception != null)
			text = exception.Message;
		if (caption == null && owner != null)
		{
			Form form = owner.FindForm();
			if (form != null)
				caption = form.Text;
		}
		ErrorReporter reporter = new ErrorReporter(null, text, caption, buttons, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, kind, null);
		if (exception != null)
			reporter.detailsText.Text = exception.ToString();
		return reporter;
	}

	/// <summary>
	/// Writes an exception that was caught and not shown to the trace.
	/// </summary>
	public static void Report(Exception exception)
	{
		if (exception != null)
			Trace.WriteLine(exception.ToString());
	}

	/// <summary>
	/// Shows an exception to the user in an error box.
	/// </summary>
	public static void ShowError(Exception exception)
	{
		Report(exception);
		using (ErrorReporter reporter = CreateForm(null, null, exception, null, DialogKind.General, MessageBoxButtons.OK))
		{
			reporter.ShowHelp = true;
			reporter.ShowDialog();
		}
	}
}
