/*
 * Rejects a null or zero-length double array by throwing, so callers such as the vector arithmetic
 * can index element 0 safely.
 */
using System;
using System.Reflection;

internal class ArrayValidator {
    public static void EnsureNonEmpty(double[] args) {
        if (args == null) {
            throw new ArgumentNullException("Argument is [Nothing] in ["+(MethodBase.GetCurrentMethod()).Name+"]");
        }

        if (args.Length == 0) {
            throw new ArgumentOutOfRangeException("Argument has Length [0] in ["+(MethodBase.GetCurrentMethod()).Name+"]");
        }
    }
}
