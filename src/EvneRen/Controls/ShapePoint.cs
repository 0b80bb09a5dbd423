using System;
using System.ComponentModel;

namespace EvneRen.Controls
{
	/// <summary>
	/// A point of a <see cref="GraphicsShape"/> in chart coordinates: the X position as a date
	/// (for date axes) or as a value (for numeric axes), and the Y value.
	/// </summary>
	[TypeConverter(typeof(ShapePointConverter))]
	public class ShapePoint
	{
		private DateTime xDate;
		private float xValue;
		private float yValue;

		/// <summary>
		/// Initializes a new instance of the <see cref="ShapePoint"/> class.
		/// </summary>
		/// <param name="xDate">The X position on a date axis.</param>
		/// <param name="xValue">The X position on a numeric axis.</param>
		/// <param name="yValue">The Y value.</param>
		public ShapePoint(DateTime xDate, float xValue, float yValue)
		{
			this.xDate = xDate;
			this.xValue = xValue;
			this.yValue = yValue;
		}

		/// <summary>
		/// Gets or sets the X position on a date axis.
		/// </summary>
		public DateTime XDate
		{
			get { return xDate; }
			set { xDate = value; }
		}

		/// <summary>
		/// Gets or sets the X position on a numeric axis.
		/// </summary>
		public float XValue
		{
			get { return xValue; }
			set { xValue = value; }
		}

		/// <summary>
		/// Gets or sets the Y value.
		/// </summary>
		public float YValue
		{
			get { return yValue; }
			set { yValue = value; }
		}
	}
}
