/*
 * Reach the clock device's registers and the board EEPROM indirectly through a caller-supplied
 * AccessBoardRegisterDelegate. For a clock access, the register number is first written to
 * Clock_Register_Adr, and then Clock_Register_Data is read or written. This happens at index 1
 * when FenlatoFrameVariables.Board_Id is one of the listed BOARDID values, and at index 0
 * otherwise. EEPROM writes likewise set EEProm_Adr before EEProm_Data, inside a 4096-entry block
 * chosen by FenlatoFrameVariables.GuiPresetIndex.
 */
namespace ML
{
    public static partial class SI5346Class
    {
        /// SI5346 Driver
        private static string pRootClockPath = ".";
        /// <summary>
        /// The delegate's bool results are not checked. Because readData starts at 0, 0 is returned
        /// whenever the read leaves it unchanged.
        /// </summary>
        static ushort ReadSilabRegister(ushort register, AccessBoardRegisterDelegate AccessBoardRegister)
        {
            ushort readData = 0;
            // The test is true only for IDs outside the list. For example, a Board_Id of 4044
            // fails the third comparison and takes the index-1 branch.
            if (FenlatoFrameVariables.Board_Id != BOARDID.ML4004_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4024_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4044_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4144_revA &&
                FenlatoFrameVariables.Board_Id != BOARDID.ML4270_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4244_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4344_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4644_REVA &&
                FenlatoFrameVariables.Board_Id != BOARDID.ML4079 && FenlatoFrameVariables.Board_Id != BOARDID.ML4145_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4245_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4146_revA && 
                FenlatoFrameVariables.Board_Id != BOARDID.ML4645_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4939_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4179_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4279)
            {
                //Old board IDs, WRITE DEVICE INDEX/REGISTER
                AccessBoardRegister((ushort)ML.ReadWrite.Write, 0, (ushort)E_Clock.Clock_Register_Adr, ref register);
                // The read must come after the address write, since the data register serves
                // whichever register was addressed last.
                AccessBoardRegister((ushort)ML.ReadWrite.Read, 0, (ushort)E_Clock.Clock_Register_Data, ref readData);
            }
            else
            {
                //new board IDs, WRITE DEVICE INDEX/REGISTER
                AccessBoardRegister((ushort)ML.ReadWrite.Write, 1, (ushort)E_Clock.Clock_Register_Adr, ref register);
                AccessBoardRegister((ushort)ML.ReadWrite.Read, 1, (ushort)E_Clock.Clock_Register_Data, ref readData);
            }
            return readData;
        }
        /// <summary>
        /// This uses the same board-ID test and index choice as ReadSilabRegister, but writes data
        /// in the second step. The method returns nothing, so the caller gets no result from either
        /// delegate call.
        /// </summary>
        public static void WriteSilabRegister(ushort register, ushort data, AccessBoardRegisterDelegate AccessBoardRegister)
        {
            if (FenlatoFrameVariables.Board_Id != BOARDID.ML4004_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4024_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4044_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4144_revA &&
                FenlatoFrameVariables.Board_Id != BOARDID.ML4270_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4244_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4344_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4644_REVA &&
                FenlatoFrameVariables.Board_Id != BOARDID.ML4079 && FenlatoFrameVariables.Board_Id != BOARDID.ML4145_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4245_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4146_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4645_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4939_revA && 
                FenlatoFrameVariables.Board_Id != BOARDID.ML4179_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4279)
            {
                //Old board IDs, SET DEVICE INDEX/REGISTER
                AccessBoardRegister((ushort)ML.ReadWrite.Write, 0, (ushort)E_Clock.Clock_Register_Adr, ref register);
                //Old board IDs, WRITE DATA TO DEVICE INDEX/REGISTER
                AccessBoardRegister((ushort)ML.ReadWrite.Write, 0, (ushort)E_Clock.Clock_Register_Data, ref data);
            }
            else
            {
                //new board IDs, SET DEVICE INDEX/REGISTER
                AccessBoardRegister((ushort)ML.ReadWrite.Write, 1, (ushort)E_Clock.Clock_Register_Adr, ref register);
                //new board IDs, WRITE DATA TO DEVICE INDEX/REGISTER
                AccessBoardRegister((ushort)ML.ReadWrite.Write, 1, (ushort)E_Clock.Clock_Register_Data, ref data);
            }
        }

        /// <summary>
        /// Returns true only when both the address write and the data write report true.
        /// </summary>
        public static bool WriteStatusToEEPromPreset(ushort register, ushort data, AccessBoardRegisterDelegate AccessBoardRegister)
        {
            bool status;

            //---- EEPROM writing ----
            // register (OFFSET, index to starting position)First 4096 are for default, 4096*(x+1) are presets 
            ushort EEPRomAddress = (ushort)(4096 + register + FenlatoFrameVariables.GuiPresetIndex * 4096);
            // For register 5 with GuiPresetIndex 0, the address is 4096 + 5 = 4101; with
            // GuiPresetIndex 2, it is 4096 + 5 + 8192 = 12293. In the default unchecked context,
            // the ushort cast wraps sums of 65536 or more, so GuiPresetIndex 15 with register 0
            // gives address 0.
            status = AccessBoardRegister.Invoke((ushort)ML.ReadWrite.Write, (ushort)ML.FPGA.DevTest_Reg, (ushort)ML.E_DVT.EEProm_Adr, ref EEPRomAddress);
            // Only the low byte is stored, so data 0x1234 writes 0x34.
            ushort EEPRomData = (ushort)((data) & 0xff);
            // Because && short-circuits, a failed address write skips the data write and status
            // stays false.
            status = status && AccessBoardRegister.Invoke((ushort)ReadWrite.Write, (ushort)FPGA.DevTest_Reg, (ushort)E_DVT.EEProm_Data, ref EEPRomData);
            System.Threading.Thread.Sleep(10);
            return status;
        }
        #region Public Constants
        /// <summary>
        /// Equals 1e-20, which fits within decimal's 28 fractional digits.
        /// </summary>
        public const decimal DEFTOLERANCE = 0.00000000000000000001m;

        /// <summary>
        /// A ratio with a 64-bit numerator and denominator. A default instance has Xden equal to 0.
        /// </summary>
        public struct rat
        {
            public long Xnum;
            public long Xden;
        }
        #endregion /// Public Constants
    }

    /// <summary>
    /// The two values use separate bits, so OR-ing their casts gives 0x3 to name both PLLs at once.
    /// </summary>
    public enum SiPLLsToReset
    {
        PLL_A_BERT = 0x1,
        PLL_B_DSO = 0x2
    }
}
