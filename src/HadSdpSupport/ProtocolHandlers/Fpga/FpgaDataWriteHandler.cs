using System;

namespace HadSdpSupport.ProtocolHandlers.Fpga
{
    /// <summary>
    /// Represents the procedure through which to write to the FPGA register map on an HAD or SDP system.
    /// </summary>
    public abstract class FpgaDataWriteHandler : ProtocolHandler
    {
        /// <summary>
        /// Initializes a new instance of the FpgaDataWriteHandler class.
        /// </summary>
        /// <param name="manager">The manager creating this object.</param>
        protected FpgaDataWriteHandler(ProtocolHandlerManager manager) : base(manager) { }

        /// <summary>
        /// Writes the given data to the specified FPGA register map address.
        /// </summary>
        /// <param name="address">The FPGA register map address.</param>
        /// <param name="data">The data to write to the FPGA register map.</param>
        public void Write(int address, ushort[] data)
        {
            // A null array throws, while an empty array is accepted and silently sends nothing.
            if (data != null)
            {
                if (data.Length > 0)
                {
                    DoWrite(address, data);
                }
            }
            else
                throw new ArgumentNullException("data", "The \"data\" parameter must not be null.");
        }

        /// <summary>
        /// Writes the given data to the specified FPGA register map address.
        /// </summary>
        /// <param name="address">The FPGA register map address.</param>
        /// <param name="data">The data to write to the FPGA register map.</param>
        protected abstract void DoWrite(int address, ushort[] data);
    }


    //////////////////////////////////////////////////////
    // HAD
    //////////////////////////////////////////////////////

    class Hadv6FpgaDataWriteHandler : FpgaDataWriteHandler
    {
        internal Hadv6FpgaDataWriteHandler(HadSdpHandlerManager manager) : base(manager) { }

        sdpApi1.Fpga Fpga
        {
            get { return ((HadSdpHandlerManager)Manager).Board.WrappedFpga; }
        }

		/// <summary>
		/// Order matters: validate the address, build the buffer at transfer length, then
		/// initialise the FPGA with that same buffer length before writing.
		/// </summary>
		protected override void DoWrite(int address, ushort[] data)
		{
			FpgaHelper.AssertDataInterfaceAddress(address);

			// Determine how much we are going to send over
			int totalTransferLength = FpgaHelper.CalculateTotalTransferLength(data.Length);

			// Create a buffer of the appropriate size
			ushort[] writeBuffer = FpgaHelper.GetData<ushort>(data, totalTransferLength);

			// Initialize one-time properties
			FpgaHelper.InitializeFpgaObject(Fpga, FpgaFlowControlMode.Write,
				writeBuffer.Length);

			//Sends data to the fpga. Address is the starting address
			Fpga.fpgaWrite(writeBuffer, address);
		}
	}
}
