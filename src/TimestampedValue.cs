/*
 * A mutable pair of a timestamp and a weight, held in public fields.
 */
using System;

internal class TimestampedValue
{
	public TimestampedValue ()
	{
	}

	public System.DateTime Timestamp;
	public double Weight;
};
