/*
 * Checks StatisticalEngine's whole-array statistics, its percentile methods, and its block-wise
 * and moving-window forms. The expected values are worked by hand from small arrays.
 */
using System;
using EvneRen.Functions;
using Xunit;

namespace EvneRen.ChartControl.Tests
{
	public class StatisticalEngineTests
	{
		[Fact]
		public void DescriptiveStatistics()
		{
			double[] data = new double[] { 2, 4, 4, 4, 5, 5, 7, 9 };
			Assert.Equal(5.0, StatisticalEngine.Avg(data), 10);
			// Squared deviations from 5 sum to 32, and 32/8 = 4, so Variance divides by the count,
			// not the count minus one.
			Assert.Equal(4.0, StatisticalEngine.Variance(data), 10);
			Assert.Equal(2.0, StatisticalEngine.Stdev(data), 10);
			// An even count gives the mean of the two middle values, 4 and 5.
			Assert.Equal(4.5, StatisticalEngine.Median(data), 10);
			Assert.Equal(9.0, StatisticalEngine.Max(data), 10);
			Assert.Equal(2.0, StatisticalEngine.Min(data), 10);
			Assert.Equal(40.0, StatisticalEngine.Sum(data), 10);
			Assert.Equal(1.0, StatisticalEngine.Correlation(data, data), 10);
		}

		[Fact]
		public void PercentilesAndQuartiles()
		{
			double[] data = new double[] { 5, 1, 4, 2, 3 };
			// The input is unsorted, so 3 can only come back as the middle value after sorting.
			Assert.Equal(3.0, StatisticalEngine.Percentile(data, 50, PercentileComputingMethod.LikeExcel), 10);
			Assert.Equal(5.0, StatisticalEngine.Percentile(data, 100, PercentileComputingMethod.WeightedAverage), 10);
			Assert.Equal(3.0, StatisticalEngine.Percentile50(data), 10);
			// Excel-style quartiles of 1 to 5 are 2 and 4, so the range is 2.
			Assert.Equal(2.0, StatisticalEngine.InterQuartileRange(data, PercentileComputingMethod.LikeExcel), 10);
			// A percentile of 0 is refused with ArgumentException.
			Assert.Throws<ArgumentException>(delegate { StatisticalEngine.Percentile(data, 0, PercentileComputingMethod.LikeExcel); });

			// A rank past the last value gives the largest, and one value is each of its percentiles.
			Assert.Equal(5.0, StatisticalEngine.Percentile(data, 90, PercentileComputingMethod.WeightedAveragePlusOne), 10);
			Assert.Equal(4.0, StatisticalEngine.Percentile(new double[] { 4 }, 50, PercentileComputingMethod.WeightedAverage), 10);
			Assert.Equal(4.0, StatisticalEngine.Percentile(new double[] { 4 }, 50, PercentileComputingMethod.LikeExcel), 10);
		}

		[Fact]
		public void BlockWiseStatisticsKeepAShortLastBlock()
		{
			// Blocks of 2 are (1,9), (4,20) and a short (5), which average to 5, 12 and 5.
			double[] avg = StatisticalEngine.Avg(new double[] { 1, 9, 4, 20, 5 }, 2);
			Assert.Equal(new double[] { 5, 12, 5 }, avg);
			Assert.Equal(new double[] { 10, 24, 5 }, StatisticalEngine.Sum(new double[] { 1, 9, 4, 20, 5 }, 2));
			// A block size of 0 is refused.
			Assert.Throws<ArgumentException>(delegate { StatisticalEngine.Avg(avg, 0); });
		}

		[Fact]
		public void MovingStandardDeviationHasOneValuePerFullWindow()
		{
			// Five values with a window of 2 leave 4 full windows.
			double[] stdev = StatisticalEngine.Stdev(new double[] { 1, 3, 1, 3, 1 }, 2);
			Assert.Equal(4, stdev.Length);
			// The pairs (1,3) and (3,1) each have a population standard deviation of 1.
			Assert.Equal(1.0, stdev[0], 10);
			Assert.Equal(1.0, stdev[3], 10);
		}
	}
}
