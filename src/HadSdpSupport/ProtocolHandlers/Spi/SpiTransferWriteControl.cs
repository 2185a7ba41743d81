using System;

namespace HadSdpSupport.ProtocolHandlers.Spi
{
	/// <summary>
	/// SpiTransferWriteControl provides support for specifying write data for a single SpiTransaction. 
	/// The settings specify that byte-order (MSB/LSB first) writes as well as write transfer mode
	/// (buffer/fifo).
	/// </summary>
	/// <remarks>
	/// Reference: HadCommLib.NET\USER_EXTENSIONS\HadWordGeneration\SPI\Controller_ARM\conv.cpp
	/// 
	/// Value that was used for SpiWriteBufferWriteData: U52
	/// The torsion team used U52 for magnetic and xTalk programs and U32 for programs
	/// with fast sweeps and large numbers of steps.
	/// </remarks>
	class SpiTransferWriteControl : SpiTransferControl
	{
		// SPI_CTL - Control Register Bits
		const int ModeConstant = 3;
		const int ByteConstant = 2;
		byte[] writeData;

		/// <summary>
		/// Starts empty, so GetWriteData throws for any nonzero byte count until SetWriteData is
		/// called.
		/// </summary>
		internal SpiTransferWriteControl(SpiMode mode)
			: base(mode)
		{
			ModeBit = ModeConstant;
			ByteBit = ByteConstant;
			writeData = new byte[0];
		}

		internal override uint[] GetTransferControlWords(SpiAddress spiAddress)
		{
			return new uint[]
			{
				spiAddress.SpiWriteDelayCount | DelayCount,
				spiAddress.SpiWriteByteCount | ByteCount
			};
		}

		internal void SetWriteData(byte[] writeDataArray)
		{
			writeData = writeDataArray;
		}

		/// <summary>
		/// Packs two bytes per word into the low 16 bits, first byte high: 0x12, 0x34 gives
		/// SpiWriteBufferWriteData | 0x1234. An odd total leaves the low byte of the last word
		/// zero.
		/// </summary>
		internal uint[] GetWriteData(uint transferCount, SpiAddress spiAddress)
		{
			uint[] dataToSend = new uint[0];

			int i = 0;
			int writePos = 0;

			// Bytes beyond ByteCount times transferCount are ignored; having fewer than that
			// throws.
			if ((ByteCount * transferCount) <= writeData.Length)
			{
				uint spiWriteBufferWriteData = spiAddress.SpiWriteBufferWriteData;

				// Rounds up to whole words, so 3 bytes need 2 words.
				dataToSend = new uint[(int)Math.Ceiling(((decimal)(ByteCount * transferCount) / 2))];
				for (i = 0; i < dataToSend.Length - 1; i++)
				{
					dataToSend[i] = spiWriteBufferWriteData | (((uint)writeData[writePos]) << 8 | (writeData[writePos + 1]));
					writePos = writePos + 2;
				}

				// Guards the zero-byte case, where the array is empty and there is no last word to
				// fill.
				if (dataToSend.Length != 0)
				{
					if ((ByteCount * transferCount) % 2 == 0)
					{
						dataToSend[i] = spiWriteBufferWriteData | (((uint)writeData[writePos]) << 8 | (writeData[writePos + 1]));
					}
					else
					{
						dataToSend[i] = spiWriteBufferWriteData | (((uint)writeData[writePos]) << 8);
					}
				}
			}
			else
			{
				throw new InvalidOperationException("Write byte count does not match given transfer count times the number of bytes to write per transfer.");
			}

			return dataToSend;
		}
	}
}
