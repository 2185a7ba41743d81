using System.Linq;
using HadSdpSupport.IO;

namespace HadSdpSupport.ProtocolHandlers.Fpga
{
    /// <summary>
    /// Represents the procedure through which to configure the FPGA of an HAD or SDP system.
    /// </summary>
    public abstract class FpgaConfigurationHandler : ProtocolHandler
    {
        /// <summary>
        /// Initializes a new instance of the FpgaConfigurationHandler class.
        /// </summary>
        /// <param name="manager">The manager creating this object.</param>
        protected FpgaConfigurationHandler(ProtocolHandlerManager manager) : base(manager) { }

        /// <summary>
        /// Gets the FPGA configuration status. Returns true if the FPGA is configured. Otherwise, returns false.
        /// </summary>
        public bool IsConfigured
        {
            // The status is queried from the hardware on every access; nothing is cached.
            get { return GetConfigureStatus(); }
        }

        /// <summary>
        /// Configures the FPGA with the given file path to a Programmable Logic Device file.
        /// </summary>
        /// <param name="filePath">An absolute or relative path to a Programmable Logic Device file to program on the device.</param>
        public void Configure(string filePath)
        {
            // A null or missing path throws before DoConfigure runs, so derived classes only ever
            // receive an existing file.
            FileHelper.AssertFileExists(filePath);

            DoConfigure(filePath);
        }

        /// <summary>
        /// Returns true if the FPGA has been configured. Otherwise, returns false.
        /// </summary>
        /// <returns></returns>
        protected abstract bool GetConfigureStatus();

        /// <summary>
        /// Configures the FPGA with the given file path to a Programmable Logic Device file.
        /// </summary>
        /// <param name="filePath">An absolute path to a Programmable Logic Device file to program on the device.</param>
        protected abstract void DoConfigure(string filePath);
    }

    //////////////////////////////////////////////////////
    // ADS7-V1
    // The ADS7-V1-EBZ system FPGA is always booted from flash.
    //////////////////////////////////////////////////////

    class ADS7V1FpgaConfigurationHandler : FpgaConfigurationHandler
    {
        /// <summary>
        /// Status pin 2 with JTAG and an MCS file. Hadv6 differs only in file type (POF); SdpH1
        /// uses pin 1 and MPSSI.
        /// </summary>
        const int FpgaConfigStatusPin = 2;
        const sdpApi1.FPGAProgMode FpgaProgMode = sdpApi1.FPGAProgMode.FPGA_PROGMODE_JTAG;
        const sdpApi1.FPGAFileType FpgaFileType = sdpApi1.FPGAFileType.FPGA_FILETYPE_MCS;


        internal ADS7V1FpgaConfigurationHandler(HadSdpHandlerManager manager) : base(manager) { }

        sdpApi1.Fpga Fpga
        {
            // The cast relies on the manager passed to the constructor, which must be a
            // HadSdpHandlerManager.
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
