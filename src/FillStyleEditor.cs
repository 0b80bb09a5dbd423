using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using EvneRen.Controls;

/// <summary>
/// Property-grid editor for a FillStyle. It opens FillStylePicker as a drop-down, where a click on
/// one of the swatches sets the fill type of a copy of the style and closes the drop-down.
/// </summary>
internal class FillStyleEditor : UITypeEditor
{
	public FillStyleEditor()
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
	/// Shows the picker on a copy of the edited style and returns the copy, with the fill type
	/// picked in the drop-down, so the property grid sees a new value.
	/// </summary>
	public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
	{
		FillStyle fillStyle = value as FillStyle;
		if (provider == null || fillStyle == null)
			return value;

		IWindowsFormsEditorService editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
		if (editorService == null)
			return value;

		using (FillStylePicker picker = new FillStylePicker(editorService))
		{
			picker.SetFillStyle((FillStyle)fillStyle.Clone());
			editorService.DropDownControl(picker);
			return picker.GetFillStyle();
		}
	}
}
