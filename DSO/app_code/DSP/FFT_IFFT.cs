using System;
using System.Numerics;
using System.Runtime.InteropServices;
using FFTWSharp;

namespace DSO.app_code.DSP
{
    /// <summary>
    /// Fourier transforms computed through FFTW
    /// </summary>
    public static class FFT_IFFT
    {
        /// <summary>
        /// In-place inverse FFT of any length; scale divides the result by the length.
        /// Returns false when FFTW cannot plan the transform.
        /// </summary>
        public static bool Inverse(Complex[] data, bool scale)
        {
            // Pinned so FFTW can read and write the array through a raw pointer while the GC
            // cannot move it. The finally block unpins it even on the early return below.
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                IntPtr pointer = handle.AddrOfPinnedObject();
                // Estimate plans without trial runs, so planning leaves the in-place data
                // untouched. A zero handle means FFTW could not build a plan.
                IntPtr plan = fftw.dft_1d(data.Length, pointer, pointer, fftw_direction.Backward, fftw_flags.Estimate);
                if (plan == IntPtr.Zero) return false;
                fftw.execute(plan);
                fftw.destroy_plan(plan);
            }
            finally
            {
                handle.Free();
            }

            if (scale)
            {
                // The backward transform is not divided by n, so [1,0,0,0] comes back as
                // [1,1,1,1], or 0.25 each after scaling.
                for (int i = 0; i < data.Length; i++) data[i] /= data.Length;
            }
            return true;
        }
    }
}
