using System;
using System.Collections.Generic;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// Cyrarex Interpolator
    /// 
    /// Project: Core Utility
    /// 
    /// @project Core Utility
    /// @since 8.4.0
    /// </summary>
    /// <remarks>
    /// This class provides convenience methods to accept 1D and 2D data maps
    /// and perform linear or cubic interpolation over a surface created from
    /// the given dataset.  This class also provides linear (onimensional) 
    /// interpolation for a given datapoint.
    ///
    /// This class should be flexible enough to accept:
    /// * An IEnumerable set of {x, z} Tuples
    /// * An IEnumerable set of {x, y, z} Tuples
    /// * A 2 column, x observations long array of {x, z} values
    /// * A 3 column, x observations long array of {x, y, z} values
    /// * An x observations long array of x input values and an 
    ///   x observations long array of corresponding z output values
    /// * An x observation long array of x input values, an
    ///   y observation long array of y input values, and an
    ///   x x y shaped array of z output values
    ///
    /// It also provides the unused method signature support of 
    ///     double Interpolate(double data[], double x);
    /// where data is
    /// * A 1xn vector array of z output values where every other 
    ///   row is an x input value
    /// * A 2xn vector array of z output values where X_VAL may
    ///   be found in row 0, and the z output value may be found
    ///   in row 1
    /// * A 2xn vector array of z output values where {x, z} 
    ///   pairs are found in columns
    /// * A 3xn vector array of z output values where X_VAL may
    ///   be found in row 0, Y_VAL may be found in row 1, and the
    ///   z output value may be found in row 2
    /// * A 3xn vector array of z output values where {x, y, z} 
    ///   pairs are found in columns
    /// 
    /// This class does not support what has been called a jagged array.
    /// That is, there are X arrays, each of shape Y x X, and each of the
    /// sub-arrays must be of identical shape.  They can be of different 
    /// content, but not of varying sizes.  Consider the following examples:
    ///     { {1, 2, 3}, {4,5,6} }    Legal
    ///     { {1, 2}, {1}, {1,2,3} }  Not at all legal
    ///     { {2,3}, {1,2,3,4} }      Also not legal
    /// </remarks>
    public static class Interpolator
    {
        /// <summary>
        /// A basic single dimensional linear interpolation
        /// </summary>
        /// <param name="x">The independent value for which the dependent 
        /// variable needs to be interpolated.</param>
        /// <param name="x0">The lower bound of the independent value</param>
        /// <param name="x1">The upper bound of the independent variable</param>
        /// <param name="y0">The dependent value corresponding to the lower bound.</param>
        /// <param name="y1">The dependant value corresponding to the upper bound.</param>
        /// <returns>The interpolated value.</returns>
		public static double Interpolate(double x, double x0, double x1, double y0, double y1)
		{
            // Any non-finite input throws instead of returning a default, unlike the data-set
            // overloads, which quietly drop such points.
            if (IsInfinityOrNaN(x) || IsInfinityOrNaN(x0) || IsInfinityOrNaN(x1) || IsInfinityOrNaN(y0) || IsInfinityOrNaN(y1))
            {
                throw new InvalidOperationException(logs.CyrarexUtil.msgsInterpolatorBadDatatype);
            }

            /* Exact same value */
            if (y0 == y1)
            {
                // Equal end values give a constant, so x is not examined and an x outside the
                // range still returns y0.
                return y0;
            }

            double denom = x1 - x0;
            double valNum = y1 - y0;

            /* Horizontal section in fit data, return the low end */
            if (denom == 0.0d)
            {
                // Two points sharing one x would divide by zero, so the lower-end value is
                // returned instead.
                return y0;
            }

            // The coefficient is not clamped: x outside [x0, x1] extrapolates. For example, x=3,
            // x0=0, x1=2, y0=0, y1=4 gives 0 + 4 × 1.5 = 6.
            double coeff = (x - x0) / denom;
            return y0 + (valNum * coeff);
        }

        /// <summary>
        /// Interpolates the given point along the 2D grid formed by the bounding lines
        /// and the intersections of the bounding lines at the Z values.
        /// </summary>
        /// <param name="x">The x value of the desired point</param>
        /// <param name="y">The y value of the desired point</param>
        /// <param name="x0">x value of line 0</param>
        /// <param name="x1">x value of line 1</param>
        /// <param name="y0">y value of line 0</param>
        /// <param name="y1">y value of line 1</param>
        /// <param name="z0">z value of point formed at intersection of x0 and y0</param>
        /// <param name="z1">z value of point formed at intersection of x1 and y0</param>
        /// <param name="z2">z value of point formed at intersection of x0 and y1</param>
        /// <param name="z3">z value of point formed at intersection of x1 and y1</param>
        /// <returns>The interpolated point.</returns>
        public static double Interpolate2D(double x, double y, double x0, double x1, double y0, double y1, double z0, double z1, double z2, double z3)
        {
            // Interpolate along y first on the x0 edge (z0 to z2), then on the x1 edge (z1 to z3).
            double first = Interpolate(y, y0, y1, z0, z2);
            double second = Interpolate(y, y0, y1, z1, z3);
            // Then blend the two edge values along x. For example, all four corners 0, 0, 0, 4 at
            // x=y=0.5 on a unit square give first=0, second=2, result=1.
            return Interpolate(x, x0, x1, first, second);
        }

        /// <summary>
        /// Performs linear or cubic interpolation on supplied 1D and 2D datasets.
        /// 
        /// For expected array and matrix shapes, see class documentation.
        /// 
        /// In the event of any exceptions, the supplied default return value will be
        /// returned to the calling system.
        /// </summary>
        /// <param name="data">Any data set as documented or its storage is undefined.
        /// NULL values are allowed, but will result in the return of defaultReturn.</param>
        /// <param name="x">Value for which to interpolate a value at. If x is below 
        /// xLow, or above xHigh, a linear interpolation will occur instead
        /// of a cubic interpolation (assuming cubic is requrested based on 
        /// the user's input linear parameter.</param>
        /// <param name="linear">If true, this method performs a linear interpolation, 
        /// otherwise the call is directed to Interpolator.InterpolateCubic.</param>
        /// <param name="assumeSorted">If true, this method assumes the first column 
        /// of the supplied data set is sorted in increasing, hard, linear order,
        /// and does not spend processing time sorting data.
        /// 
        /// If false, this method will sort the supplied data in increasing order 
        /// before processing.</param>
        /// <param name="defaultReturn">Value to be returned in the event of a failed
        /// parameter.</param>
        /// <returns>Returns the interpolated Y value.
        /// 
        /// Returns defaultReturn in the event of a parameter failure or error,
        /// otherwise it returns the closest linear or cubic estimate possible.</returns>
        public static double Interpolate(double[,] data, double x, bool linear = true, bool assumeSorted = true, double defaultReturn = 0.0d)
        {
            if (!linear)
            {
                // Only linear decides the method; the cubic path itself falls back to linear for
                // short data or x at or outside the ends.
                return InterpolateCubic(data, x, assumeSorted, defaultReturn);
            }
            else
            {
                return InterpolateLinear(data, x, assumeSorted, defaultReturn);
            }
        } // End Interpolate 2D

        /// <summary>
        /// Performs linear or cubic interpolation on supplied 1D and 2D datasets.
        /// 
        /// For expected array and matrix shapes, see class documentation.
        /// 
        /// In the event of any exceptions, the supplied default return value will be
        /// returned to the calling system.
        /// </summary>
        /// <param name="xData">An x observation sized array of independent values
        /// corresponding to the given set of dependent values.  Cannot be NULL or empty.</param>
        /// <param name="yData">An x observation sized array of dependent values.
        /// Cannot be NULL or empty.</param>
        /// <param name="x">Value for which to interpolate a value at. If x is below 
        /// xLow, or above xHigh, a linear interpolation will occur instead
        /// of a cubic interpolation (assuming cubic is requrested based on 
        /// the user's input linear parameter.</param>
        /// <param name="linear">If true, this method performs a linear interpolation, 
        /// otherwise the call is directed to Interpolator.InterpolateCubic.</param>
        /// <param name="assumeSorted">If true, this method assumes the first column 
        /// of the supplied data set is sorted in increasing, hard, linear order,
        /// and does not spend processing time sorting data.
        /// 
        /// If false, this method will sort the supplied data in increasing order 
        /// before processing.</param>
        /// <param name="defaultReturn">Value to be returned in the event of a failed
        /// parameter.</param>
        /// <returns>Returns the interpolated Y value.
        /// 
        /// Returns defaultReturn in the event of a parameter failure or error,
        /// otherwise it returns the closest linear or cubic estimate possible.</returns>
        public static double Interpolate(double[] xData, double[] yData, double x, bool linear = true, bool assumeSorted = true, double defaultReturn = 0.0d)
        {
            if (!linear)
            {
                return InterpolateCubic(xData, yData, x, assumeSorted, defaultReturn);
            }
            else
            {
                return InterpolateLinear(xData, yData, x, assumeSorted, defaultReturn);
            }
        } // End Interpolate (2 dimensional)

        /// <summary>
        /// Performs linear or cubic interpolation on supplied 1D and 2D datasets.
        /// 
        /// For expected array and matrix shapes, see class documentation.
        /// 
        /// In the event of any exceptions, the supplied default return value will be
        /// returned to the calling system.
        /// </summary>
        /// <param name="data">A list of X by Y values which are used to interpolate
        /// the value of an intermediate point on the XY plane</param>
        /// <param name="x">Value for which to interpolate a value at. If x is below 
        /// xLow, or above xHigh, a linear interpolation will occur instead
        /// of a cubic interpolation (assuming cubic is requrested based on 
        /// the user's input linear parameter.</param>
        /// <param name="linear">If true, this method performs a linear interpolation, 
        /// otherwise the call is directed to Interpolator.InterpolateCubic.</param>
        /// <param name="assumeSorted">If true, this method assumes the first column 
        /// of the supplied data set is sorted in increasing, hard, linear order,
        /// and does not spend processing time sorting data.
        /// 
        /// If false, this method will sort the supplied data in increasing order 
        /// before processing.</param>
        /// <param name="defaultReturn">Value to be returned in the event of a failed
        /// parameter.</param>
        /// <returns>Returns the interpolated Y value.
        /// 
        /// Returns defaultReturn in the event of a parameter failure or error,
        /// otherwise it returns the closest linear or cubic estimate possible.</returns>
        public static double Interpolate(IEnumerable<Tuple<Double, Double>> data, double x, bool linear = true, bool assumeSorted = true, double defaultReturn = 0.0d)
        {
            if (!linear)
            {
                return InterpolateCubic(data, x, assumeSorted, defaultReturn);
            }
            else
            {
                return InterpolateLinear(data, x, assumeSorted, defaultReturn);
            }
        } // end interpolate


        /// <summary>
        /// Performs linear (2D) interpolation on a supplied array of data.
        /// 
        /// For expected array and matrix shapes, see class documentation.
        /// 
        /// In the event of any exceptions, the supplied default return value will be
        /// returned to the calling system.
        /// </summary>
        /// <param name="data">An x by 2 matrix  or a 2 by x matrix of data.</param>
        /// <param name="x">Value for which to interpolate a value at. If x is below 
        /// xLow, or above xHigh, a linear interpolation will occur instead
        /// of a cubic interpolation (assuming cubic is requrested based on 
        /// the user's input linear parameter.</param>
        /// <param name="assumeSorted">If true, this method assumes the first column 
        /// of the supplied data set is sorted in increasing, hard, linear order,
        /// and does not spend processing time sorting data.
        /// 
        /// If false, this method will sort the supplied data in increasing order 
        /// before processing.</param>
        /// <param name="defaultReturn">Value to be returned in the event of a failed
        /// parameter.</param>
        /// <returns>Returns the interpolated Y value.
        /// 
        /// Returns defaultReturn in the event of a parameter failure or error,
        /// otherwise it returns the closest linear estimate possible.</returns>
        public static double InterpolateLinear(double[,] data, double x, bool assumeSorted = true, double defaultReturn = 0.0d)
        {
            // A null array counts as zero rows and columns, so it takes the defaultReturn path
            // instead of throwing.
            int rows = ((data == null) ? 0 : data.GetLength(0));
            int cols = ((data == null) ? 0 : data.GetLength(1));

            // Only columns 0 and 1 are read and extra columns are ignored, except that a 2-by-n
            // layout (n > 2) holds its pairs in columns.
            if ((rows < 1) || (cols < 2))
            {
                return defaultReturn;
            }

            bool byColumns = (rows == 2) && (cols > 2);
            List<Tuple<Double, Double>> dataList = new List<Tuple<double, double>>();
            for (int i = 0; i < (byColumns ? cols : rows); ++i)
            {
                double xi = byColumns ? data[0, i] : data[i, 0];
                double yi = byColumns ? data[1, i] : data[i, 1];
                // Rows with a non-finite value are dropped, so the rows left over can number fewer
                // than the rows given.
                if (!IsInfinityOrNaN(xi) && !IsInfinityOrNaN(yi))
                {
                    dataList.Add(new Tuple<double, double>(xi, yi));
                }
            }

            return _InterpolateLinear(dataList, x, assumeSorted, defaultReturn);
        } // End InterpolateLinear 2 dimensional

        /// <summary>
        /// Performs linear interpolation on a supplied array of data.
        /// 
        /// For expected array and matrix shapes, see class documentation.
        /// 
        /// In the event of any exceptions, the supplied default return value will be
        /// returned to the calling system.
        /// </summary>
        /// <param name="xData">An x observation sized array of independent values
        /// corresponding to the given set of dependent values.  Cannot be NULL or empty.</param>
        /// <param name="yData">An x observation sized array of dependent values.
        /// Cannot be NULL or empty.</param>
        /// <param name="x">Value for which to interpolate a value at. If x is below 
        /// xLow, or above xHigh, a linear interpolation will occur instead
        /// of a cubic interpolation (assuming cubic is requrested based on 
        /// the user's input linear parameter.</param>
        /// <param name="assumeSorted">If true, this method assumes the first column 
        /// of the supplied data set is sorted in increasing, hard, linear order,
        /// and does not spend processing time sorting data.
        /// 
        /// If false, this method will sort the supplied data in increasing order 
        /// before processing.</param>
        /// <param name="defaultReturn">Value to be returned in the event of a failed
        /// parameter.</param>
        /// <returns>Returns the interpolated Y value.
        /// 
        /// Returns defaultReturn in the event of a parameter failure or error,
        /// otherwise it returns the closest linear estimate possible.</returns>
        public static double InterpolateLinear(double[] xData, double[] yData, double x, bool assumeSorted = true, double defaultReturn = 0.0d)
        {
            // Null arrays count as length zero.
            int rows = ((xData == null) ? 0 : xData.GetLength(0));
            int cols = ((yData == null) ? 0 : yData.GetLength(0));

            // Arrays of different lengths are cut to the shorter one; the extra tail of the longer
            // one is ignored.
            int max = Math.Min(rows, cols);

            if (max < 1)
            {
                return defaultReturn;
            }

            List<Tuple<Double, Double>> dataList = new List<Tuple<double, double>>();
            for (int i = 0; i < max; ++i)
            {
                if (!IsInfinityOrNaN(xData[i]) && !IsInfinityOrNaN(yData[i]))
                {
                    dataList.Add(new Tuple<double, double>(xData[i], yData[i]));
                }
            }

            return _InterpolateLinear(dataList, x, assumeSorted, defaultReturn);
        } // End InterpolateLinear 1 dimensional

        /// <summary>
        /// Performs linear interpolation on a supplied tuple of data.
        /// 
        /// For expected array and matrix shapes, see class documentation.
        /// 
        /// In the event of any exceptions, the supplied default return value will be
        /// returned to the calling system.
        /// </summary>
        /// <param name="data">A set of X by Y locations upon which to interpolate.</param>
        /// <param name="x">Value for which to interpolate a value at. If x is below 
        /// xLow, or above xHigh, a linear interpolation will occur instead
        /// of a cubic interpolation (assuming cubic is requrested based on 
        /// the user's input linear parameter.</param>
        /// <param name="assumeSorted">If true, this method assumes the first column 
        /// of the supplied data set is sorted in increasing, hard, linear order,
        /// and does not spend processing time sorting data.
        /// 
        /// If false, this method will sort the supplied data in increasing order 
        /// before processing.</param>
        /// <param name="defaultReturn">Value to be returned in the event of a failed
        /// parameter.</param>
        /// <returns>Returns the interpolated Y value.
        /// 
        /// Returns defaultReturn in the event of a parameter failure or error,
        /// otherwise it returns the closest linear estimate possible.</returns>
        public static double InterpolateLinear(IEnumerable<Tuple<Double, Double>> data, double x, bool assumeSorted = true, double defaultReturn = 0.0d)
        {
            // Unlike the array overloads, a null sequence throws here instead of returning
            // defaultReturn.
            List<Tuple<Double, Double>> dataList = new List<Tuple<double, double>>();
            foreach (Tuple<Double, Double> tup in data)
            {
                if (!IsInfinityOrNaN(tup.Item1) && !IsInfinityOrNaN(tup.Item2))
                {
                    dataList.Add(tup);
                }
            }

            return _InterpolateLinear(dataList, x, assumeSorted, defaultReturn);
        } // End InterpolateLinear Tuple

        /// <summary>
        /// Monster private method to interpolate a point along a flat linear curve.
        /// </summary>
        /// <param name="data">Input list of Tuples that represent data points.</param>
        /// <param name="x">Desired x value.</param>
        /// <param name="assumeSorted">If true, then the list is treated as if it were 
        /// sorted in increasing order by the zeroith index.  If false, the list
        /// is sorted in increasing order by zeroith index value.</param>
        /// <param name="defaultReturn">If anything goes wrong, this value is returned.</param>
        /// <returns>The linear interpolation of two points along the x parameter.</returns>
        private static Double _InterpolateLinear(List<Tuple<Double, Double>> data, double x, bool assumeSorted, double defaultReturn)
        {
            // An empty list, for example after every point was dropped as non-finite, returns
            // defaultReturn.
            if ((data == null) || (data.Count < 1)) return defaultReturn;

            int count = data.Count;

            // A single point gives a constant curve: its y is returned whatever x is.
            if (count == 1)
            {
                // One item only.  Favor the second number.
                return data[0].Item2;
            }

            if (!assumeSorted)
            {
                // Tuple sorting compares Item1 first and then Item2, so points are ordered by x
                // with ties broken by y.
                data.Sort();
            }

            // These two points seed the segment; with the sort skipped, an unsorted list is caught
            // by the order check below.
            double xLow = data[0].Item1;
            double yLow = data[0].Item2;
            double xHigh = data[1].Item1;
            double yHigh = data[1].Item2;

            for (int i = 1; i < count; ++i)
            {
                xHigh = data[i].Item1;
                yHigh = data[i].Item2;
                // A decreasing x throws instead of returning defaultReturn, so unsorted data
                // passed with assumeSorted=true fails loudly.
                if (xHigh < xLow) throw new InvalidOperationException(logs.CyrarexUtil.msgsInterpolatorBadOrder);

                // The first segment whose upper x lies beyond x is used; an x below the first
                // point uses the first segment and one past the last uses the last segment, both
                // extrapolated. For example, points (0,0),(1,10),(2,20) with x=5 give 50.
                if ((x < xHigh) || (i == (count - 1)))
                {
                    return Interpolate(x, xLow, xHigh, yLow, yHigh);
                }
                else
                {
                    // The upper point becomes the lower point of the next segment.
                    xLow = xHigh;
                    yLow = yHigh;
                } // End if
            } // End for each data element

            // Not reached with two or more points, since the last pass through the loop always
            // returns.
            return 0;
        } // End _InterpolateLinear

        /// <summary>
        /// Performs cubic (2D) interpolation on a supplied array of data.
        /// 
        /// For expected array and matrix shapes, see class documentation.
        /// 
        /// In the event of any exceptions, the supplied default return value will be
        /// returned to the calling system.
        /// </summary>
        /// <param name="data">An x by 2 matrix  or a 2 by x matrix of data.</param>
        /// <param name="x">Value for which to interpolate a value at. If x is below 
        /// xLow, or above xHigh, a linear interpolation will occur instead
        /// of a cubic interpolation (assuming cubic is requrested based on 
        /// the user's input linear parameter.</param>
        /// <param name="assumeSorted">If true, this method assumes the first column 
        /// of the supplied data set is sorted in increasing, hard, linear order,
        /// and does not spend processing time sorting data.
        /// 
        /// If false, this method will sort the supplied data in increasing order 
        /// before processing.</param>
        /// <param name="defaultReturn">Value to be returned in the event of a failed
        /// parameter.</param>
        /// <returns>Returns the interpolated Y value.
        /// 
        /// Returns defaultReturn in the event of a parameter failure or error,
        /// otherwise it returns the closest cubic estimate possible.</returns>
        public static double InterpolateCubic(double[,] data, double x, bool assumeSorted = true, double defaultReturn = 0.0d)
        {
            int rows = ((data == null) ? 0 : data.GetLength(0));
            int cols = ((data == null) ? 0 : data.GetLength(1));

            if ((rows < 1) || (cols < 2))
            {
                return defaultReturn;
            }

            // A 2-by-n layout (n > 2) holds its pairs in columns.
            bool byColumns = (rows == 2) && (cols > 2);
            List<Tuple<Double, Double>> dataList = new List<Tuple<double, double>>();
            for (int i = 0; i < (byColumns ? cols : rows); ++i)
            {
                double xi = byColumns ? data[0, i] : data[i, 0];
                double yi = byColumns ? data[1, i] : data[i, 1];
                if (!IsInfinityOrNaN(xi) && !IsInfinityOrNaN(yi))
                {
                    dataList.Add(new Tuple<double, double>(xi, yi));
                }
            }

            return _InterpolateCubic(dataList, x, assumeSorted, defaultReturn);
        } // End InterpolateCubic 2 dimensional

        /// <summary>
        /// Performs cubic interpolation on a supplied array of data.
        /// 
        /// For expected array and matrix shapes, see class documentation.
        /// 
        /// In the event of any exceptions, the supplied default return value will be
        /// returned to the calling system.
        /// </summary>
        /// <param name="xData">An x observation sized array of independent values
        /// corresponding to the given set of dependent values.  Cannot be NULL or empty.</param>
        /// <param name="yData">An x observation sized array of dependent values.
        /// Cannot be NULL or empty.</param>
        /// <param name="x">Value for which to interpolate a value at. If x is below 
        /// xLow, or above xHigh, a linear interpolation will occur instead
        /// of a cubic interpolation (assuming cubic is requrested based on 
        /// the user's input linear parameter.</param>
        /// <param name="assumeSorted">If true, this method assumes the first column 
        /// of the supplied data set is sorted in increasing, hard, linear order,
        /// and does not spend processing time sorting data.
        /// 
        /// If false, this method will sort the supplied data in increasing order 
        /// before processing.</param>
        /// <param name="defaultReturn">Value to be returned in the event of a failed
        /// parameter.</param>
        /// <returns>Returns the interpolated Y value.
        /// 
        /// Returns defaultReturn in the event of a parameter failure or error,
        /// otherwise it returns the closest cubic estimate possible.</returns>
        public static double InterpolateCubic(double[] xData, double[] yData, double x, bool assumeSorted = true, double defaultReturn = 0.0d)
        {
            int rows = ((xData == null) ? 0 : xData.GetLength(0));
            int cols = ((yData == null) ? 0 : yData.GetLength(0));

            int max = Math.Min(rows, cols);

            if (max < 1)
            {
                return defaultReturn;
            }

            List<Tuple<Double, Double>> dataList = new List<Tuple<double, double>>();
            for (int i = 0; i < max; ++i)
            {
                if (!IsInfinityOrNaN(xData[i]) && !IsInfinityOrNaN(yData[i]))
                {
                    dataList.Add(new Tuple<double, double>(xData[i], yData[i]));
                }
            }

            return _InterpolateCubic(dataList, x, assumeSorted, defaultReturn);
        } // End InterpolateCubic 1 dimensional

        /// <summary>
        /// Performs cubic interpolation on a supplied tuple of data.
        /// 
        /// For expected array and matrix shapes, see class documentation.
        /// 
        /// In the event of any exceptions, the supplied default return value will be
        /// returned to the calling system.
        /// </summary>
        /// <param name="data">A set of X by Y locations upon which to interpolate.</param>
        /// <param name="x">Value for which to interpolate a value at. If x is below 
        /// xLow, or above xHigh, a linear interpolation will occur instead
        /// of a cubic interpolation (assuming cubic is requrested based on 
        /// the user's input linear parameter.</param>
        /// <param name="assumeSorted">If true, this method assumes the first column 
        /// of the supplied data set is sorted in increasing, hard, linear order,
        /// and does not spend processing time sorting data.
        /// 
        /// If false, this method will sort the supplied data in increasing order 
        /// before processing.</param>
        /// <param name="defaultReturn">Value to be returned in the event of a failed
        /// parameter.</param>
        /// <returns>Returns the interpolated Y value.
        /// 
        /// Returns defaultReturn in the event of a parameter failure or error,
        /// otherwise it returns the closest cubic estimate possible.</returns>
        public static double InterpolateCubic(IEnumerable<Tuple<Double, Double>> data, double x, bool assumeSorted = true, double defaultReturn = 0.0d)
        {
            List<Tuple<Double, Double>> dataList = new List<Tuple<double, double>>();
            foreach (Tuple<Double, Double> tup in data)
            {
                if (!IsInfinityOrNaN(tup.Item1) && !IsInfinityOrNaN(tup.Item2))
                {
                    dataList.Add(tup);
                }
            }

            return _InterpolateCubic(dataList, x, assumeSorted, defaultReturn);
        } // End InterpolateCubic Tuple

        /// <summary>
        /// Monster private method to interpolate a point along a cubic curve.
        /// </summary>
        /// <param name="data">Input list of Tuples that represent data points.</param>
        /// <param name="x">Desired x value.</param>
        /// <param name="assumeSorted">If true, then the list is treated as if it were 
        /// sorted in increasing order by the zeroith index.  If false, the list
        /// is sorted in increasing order by zeroith index value.</param>
        /// <param name="defaultReturn">If anything goes wrong, this value is returned.</param>
        /// <returns>The cubic interpolation of two points along the x parameter.</returns>
        private static Double _InterpolateCubic(List<Tuple<Double, Double>> data, double x, bool assumeSorted, double defaultReturn)
        {
            // An empty list returns defaultReturn, the same as the linear path.
            if ((data == null) || (data.Count < 1)) return defaultReturn;

            // Linear interpolation works better with under 3 points - it does not require a deriviative calculation.
            int count = data.Count;
            // This check runs before any sort, so with assumeSorted=false the end values it
            // compares are the first and last points as given, not the smallest and largest x.
            if (count < 3 || x <= data[0].Item1 || x >= data[count-1].Item1)
            {
                // The caller's assumeSorted flag is passed on, so the linear path sorts if it was
                // asked to.
                return InterpolateLinear(data, x, assumeSorted, defaultReturn);
            }

            if (!assumeSorted)
            {
                // The Hermite tangents below depend on neighbours in x order, so the sort must
                // happen before they are built.
                data.Sort();
            }

            /*
             * i'[x] = (points(i:i+1, 2) - points(i-1:i, 2)).*(points(i-1:i, 1) - points(i:i+1, 1));
             * dx1 = [Ax + B]'[x]
             * dx2 = [Cx + D]'[x]
            */
            double[] hold_prime = new double[count];
            // The tangents are slopes, dy/dx; the end tangents are one-sided differences.
            hold_prime[0] = (data[1].Item2 - data[0].Item2) / (data[1].Item1 - data[0].Item1);
            hold_prime[count - 1] = (data[count-1].Item2 - data[count-2].Item2) / (data[count-1].Item1 - data[count-2].Item1);

            for (int i = 1; i < count-1; ++i)
            {
                // An interior tangent is the slope between its two neighbours,
                // (y[i+1] - y[i-1]) / (x[i+1] - x[i-1]); for example, x = 0, 1, 2 and y = 0, 2, 6
                // give 3 at the middle point.
                hold_prime[i] = (data[i + 1].Item2 - data[i - 1].Item2) / (data[i + 1].Item1 - data[i - 1].Item1);
            }

            /* Continue with key point assignment */
            double xOne = data[0].Item1;
            // The segment starts at the first point and moves right as x passes each breakpoint.
            double yOne = data[0].Item2;
            double yOne_prime = hold_prime[0];
            for (int i = 1; i < count; ++i)
            {
                double xTwo = data[i].Item1;
                double yTwo = data[i].Item2;
                double yTwo_prime = hold_prime[i];

                // The range check above guarantees x is past the first point, so the first segment
                // with xTwo > x holds it.
                if (x < xTwo)
                {
                    // t runs from 0 at xOne to 1 at xTwo; equal x values would divide by zero, but
                    // only if x lies strictly between them, which cannot happen.
                    double t = (x - xOne) / (xTwo - xOne);
                    // The standard cubic Hermite basis: h1 and h3 weight the end values, and h2
                    // and h4 weight the tangents. At t=0.5 they are 0.5, 0.125, 0.5 and -0.125.
                    double h1 = 2 * Math.Pow(t, 3) - 3 * Math.Pow(t, 2) + 1;
                    double h2 = Math.Pow(t, 3) - 2 * Math.Pow(t, 2) + t;
                    double h3 = -2 * Math.Pow(t, 3) + 3 * Math.Pow(t, 2);
                    double h4 = Math.Pow(t, 3) - Math.Pow(t, 2);

                    // The slopes are multiplied by the interval width, since t runs over it.
                    return (yOne * h1 + (xTwo - xOne) * yOne_prime * h2 + yTwo * h3 + (xTwo - xOne) * yTwo_prime * h4);
                }

                // The right end of this segment, with its tangent, becomes the left end of the
                // next.
                xOne = xTwo;
                yOne = yTwo;
                yOne_prime = yTwo_prime;

            } // End for each data element

            /* Something bad has happened. We couldn't reach out cubic parameters */
            return InterpolateLinear(data, x, assumeSorted, defaultReturn);
        } // End _InterpolateCubic

        /// <summary>
        /// Returns 'true' if the supplied number is of type 'infinity'
        /// or 'NaN' (not a number).
        /// </summary>
        /// <param name="number">The number in question</param>
        /// <returns>True if the number is invalid (NaN or Infinity), false otherwise.</returns>
        private static Boolean IsInfinityOrNaN(Double number)
        {
            // Used to drop unusable points from data sets and to reject them in the two-point
            // Interpolate.
            return ((Double.IsInfinity(number) || (Double.IsNaN(number))));
        }
    } // End Interpolation class
} // End namespace
