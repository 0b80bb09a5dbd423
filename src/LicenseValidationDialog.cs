using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Policy;
using System.Reflection;

/// <summary>
/// Shows a message above a tree of validation records, and fills a tabbed details view (records,
/// loaded assemblies, exceptions) only the first time details are requested.
/// </summary>
internal class LicenseValidationDialog : SidebarLicensePanel
{
	private string m_WindowTitle;
	private string m_WindowSubTitle;
	private Button m_Details;
	/// <summary>
	/// Set once ShowDetails has filled the tabs, so repeated requests don't add records or rows
	/// twice, remove tabs again or shift the about panel further.
	/// </summary>
	private bool m_DetailsLoaded;
	private DeployLX.Licensing.v3.ValidationRecordCollection m_Records;

	/// <summary>
	/// Loaded once and shared by every instance; AddRecords picks one of these per record severity.
	/// </summary>
	private static readonly Bitmap ErrorIcon = ImageResources.GetPicture06() as Bitmap;
	private static readonly Bitmap WarningIcon = ImageResources.GetPicture15() as Bitmap;
	private static readonly Bitmap InfoIcon = ImageResources.GetPicture10() as Bitmap;

	private DeployLX.Licensing.v3.ShadowLabel m_Subject;
	private RecordPanel m_RecordDetails;
	private System.Windows.Forms.TabControl m_RecordDetail;
	private System.Windows.Forms.TabPage m_RecordDetailsPage;
	private System.Windows.Forms.TabPage m_AssemblyTab;
	private System.Windows.Forms.TabPage m_Exception;
	private System.Windows.Forms.ListView m_AssemblyVersions;
	private System.Windows.Forms.ColumnHeader m_AssemblyName;
	private System.Windows.Forms.ColumnHeader m_AssemblyVersion;
	private System.Windows.Forms.ColumnHeader m_AssemblyCulture;
	private System.Windows.Forms.ColumnHeader m_AssemblyLocation;
	private System.Windows.Forms.TextBox m_ExceptionDetails;
	private DeployLX.Licensing.v3.BufferedPanel m_AboutPanel;
	private DeployLX.Licensing.v3.ShadowLabel m_License;
	private DeployLX.Licensing.v3.ShadowLabel m_Resources;
	private DeployLX.Licensing.v3.ShadowLabel m_Runtime;
	private System.Windows.Forms.ColumnHeader columnHeader5;
	private System.ComponentModel.IContainer components;
	/// <summary>
	/// When true, InitializePanel opens the details at once instead of waiting for the details
	/// button.
	/// </summary>
	private bool m_StartDetailsVisible;


	public LicenseValidationDialog(string title, string subTitle, string message, DeployLX.Licensing.v3.ValidationRecordCollection records) 
		: this(title, subTitle, message, records, false)
	{
	}

	/// <summary>
	/// InitializeComponent must run first because the padding lines below touch pages it creates;
	/// the records are only stored here and are not rendered until ShowDetails.
	/// </summary>
	public LicenseValidationDialog(string title, string subTitle, string message, DeployLX.Licensing.v3.ValidationRecordCollection records, bool startDetailsVisible)
		: base(null)
	{
		this.InitializeComponent();
		this.m_RecordDetailsPage.DockPadding.All = 3;
		this.m_RecordDetailsPage.DockPadding.Top = 8;
		this.m_AssemblyTab.DockPadding.All = 3;
		this.m_Exception.DockPadding.Top = 10;

		this.m_Subject.Text = message;
		this.m_Records = records;
		this.m_WindowTitle = title;
		this.m_WindowSubTitle = subTitle;
		this.KeepSupportVisible = true;
		this.m_StartDetailsVisible = startDetailsVisible;

		this.SetIconImage(ImageResources.GetPicture04());
	}


	protected override void Dispose(bool disposing)
	{
		if ( disposing && this.components != null )
		{
			this.components.Dispose();
		}
		
		base.Dispose (disposing);
	}

