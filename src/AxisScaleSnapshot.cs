/*
 * Holds a numeric range and a date range as public fields; the constructor takes each range min
 * first and stores all four values unchanged.
 */
using System;
using System.Windows.Forms;

internal class AxisScaleSnapshot
{
	public double MinValue;

	public double MaxValue;

	public DateTime MaxDate;

	public DateTime MinDate;

	public AxisScaleSnapshot(double minValue, double maxValue, DateTime minDate, DateTime maxDate)
	{
		this.MinDate = minDate;
		this.MaxDate = maxDate;
		this.MaxValue = maxValue;
		this.MinValue = minValue;
	}
}
