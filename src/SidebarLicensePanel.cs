/*
 * Splits the panel into a 170-pixel left sidebar, which holds an icon or banner picture and a
 * one-pixel divider, and a content area that fills the rest. Images set before the window handle
 * exists are held in fields and moved into the picture boxes in OnHandleCreated. UpdateFromTheme
 * recolors the sidebar and divider from the theme and chooses a background image. When no picture
 * was supplied by a caller, it also loads one from the comma-separated keys in idImageKey. The
 * banner takes precedence, so the icon is shown only while the banner is hidden.
 */
using System.Windows.Forms;
using System.Drawing;
using DeployLX.Licensing.v3;
using System;

internal abstract class SidebarLicensePanel : LicensePanelBase
{
	protected DeployLX.Licensing.v3.GradientPanel Sidebar;
	protected DeployLX.Licensing.v3.BufferedPanel ContentArea;

	private System.Windows.Forms.PictureBox picStatic;
	private DeployLX.Licensing.v3.BufferedPictureBox picAnimated;
	private GradientPanel gradientPanel2;
	private Image imgStatic;
	private Image imgAnimated;
	private string idImageKey;
	/// <summary>
	/// True once UpdateFromTheme has placed a theme picture. Each Set*Image call clears it, so a
	/// caller's picture is kept, while a theme picture is reloaded on the next theme change.
	/// </summary>
	private bool imageLoaded;

	protected SidebarLicensePanel(Limit limit) : base(limit)
	{
		this.idImageKey = StringDecoder.Decode("ᒭᓎᓏᓊᓞᓕᓝᒲᓌᓘᓗ");

		// Overrides the base padding of 8; the layout comes entirely from the docking of Sidebar
		// and ContentArea.
		this.DockPadding.All = 0;
		this.InitializeComponent();
		this.Sidebar.BackgroundImageLayout = ImageLayout.None;
		this.ContentArea.BackgroundImageLayout = ImageLayout.None;
		this.Sidebar.EnableBuffering(true);
		this.Sidebar.Paint += new PaintEventHandler(this.Sidebar_Paint);
	}

	private void Sidebar_Paint(object sender, PaintEventArgs e)
	{
		if(this.DesignMode)
			e.Graphics.FillRectangle(System.Drawing.Brushes.Black, new Rectangle(0, this.Height - 21, 170, 21));
	}

