/*
 * Drives LMX2582.CalculateOutput with a recording register delegate and checks three things: the
 * reached frequency, the fractional divider split and the order of the register writes. Also
 * checks dec2rat on exact, inexact and near-zero inputs. The console is redirected around
 * printValue so that its text can be searched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ML;
using Xunit;

namespace Tests
{
    public class LMX2582Tests
    {
        [Fact]
        public void CalculateOutput_WritesTheRegistersInReverseOrderAndReachesTheFrequency()
        {
            var writes = new List<(ushort reg, ushort data)>();
            var lmx = new LMX2582();
            double fin = 100, fout = 1250;

            // Every access must be a write (rw 1) at index 0; the callback only logs the register
            // and data and reports success.
            lmx.CalculateOutput(ref fin, ref fout, LMX2582.Bandwith._1MHz, (ushort rw, ushort index, ushort reg, ref ushort data) =>
            {
                Assert.Equal((1, 0), (rw, index));
                writes.Add((reg, data));
                return true;
            });

            Assert.Equal(1250, fout, 9);
            // The VCO runs at three times the 1250 output, and the divider comment below splits
            // that 3750 as 3750 / 100 / 2.
            Assert.Equal(3750, lmx.Fvco_Freq, 9);
            // 43 registers, each taking an address write followed by a data write, gives 86
            // entries.
            Assert.Equal(2 * 43, writes.Count);
            Assert.Equal(((ushort)LMX2582.E_LMX_Clock.WB_Register_Adr, (ushort)64), writes[0]);
            Assert.Equal(((ushort)LMX2582.E_LMX_Clock.WB_Register_Data, (ushort)lmx.R64), writes[1]);
            // Register 64 comes first and register 0 last, at entries 84 and 85, so the registers
            // go out from R64 down to R0.
            Assert.Equal(((ushort)LMX2582.E_LMX_Clock.WB_Register_Adr, (ushort)0), writes[84]);
            Assert.Equal(((ushort)LMX2582.E_LMX_Clock.WB_Register_Data, (ushort)lmx.R0), writes[85]);
            // the fractional N divider: 3750 / 100 / 2 = 18 + 3/4
            Assert.Equal((18, 3L, 4L), (lmx.PLL_N, lmx.PLL_NUM, lmx.PLL_DEN));
            Assert.Equal(3, (ushort)lmx.R45);

            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            // The finally block restores the console even if printValue throws, so later tests do
            // not write into this StringWriter.
            try { lmx.printValue(); }
            finally { Console.SetOut(console); }
            Assert.Contains("FoutA_Freq = 1250", output.ToString());
            Assert.Contains("PLL_N =18", output.ToString());
        }

        [Fact]
        public void Dec2rat_KeepsTheExactFractionAndFallsBackWithin32Bits()
        {
            var lmx = new LMX2582();

            var threeQuarters = lmx.dec2rat(0.75);
            Assert.Equal((3L, 4L), (threeQuarters.Fnum, threeQuarters.Fden));
            var half = lmx.dec2rat(0.5);
            Assert.Equal((1L, 2L), (half.Fnum, half.Fden));
            var inexact = lmx.dec2rat(Math.PI - 3);
            // A value with no short exact fraction must still give a proper fraction whose
            // denominator stays below uint.MaxValue and which matches the input to 12 decimals.
            Assert.True(inexact.Fden < uint.MaxValue && inexact.Fnum < inexact.Fden);
            Assert.Equal(Math.PI - 3, (double)inexact.Fnum / inexact.Fden, 12);
            // A value this close to zero collapses to 0 / 1 rather than to a huge denominator.
            var nearlyWhole = lmx.dec2rat(1e-12);
            Assert.Equal((0L, 1L), (nearlyWhole.Fnum, nearlyWhole.Fden));
        }
    }
}
