using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// The connection and environment diagnostics dialog: a message, the address that could not be
/// reached (when there is one) and the runtime details, with Retry (OK) and Cancel.
/// </summary>
internal sealed class DiagnosticsForm : Form
{
	private Label messageLabel;
	private TextBox detailsText;
	private Button retryButton;
	private Button cancelButton;

	/// <summary>
	/// Creates the dialog for an address (null when there is none) and a message.
	/// </summary>
	public DiagnosticsForm(Uri url, string message)
	{
		InitializeComponent();
		Text = message;
		messageLabel.Text = message;
		StringBuilder details = new StringBuilder();
		if (url != null)
			details.AppendLine("Address: " + url.ToString());
		details.AppendLine("Operating system: " + Environment.OSVersion.ToString());
		details.AppendLine("Runtime: " + Environment.Version.ToString());
		details.AppendLine("64-bit process: " + (IntPtr.Size == 8 ? "yes" : "no"));
		details.AppendLine("Current directory: " + Environment.CurrentDirectory);
		detailsText.Text = details.ToString();
		// Retry only means something when there is an address to try again.
		retryButton.Visible = url != null;
	}

	private void InitializeComponent()
	{
		messageLabel = new Label();
		detailsText = new TextBox();
		retryButton = new Button();
		cancelButton = new Button();
		SuspendLayout();
		messageLabel.Location = new Point(12, 12);
		messageLabel.Size = new Size(456, 36);
		messageLabel.Name = "messageLabel";
		detailsText.Location = new Point(12, 52);
		detailsText.Size = new Size(456, 170);
		detailsText.Multiline = true;
		detailsText.ReadOnly = true;
		detailsText.ScrollBars = ScrollBars.Vertical;
		detailsText.Name = "detailsText";
		detailsText.TabIndex = 2;
		retryButton.Location = new Point(312, 232);
		retryButton.Size = new Size(75, 23);
		retryButton.Text = "&Retry";
		retryButton.DialogResult = DialogResult.OK;
		retryButton.Name = "retryButton";
		retryButton.TabIndex = 0;
		cancelButton.Location = new Point(393, 232);
		cancelButton.Size = new Size(75, 23);
		cancelButton.Text = "Cancel";
		cancelButton.DialogResult = DialogResult.Cancel;
		cancelButton.Name = "cancelButton";
		cancelButton.TabIndex = 1;
		AcceptButton = retryButton;
		CancelButton = cancelButton;
		ClientSize = new Size(480, 267);
		Controls.Add(messageLabel);
		Controls.Add(detailsText);
		Controls.Add(retryButton);
		Controls.Add(cancelButton);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
		Name = "DiagnosticsForm";
		ResumeLayout(false);
	}
}
