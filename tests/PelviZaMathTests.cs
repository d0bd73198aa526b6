/*
 * Checks the weighted standard deviation helpers and the paired sort against small inputs worked
 * by hand.
 */
using System;
using System.Collections.Generic;
using PelviZa;
using Xunit;

namespace Tests
{
    public class PelviZaMathTests
    {
        [Fact]
        public void WeightedStd_WeighsEachValueByItsFrequency()
        {
            var values = new List<double> { 1, 2, 3 };
            var frequencies = new List<double> { 1, 2, 1 };

            // mean (1 + 4 + 3) / 4 = 2, variance (1 + 0 + 1) / 4
            Assert.Equal(Math.Sqrt(0.5), MathFunctions.Weighted_Std(values, frequencies, 4), 12);
            // about a given average: (1 * 4 + 2 * 1 + 1 * 0) / 4
            Assert.Equal(Math.Sqrt(1.5), MathFunctions.StdVariation(3, values, frequencies, 4), 12);
        }

        [Fact]
        public void Sort_OrdersXAndKeepsEachYWithItsX()
        {
            double[] x = { 3, 1, 2 };
            double[] y = { 30, 10, 20 };

            // Both arrays go by ref, and y is reordered in step with x: 3 moves last and takes 30
            // with it.
            SortData.Sort(ref x, ref y);

            Assert.Equal(new double[] { 1, 2, 3 }, x);
            Assert.Equal(new double[] { 10, 20, 30 }, y);
        }
    }
}
