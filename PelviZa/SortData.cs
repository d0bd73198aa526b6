/*
 * Sorts paired X and Y arrays in place by ascending X.
 */
using System;

namespace PelviZa
{
    public static class SortData
    {
        public static void Sort(ref double[] X, ref double[] Y)
        {
            // Each Y value moves with its X key; ties keep no guaranteed order.
            Array.Sort(X, Y);
        }
    }
}
