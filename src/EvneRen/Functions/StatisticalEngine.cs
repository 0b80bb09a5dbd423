using System;
using System.Collections;

namespace EvneRen.Functions
{
	/// <summary>
	/// Provides statistical functions over arrays of values.
	/// </summary>
	public class StatisticalEngine
	{
		/// <summary>
		/// The private constructor means the class exposes static members only and is never
		/// instantiated.
		/// </summary>
		private StatisticalEngine()
		{
		}

		/// <summary>
		/// <para>
		/// <para>Normal mean (Statistical average) the sum of all the terms div by number of terms.</para>
		/// <para>Also known as the Average.</para>
		/// </para>
		/// <para><example>Avg (1, 9, 4, 20) = (1+9+4+20) / 4</example></para>
		/// </summary>
		public static double Avg (double [] args)
		{
            // The divide by Length below relies on this check to rule out a zero divisor.
            ArrayValidator.EnsureNonEmpty (args);
            double sum = 0.0;

			for (int i = 0; i < args.Length; i++)
			{
				sum = sum + args[i];
			}

			return (sum/(double)args.Length);
		}
        

        /// <summary>
        /// <para>
        /// <para>Normal mean (Statistical average) the sum of all the terms div by number of terms.</para>
        /// <para>Also known as the Average, with averaging by the specified period.</para>
        /// </para>
        /// <para><example>Avg ([1, 9, 4, 20], 2) = [(1+9)/2, (4+20)/2]</example></para>
        /// </summary>
        public static double[]Avg (double [] args, int by)
        {
            ArrayValidator.EnsureNonEmpty (args);

            //Defensive programming, check preconditions for range setting!
            if (by <= 0)
            {
                throw new System.ArgumentException ("Param by must be greater than 0");
            }
            // Full blocks of size "by". The remainder becomes one extra, shorter block. For
            // example, 7 values by 3 give two full blocks and one block holding the last single
            // value.
            int length = args.Length / by;
            int extras = 0;
            // The assignment to extras inside the size expression has to happen before the
            // remainder branch below reads it.
            double[]result = new double[((extras = args.Length % by) != 0)? length + 1: length];
            double sum = 0.0;
            int index = 0;

			for (int i = 0; i < length; i++)
			{
                for (int j = 0; j < by; j ++)
                {
                    sum += args[index];
                    index ++;
                }
                result[i] = sum / (double) by;
                sum = 0.0;
			}

            if (extras > 0)
            {
                // When "by" is larger than the array there are no full blocks, so the single
                // result is the average of the whole array.
                if (extras == args.Length)
                {
                    result[0] = Avg (args);
                }
                else
                {
                    for (int i = args.Length - extras; i < args.Length; i++)
                    {
                        sum += args[i];
                    }

                    // The trailing block is divided by its own count, not by "by". For [1,2,3,4,5]
                    // by 2 the last entry is 5/1 = 5.
                    result[length] = sum / (double) extras;
                }
            }
            
            return result;
        }

		/// <summary>
		/// Covariance
		/// </summary>
		public static double Covariance (double [] args1, double [] args2)
		{
            ArrayValidator.EnsureNonEmpty (args1);
            ArrayValidator.EnsureNonEmpty (args2);

            //Defensive programming, arrays must be of same length
            if (args1.Length != args2.Length)
            {
                throw new System.ArgumentException ("Params args1 and args2 must have the same length");
            }


            double product=0.0;

			for (int i = 0; i < args1.Length; i++)
			{
				// Both means are recomputed on every iteration, which makes this quadratic in the
				// array length. The result divides by n, giving the population covariance.
				product += (args1[i] - Avg(args1)) * (args2[i] - Avg(args2));
			}
			return product / (double) args1.Length;
		}


