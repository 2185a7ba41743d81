/*
 * Computes the FPGA command addresses of the SPI engine's registers for one base offset: each
 * field starts as a register selector in bits 16 to 23, and the constructor ORs the offset into
 * all of them once. SpiMaster builds a new instance whenever its AddressOffset changes, and
 * callers OR 16-bit values, or bit 31 for reads, into these addresses to form command words. With
 * SpiMaster's default offset 0x2000000, SpiTransferStart becomes 0x2210000.
 */
namespace HadSdpSupport.ProtocolHandlers.Spi
{
	/// <summary>
	/// This class contains the FPGA addresses used by the SpiMaster SdpApi API.
	/// </summary>
	internal class SpiAddress
	{
		#region Fields
		/// <summary>
		/// The transfer status register contata the count of the current transfer byte counting down.
		/// </summary>
		private uint spiXferStatus = 0x30000;
		/// <summary>
		/// Register selectors leave the low 16 bits clear so a data value, such as a transfer count
		/// or delay, can be ORed in.
		/// </summary>
		private uint spiRegisterSettings = 0x200000;
		private uint spiTransferStart = 0x210000;
		private uint spiTransferCount = 0x220000;
		private uint spiTransferDelay = 0x230000;
		private uint spiChipSelectEnable = 0x240000;
		private uint spiChipSelectPolarity = 0x250000;
		private uint spiChipSelectCount = 0x260000;
		private uint spiWriteDelayCount = 0x270000;
		private uint spiWriteByteCount = 0x280000;
		private uint spiWriteBufferWriteData = 0x290000;
		private uint spiReadDelayCount = 0x2A0000;
		private uint spiReadByteCount = 0x2B0000;
		private uint spiChipSelectCountMsb = 0x2C0000;
		private uint spiScratchRegister = 0xFF0000;
		/// <summary>
		/// SpiMaster polls SpiXferStatus and SpiTransferReadControl reads this buffer, each with
		/// bit 31 set in the command word.
		/// </summary>
		private uint spiReadBuffer = 0x10000;
		#endregion

		internal SpiAddress(uint addressOffset)
		{
			SetupAddressVector(addressOffset);
		}

		#region Properties
		internal uint SpiXferStatus { get { return spiXferStatus; } }

		internal uint SpiRegisterSettings { get { return spiRegisterSettings; } }

		internal uint SpiTransferStart { get { return spiTransferStart; } }

		internal uint SpiTransferCount { get { return spiTransferCount; } }

		internal uint SpiTransferDelay { get { return spiTransferDelay; } }

		internal uint SpiChipSelectEnable { get { return spiChipSelectEnable; } }

		internal uint SpiChipSelectPolarity { get { return spiChipSelectPolarity; } }

		internal uint SpiChipSelectCount { get { return spiChipSelectCount; } }

		internal uint SpiWriteDelayCount { get { return spiWriteDelayCount; } }

		internal uint SpiWriteByteCount { get { return spiWriteByteCount; } }

		internal uint SpiWriteBufferWriteData { get { return spiWriteBufferWriteData; } }

		internal uint SpiReadDelayCount { get { return spiReadDelayCount; } }

		internal uint SpiReadByteCount { get { return spiReadByteCount; } }

		internal uint SpiChipSelectCountMsb { get { return spiChipSelectCountMsb; } }

		internal uint SpiScratchRegister { get { return spiScratchRegister; } }

		internal uint SpiReadBuffer { get { return spiReadBuffer; } }
		#endregion

		/// <summary>
		/// The offset is ORed, not added, so offset bits inside 16 to 23 merge with the selector:
		/// 0x10000 would turn SpiRegisterSettings 0x200000 into 0x210000, the transfer-start
		/// address.
		/// </summary>
		private void SetupAddressVector(uint value)
		{
			spiXferStatus |= value;
			spiRegisterSettings |= value;
			spiTransferStart |= value;
			spiTransferCount |= value;
			spiTransferDelay |= value;
			spiChipSelectEnable |= value;
			spiChipSelectPolarity |= value;
			spiChipSelectCount |= value;
			spiWriteDelayCount |= value;
			spiWriteByteCount |= value;
			spiWriteBufferWriteData |= value;
			spiReadDelayCount |= value;
			spiReadByteCount |= value;
			spiChipSelectCountMsb |= value;
			spiScratchRegister |= value;
			spiReadBuffer |= value;
		}
	}
}
