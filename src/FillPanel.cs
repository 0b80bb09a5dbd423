/*
 * Panel docked to fill its parent, with nothing further to initialize.
 */
using System.Windows.Forms;

internal sealed class FillPanel : LicensePanelBase
{
	public FillPanel() : base(null)
	{
		this.Dock = DockStyle.Fill;
	}

	protected internal override void InitializePanel()
	{
	}
}
