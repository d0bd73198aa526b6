using System;
using System.Linq;
using System.Threading;

namespace ML
{
    /// <summary>
    /// ML_Wrapper is a .NET wrapper for ML_TDR_API.dll
    /// Goal is to leverage the API to minimize workload on the main program
    /// </summary>
    public class ML_Wrapper
    {
        /// <summary>
        /// Every import below binds to this one native library, which is loaded on the first call
        /// to any of them.
        /// </summary>
        public const string dllPath = "ML_TDR_API.dll";

        [System.Runtime.InteropServices.DllImport(dllPath, EntryPoint = "APIReadBoardID")]
        public static extern int api_ReadBoardID(ushort Instance, string iP);

        [System.Runtime.InteropServices.DllImport(dllPath, EntryPoint = "APIReadModelNumber")]
        public static extern int api_ReadModelNumber(ushort Instance, string iP);

        /// <summary>
        /// The return is marshalled as a one-byte bool (I1), so the native result is read as a
        /// single byte rather than a four-byte BOOL. The IP goes out as an ANSI C string.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(dllPath, EntryPoint = "APIConnect")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        public static extern bool api_Connect(
            ushort Instance,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string IP, bool IsCoherent);

        /// <summary>
        /// Data is passed by reference. On a write its value is sent; on a read it is overwritten
        /// with the register value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(dllPath, EntryPoint = "APIAccessBoardRegister")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        public static extern bool api_AccessBoardRegister(ushort Instance,
            ushort Read_Write, ushort Index, ushort Reg, ref ushort Data);

        [System.Runtime.InteropServices.DllImport(dllPath, EntryPoint = "APIDisconnect")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        public static extern bool api_Disconnect(ushort Instance);

        // In-app commands
        /// <summary>
        /// Reads Board identifier
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="iP"></param>
        private static int apiReadBoardID(ushort instance, string iP)
        {
            return api_ReadBoardID(instance, iP);
        }

        private static int apiReadModelNumber(ushort instance, string iP)
        {
            return api_ReadModelNumber(instance, iP);
        }

        /// <summary>
        /// Stays 0 in this class, so every call made through this object targets native instance 0.
        /// </summary>
        ushort instance = 0;

        private static readonly bool Is64 = IntPtr.Size == 8;

        /// <summary>
        /// Connects ethernet and initialize the communication protocol used by multi-lane loader applications
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="iP">The ethernet address of the loader</param>
        /// <param name="FPGABased">TCP connection type</param>
        /// <returns>functional state, sucess(1), fail(0)</returns>

        private static bool apiConnect(ushort instance, string iP, bool FPGABased)
        {
            return api_Connect(instance, iP, FPGABased);
        }

        /// <summary>
        /// Access a register read or write function 
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="Read_Write"></param>
        /// <param name="Index"></param>
        /// <param name="Reg"></param>
        /// <param name="Data"></param>
        private static bool apiAccessBoardRegister(ushort Instance, ushort Read_Write, ushort Index, ushort Reg, ref ushort Data)
        {
            return api_AccessBoardRegister(Instance, Read_Write, Index, Reg, ref Data);
        }

        /// <summary>
        /// The disconnect function for multi-lane application 
        /// </summary>
        /// <returns>functional state, sucess(1), fail(0)</returns>
        /// <param name="instance"></param>
        private static bool apiDisconnect(ushort instance)
        {
            return api_Disconnect(instance);
        }

        /// <summary>
        /// Reads Board identifier installed in hardware 
        /// </summary>
        /// <param name="iP">The IP address of the loader environment</param>
        public int ReadBoardID(string iP)
        {
            // The caller gets -1 when neither connection attempt succeeds within its timeout.
            FenlatoFrameVariables.Board_Id = -1;
            Thread thMLReadID = new Thread(() =>
            {
                // The ID is read after Disconnect, with the IP handed straight to the read call.
                if (Connect(iP, true))
                {
                    this.Disconnect();
                    FenlatoFrameVariables.Board_Id = apiReadBoardID(instance, iP);
                }
            });
            thMLReadID.Start();
            // Waits at most 10 s. A thread still running after that is not stopped and may set
            // Board_Id later.
            thMLReadID.Join(10000);
            // The second attempt, with isCoherent false, always runs. When it connects, its read
            // replaces any value from the first attempt.
            thMLReadID = new Thread(() =>
            {
                if (Connect(iP, false))
                {
                    this.Disconnect();
                    FenlatoFrameVariables.Board_Id = apiReadBoardID(instance, iP);
                }
            });
            thMLReadID.Start();
            thMLReadID.Join(10000);
            return FenlatoFrameVariables.Board_Id;
        }

        public int ReadModelNumber(string iP)
        {
            // Returns -1 if the read has not finished within 3 s. The read thread keeps running
            // past the timeout.
            FenlatoFrameVariables.Board_Model_Number = -1;
            Thread thMLReadID = new Thread(() =>
            {
                FenlatoFrameVariables.Board_Model_Number = apiReadModelNumber(instance, iP);
            });
            thMLReadID.Start();
            thMLReadID.Join(3000);
            return FenlatoFrameVariables.Board_Model_Number;
        }

        /// <summary>
        /// Connects ethernet and initialize the communication protocol used by multi-lane loader applications
        /// </summary>
        /// <param name="ipAddress">The ethernet address of the loader, always can be found at "Utility > Communication" option under the loader's on-screen menu</param>
        /// <param name="isCoherent">TCP connection type</param>
        /// <returns>functional state, sucess(1), fail(0)</returns>
        public bool Connect(string ipAddress, bool isCoherent)
        {
            // The lock object is shared static state, so connect, register access and disconnect
            // are serialised across all wrapper instances and threads.
            lock (FenlatoFrameVariables.ConnectionLockMonitor)
            {
                return apiConnect(instance, ipAddress, isCoherent);
            }
        }

        /// <summary>
        /// Access a register read or write function 
        /// </summary>
        /// <param name="Read_Write"></param>
        /// <param name="Index"></param>
        /// <param name="Reg"></param>
        /// <param name="Data"></param>
        public bool AccessBoardRegister(ushort Read_Write, ushort Index, ushort Reg, ref ushort Data)
        {
            bool retVal = false;
            lock (FenlatoFrameVariables.ConnectionLockMonitor)
            {
                retVal = apiAccessBoardRegister(instance, Read_Write, Index, Reg, ref Data);
            }
            return retVal;
        }

        /// <summary>
        /// Reads a value from EEPROM from a page/address
        /// </summary>
        /// <param name="page"></param>
        /// <param name="address"></param>
        /// <param name="data"></param>
        public bool ReadValueFromEEPROM(ushort page, ushort address, ref ushort data)
        {
            // This is two steps under separate locks: the address goes to EEProm_Adr on the given
            // page, then EEProm_Data is read. Other register traffic can run between the two
            // steps.
            ushort addr = address;
            bool retval = AccessBoardRegister((ushort)ReadWrite.Write, page, (ushort)E_DVT.EEProm_Adr, ref addr);
            ushort tdata = 0;
            // Skipped when the address write fails, which leaves tdata at 0, so data becomes 0.
            retval = retval && AccessBoardRegister((ushort)ReadWrite.Read, page, (ushort)E_DVT.EEProm_Data, ref tdata);
            // Only the low byte is kept, e.g. 0x12AB gives 0xAB.
            data = (ushort)(tdata & 0xFF);
            // The 10 ms pause applies on success and on failure alike.
            Thread.Sleep(10);
            return retval;
        }

        /// <summary>
        /// The disconnect function for multi-lane application 
        /// </summary>
        /// <returns>functional state, sucess(1), fail(0)</returns>
        public bool Disconnect()
        {
            lock (FenlatoFrameVariables.ConnectionLockMonitor)
            {
                return apiDisconnect(instance);
            }
        }
    }
}
