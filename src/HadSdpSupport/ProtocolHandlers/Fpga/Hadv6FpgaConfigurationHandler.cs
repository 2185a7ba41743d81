/*
 * Configures the FPGA on a Hadv6 board through the board's wrapped sdpApi1.Fpga object. The
 * configured status comes from status pin 2, and programming loads a POF file over JTAG. The base
 * Configure method checks that the file exists before DoConfigure runs.
 */
using HadSdpSupport.IO;

namespace HadSdpSupport.ProtocolHandlers.Fpga
{
    class Hadv6FpgaConfigurationHandler : FpgaConfigurationHandler
    {
        const int FpgaConfigStatusPin = 2;
        const sdpApi1.FPGAProgMode FpgaProgMode = sdpApi1.FPGAProgMode.FPGA_PROGMODE_JTAG;
        const sdpApi1.FPGAFileType FpgaFileType = sdpApi1.FPGAFileType.FPGA_FILETYPE_POF;

        internal Hadv6FpgaConfigurationHandler(HadSdpHandlerManager manager) : base(manager) { }

        sdpApi1.Fpga Fpga
        {
            get { return ((HadSdpHandlerManager)Manager).Board.WrappedFpga; }
        }

        protected override bool GetConfigureStatus()
        {
            bool configured;
            Fpga.fpgaConfigStatus(FpgaConfigStatusPin, out configured);
            return configured;
        }

        protected override void DoConfigure(string filePath)
        {
            Fpga.programFpga(filePath, FpgaFileType, FpgaProgMode);
        }
    }
}
