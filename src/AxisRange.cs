using EvneRen.Common;

/// <summary>
/// Describes a value range together with an offset.
/// </summary>
internal class AxisRange
{
	public double Minimum;
	public double Maximum;
	/// <summary>
	/// Stored as given; this class does not check that Minimum is at most Maximum.
	/// </summary>
	public int Offset;
	public AxisRange(double min,double max,int offset)
	{
		this.Minimum=min;
		this.Maximum=max;
		this.Offset=offset;
	}
}
