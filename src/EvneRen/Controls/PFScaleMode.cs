namespace EvneRen.Controls
{
	/// <summary>
	/// How the box size of a Point &amp; Figure chart is set: by the user or automatically.
	/// </summary>
	public enum PFScaleMode
	{
		/// <summary>
		/// Every box has the size set by the user.
		/// </summary>
		CustomBoxSize,
		/// <summary>
		/// The box size follows the classic price bands.
		/// </summary>
		ClassicBoxSize
	}
}
