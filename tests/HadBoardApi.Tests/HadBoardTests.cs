/*
 * Exercises HadBoard from end to end on the boards that SdpManager and the FIFO board provide. It
 * covers finding and selecting boards, the SPI master's instruction and byte order, configuring
 * the FPGA, capturing the FIFOs, data registers, versions and the SDP interface. Each test gets
 * its board through a new search, so the selection one test leaves behind does not decide which
 * board the next one drives. On the SDP boards, effects are checked by reading the FPGA register
 * map back; there each address keeps only the last word written to it.
 */
using System;
using System.IO;
using System.Linq;
using HadBoardApi.HadBoardExceptions;
using Microsoft.Win32;
using sdpApi1;
using Xunit;

// HadBoard's board list, the board manager and the stand-in devices are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HadBoardApi.Tests
{
    /// <summary>
    /// The jobs of HadBoardApi, through HadBoard as MainWindow joins it, on the stand-in FIFO board and SDP boards.
    /// </summary>
    public class HadBoardTests
    {
        // FPGA register map: the SPI master's registers (offset 0x200) and the FIFO reader's (offset 0x100).
        private const ushort SpiReadBuffer = 0x201;
        /// <summary>
        /// SpiWriteByteCount holds the byte count of the last transfer, and SpiWriteBufferData
        /// holds the last word pushed into the send buffer. SpiTransferStart reads 1 once a
        /// transfer has been started.
        /// </summary>
        private const ushort SpiTransferStart = 0x221;
        private const ushort SpiWriteByteCount = 0x228;
        private const ushort SpiWriteBufferData = 0x229;
        private const ushort FifoResets = 0x140;
        private const ushort FifoCaptureSizeExponent = 0x141;
        private const ushort FifoStatus = 0x14A;

        /// <summary>
        /// Runs a search for the one board with this name and returns HadBoard.Board afterwards;
        /// the tests rely on that being the named board.
        /// </summary>
        private static HadBoard Board(string name)
        {
            HadBoard.FindBoards(name);
            return HadBoard.Board;
        }

        /// <summary>
        /// GetTempFileName creates an empty file, so the path exists. SdpBase.ReadFile only checks
        /// that the file exists, so empty contents are enough.
        /// </summary>
        private static string ExistingFile()
        {
            return Path.GetTempFileName();
        }

        /// <summary>
        /// A fresh GUID name in the temp folder is never created, so File.Exists is false for it.
        /// </summary>
        private static string MissingFile()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
        }

        [Fact]
        public void FindsAndSelectsBoards()
        {
            HadBoard.FindBoards();
            // The FIFO board comes first, then one SDP board for each SdpControllerType, in enum
            // order.
            Assert.Equal(new[] { "FIFO-Board", "HADv6", "HADv6-FMC", "SDP-H1", "ADS7V1" }, HadBoard.Boards.Select(b => b.Name));
            // SdpManager keys each board by a device path that holds (int)type + 1 as eight
            // digits, so the five IDs differ.
            Assert.Equal(5, HadBoard.Boards.Select(b => b.InstanceID).Distinct().Count());

            HadBoard last = HadBoard.Boards.Last();
            HadBoard.SelectBoard(last.InstanceID);
            Assert.Same(last, HadBoard.Board);
            // The index is zero-based: the last of five boards is 4.
            Assert.Equal(4, HadBoard.BoardIndex);
            HadBoard.SelectBoard(1);
            Assert.Equal("HADv6", HadBoard.Board.Name);
            Assert.Equal(HadBoard.Board.InstanceID, HadBoard.GetInstanceID(1));
            // An unknown ID and an index past the end fail with different exception types.
            Assert.Throws<InvalidOperationException>(() => HadBoard.SelectBoard("unknown"));
            Assert.Throws<ArgumentOutOfRangeException>(() => HadBoard.SelectBoard(5));
            Assert.Throws<ArgumentOutOfRangeException>(() => HadBoard.GetInstanceID(-1));

            // A search with a name keeps only the matching board in the list.
            HadBoard.FindBoards("SDP-H1");
            Assert.Equal("SDP-H1", HadBoard.Boards.Single().Name);
        }

        [Fact]
        public void RegisterAccessGoesToTheFpgaRegisterMap()
        {
            HadBoard board = Board("ADS7V1");
            board.SpiInitInterface(0, new HadSpiParameters(1, 0, 1));

            board.SpiWrite(0x08, 0x5A);
            Assert.Equal(0x5A, board.SpiRead(0x08));
            board.SpiWrite(new short[] { 0x09, 0x0B }, new byte[] { 0x12, 0x34 });
            Assert.Equal(new byte[] { 0x12, 0x34 }, board.SpiRead(new short[] { 0x09, 0x0B }));
            Assert.Equal(new ushort[] { 0x5A, 0x12, 0x34 }, board.FpgaSpiRead(new ushort[] { 0x08, 0x09, 0x0B }));
        }

        // The instruction: R/W bit 7 (set to read, unless inverted), then the address: 5 bits in a short
        // instruction, 13 bits in a long one, 15 bits when extended; the data byte follows it.
        [Theory]
        [InlineData(0, false, false, true, 0x05, 2, 0x05AB)]
        [InlineData(0, false, false, false, 0x05, 1, 0x8500)]
        [InlineData(0, true, false, true, 0x05, 2, 0x85AB)]
        [InlineData(0, true, false, false, 0x05, 1, 0x0500)]
        [InlineData(1, false, false, false, 0x5234, 2, 0x9234)]
        [InlineData(1, false, true, false, 0x5234, 2, 0xD234)]
        public void SpiMasterSendsTheInstruction(short longInst, bool rwBitInverted, bool addressExtended, bool write,
                                                 short address, int byteCount, int lastWord)
        {
            HadBoard board = Board("SDP-H1");
            // Worked cases: a short write to 0x05 sends 0x05 then 0xAB as one word, 0x05AB, 2
            // bytes. A read sets bit 7, giving 0x8500 with only the instruction byte counted. A
            // long read of 0x5234 keeps 13 bits, 0x1234, and adds bit 15: 0x9234. Extended keeps
            // 15 bits: 0xD234.
            board.SpiInitInterface(1, new HadSpiParameters(longInst, 0, 1), false, rwBitInverted, addressExtended);
            if (write)
                board.SpiWrite(address, 0xAB);
            else
                board.SpiRead(address);

            // Reading back all three registers after one call shows the byte count and instruction
            // that were set up, and that the start register was written.
            Assert.Equal(new[] { (ushort)byteCount, (ushort)lastWord, (ushort)1 },
                         board.FpgaSpiRead(new[] { SpiWriteByteCount, SpiWriteBufferData, SpiTransferStart }));
        }

        // With LsbFirst clear the instruction names the last address (byte-count field 3: four bytes) and the
        // data bytes go and come in reverse order; each word of the read buffer holds two bytes, MSB first.
        [Theory]
        [InlineData(0, 0xF300, new byte[] { 0x34, 0x12, 0x34, 0x12 }, 0x1100)]
        [InlineData(1, 0xF000, new byte[] { 0x12, 0x34, 0x12, 0x34 }, 0x2200)]
        public void SpiMasterOrdersTheBytes(short lsbFirst, int readInstruction, byte[] read, int lastWrittenWord)
        {
            HadBoard board = Board("SDP-H1");
            // Worked instruction for a 4-byte read at 0x10: read bit 0x80 plus byte-count field 3
            // at bits 6..5 (0x60). That gives 0xF0 with LsbFirst set, and 0xF3 with LsbFirst
            // clear, because the address becomes the last one, 0x13.
            board.SpiInitInterface(2, new HadSpiParameters(0, lsbFirst, 1));
            // Both 16-bit reads of the buffer return 0x1234, which yields 12 34 12 34 before any
            // reversal.
            board.FpgaSpiWrite(SpiReadBuffer, 0x1234);

            Assert.Equal(read, board.SpiRead(0x10, 4));
            Assert.Equal(readInstruction, board.FpgaSpiRead(SpiWriteBufferData));
            // Written in reverse with LsbFirst clear, 0x11 goes last, so the last buffer word is
            // 0x1100; with LsbFirst set it is 0x2200.
            board.SpiWrite(0x10, new byte[] { 0x11, 0x22 });
            Assert.Equal(lastWrittenWord, board.FpgaSpiRead(SpiWriteBufferData));
        }

        [Fact]
        public void SpiMasterNeedsInitAndLimitsTransfers()
        {
            HadBoard board = Board("SDP-H1");
            // Any SPI transfer before SpiInitInterface is rejected.
            Assert.Throws<SpiInitRequiredException>(() => board.SpiWrite(0x05, 0x01));
            board.SpiInitInterface(1, new HadSpiParameters(0, 0, 1));
            // 255 data bytes is the largest transfer that is accepted; 256 fails.
            board.SpiWrite(0x05, new byte[255]);
            Assert.Throws<InvalidOperationException>(() => board.SpiWrite(0x05, new byte[256]));
        }

        [Fact]
        public void ConfiguresTheFpga()
        {
            HadBoard board = Board("HADv6-FMC");
            Assert.False(board.IsFpgaConfigured);
            // Fpga.programFpga reads the file before it sets its configured flag, so a missing
            // file leaves the FPGA unconfigured.
            Assert.Throws<FileNotFoundException>(() => board.ConfigureFpga(MissingFile()));
            Assert.False(board.IsFpgaConfigured);
            board.ConfigureFpga(ExistingFile());
            Assert.True(board.IsFpgaConfigured);
        }

        // On connecting, an SDP-H1 board configures its FPGA with the file that the install's lookup file names for
        // its FMC daughter board, and with no file for a daughter board that the lookup file does not list.
        [Fact]
        public void AutoConfiguresTheFpgaForTheDaughterBoardOnly()
        {
            string install = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string lookupFile = Path.Combine(install, "Had", "Controller", "SdpH1", "Fpga", "board_fpga_lookup.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(lookupFile));
            File.WriteAllText(lookupFile, "<Boards><Board><Id>FMC-LISTED</Id><FpgaFiles><File><Name>listed.mcs</Name></File></FpgaFiles></Board></Boards>");
            SdpBase sdp;
            // This is the same SdpBase object that HadBoard later connects, because SdpManager
            // keeps one static board for each type. A change to its daughter board's UniqueId is
            // therefore what HadBoard sees.
            SdpManager.connect(SdpManager.findAllSDPs(SdpControllerType.SdpH1).Single(), out sdp, 0);
            DaughterBoard daughterBoard = sdp.SystemDescription.DaughterBoards.Single();
            string uniqueId = daughterBoard.UniqueId;

            // The old Path value is kept so that the finally block can put back, or delete, what
            // this test changes.
            using (RegistryKey common = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Analog Devices\Common"))
            {
                object installPath = common.GetValue("Path");
                common.SetValue("Path", install);
                try
                {
                    daughterBoard.UniqueId = "FMC-LISTED";
                    // The ID is listed but listed.mcs does not exist yet, so nothing is
                    // configured. The configured flag lives on the shared Fpga and is never
                    // cleared, so this check only holds while no test programs the SDP-H1 FPGA.
                    Assert.False(Board("SDP-H1").IsFpgaConfigured);
                    File.WriteAllText(Path.Combine(install, @"Had\Controller\SdpH1\Fpga\listed.mcs"), "");
                    // The file now exists, but this ID is not in the lookup file, so it must not
                    // be used.
                    daughterBoard.UniqueId = "FMC-UNLISTED";
                    Assert.False(Board("SDP-H1").IsFpgaConfigured);
                }
                finally
                {
                    daughterBoard.UniqueId = uniqueId;
                    if (installPath == null)
                        common.DeleteValue("Path");
                    else
                        common.SetValue("Path", installPath);
                }
            }
        }

        // The exponent is the fill length's log2 rounded up, less 8, never below 0.
        [Theory]
        [InlineData(10, 0)]
        [InlineData(256, 0)]
        [InlineData(257, 1)]
        public void FillFifosStartsTheCapture(int fillLength, int exponent)
        {
            HadBoard board = Board("HADv6");
            // Writing 0xFF to both registers first proves that FillFifos writes each of them.
            board.FpgaSpiWrite(new[] { FifoCaptureSizeExponent, FifoResets }, new ushort[] { 0xFF, 0xFF });
            // Worked: a length of 10 needs 4 bits, and 4 - 8 is held at 0; 256 gives 8 - 8 = 0;
            // 257 gives 9 - 8 = 1.
            board.FillFifos(fillLength);
            Assert.Equal(new[] { (ushort)exponent, (ushort)2 },
                         board.FpgaSpiRead(new[] { FifoCaptureSizeExponent, FifoResets }));
        }

        [Fact]
        public void CapturesTheFifoOnceReady()
        {
            HadBoard board = Board("HADv6");
            // DataWrite stores the words at memory address 0, which is where capture reads FIFO 0
            // from.
            board.DataWrite(0, new ushort[] { 0x1234, 0x5678 });
            board.FpgaSpiWrite(FifoStatus, 0);
            Assert.False(board.GetFifoFullFlag(0));
            // Capture is refused while the full flag is clear.
            Assert.Throws<InvalidOperationException>(() => board.CaptureFifoWords(2, 0));

            // Setting 0x08 in the status register raises the full flag of FIFO 0.
            board.FpgaSpiWrite(FifoStatus, 0x08);
            Assert.True(board.GetFifoFullFlag(0));
            Assert.Equal(new ushort[] { 0x1234, 0x5678 }, board.CaptureFifoWords(2, 0));
            var words = new ushort[3];
            // The buffer form fills only the count asked for, so the third word stays 0.
            board.CaptureFifoWords(words, 2, 0);
            Assert.Equal(new ushort[] { 0x1234, 0x5678, 0 }, words);
            // Bytes come out low byte first for each word: 0x1234 gives 34 12.
            Assert.Equal(new byte[] { 0x34, 0x12, 0x78, 0x56 }, board.CaptureFifoBytes(4, 0));

            Assert.Throws<ArgumentException>(() => board.FillFifos(0));
            // A fill length of 0 and a negative FIFO index are both rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => board.FillFifos(256, -1));
        }

        [Fact]
        public void DataRegistersRoundTrip()
        {
            HadBoard board = Board("SDP-H1");
            board.DataWrite(15, new ushort[] { 1, 2, 3 });
            Assert.Equal(new ushort[] { 1, 2, 3 }, board.DataRead(15, 3));
            // Data addresses run from 0 to 15.
            Assert.Throws<ArgumentOutOfRangeException>(() => board.DataRead(16, 1));
        }

        [Fact]
        public void ReportsVersions()
        {
            HadBoard board = Board("HADv6");
            Assert.Equal("1.3.120.58", board.GetDLLVersion());
            // Worked: readFirmwareVersion returns 2, 4 and 0, and a build of 100 + (int)HaDv6 =
            // 100.
            Assert.Equal("2.4.0.100", board.GetFirmwareVersion());
            Assert.Equal("2.1.0.17", Board("FIFO-Board").GetFirmwareVersion());
        }

        [Fact]
        public void SdpInterfaceDescribesAndProgramsTheSystem()
        {
            ISdpInterface sdp = Board("HADv6").SdpInterface;
            // Every SdpBase is built with exactly one FMC daughter board.
            Assert.Single(sdp.GetSystemDescription().DaughterBoards);

            sdp.ProgramEeprom("key", SdpConnector.ConnectorA, 0, ExistingFile());
            // A null key is rejected, even though newDaughterManufacture does not use the key.
            Assert.Throws<ArgumentNullException>(() => sdp.ProgramEeprom(null, SdpConnector.ConnectorA, 0, ExistingFile()));
            Assert.Throws<FileNotFoundException>(() => sdp.ProgramEeprom("key", SdpConnector.ConnectorA, 0, MissingFile()));

            // Reboot with reconnect leaves the board connected, since programSdram sets connected
            // to the reconnect argument.
            sdp.ConfigureSdram(ExistingFile(), true, true);
            Assert.Throws<FileNotFoundException>(() => sdp.ConfigureSdram(MissingFile(), true, true));
        }

        [Fact]
        public void DrivesTheFifoBoard()
        {
            HadBoard board = Board("FIFO-Board");
            board.SpiInitInterface(1, new HadSpiParameters(1, 0, 1));
            board.SpiWrite(0x20, new byte[] { 0x77, 0x88 });
            Assert.Equal(new byte[] { 0x77, 0x88 }, board.SpiRead(0x20, 2));
            board.SpiWrite(new short[] { 0x30, 0x32 }, new byte[] { 1, 2 });
            Assert.Equal(new byte[] { 1, 2 }, board.SpiRead(new short[] { 0x30, 0x32 }));
            board.FpgaSpiWrite(0x40, 0x5A);
            Assert.Equal(0x5A, board.FpgaSpiRead(0x40));

            board.ConfigureFpga(ExistingFile());
            // After a fill, FIFO 1 is full and holds the counting words 0x1000, 0x1001. Its bytes
            // come low byte first, like on the SDP boards.
            board.FillFifos(4);
            Assert.True(board.GetFifoFullFlag(1));
            Assert.Equal(new ushort[] { 0x1000, 0x1001 }, board.CaptureFifoWords(2, 1));
            Assert.Equal(new byte[] { 0x00, 0x10, 0x01, 0x10 }, board.CaptureFifoBytes(4, 1));
            board.ControlUsbIO(0, 1, 0, 1, 0);
        }

        [Fact]
        public void FifoBoardReportsErrorsAndWhatItDoesNotSupport()
        {
            HadBoard board = Board("FIFO-Board");
            // FIFO-board failures come as BoardApiException, as with output width 3 and USB IO
            // index 2.
            Assert.Throws<BoardApiException>(() => board.ConfigureFpga(MissingFile()));
            Assert.Throws<BoardApiException>(() => board.SelectOutputWidth(3));
            Assert.Throws<BoardApiException>(() => board.ControlUsbIO(2, 0, 0, 0, 0));

            // Operations this board lacks, including reading IsFpgaConfigured, throw
            // NotSupportedException.
            Assert.Throws<NotSupportedException>(() => board.DataRead(0, 1));
            Assert.Throws<NotSupportedException>(() => board.DataWrite(0, new ushort[1]));
            Assert.Throws<NotSupportedException>(() => board.SpiReadDataStream(0, 1));
            Assert.Throws<NotSupportedException>(() => board.IsFpgaConfigured);
        }
    }
}
