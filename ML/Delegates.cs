/*
 * Declare callback signatures for reading or writing one board register, with 16-bit or 32-bit
 * data passed by ref so that reads return through it.
 */
using System;

namespace ML
{
    /////////Delegates////////////

    /// <summary>
    /// Pointer to the AccessBoardRegister Function
    /// </summary>
    public delegate bool AccessBoardRegisterDelegate(
        ushort Read_Write,
        ushort Index,
        ushort Reg,
        ref ushort Data);

    public delegate bool AccessBoardRegisterUInt32Delegate(
        ushort Read_Write,
        ushort Index,
        ushort Reg,
        ref uint Data);
    ///////////////////////////////
}
