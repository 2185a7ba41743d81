/*
 * Configures the FPGA on an SDP-H1 board through the board's wrapped sdpApi1.Fpga object. The
 * configured status comes from status pin 1, and programming loads an MCS file in MPSSI mode,
 * unlike the Hadv6 and ADS7-V1 handlers, which read pin 2 and program over JTAG.
 */
using System.Linq;
using HadSdpSupport.IO;

namespace HadSdpSupport.ProtocolHandlers.Fpga
{
    // The SDP-H1-BASE system FPGA is always booted from flash.
    class SdpH1FpgaConfigurationHandler : FpgaConfigurationHandler
    {
        const int FpgaConfigStatusPin = 1;
        const sdpApi1.FPGAProgMode FpgaProgMode = sdpApi1.FPGAProgMode.FPGA_PROGMODE_MPSSI;
        const sdpApi1.FPGAFileType FpgaFileType = sdpApi1.FPGAFileType.FPGA_FILETYPE_MCS;

        internal SdpH1FpgaConfigurationHandler(HadSdpHandlerManager manager) : base(manager) { }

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
            Fpga.programFpga(filePath, FpgaFileType,
                              FpgaProgMode);
        }
    }
}
