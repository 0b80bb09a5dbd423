namespace EvneRen.Controls
{
	/// <summary>
	/// The outline of an annotation.
	/// </summary>
	public enum AnnotationType
	{
		Arrow,
		CutEdgeCallout,
		OvalCallout,
		RectangularCallout,
		RoundRectCallout
	}
}
