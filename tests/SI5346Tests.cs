/*
 * Tests SI5346Class. They cover its register calculation, the settings files it caches under
 * RootClockPath and the access sequences it sends through the register delegates. Those sequences
 * change with board ID, clock mode and the use of presets. RootClockPath, IsUsingPresets and
 * Board_Id are static and shared with other test classes, so the assembly attribute turns off
 * parallel runs. The constructor and Dispose set these values before each test and reset them
 * after it. Each test gets its own temporary folder, so a file cached by one test cannot feed
 * another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ML;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class SI5346Tests : IDisposable
    {
        /// <summary>
        /// A random folder name per instance keeps cached settings from leaking between tests;
        /// Dispose deletes the folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "si5346-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Holds each access that reaches Record, in call order, with the data value as it was
        /// passed in.
        /// </summary>
        private readonly List<(ushort rw, ushort index, ushort reg, ushort data)> accesses = new List<(ushort, ushort, ushort, ushort)>();

        public SI5346Tests()
        {
            SI5346Class.RootClockPath = root;
            FenlatoFrameVariables.IsUsingPresets = false;
        }

        public void Dispose()
        {
            FenlatoFrameVariables.IsUsingPresets = false;
            FenlatoFrameVariables.Board_Id = -1;
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        /// <summary>
        /// Matches the 16-bit access delegate and logs each call, and returning true makes every
        /// access look successful to the writer.
        /// </summary>
        private bool Record(ushort rw, ushort index, ushort reg, ref ushort data)
        {
            accesses.Add((rw, index, reg, data));
            return true;
        }

        /// <summary>
        /// Rebuilds a multi-byte field stored low byte first: the byte at first + b is byte b.
        /// Example: with bytes 2, 0x01 at register 520 and 0x02 at 521, the loop yields 0x02, then
        /// 0x0201.
        /// </summary>
        private static ulong Value(List<ushort> registers, List<ushort> data, ushort first, int bytes)
        {
            ulong value = 0;
            for (int b = bytes - 1; b >= 0; b--)
                value = (value << 8) | data[registers.IndexOf((ushort)(first + b))];
            return value;
        }

        /// <summary>
        /// Every call uses the same fixed inputs (50 and 156.25 in, 250 and 55 out), so it hits the
        /// same cache file.
        /// </summary>
        private List<ushort> Calculate(Si5436Mode mode, out double foutBert, out double foutDso, out List<ushort> data)
        {
            double finBert = 50, finDso = 156.25;
            foutBert = 250;
            foutDso = 55;
            var registers = new List<ushort>();
            data = new List<ushort>();
            SI5346Class.CalculateOutput(ref finBert, ref foutBert, ref finDso, ref foutDso, ref registers, ref data, mode);
            return registers;
        }

        [Fact]
        public void CalculateOutput_GivesDividersThatReachTheRequestedFrequencies()
        {
            var registers = Calculate(Si5436Mode.BertDsoExternalClk, out double foutBert, out double foutDso, out var data);

            Assert.Equal(250, foutBert, 9);
            Assert.Equal(55, foutDso, 9);
            Assert.Equal(72, registers.Count);
            Assert.Equal(registers.Count, data.Count);
            // The list must end with registers 28, 2852 and 2853, in that order.
            Assert.Equal(new ushort[] { 28, 2852, 2853 }, registers.Skip(69));

            // Fout = Fin / P * (Mn / Md) / R, with R = 2 * (Rreg + 1)
            double bert = 50.0 / Value(registers, data, 520, 6) * Value(registers, data, 1045, 7) / Value(registers, data, 1052, 4) / (2 * (Value(registers, data, 592, 3) + 1));
            // The DSO path is the same formula as the BERT path, taking its divider fields from
            // 540, 1301, 1308 and 604 instead.
            double dso = 156.25 / Value(registers, data, 540, 6) * Value(registers, data, 1301, 7) / Value(registers, data, 1308, 4) / (2 * (Value(registers, data, 604, 3) + 1));
            Assert.Equal(250, bert, 9);
            Assert.Equal(55, dso, 9);

            // the CDR modes leave the input dividers P and P2 out
            var cdr = Calculate(Si5436Mode.BertDsoCdr, out _, out _, out _);
            // 60 = 72 - 12: leaving out the six-byte P at 520 and P2 at 540 drops twelve entries.
            Assert.Equal(60, cdr.Count);
            Assert.DoesNotContain((ushort)520, cdr);
            Assert.DoesNotContain((ushort)540, cdr);
        }

        [Fact]
        public void CalculateOutput_LoadsTheSavedSettingsTheNextTime()
        {
            var first = Calculate(Si5436Mode.BertDsoExternalClk, out _, out _, out _);
            // The file name holds both input and output frequencies plus the mode name; the
            // suffixes r and d hold registers and data.
            string fileName = Path.Combine(root, "ClkConfig", "Si5346", "Bi50Bo250Di156.25Do55MBertDsoExternalClk");
            Assert.True(File.Exists(fileName + "r"));
            Assert.Equal(first, SerializationHelper.DeSerialize<List<ushort>>(fileName + "r"));

            // The cache is overwritten with dummy lists, so if the second call returns them it
            // must have loaded the files and not recalculated.
            SerializationHelper.Serialize(new List<ushort> { 7, 8 }, fileName + "r");
            SerializationHelper.Serialize(new List<ushort> { 9, 10 }, fileName + "d");
            var second = Calculate(Si5436Mode.BertDsoExternalClk, out _, out _, out var data);

            Assert.Equal(new ushort[] { 7, 8 }, second);
            Assert.Equal(new ushort[] { 9, 10 }, data);
        }

        private void Write(ClockMode clockMode)
        {
            double finBert = 50, foutBert = 250, finDso = 156.25, foutDso = 55;
            SI5346Class.CalculateAndWriteOutput(ref finBert, ref foutBert, ref finDso, ref foutDso, clockMode, Record, 25000);
        }

        [Fact]
        public void CalculateAndWriteOutput_WritesEachRegisterThroughTheBoardsIndex()
        {
            FenlatoFrameVariables.Board_Id = 4006;
            Write(ClockMode.Normal);
            // Expected lists come from the same inputs, so they match what Write sent.
            var registers = Calculate(Si5436Mode.BertDsoExternalClk, out _, out _, out var data);

            // old board: clock source selected, then the revision read, then address/data pairs at index 0
            Assert.Equal((1, 1, 0x103, 25000), (accesses[0].rw, accesses[0].index, accesses[0].reg, accesses[0].data));
            // The revision read is matched without its data.
            Assert.Equal((0, 0, 0x1E), (accesses[1].rw, accesses[1].index, accesses[1].reg));
            var writes = accesses.Skip(2).ToList();
            Assert.Equal(2 * registers.Count, writes.Count);
            for (int i = 0; i < registers.Count; i++)
            {
                Assert.Equal((1, 0, 0x106, registers[i]), (writes[2 * i].rw, writes[2 * i].index, writes[2 * i].reg, writes[2 * i].data));
                // Each register is an address write to 0x106 followed by its data written to
                // 0x107, both at index 0.
                Assert.Equal((1, 0, 0x107, data[i]), (writes[2 * i + 1].rw, writes[2 * i + 1].index, writes[2 * i + 1].reg, writes[2 * i + 1].data));
            }

            // new boards: no clock source selection, registers at index 1
            foreach (int newBoard in new[] { BOARDID.ML4004_revA, BOARDID.ML4146_revA, BOARDID.ML4645_revA })
            {
                accesses.Clear();
                FenlatoFrameVariables.Board_Id = newBoard;
                Write(ClockMode.Normal);
                Assert.Equal(0x1E, accesses[0].reg);
                Assert.All(accesses.Skip(1), a => Assert.Equal(1, a.index));
                // New boards skip the clock source write, leaving only the revision read in front
                // of the two writes per register.
                Assert.Equal(2 * registers.Count, accesses.Count - 1);
            }
        }

        [Fact]
        public void CalculateAndWriteOutput_SetsUpTheCdrFromRx()
        {
            FenlatoFrameVariables.Board_Id = 4006;
            Write(ClockMode.CDR_From_RX);

            // Only the first nine accesses of CDR_From_RX are pinned: setup writes, the revision
            // read and register reads and writes, then the first address write.
            var head = accesses.Take(9).Select(a => (a.rw, a.index, a.reg)).ToList();
            Assert.Equal(new List<(ushort, ushort, ushort)>
            {
                (1, 0, 0x205), (0, 0, 0x1E), (1, 3, 0x103),
                (1, 0, 0x200), (0, 0, 0x201), (1, 0, 0x201), (1, 0, 0x200), (1, 0, 0x201), (1, 0, 0x106)
            }, head);
            // Only these three writes have their data fixed; the 0x201 read at position 4 is
            // checked by register only.
            Assert.Equal(0x12, accesses[3].data);
            Assert.Equal(0x4012, accesses[5].data);
            Assert.Equal(0x8065, accesses[7].data);
        }

        [Fact]
        public void CalculateAndWriteOutput_UINT32_SelectsTheClockThroughThe32BitDelegate()
        {
            FenlatoFrameVariables.Board_Id = 4006;
            // The 32-bit delegate receives only the two clock selections; everything else still
            // goes through Record.
            var wide = new List<(ushort index, ushort reg, uint data)>();
            double finBert = 50, foutBert = 250, finDso = 156.25, foutDso = 55;
            SI5346Class.CalculateAndWriteOutput_UINT32(ref finBert, ref foutBert, ref finDso, ref foutDso, ClockMode.CDR, Record,
                (ushort rw, ushort index, ushort reg, ref uint data) => { wide.Add((index, reg, data)); return true; }, 100000);

            // The 100000 argument lands on both 0x205 at index 0 and 0x103 at index 3, and neither
            // goes through the 16-bit path.
            Assert.Equal(new List<(ushort, ushort, uint)> { (0, 0x205, 100000), (3, 0x103, 100000) }, wide);
            Assert.Equal(0x1E, accesses[0].reg);
            // CDR mode sends 60 registers, matching the BertDsoCdr count, behind the single
            // revision read.
            Assert.Equal(2 * 60, accesses.Count - 1);
        }

        [Fact]
        public void CalculateAndWriteOutput_WithPresetsWritesTheEepromAndLoadsThePreset()
        {
            FenlatoFrameVariables.Board_Id = BOARDID.ML4004_revA;
            FenlatoFrameVariables.IsUsingPresets = true;
            // With preset 0xC, the EEPROM slot used is preset + 1 = 13.
            FenlatoFrameVariables.GuiPresetIndex = 0xC;
            Write(ClockMode.Normal);
            var registers = Calculate(Si5436Mode.BertDsoExternalClk, out _, out _, out var data);

            // Each register takes four EEPROM accesses: address, 0, address + 1, data.
            var eeprom = accesses.Skip(1).Take(4 * registers.Count).ToList();
            Assert.All(eeprom, a => Assert.Equal((1, 0), (a.rw, a.index)));
            // register 520, high byte then low byte, at 4096 * (preset + 1) + 201 / 202 + register * 4
            Assert.Equal((0x0A, 4096 * 13 + 201 + 520 * 4), (eeprom[0].reg, eeprom[0].data));
            // The high-byte slot of register 520 gets 0, while the low-byte slot, 4096 * 13 + 202
            // + 2080 = 55530, gets data[0].
            Assert.Equal((0x0B, 0), (eeprom[1].reg, eeprom[1].data));
            Assert.Equal((0x0A, 4096 * 13 + 202 + 520 * 4), (eeprom[2].reg, eeprom[2].data));
            Assert.Equal((0x0B, data[0]), (eeprom[3].reg, eeprom[3].data));

            // After the EEPROM writes, four accesses load the preset: register 0x62 set to 1,
            // registers 0x27D and 0x223 set to the preset index, and a read of 0x43 at index 1.
            var preset = accesses.Skip(1 + 4 * registers.Count).Select(a => (a.rw, a.index, a.reg, a.data)).ToList();
            Assert.Equal(new List<(ushort, ushort, ushort, ushort)>
            {
                (1, 0, 0x62, 1), (1, 0, 0x27D, 0xC), (1, 0, 0x223, 0xC), (0, 1, 0x43, 0)
            }, preset);
        }

        [Fact]
        public void RationalHelpers_FindTheBestFractionWithinTheBits()
        {
            var threeQuarters = SI5346Class.dec2rat2(0.75m, 32);
            Assert.Equal((3L, 4L), (threeQuarters.Xnum, threeQuarters.Xden));
            var pi = SI5346Class.dec2rat2(3.14159265358979m, 8);
            // With an 8-bit limit the best fraction for pi is 22 / 7, while the 9-bit dec2rat3
            // case below reaches 355 / 113.
            Assert.Equal((22L, 7L), (pi.Xnum, pi.Xden));
            var whole = SI5346Class.dec2rat2(12m, 32);
            Assert.Equal((12L, 1L), (whole.Xnum, whole.Xden));
            // A negative input yields a zero numerator.
            Assert.Equal(0L, SI5346Class.dec2rat2(-1m, 32).Xnum);

            var third = SI5346Class.dec2rat3(1.0 / 3, 32);
            Assert.Equal((1L, 3L), (third.Xnum, third.Xden));
            var piDouble = SI5346Class.dec2rat3(Math.PI, 9);
            Assert.Equal((355L, 113L), (piDouble.Xnum, piDouble.Xden));
            var wide = SI5346Class.dec2rat3(0.468555214102, 32);
            // The denominator can exceed int.MaxValue, which is why the parts are long.
            Assert.True(wide.Xden > int.MaxValue);
            Assert.Equal(0.468555214102, (double)wide.Xnum / wide.Xden, 15);

            // dec2frac drops the decimal point, so 12.34 becomes 1234 and 5 stays 5.
            Assert.Equal(1234, 12.34m.dec2frac());
            Assert.Equal(5, 5m.dec2frac());
        }
    }
}
