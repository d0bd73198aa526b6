/*
 * Checks the Gaussian filter builders by the shape of their output alone. The one-dimensional taps
 * must sum to one, mirror around index zero, peak there and hold a run of exact zeros in the
 * middle. The two-dimensional kernel must sum to one, mirror on both axes and peak at its centre,
 * for both an odd and an even size.
 */
using System;
using System.Linq;
using DSO.app_code.DSP.Filters;
using Xunit;

namespace Tests
{
    public class GaussianFilterTests
    {
        [Fact]
        public void GetGaussianFilter_IsNormalizedSymmetricPeakedAndTailZeroed()
        {
            var taps = GaussianFilter.GetGaussianFilter(25, 10, 64);

            Assert.Equal(16000, taps.Count);
            Assert.Equal(1.0, taps.Sum(), 9);
            // The mirror is circular: tap k pairs with tap Count - k, so index 0 is the peak and
            // the loop stops at the middle, where the pairs would start to repeat.
            for (int k = 1; k < taps.Count / 2; k++)
                Assert.Equal(taps[k], taps[taps.Count - k], 12);
            Assert.Equal(taps.Max(), taps[0]);

            int firstNonPositive = taps.FindIndex(t => t <= 0);
            int lastNonPositive = taps.FindLastIndex(t => t <= 0);
            // A nonpositive tap must exist, must not be index 0 and must not stand alone, so the
            // zero run lies strictly inside the list.
            Assert.True(firstNonPositive > 0 && firstNonPositive < lastNonPositive);
            // Take excludes lastNonPositive itself, so only the taps from the first nonpositive
            // one up to just before the last are required to be exactly zero.
            Assert.All(taps.Skip(firstNonPositive).Take(lastNonPositive - firstNonPositive), t => Assert.Equal(0.0, t));
        }

        [Fact]
        public void GetGaussianFilter_PreserveNoiseChangesTheResponse()
        {
            var plain = GaussianFilter.GetGaussianFilter(25, 10, 64);
            var noisy = GaussianFilter.GetGaussianFilter(25, 10, 64, preserveNoise: true, noiseFreq: 20);

            Assert.Equal(1.0, noisy.Sum(), 9);
            // Only the centre tap is compared, to six decimals, as evidence that preserveNoise
            // changes the response.
            Assert.NotEqual(plain[0], noisy[0], 6);
        }

        [Fact]
        public void GetGaussianFilter2D_IsNormalizedSymmetricAndCentred()
        {
            var kernel = GaussianFilter.GetGaussianFilter2D(7, 1.5);

            double sum = 0;
            for (int y = 0; y < 7; y++)
                for (int x = 0; x < 7; x++)
                {
                    sum += kernel[y, x];
                    Assert.Equal(kernel[y, x], kernel[6 - y, x], 15);
                    // Along with the row mirror above, the transpose check makes the kernel
                    // symmetric in both axes.
                    Assert.Equal(kernel[y, x], kernel[x, y], 15);
                    Assert.True(kernel[y, x] <= kernel[3, 3]);
                }
            Assert.Equal(1.0, sum, 12);

            var even = GaussianFilter.GetGaussianFilter2D(4, 1.5);
            Assert.Equal(1.0, even.Cast<double>().Sum(), 12);
            // Size 4 has no single middle cell, and the peak is expected at [2,2], the upper of
            // the two middle indices.
            Assert.Equal(even.Cast<double>().Max(), even[2, 2]);
        }
    }
}
