/*
 * Checks MathEngine's element-wise array functions, which drop the longer array's surplus, and its
 * rejection of empty input.
 */
using System;
using EvneRen.Functions;
using Xunit;

namespace EvneRen.ChartControl.Tests
{
	public class MathEngineTests
	{
		[Fact]
		public void ElementWiseMathTrimsToTheShorterArray()
		{
			double[] a = new double[] { 1, -2, 3 };
			double[] b = new double[] { 4, 5 };
			// 1+4 and -2+5 give 5 and 3, and the 3 in a has no partner, so each two-array result
			// has length 2.
			Assert.Equal(new double[] { 5, 3 }, MathEngine.Add(a, b));
			Assert.Equal(new double[] { -3, -7 }, MathEngine.Sub(a, b));
			Assert.Equal(new double[] { 4, -10 }, MathEngine.Mult(a, b));
			Assert.Equal(new double[] { 1, 2, 3 }, MathEngine.Abs(a));
			Assert.Equal(new double[] { 1, -1, 2 }, MathEngine.CumSum(a));
			// High takes each pair's larger value, max(1,4) and max(-2,5).
			Assert.Equal(new double[] { 4, 5 }, MathEngine.High(a, b));
			Assert.Equal(new double[] { 1, 4, 9 }, MathEngine.Pow(a, 2));
		}

		[Fact]
		public void EmptyArraysAreRejected()
		{
			// This call uses an overload that takes a scalar, and an empty array must raise
			// ArgumentOutOfRangeException.
			Assert.Throws<ArgumentOutOfRangeException>(delegate { MathEngine.Add(new double[0], 1); });
		}
	}
}
