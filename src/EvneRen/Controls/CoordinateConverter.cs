using System;

namespace EvneRen.Controls
{
	/// <summary>
	/// Converts values and dates to pixel coordinates along an axis and back. The scale range of
	/// the axis (NumericScale or DateTimeScale) is spread over its length from the tail point: to
	/// the right on a horizontal axis, upward on a vertical one. Results are absolute screen
	/// coordinates (X for a horizontal axis, Y for a vertical one).
	/// </summary>
	public class CoordinateConverter
	{
		private Axis axis;

		/// <summary>
		/// Creates the converter of the given axis; it always reads the axis's current scale and
		/// layout.
		/// </summary>
		public CoordinateConverter(Axis axis)
		{
			this.axis = axis;
		}

		/// <summary>
		/// Returns the screen coordinate of a value on the numeric scale.
		/// </summary>
		public int FromDoubleToScreen(double value)
		{
			NumericScale scale = axis.NumericScale;
			return ToScreen((value - scale.MinValue) / (scale.MaxValue - scale.MinValue));
		}

		/// <summary>
		/// Returns the screen coordinate of a date on the date scale.
		/// </summary>
		public int FromDateToScreen(DateTime value)
		{
			DateTimeScale scale = axis.DateTimeScale;
			return ToScreen((double)(value.Ticks - scale.MinDate.Ticks) / (double)(scale.MaxDate.Ticks - scale.MinDate.Ticks));
		}

		/// <summary>
		/// Returns the value of the numeric scale at a screen coordinate.
		/// </summary>
		public double FromScreenToDouble(int coordinate)
		{
			NumericScale scale = axis.NumericScale;
			return scale.MinValue + FromScreen(coordinate) * (scale.MaxValue - scale.MinValue);
		}

		/// <summary>
		/// Returns the date of the date scale at a screen coordinate.
		/// </summary>
		public DateTime FromScreenToDate(int coordinate)
		{
			DateTimeScale scale = axis.DateTimeScale;
			return new DateTime(scale.MinDate.Ticks + (long)(FromScreen(coordinate) * (scale.MaxDate.Ticks - scale.MinDate.Ticks)));
		}

		// turns a fraction of the axis range (0 = tail point, 1 = end) into a screen coordinate
		private int ToScreen(double fraction)
		{
			double offset = fraction * axis.AxisLength;
			if (axis.IsVertical)
				return (int)Math.Round(axis.TailPoint.Y - offset);
			return (int)Math.Round(axis.TailPoint.X + offset);
		}

		// turns a screen coordinate into a fraction of the axis range
		private double FromScreen(int coordinate)
		{
			if (axis.IsVertical)
				return (double)(axis.TailPoint.Y - coordinate) / axis.AxisLength;
			return (double)(coordinate - axis.TailPoint.X) / axis.AxisLength;
		}
	}
}