		/// <summary>
		/// Variance.
		/// </summary>
		public static double Variance (double [] args)
		{
            ArrayValidator.EnsureNonEmpty (args);

			double meanValue = Avg (args);

			double variance = 0.0;

			double [] dr = new double [args.Length];

			for (int i = 0; i < args.Length; i++)
			{
				dr[i] = args[i] - meanValue;
			}

			dr = MathEngine.Pow (dr, 2.0);

			variance = Sum(dr);

			// Dividing by n, not n-1, gives the population variance. For example, [1,3] has mean 2
			// and variance (1+1)/2 = 1.
			return variance / (double) args.Length;

		}
		/// <summary>
		/// The Statistical Standard deviation
		/// </summary>
        public static double Stdev (double [] args)
        {
            ArrayValidator.EnsureNonEmpty (args);
            return System.Math.Pow (Variance (args), 0.5);
        }

        /// <summary>
        /// The Statistical Standard deviation with standard deviation computed based on the specified period.
        /// </summary>
        public static double[] Stdev (double [] args, int period)
        {
            
            ArrayValidator.EnsureNonEmpty (args);
            
            //Defensive programming, period must be greater than 0
            if (period <= 0)
            {
                throw new System.ArgumentException ("Param by must be greater than 0");
            }

            double SumOfSquares = 0;
            System.Collections.BitArray obits;
            // obits is not used afterwards. The moving averages are indexed by x below, so this
            // assumes SMAs has at least args.Length entries.
            double[] SMAs = FinancialEngine.SimpleMovingAverage (args, period, out obits);

            // Only windows that are complete produce output. For 5 values with period 3 there are
            // 3 results.
            double[] c = new double[args.Length - period + 1];
            double[] arrStdev = new double [args.Length];
            for (int x = period - 1; x < arrStdev.Length; x++)
            {
                for (int y = x - period + 1; y <= x; y++)
                {
                    // Each window is measured against its own moving average and divided by the
                    // period, which is the population form.
                    SumOfSquares += Math.Pow (args[y] - SMAs[x], 2.0);
                }
                arrStdev[x] = Math.Pow (SumOfSquares / period, 0.5);
                // The accumulator is reset for each window so that windows do not leak into each
                // other.
                SumOfSquares = 0;
            }
            FinancialEngine.CopyFromOffset (arrStdev, c, period - 1);
            return c;
        }

		/// <summary>
		/// The Statistical Correlation between 2 different sets of data
		/// </summary>
		public static double Correlation (double [] args1, double [] args2)
		{
            ArrayValidator.EnsureNonEmpty (args1);
            ArrayValidator.EnsureNonEmpty (args2);

            // Returns NaN or Infinity when either series is constant, because its standard
            // deviation is then 0.
            return Covariance (args1, args2) / (Stdev (args1) * Stdev (args2));
		}


		/// <summary>
		/// Exponentially weighted average
		/// </summary>
        /// <param name="args">the array value to apply exponentially weighted average computation</param>
		/// <param name="weight">The weight, must be between 1 and -1</param>
		public static double[] ExpAvg (double [] args, double weight)
		{
            ArrayValidator.EnsureNonEmpty (args);

            //precondition - the weight must be between 1 and -1
            if (System.Math.Abs (weight) > 1)
            {
                throw new System.ArgumentException ("Param weight must be between 1 and -1");
            }

            // The output has one fewer element than the input, and a single-element input gives an
            // empty array. Each entry blends a neighbouring pair: [a,b] with weight w gives [b*w +
            // a*(1-w)].
            double[] result = new double[args.Length-1];

			for (int i = args.Length-1; i > 0; i--)
			{
				result[i-1] = args[i] * weight + args[i-1] * (1 - weight);
			}
			return result;
		}
		/// <summary>
		/// Maximum number in the sequence
		/// </summary>
        public static double Max (double[] args)
        {
            ArrayValidator.EnsureNonEmpty (args);

            double result = args[0];

			// The loop starts at 0 and compares args[0] with itself, which has no effect on the
			// result.
			for (int i = 0; i < args.Length; i++)
			{
				if (result < args[i])
					result =  args[i];
			}

			return result;
        }

