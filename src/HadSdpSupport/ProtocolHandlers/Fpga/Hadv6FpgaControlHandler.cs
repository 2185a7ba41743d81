using HadSdpSupport.IO;

namespace HadSdpSupport.ProtocolHandlers.Fpga
{
	/// <summary>
	/// Represents the procedure through which to perform direct read and write control to the FPGA register map on an HAD system.
	/// </summary>
	class Hadv6FpgaControlHandler : FpgaControlHandler
	{
		/// <summary>
		/// Initializes a new instance of the Hadv6FpgaControlHandler class.
		/// </summary>
		/// <param name="manager"></param>
		internal Hadv6FpgaControlHandler(HadSdpHandlerManager manager) : base(manager) { }

		sdpApi1.Fpga Fpga
		{
			get { return ((HadSdpHandlerManager)Manager).Board.WrappedFpga; }
		}

		protected override uint[] DoControl(uint[] writeData, int readLength)
		{
			uint[] readData;

			// The base Control has already rejected a negative readLength. The device call alone
			// fills readData.
			Fpga.fpgaControl(writeData, readLength, out readData);

			return readData;
		}
	}
}
