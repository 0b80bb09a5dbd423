using System;

namespace EvneRen.Functions {

    /// <summary>
    ///  -Not all methods are tested for negative or extremely large values.
    ///  -<b>Pow</b>: Negative base with fractional exponent is not supported.
    /// </summary>
    public class MathEngine {
        /// <summary>
        /// A <see cref="MathEngine"/> is a pure static class which cannot be instanced.
        /// </summary>
        private MathEngine() {}

        /// <summary>
        /// Computes the absolute value, <see cref="Math.Abs"/>
        /// </summary>
        /// <param name="args">Values of interest</param>
        /// <returns>Absolute values in <b>args</b></returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        public static double[] Abs(double[] args) {
            // Throws for a null or empty array, so every result has at least one element.
            ArrayValidator.EnsureNonEmpty(args);

            double[] result = new double[args.Length];

            for (int i=0; i<args.Length; i++) {
                result[i] = Math.Abs(args[i]);
            }

            return result;
        }

        /// <summary>
        /// Adds two vectors
        /// </summary>
        /// <param name="args1">Value vector</param>
        /// <param name="args2">Value vector</param>
        /// <returns>Sum of two vectors</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        public static double[] Add(double[] args1, double[] args2) {
            ArrayValidator.EnsureNonEmpty(args1);
            ArrayValidator.EnsureNonEmpty(args2);

            // A result is only as long as the shorter input, so extra elements of the longer one
            // are dropped.
            double[] result = new double[(args1.Length <= args2.Length) ? args1.Length : args2.Length];

            // Result length as shortest input length
            for (int i=0; i<result.Length; i++) {
                result[i] = args1[i] + args2[i];
            }