        /// <summary>
        /// The maximum number in the sequence with computation based on the specified period
        /// </summary>
        public static double[] Max (double [] args, int by)
        {
            ArrayValidator.EnsureNonEmpty (args);

            //Defensive programming, period must be greater than 0
            if (by <= 0)
            {
                throw new System.ArgumentException ("Param by must be greater than 0");
            }


            int length = args.Length / by;
            int extras = 0;
            double[] result = new double[((extras = args.Length % by) != 0) ? length + 1 : length];
            double temp;
            int index = 0;

			for (int i = 0; i < length; i++)
			{
				temp = args[index];
				for (int j = 0; j < by; j ++)
				{
					if (temp < args[index])
						temp = args[index];

					index ++;
				}
				result[i] = temp;
			}

			if (extras > 0)
			{
				if (extras == args.Length)
				{
					// When "by" exceeds the length, the one and only block is the whole array.
					result[0] = Max (args);
				}
				else
				{
					// Seeding temp with the first element of the trailing block keeps earlier
					// blocks out of its result.
					temp = args[args.Length-extras];
					for (int i = args.Length-extras; i < args.Length; i++)
					{
						if (temp < args[i])
							temp = args[i];
					}

					result[length] = temp;
				}

			}

			return result;
        }

        /// <summary>
        /// The minimum number of a sequence
        /// </summary>
        public static double Min (double[] args)
        {
            ArrayValidator.EnsureNonEmpty (args);

            double result=args[0];

			for (int i = 0; i < args.Length; i++)
			{
				if (result > args[i])
					result = args[i];
			}

			return result;
        }

        /// <summary>
        /// The minimum number of a sequence with computation based on the specified period
        /// </summary>
        public static double[] Min (double[] args, int by)
        {
            ArrayValidator.EnsureNonEmpty (args);

            //Defensive programming, period must be greater than 0
            if (by <= 0)
            {
                throw new System.ArgumentException ("Param by must be greater than 0");
            }

            int length = args.Length / by;
            int extras = 0;
            double[] result = new double[((extras = args.Length % by) != 0)? length + 1: length];
			double temp;
			int index = 0;

			for (int i = 0; i < length; i++)
			{
				temp = args[index];
				for (int j = 0; j < by; j ++)
				{
					if (temp > args[index])
						temp = args[index];

					index ++;
				}
				result[i] = temp;
			}

			if (extras > 0)
			{
				if (extras == args.Length)
				{
					result[0] = Min (args);
				}
				else
				{
					temp = args[args.Length-extras];
					for (int i = args.Length-extras; i < args.Length; i++)
					{
						if (temp > args[i])
							temp = args[i];
					}

					result[length] = temp;
				}
				
			}
            return result;
        }

        /// <summary>
        /// The median or middle number of a sequence
        /// </summary>
        /// <remarks>
        /// for a sequence 1,2,3, median is '2'
        /// for a sequence 1,2,3,4, median is '2.5'
        /// </remarks>
        public static double Median (double[] args)
        {
            ArrayValidator.EnsureNonEmpty (args);

            double temp = 0.0;

			double[] t = new double[args.Length];
			// The values are sorted in a copy, so the caller's array keeps its order.
			args.CopyTo (t, 0);

			for (int i=0; i < t.Length; i++)
			{
				for (int j=0; j < t.Length-1; j ++)
				{
					if (t[j] > t[j+1])
					{
						temp = t[j+1];
						t[j+1] = t[j];
						t[j] = temp;
					}
				}
			}

			// Even counts average the two middle values: [1,2,3,4] gives (2+3)/2 = 2.5. Odd counts
			// take the centre: [1,2,3] gives index 1, which holds 2.
			if ((t.Length % 2) == 0)
				return (t[t.Length/2 -1] + t[t.Length / 2])/2;

			return t[(t.Length+1)/2 - 1];
        }
        
        /// <summary>
        /// The Sum
        /// </summary>
        public static double Sum (double[] args)
        {
            ArrayValidator.EnsureNonEmpty (args);

            double result=0.0;

			for (int i = 0; i < args.Length; i++)
			{
				result = result + args[i];
			}

			return result;
        }

