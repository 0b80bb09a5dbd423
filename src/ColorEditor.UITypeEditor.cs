using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms.Design;

/// <summary>
/// Property-grid editor for colours. It opens ColorEditorControl, with its Custom, Web and System
/// tabs, as a drop-down.
/// </summary>
internal class ColorEditor : UITypeEditor
{
	public ColorEditor()
	{
	}

	/// <summary>
	/// The editor is a drop-down.
	/// </summary>
	public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
	{
		return UITypeEditorEditStyle.DropDown;
	}

	/// <summary>
	/// Shows the drop-down on the current colour and returns the colour chosen in it. When the
	/// drop-down closes without a choice, the value stays as it was.
	/// </summary>
	public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
	{
		if (provider == null)
			return value;

		IWindowsFormsEditorService editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
		if (editorService == null)
			return value;

		using (ColorEditorControl editorControl = new ColorEditorControl(editorService))
		{
			if (value is Color)
				editorControl.SelectColor((Color)value);

			editorService.DropDownControl(editorControl);

			// The control keeps Color.Empty until a colour is chosen in one of its tabs.
			if (editorControl.GetSelectedColor() != Color.Empty)
				value = editorControl.GetSelectedColor();
		}
		return value;
	}
}
