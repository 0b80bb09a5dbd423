using System;
using System.Drawing;

/// <summary>
/// Carries the colour that was chosen.
/// </summary>
internal class ColorSelectedEventArgs : EventArgs
{
	private Color colorValue;

	/// <summary>
	/// Creates the arguments for the chosen colour.
	/// </summary>
	public ColorSelectedEventArgs(Color colorValue)
	{
		this.colorValue = colorValue;
	}

	/// <summary>
	/// Gets the chosen colour.
	/// </summary>
	public Color ColorValue
	{
		get
		{
			return colorValue;
		}
	}
}
