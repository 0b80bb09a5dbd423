namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// How an edge or the centre of a skin image is fitted to the area it covers. Stored in skin
	/// XML as its numeric value.
	/// </summary>
	internal enum EdgeScaleMode
	{
		/// <summary>The part is stretched to fill the area.</summary>
		Stretch = 0,
		/// <summary>The part is repeated at its natural size.</summary>
		Tile = 1
	}
}
