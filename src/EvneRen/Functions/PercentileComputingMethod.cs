namespace EvneRen.Functions
{
	/// <summary>
	/// How StatisticalEngine.Percentile picks or interpolates the value at a rank.
	/// </summary>
	public enum PercentileComputingMethod
	{
		WeightedAverage,
		ObservationNumberedClosest,
		EmpiricalDistribution,
		WeightedAveragePlusOne,
		EmpiricalDistributionWithAveraging,
		LikeExcel
	}
}
