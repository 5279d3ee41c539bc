/*
 * Checks interpolation over paired arrays and 2-by-n matrices, both linear and cubic, along with
 * the tolerance-based double comparers and a string comparer that ignores chosen leading and
 * trailing characters.
 */
using System;
using System.Linq;
using BRANELOR.Cyrarex.Util;
using Xunit;

namespace BRANELOR.Cyrarex.Tests.Util
{
    public class ComparerAndInterpolatorTests
    {
        [Fact]
        public void InterpolatesLinearlyAndRejectsBadInput()
        {
            var data = new double[] { 0, 10, 20 };
            var values = new double[] { 0, 100, 300 };
            // 5 lies halfway from 0 to 10, so the result lies halfway from 0 to 100, giving 50;
            // likewise 15 gives 100 + 0.5 × 200 = 200.
            Assert.Equal(50, Interpolator.Interpolate(data, values, 5));
            Assert.Equal(200, Interpolator.Interpolate(data, values, 15));
            // A 2-by-n matrix holds its pairs in columns.
            Assert.Equal(200, Interpolator.Interpolate(new double[,] { { 0, 10, 20 }, { 0, 100, 300 } }, 15));
            // Empty data yields the given default instead of throwing.
            Assert.Equal(-7, Interpolator.Interpolate(new double[0], new double[0], 1, defaultReturn: -7));
            // A NaN endpoint and data that is not ascending (0, 10, 5) both throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Interpolator.Interpolate(double.NaN, 0, 1, 0, 1));
            Assert.Throws<InvalidOperationException>(() => Interpolator.Interpolate(new double[] { 0, 10, 5 }, values, 15));
        }

        [Fact]
        public void CubicFollowsAStraightLineWhateverTheSpacing()
        {
            // Unequally spaced points on y = x; unscaled tangents gave -0.0625 here.
            Assert.Equal(0.5, Interpolator.Interpolate(new double[] { 0, 1, 11 }, new double[] { 0, 1, 11 }, 0.5, linear: false), 9);
            Assert.Equal(0.5, Interpolator.Interpolate(new double[,] { { 0, 1, 11 }, { 0, 1, 11 } }, 0.5, linear: false), 9);
        }

        [Fact]
        public void DoublesCompareWithinAStrictTolerance()
        {
            Assert.True(DoubleComparer.AlmostEquals(1.0, 1.0 + 1e-10));
            Assert.False(DoubleComparer.AlmostEquals(1.0, 1.1));
            Assert.False(DoubleComparer.AlmostEquals(double.NaN, double.NaN));
            // The constructor argument is the tolerance: 1.0 and 1.4 differ by 0.4, which is
            // inside 0.5.
            Assert.True(new DoubleEqualityComparer(0.5).Equals(1.0, 1.4));
            // Values within the default tolerance collapse to one under Distinct.
            Assert.Single(new[] { 1.0, 1.0 + 1e-10 }.Distinct(new DoubleEqualityComparer()));
        }

        [Fact]
        public void TrimmingComparerIgnoresTheTrimmedCharacters()
        {
            var comparer = new TrimmingStringComparer(StringComparison.OrdinalIgnoreCase, '*', ' ');
            Assert.True(comparer.Equals("*TIME ", "time"));
            // Hash codes must agree for strings the comparer calls equal, so " a" and "A*" hash
            // alike once spaces and stars are trimmed and case is ignored.
            Assert.Equal(comparer.GetHashCode(" a"), comparer.GetHashCode("A*"));
            Assert.True(TrimmingStringComparer.Ordinal.Compare(" a ", "b") < 0);
            Assert.False(TrimmingStringComparer.Ordinal.Equals("a", "A"));
        }
    }
}
