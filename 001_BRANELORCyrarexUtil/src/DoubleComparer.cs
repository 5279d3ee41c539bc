using System;
using System.Collections.Generic;

namespace BRANELOR.Cyrarex.Util
{
    public static class DoubleComparer
    {
        private static Double DEFAULT_TOLERANCE = 1e-9;
        /// <summary>
        /// Compares Doubles which may be slightly different irregardless of cpu architecture
        /// Uses tolerance of 1e-9
        /// </summary>
        /// <param name="A">First double to compare</param>
        /// <param name="B">Second double to compare</param>
        /// <returns>True if A and B are within 1e-9 of each other</returns>
        public static bool AlmostEquals(double A, double B)
        {
            return AlmostEquals(A, B, DEFAULT_TOLERANCE);
        }
        /// <summary>
        /// Compares Doubles which may be slightly different irregardless of cpu architecture
        /// </summary>
        /// <param name="A">First double to compare</param>
        /// <param name="B">Second double to compare</param>
        /// <param name="Tolerance">How close A must be to B to return true</param>
        /// <returns>True if A and B are within Tolerance of each other</returns>
        public static bool AlmostEquals(double A, double B, double Tolerance)
        {
            // Both bounds are strict, so a difference exactly equal to the tolerance counts as
            // unequal. For example, 1.0 against 1.0 + 1e-9 with the default tolerance gives false.
            double d = A - B;
            // If either value is NaN, the result is always false, so NaN never equals anything,
            // itself included.
            return d > (Tolerance * -1.0) && d < Tolerance;
        }


    }

    /// <summary>
    /// A Double Equality Comparer using DoubleComparer.AlmostEquals which is tolerant of floating point
    /// differences in doubles
    /// </summary>
    public class DoubleEqualityComparer : IEqualityComparer<double>
    {
        double? _Tolerance;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tolerance">A tolerance to use for comparing Doubles.  
        ///                         If no tolerance is provided, DoubleComparer.AlmostEquals will use
        ///                         a default tolerance of 1e-9</param>
        public DoubleEqualityComparer(double? tolerance = null)
        {
            _Tolerance = tolerance;
        }
        #region IEqualityComparer<double> Members

        public bool Equals(double x, double y)
        {
            if (_Tolerance.HasValue)
                return DoubleComparer.AlmostEquals(x, y, _Tolerance.Value);
            else
                return DoubleComparer.AlmostEquals(x, y);
        }

        /// <summary>
        /// Equality within a tolerance is not transitive, so no finer hash can give every pair of
        /// equal values the same code; all values share one, and hashed collections fall back to
        /// Equals.
        /// </summary>
        public int GetHashCode(double obj)
        {
            return 0;
        }
        #endregion
    }
}
