/*
 * Works out the frequency plan of a phase-locked loop from an input frequency, a requested output
 * frequency and a bandwidth choice, then packs the resulting settings into register words and
 * writes them through a caller-supplied delegate. All state lives in public fields, and the
 * *_Update methods recompute it in a chain. Reference settings feed UpdateFpdFrequency; the
 * phase-detector frequency and a target VCO frequency feed UpdateNDivider; UpdateVCOFrequency and
 * UpdateDistribution then derive the VCO frequency, its gain and the two output frequencies.
 * Validate re-derives calibration and modulator fields and may call Adapt to pull the
 * phase-detector frequency back into range. CalculateOutput runs the whole sequence from a reset
 * baseline, Update_Registers fills regData in the order of the registers list, and that list is
 * written back to front.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ML
{

    /// <summary>
    /// Every calculation reads and writes the public fields directly, so call order matters: set an
    /// input field, then call its matching *_Update method so the fields that depend on it are
    /// recomputed before anything reads them.
    /// </summary>
    public class LMX2582
    {
        /// <summary>
        /// Board register numbers passed to the access delegate; WB_Register_Data takes 266 and
        /// TDR_SamplingClock_Selection 267 by implicit numbering.
        /// </summary>
        public enum E_LMX_Clock{
            WB_Register_Adr=265,
            WB_Register_Data,
            TDR_SamplingClock_Selection
        }
        /// <summary>
        /// Callback for all hardware access; WritePLLRegister passes the ReadWrite.Write code,
        /// index 0, a register number from E_LMX_Clock and the value by reference.
        /// </summary>
        public delegate bool AccessBoardRegisterDelegate(UInt16 Read_Write,UInt16 Index,UInt16 Reg,ref UInt16 Data);
        /// <summary>
        /// Output B frequency. It has no initializer, InitializeVariables does not reset it, and
        /// UpdateOutMux overwrites it from the B mux choice.
        /// </summary>
        public double FoutB_Freq;
        /// <summary>
        /// R0 to R64 hold the last words built by Update_Registers, one for each entry of the
        /// registers list; regData holds their 16-bit casts.
        /// </summary>
        public uint R0;
        public uint R1;
        public uint R2;
        public uint R4;
        public uint R7;
        public uint R8;
        public uint R9;
        public uint R10;
        public uint R11;
        public uint R12;
        public uint R13;
        public uint R14;
        public uint R19;
        public uint R20;
        public uint R22;
        public uint R23;
        public uint R24;
        public uint R25;
        public uint R28;
        public uint R29;
        public uint R30;
        public uint R31;
        public uint R32;
        public uint R33;
        public uint R34;
        public uint R35;
        public uint R36;
        public uint R37;
        public uint R38;
        public uint R39;
        public uint R40;
        public uint R41;
        public uint R42;
        public uint R43;
        public uint R44;
        public uint R45;
        public uint R46;
        public uint R47;
        public uint R48;
        public uint R59;
        public uint R61;
        public uint R62;
        public uint R64;
        /// <summary>
        /// Target values for the search in BW, keyed by Bandwith. BW indexes this dictionary
        /// directly, so every enum member needs an entry or the lookup throws KeyNotFoundException.
        /// </summary>
        private Dictionary<Bandwith, double> BandwithConstantValues;


        /// <summary>
        /// Bandwidth choices passed to CalculateOutput and BW; each member is used only as a key
        /// into BandwithConstantValues.
        /// </summary>
        public enum Bandwith
        {
            _10kHz = 0,
            _20kHz = 1,
            _40kHz = 2,
            _80kHz = 3,
            _100kHz = 4,
            _150kHz = 5,
            _200kHz = 6,
            _250kHz = 7,
            _300kHz = 8,
            _350kHz = 9,
            _500kHz = 10,
            _750kHz = 11,
            _1MHz = 12,
            _2MHz = 13,
            _4MHz = 14,
            _5MHz = 15,
            _6MHz = 16,
            _8MHz = 17,
            _10MHz = 18,
            _15MHz = 19
        }
        /// <summary>
        /// Working copy of the device fields. These initial values are the ones InitializeVariables
        /// restores, so the two lists must be kept in step.
        /// </summary>
        public int LD_EN = 1;
        public int FCAL_HPFD_ADJ = 0;
        public int FCAL_LPFD_ADJ = 0;
        public int ACAL_EN = 1;
        public int FCAL_EN = 1;
        public int MUXOUT_SEL = 1;
        public int RESET = 0;
        public int POWERDOWN = 0;
        public int CAL_CLK_DIV = 0;
        public int ACAL_CMP_DLY = 25;
        public int VCO_IDAC_OVR = 0;
        public int VCO_CAPCTRL_OVR = 0;
        public int OSC_2X = 0;
        public int REF_EN = 1;
        public int MULT = 1;
        public int PLL_R = 1;
        public int PLL_R_PRE = 1;
        public int CP_EN = 1;
        public int PFD_CTL = 0;
        public int CP_IDN = 3;
        public int CP_IUP = 3;
        public int CP_ICOARSE = 0;
        public int VCO_IDAC = 300;
        public int ACAL_VCO_IDAC_STRT = 300;
        public int VCO_CAPCTRL = 0;
        public int FCAL_VCO_SEL_STRT = 0;
        public int VCO_SEL = 1;
        public int VCO_SEL_FORCE = 0;
        public int MASH_DITHER = 0;
        public int VCO_DISTB_PD = 1;
        public int VCO_DISTA_PD = 0;
        public int CHDIV_DIST_PD = 0;
        public int CHDIV_EN = 1;
        public int CHDIV_SEG2 = 1;
        public int CHDIV_SEG3_EN = 0;
        public int CHDIV_SEG2_EN = 0;
        public int CHDIV_SEG1 = 1;
        public int CHDIV_SEG1_EN = 1;
        public int CHDIV_DISTB_EN = 0;
        public int CHDIV_DISTA_EN = 1;
        public int CHDIV_SEG_SEL = 1;
        public int CHDIV_SEG3 = 1;
        public int PLL_N_PRE = 0;
        public int PLL_N = 27;
        public int PFD_DLY = 2;
        public long PLL_DEN = 1;
        public int MASH_SEED = 0;
        public long PLL_NUM = 0;
        public int OUTA_POW = 15;
        public int OUTB_PD = 0;
        public int OUTA_PD = 0;
        public int MASH_ORDER = 3;
        public int OUTA_MUX = 0;
        public int OUTB_POW = 15;
        public int OUTB_MUX = 0;
        public int MUXOUT_HDRV = 0;
        public int LD_TYPE = 1;
        public int ACAL_FAST = 0;
        public int FCAL_FAST = 0;
        public int AJUMP_SIZE = 3;
        public int FJUMP_SIZE = 7;
        /// <summary>
        /// CP is derived by UpdateCPGain from CP_IUP and CP_ICOARSE; CP_dec and CP_GainMulti are
        /// only initialized and printed.
        /// </summary>
        public double CP = 0;
        public int CP_dec = 23;
        public int CP_GainMulti = 0;
        /// <summary>
        /// All frequencies share the unit of the Fin passed to CalculateOutput. The defaults agree
        /// with each other: Fosc 100 with unit dividers gives Fpd 100, N 27 × 2 × 100 gives VCO
        /// 5400, and 5400 / 3 gives output 1800.
        /// </summary>
        public double Fosc_Freq = 100;
        public double Fpd_Freq = 100;
        public int VCO_2X = 0;
        public double Fvco_Freq = 5400;
        public double VCO_MULTIPLIED_Freq = 5400;
        /// <summary>
        /// Written by UpdateVCOGain whenever the VCO frequency is recomputed, and read by BW.
        /// </summary>
        public double CalculatedKvco = 53;
        public double FoutA_Freq = 1800;
        /// <summary>
        /// Product of the enabled divider segments, written by CalculateChDiv and UpdateChDiv and
        /// divided into the VCO frequency by UpdateOutMux.
        /// </summary>
        public int CalculatedTotalDivide = 3;
        public int OUTA_PWR = 15;
        public int OUTB_PWR = 15;
        /// <summary>
        /// Set to 1 by UpdatePowerSettings when the output is powered down or its mux selects a
        /// disabled path, otherwise 0.
        /// </summary>
        public double FoutA_PD = 0;
        public double FoutB_PD = 0;
        /// <summary>
        /// Register numbers written by CalculateOutput. Position i pairs with regData[i], so this
        /// list and the order of Add calls in Update_Registers must match; both have 43 entries.
        /// </summary>
        List<UInt16> registers = new List<UInt16>
    {
        0,  1,  2,  4, 7, 8, 9, 10, 11, 12, 13, 14, 19, 20, 22, 23, 24, 25, 28, 29, 30, 31, 32, 33,
        34, 35, 36, 37, 38, 39, 40, 41, 42, 43, 44, 45, 46, 47, 48, 59, 61, 62, 64
        };
        /// <summary>
        /// Filled by Update_Registers and empty until it has run, so CalculateOutput must build it
        /// before the write loop indexes it.
        /// </summary>
        List<UInt16> regData = new List<UInt16>();

        /// <summary>
        /// Fills the bandwidth lookup with one value for each of the 20 Bandwith members.
        /// </summary>
        public LMX2582()
        {
            this.BandwithConstantValues = new Dictionary<Bandwith, double>();
            BandwithConstantValues.Add(Bandwith._10kHz, 0.172);
            BandwithConstantValues.Add(Bandwith._20kHz, 0.5624);
            BandwithConstantValues.Add(Bandwith._40kHz, 1.4774);
            BandwithConstantValues.Add(Bandwith._80kHz, 3.27);
            BandwithConstantValues.Add(Bandwith._100kHz, 4.149);
            BandwithConstantValues.Add(Bandwith._150kHz, 6.334);
            BandwithConstantValues.Add(Bandwith._200kHz, 8.54);
            BandwithConstantValues.Add(Bandwith._250kHz, 10.80);
            BandwithConstantValues.Add(Bandwith._300kHz, 13);
            BandwithConstantValues.Add(Bandwith._350kHz, 15.4);
            BandwithConstantValues.Add(Bandwith._500kHz, 0.28);
            BandwithConstantValues.Add(Bandwith._750kHz, 0.45);
            BandwithConstantValues.Add(Bandwith._1MHz, 0.65);
            BandwithConstantValues.Add(Bandwith._2MHz, 0.328);
            BandwithConstantValues.Add(Bandwith._4MHz, 0.6145);
            BandwithConstantValues.Add(Bandwith._5MHz, 0.82);
            BandwithConstantValues.Add(Bandwith._6MHz, 1.048);
            BandwithConstantValues.Add(Bandwith._8MHz, 1.6);
            BandwithConstantValues.Add(Bandwith._10MHz, 0.6625);
            BandwithConstantValues.Add(Bandwith._15MHz, 1.2);
        }

        /// <summary>
        /// Writes the current fields to the console in a fixed order. Most lines have no label, so
        /// the output can only be read against this order; Fpd_Freq is printed twice.
        /// </summary>
        public void printValue()
        {
            System.Console.WriteLine("Fpd_Freq = " + Fpd_Freq);
            System.Console.WriteLine("LD_EN = " + LD_EN);
            System.Console.WriteLine(FCAL_HPFD_ADJ);
            System.Console.WriteLine(FCAL_LPFD_ADJ);
            System.Console.WriteLine(ACAL_EN);
            System.Console.WriteLine(FCAL_EN);
            System.Console.WriteLine(MUXOUT_SEL);
            System.Console.WriteLine(RESET);
            System.Console.WriteLine(POWERDOWN);
            System.Console.WriteLine(CAL_CLK_DIV);
            System.Console.WriteLine(ACAL_CMP_DLY);
            System.Console.WriteLine(VCO_IDAC_OVR);
            System.Console.WriteLine(VCO_CAPCTRL_OVR);
            System.Console.WriteLine("OSC_2X = " + OSC_2X);
            System.Console.WriteLine(REF_EN);
            System.Console.WriteLine("MULT =" + MULT);
            System.Console.WriteLine("PLL_R =" + PLL_R);
            System.Console.WriteLine("PLL_R_PRE = " + PLL_R_PRE);
            System.Console.WriteLine(CP_EN);
            System.Console.WriteLine(PFD_CTL);
            System.Console.WriteLine("CP_IDN = " + CP_IDN);
            System.Console.WriteLine("CP_IUP = " + CP_IUP);
            System.Console.WriteLine(CP_ICOARSE);
            System.Console.WriteLine(VCO_IDAC);
            System.Console.WriteLine(ACAL_VCO_IDAC_STRT);
            System.Console.WriteLine(VCO_CAPCTRL);
            System.Console.WriteLine(FCAL_VCO_SEL_STRT);
            System.Console.WriteLine(VCO_SEL);
            System.Console.WriteLine(VCO_SEL_FORCE);
            System.Console.WriteLine(MASH_DITHER);
            System.Console.WriteLine(VCO_DISTB_PD);
            System.Console.WriteLine(VCO_DISTA_PD);
            System.Console.WriteLine(CHDIV_DIST_PD);
            System.Console.WriteLine(CHDIV_EN);
            System.Console.WriteLine(CHDIV_SEG2);
            System.Console.WriteLine(CHDIV_SEG3_EN);
            System.Console.WriteLine(CHDIV_SEG2_EN);
            System.Console.WriteLine(CHDIV_SEG1);
            System.Console.WriteLine(CHDIV_SEG1_EN);
            System.Console.WriteLine(CHDIV_DISTB_EN);
            System.Console.WriteLine(CHDIV_DISTA_EN);
            System.Console.WriteLine(CHDIV_SEG_SEL);
            System.Console.WriteLine(CHDIV_SEG3);
            System.Console.WriteLine("PLL_N_PRE = " + PLL_N_PRE);
            System.Console.WriteLine("PLL_N =" + PLL_N);
            System.Console.WriteLine(PFD_DLY);
            System.Console.WriteLine("PLL_DEN = " + PLL_DEN);
            System.Console.WriteLine(MASH_SEED);
            System.Console.WriteLine("PLL_NUM = " + PLL_NUM);
            System.Console.WriteLine(OUTA_POW);
            System.Console.WriteLine(OUTB_PD);
            System.Console.WriteLine(OUTA_PD);
            System.Console.WriteLine(MASH_ORDER);
            System.Console.WriteLine(OUTA_MUX);
            System.Console.WriteLine(OUTB_POW);
            System.Console.WriteLine(OUTB_MUX);
            System.Console.WriteLine(MUXOUT_HDRV);
            System.Console.WriteLine(LD_TYPE);
            System.Console.WriteLine(ACAL_FAST);
            System.Console.WriteLine(FCAL_FAST);
            System.Console.WriteLine(AJUMP_SIZE);
            System.Console.WriteLine(FJUMP_SIZE);
            System.Console.WriteLine("CP = " + CP);
            System.Console.WriteLine(CP_dec);
            System.Console.WriteLine(CP_GainMulti);
            System.Console.WriteLine("Fosc_Freq = " + Fosc_Freq);
            System.Console.WriteLine("Fpd_Freq = " + Fpd_Freq);
            System.Console.WriteLine(VCO_2X);
            System.Console.WriteLine("Fvco_Freq = " + Fvco_Freq);
            System.Console.WriteLine(VCO_MULTIPLIED_Freq);
            System.Console.WriteLine(CalculatedKvco);
            System.Console.WriteLine("FoutA_Freq = " + FoutA_Freq);
            System.Console.WriteLine(CalculatedTotalDivide);
            System.Console.WriteLine(OUTA_PWR);
            System.Console.WriteLine(OUTB_PWR);
            System.Console.WriteLine("FoutB_Freq  = " + FoutB_Freq);
            System.Console.WriteLine(FoutA_PD);
            System.Console.WriteLine(FoutB_PD);
        }

        /// <summary>
        /// Numerator and denominator returned by dec2rat and stored into PLL_NUM and PLL_DEN.
        /// </summary>
        public struct rat
        {
            public long Fnum;
            public long Fden;
        }
        /// <summary>
        /// One candidate reference setting found by Fpd_Near and Fpd_Near2. The int constructor
        /// sets all four values to 1 whatever its argument; default(FPDVaribles) leaves them 0.
        /// </summary>
        public struct FPDVaribles
        {
            public int Doubler;
            public int Pre_R;
            public int Multilpier;
            public int Post_R;
            public FPDVaribles(int a)
            {
                this.Doubler = 1;
                this.Pre_R = 1;
                this.Multilpier = 1;
                this.Post_R = 1;
            }
        }
        /// <summary>
        /// Best charge-pump code and gain step found so far by BW.
        /// </summary>
        public struct BWtemp
        {
            public int CP_IUP;
            public double Gain;
        }
        /// <summary>
        /// Restores every device and derived field to the baseline that the field initializers also
        /// set. FoutB_Freq, the R fields and regData are left unchanged.
        /// </summary>
        public void InitializeVariables()
        {
            LD_EN = 1;
            FCAL_HPFD_ADJ = 0;
            FCAL_LPFD_ADJ = 0;
            ACAL_EN = 1;
            FCAL_EN = 1;
            MUXOUT_SEL = 1;
            RESET = 0;
            POWERDOWN = 0;
            CAL_CLK_DIV = 0;
            ACAL_CMP_DLY = 25;
            VCO_IDAC_OVR = 0;
            VCO_CAPCTRL_OVR = 0;
            OSC_2X = 0;
            REF_EN = 1;
            MULT = 1;
            PLL_R = 1;
            PLL_R_PRE = 1;
            CP_EN = 1;
            PFD_CTL = 0;
            CP_IDN = 3;
            CP_IUP = 3;
            CP_ICOARSE = 0;
            VCO_IDAC = 300;
            ACAL_VCO_IDAC_STRT = 300;
            VCO_CAPCTRL = 0;
            FCAL_VCO_SEL_STRT = 0;
            VCO_SEL = 1;
            VCO_SEL_FORCE = 0;
            MASH_DITHER = 0;
            VCO_DISTB_PD = 1;
            VCO_DISTA_PD = 0;
            CHDIV_DIST_PD = 0;
            CHDIV_EN = 1;
            CHDIV_SEG2 = 1;
            CHDIV_SEG3_EN = 0;
            CHDIV_SEG2_EN = 0;
            CHDIV_SEG1 = 1;
            CHDIV_SEG1_EN = 1;
            CHDIV_DISTB_EN = 0;
            CHDIV_DISTA_EN = 1;
            CHDIV_SEG_SEL = 1;
            CHDIV_SEG3 = 1;
            PLL_N_PRE = 0;
            PLL_N = 27;
            PFD_DLY = 2;
            PLL_DEN = 1;
            MASH_SEED = 0;
            PLL_NUM = 0;
            OUTA_POW = 15;
            OUTB_PD = 0;
            OUTA_PD = 0;
            MASH_ORDER = 3;
            OUTA_MUX = 0;
            OUTB_POW = 15;
            OUTB_MUX = 0;
            MUXOUT_HDRV = 0;
            LD_TYPE = 1;
            ACAL_FAST = 0;
            FCAL_FAST = 0;
            AJUMP_SIZE = 3;
            FJUMP_SIZE = 7;
            CP = 0;
            CP_dec = 23;
            CP_GainMulti = 0;
            Fosc_Freq = 100;
            Fpd_Freq = 100;
            VCO_2X = 0;
            Fvco_Freq = 5400;
            VCO_MULTIPLIED_Freq = 5400;
            CalculatedKvco = 53;
            FoutA_Freq = 1800;
            CalculatedTotalDivide = 3;
            OUTA_PWR = 15;
            OUTB_PWR = 15;
            FoutA_PD = 0;
            FoutB_PD = 0;
        }

        /// <summary>
        /// Runs the full calculation: reset the baseline, apply the input frequency, plan both
        /// outputs for Fout, choose the reference dividers for a phase-detector frequency near 100,
        /// pick the charge-pump setting for the bandwidth, then build and write every register.
        /// Validate runs after each stage so that the next stage reads corrected calibration, N and
        /// modulator fields.
        /// </summary>
        public void CalculateOutput(ref double Fin, ref double Fout, Bandwith BandwithSelection, AccessBoardRegisterDelegate AccessBoardRegister)
        {
            // Starting from the baseline makes the result independent of any earlier call on this
            // instance.
            InitializeVariables();
            Fosc_Freq = Fin;
            Fosc_FREQ_Update();
            Validate();
            FoutA_Freq = Fout;
            FoutA_FREQ_Update();
            Validate();
            // B gets the same request. FoutB_FREQ_Update recomputes the shared VCO frequency and
            // divider fields, so this later pass decides their final values.
            FoutB_Freq = Fout;
            FoutB_FREQ_Update();
            Validate();
            // Fpd_Near2 picks doubler and R dividers giving a phase-detector frequency closest to
            // 100; Fpd_FREQ_Update then rounds PLL_R to match the resulting Fpd_Freq.
            Fpd_Freq = 100;
            Fpd_Near2(Fpd_Freq);
            Fpd_FREQ_Update();
            Validate();
            // BW reads the VCO frequency, gain and Fpd produced above, so it must come after the
            // frequency steps.
            BW(BandwithSelection);
            Validate();
            // Runs only after every field is final, because it captures the current values into
            // regData.
            Update_Registers();

            // Fout is written back only when both outputs reached the same frequency; otherwise
            // the caller's value stays as passed. Fin is never written.
            if (FoutA_Freq == FoutB_Freq) Fout = FoutA_Freq;

            // register와 data 쌍을 갖고있는 registers, regData
            // 역으로 접근하여 레지스터 설정값 적용
            for (int i = registers.Count()-1; i >= 0; --i)
            {
                // Each entry costs two delegate calls, one for the address and one for the data,
                // in WritePLLRegister.
                WritePLLRegister(registers[i], regData[i], AccessBoardRegister);
            }
        }

        // 레지스터 설정값 갱신
        public void UpdateALL()
        {
            // Recomputes in dependency order: Fpd first because the VCO frequency uses it, then
            // the VCO frequency and gain, the output path and the charge-pump gain, before
            // Validate adjusts calibration and modulator fields.
            UpdateFpdFrequency();
            UpdateVCOFrequency();
            UpdateDistribution();
            UpdateCPGain();
            Validate();
        }
        /// <summary>
        /// Fpd = MULT × Fosc / (PLL_R_PRE × PLL_R) × (1 + OSC_2X). For example, Fosc 100 with MULT
        /// 1, both dividers 1 and no doubler gives 100; with OSC_2X = 1 and PLL_R 4 it gives 50.
        /// </summary>
        public void UpdateFpdFrequency()
        {
            int D = this.PLL_R_PRE * this.PLL_R;
            // A zero or negative divider product is treated as 1, which keeps the division finite.
            if (D < 1) D = 1;
            double retVal = this.MULT * this.Fosc_Freq / D * (1 + this.OSC_2X);

            //Update Fpd_Freq
            this.Fpd_Freq = retVal;
        }
        /// <summary>
        /// Inverse of UpdateNDivider: Fvco = (PLL_N + PLL_NUM / PLL_DEN) × 2 × (PLL_N_PRE + 1) ×
        /// Fpd / (VCO_2X + 1). With the defaults, (27 + 0/1) × 2 × 100 / 1 = 5400.
        /// </summary>
        public void UpdateVCOFrequency()
        {
            double Fpd = this.Fpd_Freq;
            double N = this.PLL_NUM;
            double D = this.PLL_DEN;
            double PLL_PRE = 2 * (this.PLL_N_PRE + 1);
            int PLL = this.PLL_N;
            // A denominator below 1 becomes 1 and a numerator below 1 becomes 0, so the fractional
            // part never divides by zero or goes negative.
            if (D < 1) { D = 1; }
            if (N < 1) { N = 0; }
            double retVal = (PLL + (N / D)) * PLL_PRE * Fpd / (this.VCO_2X + 1);
            this.Fvco_Freq = retVal;
            // VCO_MULTIPLIED_Freq undoes the VCO_2X division and equals the pre-doubler product (N
            // + NUM/DEN) × prescaler × Fpd.
            this.VCO_MULTIPLIED_Freq = (retVal * (this.VCO_2X + 1));
            // The gain depends on the new Fvco_Freq, so it is refreshed right after it.
            UpdateVCOGain();
        }
        /// <summary>
        /// Maps the VCO frequency to a gain by straight-line interpolation between table points
        /// from 3550 to 7100; below and above that span it holds constant end values.
        /// </summary>
        public void UpdateVCOGain()
        {

            double Fvco = this.Fvco_Freq;
            double retVal;

            // For example, Fvco 5400 falls in the 5008 to 5566 segment: 32.29 + 10.79 × 392 / 558
            // ≈ 39.87.
            if (Fvco < 3550) retVal = 24.250;
            else if (Fvco < 4068) retVal = 24.250 + (12.950000000000003 * (Fvco - 3550) / (4068 - 3550));
            else if (Fvco < 4530) retVal = 26.44 + (12.459999999999997 * (Fvco - 4068) / (4530 - 4068));
            else if (Fvco < 5008) retVal = 28.27 + (13.30 * (Fvco - 4530) / (5008 - 4530));
            else if (Fvco < 5566) retVal = 32.29 + (10.79 * (Fvco - 5008) / (5566 - 5008));
            else if (Fvco < 6062) retVal = 38.37 + (9.730000000000004 * (Fvco - 5566) / (6062 - 5566));
            else if (Fvco < 6594) retVal = 44.03 + (11.439999999999998 * (Fvco - 6062) / (6594 - 6062));
            else if (Fvco < 7100) retVal = 46.84 + (10.219999999999999 * (Fvco - 6594) / (7100 - 6594));
            else retVal = 57.06;

            this.CalculatedKvco = retVal;
        }
        /// <summary>
        /// CalculateChDiv runs first because UpdateOutMux divides by its result;
        /// UpdatePowerSettings runs last and reads the mux and path fields.
        /// </summary>
        public void UpdateDistribution()
        {
            CalculateChDiv();
            UpdateOutMux();
            UpdatePowerSettings();
        }
        /// <summary>
        /// Turns the segment codes into a total divide. CHDIV_SEG1 code 0 means 2 and code 1 means
        /// 3; SEG2 and SEG3 codes 1, 2, 4 and 8 mean 2, 4, 6 and 8; any other code means 1.
        /// </summary>
        public void CalculateChDiv()
        {
            int S1 = 1;
            int S2 = 1;
            int S3 = 1;
            int retVal = 1;
            if (this.CHDIV_SEG1 == 0) S1 = 2;
            else if (this.CHDIV_SEG1 == 1) S1 = 3;
            else S1 = 1;

            if (this.CHDIV_SEG2 == 8) S2 = 8;
            else if (this.CHDIV_SEG2 == 4) S2 = 6;
            else if (this.CHDIV_SEG2 == 2) S2 = 4;
            else if (this.CHDIV_SEG2 == 1) S2 = 2;
            else S2 = 1;

            if (this.CHDIV_SEG3 == 8) S3 = 8;
            else if (this.CHDIV_SEG3 == 4) S3 = 6;
            else if (this.CHDIV_SEG3 == 2) S3 = 4;
            else if (this.CHDIV_SEG3 == 1) S3 = 2;
            else S3 = 1;

            // CHDIV_SEG_SEL 4 multiplies all three segments, 2 the first two, and anything else
            // uses segment 1 alone. With the defaults (SEG1 = 1, SEG_SEL = 1) the total is 3; SEG1
            // = 0, SEG2 = 8, SEG3 = 1 with SEG_SEL 4 gives 2 × 8 × 2 = 32.
            if (this.CHDIV_SEG_SEL == 4) retVal = S1 * S2 * S3;
            else if (this.CHDIV_SEG_SEL == 2) retVal = S1 * S2;
            else retVal = S1;
            this.CalculatedTotalDivide = retVal;
        }
        /// <summary>
        /// Each output takes either the divided VCO frequency (mux 0) or the undivided one (any
        /// other value). With the defaults, 5400 / 3 = 1800.
        /// </summary>
        public void UpdateOutMux()
        {
            double VCO_OUT = this.Fvco_Freq * (1 + this.VCO_2X);
            double DIV_OUT = VCO_OUT / this.CalculatedTotalDivide;

            if (this.OUTA_MUX == 0) FoutA_Freq = DIV_OUT;
            else FoutA_Freq = VCO_OUT;
            if (this.OUTB_MUX == 0) FoutB_Freq = DIV_OUT;
            else FoutB_Freq = VCO_OUT;
        }

        /// <summary>
        /// An output counts as off when it is powered down, or when its mux selects the divider
        /// path while that path is disabled, or the direct VCO path while that path is powered
        /// down.
        /// </summary>
        public void UpdatePowerSettings()
        {
            this.FoutA_PD = 0;
            this.FoutB_PD = 0;
            if ((this.OUTA_PD == 1) || ((this.OUTA_MUX == 0) && (this.CHDIV_DISTA_EN == 0)) || ((this.OUTA_MUX == 1) && (this.VCO_DISTA_PD == 1))) this.FoutA_PD = 1;
            if ((this.OUTB_PD == 1) || ((this.OUTB_MUX == 0) && (this.CHDIV_DISTB_EN == 0)) || ((this.OUTB_MUX == 1) && (this.VCO_DISTB_PD == 1))) this.FoutB_PD = 1;
        }

        /// <summary>
        /// Maps the CP_ICOARSE code to a multiplier (0 → 1, 1 → 2, 2 → 1.5, 3 → 2.5), then applies
        /// a piecewise-linear formula in CP_IUP whose offset changes at 8, 16 and 24.
        /// </summary>
        public void UpdateCPGain()
        {
            int REG = this.CP_IUP;
            double Coarse = 1.0;
            switch (this.CP_ICOARSE)
            {
                case 3:
                    Coarse = 2.5; break;
                case 2:
                    Coarse = 1.5; break;
                case 1:
                    Coarse = 2; break;
                default:
                    Coarse = 1; break;
            }
            // For example, CP_IUP 3 with coarse code 0 gives 3 × 1 × 0.156 = 0.468; CP_IUP 10 with
            // code 3 gives (1.56 + 1.252) × 2.5 = 7.03. CP_IDN is copied from CP_IUP after every
            // branch.
            if (REG < 8) this.CP = REG * Coarse * 0.156;
            else if (REG < 16) this.CP = ((REG * 0.156) + 1.252) * Coarse;
            else if (REG < 24) this.CP = ((REG * 0.156) - 1.246) * Coarse;
            else this.CP = ((REG * 0.156) - 0.0084) * Coarse; this.CP_IDN = this.CP_IUP;
        }

        /// <summary>
        /// Brings the dependent fields back in line with the current frequencies: calibration clock
        /// divider, multiplier, phase-detector range, FCAL adjustments, N prescaler, N limits and
        /// modulator order. Several steps rerun the update chain, so Fpd_Freq, PLL_N and the output
        /// fields can all change here.
        /// </summary>
        public void Validate()
        {
            double Fosc_local = this.Fosc_Freq;
            int CAL = 0;

            // The calibration divider follows Fosc in steps: up to 200.01 → 0, up to 400.01 → 1,
            // up to 800.01 → 2, else 3. The default Fosc 100 gives 0.
            if (Fosc_local < 200.01) { CAL = 0; }
            else if (Fosc_local < 400.01) { CAL = 1; }
            else if (Fosc_local < 800.01) { CAL = 2; }
            else { CAL = 3; }

            if (!(this.CAL_CLK_DIV == CAL))
            {
                this.CAL_CLK_DIV = CAL;
            }

            int pre = this.PLL_R_PRE; if (pre == 0) pre = 1;
            double Prex2 = (this.OSC_2X + 1) * Fosc_local / pre;
            double mult_pd_local = (Prex2 * MULT);
            // MULT 2 is replaced by 1 and the chain is rerun; MULT above 6 is set to 1 without
            // rerunning anything; values 3 to 6 and values below 1 are left as they are.
            if (MULT == 1) { }
            else if (MULT == 2) { MULT = 1; MULT_Update(); }
            else if (MULT > 6) { MULT = 1; }

            // An Fpd_Freq outside 0.25 to 200 makes Adapt step PLL_R_PRE until the raw Fpd falls
            // back inside.
            if (this.Fpd_Freq < .25 || this.Fpd_Freq > 200)
            {
                Adapt();
            }

            double c_Fpd = this.Fpd_Freq;
            int lpfd_Adj = 0, hpfd_Adj = 0;
            // Below 10, lower Fpd gets a higher FCAL_LPFD_ADJ (3 under 2.5); above 100.1, higher
            // Fpd gets a higher FCAL_HPFD_ADJ (3 from 200.1). Fpd 100 leaves both at 0.
            if (c_Fpd < 2.5) { lpfd_Adj = 3; hpfd_Adj = 0; }
            else if (c_Fpd < 5) { lpfd_Adj = 2; hpfd_Adj = 0; }
            else if (c_Fpd < 10) { lpfd_Adj = 1; hpfd_Adj = 0; }
            else if (c_Fpd < 100.1) { lpfd_Adj = 0; hpfd_Adj = 0; }
            else if (c_Fpd < 150.1) { lpfd_Adj = 0; hpfd_Adj = 1; }
            else if (c_Fpd < 200.1) { lpfd_Adj = 0; hpfd_Adj = 2; }
            else { lpfd_Adj = 0; hpfd_Adj = 3; }
            if (this.FCAL_LPFD_ADJ != lpfd_Adj)
            {
                this.FCAL_LPFD_ADJ = lpfd_Adj;
            }
            if (this.FCAL_HPFD_ADJ != hpfd_Adj)
            {
                this.FCAL_HPFD_ADJ = hpfd_Adj;
            }
            // For an Fpd at or below 5.0001, the N prescaler switches to 1 (×4 instead of ×2), and
            // N is recomputed for the same VCO frequency.
            if (this.PLL_N_PRE == 0)
            {
                if (this.Fpd_Freq < (5.0001))
                {
                    this.PLL_N_PRE = 1;
                    PLL_N_PRE_Update();
                }
            }
            // An N below 9 triggers Adapt, which raises PLL_R_PRE to lower Fpd so the recomputed N
            // grows.
            int N_actual = this.PLL_N;
            if (N_actual < 9)
            {
                Adapt();
            }

            // PLL_N_Update clamps N to 9 to 4095 and recomputes the VCO frequency from it, so the
            // modulator choice below always sees an N of at least 9.
            PLL_N_Update();
            N_actual = this.PLL_N;
            // The modulator order and PFD delay rise with N: 9–10 → 0/1, 11–15 → 1/1, 16–17 → 2/2,
            // 18–29 → 3/2, 30 and above → 4/8. The default N 27 gives order 3 and delay 2.
            if (N_actual >= 9 && N_actual < 11)
            {
                this.MASH_ORDER = 0;
                this.PFD_DLY = 1;
            }
            else if (N_actual >= 11 && N_actual < 16)
            {
                this.MASH_ORDER = 1;
                this.PFD_DLY = 1;
            }
            else if (N_actual >= 16 && N_actual < 18)
            {
                this.MASH_ORDER = 2;
                this.PFD_DLY = 2;
            }
            else if (N_actual >= 18 && N_actual < 30)
            {
                this.MASH_ORDER = 3;
                this.PFD_DLY = 2;
            }
            else if (N_actual >= 30)
            {
                this.MASH_ORDER = 4;
                this.PFD_DLY = 8;
            }
            // Refreshed last so the off flags reflect any path fields changed above.
            this.UpdatePowerSettings();
        }

        /// <summary>
        /// Clamps MULT to 1 through 6, then reruns the chain from Fpd through N, VCO frequency and
        /// distribution.
        /// </summary>
        public void MULT_Update()
        {
            if (MULT > 6) MULT = 6;
            else if (MULT < 1) MULT = 1;

            UpdateFpdFrequency();
            UpdateNDivider();
            UpdateVCOFrequency();
            UpdateDistribution();
        }

        /// <summary>
        /// Derives N, NUM and DEN from the current VCO frequency and Fpd, so Fvco_Freq must already
        /// hold the target. Example: Fvco 5400, VCO_2X 0, Fpd 100, PLL_N_PRE 0 gives 5400 / 100 / 2
        /// = 27 exactly, so N 27, NUM 0, DEN 1.
        /// </summary>
        public void UpdateNDivider()
        {
            double VCO = this.Fvco_Freq * (this.VCO_2X + 1);
            double PLL_PRE = 2 * (this.PLL_N_PRE + 1);
            double PLL_DD = this.PLL_DEN;
            if (PLL_DD < 1) PLL_DD = 1;
            double Fpd = this.Fpd_Freq;
            // An Fpd near zero is replaced by 1 and written back, which keeps the division finite
            // at the cost of a changed Fpd.
            if (Fpd < 0.0000001)
            {
                Fpd = 1;
                this.Fpd_Freq = 1;
            }
            double RAWNUM = VCO / Fpd / PLL_PRE;
            int N = (int)Math.Floor(RAWNUM);
            double FRAC = RAWNUM - N;
            // The fractional remainder, between 0 and 1, becomes a numerator over a denominator; a
            // remainder of 0 gives 0/1.
            rat DECFRAC = dec2rat(FRAC);
            this.PLL_NUM = DECFRAC.Fnum;
            this.PLL_DEN = DECFRAC.Fden;
            this.PLL_N = N;
        }

        /// <summary>
        /// Steps PLL_R_PRE until the raw phase-detector frequency lies between 0.25 and 200.01,
        /// then keeps raising it while N is 10 or less and the divider is below 128. A lower Fpd
        /// gives a higher N for the same VCO frequency.
        /// </summary>
        public void Adapt()
        {
            double Fosc = this.Fosc_Freq;
            int PRE_R = this.PLL_R_PRE;
            int POST_R = this.PLL_R;
            // Uses PLL_R as a divider as it stands; only PLL_R_PRE is adjusted here.
            double rawFPD = ((Fosc * (OSC_2X + 1)) / PRE_R * MULT / POST_R);
            if (rawFPD < 0.250)
            {
                while (rawFPD < 0.250)
                {
                    PRE_R = PRE_R - 1;
                    rawFPD = ((Fosc * (OSC_2X + 1)) / PRE_R * MULT / POST_R);
                }
            }
            else if (rawFPD > 200.01)
            {
                // For example, Fosc 500 with other dividers 1: 500, then 250, then 166.67 at
                // PLL_R_PRE 3, where the loop stops.
                while (rawFPD > 200.01)
                {
                    PRE_R = PRE_R + 1;
                    rawFPD = ((Fosc * (OSC_2X + 1)) / PRE_R * MULT / POST_R);
                }
            }
            this.Fpd_Freq = rawFPD;
            this.PLL_R_PRE = PRE_R;
            // PLL_R_PRE_Update clamps the divider to 1 through 128 and recomputes Fpd and N, so
            // PRE_R is reread from the clamped field.
            this.PLL_R_PRE_Update();
            PRE_R = PLL_R_PRE;
            // Continuing the example with a VCO of 3600: N = 3600 / 166.67 / 2 = 10.8, floored to
            // 10, so PLL_R_PRE goes to 4, Fpd becomes 125 and N becomes 14, which ends the loop.
            while ((this.PLL_N <= 10) && (PRE_R < 128))
            {
                PRE_R = PRE_R + 1;
                this.PLL_R_PRE = PRE_R;
                this.PLL_R_PRE_Update();
            }
        }

        /// <summary>
        /// Clamps PLL_R_PRE to 1 through 128, then reruns the full chain so Fpd, N and the outputs
        /// follow the new divider.
        /// </summary>
        public void PLL_R_PRE_Update()
        {
            if (this.PLL_R_PRE < 1)
            {
                this.PLL_R_PRE = 1;
            }
            else if (this.PLL_R_PRE > 128)
            {
                this.PLL_R_PRE = 128;
            }
            this.UpdateFpdFrequency();
            this.UpdateNDivider();
            this.UpdateVCOFrequency();
            this.UpdateDistribution();
        }
        /// <summary>
        /// The prescaler changes only the N calculation, so Fpd is not recomputed; N is derived
        /// again for the same VCO frequency.
        /// </summary>
        public void PLL_N_PRE_Update()
        {
            this.UpdateNDivider();
            this.UpdateVCOFrequency();
            this.UpdateDistribution();
        }
        /// <summary>
        /// Clamps N to 9 through 4095, then recomputes the VCO frequency from the clamped N instead
        /// of deriving N again.
        /// </summary>
        public void PLL_N_Update()
        {
            if (PLL_N < 9)
            {
                PLL_N = 9;
            }
            else if (this.PLL_N > 4095)
            {
                this.PLL_N = 4095;
            }
            this.UpdateVCOFrequency();
            this.UpdateDistribution();
        }

        /// <summary>
        /// Resets the reference dividers for an Fpd near 100, then tries every CP_IUP from 1 to 31
        /// with every coarse gain step and keeps the pair whose Kvco × 2 × CP × Fpd / Fvco is
        /// closest to the bandwidth's constant.
        /// </summary>
        public void BW(Bandwith BandwithConstant)
        {
            this.Fpd_Near2(100);
            this.Fpd_FREQ_Update();
            this.Validate();
            // Captured once; CP_IUP_Update inside the loop only changes CP and CP_IDN, so these
            // values hold for all 124 trials.
            double Fvco = this.Fvco_Freq;
            double Fpd = this.Fpd_Freq;
            double Kvco = this.CalculatedKvco;
            double n_min = Double.MaxValue;
            BWtemp best;
            best.CP_IUP = 1; best.Gain = 1;
            int Coarse;

            for (int i = 1; i <= 31; i++)
            {
                // The steps 1, 1.5, 2 and 2.5 are exact in binary floating point, so the equality
                // tests below match them reliably.
                for (double j = 1; j <= 2.5; j += 0.5)
                {
                    // Gain step to coarse code: 1 → 0, 1.5 → 2, 2 → 1, 2.5 → 3, the inverse of the
                    // mapping in UpdateCPGain.
                    if (j == 2.5) { Coarse = 3; }
                    else if (j == 1.5) { Coarse = 2; }
                    else if (j == 2.0) { Coarse = 1; }
                    else { Coarse = 0; }

                    this.CP_IUP = i;
                    this.CP_ICOARSE = Coarse;
                    this.CP_IUP_Update();
                    double temp_calc = Math.Abs(((Kvco * 2 * this.CP * Fpd) / (Fvco) - BandwithConstantValues[BandwithConstant]));
                    // A strict comparison keeps the earliest pair on a tie, which means the lowest
                    // CP_IUP and then the lowest gain step.
                    if (Math.Abs(n_min) > temp_calc)
                    {
                        n_min = temp_calc;
                        best.CP_IUP = i;
                        best.Gain = j;
                    }
                }
            }
            // The winning gain step is turned back into its coarse code and applied, so CP and
            // CP_IDN end with the chosen setting.
            if (best.Gain == 2.5) { Coarse = 3; }
            else if (best.Gain == 1.5) { Coarse = 2; }
            else if (best.Gain == 2.0) { Coarse = 1; }
            else { Coarse = 0; }
            this.CP_IUP = best.CP_IUP;
            this.CP_ICOARSE = Coarse;
            this.CP_IUP_Update();
        }

        /// <summary>
        /// Reruns the whole chain after Fosc_Freq changes: Fpd first, then N for the unchanged VCO
        /// target, then the VCO frequency and the outputs.
        /// </summary>
        public void Fosc_FREQ_Update()
        {
            UpdateFpdFrequency();
            UpdateNDivider();
            UpdateVCOFrequency();
            UpdateDistribution();
        }

        /// <summary>
        /// Plans output A from FoutA_Freq. Above 5500 the VCO is held at 5500 and fed straight
        /// through. From 3549.9 to 5500 the VCO runs at the requested frequency. Below 18.5 the
        /// largest divider is used. Otherwise the first listed divider that puts the VCO between
        /// 3550 and 7100 is chosen.
        /// </summary>
        public void FoutA_FREQ_Update()
        {
            // Rounding to 15 decimals keeps tiny floating-point excess from moving a request
            // across a threshold.
            double Fout = Math.Round(this.FoutA_Freq, 15);
            if (Fout > 5500)
            {
                // The VCO is held at 5500, so any request above that ends at 5500 once
                // UpdateOutMux runs.
                this.Fvco_Freq = 5500;
                this.UpdateNDivider();
                this.UpdateVCOFrequency();
                this.OUTA_MUX = 1;
                this.CHDIV_DISTA_EN = 0;
                this.VCO_DISTA_PD = 0;
                this.UpdateDistribution();
            }
            else if (Fout > 3549.90)
            {
                // The VCO runs at the requested frequency; N is derived first, then the VCO
                // frequency is recomputed from the fractional N actually stored.
                this.Fvco_Freq = Fout;
                this.UpdateNDivider();
                this.UpdateVCOFrequency();
                this.OUTA_MUX = 1;
                this.CHDIV_DISTA_EN = 0;
                this.VCO_DISTA_PD = 0;
                this.UpdateDistribution();
            }
            else if (Fout < 18.5)
            {
                // The VCO is held at 3550 with segments 3 × 8 × 8 = 192, so any request below 18.5
                // yields about 3550 / 192 ≈ 18.49.
                this.Fvco_Freq = 3550;
                this.UpdateNDivider();
                this.UpdateVCOFrequency();
                this.OUTA_MUX = 0;
                this.CHDIV_DISTA_EN = 1;
                this.VCO_DISTA_PD = 1;
                this.CHDIV_SEG1 = 1;
                this.CHDIV_SEG2 = 8;
                this.CHDIV_SEG3 = 8;
                this.CHDIV_SEG_SEL = 4;
                this.CHDIV_SEG_SEL_Update();
                this.UpdateDistribution();
            }
            else
            {
                this.OUTA_MUX = 0;
                this.CHDIV_DISTA_EN = 1;
                this.VCO_DISTA_PD = 1;
                // The allowed range of dividers is the VCO span 3550 to 7100 over the request. For
                // Fout 1000 this is 3.55 to 7.1, UpdateChDiv picks 4, and the VCO is set to 4 ×
                // 1000 = 4000.
                double DivMin = 3550 / FoutA_Freq;
                double DivMax = 7100 / FoutA_Freq;
                UpdateChDiv(DivMin, DivMax);

                this.Fvco_Freq = (this.CalculatedTotalDivide * this.FoutA_Freq);
                this.UpdateNDivider();
                this.UpdateVCOFrequency();
                // Sets the segment enables for the chosen selection, then recomputes the outputs
                // and runs Validate.
                this.CHDIV_SEG_SEL_Update();

            }
        }
        /// <summary>
        /// Same plan as FoutA_FREQ_Update for output B, except that most branches also clear VCO_2X
        /// before N is derived.
        /// </summary>
        public void FoutB_FREQ_Update()
        {
            double Fout = Math.Round(this.FoutB_Freq, 15);
            if (Fout > 5500)
            {
                this.Fvco_Freq = 5500;
                this.UpdateNDivider();
                this.UpdateVCOFrequency();
                this.OUTB_MUX = 1;
                this.CHDIV_DISTB_EN = 0;
                this.VCO_DISTB_PD = 0;
                this.UpdateDistribution();
            }
            else if (Fout > 3549.9)
            {

                this.Fvco_Freq = Fout;
                this.VCO_2X = 0;
                this.UpdateNDivider();
                this.UpdateVCOFrequency();
                this.OUTB_MUX = 1;
                this.CHDIV_DISTB_EN = 0;
                this.VCO_DISTB_PD = 0;
                this.UpdateDistribution();
            }
            else if (Fout < 18.5)
            {
                this.Fvco_Freq = 3550;
                this.VCO_2X = 0;
                this.UpdateNDivider();
                this.UpdateVCOFrequency();
                this.OUTB_MUX = 0;
                this.CHDIV_DISTB_EN = 1;
                this.VCO_DISTB_PD = 1;
                this.CHDIV_SEG1 = 1;
                this.CHDIV_SEG2 = 8;
                this.CHDIV_SEG3 = 8;
                this.CHDIV_SEG_SEL = 4;
                this.CHDIV_SEG_SEL_Update();
                this.UpdateDistribution();
            }
            else
            {
                this.OUTB_MUX = 0;
                this.CHDIV_DISTB_EN = 1;
                this.VCO_DISTB_PD = 1;
                this.VCO_2X = 0;
                double DivMin = 3550 / this.FoutB_Freq;
                double DivMax = 7100 / this.FoutB_Freq;
                this.UpdateChDiv(DivMin, DivMax);

                this.Fvco_Freq = this.CalculatedTotalDivide * this.FoutB_Freq;
                this.UpdateNDivider();
                this.UpdateVCOFrequency();
                this.CHDIV_SEG_SEL_Update();
            }
        }
        /// <summary>
        /// Enables the segments the selection uses: 1 → segment 1 only, 2 → segments 1 and 2, 4 →
        /// all three. Other values leave the enables unchanged. It then recomputes the outputs and
        /// runs Validate.
        /// </summary>
        public void CHDIV_SEG_SEL_Update()
        {
            if (this.CHDIV_SEG_SEL == 1) { this.CHDIV_SEG1_EN = 1; this.CHDIV_SEG2_EN = 0; this.CHDIV_SEG3_EN = 0; }
            if (this.CHDIV_SEG_SEL == 2) { this.CHDIV_SEG1_EN = 1; this.CHDIV_SEG2_EN = 1; this.CHDIV_SEG3_EN = 0; }
            if (this.CHDIV_SEG_SEL == 4) { this.CHDIV_SEG1_EN = 1; this.CHDIV_SEG2_EN = 1; this.CHDIV_SEG3_EN = 1; }
            this.UpdateDistribution();
            this.Validate();
        }
        /// <summary>
        /// Takes the first divider from the fixed list 2, 3, 4, 6, 8, …, 192 that lies within
        /// DivMin to DivMax, and sets segment codes that CalculateChDiv multiplies back to that
        /// divider. Neighbouring list entries differ by at most a factor of 2, so any range from
        /// DivMin to 2 × DivMin with DivMin up to 192 contains one.
        /// </summary>
        public void UpdateChDiv(double DivMin, double DivMax)
        {
            int DIV = 0;
            // For example, DivMin 3.55 and DivMax 7.1 reject 2 and 3 and accept 4, coded as SEG1 0
            // (2) × SEG2 1 (2).
            if ((2 >= DivMin) && (2 <= DivMax)) { DIV = 2; this.CHDIV_SEG1 = 0; this.CHDIV_SEG2 = 1; this.CHDIV_SEG3 = 1; }
            else if ((3 >= DivMin) && (3 <= DivMax)) { DIV = 3; this.CHDIV_SEG1 = 1; this.CHDIV_SEG2 = 1; this.CHDIV_SEG3 = 1; }
            else if ((4 >= DivMin) && (4 <= DivMax)) { DIV = 4; this.CHDIV_SEG1 = 0; this.CHDIV_SEG2 = 1; this.CHDIV_SEG3 = 1; }
            else if ((6 >= DivMin) && (6 <= DivMax)) { DIV = 6; this.CHDIV_SEG1 = 1; this.CHDIV_SEG2 = 1; this.CHDIV_SEG3 = 1; }
            else if ((8 >= DivMin) && (8 <= DivMax)) { DIV = 8; this.CHDIV_SEG1 = 0; this.CHDIV_SEG2 = 2; this.CHDIV_SEG3 = 1; }
            else if ((12 >= DivMin) && (12 <= DivMax)) { DIV = 12; this.CHDIV_SEG1 = 0; this.CHDIV_SEG2 = 4; this.CHDIV_SEG3 = 1; }
            else if ((16 >= DivMin) && (16 <= DivMax)) { DIV = 16; this.CHDIV_SEG1 = 0; this.CHDIV_SEG2 = 8; this.CHDIV_SEG3 = 1; }
            else if ((18 >= DivMin) && (18 <= DivMax)) { DIV = 18; this.CHDIV_SEG1 = 1; this.CHDIV_SEG2 = 4; this.CHDIV_SEG3 = 1; }
            else if ((24 >= DivMin) && (24 <= DivMax)) { DIV = 24; this.CHDIV_SEG1 = 1; this.CHDIV_SEG2 = 8; this.CHDIV_SEG3 = 1; }
            else if ((32 >= DivMin) && (32 <= DivMax)) { DIV = 32; this.CHDIV_SEG1 = 0; this.CHDIV_SEG2 = 8; this.CHDIV_SEG3 = 1; }
            else if ((36 >= DivMin) && (36 <= DivMax)) { DIV = 36; this.CHDIV_SEG1 = 1; this.CHDIV_SEG2 = 4; this.CHDIV_SEG3 = 1; }
            else if ((48 >= DivMin) && (48 <= DivMax)) { DIV = 48; this.CHDIV_SEG1 = 1; this.CHDIV_SEG2 = 8; this.CHDIV_SEG3 = 1; }
            else if ((64 >= DivMin) && (64 <= DivMax)) { DIV = 64; this.CHDIV_SEG1 = 0; this.CHDIV_SEG2 = 8; this.CHDIV_SEG3 = 2; }
            else if ((96 >= DivMin) && (96 <= DivMax)) { DIV = 96; this.CHDIV_SEG1 = 0; this.CHDIV_SEG2 = 8; this.CHDIV_SEG3 = 4; }
            else if ((128 >= DivMin) && (128 <= DivMax)) { DIV = 128; this.CHDIV_SEG1 = 0; this.CHDIV_SEG2 = 8; this.CHDIV_SEG3 = 8; }
            else if ((192 >= DivMin) && (192 <= DivMax)) { DIV = 192; this.CHDIV_SEG1 = 1; this.CHDIV_SEG2 = 8; this.CHDIV_SEG3 = 8; }
            // Dividers 2 and 3 use segment 1 alone, 4 to 24 use two segments, and larger ones use
            // all three. If no entry matched, DIV stays 0 and so does CalculatedTotalDivide.
            if (DIV < 4) { this.CHDIV_SEG_SEL = 1; }
            else if (DIV < 25) { this.CHDIV_SEG_SEL = 2; }
            else { this.CHDIV_SEG_SEL = 4; }
            this.CalculatedTotalDivide = DIV;
        }

        /// <summary>
        /// Tries every doubler (1 or 2), post-R and pre-R from 1 to 127 and keeps the combination
        /// whose Fosc × doubler / postR / preR is nearest to Fpd, with the multiplier fixed at 1.
        /// It then applies each field through its update method and reruns the chain.
        /// </summary>
        public void Fpd_Near2(double Fpd)
        {
            double Fosc = Fosc_Freq;
            double min = Double.MaxValue;
            FPDVaribles ret = default(FPDVaribles);
            for (int doubler = 1; doubler < 3; doubler++)
            {
                for (int postR = 1; postR < 128; postR++)
                {
                    for (int preR = 1; preR < 128; preR++)
                    {
                        double tester = Math.Abs((Fosc * doubler / postR / preR - Fpd));
                        // The strict comparison keeps the first best combination found, which
                        // means the lowest doubler, then the lowest post-R, then the lowest pre-R.
                        // Fosc 100 with a target of 100 gives 1, 1, 1 on the first try.
                        if (Math.Abs(tester) < Math.Abs(min))
                        {
                            min = tester;
                            ret = new FPDVaribles
                            {
                                Doubler = doubler,
                                Post_R = postR,
                                Pre_R = preR,
                                Multilpier = 1
                            };
                        }
                    }
                }
            }
            // Each assignment is followed by its update method, which clamps the field and reruns
            // the chain before the next field is set.
            OSC_2X = ret.Doubler - 1;
            OSC_2X_Update();
            MULT = 1;
            MULT_Update();
            PLL_R_PRE = ret.Pre_R;
            PLL_R_PRE_Update();
            PLL_R = ret.Post_R;
            PLL_R_Update();
            UpdateNDivider();
            UpdateVCOFrequency();
            UpdateDistribution();
        }

        /// <summary>
        /// Works like Fpd_Near2 but also searches multipliers 1 to 5 and skips 2; the doubler loop
        /// here only reaches 1.
        /// </summary>
        public void Fpd_Near(double Fpd)
        {
            double Fosc = Fosc_Freq;
            double min = Double.MaxValue;
            FPDVaribles ret = default(FPDVaribles);
            for (int doubler = 1; doubler < 2; doubler++)
            {
                for (int M = 1; M < 6; M++)
                {
                    for (int postR = 1; postR < 128; postR++)
                    {
                        for (int preR = 1; preR < 128; preR++)
                        {
                            double tester = Math.Abs((Fosc * doubler * M / postR / preR - Fpd));
                            if (Math.Abs(tester) < Math.Abs(min) && M != 2)
                            {
                                min = tester;
                                ret = new FPDVaribles
                                {
                                    Doubler = doubler,
                                    Post_R = postR,
                                    Pre_R = preR,
                                    Multilpier = M
                                };
                            }
                        }
                    }
                }
            }
            OSC_2X = ret.Doubler - 1;
            OSC_2X_Update();
            MULT = ret.Multilpier;
            MULT_Update();
            PLL_R_PRE = ret.Pre_R;
            PLL_R_PRE_Update();
            PLL_R = ret.Post_R;
            PLL_R_Update();
            UpdateNDivider();
            UpdateVCOFrequency();
            UpdateDistribution();
        }
        /// <summary>
        /// Clamps OSC_2X to 0 or 1, then reruns the full chain from Fpd onward.
        /// </summary>
        public void OSC_2X_Update()
        {
            if (this.OSC_2X > 1) this.OSC_2X = 1;
            else if (this.OSC_2X < 0) this.OSC_2X = 0;
            this.UpdateFpdFrequency();
            this.UpdateNDivider();
            this.UpdateVCOFrequency();
            this.UpdateDistribution();
        }
        /// <summary>
        /// Clamps PLL_R to 1 through 128, then reruns the full chain from Fpd onward.
        /// </summary>
        public void PLL_R_Update()
        {
            if (this.PLL_R > 128) this.PLL_R = 128;
            else if (this.PLL_R < 1) this.PLL_R = 1;
            this.UpdateFpdFrequency();
            this.UpdateNDivider();
            this.UpdateVCOFrequency();
            this.UpdateDistribution();
        }
        /// <summary>
        /// Treats Fvco_Freq as the target: derives N from it, then recomputes the VCO frequency and
        /// the outputs.
        /// </summary>
        public void Fvco_FREQ_Update()
        {
            this.UpdateNDivider();
            this.UpdateVCOFrequency();
            this.UpdateDistribution();
        }
        /// <summary>
        /// Treats Fpd_Freq as the target and rounds PLL_R to the nearest divider that reaches it
        /// from the pre-divided reference, then stores the Fpd that this PLL_R actually gives.
        /// </summary>
        public void Fpd_FREQ_Update()
        {
            // Above 5 the N prescaler is cleared; Validate sets it again if Fpd drops to 5.0001 or
            // below.
            if (this.Fpd_Freq > 5)
            {
                this.PLL_N_PRE = 0;
            }
            double FOSC = ((this.OSC_2X + 1) * this.MULT * this.Fosc_Freq) / this.PLL_R_PRE;
            double FPD = this.Fpd_Freq;
            if (((FPD < 0.0001)))
            {
                FPD = FOSC / this.PLL_R;
            }
            // Rounds to the nearest whole divider: a reference of 100 with a target of 30 gives
            // floor(3.33 + 0.5) = 3, clamped to 1 through 128, so Fpd becomes 33.33.
            int RVAL = (int)Math.Floor((((FOSC / FPD)) + 0.5));
            if ((RVAL <= 0))
            {
                RVAL = 1;
            }
            if ((RVAL >= 128))
            {
                RVAL = 128;
            }
            this.PLL_R = RVAL;
            this.Fpd_Freq = FOSC / this.PLL_R;
            this.UpdateNDivider();
            this.UpdateVCOFrequency();
            this.UpdateDistribution();
        }
        /// <summary>
        /// Keeps CP_IDN equal to CP_IUP before recomputing the gain.
        /// </summary>
        public void CP_IUP_Update()
        {
            this.CP_IDN = this.CP_IUP;
            this.UpdateCPGain();
        }
        /// <summary>
        /// These update methods do not set their field themselves: the caller changes the field
        /// first, then the method recomputes the outputs and runs Validate.
        /// </summary>
        public void CHDIV_DIST_PD_Update()
        {
            this.UpdateDistribution();
            this.Validate();
        }

        public void CHDIV_DISTA_EN_Update()
        {
            this.UpdateDistribution();
            this.Validate();
        }
        public void CHDIV_DISTB_EN_Update()
        {
            this.UpdateDistribution();
            this.Validate();
        }
        public void CHDIV_EN_Update()
        {
            this.UpdateDistribution();
            this.Validate();
        }
        public void CHDIV_SEG1_EN_Update()
        {
            this.UpdateDistribution();
            this.Validate();
        }
        public void CHDIV_SEG1_Update()
        {
            this.UpdateDistribution();
            this.Validate();
        }
        public void CHDIV_SEG2_EN_Update()
        {
            this.UpdateDistribution();
            this.Validate();
        }
        public void CHDIV_SEG2_Update()
        {
            this.UpdateDistribution();
            this.Validate();
        }
        public void CHDIV_SEG3_EN_Update()
        {
            this.UpdateDistribution();
            this.Validate();
        }
        public void CHDIV_SEG3_Update()
        {
            this.UpdateDistribution();
            this.Validate();
        }
        /// <summary>
        /// Recomputes CP, which is built only from CP_IUP and CP_ICOARSE.
        /// </summary>
        public void CP_EN_Update()
        {
            this.UpdateCPGain();
        }
        public void CP_ICOARSE_Update()
        {
            this.UpdateCPGain();
        }
        /// <summary>
        /// Mux 0 selects the divider path: the direct VCO path to A is powered down and the divider
        /// path enabled. Any other value does the reverse.
        /// </summary>
        public void OUTA_MUX_Update()
        {
            if (this.OUTA_MUX == 0)
            {
                this.VCO_DISTA_PD = 1;
                this.CHDIV_DISTA_EN = 1;
                this.CHDIV_DIST_PD = 0;
            }
            else
            {
                this.VCO_DISTA_PD = 0;
                this.CHDIV_DISTA_EN = 0;
            }
            this.UpdateDistribution();
        }
        /// <summary>
        /// Powering A down disables both paths; otherwise the paths follow the current mux, as in
        /// OUTA_MUX_Update.
        /// </summary>
        public void OUTA_PD_Update()
        {
            if (this.OUTA_PD == 1)
            {
                this.VCO_DISTA_PD = 1;
                this.CHDIV_DISTA_EN = 0;
            }
            else if (this.OUTA_MUX == 0)
            {
                this.VCO_DISTA_PD = 1;
                this.CHDIV_DISTA_EN = 1;
            }
            else
            {
                this.VCO_DISTA_PD = 0;
                this.CHDIV_DISTA_EN = 0;
            }
            this.UpdateDistribution();
            this.Validate();
        }
        /// <summary>
        /// The power level only reaches the register words, so there is nothing to recompute beyond
        /// Validate.
        /// </summary>
        public void OUTA_PWR_Update()
        {
            this.Validate();
        }

        /// <summary>
        /// Same path selection as OUTA_MUX_Update, applied to output B.
        /// </summary>
        public void OUTB_MUX_Update()
        {
            if (this.OUTB_MUX == 0)
            {
                this.VCO_DISTB_PD = 1;
                this.CHDIV_DISTB_EN = 1;
                this.CHDIV_DIST_PD = 0;
            }
            else
            {
                this.VCO_DISTB_PD = 0;
                this.CHDIV_DISTB_EN = 0;
            }
            this.UpdateDistribution();
        }

        /// <summary>
        /// Same as OUTA_PD_Update for output B: powered down disables both paths, otherwise the
        /// paths follow OUTB_MUX.
        /// </summary>
        public void OUTB_PD_Update()
        {
            if (this.OUTB_PD == 1)
            {
                this.VCO_DISTB_PD = 1;
                this.CHDIV_DISTB_EN = 0;
            }
            else if (this.OUTB_MUX == 0)
            {
                this.VCO_DISTB_PD = 1;
                this.CHDIV_DISTB_EN = 1;
            }
            else
            {
                this.VCO_DISTB_PD = 0;
                this.CHDIV_DISTB_EN = 0;
            }

            this.UpdateDistribution();
            this.Validate();
        }

        public void OUTB_PWR_Update()
        {
            this.Validate();
        }
        /// <summary>
        /// Recomputes the VCO frequency from the existing N, NUM and DEN instead of deriving them
        /// again.
        /// </summary>
        public void PLL_DEN_Update()
        {
            this.UpdateVCOFrequency();
            this.UpdateDistribution();
        }
        public void PLL_NUM_Update()
        {
            this.UpdateVCOFrequency();
            this.UpdateDistribution();
        }
        /// <summary>
        /// Recomputes the outputs and flags after a path change, then runs Validate.
        /// </summary>
        public void VCO_DISTA_PD_Update()
        {
            this.UpdateDistribution();
            this.Validate();
        }
        public void VCO_DISTB_PD_Update()
        {
            this.UpdateDistribution();
            this.Validate();
        }


        //레지스터값
        public void Update_Registers()
        {
            // Cleared first so that regData holds exactly one word per entry of the registers
            // list, in the same order.
            regData.Clear();
            // Each field is masked to its width and shifted into place, and a binary literal
            // supplies the word's fixed bits. The UInt16 cast keeps only the low 16 bits of the
            // combined value.
            R0 = (uint)((this.LD_EN & 1) << 13 | 0b1000000000 | (this.FCAL_HPFD_ADJ & 3) << 7 | (this.FCAL_LPFD_ADJ & 3) << 5 | (this.ACAL_EN & 1) << 4 | (this.FCAL_EN & 1) << 3 | (this.MUXOUT_SEL & 1) << 2 | (this.RESET & 1) << 1 | this.POWERDOWN & 1);
            regData.Add((UInt16)R0);
            R1 = (uint)(0b10000100000001000 | this.CAL_CLK_DIV & 7); regData.Add((UInt16)R1);
            // Some words carry only fixed bits and do not depend on any field.
            R2 = 0b100000010100000000; regData.Add((UInt16)R2);
            R4 = (uint)((this.ACAL_CMP_DLY & 255) << 8 | 0b1000000000001000011); regData.Add((UInt16)R4);
            R7 = 0b1110010100010110010; regData.Add((UInt16)R7);
            R8 = (uint)((this.VCO_IDAC_OVR & 1) << 13 | (this.VCO_CAPCTRL_OVR & 1) << 10 | 0b10000001000010000100); regData.Add((UInt16)R8);
            R9 = (uint)((this.OSC_2X & 1) << 11 | (this.REF_EN & 1) << 9 | 0b10010000000100000010); regData.Add((UInt16)R9);
            R10 = (uint)((this.MULT & 31) << 7 | 0b10100001000001011000); regData.Add((UInt16)R10);
            R11 = (uint)((this.PLL_R & 255) << 4 | 0b10110000000000001000); regData.Add((UInt16)R11);
            R12 = (uint)(this.PLL_R_PRE & 4095 | 0b11000111000000000000); regData.Add((UInt16)R12);
            R13 = (uint)((this.CP_EN & 1) << 14 | (this.PFD_CTL & 3) << 8 | 0b11010000000000000000); regData.Add((UInt16)R13);
            // CP_IUP is placed at both shifts 7 and 2; CP_IUP_Update keeps CP_IDN equal to it.
            R14 = (uint)((this.CP_IUP & 31) << 7 | (this.CP_IUP & 31) << 2 | this.CP_ICOARSE & 3 | 0b11100000000000000000); regData.Add((UInt16)R14);
            R19 = (uint)((this.VCO_IDAC & 511) << 3 | 0b100110000000000000101); regData.Add((UInt16)R19);
            R20 = (uint)(this.ACAL_VCO_IDAC_STRT & 511 | 0b101000000000000000000); regData.Add((UInt16)R20);
            R22 = (uint)(this.VCO_CAPCTRL & 255 | 0b101100010001100000000); regData.Add((UInt16)R22);
            R23 = (uint)((this.FCAL_VCO_SEL_STRT & 1) << 14 | (this.VCO_SEL & 7) << 11 | (this.VCO_SEL_FORCE & 1) << 10 | 0b101111000000001000010); regData.Add((UInt16)R23);
            R24 = 0b110000000010100001001; regData.Add((UInt16)R24);
            R25 = 0b110010000000000000000; regData.Add((UInt16)R25);
            R28 = 0b111000010100100100100; regData.Add((UInt16)R28);
            R29 = 0b111010000000010000100; regData.Add((UInt16)R29);
            R30 = (uint)((this.MASH_DITHER & 1) << 10 | 0b111100000000000110100); regData.Add((UInt16)R30);
            R31 = (uint)((this.VCO_DISTB_PD & 1) << 10 | (this.VCO_DISTA_PD & 1) << 9 | (this.CHDIV_DIST_PD & 1) << 7 | 0b111110000000000000001); regData.Add((UInt16)R31);
            R32 = 0b1000000010000100001010; regData.Add((UInt16)R32);
            R33 = 0b1000010010101000001010; regData.Add((UInt16)R33);
            R34 = (uint)((this.CHDIV_EN & 1) << 5 | 0b1000101100001111001010); regData.Add((UInt16)R34);
            // The segment codes set by UpdateChDiv, and the enables set by CHDIV_SEG_SEL_Update,
            // are packed here.
            R35 = (uint)((this.CHDIV_SEG2 & 15) << 9 | (this.CHDIV_SEG3_EN & 1) << 8 | (this.CHDIV_SEG2_EN & 1) << 7 | (this.CHDIV_SEG1 & 1) << 2 | (this.CHDIV_SEG1_EN & 1) << 1 | 0b1000110000000000011001); regData.Add((UInt16)R35);
            R36 = (uint)((this.CHDIV_DISTB_EN & 1) << 11 | (this.CHDIV_DISTA_EN & 1) << 10 | (this.CHDIV_SEG_SEL & 7) << 4 | this.CHDIV_SEG3 & 15 | 0b1001000000000000000000); regData.Add((UInt16)R36);
            R37 = (uint)((this.PLL_N_PRE & 1) << 12 | 0b1001010100000000000000); regData.Add((UInt16)R37);
            R38 = (uint)((this.PLL_N & 4095) << 1 | 0b1001100000000000000000); regData.Add((UInt16)R38);
            R39 = (uint)((this.PFD_DLY & 31) << 8 | 0b1001111000000000000100); regData.Add((UInt16)R39);
            // The 32-bit denominator is split across two words, high half first; numerator and
            // seed use the same split in the following words.
            R40 = (uint)(this.PLL_DEN >> 16 & 65535) | 0b1010000000000000000000; regData.Add((UInt16)R40);
            R41 = (uint)(this.PLL_DEN & 65535) | 0b1010010000000000000000; regData.Add((UInt16)R41);
            R42 = (uint)(this.MASH_SEED >> 16 & 65535 | 0b1010100000000000000000); regData.Add((UInt16)R42);
            R43 = (uint)(this.MASH_SEED & 65535 | 0b1010110000000000000000); regData.Add((UInt16)R43);
            R44 = (uint)(this.PLL_NUM >> 16 & 65535) | 0b1011000000000000000000; regData.Add((UInt16)R44);
            R45 = (uint)(this.PLL_NUM & 65535) | 0b1011010000000000000000; regData.Add((UInt16)R45);
            R46 = (uint)((this.OUTA_POW & 31) << 8 | (this.OUTB_PD & 1) << 7 | (this.OUTA_PD & 1) << 6 | this.MASH_ORDER & 7 | 0b1011100000000000100000); regData.Add((UInt16)R46);
            R47 = (uint)((this.OUTA_MUX & 3) << 11 | this.OUTB_POW & 63 | 0b1011110000000011000000); regData.Add((UInt16)R47);
            R48 = (uint)(this.OUTB_MUX & 3 | 0b1100000000001111111100); regData.Add((UInt16)R48);
            R59 = (uint)((this.MUXOUT_HDRV & 1) << 5 | 0b1110110000000000000000); regData.Add((UInt16)R59);
            R61 = (uint)(this.LD_TYPE & 1 | 0b1111010000000000000000); regData.Add((UInt16)R61);
            R62 = 0b1111100000000000000000; regData.Add((UInt16)R62);
            // The last Add must stay in step with the last entry of the registers list, because
            // CalculateOutput pairs them by index.
            R64 = (uint)((this.ACAL_FAST & 1) << 9 | (this.FCAL_FAST & 1) << 8 | (this.AJUMP_SIZE & 7) << 5 | this.FJUMP_SIZE & 15 | 0b10000000000000000010000); regData.Add((UInt16)R64);
        }


        /// <summary>
        /// Writes one register through two board accesses at index 0: the register number goes to
        /// WB_Register_Adr first, then the data to WB_Register_Data.
        /// </summary>
        public static void WritePLLRegister(UInt16 register, UInt16 data, AccessBoardRegisterDelegate AccessBoardRegister)
        {
            AccessBoardRegister((ushort)ReadWrite.Write,0,(ushort)E_LMX_Clock.WB_Register_Adr,ref register);
            AccessBoardRegister((ushort)ReadWrite.Write,0,(ushort)E_LMX_Clock.WB_Register_Data,ref data);
        }

        // 나누기로 표현되는 실수를 분자, 분모로 표현되는 정수로 표현
        public rat dec2rat(double X)
        {
            // Builds the continued-fraction convergents of X and returns the first one, from the
            // second onward, whose error is below 1e-20 with both terms below 2^32 − 1. Example
            // for 0.25: fracX gains 1 / 0.25 = 4, the denominator becomes 1 × 4 + 0 = 4, the
            // numerator becomes round(0.25 × 4) = 1, and the error is 0, so the result is 1/4.
            rat ret;
            List<double> fracX = new List<double>();
            List<double> denominator = new List<double>();
            List<double> numerator = new List<double>();
            List<double> err = new List<double>();

            // Zero or negative input gives 0/1, which UpdateVCOFrequency reads as no fractional
            // part.
            if (X <= 0) { ret.Fnum = 0; ret.Fden = 1; }
            else
            {
                // The lists are seeded with two starting entries (denominators 0 and 1) so the
                // recurrence denominator[i+1] = denominator[i] × floor(fracX[i+1]) +
                // denominator[i−1] can start at i = 1.
                fracX.Add(X); fracX.Add(X); denominator.Add(0); denominator.Add(1); numerator.Add(1); numerator.Add(Math.Round(X));
                int i = 1; err.Add(1); err.Add(1);
                // Expansion stops when a numerator or denominator reaches 2^32 − 1 or the error
                // falls to 1e-20 or below.
                while (numerator[i]<(Math.Pow(2,32)-1) && denominator[i] < (Math.Pow(2,32)-1) && err[i] > Math.Pow(10,-20)) {
                    fracX.Add(1 / (fracX[i] - Math.Floor(fracX[i])));
                    denominator.Add(denominator[i] * Math.Floor(fracX[i + 1]) + denominator[i - 1]);
                    numerator.Add(Math.Round(X * denominator[i + 1]));
                    err.Add(Math.Abs(X - (numerator[i + 1] / denominator[i + 1])));
                    i++;
                }
                // Entry 1 is only the rounded input, so the search starts at index 2.
                int j = 2;
                for (; j <= i; j++)
                {
                    if ((numerator[j] < (Math.Pow(2, 32) - 1) && denominator[j] < (Math.Pow(2, 32) - 1) && err[j] < Math.Pow(10, -20)))
                    {
                        break;
                    }
                }
                // When nothing met the error limit, the search ends at i + 1 and falls back to
                // entry i − 1. If the loop ended because a term reached 2^32 − 1, that entry is
                // the last one whose terms were checked to be below it.
                if (j > i) j = i - 1;
                ret.Fden = (long)denominator[j];
                ret.Fnum = (long)numerator[j];
            }
            return ret;
        }

    }
}