        /// <summary>
        /// The Sum based on the specified period
        /// </summary>
        public static double[] Sum (double[] args, int by)
        {
            ArrayValidator.EnsureNonEmpty (args);

            //Defensive programming, period must be greater than 0
            if (by <= 0)
            {
                throw new System.ArgumentException ("Param by must be greater than 0");
            }

            int length = args.Length / by;
            int extras = 0;
            double[] result = new double[((extras = args.Length % by) != 0)? length + 1: length];
			double temp;
			int index = 0;

			for (int i = 0; i < length; i++)
			{
				temp = 0.0;
				for (int j = 0; j < by; j ++)
				{
					temp += args[index];
					index ++;
				}
				result[i] = temp;
			}

			if (extras > 0)
			{
				if (extras == args.Length)
				{
					result[0] = Sum (args);
				}
				else
				{
					temp = 0.0;
					for (int i = args.Length-extras; i < args.Length; i++)
					{
						temp += args[i];
					}

					result[length] = temp;
				}
				
			}

			return result;
        }


        /// <summary>
        /// The geometric mean, n-th root of the product values in the 
        /// sequence
        /// </summary>
        /// <example>For a sequence 1,9,20,4
        /// gmean = (1*9*20*4)^(1/n)
        /// </example>
        public static double GeometricMean (double[] args)
        {
            ArrayValidator.EnsureNonEmpty (args);

            double product=1;

			for (int i = 0; i < args.Length; i++)
			{
				product *= args[i];
			}

			// A single negative factor with an even count, such as two values, makes the power
			// NaN. A zero factor gives 0.
			return System.Math.Pow (product, 1.0 / (double) args.Length);
        }

        /// <summary>
        /// Percentile of the numbers in the array, computed with the specified method
        /// </summary>
        public static double Percentile (double[] args, int percentile, PercentileComputingMethod percentileComputingMethod)
        {
            ArrayValidator.EnsureNonEmpty (args);

            // Both ends of the range are inclusive, and 0 is rejected.
            if (percentile > 100 || percentile < 1)
            {
                throw new System.ArgumentException ("Param percentile must be between 1 and 100");
            }

            double temp=0.0;
            double[] theArray = new double[args.Length];
            // The data is sorted in a copy, so the input order is left untouched.
            args.CopyTo (theArray, 0);
            int i, j;

            for (i = 0; i < theArray.Length; i++)
            {
                for (j = 0; j < theArray.Length - 1; j++)
                {
                    if (theArray[j] > theArray[j + 1])
                    {
                        temp = theArray[j + 1];
                        theArray[j + 1] = theArray[j];
                        theArray[j] = temp;
                    }
                }
            }

            // 100 is handled separately because several of the methods below would index past the
            // end for it.
            if (percentile == 100)
            {
                return theArray[theArray.Length - 1];
            }

            // n is the rank, with k as its whole part and d as its fraction. For 10 values at 25
            // these give n=2.5, k=2, d=0.5.
            double n = args.Length * ((double) percentile / 100);
            int k = (int) n;
            double d = n - k;


            switch (percentileComputingMethod)
            {
                case PercentileComputingMethod.WeightedAverage :
                    return PercentileComputationMethod1 (theArray, k, d);

                case PercentileComputingMethod.ObservationNumberedClosest :
                    return PercentileComputationMethod2 (theArray, k, d);

                case PercentileComputingMethod.EmpiricalDistribution :
                    return PercentileComputationMethod3 (theArray, k, d);

                case PercentileComputingMethod.WeightedAveragePlusOne :
                    // This method ranks against n+1 positions, so k and d are recomputed.
                    n = (args.Length + 1) * ((double) percentile / 100);
                    k = (int) n;
                    d = n - k;
                    return PercentileComputationMethod4 (theArray, k, d);

                case PercentileComputingMethod.EmpiricalDistributionWithAveraging :
                    return PercentileComputationMethod5 (theArray, k, d);

                case PercentileComputingMethod.LikeExcel :
                    // This method ranks against n-1 positions. For 5 values at 50 these give n=2,
                    // k=2, d=0, and the result is theArray[2].
                    n = (args.Length - 1) * ((double) percentile / 100);
                    k = (int) n;
                    d = n - k;
                    return PercentileComputationMethod6 (theArray, k, d);
                // Any unlisted enum value falls back to the averaging empirical method.
                default : 
                    return PercentileComputationMethod5 (theArray, k, d);
            }

        }

