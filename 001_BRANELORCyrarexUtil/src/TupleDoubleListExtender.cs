/*
 * Extension methods for lists of double pairs. Scale multiplies each first and second item by its
 * own factor in place, and GetAreaBasedAverage averages the second item over the span of the first
 * using the trapezoid rule, in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>  
    /// List of double pairs extender for statistical analysis, AreaBasedAverage
    /// </summary>
    public static class TupleDoubleListExtender
    {
        /// <summary>
        /// List of double pairs scale extender
        /// </summary>        
        public static void Scale(this List<Tuple<double, double>> list, double scale1, double scale2)
        {
            if (list == null || list.Count < 1)
            {
                return;
            }

            // The scaled pairs go into a new list and are then copied back, so callers holding the
            // same list reference see the scaled values.
            List<Tuple<double, double>> resultList = new List<Tuple<double, double>>();

            foreach (var tuple in list)
            {
                resultList.Add(new Tuple<double, double>(tuple.Item1 * scale1, tuple.Item2 * scale2));
            }

            list.Clear();
            list.AddRange(resultList);
        }

        /// <summary>
        /// List of double pairs statistical extender
        /// </summary>        
        public static double GetAreaBasedAverage(this List<Tuple<double, double>> list)
        {
            if (list == null || list.Count < 1)
            {
                return 0;
            }

            int listCount = list.Count;

            if (listCount == 1)
            {
                return list[0].Item2;
            }

            double prevFirst = list[0].Item1, prevSecond = list[0].Item2;
            double sum = 0;
            // Each step adds the trapezoid between neighbouring points, e.g. (0,0),(2,4) gives
            // 0.5*2*(4+0)=4.
            for (int i = 1; i < listCount; i++)
            {
                double currentFirst = list[i].Item1, currentSecond = list[i].Item2;
                sum += 0.5 * (currentFirst - prevFirst) * (currentSecond + prevSecond);

                prevFirst = currentFirst;
                prevSecond = currentSecond;
            }
            // Divides the area by last minus first x, so the example above returns 4/2=2.
            return sum / (prevFirst - list[0].Item1);
        }
    }	
}
