/*
 * Supplies a drop-down color chooser for a property editor and a type converter for BackplaneStyle
 * values. ColorEditorControl shows three tabs: a custom picker, a named-color list and a
 * system-color list. Whichever panel raises ColorSelected stores the color, closes the editor
 * service's drop-down and forwards the event to handlers added through AddColorSelected.
 * SelectColor puts an existing value on its matching tab before the drop-down is shown.
 * BackplaneStyleConverter lets designers write a BackplaneStyle as a constructor call and shows it
 * as an expandable entry with empty text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using EvneRen.Controls;

[ToolboxItem(false)]
internal class ColorEditorControl : UserControl
{
	IWindowsFormsEditorService editorService;
	Color selectedColor;
	bool disposed;
	TabControl colorTabControl;
	TabPage customTab;
	TabPage webTab;
	TabPage systemTab;
	ColorPicker customPanel;
	PaletteListBox webPanel;
	PointCollectionEditor systemPanel;
	System.ComponentModel.Container components = null;
	ColorSelectedHandler colorSelectedHandler;
	public ColorEditorControl(IWindowsFormsEditorService editorService)
	{
		InitializeComponent();
		this.editorService = editorService;
		customPanel.ColorSelected += new ColorSelectedHandler(OnColorSelected);
		webPanel.ColorSelected += new ColorSelectedHandler(OnColorSelected);
		systemPanel.ColorSelected += new ColorSelectedHandler(OnColorSelected);
	}

	/// <summary>
	/// Clears both list selections first so neither list keeps a highlight from an earlier value,
	/// and always loads the custom picker. IsSystemColor is tested before IsNamedColor because
	/// system colors also count as named.
	/// </summary>
	public void SelectColor(Color colorValue)
	{
		systemPanel.SelectedIndex = webPanel.SelectedIndex = -1;
		customPanel.SelectedColor = colorValue;
		if (colorValue.IsSystemColor)
		{
			colorTabControl.SelectedTab = systemTab;
			systemPanel.SelectedItem = colorValue;
		}
		else if (colorValue.IsNamedColor)
		{
			colorTabControl.SelectedTab = webTab;
			webPanel.SelectedItem = colorValue;
		}
		else
			colorTabControl.SelectedTab = customTab;
	}

	/// <summary>
	/// Stays Color.Empty until a panel raises ColorSelected; SelectColor does not change it.
	/// </summary>
	public Color GetSelectedColor()
	{
		return this.selectedColor;
	}

	public ColorItem GetSelectedNamedColor()
	{
		return webPanel.Palette;
	}

	public void SetSelectedNamedColor(ColorItem palette)
	{
		webPanel.Palette = palette;
	}

	protected override void Dispose( bool disposing )
	{
		if (this.disposed)
			return;

		if(disposing)
		{
			customPanel.ColorSelected -= new ColorSelectedHandler(OnColorSelected);
			webPanel.ColorSelected -= new ColorSelectedHandler(OnColorSelected);
			systemPanel.ColorSelected -= new ColorSelectedHandler(OnColorSelected);

			if (components != null)
			{
				components.Dispose();
			}
		}
		disposed = true;
		base.Dispose( disposing );
	}

	protected virtual void OnColorSelected(object sender, ColorSelectedEventArgs e)
	{
		this.selectedColor = e.ColorValue;
		editorService.CloseDropDown();
		if (colorSelectedHandler != null)
		{
			colorSelectedHandler(sender, e);
		}
	}

	private void InitializeComponent()
	{
		this.colorTabControl = new TabControl();
		this.customTab = new TabPage();
		this.customPanel = new ColorPicker();
		this.webTab = new TabPage();
		this.webPanel = new PaletteListBox();
		this.systemTab = new TabPage();
		this.systemPanel = new PointCollectionEditor();
		this.colorTabControl.SuspendLayout();
		this.customTab.SuspendLayout();
		this.webTab.SuspendLayout();
		this.systemTab.SuspendLayout();
		this.SuspendLayout();
		this.colorTabControl.Controls.Add(this.customTab);
		this.colorTabControl.Controls.Add(this.webTab);
		this.colorTabControl.Controls.Add(this.systemTab);
		this.colorTabControl.Dock = DockStyle.Fill;
		this.colorTabControl.Location = new System.Drawing.Point(0, 0);
		this.colorTabControl.Name = "colorTabControl";
		this.colorTabControl.SelectedIndex = 0;
		this.colorTabControl.Size = new System.Drawing.Size(200, 216);
		this.colorTabControl.TabIndex = 0;
		this.colorTabControl.SelectedIndexChanged += new System.EventHandler(this.OnTabsChanged);
		this.customTab.Controls.Add(this.customPanel);
		this.customTab.Location = new System.Drawing.Point(4, 22);
		this.customTab.Name = "customTab";
		this.customTab.Size = new System.Drawing.Size(192, 190);
		this.customTab.TabIndex = 0;
		this.customTab.Text = "Custom";
		this.customPanel.SelectedColor = System.Drawing.Color.FromArgb(255, 255, 255);
		this.customPanel.Dock = DockStyle.Fill;
		this.customPanel.Location = new System.Drawing.Point(0, 0);
		this.customPanel.Name = "customPanel";
		this.customPanel.Size = new System.Drawing.Size(192, 190);
		this.customPanel.TabIndex = 0;
		this.webTab.Controls.Add(this.webPanel);
		this.webTab.Location = new System.Drawing.Point(4, 22);
		this.webTab.Name = "webTab";
		this.webTab.Size = new System.Drawing.Size(192, 190);
		this.webTab.TabIndex = 1;
		this.webTab.Text = "Web";
		this.webPanel.BackColor = System.Drawing.SystemColors.Window;
		this.webPanel.BorderStyle = BorderStyle.FixedSingle;
		this.webPanel.Dock = DockStyle.Fill;
		((ColorListBoxBase)this.webPanel).OwnerDrawStyle = DrawMode.OwnerDrawFixed;
		this.webPanel.IntegralHeight = false;
		this.webPanel.Location = new System.Drawing.Point(0, 0);
		this.webPanel.Name = "webPanel";
		this.webPanel.ScrollAlwaysVisible = true;
		this.webPanel.Size = new System.Drawing.Size(192, 190);
		this.webPanel.Palette = ColorItem.Web;
		this.webPanel.TabIndex = 0;
		this.systemTab.Controls.Add(this.systemPanel);
		this.systemTab.Location = new System.Drawing.Point(4, 22);
		this.systemTab.Name = "systemTab";
		this.systemTab.Size = new System.Drawing.Size(192, 190);
		this.systemTab.TabIndex = 2;
		this.systemTab.Text = "System";
		this.systemPanel.BackColor = System.Drawing.SystemColors.Window;
		this.systemPanel.BorderStyle = BorderStyle.FixedSingle;
		this.systemPanel.Dock = DockStyle.Fill;
		this.systemPanel.OwnerDrawStyle = DrawMode.OwnerDrawFixed;
		this.systemPanel.IntegralHeight = false;
		this.systemPanel.Location = new System.Drawing.Point(0, 0);
		this.systemPanel.Name = "systemPanel";
		this.systemPanel.Size = new System.Drawing.Size(192, 190);
		this.systemPanel.TabIndex = 0;
		this.Controls.Add(this.colorTabControl);
		this.Name = "ColorUI";
		this.Size = new System.Drawing.Size(200, 216);
		this.colorTabControl.ResumeLayout(false);
		this.customTab.ResumeLayout(false);
		this.webTab.ResumeLayout(false);
		this.systemTab.ResumeLayout(false);
		this.ResumeLayout(false);
	}

	/// <summary>
	/// Moves focus forward into the newly shown page's controls, wrapping if needed.
	/// </summary>
	private void OnTabsChanged(object sender, EventArgs e)
	{
		this.SelectNextControl((Control)sender, /*tabForward*/true, /*nested*/true, /*wrap*/true, /*forceTab*/true);
	}

	public void AddColorSelected(ColorSelectedHandler handler)
	{
		colorSelectedHandler += handler;
	}

	public void RemoveColorSelected(ColorSelectedHandler handler)
	{
		colorSelectedHandler -= handler;
	}
}

internal class BackplaneStyleConverter : ExpandableObjectConverter
{
	public BackplaneStyleConverter() : base() {}

	public override bool CanConvertTo(ITypeDescriptorContext context, 
		Type destinationType) 
	{
		if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
			return true;
		if (destinationType == typeof(string))
			return true;
		return base.CanConvertTo(context, destinationType);
	}

	public override object ConvertTo(ITypeDescriptorContext context, 
		CultureInfo culture, object value, Type destinationType) 
	{
		if( value is BackplaneStyle )
		{
			if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))  
			{
				// An InstanceDescriptor over the parameterless constructor with isComplete false
				// means designer code creates a new BackplaneStyle() and then writes its
				// properties separately.
				System.Reflection.ConstructorInfo ci = typeof(BackplaneStyle).GetConstructor(Type.EmptyTypes); 
				return new System.ComponentModel.Design.Serialization.InstanceDescriptor(ci, null, false); 
			}        
			if (destinationType == typeof(string)) 
			{
				return "";
			}
		}
		return base.ConvertTo(context, culture, value, destinationType);
	}
}
