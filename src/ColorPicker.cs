/*
 * A small color editor in which four sliders, each paired with a numeric box, set the alpha, red,
 * green and blue channels. A swatch previews the mix, and the OK button or the Enter key raises
 * ColorSelected with the current color. Moving a slider writes its box, and editing a box moves
 * its slider and refreshes the swatch, so the sliders hold the value SelectedColor reads. The
 * numbered names do not follow channel order: 1 is alpha, 4 red, 2 green and 3 blue.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using EvneRen.Controls;

/// <summary>
/// Keeps this control out of the designer toolbox.
/// </summary>
[ToolboxItem(false)]
internal class ColorPicker : System.Windows.Forms.UserControl
{
    // the height of each trackbar
    public int                      trackBarHeight      = 20; //px
	
	private System.Windows.Forms.Label				label1;
	private System.Windows.Forms.TrackBar			trackBar1;
	private ChannelTextBox				intTextBox1;
	private System.Windows.Forms.Label				label4;
	private System.Windows.Forms.TrackBar			trackBar4;
	private ChannelTextBox				intTextBox4;
	private System.Windows.Forms.Label				label2;
	private System.Windows.Forms.TrackBar			trackBar2;
	private ChannelTextBox				intTextBox3;
	private System.Windows.Forms.Label				label3;
	private System.Windows.Forms.TrackBar			trackBar3;
	private ChannelTextBox				intTextBox2;
	private System.Windows.Forms.Button				OkButton;
    ColorSwatch                     View;

	/// <summary>
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.Container			components;
    /// <summary>
    /// Set on the first Dispose, so a second call returns before touching components or the base
    /// again.
    /// </summary>
    bool                            disposed;

	public ColorPicker()
	{
		InitializeComponent();

		// init to opaque white
		this.SelectedColor = Color.FromArgb(255, 255, 255, 255);
	}

	public System.Drawing.Color SelectedColor
	{
		// FromArgb takes A, R, G, B in that order, hence sliders 1, 4, 2, 3.
		get { return Color.FromArgb(trackBar1.Value, trackBar4.Value, trackBar2.Value, trackBar3.Value); }
		// The setter writes only the boxes; the sliders and swatch are moved by each box's
		// TextChanged handler, which parses that box's text.
		set
		{
			intTextBox1.Int = value.A;
			intTextBox4.Int = value.R;
			intTextBox2.Int = value.G;
			intTextBox3.Int = value.B;
		}
	}

    /// Clean up any resources being used.
    protected override void Dispose(bool disposing)
    {
        if ( disposed )
        {
            return;
        }
        if (disposing)
        {
            if (components != null) 
            {
                components.Dispose();
            }
        }
        disposed = true;

        base.Dispose(disposing);
    }

    /// Recalc our height
    protected override void OnSizeChanged(System.EventArgs e)
    {
        base.OnSizeChanged (e);
        RecalcHeight();
    }

    /// We need to do a height recalc our height after our layout is setup
    protected override void OnLayout(LayoutEventArgs levent)
    {
        RecalcHeight();
        base.OnLayout (levent);
    }

    /// If the user hits enter, the simulate clicking on the Pick Color button
    protected override bool ProcessDialogKey(Keys keyData)
    {
        if ( keyData == Keys.Enter )
        {
            OnSelectColor();
            // Returning true consumes Enter, so the base dialog-key handling does not also act on
            // it.
            return true;
        }
        return base.ProcessDialogKey (keyData);
    }

    // resize our trackbars properly
    // we keep 20px tall trackbars
    void RecalcHeight()
    {
        trackBar1.Height = 
        trackBar2.Height = 
        trackBar3.Height = 
        trackBar4.Height = trackBarHeight;
    }

    // this sets our control up
	private void InitializeComponent()
	{
        System.Resources.ResourceManager	resources = new System.Resources.ResourceManager(typeof(ColorPicker));

		this.label1 = new System.Windows.Forms.Label();
		this.intTextBox1 = new ChannelTextBox();
		this.trackBar1 = new System.Windows.Forms.TrackBar();
		this.OkButton = new System.Windows.Forms.Button();
		this.intTextBox3 = new ChannelTextBox();
		this.intTextBox2 = new ChannelTextBox();
		this.intTextBox4 = new ChannelTextBox();
		this.label3 = new System.Windows.Forms.Label();
		this.label2 = new System.Windows.Forms.Label();
		this.label4 = new System.Windows.Forms.Label();
		this.trackBar4 = new System.Windows.Forms.TrackBar();
		this.trackBar3 = new System.Windows.Forms.TrackBar();
		this.trackBar2 = new System.Windows.Forms.TrackBar();
		this.View = new ColorSwatch();
		((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.trackBar4)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.trackBar3)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.trackBar2)).BeginInit();
		this.SuspendLayout();
		// 
		// label1
		// 
		this.label1.Location = new System.Drawing.Point(8, 64);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(16, 20);
		this.label1.TabIndex = 0;
		this.label1.Text = "A:";
		this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// intTextBox1
		// 
		this.intTextBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
		this.intTextBox1.Location = new System.Drawing.Point(156, 64);
		this.intTextBox1.MaxLength = 3;
		this.intTextBox1.Name = "intTextBox1";
		this.intTextBox1.Size = new System.Drawing.Size(28, 20);
		this.intTextBox1.TabIndex = 2;
		this.intTextBox1.TextChanged += new System.EventHandler(this.intTextBox1_TextChanged);
		// 
		// trackBar1
		// 
		this.trackBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
		this.trackBar1.AutoSize = false;
		this.trackBar1.LargeChange = 0x10;
		this.trackBar1.Location = new System.Drawing.Point(28, 64);
		this.trackBar1.Maximum = 255;
		this.trackBar1.Name = "trackBar1";
		this.trackBar1.Size = new System.Drawing.Size(124, 20);
		this.trackBar1.TabIndex = 1;
		this.trackBar1.TickFrequency = 32;
		this.trackBar1.Value = 255;
		this.trackBar1.Scroll += new System.EventHandler(this.trackBar1_Scroll);
		// 
		// okButton
		// 
		this.OkButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
		this.OkButton.Location = new System.Drawing.Point(59, 173);
		this.OkButton.Name = "okButton";
		this.OkButton.TabIndex = 12;
		this.OkButton.Text = "OK";
		this.OkButton.Click += new System.EventHandler(this.okButton_Click);
		// 
		// intTextBox3
		// 
		this.intTextBox3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
		this.intTextBox3.Location = new System.Drawing.Point(156, 136);
		this.intTextBox3.MaxLength = 3;
		this.intTextBox3.Name = "intTextBox3";
		this.intTextBox3.Size = new System.Drawing.Size(28, 20);
		this.intTextBox3.TabIndex = 11;
		this.intTextBox3.TextChanged += new System.EventHandler(this.intTextBox3_TextChanged);
		// 
		// intTextBox2
		// 
		this.intTextBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
		this.intTextBox2.Location = new System.Drawing.Point(156, 112);
		this.intTextBox2.MaxLength = 3;
		this.intTextBox2.Name = "intTextBox2";
		this.intTextBox2.Size = new System.Drawing.Size(28, 20);
		this.intTextBox2.TabIndex = 8;
		this.intTextBox2.TextChanged += new System.EventHandler(this.intTextBox2_TextChanged);
		// 
		// intTextBox4
		// 
		this.intTextBox4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
		this.intTextBox4.Location = new System.Drawing.Point(156, 88);
		this.intTextBox4.MaxLength = 3;
		this.intTextBox4.Name = "intTextBox4";
		this.intTextBox4.Size = new System.Drawing.Size(28, 20);
		this.intTextBox4.TabIndex = 5;
		this.intTextBox4.TextChanged += new System.EventHandler(this.intTextBox4_TextChanged);
		// 
		// label3
		// 
		this.label3.Location = new System.Drawing.Point(8, 136);
		this.label3.Name = "label3";
		this.label3.Size = new System.Drawing.Size(16, 20);
		this.label3.TabIndex = 9;
		this.label3.Text = "B:";
		this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// label2
		// 
		this.label2.Location = new System.Drawing.Point(8, 112);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(16, 20);
		this.label2.TabIndex = 6;
		this.label2.Text = "G:";
		this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// label4
		// 
		this.label4.Location = new System.Drawing.Point(8, 88);
		this.label4.Name = "label4";
		this.label4.Size = new System.Drawing.Size(16, 20);
		this.label4.TabIndex = 3;
		this.label4.Text = "R:";
		this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// trackBar3
		// 
		this.trackBar3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
		this.trackBar3.AutoSize = false;
		this.trackBar3.LargeChange = 0x10;
		this.trackBar3.Location = new System.Drawing.Point(28, 136);
		this.trackBar3.Maximum = 255;
		this.trackBar3.Name = "trackBar3";
		this.trackBar3.Size = new System.Drawing.Size(124, 20);
		this.trackBar3.TabIndex = 10;
		this.trackBar3.TickFrequency = 32;
		this.trackBar3.Value = 255;
		this.trackBar3.Scroll += new System.EventHandler(this.trackBar2_Scroll);
		// 
		// trackBar2
		// 
		this.trackBar2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
		this.trackBar2.AutoSize = false;
		this.trackBar2.LargeChange = 0x10;
		this.trackBar2.Location = new System.Drawing.Point(28, 112);
		this.trackBar2.Maximum = 255;
		this.trackBar2.Name = "trackBar2";
		this.trackBar2.Size = new System.Drawing.Size(124, 20);
		this.trackBar2.TabIndex = 7;
		this.trackBar2.TickFrequency = 32;
		this.trackBar2.Value = 255;
		this.trackBar2.Scroll += new System.EventHandler(this.trackBar3_Scroll);
		// 
		// trackBar4
		// 
		this.trackBar4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
		this.trackBar4.AutoSize = false;
		this.trackBar4.LargeChange = 0x10;
		this.trackBar4.Location = new System.Drawing.Point(28, 88);
		this.trackBar4.Maximum = 255;
		this.trackBar4.Name = "trackBar4";
		this.trackBar4.Size = new System.Drawing.Size(124, 20);
		this.trackBar4.TabIndex = 4;
		this.trackBar4.TickFrequency = 32;
		this.trackBar4.Value = 255;
		this.trackBar4.Scroll += new System.EventHandler(this.trackBar4_Scroll);
		// 
		// View
		// 
		this.View.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
		this.View.BackColor = System.Drawing.SystemColors.Window;
		this.View.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("View.BackgroundImage")));
		this.View.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		this.View.Location = new System.Drawing.Point(72, 10);
		this.View.Name = "View";
		this.View.SwatchColor = System.Drawing.Color.White;
		this.View.Size = new System.Drawing.Size(48, 48);
		this.View.TabIndex = 25;
		this.View.TabStop = false;
		// 
		// ColorPicker
		// 
		this.Controls.Add(this.label1);
		this.Controls.Add(this.intTextBox1);
		this.Controls.Add(this.trackBar1);
		this.Controls.Add(this.OkButton);
		this.Controls.Add(this.intTextBox3);
		this.Controls.Add(this.intTextBox2);
		this.Controls.Add(this.intTextBox4);
		this.Controls.Add(this.label3);
		this.Controls.Add(this.label2);
		this.Controls.Add(this.label4);
		this.Controls.Add(this.trackBar4);
		this.Controls.Add(this.trackBar3);
		this.Controls.Add(this.trackBar2);
		this.Controls.Add(this.View);
		this.Name = "ColorPicker";
		this.Size = new System.Drawing.Size(192, 200);
		((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.trackBar4)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.trackBar3)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.trackBar2)).EndInit();
		this.ResumeLayout(false);
	}

	private void trackBar1_Scroll(object sender, System.EventArgs e)
	{
		intTextBox1.Int = trackBar1.Value;
	}

	private void trackBar2_Scroll(object sender, System.EventArgs e)
	{
		// trackBar3 is the blue slider and intTextBox3 its box, despite this handler's name.
		intTextBox3.Int = trackBar3.Value;
	}

	private void trackBar3_Scroll(object sender, System.EventArgs e)
	{
		// trackBar2 is the green slider and intTextBox2 its box, despite this handler's name.
		intTextBox2.Int = trackBar2.Value;
	}

	private void trackBar4_Scroll(object sender, System.EventArgs e)
	{
		intTextBox4.Int = trackBar4.Value;
	}

	private void intTextBox1_TextChanged(object sender, System.EventArgs e)
	{
		SetSliderFromBox(trackBar1, intTextBox1);
	}

	private void intTextBox4_TextChanged(object sender, System.EventArgs e)
	{
		SetSliderFromBox(trackBar4, intTextBox4);
	}

	private void intTextBox2_TextChanged(object sender, System.EventArgs e)
	{
		SetSliderFromBox(trackBar2, intTextBox2);
	}

	private void intTextBox3_TextChanged(object sender, System.EventArgs e)
	{
		SetSliderFromBox(trackBar3, intTextBox3);
	}

	/// <summary>
	/// Moves the slider to the number in its box. Text that is not a number in the slider's range,
	/// such as an emptied box or 999, leaves the slider as it is.
	/// </summary>
	private void SetSliderFromBox(TrackBar trackBar, ChannelTextBox textBox)
	{
		int value;
		if (!Int32.TryParse(textBox.IntText, out value) || value < trackBar.Minimum || value > trackBar.Maximum)
			return;
		trackBar.Value = value;
		// Only an accepted value refreshes the swatch; typing 128 in the green box, for example,
		// sets trackBar2 to 128 and repaints with that green.
		UpdateView();
	}

	// update our display rect on the view
	private void UpdateView()
	{
		View.SwatchColor = SelectedColor;
	}

	private void okButton_Click(object sender, System.EventArgs e)
	{
		OnSelectColor();
	}

	protected virtual void OnSelectColor()
	{
		// With no subscribers, OK and Enter do nothing.
		if ( colorSelected != null )
		{
			colorSelected (this, new ColorSelectedEventArgs(SelectedColor));
		}
	}

	ColorSelectedHandler			colorSelected;

	/// Allow users to receive selection changes
	public event ColorSelectedHandler		ColorSelected
	{
		// Synchronized locks on the instance, so handlers added or removed from several threads do
		// not lose each other's updates.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		add { colorSelected += value; }
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		remove { colorSelected -= value; }
	}
}
