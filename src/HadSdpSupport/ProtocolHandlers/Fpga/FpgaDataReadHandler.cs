using System;
using System.Linq;

namespace HadSdpSupport.ProtocolHandlers.Fpga
{
    /// <summary>
    /// Represents the procedure through which to read from the FPGA register map on an HAD or SDP system.
    /// </summary>
    public abstract class FpgaDataReadHandler : ProtocolHandler
    {
        /// <summary>
        /// Initializes a new instance of the FpgaDataReadHandler class.
        /// </summary>
        /// <param name="manager">The manager creating this object.</param>
        protected FpgaDataReadHandler(ProtocolHandlerManager manager) : base(manager) { }

        /// <summary>
        /// Reads from the specified address and returns the data read. 
        /// </summary>
        /// <param name="address">The starting address.</param>
        /// <param name="readLength">The number of 16-bit words to read.</param>
        /// <returns></returns>
        public ushort[] Read(int address, int readLength)
        {
            ushort[] results;

            // Only positive lengths reach DoRead. Zero returns an empty array without touching the
            // device, and negative lengths throw.
            if (readLength > 0)
            {
                results = DoRead(address, readLength);
            }
            else if (readLength == 0)
            {
                results = new ushort[0];
            }
            else
                throw new ArgumentException("Read length must be greater than or equal to zero.", "readLength");

            return results;
        }

        /// <summary>
        /// Reads from the specified address and returns the data read. 
        /// </summary>
        /// <param name="address">The starting address.</param>
        /// <param name="readLength">The number of 16-bit words to read.</param>
        /// <returns></returns>
        protected abstract ushort[] DoRead(int address, int readLength);
    }

    //////////////////////////////////////////////////////
    // HADV6
    //////////////////////////////////////////////////////

    class Hadv6FpgaDataReadHandler : FpgaDataReadHandler
    {
        internal Hadv6FpgaDataReadHandler(HadSdpHandlerManager manager) : base(manager) { }

        sdpApi1.Fpga Fpga
        {
            get { return ((HadSdpHandlerManager)Manager).Board.WrappedFpga; }
        }

        protected override ushort[] DoRead(int address, int readLength)
        {
            // The address is validated before any FPGA setup, so an invalid address leaves the
            // device untouched.
            FpgaHelper.AssertDataInterfaceAddress(address);

            ushort[] readBuffer;

            // Determine how much we are going to receive
            int totalTransferLength = FpgaHelper.CalculateTotalTransferLength(readLength);

            //Initialize one-time properties
            FpgaHelper.InitializeFpgaObject(Fpga, FpgaFlowControlMode.Read,
                totalTransferLength);

            // This reads the full computed transfer length rather than readLength. The result is
            // trimmed back below, so callers get exactly readLength words.
            Fpga.fpgaRead(totalTransferLength, out readBuffer, address);

            // Return the original size
            ushort[] result = FpgaHelper.GetData(readBuffer, readLength);

            //Done
            return result;
        }
    }
}
