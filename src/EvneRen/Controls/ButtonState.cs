namespace EvneRen.Controls
{
	/// <summary>
	/// The direction of a scroll tool button (also called its type); the arrow it shows points this way.
	/// </summary>
	public enum ButtonState
	{
		Left,
		Right,
		Up,
		Down
	}
}
