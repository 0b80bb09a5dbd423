using System;
using System.Collections;
using EvneRen.Functions;
using Xunit;

namespace EvneRen.ChartControl.Tests
{
	public class FinancialEngineTests
	{
		[Fact]
		public void SimpleMovingAverageAveragesEachWindow()
		{
			BitArray valid;
			double[] result = FinancialEngine.SimpleMovingAverage(new double[] { 1, 2, 3, 4, 5 }, 3, out valid);
			Assert.False(valid[1]);
			Assert.True(valid[2]);
			Assert.Equal(2.0, result[2], 10);
			Assert.Equal(4.0, result[4], 10);
		}
	}
}
