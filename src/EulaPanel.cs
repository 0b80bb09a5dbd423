using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using DeployLX.Licensing.v3;

/// <summary>
/// Shows the licence agreement given as text, or read from its address, with a Back button to
/// the panel that opened it. An agreement that cannot be read shows its address instead.
/// </summary>
internal sealed class EulaPanel : LicensePanelBase
{
	private readonly string _url;
	private readonly string _title;
	private readonly string _text;
	private TextBox agreementText;

	/// <summary>
	/// Creates the panel for the agreement <paramref name="text"/>, or when that is null for the
	/// agreement at <paramref name="url"/>; <paramref name="title"/> is shown in the form's
	/// banner, and null shows the default caption.
	/// </summary>
	public EulaPanel(string url, string title, string text) : base(null)
	{
		_url = url;
		_title = title;
		_text = text;
		InitializeComponent();
	}

	private void InitializeComponent()
	{
		agreementText = new TextBox();
		SuspendLayout();
		agreementText.Dock = DockStyle.Fill;
		agreementText.Multiline = true;
		agreementText.ReadOnly = true;
		agreementText.ScrollBars = ScrollBars.Vertical;
		agreementText.BackColor = SystemColors.Window;
		agreementText.Name = "agreementText";
		agreementText.TabIndex = 0;
		Controls.Add(agreementText);
		Name = "EulaPanel";
		ResumeLayout(false);
	}

	protected internal override void LoadPanel(LicenseContext context)
	{
		base.LoadPanel(context);
		byte[] data = null;
		try
		{
			if (_url != null)
				data = ValueConverter.ReadAllBytes(_url);
		}
		catch (Exception ex)
		{
			ErrorReporter.Report(ex);
		}
		agreementText.Text = _text != null ? _text : data == null ? _url : Encoding.UTF8.GetString(data);
	}

	protected internal override void InitializePanel()
	{
		Button back = CreateDefaultButton("Back");
		back.Click += new EventHandler(OnBackClick);
		SkinHost.CancelButton = back;
		ShowText(_title == null ? "License Agreement" : _title, null);
	}

	private void OnBackClick(object sender, EventArgs e)
	{
		RunCommand(PanelCommand.Back);
	}
}
