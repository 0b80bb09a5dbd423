namespace EvneRen.Controls
{
	/// <summary>
	/// How the image of an image fill is placed in the filled area.
	/// </summary>
	public enum ImagePosition
	{
		Tile,
		Center,
		Stretch
	}
}
