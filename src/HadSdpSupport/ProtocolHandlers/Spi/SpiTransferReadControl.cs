using HadSdpSupport.ProtocolHandlers.Fpga;
using System;

namespace HadSdpSupport.ProtocolHandlers.Spi
{
	/// <summary>
	/// SpiTransferReadControl provides support for using the Fpga Control (FctlrServer)
	/// to obtain read data as specified by the SpiTransaction settings for a particular 
	/// transaction.
	/// </summary>
	class SpiTransferReadControl : SpiTransferControl 
	{
		#region Fields
		/// <summary>
		/// The top bit marks each command word as a read request for the given address.
		/// </summary>
		const uint SpiReadBufferConstant = 0x80000000;
		// SPI_CTL - Control Register Bits
		const int ModeConstant = 1;
		const int ByteConstant = 0;
		/// <summary>
		/// Starts empty so that GetReadData returns a zero-length array, never null, before any
		/// read.
		/// </summary>
		byte[] readData = new byte[0];
		#endregion

		#region Constructor
		internal SpiTransferReadControl(SpiMode mode)
			: base(mode)
		{
			ModeBit = ModeConstant;
			ByteBit = ByteConstant;
		}
		#endregion

		internal override uint[] GetTransferControlWords(SpiAddress spiAddress)
		{
			return new uint[]
			{
				spiAddress.SpiReadDelayCount | DelayCount,
				spiAddress.SpiReadByteCount | ByteCount
			};
		}

		internal byte[] GetReadData()
		{
			return readData;
		}

		internal void DoReadControl(FpgaControlHandler fpgaControl, uint spiReadAddress, uint transferCount)
		{
			// Check the number of bytes required outside of this method, before execution
			int readLength = (int)(ByteCount * transferCount);
			// A zero byte count skips the FPGA call and leaves the previous read data in place.
			if (readLength > 0)
			{
				uint[] readCommand = PrepareReadBuffer(readLength, spiReadAddress);

				SetReadData(fpgaControl.Control(readCommand, readCommand.Length), readLength);
			}
		}

		private uint[] PrepareReadBuffer(int readLength, uint spiReadAddress)
		{
			// Each read returns one 16-bit word, so the byte count rounds up to words: 5 bytes
			// need 3 reads.
			int readCount = (int)Math.Ceiling((decimal)readLength / 2);

			uint[] commandToRead = new uint[readCount];

			for (int i = 0; i < readCount; i++)
			{
				commandToRead[i] = SpiReadBufferConstant | spiReadAddress;
			}

			return commandToRead;
		}
		
		/// <summary>
		/// Bytes come from the low 16 bits of each word, high byte first. On a little-endian host
		/// BitConverter puts bits 8 to 15 in tempData[1].
		/// </summary>
		private void SetReadData(uint[] fpgaReadData, int readLength)
		{
			byte[] returnData = new byte[readLength];

			byte[] tempData;

			int dataIndex = 0;

			int returnIndex = 0;

			// An empty FPGA reply yields an all-zero array of readLength bytes.
			if (fpgaReadData.Length != 0)
			{
				for (returnIndex = 0; returnIndex < (returnData.Length - 2); returnIndex++)
				{
					tempData = BitConverter.GetBytes(fpgaReadData[dataIndex++]);
					returnData[returnIndex++] = tempData[1];	// First Byte, MSB first or LSB first
					returnData[returnIndex] = tempData[0];		// Second Byte, MSB first or LSB first
				}

				tempData = BitConverter.GetBytes(fpgaReadData[dataIndex]);
				returnData[returnIndex++] = tempData[1];

				// The SPI FPGA Engine changes the order of bits only in a 
				// 16-bit word read. If odd bytes are requested, the entire
				// reassembled 16-bit is dropped in favor of the first 8 bits.
				if (returnData.Length % 2 == 0)
				{
					returnData[returnIndex] = tempData[0];
				}
			}

			readData = returnData;
		}
	}
}
