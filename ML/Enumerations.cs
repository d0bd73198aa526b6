/*
 * Define the numeric codes this program shares with the board: signal codings, clock modes, test
 * settings, and register numbers grouped by block. The E_Clock and E_DVT values are cast to ushort
 * and passed as the Reg argument of an AccessBoardRegisterDelegate. BOARDID holds the identifiers
 * compared against FenlatoFrameVariables.Board_Id to choose a register access path.
 */
using System;

namespace ML
{
    /////////Enumerations////////////
    [Serializable]
    public enum SignalCoding //THIS MUST BE KEPT CONSTESTANT WITH FPGA and GUI
    {
        Auto_Detect = 0,
        NRZ = 1,
        PAM4 = 2,
        QAM4 = 3,
        QAM16 = 4
    }

    /// <summary>
    /// Defines whether we should Read or Write to a single board register
    /// </summary>
    public enum ReadWrite
    {
        /// <summary>
        /// The register helpers cast these to ushort for the Read_Write argument, so a clock
        /// register read writes with 1, then reads with 0.
        /// </summary>
        Read = 0,
        Write = 1
    }


    public enum Si5347Mode //Corresponds directly to FPGA input bit mode
    {
        /// <summary>
        /// Each value is the FPGA input bit mode itself, so renumbering a member would select a
        /// different clock input.
        /// </summary>
        CLK_IN_0 = 0,
        CLK_IN_1 = 1,
        CLK_IN_2 = 2
    }

    public enum Si5436Mode //Corresponds directly to FPGA input bit mode
    {
        /// <summary>
        /// Values run without gaps from 0 to 12, so a new mode needs the next free number rather
        /// than one already in use.
        /// </summary>
        BertOnlyOrLoopback = 0,
        BertDsoExternalClk = 1,
        BertDsoCdr = 2,
        BertDsoCdr_From_RX = 3,
        BertDsoTCXO = 4,
        ML4039_PAM_ATE = 5,
        ML4003BX_CDR = 6,
		ML4025_revE_EXT = 7, 
		ML4025_revE_CDR = 8,
        ML4039E = 9,
        ML1015D_HT = 10,
        ML_4035_HT = 11,
        ML4039Enew = 12
    }

    /// <summary>
    /// Internal clock-block registers 0x100 to 0x109. Clock_Register_Adr and Clock_Register_Data
    /// form an address/data pair that SI5346Class uses to reach device registers indirectly.
    /// </summary>
    enum E_Clock
    {
        REF_CLK_Switch = 0x100,
        Board_Pre_Clock_Divider = 0x101,
        Board_Post_Clock_Divider = 0x102,
        Trigger_Out_Select = 0x103,
        Chip_Ref_Clk_Sel = 0x104,
        Chip_Ref_Clk_Div = 0x105,
        Clock_Register_Adr = 0x106,
        Clock_Register_Data = 0x107,
        Clock_Status = 0x108,
        Setup_CDR = 0x109
    }
    /// <summary>
    /// Device-test registers 0x00 to 0x1D, accessed at index FPGA.DevTest_Reg (0) in
    /// WriteStatusToEEPromPreset.
    /// </summary>
    enum E_DVT
    {
        FIFO_Reset = 0x00,
        BootLoader_Mode = 0x01,
        Port = 0x02,
        /// <summary>
        /// Each register access carries one 16-bit ushort, so a 32-bit IP address, mask or gateway
        /// takes an MSB/LSB pair, and the 48-bit MAC takes HSB, MSB and LSB.
        /// </summary>
        EthIP_MSB = 0x03,
        EthIP_LSB = 0x04,
        EthMask_MSB = 0x05,
        EthMask_LSB = 0x06,
        EthGateway_MSB = 0x07,
        EthGateway_LSB = 0x08,
        DevFirmware_REv = 0x09,
        /// <summary>
        /// EEProm_Adr must be written before EEProm_Data, because the data write lands at the
        /// address set last.
        /// </summary>
        EEProm_Adr = 0x0A,
        EEProm_Data = 0x0B,
        Model_Number = 0x0C,
        Serial_Number = 0x0D,
        Calibration_State = 0x0E,
        Calibration_Time = 0x0F,
        ML4016_TempSense = 0x10,
        Fan_Speed = 0x11,
        FPGA_PWDN = 0x12,               // 1 == powered down
        Low_PWR_Mode = 0x13,            // 1 == enabled
        Board_ID = 0x14,
        Board_Name_1 = 0x15,
        Board_Name_2 = 0x16,
        Board_Name_3 = 0x17,
        Board_Name_4 = 0x18,
        Board_Name_5 = 0x19,
        EthMac_HSB = 0x1A,
        EthMac_MSB = 0x1B,
        EthMac_LSB = 0x1C,
        BW_Select = 0x1D
    }

