/// <summary>
/// The callbacks the licence form calls when it returns to this panel from one it navigated to.
/// </summary>
internal abstract partial class LicensePanelBase
{
	/// <summary>Set by NavigateTo; receives the result of the panel navigated to.</summary>
	internal PanelCallback Callback;

	/// <summary>Set by LicenseForm.RunPanelAndWait; receives the same result for the waiting caller.</summary>
	internal PanelCallback ReturnCallback;
}
