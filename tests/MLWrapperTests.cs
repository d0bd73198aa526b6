/*
 * Exercises ML_Wrapper on a loopback address, writing with rw 1 and reading with rw 0 through
 * AccessBoardRegister. It checks the read-back value, the failures after Disconnect, the EEPROM
 * read through address and data registers, and board ID and model reads. Those reads also store
 * their results in the static FenlatoFrameVariables.
 */
using ML;
using Xunit;

namespace Tests
{
    public class MLWrapperTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each Fact starts with a fresh
        /// wrapper.
        /// </summary>
        private readonly ML_Wrapper board = new ML_Wrapper();

        [Fact]
        public void AccessBoardRegister_WritesAndReadsBackOnlyWhileConnected()
        {
            Assert.True(board.Connect("127.0.0.1", true));
            ushort written = 0xBEEF, read = 0;
            Assert.True(board.AccessBoardRegister(1, 2, 0x107, ref written));
            Assert.True(board.AccessBoardRegister(0, 2, 0x107, ref read));
            Assert.Equal(0xBEEF, read);

            Assert.True(board.Disconnect());
            // Once disconnected, register access fails, and connecting with an empty address fails
            // as well.
            Assert.False(board.AccessBoardRegister(0, 2, 0x107, ref read));
            Assert.False(board.Connect("", true));
        }

        [Fact]
        public void ReadValueFromEEPROM_SetsTheAddressAndReadsTheLowByte()
        {
            board.Connect("127.0.0.1", false);
            ushort eepromData = 0x1234, address = 0;
            // Register 0x0B on index 3 is preloaded with 0x1234 so that the EEPROM read has a
            // known word to take its low byte, 0x34, from.
            board.AccessBoardRegister(1, 3, 0x0B, ref eepromData);

            ushort data = 0;
            Assert.True(board.ReadValueFromEEPROM(3, 0x2A0, ref data));
            Assert.Equal(0x34, data);
            // Reading register 0x0A back shows that ReadValueFromEEPROM left the requested
            // address, 0x2A0, there.
            board.AccessBoardRegister(0, 3, 0x0A, ref address);
            Assert.Equal(0x2A0, address);
            board.Disconnect();
        }

        [Fact]
        public void ReadBoardIDAndModelNumber_SetTheSharedStateFromTheBoard()
        {
            board.Connect("127.0.0.1", true);
            ushort id = BOARDID.ML4145_revA, model = 0x4D;
            board.AccessBoardRegister(1, 0, 0x14, ref id);
            board.AccessBoardRegister(1, 0, 0x0C, ref model);
            board.Disconnect();

            // The board is already disconnected, so the reads are expected to connect through the
            // address they are given.
            Assert.Equal(id, board.ReadBoardID("127.0.0.1"));
            Assert.Equal(id, FenlatoFrameVariables.Board_Id);
            Assert.Equal(0x4D, board.ReadModelNumber("127.0.0.1"));
            Assert.Equal(0x4D, FenlatoFrameVariables.Board_Model_Number);
            // Board_Id is static and shared with the SI5346 tests, so it is reset to -1 here.
            FenlatoFrameVariables.Board_Id = -1;
        }
    }
}
