/*
 * Computes technical-analysis indicators over price series held in double arrays: several moving
 * averages, MACD, stochastic oscillators, directional movement indices, Bollinger bands and
 * envelopes. Most public methods check their inputs and return an array as long as the input. An
 * out BitArray marks the leading positions that lack a full window and hold zeros or warm-up
 * values. Compound indicators chain the simpler ones: CopyFromOffset cuts out the valid tail of
 * one result, that tail is smoothed again and written back at the same offset, and CopyValidity
 * merges the inner flags. All methods are static and share no state.
 */
using System;

namespace EvneRen.Functions
{
	public class FinancialEngine
	{
		/// <summary>
		/// The private constructor stops callers from creating instances, since every member is
		/// static.
		/// </summary>
		private FinancialEngine()
		{
		}
		
		
		/// <summary>
		/// Each output index i from period-1 on is the plain mean of args[i-period+1..i], summed
		/// afresh per window, so the cost is about n·period additions. Example: args {1,2,3,4} with
		/// period 2 gives {0,1.5,2.5,3.5}, with index 0 flagged invalid and left at zero.
		/// </summary>
		public static double[] SimpleMovingAverage(double[] args, int period, out System.Collections.BitArray validResults)
		{

            ArrayValidator.EnsureNonEmpty(args);
            
            if (period <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓙᓎᓛᓒᓘᓍᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
            }
			
			// A series shorter than one window has no valid output, so it is rejected instead of
			// returning all-false flags.
			if (args.Length < period)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒲᓗᓜᓞᓏᓏᓒᓌᓒᓎᓗᓝᒉᓒᓗᓙᓞᓝᒉᓍᓊᓝᓊᒉᓝᓘᒉᓌᓊᓕᓌᓞᓕᓊᓝᓎᒉᒼᓒᓖᓙᓕᓎᒉᒶᓘᓟᓒᓗᓐᒉᒪᓟᓎᓛᓊᓐᓎᒗ"));
            }

            // Flags start as true and only the first period-1 slots, which have no full window
            // behind them, are cleared.
            validResults = new System.Collections.BitArray(args.Length, true);
			
            int i;
			for (i = 0; i<period - 1; i++)
			{
                validResults[i] = false;
			}

			double[] results = new double[args.Length];

			double avWork = 0.0;
            for (i = period - 1; i < results.Length; i++)
			{
                for (int j = i - period + 1; j < i + 1; j++)
				{
                    avWork += args[j];
				}
                // The accumulator is reset right after use because each window is summed from
                // scratch; without the reset every later result would include all earlier windows.
                results[i] = avWork / period;
				avWork = 0.0;
			}
			
			return results;
		}

        
		/// <summary>
		/// Smooths twice with a shortened period. The first simple average is cut down to its valid
		/// tail, averaged again, and written back at the same offset so that indices still line up
		/// with args. The invalid prefix is the sum of both passes' warm-ups.
		/// </summary>
		public static double[] TriangularMovingAverage(double[] args, int period, out System.Collections.BitArray validResults)
		{

            ArrayValidator.EnsureNonEmpty(args);
            
            if (period <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓙᓎᓛᓒᓘᓍᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
            }
			
			if (args.Length < period)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒲᓗᓜᓞᓏᓏᓒᓌᓒᓎᓗᓝᒉᓒᓗᓙᓞᓝᒉᓍᓊᓝᓊᒉᓝᓘᒉᓌᓊᓕᓌᓞᓕᓊᓝᓎᒉᒽᓛᓒᓊᓗᓐᓞᓕᓊᓛᒉᒶᓘᓟᓒᓗᓐᒉᒪᓟᓎᓛᓊᓐᓎᒗ"));
            }

			// Together these lines add 0.5 to (period+1)/2 and truncate: period 5 becomes
			// 6/2+0.5=3.5, which gives 3, and period 6 becomes 7/2+0.5=4.0, which gives 4. The new
			// value drives both passes.
			period++;
			period = (int)((double)period / 2.0 + 0.5);

            validResults = new System.Collections.BitArray(args.Length, true);
			
            double[] results = new double[args.Length];
			
			results = SimpleMovingAverage(args, period, out validResults);
			
			// Counts the cleared flags from the first pass. This equals the shortened period minus
			// one and is where the valid tail begins.
			int numResults = 0;
			for (int i = 0; i < validResults.Length; i++)
			{
				if (!validResults[i])
					numResults++;
			}
			
            double[] on = new double[results.Length - numResults];
			
            // on receives results[numResults..], which holds only fully averaged values, because
            // on was sized to exactly that tail.
            CopyFromOffset(results, on, numResults);
			
            System.Collections.BitArray on2;
			
            // The second pass's own leading period-1 flags are false. They are shifted by
            // numResults into validResults, so the total invalid prefix is twice the shortened
            // period minus two.
            on = SimpleMovingAverage(on, period, out on2);
			
            CopyValidity(on2, validResults, numResults);
			
            // Only slots from numResults on are overwritten; earlier slots keep the first pass's
            // untouched zeros.
            on.CopyTo(results, numResults);