	private void InitializeComponent()
	{
		this.m_Subject = new DeployLX.Licensing.v3.ShadowLabel();
		this.m_RecordDetails = new RecordPanel();
		this.m_RecordDetail = new System.Windows.Forms.TabControl();
		this.m_RecordDetailsPage = new System.Windows.Forms.TabPage();
		this.m_AssemblyTab = new System.Windows.Forms.TabPage();
		this.m_AssemblyVersions = new System.Windows.Forms.ListView();
		this.m_AssemblyName = new System.Windows.Forms.ColumnHeader();
		this.m_AssemblyVersion = new System.Windows.Forms.ColumnHeader();
		this.m_AssemblyCulture = new System.Windows.Forms.ColumnHeader();
		this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
		this.m_AssemblyLocation = new System.Windows.Forms.ColumnHeader();
		this.m_Exception = new System.Windows.Forms.TabPage();
		this.m_ExceptionDetails = new System.Windows.Forms.TextBox();
		this.m_AboutPanel = new DeployLX.Licensing.v3.BufferedPanel();
		this.m_Resources = new DeployLX.Licensing.v3.ShadowLabel();
		this.m_Runtime = new DeployLX.Licensing.v3.ShadowLabel();
		this.m_License = new DeployLX.Licensing.v3.ShadowLabel();
		this.ContentArea.SuspendLayout();
		this.m_RecordDetail.SuspendLayout();
		this.m_RecordDetailsPage.SuspendLayout();
		this.m_AssemblyTab.SuspendLayout();
		this.m_Exception.SuspendLayout();
		this.m_AboutPanel.SuspendLayout();
		this.SuspendLayout();
		// 
		// Sidebar
		// 
		this.Sidebar.Location = new System.Drawing.Point(0, 0);
		this.Sidebar.Size = new System.Drawing.Size(170, 421);
		// 
		// ContentArea
		// 
		this.ContentArea.Controls.Add(this.m_AboutPanel);
		this.ContentArea.Controls.Add(this.m_RecordDetail);
		this.ContentArea.Controls.Add(this.m_Subject);
		this.ContentArea.Location = new System.Drawing.Point(170, 0);
		this.ContentArea.Size = new System.Drawing.Size(514, 421);
		// 
		// m_Subject
		// 
		this.m_Subject.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right);
		this.m_Subject.BackColor = System.Drawing.Color.Transparent;
		this.m_Subject.Cursor = System.Windows.Forms.Cursors.Default;
		this.m_Subject.Location = new System.Drawing.Point(16, 16);
		this.m_Subject.Name = "m_Subject";
		this.m_Subject.Size = new System.Drawing.Size(482, 71);
		this.m_Subject.TabIndex = 11;
		this.m_Subject.Text = "Subject";
		this.m_Subject.LocalizationID = null;
		this.m_Subject.UseMediumFont = true;
		// 
		// m_RecordDetails
		// 
		this.m_RecordDetails.BackColor = System.Drawing.SystemColors.Window;
		this.m_RecordDetails.Dock = System.Windows.Forms.DockStyle.Fill;
		this.m_RecordDetails.Location = new System.Drawing.Point(0, 0);
		this.m_RecordDetails.Name = "m_RecordDetails";
		this.m_RecordDetails.Size = new System.Drawing.Size(474, 292);
		this.m_RecordDetails.TabIndex = 12;
		// 
		// m_RecordDetail
		// 
		this.m_RecordDetail.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right);
		this.m_RecordDetail.Controls.Add(this.m_RecordDetailsPage);
		this.m_RecordDetail.Controls.Add(this.m_AssemblyTab);
		this.m_RecordDetail.Controls.Add(this.m_Exception);
		this.m_RecordDetail.Location = new System.Drawing.Point(16, 87);
		this.m_RecordDetail.Name = "m_RecordDetail";
		this.m_RecordDetail.SelectedIndex = 0;
		this.m_RecordDetail.Size = new System.Drawing.Size(482, 318);
		this.m_RecordDetail.TabIndex = 14;
		this.m_RecordDetail.Visible = false;
		// 
		// m_RecordDetailsPage
		// 
		this.m_RecordDetailsPage.Controls.Add(this.m_RecordDetails);
		this.m_RecordDetailsPage.Location = new System.Drawing.Point(4, 22);
		this.m_RecordDetailsPage.Name = "m_RecordDetailsPage";
		this.m_RecordDetailsPage.Size = new System.Drawing.Size(474, 292);
		this.m_RecordDetailsPage.TabIndex = 0;
		this.m_RecordDetailsPage.Text = "Record Details";
		// 
		// m_AssemblyTab
		// 
		this.m_AssemblyTab.Controls.Add(this.m_AssemblyVersions);
		this.m_AssemblyTab.Location = new System.Drawing.Point(4, 22);
		this.m_AssemblyTab.Name = "m_AssemblyTab";
		this.m_AssemblyTab.Size = new System.Drawing.Size(474, 292);
		this.m_AssemblyTab.TabIndex = 1;
		this.m_AssemblyTab.Text = "Assembly Information";
		// 
		// m_AssemblyVersions
		// 
		this.m_AssemblyVersions.BorderStyle = System.Windows.Forms.BorderStyle.None;
		this.m_AssemblyVersions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							 this.m_AssemblyName,
																							 this.m_AssemblyVersion,
																							 this.m_AssemblyCulture,
																							 this.columnHeader5,
																							 this.m_AssemblyLocation});
		this.m_AssemblyVersions.Dock = System.Windows.Forms.DockStyle.Fill;
		this.m_AssemblyVersions.FullRowSelect = true;
		this.m_AssemblyVersions.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
		this.m_AssemblyVersions.Location = new System.Drawing.Point(0, 0);
		this.m_AssemblyVersions.Name = "m_AssemblyVersions";
		this.m_AssemblyVersions.Size = new System.Drawing.Size(474, 292);
		this.m_AssemblyVersions.TabIndex = 0;
		this.m_AssemblyVersions.View = System.Windows.Forms.View.Details;
		// 
		// m_AssemblyName
		// 
		this.m_AssemblyName.Text = "Assembly";
		this.m_AssemblyName.Width = 200;
		// 
		// m_AssemblyVersion
		// 
		this.m_AssemblyVersion.Text = "Version";
		this.m_AssemblyVersion.Width = 90;
		// 
		// m_AssemblyCulture
		// 
		this.m_AssemblyCulture.Text = "Culture Name";
		this.m_AssemblyCulture.Width = 110;
		// 
		// columnHeader5
		// 
		this.columnHeader5.Text = "Key";
		this.columnHeader5.Width = 37;
		// 
		// m_AssemblyLocation
		// 
		this.m_AssemblyLocation.Text = "Location";
		this.m_AssemblyLocation.Width = 300;
		// 
		// m_Exception
		// 
		this.m_Exception.Controls.Add(this.m_ExceptionDetails);
		this.m_Exception.Location = new System.Drawing.Point(4, 22);
		this.m_Exception.Name = "m_Exception";
		this.m_Exception.Size = new System.Drawing.Size(474, 292);
		this.m_Exception.TabIndex = 2;
		this.m_Exception.Text = "Exception Information";
		// 
		// m_ExceptionDetails
		// 
		this.m_ExceptionDetails.BackColor = System.Drawing.SystemColors.Window;
		this.m_ExceptionDetails.BorderStyle = System.Windows.Forms.BorderStyle.None;
		this.m_ExceptionDetails.Dock = System.Windows.Forms.DockStyle.Fill;
		this.m_ExceptionDetails.Location = new System.Drawing.Point(0, 0);
		this.m_ExceptionDetails.Multiline = true;
		this.m_ExceptionDetails.Name = "m_ExceptionDetails";
		this.m_ExceptionDetails.ReadOnly = true;
		this.m_ExceptionDetails.ScrollBars = System.Windows.Forms.ScrollBars.Both;
		this.m_ExceptionDetails.Size = new System.Drawing.Size(474, 292);
		this.m_ExceptionDetails.TabIndex = 0;
		// 
		// m_AboutPanel
		// 
		this.m_AboutPanel.BackColor = System.Drawing.Color.Transparent;
		this.m_AboutPanel.Controls.Add(this.m_Resources);
		this.m_AboutPanel.Controls.Add(this.m_Runtime);
		this.m_AboutPanel.Controls.Add(this.m_License);
		this.m_AboutPanel.Location = new System.Drawing.Point(65, 124);
		this.m_AboutPanel.Name = "m_AboutPanel";
		this.m_AboutPanel.SetOffsetBackgroundImage(true);
		this.m_AboutPanel.Size = new System.Drawing.Size(379, 86);
		this.m_AboutPanel.TabIndex = 17;
		// 
		// m_Resources
		// 
		this.m_Resources.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right);
		this.m_Resources.BackColor = System.Drawing.Color.Transparent;
		this.m_Resources.Cursor = System.Windows.Forms.Cursors.Hand;
		this.m_Resources.Location = new System.Drawing.Point(15, 55);
		this.m_Resources.Name = "m_Resources";
		this.m_Resources.Size = new System.Drawing.Size(361, 26);
		this.m_Resources.TabIndex = 22;
		this.m_Resources.Text = "Mike Cutler for design assistance with this template.";
		this.m_Resources.LocalizationID = StringDecoder.Decode("ᒌ");
		this.m_Resources.UseMediumFont = true;
		this.m_Resources.Click += new System.EventHandler(this.Email);
		// 
		// m_Runtime
		// 
		this.m_Runtime.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right);
		this.m_Runtime.BackColor = System.Drawing.Color.Transparent;
		this.m_Runtime.Cursor = System.Windows.Forms.Cursors.Hand;
		this.m_Runtime.Location = new System.Drawing.Point(15, 29);
		this.m_Runtime.Name = "m_Runtime";
		this.m_Runtime.Size = new System.Drawing.Size(361, 26);
		this.m_Runtime.TabIndex = 20;
		this.m_Runtime.Text = "License Framework by DeployLX, LLC.";
		this.m_Runtime.LocalizationID = StringDecoder.Decode("ᒌ");
		this.m_Runtime.UseMediumFont = true;
		this.m_Runtime.Click += new System.EventHandler(this.CopyClient);
		// 
		// m_License
		// 
		this.m_License.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right);
		this.m_License.BackColor = System.Drawing.Color.Transparent;
		this.m_License.Cursor = System.Windows.Forms.Cursors.Default;
		this.m_License.Location = new System.Drawing.Point(0, 0);
		this.m_License.Name = "m_License";
		this.m_License.Size = new System.Drawing.Size(376, 24);
		this.m_License.TabIndex = 16;
		this.m_License.Text = "License!";
		this.m_License.LocalizationID = null;
		this.m_License.UseMediumFont = true;
		// 
		// LicenseErrorDialog
		// 
		this.SetImageKey(StringDecoder.Decode("ᒭᓎᓏᓊᓞᓕᓝᓀᓊᓛᓗᓒᓗᓐᒲᓌᓘᓗᒕᒭᓎᓏᓊᓞᓕᓝᒲᓌᓘᓗ"));
		this.Name = "LicenseErrorDialog";
		this.ContentArea.ResumeLayout(false);
		this.m_RecordDetail.ResumeLayout(false);
		this.m_RecordDetailsPage.ResumeLayout(false);
		this.m_AssemblyTab.ResumeLayout(false);
		this.m_Exception.ResumeLayout(false);
		this.m_Exception.PerformLayout();
		this.m_AboutPanel.ResumeLayout(false);
		this.ResumeLayout(false);
	}

	private void ShowDetails()
	{
		if ( this.m_DetailsLoaded == false )
		{
			// Top-level records are added with expanded set to true, and AddRecords passes false
			// for every nested level.
			this.AddRecords(this.m_Records, this.m_RecordDetails.Content, true);


			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			Array.Sort(assemblies, new AssemblyComparer());

			if ( this.GetSkinHost().Wizard.Options.SupportVisible && this.GetSkinHost().Wizard.Options.DetailsVisible )
			{
				ListViewItem item;
				AssemblyName info;
                LicenseStatus keys;
				foreach (Assembly assembly in assemblies)
				{
					item = new ListViewItem();
					// Turned off so the bold name and grey version set on single subitems take
					// effect instead of the row style.
					item.UseItemStyleForSubItems = false;

					try
					{
						info = assembly.GetName();


						item.Text = info.Name;

						// StartsWith is case-sensitive and matches prefixes only, so "System.Xml"
						// stays plain, "Systematic" also stays plain, and "Sample.Core" is bolded.
						if ( !item.Text.StartsWith("System") && !item.Text.StartsWith("mscorlib") && !item.Text.StartsWith("Microsoft") && !item.Text.StartsWith("dln-t") )
						{
							item.SubItems[0].Font = new Font(Font, FontStyle.Bold);
						}

                        keys = AssemblyNames.GetFileVersion(assembly);

						// The order of these Add calls fills the columns in header order: Version,
						// Culture Name, Key, then Location below.
						item.SubItems.Add(info.Version.ToString(), SystemColors.GrayText, Color.Empty, null);
						item.SubItems.Add(keys.ToString());
						item.SubItems.Add(keys.GetStringValue(StringDecoder.Decode("ᓏ")));


						// Dynamic assemblies built at runtime have no file location to report, so
						// they get a grey note instead.
						if ( !(assembly is System.Reflection.Emit.AssemblyBuilder) )
						{
							if ( assembly.GlobalAssemblyCache )
							{
								item.SubItems.Add("Global Assembly Cache");
							}
							else if ( string.Compare("file:///", 0, assembly.CodeBase, 0, 7, true, System.Globalization.CultureInfo.InvariantCulture) == 0 )
							{
								item.SubItems.Add(assembly.Location);
							}
							else
							{
								item.SubItems.Add(assembly.CodeBase);
							}
						}
						else
						{
							item.SubItems.Add(LocalizedText.Get("Assembly generated at runtime."), SystemColors.GrayText, Color.Empty, null);
						}
					}
					catch (Exception error)
					{
						item.Text = "Failed to read assembly: " + error.Message;
						item.ForeColor = Color.Red;
					}
					
                    this.m_AssemblyVersions.Items.Add(item);
				}

				// A width of -1 sizes a column to its longest item and -2 sizes it to its header
				// text.
				this.m_AssemblyName.Width = -1;
				this.m_AssemblyVersion.Width = -1;
				this.m_AssemblyCulture.Width = -2;
				this.m_AssemblyLocation.Width = -1;
			}
			else
			{
				// Tabs hidden by the wizard options are removed rather than left empty; this runs
				// only on the first load.
				this.m_RecordDetail.TabPages.Remove(this.m_AssemblyTab);
			}
			
            if (this.GetSkinHost().Wizard.Options.ExceptionsVisible && this.GetSkinHost().Wizard.Options.DetailsVisible)
            {
				this.m_ExceptionDetails.Text = ValueConverter.GetExceptionList();
			}
			else
			{
				this.m_RecordDetail.TabPages.Remove(this.m_Exception);
			}
			
			
			// Once details are shown, the about panel moves from the content area into the sidebar
			// and is restyled smaller, freeing the content area for the tabs.
			this.Sidebar.Controls.Add(this.m_AboutPanel);
			this.m_AboutPanel.SetBounds(0, 135, 160, 250);
			this.m_AboutPanel.SetOffsetBackgroundImage(false);
			this.m_Runtime.Font = null;
			this.m_Resources.Font = null;
			// This is a relative shift, which is one reason the m_DetailsLoaded guard must keep
			// this block from running twice.
			this.m_License.Left += 10;
			this.m_Runtime.UseMediumFont = false;
			this.m_Resources.UseMediumFont = false;
			this.m_DetailsLoaded = true;
			this.m_RecordDetail.Visible = true;
			// Null when the options hide details, because InitializePanel then never creates the
			// button.
			if ( this.m_Details != null )
			{
				this.m_Details.Visible = false;
			}
		}
	}
	
	private void AddRecords(DeployLX.Licensing.v3.ValidationRecordCollection records, TextNodeCollection provider, bool expanded)
	{
		foreach (DeployLX.Licensing.v3.ValidationRecord record in records)
		{
			TextNode content = new TextNode();

			content.Text = record.Message;
			// Only top-level records that are not Low severity are enabled; for example, a High
			// child record is still disabled because recursion passes false.
			content.Enabled = expanded && ( record.Severity != DeployLX.Licensing.v3.ErrorSeverity.Low );
			provider.Add(content);	
	
			switch (record.Severity)
			{
				case DeployLX.Licensing.v3.ErrorSeverity.High:
					content.Icon = ErrorIcon;
					break;
				case DeployLX.Licensing.v3.ErrorSeverity.Normal:
					content.Icon = WarningIcon;
					break;
				case DeployLX.Licensing.v3.ErrorSeverity.NotSet:
				case DeployLX.Licensing.v3.ErrorSeverity.Low:
					content.Icon = InfoIcon;
					break;
			}
							
			// Recurses into nested records, placing them under this node, so the tree depth
			// follows the record nesting.
			this.AddRecords(record.Records, content.Children, false);
		}
	}

	protected internal override void InitializePanel()
	{
		// One button serves as both Accept and Cancel, so Enter and Escape both close the panel
		// through Cancel, which reports Success.
		Button next = this.CreateDefaultButton("C&lose");
		next.Click += new EventHandler(this.Cancel);
		next.Focus();
		this.SkinHost.AcceptButton = next;
		this.SkinHost.CancelButton = next;

		if ( this.GetSkinHost().Wizard.Options.DetailsVisible )
		{
			this.m_Details = this.CreateDefaultButton("Show Details >>");
			this.m_Details.Click += new EventHandler(this.ShowDetails);
		}
		else
		{
			this.m_AboutPanel.Visible = false;
		}

		// Called after m_Details is created so that ShowDetails can hide that button.
		if ( this.m_StartDetailsVisible )
		{
			this.ShowDetails();
		}
		
		if ( this.m_WindowTitle != null )
		{
			this.ShowText(this.m_WindowTitle, this.m_WindowSubTitle);
		}

		this.m_Runtime.Image = ImageResources.GetPicture05();
		this.m_Resources.Image = ImageResources.GetPicture05();
		this.m_License.Image = ImageResources.GetPicture08();

		// The label wired to Email is hidden when there is no browser path, since Email hands that
		// path to MailHelper.
		if ( this.GetSkinHost().Wizard.Options.BrowserPath == null )
		{
			this.m_Resources.Visible = false;
		}
	}

	private void Cancel(object sender, EventArgs args)
	{
		this.RunCommand(PanelCommand.Success);
	}

	private void ShowDetails(object sender, EventArgs args)
	{
		this.ShowDetails();
	}
	
	private void CopyClient(object sender, EventArgs args)
	{
		// Builds text from the message, the records and the wizard; clipboard failures are shown
		// through ErrorReporter instead of escaping the click handler.
		string details = ValueConverter.ConvertToText(this.m_Subject.Text, this.m_Records, this.GetSkinHost().Wizard);

		try
		{
			BrowserLauncher.SetClipboardData(DataFormats.Text, details);
			this.ShowMessage("Validation Record Copied", "License error record has been added to the clipboard.", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
		catch (Exception error)
		{
			ErrorReporter.ShowError(error);
		}
	}

	private void Email(object sender, EventArgs args)
	{
		string email = ValueConverter.ConvertToText(this.m_Subject.Text, this.m_Records, this.GetSkinHost().Wizard);

		try
		{
			// A false result shows a warning box, while exceptions go to ErrorReporter.
			if ( !MailHelper.Email(this.GetSkinHost().Wizard.Options.BrowserPath, null, LocalizedText.Get("License Error Record"), email, null, null) )
			{
				this.ShowMessage("Error Starting Mail Client", null, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}
		catch (Exception error)
		{
			ErrorReporter.ShowError(error);
		}
	}
}
