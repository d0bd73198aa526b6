/*
 * Binds three native ML_TDR_API functions twice, once to the 64-bit library build and once to the
 * 32-bit build; a process can load only the class whose library matches its own bitness.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace ML
{
    public class ML_WrapperX64
    {
        /// <summary>
        /// The runtime loads this relative path lazily on the first call, so a missing or
        /// wrong-bitness library fails at that call, not at startup.
        /// </summary>
        public const string dllPath = @"lib\x64\ML_TDR_API.dll";

        [DllImport(dllPath, EntryPoint = "APIReadBoardID")]
        public static extern Int32 apiReadBoardID(UInt16 Instance, string iP);

        [DllImport(dllPath, EntryPoint = "APIReadModelNumber")]
        public static extern Int32 apiReadModelNumber(UInt16 Instance, string iP);

        /// <summary>
        /// The return is marshaled as a one-byte bool, not the default four-byte Win32 BOOL.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIConnect")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool api_Connect(UInt16 Instance, string IP, bool IsCoherent);
    }

    public class ML_WrapperX86
    {
        public const string dllPath = @"lib\Win32\ML_TDR_API.dll";

        [DllImport(dllPath, EntryPoint = "APIReadBoardID")]
        public static extern Int32 apiReadBoardID(UInt16 Instance, string iP);

        [DllImport(dllPath, EntryPoint = "APIReadModelNumber")]
        public static extern Int32 apiReadModelNumber(UInt16 Instance, string iP);

        /// <summary>
        /// Same one-byte bool return as the 64-bit declaration.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIConnect")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool api_Connect(UInt16 Instance, string IP, bool IsCoherent);
    }
}
