/*
 * Builds Gaussian low-pass kernels that sum to one. The 1D path fills a Hermitian-symmetric
 * frequency response, inverts it with FFT_IFFT.Inverse, keeps the real part, zeroes the middle
 * samples between the first non-positive values found from each end, then normalizes. The 2D path
 * samples a Gaussian on a square grid and normalizes it. Rates and frequencies come in GHz and are
 * scaled by 1e9.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace DSO.app_code.DSP.Filters
{
    public static class GaussianFilter
    {
        private static Func<int, int> Factorial = (x) => x < 0 ? -1 : x == 0 || x == 1 ? 1 : x * Factorial(x - 1);

        private static Complex LastBTresult = Complex.Zero;

        /// <summary>
        /// With a = ln(√2)/fCut², the response at f = fCut is exp(-ln√2) ≈ 0.707, the -3 dB point.
        /// </summary>
        private static double GetGaussianFilterValue(double f, double cutoff)
        {
            var fCut = cutoff * 1000000000.0;
            var a = (Math.Log(Math.Sqrt(2))) / (fCut * fCut);
            var b = Math.Exp(-a * f * f);
            return b;
        }

        public static List<double> GetGaussianFilter(double lineRate, double cutoff, int ptbResolution, int desiredNumSamples = 16000, bool preserveNoise = false, double noiseRatio = 0.2, double noiseFreq = 50.0)
        {
            var lrateFreq = lineRate * 1000000000.0;

            double T0 = 1.0 / lrateFreq;
            double ptb = T0 / ptbResolution;
            // For example, lineRate 10 and ptbResolution 64 give T0 = 1e-10 s, ptb ≈ 1.56e-12 s
            // and maxF = 6.4e11 Hz, the span of the frequency grid.
            double maxF = 1.0 / ptb;

            var cutoffFreq = cutoff * 1000000000.0;
            double exponentCoefficient = (Math.Log(Math.Sqrt(2))) / (cutoffFreq * cutoffFreq);
            var ret = new Complex[desiredNumSamples];
            ret[0] = Math.Exp(0);



            double deltaN = maxF / (desiredNumSamples - 1);

            noiseFreq *= 1000000000.0;

            // Bin n and its mirror N-n get conjugate values so the inverse transform is real; with
            // an even N the middle bin is written twice.
            for (int n = 1; n <= desiredNumSamples/2; n++)
            {
                var fN = n * deltaN;

                Complex pN = Math.Exp(-exponentCoefficient * fN * fN);
                // Above noiseFreq the magnitude becomes noiseRatio and the phase is kept.
                if (preserveNoise && fN > noiseFreq) pN = Complex.FromPolarCoordinates(noiseRatio, pN.Phase);

                ret[n] = pN;
                ret[desiredNumSamples - n] = Complex.Conjugate(pN);
            }

            if (!FFT_IFFT.Inverse(ret, true)) throw new Exception("Error in IFFT");
            
            var impulse = ret.Select(r => r.Real).ToList();
            int firstNonPositive = 0;
            // Each scan stops at the first non-positive sample or at the midpoint, so
            // lastNonPositive never falls below firstNonPositive and the zero block is never
            // negative in length.
            for (; firstNonPositive < impulse.Count / 2; firstNonPositive++) if (impulse[firstNonPositive] <= 0) break;
            int lastNonPositive = impulse.Count - 1;
            for (; lastNonPositive > impulse.Count / 2; lastNonPositive--) if (impulse[lastNonPositive] <= 0) break;
            // Indices firstNonPositive to lastNonPositive-1 become zero and the count stays the
            // same; when neither scan finds a sign change, both end at Count/2 and nothing is
            // zeroed.
            impulse = impulse.Take(firstNonPositive).Concat(new double[lastNonPositive - firstNonPositive]).Concat(impulse.Skip(lastNonPositive)).ToList();

            impulse = Normalize(impulse).ToList();

            return impulse;
        }

        public static double[,] GetGaussianFilter2D(int length, double weight)
        {
            // Set up variables to be used later.
            double[,] weightedAndSmoothenedArray = new double[length, length];// This is the 2d weighted gaussian matrix to be filled later.
            double normalizationSum = 0;// This value will be used to normalize and smoothen the edges of the gaussian curve.

            int radius = length / 2;

            double distance = 0;
            double constant = 1d / (2 * Math.PI * Math.Pow(weight, 2));


            // An odd length centres the grid, so length 5 gives offsets -2..2; the constant
            // cancels out in the later normalization.
            for (int filter_Y = -radius; filter_Y < length - radius; filter_Y++)
            {
                for (int filter_X = -radius; filter_X < length - radius; filter_X++)
                {
                    distance = ((filter_X * filter_X) + (filter_Y * filter_Y)) / (2 * (weight * weight));
                    weightedAndSmoothenedArray[filter_Y + radius, filter_X + radius] = constant * Math.Exp(-distance);
                    normalizationSum += weightedAndSmoothenedArray[filter_Y + radius, filter_X + radius];
                }
            }

            for (int y = 0; y < length; ++y)
            {
                for (int x = 0; x < length; ++x)
                {
                    weightedAndSmoothenedArray[y, x] = weightedAndSmoothenedArray[y, x] * (1d / normalizationSum);
                }
            }

            return weightedAndSmoothenedArray;
        }

        public static List<double> Normalize(IEnumerable<double> impulseResponse)
        {
            var impulse = impulseResponse.ToList();
            // Each value is divided by this sum so the result adds to one, which needs a nonzero
            // sum.
            double sum = impulse.Sum();
            
            for(int i = 0; i < impulse.Count; i++)
            {
                impulse[i] = impulse[i] / sum;
            }

            return impulse;
        }
    }
}
