using System;

namespace HadSdpSupport.ProtocolHandlers.Fpga
{
    /// <summary>
    /// Represents the procedure through which to perform direct read and write control to the FPGA register map on an HAD or SDP system.
    /// </summary>
    public abstract class FpgaControlHandler : ProtocolHandler
    {
        /// <summary>
        /// Initializes a new instance of the FpgaControlHandler class.
        /// </summary>
        /// <param name="manager"></param>
        protected FpgaControlHandler(ProtocolHandlerManager manager) : base(manager) { }

        /// <summary>
        /// Reads and writes to the Fpga control register without significant caching.
        /// </summary>
        /// <param name="writeData">An array of 32-bit words containing the binary data to write.</param>
        /// <param name="readLength">The number of data words to read.</param>
        /// <returns></returns>
        public uint[] Control(uint[] writeData, int readLength)
        {
            // Zero is allowed, so a call can write without reading back. A negative length throws
            // before any device access.
            if (readLength >= 0)
            {
                return DoControl(writeData, readLength);
            }
            else
                throw new ArgumentException("Read length must be greater than or equal to zero.", "readLength");
        }

        /// <summary>
        /// Reads and writes to the Fpga control register without significant caching.
        /// </summary>
        /// <param name="writeData">An array of 32-bit words containing the binary data to write.</param>
        /// <param name="readLength">The number of data words to read.</param>
        /// <returns></returns>
        protected abstract uint[] DoControl(uint[] writeData, int readLength);
    }
}
