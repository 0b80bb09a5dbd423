namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// How a GradientPanel paints its gradient.
	/// </summary>
	internal enum GradientStyle
	{
		/// <summary>A linear gradient at the panel's angle.</summary>
		Linear = 0,
		/// <summary>A rhombus-shaped gradient repeated over the panel.</summary>
		RepeatingRhombus = 1
	}
}