	#region Initialize Component
	private void InitializeComponent()
	{
		this.Sidebar = new GradientPanel();
		this.picAnimated = new BufferedPictureBox();
		this.picStatic = new System.Windows.Forms.PictureBox();
		this.gradientPanel2 = new GradientPanel();
		this.ContentArea = new SidebarLicensePanel.ContentHostPanel();
		this.Sidebar.SuspendLayout();
		this.SuspendLayout();
		// 
		// Sidebar
		//
		this.Sidebar.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(91)), ((System.Byte)(151)), ((System.Byte)(226)));
		this.Sidebar.Controls.Add(this.picAnimated);
		this.Sidebar.Controls.Add(this.picStatic);
		this.Sidebar.Controls.Add(this.gradientPanel2);
		this.Sidebar.Dock = System.Windows.Forms.DockStyle.Left;
		this.Sidebar.GradientEnd = new System.Drawing.Point(0, 30);
		this.Sidebar.GradientScale = new System.Drawing.Point(200, 75);
		this.Sidebar.GradientStyle = DeployLX.Licensing.v3.GradientStyle.RepeatingRhombus;
		this.Sidebar.OverlayImage = null;
		this.Sidebar.GradientStart = new System.Drawing.Point(15, 45);
		this.Sidebar.Location = new System.Drawing.Point(8, 8);
		this.Sidebar.Name = StringDecoder.Decode("ᒼᓒᓍᓎᒹᓊᓗᓎᓕ");
		this.Sidebar.Size = new System.Drawing.Size(170, 405);
		this.Sidebar.TabIndex = 1;
		// 
		// picAnimated
		// 
		this.picAnimated.BackColor = System.Drawing.Color.Transparent;
		this.picAnimated.Location = new System.Drawing.Point(20, 20);
		this.picAnimated.Name = StringDecoder.Decode("ᓈᓕᓘᓐᓘ");
		this.picAnimated.SetOffsetBackgroundImage(false);
		this.picAnimated.Size = new System.Drawing.Size(130, 115);
		this.picAnimated.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
		this.picAnimated.TabIndex = 3;
		this.picAnimated.TabStop = false;
		this.picAnimated.Visible = false;
		// 
		// picStatic
		// 
		this.picStatic.BackColor = System.Drawing.Color.Transparent;
		this.picStatic.Location = new System.Drawing.Point(92, 30);
		this.picStatic.Name = StringDecoder.Decode("ᓈᓒᓌᓘᓗ");
		this.picStatic.Size = new System.Drawing.Size(48, 48);
		this.picStatic.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
		this.picStatic.TabIndex = 1;
		this.picStatic.TabStop = false;
		this.picStatic.Visible = false;
		// 
		// gradientPanel2
		//
		this.gradientPanel2.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(233)), ((System.Byte)(253)), ((System.Byte)(255)));
		this.gradientPanel2.Dock = System.Windows.Forms.DockStyle.Right;
		this.gradientPanel2.GradientAngle = 90F;
		this.gradientPanel2.GradientEnd = new System.Drawing.Point(0, 25);
		this.gradientPanel2.GradientScale = new System.Drawing.Point(100, 75);
		this.gradientPanel2.GradientStyle = DeployLX.Licensing.v3.GradientStyle.Linear;
		this.gradientPanel2.OverlayImage = null;
		this.gradientPanel2.GradientStart = new System.Drawing.Point(0, 0);
		this.gradientPanel2.Location = new System.Drawing.Point(169, 0);
		this.gradientPanel2.Name = StringDecoder.Decode("ᓈᓜᓒᓍᓎᒼᓙᓕᓒᓝᓝᓎᓛ");
		this.gradientPanel2.Size = new System.Drawing.Size(1, 405);
		this.gradientPanel2.TabIndex = 0;
		// 
		// ContentArea
		//
		this.ContentArea.Dock = System.Windows.Forms.DockStyle.Fill;
		this.ContentArea.Location = new System.Drawing.Point(178, 8);
		this.ContentArea.Name = StringDecoder.Decode("ᒫᓘᓍᓢᒹᓊᓗᓎᓕ");
		this.ContentArea.Size = new System.Drawing.Size(498, 405);
		this.ContentArea.TabIndex = 0;
		// 
		// SidebarLicensePanel
		//
		this.Controls.Add(this.ContentArea);
		this.Controls.Add(this.Sidebar);
		this.Name = StringDecoder.Decode("ᒼᓙᓕᓒᓝᒹᓊᓗᓎᓕ");
		this.Size = new System.Drawing.Size(684, 421);
		this.Sidebar.ResumeLayout(false);
		this.ResumeLayout(false);
	}
	#endregion

	/// <summary>
	/// Gets the small icon image shown in the side strip.
	/// </summary>
	public Image GetIconImage()
	{
		// Before the handle exists, the value waiting in the field is returned instead of the
		// picture box's.
		if(!this.IsHandleCreated)
			return imgStatic;

		return picStatic.Image;
	}

	/// <summary>
	/// Sets the small icon image shown in the side strip.
	/// </summary>
	public void SetIconImage(Image value)
	{
		if(this.IsHandleCreated)
		{
			this.picStatic.Image = value;

			// A non-null icon hides and clears the banner, while a null icon leaves the banner as
			// it is.
			if(value != null)
			{
				this.picAnimated.Visible = false;
				this.picAnimated.Image = null;
			}

			this.picStatic.Visible = (this.picAnimated.Visible == false && this.picStatic.Image != null);
		}
		else
		{
			this.imgStatic = value;
		}

		// Resetting the flag marks the picture as supplied by the caller, so UpdateFromTheme will
		// not replace it.
		this.imageLoaded = false;
	}

	/// <summary>
	/// Gets the large banner image shown in the side strip.
	/// </summary>
	public Image GetBannerImage()
	{
		if(!this.IsHandleCreated)
			return imgAnimated;

		return picAnimated.Image;
	}

	/// <summary>
	/// Sets the large banner image shown in the side strip.
	/// </summary>
	public void SetBannerImage(Image value)
	{
		if(this.IsHandleCreated)
		{
			this.picAnimated.Image = value;
			this.picAnimated.Visible = (value != null);
	
			this.picStatic.Visible = (this.picAnimated.Visible == false && this.picStatic.Image != null);
		}
		else
		{
			this.imgAnimated = value;
		}

		this.imageLoaded = false;
	}

	/// <summary>
	/// The comma separated image keys to use when loading the image from the theme
	/// </summary>
	public string GetImageKey()
	{
		return this.idImageKey;
	}

	public void SetImageKey(string value)
	{
		this.idImageKey = value;
	}

	protected override void OnHandleCreated(EventArgs e)
	{
		base.OnHandleCreated(e);
		// The held images are copied only when they differ from what the boxes already show.
		if(this.imgStatic != this.picStatic.Image)
		{
			this.picStatic.Image = this.imgStatic;
			this.picStatic.Visible = (this.imgStatic != null);
		}

		if(this.imgAnimated != this.picAnimated.Image)
		{
			this.picAnimated.Image = this.imgAnimated;
			this.picAnimated.Visible = (this.imgAnimated != null);
		}

		// The banner wins: the icon is visible only if the banner is hidden and a held icon
		// exists.
		this.picStatic.Visible = (this.picAnimated.Visible == false && this.imgStatic != null);
	}

	protected internal override void UpdateFromTheme()
	{
		base.UpdateFromTheme();

		this.Sidebar.BackColor = SkinHost.Theme.GetColors().FindColor(StringDecoder.Decode("ᒼᓒᓍᓎᒹᓊᓗᓎᓕ"), new string[] { StringDecoder.Decode("ᒹᓊᓗᓎᓕ"), StringDecoder.Decode("ᒫᓊᓜᓎ") });
		this.Sidebar.BackColor2 = SkinHost.Theme.GetColors().FindColor(StringDecoder.Decode("ᒼᓒᓍᓎᒯᓊᓍᓎ"), new string[] { StringDecoder.Decode("ᒫᓊᓜᓎᒱᓒᓐᓑᒱᓒᓐᓑ") });
		this.gradientPanel2.BackColor2 = SkinHost.Theme.GetColors().FindColor(StringDecoder.Decode("ᒼᓒᓍᓎᒼᓙᓕᓒᓝᓝᓎᓛ"), new string[] { StringDecoder.Decode("ᒫᓊᓜᓎᒱᓒᓐᓑᓕᓒᓐᓑᓝ") });
		this.gradientPanel2.BackColor = SkinHost.Theme.GetColors().FindColor(StringDecoder.Decode("ᒼᓒᓍᓎᒼᓙᓕᓒᓝᓝᓎᓛᒯᓊᓍᓎ"), new string[] { StringDecoder.Decode("ᒼᓒᓍᓎᒹᓊᓗᓎᓕ"), StringDecoder.Decode("ᒹᓊᓗᓎᓕ"), StringDecoder.Decode("ᒫᓊᓜᓎ") });

		// A themed side image hides the one-pixel divider and becomes the sidebar background;
		// without it the divider is shown.
		Bitmap sideImage = SkinHost.Theme.GetImages().GetImage(StringDecoder.Decode("ᒼᓒᓍᓎ"));
		if(sideImage == null)
		{
			this.gradientPanel2.Visible = true;
			this.Sidebar.BackgroundImage = null;
		}
		else
		{
			this.gradientPanel2.Visible = false;
			this.Sidebar.BackgroundImage = sideImage;
		}

		this.Sidebar.OverlayImage = SkinHost.Theme.GetImages().GetImage(StringDecoder.Decode("ᒼᓒᓍᓎᒫᓛᓊᓗᓍ"));

		// The theme picture is loaded either when a previous theme load placed it or when no
		// picture exists anywhere, held or displayed.
		if(this.imageLoaded || (this.picAnimated.Image == null && this.picStatic.Image == null && this.imgAnimated == null && this.imgStatic == null))
		{
			if(this.idImageKey != null)
			{
				string[] keys = this.idImageKey.Split(',');
				Image image = SkinHost.Theme.GetImages().FindImage(keys[0], keys);
				if(image != null)
				{
					// Anything over 48 pixels in either dimension is a banner, so 130x115 becomes
					// a banner and 48x48 becomes an icon.
					if(image.Width > 48 || image.Height > 48)
						this.SetBannerImage(image);
					else
						this.SetIconImage(image);
				}
				else
				{
					// Each key maps to a built-in picture, and the loop stops at the first key
					// whose picture turns out non-null.
					foreach(string key in keys)
					{
						if(key == StringDecoder.Decode("ᒭᓎᓏᓊᓞᓕᓝᒲᓗᓏᓘᒲᓌᓘᓗ"))
							this.SetIconImage(ImageResources.GetPicture02());
						else if(key == StringDecoder.Decode("ᒭᓎᓏᓊᓞᓕᓝᓀᓊᓛᓗᓒᓗᓐᒲᓌᓘᓗ"))
							this.SetIconImage(ImageResources.GetPicture04());
						else
							this.SetIconImage(ImageResources.GetPicture03());

						if(this.GetIconImage() != null)
							break;
					}
				}
			}
			else
			{
				this.SetIconImage(ImageResources.GetPicture03());
			}

			// Set last, because the Set*Image calls above clear it.
			this.imageLoaded = true;
		}
	}

	/// <summary>
	/// Paints the parent panel's background, shifted by this area's offset, so the content area
	/// continues the parent's drawing without a seam. For example, with Left 178 the graphics are
	/// moved by -178 before PaintPanel runs, and the saved state is then restored.
	/// </summary>
	private sealed class ContentHostPanel : DeployLX.Licensing.v3.BufferedPanel
	{
		protected override void OnPaint(PaintEventArgs e)
		{
			LicensePanelBase base2 = this.Parent as LicensePanelBase;
			if (base2 != null)
			{
				System.Drawing.Drawing2D.GraphicsState gstate = e.Graphics.Save();
				e.Graphics.TranslateTransform((float)-this.Left, (float)-this.Top);
				base2.PaintPanel(e);
				e.Graphics.Restore(gstate);
			}
			else
			{
				base.OnPaint(e);
			}
		}
	}
}
