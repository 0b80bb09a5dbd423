using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The layout the activation and trial panels share in the content area of a sidebar panel: a
/// bold title at the top left and blocks of the content's width below it.
/// </summary>
internal abstract partial class LicensePanelBase
{
	/// <summary>
	/// Sets up the panel's title label: transparent, sized to its text, at the top left and
	/// first in the tab order.
	/// </summary>
	protected static void InitializeTitleLabel(Label title)
	{
		title.AutoSize = true;
		title.BackColor = Color.Transparent;
		title.Location = new Point(16, 16);
		title.Name = "titleLabel";
		title.TabIndex = 0;
	}

	/// <summary>
	/// Sets up a transparent block of the content's width (482) at the given top and height.
	/// </summary>
	protected static void InitializeContentBlock(Control block, string name, int top, int height, int tabIndex)
	{
		block.BackColor = Color.Transparent;
		block.Location = new Point(16, top);
		block.Name = name;
		block.Size = new Size(482, height);
		block.TabIndex = tabIndex;
	}

	/// <summary>
	/// Shows the title in the panel's font, 5 points larger and bold; called from
	/// UpdateFromTheme.
	/// </summary>
	protected void SetTitleFont(Label title)
	{
		title.Font = new Font(Font.FontFamily, Font.Size + 5, FontStyle.Bold);
	}
}
