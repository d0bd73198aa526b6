using System;
using System.Collections.Generic;

namespace PelviZa
{
    /// <summary>
    /// Static class with all helper functions of the program
    /// </summary>
    public static class MathFunctions
    {
        /// <summary>
        /// Calculates weighted standard deviation of the given values with given frequencies
        /// </summary>
        /// <param name="average">The average</param>
        /// <param name="values">Values</param>
        /// <param name="frequencies">Frequencies</param>
        /// <param name="totalPartitions">Total number of partitions</param>
        public static double StdVariation(double average, List<double> values, List<double> frequencies,
            double totalPartitions)
        {
            double returnStd = 0;
            // frequencies must have at least values.Count entries.
            for (int i = 0; i < values.Count; i++)
            {
                returnStd += frequencies[i]*Math.Pow((values[i] - average), 2);
            }
            // Divides by totalPartitions, not totalPartitions-1. A zero total yields NaN or
            // Infinity rather than throwing.
            return Math.Sqrt(returnStd/totalPartitions);
        }

        /// <summary>
        /// My own Weighted Std function
        /// </summary>
        /// <param name="data">Data of the partition</param>
        /// <param name="frequencies">Frequencies of the partition</param>
        /// <param name="totalPartitions">Total ammount of partitions</param>
        public static double Weighted_Std(List<double> data, List<double> frequencies, double totalPartitions)
        {
            double average = 0;
            for (int i = 0; i < data.Count; i++)
            {
                average += data[i]*frequencies[i];
            }
            // The mean is sum(data*frequency)/totalPartitions, a true weighted mean only when
            // totalPartitions equals the frequency sum. For example, data {1,3}, frequencies
            // {1,1}, total 2 gives mean 2 and std 1.
            return StdVariation(average/totalPartitions, data, frequencies, totalPartitions);
        }
    }
}