    enum E_TXRXLayer
    {
        /// <summary>
        /// Transmit/receive registers from 0x0200 upward. Values wider than 16 bits are split into
        /// Lo/Mid/Hi or LSB/MSB registers.
        /// </summary>
        Chip_Reg_add = 0x0200,              // allows it to support 16bits index
        Chip_Read_Data = 0x0201,
        TX_Out_Level = 0x0202,              // 0 low 7 5 high
        TX_CLK_Skew_Level = 0x0203,
        RX_CLK_Skew_Level = 0x0204,
        INPHI_Reset_chip = 0x0205,      //on 4016, index 0x100 with Data 1 is the same thing
        u_code_revision = 0x0206,
        Line_Rate_LSB = 0x0207,
        Line_Rate_MSB = 0x0208,
        Start_point = 0x0209,
        BER_Sweep = 0x020a,
        Error_insertion = 0x020b,
        INPHI_pre_emphasis = 0x020c,
        INPHI_post_emphasis = 0x020d,
        INPHI_Amplitude_Level = 0x020e,
        TX_pattern = 0x020f,
        RX_pattern = 0x0210,
        Custom_pattern_Lo = 0x0211,
        Custom_pattern_Mid = 0x0212,
        Custom_pattern_Hi = 0x0213,
        TX_Pattern_length_Lo = 0x0214,
        TX_Pattern_length_Hi = 0x0215,
        RX_Pattern_length_Lo = 0x0216,
        RX_Pattern_length_Hi = 0x0217,
        TX_invert = 0x0218,
        RX_invert = 0x0219,
        TX_enable = 0x021a,
        RX_enable = 0x021b,
        Pattern_lock = 0x021c,
        RX_DFE_Enable = 0x021d,
        RX_DFE_Value = 0x021e,
        EQL_Reg_add = 0x021f,
        EQL_Reg_data = 0x0220,
        EQL_Dynamic_Time = 0x0221,
        EQL_Dynamic_Reg = 0x0222,
        EQL_Dynamic_Data = 0x0223,
        error_counter = 0x0224,
        Chip_Reg_add_micro = 0x0225,
        Chip_Read_Data_micro = 0x0226,
        High_Volt_Amp_DAC = 0x0227,    		// new for outputAmplitude2
    }

    [Serializable]
    public enum THDMode
    {
        EvenHarmonics = 0x0000,
        OddHarmonics = 0x0001,
        OddAndEvenHarmonics = 0x0002,
    };

    [Serializable]
    public enum THDChannel
    {
        /// <summary>
        /// At -1, Unsupported stays outside the 0 to 7 channel values and cannot be mistaken for
        /// chan0.
        /// </summary>
        Unsupported = -1,
        chan0 = 0x0000,
        chan1 = 0x0001, 
        chan2 = 0x0002,
        chan3 = 0x0003,
        chan4 = 0x0004,
        chan5 = 0x0005,
        chan6 = 0x0006,
        chan7 = 0x0007,
    };

    [Serializable]
    public enum PLL
    {
        NARROW_PLL = 0x0000,
        WIDE_PLL = 0x0001
    }

    [Serializable]
    public enum ConnectionType
    {
        Unsupported = -1,
        Ethernet = 0,
        FPGA = 1,
        SPI = 2
    };

    [Serializable]
    public enum ClockMode
    {
        Bypass = 0,
        Normal = 1,
        CDR = 2,
        Loopback = 3,
        CDR_From_RX = 4,
        /// <summary>
        /// These values do not line up with Si5436Mode: TCXO is 5 here, while BertDsoTCXO is 4.
        /// </summary>
        TCXO = 5,
        FarEnd_CMA_Plug = 6
    }

    /// <summary>
    /// Register index of the board's devices
    /// </summary>
    public enum FPGA
    {
        DevTest_Reg = 0
    }

    /// <summary>
    /// Board identifiers, as the board reports them (FenlatoFrameVariables.Board_Id)
    /// </summary>
    public static class BOARDID
    {
        /// <summary>
        /// The sixteen IDs listed here are the ones SI5346Class routes through index 1 for clock
        /// register access. Any other Board_Id uses index 0.
        /// </summary>
        public const int ML4004_revA = 4004;
        public const int ML4024_revA = 4024;
        public const int ML4044_revA = 4044;
        public const int ML4144_revA = 4144;
        public const int ML4270_revA = 4270;
        public const int ML4244_revA = 4244;
        public const int ML4344_revA = 4344;
        public const int ML4644_REVA = 4644;
        public const int ML4079 = 4079;
        public const int ML4145_revA = 4145;
        public const int ML4245_revA = 4245;
        public const int ML4146_revA = 4146;
        public const int ML4645_revA = 4645;
        public const int ML4939_revA = 4939;
        public const int ML4179_revA = 4179;
        public const int ML4279 = 4279;
    }

    /////////END Enumerations////////////
}
