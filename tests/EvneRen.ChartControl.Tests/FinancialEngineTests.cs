/*
 * Checks the financial indicator functions against short hand-worked series. Most calls return a
 * result array and set a BitArray whose bits mark the indices that have enough history to be
 * valid, and the tests read both. The last tests pin the exception type for each kind of bad
 * argument: mismatched lengths, periods the data can't fill, a zero period, an out-of-range
 * average type, and null or empty input.
 */
using System;
using System.Collections;
using EvneRen.Functions;
using Xunit;

namespace EvneRen.ChartControl.Tests
{
	public class FinancialEngineTests
	{
		/// <summary>
		/// Ten evenly rising values shared by several tests. A steady rise makes the expected order
		/// between the averages easy to predict.
		/// </summary>
		private static readonly double[] Rising = new double[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

		[Fact]
		public void SimpleMovingAverageAveragesEachWindow()
		{
			BitArray valid;
			// Period 3 over 1..5: index 2 averages 1, 2, 3 to give 2, and index 4 averages 3, 4, 5
			// to give 4. Indices 0 and 1 have no full window, so their bits are false.
			double[] result = FinancialEngine.SimpleMovingAverage(new double[] { 1, 2, 3, 4, 5 }, 3, out valid);
			Assert.False(valid[1]);
			Assert.True(valid[2]);
			Assert.Equal(2.0, result[2], 10);
			Assert.Equal(4.0, result[4], 10);
		}

		[Fact]
		public void ExponentialMovingAverageWeighsRecentValuesMore()
		{
			BitArray valid;
			double[] ema = FinancialEngine.ExponentialMovingAverage(Rising, 3, out valid);
			double[] sma = FinancialEngine.SimpleMovingAverage(Rising, 3, out valid);
			Assert.True(valid[9]);
			// On a rising series the exponential average leans toward the latest values, so it
			// stays at or above the simple average, with 1e-9 allowed for rounding, and never
			// passes the largest input, 10.
			Assert.True(ema[9] > sma[9] - 1e-9);
			Assert.True(ema[9] <= 10.0);
		}

		[Fact]
		public void MacdIsShortEmaLessLongEmaAndSignalWarmsUpAfter()
		{
			BitArray validMacd, validSignal;
			double[][] result = FinancialEngine.MovingAverageConvergeDivergence(Rising, 2, 3, 2, out validMacd, out validSignal);
			// Short period 2, long period 3, signal period 2: MACD first becomes valid at index 2
			// (long period less one), and the signal becomes valid one index later.
			Assert.False(validMacd[1]);
			Assert.True(validMacd[2]);
			Assert.False(validSignal[2]);
			Assert.True(validSignal[3]);
			// short EMA (k = 2/3): 1, 5/3, 23/9; long EMA (k = 1/2): 1, 3/2, 9/4.
			Assert.Equal(23.0 / 9.0 - 9.0 / 4.0, result[0][2], 10);
			// At the first valid index the signal equals the MACD value, because its average
			// starts from that value.
			Assert.Equal(result[0][2], result[1][2], 10);
		}

		[Fact]
		public void StochasticOscillatorPlacesCloseInItsRange()
		{
			double[] close = new double[] { 5, 6, 7, 6 };
			double[] high = new double[] { 6, 7, 8, 8 };
			double[] low = new double[] { 4, 5, 6, 5 };
			// Window 2 at index 3 gives (close − lowest low) / (highest high − lowest low) × 100 =
			// 100/3.
			double[] k = FinancialEngine.StochasticOscillator(close, high, low, 2);
			// Last window: highs 8, 8 and lows 6, 5, so (6 - 5) / (8 - 5).
			Assert.Equal(100.0 / 3.0, k[3], 10);
		}

		[Fact]
		public void SlowStochasticSmoothsKAndGivesD()
		{
			double[] close = new double[] { 5, 6, 7, 6, 8, 9, 7, 8, 9, 10, 9, 8 };
			double[] high = MathEngine.Add(close, 1);
			double[] low = MathEngine.Sub(close, 1);
			BitArray validD, validK;
			// High and low sit 1 above and 1 below each close. With periods 3, 3, 3 and a simple
			// average, the result holds two arrays of the input length. The last smoothed value
			// must be valid and lie between 0 and 100.
			double[][] kd = FinancialEngine.StochasticOscillator(close, high, low, 3, 3, 3, TypeOfMA.SimpleMovingAverage, out validD, out validK);
			Assert.Equal(2, kd.Length);
			Assert.Equal(close.Length, kd[1].Length);
			Assert.True(validD[close.Length - 1]);
			Assert.InRange(kd[1][close.Length - 1], 0.0, 100.0);
		}

		[Fact]
		public void DirectionalMovementOfASteadyRiseIsAllUp()
		{
			double[] close = new double[] { 10, 11, 12, 13, 14, 15, 16, 17 };
			double[] high = MathEngine.Add(close, 0.5);
			double[] low = MathEngine.Sub(close, 0.5);
			BitArray valid;
			double[] plus = FinancialEngine.PositiveDirection(close, high, low, 3, out valid);
			double[] minus = FinancialEngine.NegativeDirection(close, high, low, 3, out valid);
			double[] dx = FinancialEngine.DirectionalMovementIndex(close, high, low, 3, out valid);
			// Each bar's high and low rise by 1, so there is no downward movement. The negative
			// line is 0, and DX and its average ADX come to 100. valid is overwritten by each
			// call, so the check on it reads the ADX bits.
			double[] adx = FinancialEngine.AverageDirectionalMovementIndex(close, high, low, 3, 2, out valid, true);
			Assert.False(valid[2]);
			Assert.True(plus[7] > 0);
			Assert.Equal(0.0, minus[7]);
			Assert.Equal(100.0, dx[7], 10);
			Assert.Equal(100.0, adx[7], 10);
		}

		[Fact]
		public void BollingerBandsLieDeviationsAwayFromTheAverage()
		{
			BitArray valid;
			double[] top, middle, bottom;
			// Window 2 at index 3 covers 1 and 3: the mean is 2 and each value lies 1 away. Two
			// deviations either side give 4 and 0, which holds only if the deviation divides by n
			// and not by n − 1.
			FinancialEngine.BollingerBands(new double[] { 1, 3, 1, 3 }, 2, 2.0, out valid, out top, out middle, out bottom);
			Assert.Equal(2.0, middle[3], 10);
			Assert.Equal(4.0, top[3], 10);
			Assert.Equal(0.0, bottom[3], 10);
		}

		[Fact]
		public void EnvelopesShiftTheAverageByAPercentage()
		{
			BitArray valid;
			double[] top, middle, bottom;
			// A constant 100 averages to 100, and 2.5 percent either side gives 102.5 and 97.5.
			FinancialEngine.Envelopes(new double[] { 100, 100, 100 }, 2, 2.5, out valid, out top, out middle, out bottom);
			Assert.Equal(102.5, top[2], 10);
			Assert.Equal(97.5, bottom[2], 10);
		}

		[Fact]
		public void ArraysOfDifferentLengthsAreRejected()
		{
			// The high array has 3 elements against 10 for close and low.
			Assert.Throws<ArgumentOutOfRangeException>(delegate { FinancialEngine.StochasticOscillator(Rising, new double[3], Rising, 2); });
		}

		[Fact]
		public void PeriodsTheDataCantFillAreRejected()
		{
			BitArray valid;
			Assert.Throws<ArgumentOutOfRangeException>(delegate { FinancialEngine.SimpleMovingAverage(new double[] { 1, 2 }, 3, out valid); });
			// Assert.Throws matches the exact type, so a zero period must throw ArgumentException
			// itself, not its subclass ArgumentOutOfRangeException.
			Assert.Throws<ArgumentException>(delegate { FinancialEngine.SimpleMovingAverage(Rising, 0, out valid); });
			BitArray validSignal;
			// A short period (3) longer than the long period (2) is out of range.
			Assert.Throws<ArgumentOutOfRangeException>(delegate { FinancialEngine.MovingAverageConvergeDivergence(Rising, 3, 2, 2, out valid, out validSignal); });
		}

		[Fact]
		public void TypeOfMAOutsideOneToFourIsRejected()
		{
			BitArray valid;
			// 5 is cast into TypeOfMA although it lies outside the accepted 1..4.
			Assert.Throws<ArgumentException>(delegate { FinancialEngine.DStochastic(Rising, Rising, Rising, 2, 2, (TypeOfMA)5, out valid); });
		}

		[Fact]
		public void EmptyInputIsRejected()
		{
			BitArray valid;
			// Null input raises ArgumentNullException, while an empty array raises
			// ArgumentOutOfRangeException.
			Assert.Throws<ArgumentNullException>(delegate { FinancialEngine.SimpleMovingAverage(null, 1, out valid); });
			Assert.Throws<ArgumentOutOfRangeException>(delegate { FinancialEngine.SimpleMovingAverage(new double[0], 1, out valid); });
		}
	}
}