            return results;
		}
		
        
		/// <summary>
		/// Linearly weighted average: within each window the oldest value gets weight 1 and the
		/// newest gets weight period. Example: window {2,4,6} with period 3 gives
		/// (2·1+4·2+6·3)/(1+2+3)=28/6≈4.667.
		/// </summary>
		public static double[] WeightedMovingAverage(double[] args, int period, out System.Collections.BitArray validResults)
		{

            ArrayValidator.EnsureNonEmpty(args);
            
            if (period <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓙᓎᓛᓒᓘᓍᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
            }
			
			if (args.Length < period)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒲᓗᓜᓞᓏᓏᓒᓌᓒᓎᓗᓝᒉᓒᓗᓙᓞᓝᒉᓍᓊᓝᓊᒉᓝᓘᒉᓌᓊᓕᓌᓞᓕᓊᓝᓎᒉᓀᓎᓒᓐᓑᓝᓎᓍᒉᒶᓘᓟᓒᓗᓐᒉᒪᓟᓎᓛᓊᓐᓎᒗ"));
			}
			
			validResults = new System.Collections.BitArray(args.Length, true);
			
            int i;
			for (i = 0; i<period - 1; i++)
			{
                validResults[i] = false;
			}


            double[] results = new double[args.Length];
            
            double avWork = 0.0;
            // The weight total is rebuilt each window and always ends at period·(period+1)/2, for
            // example 6 for period 3.
            double avWeight = 0.0;
            for (i = period - 1; i < results.Length; i++)
			{
				// cycle walks the window from its oldest index to i while weight climbs in step,
				// so the newest value weighs most.
				int cycle = i - period + 1;
				int weight = 1;
				while (cycle < i + 1)
				{
                    avWork += args[cycle] * weight;
                    avWeight += weight;
					cycle++;
					weight++;
				}
                // Both accumulators must be cleared after each window for the same reason as in
                // the simple average.
                results[i] = avWork / avWeight;
				avWork = 0.0;
				avWeight = 0.0;

			}
			
			return results;
		}
		
        
		/// <summary>
		/// Recursive exponential smoothing seeded with args[0], so every index gets a value; the
		/// first period-1 are only flagged as warm-up. k=2/(period+1): for period 3, k=0.5 and args
		/// {2,4,6} give {2,3,4.5}.
		/// </summary>
		public static double[] ExponentialMovingAverage(double[] args, int period, out System.Collections.BitArray validResults)
		{

            ArrayValidator.EnsureNonEmpty(args);
            
            if (period <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓙᓎᓛᓒᓘᓍᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
            }
			
			if (args.Length < period)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒲᓗᓜᓞᓏᓏᓒᓌᓒᓎᓗᓝᒉᓒᓗᓙᓞᓝᒉᓍᓊᓝᓊᒉᓝᓘᒉᓌᓊᓕᓌᓞᓕᓊᓝᓎᒉᒮᓡᓙᓘᓗᓎᓗᓝᓒᓊᓕᒉᒶᓘᓟᓒᓗᓐᒉᒪᓟᓎᓛᓊᓐᓎᒗ"));
            }

            validResults = new System.Collections.BitArray(args.Length, true);
			
            int i;
			for (i = 0; i<period - 1; i++)
			{
                validResults[i] = false;
			}

            double[] results = new double[args.Length];
			
			double k = 2.0 / ((double)period + 1);
			// Seeding with the first input rather than a first-window mean makes early outputs
			// lean heavily on args[0], which is why they are flagged invalid.
			results[0] = args[0];
			for (i = 1; i < args.Length; i++)
			{
                results[i] = args[i] * k + results[i - 1] * (1.0 - k);
            }
			
			return results;
		}
		
        
		/// <summary>
		/// Returns exactly what WeightedMovingAverage returns. The length check here runs before
		/// the callee's own checks.
		/// </summary>
		public static double[] LinearMovingAverage(double[] args, int period, out System.Collections.BitArray validResults)
		{
			if (args.Length < period)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒲᓗᓜᓞᓏᓏᓒᓌᓒᓎᓗᓝᒉᓒᓗᓙᓞᓝᒉᓍᓊᓝᓊᒉᓝᓘᒉᓌᓊᓕᓌᓞᓕᓊᓝᓎᒉᒵᓒᓗᓎᓊᓛᒉᒶᓘᓟᓒᓗᓐᒉᒪᓟᓎᓛᓊᓐᓎᒗ"));
			}
			
			return WeightedMovingAverage(args, period, out validResults);
		}
		
        
		/// <summary>
		/// For each full window, returns mean + 6·S/(p(p+1)). S weights the newest value by
		/// (p-1)/2, the oldest by -(p-1)/2, and values in between linearly. This equals the newest
		/// point of a least-squares line fitted to the window. Example: window {1,2,3}, p=3: mean
		/// 2, S=3-1=2, 2+12/12=3.
		/// </summary>
		public static double[] ModifiedMovingAverage(double[] args, int period, out System.Collections.BitArray validResults)
		{

            ArrayValidator.EnsureNonEmpty(args);
            
            if (period <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓙᓎᓛᓒᓘᓍᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
            }
			
			if (args.Length < period)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒲᓗᓜᓞᓏᓏᓒᓌᓒᓎᓗᓝᒉᓒᓗᓙᓞᓝᒉᓍᓊᓝᓊᒉᓝᓘᒉᓌᓊᓕᓌᓞᓕᓊᓝᓎᒉᒶᓘᓍᓒᓏᓒᓎᓍᒉᒶᓘᓟᓒᓗᓐᒉᒪᓟᓎᓛᓊᓐᓎᒗ"));
			}
			
			validResults = new System.Collections.BitArray(args.Length, true);
			
            int i;
			for (i = 0; i<period - 1; i++)
			{
                validResults[i] = false;
			}


			double[] results = new double[args.Length];
			
			double arg_part = 0.0;
			for (i = 0; i < period; i++)
			{
				arg_part += args[i];
			}
			double results_part = 0.0;
			// The initial S weights ii=0 (newest, args[period-1]) by (p-1)/2 down to ii=p-1
			// (oldest, args[0]) by (1-p)/2; period 1 gives weight 0, so the result is args itself.
			for (int ii = 0; ii < period; ii++)
			{
				results_part += ((double)period - (double)(2 * (ii + 1) - 1))/2.0 * args[period - ii - 1];
			}
			// The loop stops one short of the end because each step reads args[kkk+1] to roll the
			// sums forward; the last index is written after the loop.
			for (int kkk = period - 1; kkk < args.Length - 1; kkk++)
			{
				results[kkk] = arg_part / period + 6.0 * results_part / (((double)period + 1) * (double)period);
				// Rolling update of S: every remaining value loses one weight step (subtract the
				// window sum), the leaving value's weight of -(p+1)/2 is removed, and the new
				// value enters at (p-1)/2. Example: args {1,2,3,5}, p=3: S becomes 2-6+5+2=3,
				// window sum 10, last result 10/3+1.5≈4.833.
				results_part = results_part - arg_part + ((double)period - 1)/2 * args[kkk + 1] + ((double)period + 1)/2 * args[kkk - period + 1];
				// The window sum must update after S, because the S step uses the old window sum.
				arg_part = arg_part + args[kkk + 1] - args[kkk - period + 1];
			}
			
			results[args.Length - 1] = arg_part / period + 6.0 * results_part / (((double)period + 1) * (double)period);

			return results;
		}

        
		/// <summary>
		/// Computes 2·EMA minus the EMA of that EMA. The second smoothing runs only on the first
		/// EMA from index period-1 onward, so entry j of second_args belongs to results index
		/// j+period-1. The first 2·(period-1) outputs are flagged invalid.
		/// </summary>
		public static double[] DoubleExponentialMovingAverage(double[] args, int period, out System.Collections.BitArray validResults)
		{

            ArrayValidator.EnsureNonEmpty(args);
            
            if (period <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓙᓎᓛᓒᓘᓍᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
            }
			
			// The inner pass receives n-period+1 values and needs at least period of them, hence n
			// ≥ 2·period-1. Period 5 needs 9 inputs.
			if (args.Length < period * 2 - 1)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒲᓗᓜᓞᓏᓏᓒᓌᓒᓎᓗᓝᒉᓒᓗᓙᓞᓝᒉᓍᓊᓝᓊᒉᓝᓘᒉᓌᓊᓕᓌᓞᓕᓊᓝᓎᒉᒭᓘᓞᓋᓕᓎᒉᒮᓡᓙᓘᓗᓎᓗᓝᓒᓊᓕᒉᒶᓘᓟᓒᓗᓐᒉᒪᓟᓎᓛᓊᓐᓎᒗ"));
            }
			
			validResults = new System.Collections.BitArray(args.Length, true);


            double[] results = new System.Double[args.Length];
			System.Collections.BitArray s;
			// The validity flags from the inner calls are discarded; the combined prefix is set by
			// the loop below.
			results = ExponentialMovingAverage(args, period, out s);

            double[] second_args = new System.Double[results.Length - period + 1];
            
            CopyFromOffset(results, second_args, period - 1);
			second_args = ExponentialMovingAverage(second_args, period, out s);


            // Clears the warm-ups of both passes: period-1 from the outer EMA plus period-1 from
            // the inner one.
            for (int ii = 0; ii < (period - 1) * 2; ii++)
			{
                validResults[ii] = false;
			}

			// Slots before (period-1)·2 keep whatever Mult returns for them and are never touched
			// by the loop; only flagged-valid slots get the second pass subtracted.
			results = MathEngine.Mult(results, 2);
			

            for (int jj = (period - 1) * 2; jj < results.Length; jj++)
			{
                // jj-period+1 maps a results index back to second_args. Example: period 3, jj=4
                // reads second_args[2], the first value past the inner warm-up.
                results[jj] = results[jj] - second_args[jj - period + 1];
			}

			return results;
		}
		
        
		/// <summary>
		/// Combines three chained exponential passes as 3·EMA1 − 3·EMA2 + EMA3. Each later pass
		/// runs on the previous one from index period-1, so second_args[j] aligns with
		/// results[j+period-1] and third_args[j] aligns with results[j+2·(period-1)]. The first
		/// 3·(period-1) outputs are flagged invalid.
		/// </summary>
		public static double[] TripleExponentialMovingAverage(double[] args, int period, out System.Collections.BitArray validResults)
		{

            ArrayValidator.EnsureNonEmpty(args);
            
            if (period <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓙᓎᓛᓒᓘᓍᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
            }
			
			// The third pass receives n-2·period+2 values and needs period of them, hence n ≥
			// 3·period-2. Period 4 needs 10 inputs.
			if (args.Length < period * 3 - 2)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒲᓗᓜᓞᓏᓏᓒᓌᓒᓎᓗᓝᒉᓒᓗᓙᓞᓝᒉᓍᓊᓝᓊᒉᓝᓘᒉᓌᓊᓕᓌᓞᓕᓊᓝᓎᒉᒽᓛᓒᓙᓕᓎᒉᒮᓡᓙᓘᓗᓎᓗᓝᓒᓊᓕᒉᒶᓘᓟᓒᓗᓐᒉᒪᓟᓎᓛᓊᓐᓎᒗ"));
			}
			
			validResults = new System.Collections.BitArray(args.Length, true);


            double[] results = new System.Double[args.Length];
			System.Collections.BitArray s;
			results = ExponentialMovingAverage(args, period, out s);

            double[] second_args = new System.Double[results.Length - period + 1];

            // Sized from second_args before any pass runs; the sizes depend only on lengths, not
            // on values.
            double[] third_args = new System.Double[second_args.Length - period + 1];


            CopyFromOffset(results, second_args, period - 1);
			second_args = ExponentialMovingAverage(second_args, period, out s);
            // This copy must run after second_args has been smoothed, or the third pass would act
            // on raw first-pass values.
            CopyFromOffset(second_args, third_args, period - 1);
			third_args = ExponentialMovingAverage(third_args, period, out s);


            for (int ii = 0; ii < (period - 1) * 3; ii++)
			{
                validResults[ii] = false;
			}

			results = MathEngine.Mult(results, 3);
			second_args = MathEngine.Mult(second_args, 3);
			

            for (int jj = (period - 1) * 3; jj < results.Length; jj++)
			{
                // Offsets follow the alignment above. Example: period 3, jj=6 reads second_args[4]
                // and third_args[2].
                results[jj] = results[jj] - second_args[jj - (period - 1)] + third_args[jj - (period - 1) * 2];
			}

			return results;
		}
		
		
		/// <summary>
		/// Builds short and long EMAs seeded at args[0]. From index longPeriod-1 it overwrites the
		/// short EMA with their difference (the MACD line), then runs a signal EMA over that line
		/// seeded at the same index. Returns {MACD line, signal line}. Before longPeriod-1,
		/// results[0] still holds raw short-EMA values and the signal line holds zeros.
		/// </summary>
		public static double[][] MovingAverageConvergeDivergence(double[] args, int shortPeriod, int longPeriod, int signalPeriod, out System.Collections.BitArray validResultsForMACD, out System.Collections.BitArray validResultsForSignalLine)
		{

            ArrayValidator.EnsureNonEmpty(args);
            
            if (longPeriod <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒶᒪᒬᒭᒣᒉᒽᓑᓎᒉᒐᓕᓘᓗᓐᒹᓎᓛᓒᓘᓍᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
            }
			
			if (shortPeriod <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒶᒪᒬᒭᒣᒉᒽᓑᓎᒉᒐᓜᓑᓘᓛᓝᒹᓎᓛᓒᓘᓍᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
			}
			
			if (signalPeriod <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒶᒪᒬᒭᒣᒉᒽᓑᓎᒉᒐᓜᓒᓐᓗᓊᓕᒹᓎᓛᓒᓘᓍᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
			}
			
			// The short period must be strictly less than the long one; equal periods are
			// rejected.
			if (shortPeriod >= longPeriod)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒶᒪᒬᒭᒣᒉᒽᓑᓎᒉᒐᓕᓘᓗᓐᒹᓎᓛᓒᓘᓍᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒐᓜᓑᓘᓛᓝᒹᓎᓛᓒᓘᓍᒐ"));
            }
			
			// Uses <=, so args must be strictly longer than longPeriod+signalPeriod-1. Long 26 and
			// signal 9 need at least 35 values.
			if (args.Length <= longPeriod + signalPeriod - 1)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒷᓘᓝᒉᓎᓗᓘᓞᓐᓑᒉᓒᓗᓙᓞᓝᒉᓍᓊᓝᓊᒉᓒᓗᒉᒐᓊᓛᓐᓜᒐᒉᓊᓛᓛᓊᓢᒉᓝᓘᒉᓌᓊᓕᓌᓞᓕᓊᓝᓎᒉᒶᒪᒬᒭᒗ"));
            }

			validResultsForMACD = new System.Collections.BitArray(args.Length, true);
			validResultsForSignalLine = new System.Collections.BitArray(args.Length, true);
			
            int i;
			for (i = 0; i < longPeriod - 1; i++)
			{
                validResultsForMACD[i] = false;
			}
			
			// The signal line adds its own signalPeriod-1 warm-up after the MACD line's first
			// valid index.
			for (i = 0; i < longPeriod + signalPeriod - 2; i++)
			{
                validResultsForSignalLine[i] = false;
            }

			double[] shortEMA = new double[args.Length];
            double[] longEMA = new double[args.Length];
			
			double K;
			
			shortEMA[0] = args[0];
			K = 2.0 / ((double)shortPeriod + 1.0);
			for (i = 1; i < args.Length; i++)
			{
                shortEMA[i] = (args[i]) * K + shortEMA[i - 1] * (1.0 - K);
			}
			
			longEMA[0] = args[0];
			K = 2.0 / ((double)longPeriod + 1.0);
			for (i = 1; i < args.Length; i++)
			{
                longEMA[i] = (args[i]) * K + longEMA[i - 1] * (1.0 - K);
            }
			
			// Reuses the short-EMA storage for the MACD line; the loop starts at longPeriod-1, so
			// earlier slots are not subtracted.
			for (i = longPeriod - 1; i < args.Length; i++)
			{
                shortEMA[i] = shortEMA[i] - longEMA[i];
			}

            double[] signalLine = new double[args.Length];
            // Seeds the signal EMA with the first valid MACD value instead of args[0], so the
            // signal never mixes in warm-up slots.
            signalLine[longPeriod - 1] = shortEMA[longPeriod - 1];
			K = 2.0 / ((double)signalPeriod + 1.0);
			for (i = longPeriod; i < args.Length; i ++)
			{

                signalLine[i] = (shortEMA[i]) * K + signalLine[i - 1] * (1.0 - K);
			}
            
            double[][] results = new double[2][];
            results[0] = shortEMA;
            results[1] = signalLine;
			
			return results;
		}
		
        
		/// <summary>
		/// Returns the per-bar mean of open, close, high and low. All four arrays must match open's
		/// length.
		/// </summary>
		public static double[] AveragePrice(double[] open, double[] close, double[] high, double[] low)
		{

            ArrayValidator.EnsureNonEmpty(open);
            ArrayValidator.EnsureNonEmpty(close);
            ArrayValidator.EnsureNonEmpty(high);
            ArrayValidator.EnsureNonEmpty(low);
            
            if (open.Length != high.Length || open.Length != low.Length || open.Length != close.Length)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒽᓑᓎᒉᒐᓘᓙᓎᓗᒐᒕᒐᓌᓕᓘᓜᓎᒐᒕᒐᓑᓒᓐᓑᒐᒕᒉᓊᓗᓍᒉᒐᓕᓘᓠᒐᒉᓊᓛᓛᓊᓢᓜᒉᓜᓑᓘᓞᓕᓍᒉᓑᓊᓟᓎᒉᓎᓚᓞᓊᓕᒉᓍᓒᓖᓎᓗᓜᓒᓘᓗᓜᒗ"));
            }
			
			double[] results = new double[open.Length];
			
			for (int i = 0; i<results.Length; i++)
			{
                results[i] = (open[i] + close[i] + high[i] + low[i]) / 4.0;
            }
			
			return results;
		}

        
		/// <summary>
		/// Computes 100·(close − lowest low)/(highest high − lowest low) over a trailing window,
		/// with no validity flags. For the first period indices the window grows from index 0
		/// instead, so every index gets a value. Example: highest high 10, lowest low 6, close 9
		/// gives 75.
		/// </summary>
		public static double[] StochasticOscillator(double[] close, double[] high, double[] low, int period)
		{

            ArrayValidator.EnsureNonEmpty(close);
            ArrayValidator.EnsureNonEmpty(high);
            ArrayValidator.EnsureNonEmpty(low);
            
            if (close.Length != high.Length || close.Length != low.Length)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒽᓑᓎᒉᒐᓌᓕᓘᓜᓎᒐᒕᒐᓑᓒᓐᓑᒐᒕᒉᓊᓗᓍᒉᒐᓕᓘᓠᒐᒉᓊᓛᓛᓊᓢᓜᒉᓜᓑᓘᓞᓕᓍᒉᓑᓊᓟᓎᒉᓎᓚᓞᓊᓕᒉᓍᓒᓖᓎᓗᓜᓒᓘᓗᓜᒗ"));
            }

            if (period <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓙᓎᓛᓒᓘᓍᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
            }

			if (close.Length < period)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒲᓗᓜᓞᓏᓏᓒᓌᓒᓎᓗᓝᒉᓒᓗᓙᓞᓝᒉᓍᓊᓝᓊᒉᓝᓘᒉᓌᓊᓕᓌᓞᓕᓊᓝᓎᒉᒼᓝᓘᓌᓑᓊᓜᓝᓒᓌᒉᒸᓜᓌᓒᓕᓕᓊᓝᓘᓛᒗ"));
            }

            double[] results = new System.Double[close.Length];
			
			double min = 0.0, max = 0.0;
			
			for (int i = 0; i < period; i++)
			{
				// max is reset to high[0] on each i, so the scan covers high[0..i]; at i=period-1
				// this is already the full window.
				max = high[0];
                for (int j = 0; j <= i; j++)
				{
                    if (max < high[j])
					{
                        max = high[j];
					}
				}
                
				min = low[0];
                for (int j = 0; j <= i; j++)
				{
                    if (min > low[j])
					{
                        min = low[j];
					}
				}
				
				results[i] = (100.0 * ((close[i] - min) / (max - min)));
                // A flat window with close equal to it gives 0/0; that NaN is stored as 0.
                if (double.IsNaN(results[i]))
				{
                    results[i] = 0.0;
				}
            }
			
			// From index period on, each window high[i-period+1..i] and low[i-period+1..i] is
			// rescanned in full, which costs about n·period comparisons.
			for (int i = period; i < results.Length; i++)
			{
				max = high[i - period + 1];
				for (int j = i - period + 1; j < i + 1; j++)
				{
					if (max < high[j])
					{
						max = high[j];
					}
				}
				
				min = low[i - period + 1];
				for (int j = i - period + 1; j < i + 1; j++)
				{
					if (min > low[j])
					{
						min = low[j];
					}
				}

                results[i] = (100.0 * ((close[i] - min) / (max - min)));
                if (double.IsNaN(results[i]))
				{
                    results[i] = 0.0;
				}
			}
			
			return results;
		}

        
		/// <summary>
		/// Full stochastic: jmax and jmin hold the highest high and lowest low over each kPeriod
		/// window. Close−jmin and jmax−jmin are summed over kSlowingPeriod bars (1 or 3), and
		/// K=100·ratio. The tail of K from its first valid index is smoothed by the chosen average
		/// into D. Returns {K, D}. Any other slowing value ends at the final throw.
		/// </summary>
		public static double[][] StochasticOscillator(double[] close, double[] high, double[] low, int kPeriod, int kSlowingPeriod, int dPeriod, TypeOfMA typeOfMA, out System.Collections.BitArray validResultsForD, out System.Collections.BitArray validResultsForK)
		{

            ArrayValidator.EnsureNonEmpty(close);
            ArrayValidator.EnsureNonEmpty(high);
            ArrayValidator.EnsureNonEmpty(low);
            
            if (close.Length != high.Length || close.Length != low.Length)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒽᓑᓎᒉᒐᓌᓕᓘᓜᓎᒐᒕᒐᓑᓒᓐᓑᒐᒕᒉᓊᓗᓍᒉᒐᓕᓘᓠᒐᒉᓊᓛᓛᓊᓢᓜᒉᓜᓑᓘᓞᓕᓍᒉᓑᓊᓟᓎᒉᓎᓚᓞᓊᓕᒉᓍᓒᓖᓎᓗᓜᓒᓘᓗᓜᒗ"));
            }
            // Zero is accepted here for kSlowingPeriod and dPeriod; the switch below accepts only
            // 1 and 3 for kSlowingPeriod.
            if (kPeriod <= 0 || kSlowingPeriod < 0 || dPeriod < 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓔᒹᓎᓛᓒᓘᓍᒐᒕᒉᒐᓔᒼᓕᓘᓠᓒᓗᓐᒹᓎᓛᓒᓘᓍᒐᒉᓊᓗᓍᒉᒐᓍᒹᓎᓛᓒᓘᓍᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᓜᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
			}
			
			switch (kSlowingPeriod)
			{
				case 1:
				case 3:
                    // Example: kPeriod 5, slowing 3 and dPeriod 3 need at least 9 closes.
                    int initPeriod = kPeriod + kSlowingPeriod + dPeriod - 2;
					if (close.Length < initPeriod)
					{
                        throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒲᓗᓜᓞᓏᓏᓒᓌᓒᓎᓗᓝᒉᓒᓗᓙᓞᓝᒉᓍᓊᓝᓊᒉᓝᓘᒉᓌᓊᓕᓌᓞᓕᓊᓝᓎᒉᒼᓝᓘᓌᓑᓊᓜᓝᓒᓌᒉᒸᓜᓌᓒᓕᓕᓊᓝᓘᓛᒗ"));
                    }

                    double[] k = new double[close.Length];
					
					double min = 0.0, max = 0.0;
                    validResultsForD = new System.Collections.BitArray(close.Length, true);
                    validResultsForK = new System.Collections.BitArray(close.Length, true);
					
					int m;
					// D becomes valid at K's first valid index plus dPeriod-1, which is
					// kPeriod+kSlowingPeriod+dPeriod-3. K becomes valid at
					// kPeriod+kSlowingPeriod-2: kPeriod+1 for slowing 3 and kPeriod-1 for slowing
					// 1.
					for (m = 0; m < kPeriod + kSlowingPeriod + dPeriod - 3; m++)
					{
                        validResultsForD[m] = false;
					}
					for (m = 0; m < kPeriod + kSlowingPeriod - 2; m++)
					{
                        validResultsForK[m] = false;
					}
					double[] jmin = new System.Double[close.Length];
					double[] jmax = new System.Double[close.Length];
					
					// Index m's window is [m-kPeriod+1, m]; slots before kPeriod-1 stay zero in
					// jmax and jmin.
					for (m = kPeriod - 1; m < k.Length; m++)
					{
						max = high[m - kPeriod + 1];
						for (int i = m - kPeriod + 1; i <= m; i++)
						{
							if (max < high[i])
							{
								max = high[i];
							}
						}
						jmax[m] = max;
						
						min = low[m - kPeriod + 1];
						for (int i = m - kPeriod + 1; i <= m; i++)
						{
							if (min > low[i])
							{
								min = low[i];
							}
						}
						jmin[m] = min;
					}
					
					double[] sumClosejmin = new System.Double[close.Length];
					double[] sumjmaxjmin = new System.Double[close.Length];
					
					int kkk, i2, j;
					if (kSlowingPeriod == 3)
					{
                        // Starts at kPeriod+1, so the three summed bars all lie at or after
                        // kPeriod-1, where jmin and jmax are filled.
                        for (kkk = kPeriod - 2 + kSlowingPeriod; kkk < jmin.Length; kkk++)
						{
							for (i2 = kkk - kSlowingPeriod + 1; i2 <= kkk; i2++)
							{
                                sumClosejmin[kkk] += close[i2] - jmin[i2];
								sumjmaxjmin[kkk] += jmax[i2] - jmin[i2];
							}
						}
					}
					else
					{
						for (j = kPeriod - 1; j < jmin.Length; j++)
						{
                            sumClosejmin[j] += close[j] - jmin[j];
							sumjmaxjmin[j] += jmax[j] - jmin[j];
						}
					}
					
					int begindPeriod = 0;
					if (kSlowingPeriod == 3)
					{
						begindPeriod = kPeriod - 2 + kSlowingPeriod;
					}
					else
					{
						begindPeriod = kPeriod - 1;
					}
					
                    double[] kresults = new System.Double[close.Length];
					for (int jj = begindPeriod; jj < sumClosejmin.Length; jj++)
					{
                        kresults[jj] = 100.0 * (sumClosejmin[jj] / sumjmaxjmin[jj]);
						// The check runs after the division and overwrites any 0/0 or x/0 outcome
						// with 0 when the range sum is zero.
						if (sumjmaxjmin[jj] == 0)
						{
                            kresults[jj] = 0;
						}
					}
					
					double[] kSlowingArgs = new System.Double[close.Length - begindPeriod];
                    // kSlowingArgs holds exactly the K values from begindPeriod on, so the
                    // smoothing sees no leading zeros.
                    CopyFromOffset(kresults, kSlowingArgs, begindPeriod);
					
					System.Collections.BitArray s = null;
					double[] d = null;
					
					switch (typeOfMA)
					{
						case TypeOfMA.SimpleMovingAverage: 
							d = SimpleMovingAverage(kSlowingArgs, dPeriod, out s);
							break;
						
						case TypeOfMA.ModifiedMovingAverage: 
							d = ModifiedMovingAverage(kSlowingArgs, dPeriod, out s);
							break;
						
						case TypeOfMA.LinearMovingAverage: 
							// This case uses WeightedMovingAverage, which gives the same result as
							// LinearMovingAverage.
							d = WeightedMovingAverage(kSlowingArgs, dPeriod, out s);
							break;
						
						case TypeOfMA.ExponentialMovingAverage: 
							d = ExponentialMovingAverage(kSlowingArgs, dPeriod, out s);
							break;
						
					}
					
                    double[] dresults = new System.Double[close.Length];
					// Writing d at begindPeriod aligns D index j with K index j+begindPeriod.
					// Slots before it stay zero.
					d.CopyTo(dresults, begindPeriod);
					
					double[][] results = new double[2][];
					results[0] = kresults;
					results[1] = dresults;
					return results;
			}
			// Reached for any kSlowingPeriod other than 1 or 3.
			throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᔸᕉᕙᕉᕕᕎᕛᕙᒉᓔᒼᓕᓘᓠᓒᓗᓐᒹᓎᓛᓒᓘᓍᒉᕕᕗᕏᕎᕛᒉᕘᕙᕑᕖᕑᕕᕉᕛᕥᒉᕛᕗᕔᕥᕓᕗᒉᕐᕖᕉᕠᕎᕖᕑᕨᒉᒐᒚᒐᒉᕑᕔᕑᒉᒐᒜᒐ"));
		}
		
        
		/// <summary>
		/// Runs the simple stochastic with period1, then smooths it with period2 using the chosen
		/// average. The returned flags come only from that smoothing, so the first period2-1 slots
		/// are marked invalid.
		/// </summary>
		public static double[] DStochastic(double[] close, double[] high, double[] low, int period1, int period2, TypeOfMA typeOfMA, out System.Collections.BitArray validResults)
		{
            ArrayValidator.EnsureNonEmpty(close);
            ArrayValidator.EnsureNonEmpty(high);
            ArrayValidator.EnsureNonEmpty(low);
            
            if (close.Length != high.Length || close.Length != low.Length)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒽᓑᓎᒉᒐᓌᓕᓘᓜᓎᒐᒕᒐᓑᓒᓐᓑᒐᒕᒉᓊᓗᓍᒉᒐᓕᓘᓠᒐᒉᓊᓛᓛᓊᓢᓜᒉᓜᓑᓘᓞᓕᓍᒉᓑᓊᓟᓎᒉᓎᓚᓞᓊᓕᒉᓍᓒᓖᓎᓗᓜᓒᓘᓗᓜᒗ"));
			}
            
            if (period1 <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓙᓎᓛᓒᓘᓍᒚᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
			}

            if (period2 <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓙᓎᓛᓒᓘᓍᒛᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
			}

            // Both periods are held to 2·period-1 inputs; period 5 needs 9.
            if (close.Length < (period1 * 2 - 1) || close.Length < (period2 * 2 - 1))
            {
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒲᓗᓜᓞᓏᓏᓒᓌᓒᓎᓗᓝᒉᓒᓗᓙᓞᓝᒉᓍᓊᓝᓊᒉᓝᓘᒉᓌᓊᓕᓌᓞᓕᓊᓝᓎᒉᒐᒭᒐᒉᒼᓝᓘᓌᓑᓊᓜᓝᓒᓌᒗ"));
			}

			// Only typeOfMA values whose integer is 1 to 4 pass.
			if ((int)typeOfMA >= 5 || (int)typeOfMA <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓝᓢᓙᓎᒸᓏᒶᒪᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓊᓢᒉᓑᓊᓟᓎᒉᓘᓗᓕᓢᒉᓝᓑᓎᒉᓟᓊᓕᓞᓎᓜᒉᒚᒕᒉᒛᒕᒉᒜᒉᓘᓛᒉᒝᒗ"));
			}
			
			validResults = new System.Collections.BitArray(close.Length, true);
			 
            double[] dresults = new System.Double[close.Length];
			switch (typeOfMA)
			{
				case TypeOfMA.SimpleMovingAverage: 
					// The out flags from the smoothing call replace the array allocated above.
					dresults = SimpleMovingAverage(StochasticOscillator(close, high, low, period1), period2, out validResults);
					break;
				
				case TypeOfMA.ModifiedMovingAverage: 
					dresults = ModifiedMovingAverage(StochasticOscillator(close, high, low, period1), period2, out validResults);
					break;
				
				case TypeOfMA.LinearMovingAverage: 
					dresults = WeightedMovingAverage(StochasticOscillator(close, high, low, period1), period2, out validResults);
					break;
				
				case TypeOfMA.ExponentialMovingAverage: 
					dresults = ExponentialMovingAverage(StochasticOscillator(close, high, low, period1), period2, out validResults);
					break;
				
			}
			
			return dresults;
		}

        
		/// <summary>
		/// Returns one number, the spread between the whole series' Max and Min.
		/// </summary>
		public static double Range(double[] args)
		{

            ArrayValidator.EnsureNonEmpty(args);
			
            return (StatisticalEngine.Max(args) - StatisticalEngine.Min(args));
		}

        
		/// <summary>
		/// Positive direction indicator. Each bar's positive move is high[i]-high[i-1] when it is
		/// positive and either low did not fall or the rise is at least the fall. Both these moves
		/// and the true range are Wilder-summed, and each index from period on gets 100·sum/range
		/// rounded half up. Earlier slots keep raw moves but are flagged invalid.
		/// </summary>
		public static double[] PositiveDirection(double[] close, double[] high, double[] low, int period, out System.Collections.BitArray validResults)
		{

            ArrayValidator.EnsureNonEmpty(close);
            ArrayValidator.EnsureNonEmpty(high);
            ArrayValidator.EnsureNonEmpty(low);
            
            if (period <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓙᓎᓛᓒᓘᓍᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
            }
            
            if (close.Length != high.Length || close.Length != low.Length)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒽᓑᓎᒉᒐᓌᓕᓘᓜᓎᒐᒕᒐᓑᓒᓐᓑᒐᒕᒉᓊᓗᓍᒉᒐᓕᓘᓠᒐᒉᓊᓛᓛᓊᓢᓜᒉᓜᓑᓘᓞᓕᓍᒉᓑᓊᓟᓎᒉᓎᓚᓞᓊᓕᒉᓍᓒᓖᓎᓗᓜᓒᓘᓗᓜᒗ"));
			}
			
			// Index 0 has no previous bar, so at least period+1 values are needed.
			if (close.Length - 1 < period)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒲᓗᓜᓞᓏᓏᓒᓌᓒᓎᓗᓝᒉᓒᓗᓙᓞᓝᒉᓍᓊᓝᓊᒉᓝᓘᒉᓌᓊᓕᓌᓞᓕᓊᓝᓎᒉᒹᓘᓜᓒᓝᓒᓟᓎᒉᒭᓒᓛᓎᓌᓝᓒᓘᓗᒉᒲᓗᓍᓒᓌᓊᓝᓘᓛᒗ"));
            }
			
			validResults = new System.Collections.BitArray(close.Length, true);


            int i;
			for (i = 0; i < period; i++)
			{
                validResults[i] = false;
			}

            double[] results = new System.Double[high.Length];
            
            double[] tr = new System.Double[high.Length];
            
            double[] dip = new System.Double[high.Length];
            
            double[] tr14 = new System.Double[high.Length];
            
            double[] ndm = new System.Double[high.Length];
			
			double numUpMos = 0.0;
			double numDownMos = 0.0;
			
			for (i = 1; i < high.Length; i++)
			{
				// Because && short-circuits, numDownMos is assigned only when the high rose; the
				// second test also requires a rise, so a stale value from an earlier bar is never
				// used.
				if ((numUpMos = high[i] - high[i - 1]) > 0 && (numDownMos = low[i] - low[i - 1]) >= 0)
				{
                    results[i] = numUpMos;
					continue;
				}
				if ((numUpMos > 0) && numUpMos >= System.Math.Abs(numDownMos))
				{
                    results[i] = numUpMos;
				}
			}
			
			tr = TrueRange(high, low, close);
			
			// WilderSum turns both series into running totals on the same period, so their ratio
			// compares like with like.
			tr14 = WilderSum(tr, period);
			
			ndm = WilderSum(results, period);
			
			for (i = period; i < results.Length; i++)
			{
                // Adding 0.5 and casting to int rounds half up for these non-negative values.
                // Example: 3.2/16·100=20, +0.5 truncates to 20.
                results[i] = (int)(ndm[i] / tr14[i] * 100 + 0.5);
			}
			
			return results;
		}

        
		/// <summary>
		/// Mirror of PositiveDirection. Each bar's negative move is |low[i]-low[i-1]| when low fell
		/// and either high did not rise or the fall is at least the rise. Both these moves and the
		/// true range are then Wilder-summed and rounded.
		/// </summary>
		public static double[] NegativeDirection(double[] close, double[] high, double[] low, int period, out System.Collections.BitArray validResults)
		{
            ArrayValidator.EnsureNonEmpty(close);
            ArrayValidator.EnsureNonEmpty(high);
            ArrayValidator.EnsureNonEmpty(low);
            
            if (period <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓙᓎᓛᓒᓘᓍᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
            }
            
            if (close.Length != high.Length || close.Length != low.Length)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒽᓑᓎᒉᒐᓌᓕᓘᓜᓎᒐᒕᒐᓑᓒᓐᓑᒐᒕᒉᓊᓗᓍᒉᒐᓕᓘᓠᒐᒉᓊᓛᓛᓊᓢᓜᒉᓜᓑᓘᓞᓕᓍᒉᓑᓊᓟᓎᒉᓎᓚᓞᓊᓕᒉᓍᓒᓖᓎᓗᓜᓒᓘᓗᓜᒗ"));
			}
			
			if (close.Length - 1 < period)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒲᓗᓜᓞᓏᓏᓒᓌᓒᓎᓗᓝᒉᓒᓗᓙᓞᓝᒉᓍᓊᓝᓊᒉᓝᓘᒉᓌᓊᓕᓌᓞᓕᓊᓝᓎᒉᒷᓎᓐᓊᓝᓒᓟᓎᒉᒭᓒᓛᓎᓌᓝᓒᓘᓗᒉᒲᓗᓍᓒᓌᓊᓝᓘᓛᒗ"));
            }
			
			validResults = new System.Collections.BitArray(close.Length, true);
			
            int i;
			for (i = 0; i < period; i++)
			{
                validResults[i] = false;
			}

            double[] results = new System.Double[high.Length];
            
            double[] tr = new System.Double[high.Length];
            
            double[] dim = new System.Double[high.Length];
            
            double[] tr14 = new System.Double[high.Length];
            
            double[] ndm = new System.Double[high.Length];
			
			double numUpMos = 0.0;
			double numDownMos = 0.0;
			
			for (i = 1; i < high.Length; i++)
			{
				// numUpMos is assigned only when low fell, because && short-circuits; the second
				// test also requires a fall, so its stale value never decides the result.
				if ((numDownMos = low[i] - low[i - 1]) < 0 && (numUpMos = high[i] - high[i - 1]) <= 0)
				{
                    results[i] = System.Math.Abs(numDownMos);
					continue;
				}
				if ((numDownMos < 0 && System.Math.Abs(numDownMos) >= numUpMos))
				{
                    results[i] = System.Math.Abs(numDownMos);
                }
			}
			
			tr = TrueRange(high, low, close);
			
			tr14 = WilderSum(tr, period);
			
			ndm = WilderSum(results, period);
			
			for (i = period; i < results.Length; i++)
			{
                results[i] = (int)(ndm[i] / tr14[i] * 100 + 0.5);
            }
			
			return results;
		}
		
        
		/// <summary>
		/// Directional movement index: the two direction series are combined by nested MathEngine
		/// calls (Sub, Abs, Add, Div, Mult with 100). Both direction calls clear the same first
		/// period flags, so keeping the second call's flags loses nothing.
		/// </summary>
		public static double[] DirectionalMovementIndex(double[] close, double[] high, double[] low, int period, out System.Collections.BitArray validResults)
		{
            ArrayValidator.EnsureNonEmpty(close);
            ArrayValidator.EnsureNonEmpty(high);
            ArrayValidator.EnsureNonEmpty(low);
            
            if (period <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓙᓎᓛᓒᓘᓍᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
            }
            
            if (close.Length != high.Length || close.Length != low.Length)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒽᓑᓎᒉᒐᓌᓕᓘᓜᓎᒐᒕᒐᓑᓒᓐᓑᒐᒕᒉᓊᓗᓍᒉᒐᓕᓘᓠᒐᒉᓊᓛᓛᓊᓢᓜᒉᓜᓑᓘᓞᓕᓍᒉᓑᓊᓟᓎᒉᓎᓚᓞᓊᓕᒉᓍᓒᓖᓎᓗᓜᓒᓘᓗᓜᒗ"));
			}
			
			if (close.Length - 1 < period)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒲᓗᓜᓞᓏᓏᓒᓌᓒᓎᓗᓝᒉᓒᓗᓙᓞᓝᒉᓍᓊᓝᓊᒉᓝᓘᒉᓌᓊᓕᓌᓞᓕᓊᓝᓎᒉᒭᓒᓛᓎᓌᓝᓒᓘᓗᓊᓕᒉᒶᓘᓟᓎᓖᓎᓗᓝᒉᒲᓗᓍᓎᓡᒗ"));
            }
			
			validResults = new System.Collections.BitArray(close.Length, true);


            double[] ndiResults = PositiveDirection(close, high, low, period, out validResults);


            double[] pdiResults = NegativeDirection(close, high, low, period, out validResults);


			return MathEngine.Mult(MathEngine.Div(MathEngine.Abs(MathEngine.Sub(ndiResults, pdiResults)), MathEngine.Add(ndiResults, pdiResults)), 100);
		}

        
		/// <summary>
		/// Average directional index: the directional index's valid tail is smoothed over period2
		/// by a simple average when isSMA is true, otherwise by the Wilder average. The result is
		/// written back at the same offset, with validity merged there.
		/// </summary>
		public static double[] AverageDirectionalMovementIndex(double[] close, double[] high, double[] low, int period1, int period2, out System.Collections.BitArray validResults, bool isSMA)
		{
            ArrayValidator.EnsureNonEmpty(close);
            ArrayValidator.EnsureNonEmpty(high);
            ArrayValidator.EnsureNonEmpty(low);

            if (period1 <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓙᓎᓛᓒᓘᓍᒚᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
			}

            if (period2 <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓙᓎᓛᓒᓘᓍᒛᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
			}
			
			if (close.Length != high.Length || close.Length != low.Length)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒽᓑᓎᒉᒐᓌᓕᓘᓜᓎᒐᒕᒐᓑᓒᓐᓑᒐᒕᒉᓊᓗᓍᒉᒐᓕᓘᓠᒐᒉᓊᓛᓛᓊᓢᓜᒉᓜᓑᓘᓞᓕᓍᒉᓑᓊᓟᓎᒉᓎᓚᓞᓊᓕᒉᓍᓒᓖᓎᓗᓜᓒᓘᓗᓜᒗ"));
			}
			
			// Needs period1+1 values for the direction series and at least 2·period2 values.
			if (close.Length - 1 < period1 || close.Length < period2 * 2)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒲᓗᓜᓞᓏᓏᓒᓌᓒᓎᓗᓝᒉᓒᓗᓙᓞᓝᒉᓍᓊᓝᓊᒉᓝᓘᒉᓌᓊᓕᓌᓞᓕᓊᓝᓎᒉᒪᓟᓎᓛᓊᓐᓎᒉᒭᓒᓛᓎᓌᓝᓒᓘᓗᓊᓕᒉᒶᓘᓟᓎᓖᓎᓗᓝᒉᒲᓗᓍᓎᓡᒗ"));
            }


			validResults = new System.Collections.BitArray(close.Length, true);
			
			double[] results = DirectionalMovementIndex(close, high, low, period1, out validResults);
			
			// numResults equals period1, the directional index's invalid prefix, so the smoothing
			// starts at its first real value.
			int numResults = 0;
			int i;
			for (i = 0; i < validResults.Length; i++)
			{
				if (!validResults[i])
					numResults++;
			}
			double[] arg = new double[results.Length - numResults];
			
			CopyFromOffset(results, arg, numResults);
			
			System.Collections.BitArray r;
			if (isSMA)
			{
				arg = SimpleMovingAverage(arg, period2, out r);
			}
			else
			{
				arg = WilderMovingAverage(arg, period2, out r);
			}
			
			CopyValidity(r, validResults, numResults);
			
			arg.CopyTo(results, numResults);

            return results;
		}

        
        /// <summary>
        /// The middle band is the simple average. The top and bottom bands add and subtract
        /// deviation times the window standard deviation. A deviation of 0 makes all three bands
        /// equal.
        /// </summary>
        public static void BollingerBands(double[] args, int period, double deviation, out System.Collections.BitArray validResults, out double[] topCurvePoints, out double[] middleCurvePoints, out double[] bottomCurvePoints)
		{

            ArrayValidator.EnsureNonEmpty(args);
			
            if (period <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓙᓎᓛᓒᓘᓍᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
			}
			
			if (args.Length < period)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒲᓗᓜᓞᓏᓏᓒᓌᓒᓎᓗᓝᒉᓒᓗᓙᓞᓝᒉᓍᓊᓝᓊᒉᓝᓘᒉᓌᓊᓕᓌᓞᓕᓊᓝᓎᒉᒫᓘᓕᓕᓒᓗᓐᓎᓛᒉᓋᓊᓗᓍᓜᒗ"));
			}
			
			if (deviation < 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓍᓎᓟᓒᓊᓝᓒᓘᓗᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒙ"));
            }

			validResults = new System.Collections.BitArray(args.Length, true);
			
            middleCurvePoints = SimpleMovingAverage(args, period, out validResults);
			
			if (middleCurvePoints == null)
			{
                throw new System.ApplicationException(StringDecoder.a("ᒪᓗᒉᓒᓗᓝᓎᓛᓗᓊᓕᒉᓎᓛᓛᓘᓛᒉᓒᓗᒉᒫᓘᓕᓕᓒᓗᓐᓎᓛᒉᓋᓊᓗᓍᓜᒉᓌᓊᓕᓌᓞᓕᓊᓝᓒᓘᓗᒗ"));
            }
			
            topCurvePoints = new System.Double[args.Length];
            bottomCurvePoints = new System.Double[args.Length];

            // Copying first means the bands' leading invalid slots hold the middle band's zeros.
            middleCurvePoints.CopyTo(topCurvePoints, 0);
            middleCurvePoints.CopyTo(bottomCurvePoints, 0);

			double[] standDev = StatisticalEngine.Stdev(args, period);

			for (int i = period - 1; i < topCurvePoints.Length; i++)
			{
				// Reads standDev at i-period+1, so entry j of Stdev's output is taken as the
				// window ending at args index j+period-1.
				double dev = deviation * standDev[i - period + 1];
				
				topCurvePoints[i] = middleCurvePoints[i] + dev;
				bottomCurvePoints[i] = middleCurvePoints[i] - dev;
			}
		}

        
        /// <summary>
        /// The middle band is the simple average, and the outer bands scale it by 1±shift/100.
        /// Example: shift 2.5 gives factors 1.025 and 0.975. A negative shift is not rejected and
        /// places the top band below the middle. Leading invalid slots of the outer bands stay
        /// zero.
        /// </summary>
        public static void Envelopes(double[] args, int period, double shift, out System.Collections.BitArray validResults, out double[] topCurvePoints, out double[] middleCurvePoints, out double[] bottomCurvePoints)
		{
            ArrayValidator.EnsureNonEmpty(args);
			
            if (period <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓙᓎᓛᓒᓘᓍᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
			}
			
			if (args.Length < period)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒲᓗᓜᓞᓏᓏᓒᓌᓒᓎᓗᓝᒉᓒᓗᓙᓞᓝᒉᓍᓊᓝᓊᒉᓝᓘᒉᓌᓊᓕᓌᓞᓕᓊᓝᓎᒉᒮᓗᓟᓎᓕᓘᓙᓎᓜ"));
            }
			
			validResults = new System.Collections.BitArray(args.Length, true);
			
            middleCurvePoints = SimpleMovingAverage(args, period, out validResults);
			
			if (middleCurvePoints == null)
			{
                throw new System.ApplicationException(StringDecoder.a("ᒪᓗᒉᓒᓗᓝᓎᓛᓗᓊᓕᒉᓎᓛᓛᓘᓛᒉᓒᓗᒉᒮᓗᓟᓎᓕᓘᓙᓎᓜᒉᓌᓊᓕᓌᓞᓕᓊᓝᓒᓘᓗ"));
			}
			
            topCurvePoints = new System.Double[args.Length];
            bottomCurvePoints = new System.Double[args.Length];
			double percent = shift / 100.0;
			double topChannel = 1.0 + percent;
			double botChannel = 1.0 - percent;
			for (int i = period - 1; i < topCurvePoints.Length; i++)
			{
				topCurvePoints[i] = middleCurvePoints[i] * topChannel;
				bottomCurvePoints[i] = middleCurvePoints[i] * botChannel;
			}
		}

        
		/// <summary>
		/// Seeds with the mean of the first period values at index period-1. Each later value is
		/// args[i]/period + previous·(period-1)/period, and every value is rounded half up to an
		/// integer. Example: period 3, first values {2,4,6} give 4; a next value of 7 gives
		/// 7/3+4·2/3=5.
		/// </summary>
		private static double[] WilderMovingAverage(double[] args, int period, out System.Collections.BitArray validResultsForED)
		{
            ArrayValidator.EnsureNonEmpty(args);
            
            if (period <= 0)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓙᓎᓛᓒᓘᓍᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
			}
			if (args.Length < period)
			{
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒲᓗᓜᓞᓏᓏᓒᓌᓒᓎᓗᓝᒉᓒᓗᓙᓞᓝᒉᓍᓊᓝᓊᒉᓝᓘᒉᓌᓊᓕᓌᓞᓕᓊᓝᓎᒉᓀᓒᓕᓍᓎᓛᒉᒶᓘᓟᓒᓗᓐᒉᒪᓟᓎᓛᓊᓐᓎᒗ"));
			}

			validResultsForED = new System.Collections.BitArray(args.Length, true);
			
            int i;
			for (i = 0; i < period - 1; i++)
			{
                validResultsForED[i] = false;
			}


            double[] results = new System.Double[args.Length];
			
			double[] sma = new System.Double[period];
			
            // Copies just the first window so the simple average yields its mean at index period-1
            // and zeros before it.
            CopyRange(args, sma, 0, period);
			System.Collections.BitArray r;
			sma = SimpleMovingAverage(sma, period, out r);
			sma.CopyTo(results, 0);
			// The seed is rounded like every later step so the recursion works on integers
			// throughout.
			results[period - 1] = (int)(results[period - 1] + 0.5);

            double K = 1.0 / ((double)period);

			double K1 = (period - 1.0) / (double)period;
            
            for (i = period; i < args.Length; i++)
            {
                results[i]=(int)(args[i] * K + results[i - 1] * K1 + 0.5);
            }
			return results;
		}
		
        
		/// <summary>
		/// For each i from 1, stores the largest of |close[i]-high[i]|, |close[i]-low[i-1]| and
		/// |high[i]-low[i-1]|, in terms of this method's parameter names; index 0 stays zero.
		/// Example: close 10, high 12, previous low 9 gives max(2,1,3)=3.
		/// </summary>
		private static double[] TrueRange(double[] close, double[] high, double[] low)
		{

            double currentdate;
			double previousdate;
			double maximumdate;
            double[] results = new System.Double[close.Length];
			
			for (int i = 1; i < close.Length; i++)
			{
				currentdate = System.Math.Abs(close[i] - high[i]);
				previousdate = System.Math.Abs(close[i] - low[i - 1]);
				maximumdate = System.Math.Abs(high[i] - low[i - 1]);
				
				if (currentdate < previousdate)
					currentdate = previousdate;
				
				if (currentdate > maximumdate)
				{
					results[i] = currentdate;
				}
				else
				{
					results[i] = maximumdate;
				}
			}
			return results;
		}
		
        
		/// <summary>
		/// The first period values are summed into index period-1; each later total keeps
		/// (period-1)/period of the previous one and adds the new value. Slots before period-1 stay
		/// zero. Example: period 3, args {0,2,4,6,3}: 6, then 6-2+6=10, then 10-10/3+3≈9.667.
		/// </summary>
		private static double[] WilderSum(double[] args, int period)
		{

            double[] results = new System.Double[args.Length];
			
			for (int i = 0; i < period; i++)
			{
				results[period - 1] += args[i];
			}
			
			for (int i = period; i < args.Length; i++)
			{
				results[i] = results[i - 1] - results[i - 1] / (double)period + args[i];
			}
			
			return results;
		}

        
		/// <summary>
		/// Copies results.Length values from args starting at startIndex. Callers size results to
		/// exactly args.Length-startIndex, the one length that passes the second check and keeps
		/// every args[i+startIndex] read in range.
		/// </summary>
		internal static void CopyFromOffset(double[] args, double[] results, int startIndex)
		{

            if (args.Length < results.Length)
			{
                throw new System.ArgumentException(StringDecoder.a("ᓜᓘᓞᓛᓜᓎᒗᒵᓎᓗᓐᓝᓑᒉᒥᒉᓍᓎᓜᓝᓒᓗᓊᓝᓒᓘᓗᒗᒵᓎᓗᓐᓝᓑᒉᓒᓗᒉᒹᓊᓛᓝᒬᓘᓙᓢᒪᓛᓛᓊᓢ"));
			}
			
			if (args.Length - startIndex > results.Length)
			{
                throw new System.ArgumentException(StringDecoder.a("ᒑᓜᓘᓞᓛᓜᓎᒗᒵᓎᓗᓐᓝᓑᒉᒖᒉᓜᓝᓊᓛᓝᒲᓗᓍᓎᓡᒲᓗᒼᓘᓞᓛᓜᓎᒒᒉᒧᒉᓍᓎᓜᓝᓒᓗᓊᓝᓒᓘᓗᒗᒵᓎᓗᓐᓝᓑᒉᓒᓗᒉᒹᓊᓛᓝᒬᓘᓙᓢᒪᓛᓛᓊᓢ"));
			}
			
			for (int i = 0; i < results.Length; i++)
			{
                results[i] = args[i + startIndex];
			}
		}

        
		/// <summary>
		/// Copies min(argumentsCount, results.Length) values from args starting at startIndex; an
		/// argumentsCount larger than results throws, and the loop stops early once argumentsCount
		/// values are written.
		/// </summary>
		private static void CopyRange(double[] args, double[] results, int startIndex, int argumentsCount)
		{

            if (args.Length < results.Length)
			{
                throw new System.ArgumentException(StringDecoder.a("ᓜᓘᓞᓛᓜᓎᒗᒵᓎᓗᓐᓝᓑᒉᒥᒉᓍᓎᓜᓝᓒᓗᓊᓝᓒᓘᓗᒗᒵᓎᓗᓐᓝᓑ"), StringDecoder.a("ᒹᓊᓛᓝᒬᓘᓙᓢᒪᓛᓛᓊᓢ"));
			}
			
			if (argumentsCount > results.Length)
			{
                throw new System.ArgumentException(StringDecoder.a("ᓌᓘᓞᓗᓝᒸᓏᒮᓕᓎᓖᓎᓗᓝᓜᒯᓘᓛᒬᓘᓙᓢᒉᒧᒉᓍᓎᓜᓝᓒᓗᓊᓝᓒᓘᓗᒗᒵᓎᓗᓐᓝᓑ"), StringDecoder.a("ᒹᓊᓛᓝᒬᓘᓙᓢᒪᓛᓛᓊᓢ"));
			}
			
			for (int i = 0; i < results.Length; i++)
			{
				if (argumentsCount - 1 < i)
				{
					break;
				}
                results[i] = args[i + startIndex];
			}
		}
		
        
		/// <summary>
		/// Writes args' flags into results from startIndex on. On a size mismatch it shows a
		/// Windows Forms message box and returns without copying instead of throwing, so callers
		/// continue with the outer flags alone.
		/// </summary>
		private static void CopyValidity(System.Collections.BitArray args, System.Collections.BitArray results, int startIndex)
		{

            if (args.Length > results.Length)
			{
                System.Windows.Forms.MessageBox.Show(StringDecoder.a("ᓜᓘᓞᓛᓜᓎᒗᒵᓎᓗᓐᓝᓑᒉᒧᒉᓍᓎᓜᓝᓒᓗᓊᓝᓒᓘᓗᒗᒵᓎᓗᓐᓝᓑ"), StringDecoder.a("ᒬᓘᓙᓢᒫᓒᓝᒪᓛᓛᓊᓢ"));
                return;
            }
			
			if (args.Length > results.Length + startIndex)
			{
                System.Windows.Forms.MessageBox.Show(StringDecoder.a("ᓜᓘᓞᓛᓜᓎᒗᒵᓎᓗᓐᓝᓑᒉᒉᒧᒉᒑᓍᓎᓜᓝᓒᓗᓊᓝᓒᓘᓗᒗᒵᓎᓗᓐᓝᓑᒉᒔᒉᓜᓝᓊᓛᓝᒲᓗᓍᓎᓡᒲᓗᒭᓎᓜᓝᓒᓗᓊᓝᓒᓘᓗᒒ"), StringDecoder.a("ᒬᓘᓙᓢᒫᓒᓝᒪᓛᓛᓊᓢ"));
                return;
            }
	
			for (int i = 0; i < args.Length; i++)
			{
                results[i + startIndex] = args[i];
			}
		}


        /// <summary>
        /// Hull average: weighted averages over half the period and over the full period are both
        /// trimmed from index period-1 and combined through Mult and Sub. The combination is then
        /// weighted-averaged over floor(sqrt(period)) and written back at period-1. Example: period
        /// 9 gives half 4, root 3 and 10 invalid slots. Period 1 gives halfPeriod 0, which
        /// WeightedMovingAverage rejects.
        /// </summary>
        public static double[] HullMovingAverage(double[] args, int period, out System.Collections.BitArray validResults)
        {

            ArrayValidator.EnsureNonEmpty(args);
            
            if (period <= 0)
            {
                throw new System.ArgumentException(StringDecoder.a("ᒽᓑᓎᒉᒐᓙᓎᓛᓒᓘᓍᒐᒉᓙᓊᓛᓊᓖᓎᓝᓎᓛᒉᓖᓞᓜᓝᒉᓋᓎᒉᒧᒦᒉᒚ"));
            }
            
            if (args.Length < period)
            {
                throw new System.ArgumentOutOfRangeException(StringDecoder.a("ᒲᓗᓜᓞᓏᓏᓒᓌᓒᓎᓗᓝᒉᓒᓗᓙᓞᓝᒉᓍᓊᓝᓊᒉᓝᓘᒉᓌᓊᓕᓌᓞᓕᓊᓝᓎᒉᓀᓒᓕᓍᓎᓛᒉᒶᓘᓟᓒᓗᓐᒉᒪᓟᓎᓛᓊᓐᓎᒗ"));
            }
            
            validResults = new System.Collections.BitArray(args.Length, true);
            
            int halfPeriod = (int)(period / 2.0);
            
            System.Collections.BitArray realTrue, realFalse;
            
            double[] wmafn = WeightedMovingAverage(args, halfPeriod, out realTrue);
            double[] wmaffn = WeightedMovingAverage(args, period, out realFalse);
            
            // Both series are cut at period-1, the longer average's first valid index, so element
            // j of each refers to the same input bar.
            double[] wmagood = new System.Double[args.Length - (period - 1)];
            CopyFromOffset(wmafn, wmagood, period - 1);
            
            double[] wmaffgood = new System.Double[args.Length - (period - 1)];
            CopyFromOffset(wmaffn, wmaffgood, period - 1);
            
            double[] multiplied = MathEngine.Mult(wmagood, 2);
            
            double[] moreSub = MathEngine.Sub(multiplied, wmaffgood);
            
            int halfSqrt = (int)System.Math.Sqrt(period);
            
            double[] results = new System.Double[args.Length];
            
            System.Collections.BitArray r;
            double[] newResults = WeightedMovingAverage(moreSub, halfSqrt, out r);
            
            // The invalid prefix is the full-period warm-up (period-1) plus the final pass's own
            // warm-up (halfSqrt-1).
            for (int i = 0; i < period + halfSqrt - 2; i++)
            {
                validResults[i] = false;
            }
            
            newResults.CopyTo(results, period - 1);
            return results;
        }
	}
}
