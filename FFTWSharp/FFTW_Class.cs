using System;
using System.Runtime.InteropServices;

namespace FFTWSharp
{
    // For consistency with the C language API, 
    // the fftw_ prefix is preserved
    // for all enums belonging to the FFTW library.


    [Flags]
    public enum fftw_flags : uint
    {
        /// <summary>
        /// These values are passed straight to the planner, so they must match FFTW's C flag bits.
        /// Measure is 0, so an empty flag set means Measure.
        /// </summary>
        Measure            = 0U,
        DestroyInput       = (1U <<  0),
        Unaligned          = (1U <<  1),
        ConserveMemory     = (1U <<  2),
        Exhaustive         = (1U <<  3),
        PreserveInput      = (1U <<  4),
        Patient            = (1U <<  5),
        Estimate           = (1U <<  6),
    }

    /// <summary>
    /// Sign of the exponent in the transform. The Backward result is not divided by n.
    /// </summary>
    public enum fftw_direction : int
    {
        Forward      = -1,
        Backward     =  1,
    }

    /// <summary>
    /// Passed through unchanged, so the order must match FFTW's r2r kind enum.
    /// </summary>
    public enum fftw_kind : uint
    {
        R2HC         =  0U,
        HC2R         =  1U,
        DHT          =  2U,
        REDFT00      =  3U,
        REDFT01      =  4U,
        REDFT10      =  5U,
        REDFT11      =  6U,
        RODFT00      =  7U,
        RODFT01      =  8U,
        RODFT10      =  9U,
        RODFT11      = 10U,
    }

    /// <summary>
    /// Calls into the native FFTW library (double precision)
    /// </summary>
    public static class fftw
    {
        /// <summary>
        /// The loader resolves this library on the first call into any entry point below. Every
        /// plan from dft_1d must be released with destroy_plan.
        /// </summary>
        public const string dllPath = "libfftw3-3.dll";

        /// <summary>
        /// Plans a complex one-dimensional DFT of n points (fftw_plan_dft_1d)
        /// </summary>
        [DllImport(dllPath, EntryPoint = "fftw_plan_dft_1d")]
        public static extern IntPtr dft_1d(int n, IntPtr input, IntPtr output, fftw_direction direction, fftw_flags flags);

        /// <summary>
        /// Executes a plan (fftw_execute)
        /// </summary>
        [DllImport(dllPath, EntryPoint = "fftw_execute")]
        public static extern void execute(IntPtr plan);

        /// <summary>
        /// Frees a plan (fftw_destroy_plan)
        /// </summary>
        [DllImport(dllPath, EntryPoint = "fftw_destroy_plan")]
        public static extern void destroy_plan(IntPtr plan);
    }
}