            return result;
        }

        /// <summary>
        /// Adds a value to a vector.
        /// </summary>
        /// <param name="args">Value vector</param>
        /// <param name="item">Value</param>
        /// <returns>Sum of value and vector</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        public static double[] Add(double[] args, double item) {
            ArrayValidator.EnsureNonEmpty(args);

            double[] result = new double[args.Length];

            for (int i=0; i<args.Length; i++) {
                result[i] = args[i] + item;
            }

            return result;
        }

        /// <summary>
        /// Cumulates the sum of vector elements.
        /// </summary>
        /// <param name="args">Value vector</param>
        /// <returns>Vector of cumulated sum over the input vector.</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        public static double[] CumSum(double[] args) {
            ArrayValidator.EnsureNonEmpty(args);

            double[] result = new double[args.Length];
            // The first element is copied directly, so the loop can start at 1 and always read the
            // previous sum.
            result[0] = args[0];

            for (int i=1; i<args.Length; i++) {
                result[i] = result[i-1] + args[i];
            }

            return result;
        }

        /// <summary>
        /// Divides two vector elements
        /// </summary>
        /// <param name="args1">Value vector</param>
        /// <param name="args2">Value vector</param>
        /// <returns>Quotient of two vectors.</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        public static double[] Div(double[] args1, double[] args2) {
            ArrayValidator.EnsureNonEmpty(args1);
            ArrayValidator.EnsureNonEmpty(args2);

            double[] result = new double[(args1.Length <= args2.Length) ? args1.Length : args2.Length];

            for (int i=0; i<result.Length; i++) {
                // Division by a zero element follows IEEE rules and gives infinity or NaN instead
                // of throwing.
                result[i] = args1[i] / args2[i];
            }

            return result;
        }

        /// <summary>
        /// Divides vector elements by value.
        /// </summary>
        /// <param name="args">Value vector</param>
        /// <param name="item">Value</param>
        /// <returns>Vector of division of value and vector</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        public static double[] Div(double[] args, double item) {
            ArrayValidator.EnsureNonEmpty(args);

            double[] result = new double[args.Length];

            for (int i=0; i<args.Length; i++) {
                // An item of zero gives infinity or NaN in every element; nothing throws.
                result[i] = args[i] / item;
            }

            return result;
        }

        /// <summary>
        /// Elementwise selection of higher values.
        /// </summary>
        /// <param name="args1">Value vector</param>
        /// <param name="args2">Value vector</param>
        /// <returns>New vector which consists of top values of the input vectors.</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        public static double[] High(double[] args1, double[] args2) {
            ArrayValidator.EnsureNonEmpty(args1);
            ArrayValidator.EnsureNonEmpty(args2);

            double[] result = new double[(args1.Length <= args2.Length) ? args1.Length : args2.Length];

            for (int i=0; i<result.Length; i++) {
                // When the values are equal, or either is NaN, the element from args2 is taken.
                if(args1[i] > args2[i]) {
                    result[i] = args1[i];
                }
                else {
                    result[i] = args2[i];
                }
            }

            return result;
        }

        /// <summary>
        /// Elementwise selection of higher values.
        /// </summary>
        /// <param name="args">Value vector</param>
        /// <param name="item">Value</param>
        /// <returns>New vector where all values are paired with the higher one of vector or valuse.</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        public static double[] High(double[] args, double item) {
            ArrayValidator.EnsureNonEmpty(args);

            double[] result = new double[args.Length];

            for (int i=0; i<result.Length; i++) {
                // When the values are equal, or either is NaN, the item is taken.
                if(args[i] > item) {
                    result[i] = args[i];
                }
                else {
                    result[i] = item;
                }
            }

            return result;
        }

        /// <summary>
        /// Elementwise selection of lower values.
        /// </summary>
        /// <param name="args1">Value vector</param>
        /// <param name="args2">Value vector</param>
        /// <returns>New vector which consists of lower values.</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        public static double[] Low(double[] args1, double[] args2) {
            ArrayValidator.EnsureNonEmpty(args1);
            ArrayValidator.EnsureNonEmpty(args2);

            double[] result = new double[(args1.Length <= args2.Length) ? args1.Length : args2.Length];

            for (int i=0; i<result.Length; i++) {
                // When the values are equal, or either is NaN, the element from args2 is taken.
                if(args1[i] < args2[i]) {
                    result[i] = args1[i];
                }
                else {
                    result[i] = args2[i];
                }
            }

            return result;
        }

        /// <summary>
        /// Elementwise selection of lower values
        /// </summary>
        /// <param name="args">Value vector</param>
        /// <param name="item">Value</param>
        /// <returns>New vector where all values are paired with the lower one of vector or valuse.</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        public static double[] Low(double[] args, double item) {
            ArrayValidator.EnsureNonEmpty(args);

            double[] result = new double[args.Length];

            for (int i=0; i<result.Length; i++) {
                // When the values are equal, or either is NaN, the item is taken.
                if(args[i] < item) {
                    result[i] = args[i];
                }
                else {
                    result[i] = item;
                }
            }

            return result;
        }

        /// <summary>
        /// Elementwise multiplication of two vectors.
        /// </summary>
        /// <param name="args1">Value vector</param>
        /// <param name="args2">Value vector</param>
        /// <returns>New vector which consists of the multiplied values.</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        public static double[] Mult(double[] args1, double[] args2) {
            ArrayValidator.EnsureNonEmpty(args1);
            ArrayValidator.EnsureNonEmpty(args2);

            double[] result = new double[(args1.Length <= args2.Length) ? args1.Length : args2.Length];

            for (int i=0; i<result.Length; i++) {
                result[i] = args1[i] * args2[i];
            }

            return result;
        }

        /// <summary>
        /// Multiplication value with vector.
        /// </summary>
        /// <param name="args">Value vector</param>
        /// <param name="item">Value</param>
        /// <returns>New vector which consists of multiplied values of the input vector and the input value.</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        public static double[] Mult(double[] args, double item) {
            ArrayValidator.EnsureNonEmpty(args);

            double[] result = new double[args.Length];

            for (int i=0; i<result.Length; i++) {
                result[i] = args[i] * item;
            }

            return result;
        }

        /// <summary>
        /// Exponentiates vector elements.
        /// </summary>
        /// <param name="bases">Base values</param>
        /// <param name="exponent">Exponent value</param>
        /// <returns>Elementwise exponentiated values.</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        public static double[] Pow(double[] bases, double exponent) {
            ArrayValidator.EnsureNonEmpty(bases);

            double[] result = new double[bases.Length];

            for (int i=0; i<result.Length; i++) {
                // A negative base with a fractional exponent gives NaN, as the class summary
                // notes.
                result[i] = Math.Pow(bases[i], exponent);
            }

            return result;
        }

        /// <summary>
        /// Subtracts vector from vector.
        /// </summary>
        /// <param name="args1">Vector minuend</param>
        /// <param name="args2">Vector subtrahend</param>
        /// <returns>Difference of two vectors</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        public static double[] Sub(double[] args1, double[] args2) {
            ArrayValidator.EnsureNonEmpty(args1);
            ArrayValidator.EnsureNonEmpty(args2);

            double[] result = new double[(args1.Length <= args2.Length) ? args1.Length : args2.Length];

            for (int i=0; i<result.Length; i++) {
                result[i] = args1[i] - args2[i];
            }

            return result;
        }

        /// <summary>
        /// Subtracts value from vector.
        /// </summary>
        /// <param name="args">Vector minuend</param>
        /// <param name="item">Value subtrahend</param>
        /// <returns>Vector of subtracted value and the input vector.</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        public static double[] Sub(double[] args, double item) {
            ArrayValidator.EnsureNonEmpty(args);

            double[] result = new double[args.Length];

            for (int i=0; i<result.Length; i++) {
                result[i] = args[i] - item;
            }

            return result;
        }

    }

}