        /// <summary>
        /// 25th Percentile
        /// </summary>
        public static double Percentile25 (double[] args)
        {
            ArrayValidator.EnsureNonEmpty (args);

            // The 1-based rank in Percentile is converted to a 0-based index inside the helper
            // methods.
            return Percentile (args, 25,
                PercentileComputingMethod.EmpiricalDistributionWithAveraging);

        }

        /// <summary>
        /// 50th Percentile
        /// </summary>
        public static double Percentile50 (double[] args)
        {
            ArrayValidator.EnsureNonEmpty (args);

            return Percentile (args, 50,
                PercentileComputingMethod.EmpiricalDistributionWithAveraging);
        }

        /// <summary>
        /// 75th Percentile
        /// </summary>
        public static double Percentile75 (double[] args)
        {
            ArrayValidator.EnsureNonEmpty (args);

            return Percentile (args, 75,
                PercentileComputingMethod.EmpiricalDistributionWithAveraging);
        }

        /// <summary>
        /// InterQuartile Range (IQR) of numbers in the array
        /// </summary>
        public static double InterQuartileRange (double[] args,
            PercentileComputingMethod percentileComputingMethod)
        {
            ArrayValidator.EnsureNonEmpty (args);

            return Percentile (args, 75, percentileComputingMethod)
                - Percentile (args, 25, percentileComputingMethod);
        }

        /// <summary>
        /// Compute percentile using Weighted Average
        /// </summary>
        private static double PercentileComputationMethod1 (double[] theArray, int k, double d)
        {
            k--;
            if (k < 0)
                return theArray[0];
            // Interpolates between the k-th and (k+1)-th smallest values, counting 1-based. For
            // example, k=2 and d=0.5 average theArray[1] and theArray[2].
            return (1 - d) * theArray[k] + d  * theArray[k + 1];
        }

        /// <summary>
        /// Compute percentile using observation number closest
        /// </summary>
        private static double PercentileComputationMethod2(double[] theArray, int k, double d)
        {
            if (k != 0)
            {
                // An exact half rounds to an even rank: 3.5 goes to 4 and 2.5 stays 2.
                if (d == 0.5)
                {
                    if (k % 2 != 0) k ++;
                    //else no changes!
                }
                else
                {
                    // Adding 0.5 before truncating rounds to the nearest rank.
                    k = (int) (k + d + 0.5);
                }
            }
            else
            {
                return theArray[0];
            }
            k --;
            return theArray[k];
        }

        /// <summary>
        /// Compute percentile using Empirical Distribution Function
        /// </summary>
        private static double PercentileComputationMethod3(double[] theArray, int k, double d)
        {
            k--;
            if (k < 0) return theArray[0];
            // A fractional rank moves up to the next observation.
            if (d > 0) k ++;
            //else no extra op!

            return theArray[k];
        }

        /// <summary>
        /// Compute percentile using Weighted Average Plus One
        /// </summary>
        private static double PercentileComputationMethod4(double[] theArray, int k, double d)
        {
            k--;
            if (k < 0) return theArray[0];
            // This stops the k+1 index from going past the last element when the rank reaches the
            // end.
            if (k >= theArray.Length - 1) return theArray[theArray.Length - 1];

            return (1 - d) * theArray[k] + d  * theArray[k + 1];
        }

        /// <summary>
        /// Compute percentile using Empirical Distribution Function with Averaging
        /// </summary>
        private static double PercentileComputationMethod5(double[] theArray, int k, double d)
        {
            k--;
            if (k < 0) return theArray[0];
            // On an exact rank the result is the average of that observation and the next one. For
            // [1,2,3,4] at 50 that is (2+3)/2.
            if (d > 0) return theArray[k + 1];
            else return 0.5 * (theArray[k] + theArray[k + 1]);
        }

        /// <summary>
        /// Compute percentile using Excel method
        /// </summary>
        private static double PercentileComputationMethod6(double[] theArray, int k, double d)
        {
            if (theArray.Length == 1) return theArray[0];
            k--;
            // Shifts k back to a 0-based index and interpolates between positions k and k+1 of the
            // original rank.
            return (1 - d) * theArray[k+1] + d  * theArray[k + 2];
        }
	}
}
