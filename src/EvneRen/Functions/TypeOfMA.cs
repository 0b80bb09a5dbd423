namespace EvneRen.Functions
{
	/// <summary>
	/// The kind of moving average the oscillators smooth with. The values run from 1 to 4;
	/// DStochastic rejects any other.
	/// </summary>
	public enum TypeOfMA
	{
		SimpleMovingAverage = 1,
		ModifiedMovingAverage = 2,
		LinearMovingAverage = 3,
		ExponentialMovingAverage = 4
	}
}
