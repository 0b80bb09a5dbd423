using System;
using System.Globalization;
using System.Windows.Forms;

/// <summary>
/// Number box for one colour channel of the colour picker. The value is written as an integer and
/// read back as the text the user typed.
/// </summary>
[System.ComponentModel.ToolboxItem(false)]
internal class ChannelTextBox : TextBox
{
	public ChannelTextBox()
	{
	}

	/// <summary>
	/// Sets the channel value; the number is written as text and so raises TextChanged.
	/// </summary>
	public int Int
	{
		set
		{
			this.Text = value.ToString(CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// Gets the text that holds the channel value.
	/// </summary>
	public string IntText
	{
		get
		{
			return this.Text;
		}
	}
}
