/*
 * Lists the attached boards, picks one by name or else the last one found, selects it and sets up
 * its SPI interface, then optionally programs its FPGA from a file. Each remaining hex ADDR=VALUE
 * argument is written over SPI and read back. Exit code 0 means success and 1 means failure.
 */
using System;
using System.Globalization;
using System.Linq;
using HadBoardApi;

namespace HadBoardApiExample
{
    /// <summary>
    /// Finds the boards, selects one, programs its FPGA and writes and reads back registers, as MainWindow does.
    /// Usage: HadBoardApiExample [board name] [FPGA file, or -] [ADDR=VALUE ...] (hex)
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                HadBoard.FindBoards();
                foreach (HadBoard found in HadBoard.Boards)
                {
                    Console.WriteLine("Board: {0} / {1}", found.Name, found.InstanceID);
                }

                // With no name argument, the last board listed is used. A name that matches no
                // board gives null and exit code 1.
                HadBoard board = args.Length > 0
                    ? HadBoard.Boards.FirstOrDefault(b => b.Name == args[0])
                    : HadBoard.Boards.LastOrDefault();
                if (board == null)
                {
                    Console.Error.WriteLine("No board {0}found.", args.Length > 0 ? "named " + args[0] + " " : "");
                    return 1;
                }
                HadBoard.SelectBoard(board.InstanceID);
                board.SpiInitInterface(0, new HadSpiParameters(1, 0, 1));

                // Passing "-" skips FPGA programming and still lets register pairs follow from the
                // third argument on.
                if (args.Length > 1 && args[1] != "-")
                {
                    board.ConfigureFpga(args[1]);
                    // Boards with an SDP interface report whether the FPGA is configured, while
                    // others report their firmware version.
                    Console.WriteLine(board.HasSdpInterface
                        ? "FPGA configured: " + board.IsFpgaConfigured
                        : "Firmware: " + board.GetFirmwareVersion());
                }

                foreach (string pair in args.Skip(2))
                {
                    string[] parts = pair.Split('=');
                    // Both parts are hex without a 0x prefix, so 1A=3F writes 0x3F to address
                    // 0x1A. A pair without '=' throws, and the catch below prints only the
                    // message.
                    short address = short.Parse(parts[0], NumberStyles.HexNumber);
                    board.SpiWrite(address, byte.Parse(parts[1], NumberStyles.HexNumber));
                    Console.WriteLine("0x{0:X2} = 0x{1:X2}", address, board.SpiRead(address));
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
