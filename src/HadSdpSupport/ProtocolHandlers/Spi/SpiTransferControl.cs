using System;

namespace HadSdpSupport.ProtocolHandlers.Spi
{
	/// <summary>
	/// SpiTransferControl provides read and write transfer control settings for each transaction.
	/// It provides support for setting the per-transfer delay and the transfer mode to fifo/buffer mode
	/// It also provides functionality to enable or disable the MSB/LSB first settings.
	/// </summary>
	/// <remarks>
	/// SSP_CTL - Transfer Control Register for read and write buffer
	/// SOD_CNT – Number of delay clocks inserted between subsequent bytes (five bits)
	/// SOF_BBO – Byte order in the buffer, 1-MSB first, 0-LSB first (applies to read and write buffer) 
	/// SOF_BM - Fifo/Buffer mode, 0-buffer, 1-fifo (U55 SSPCFGT2)
	/// </remarks>
	public abstract class SpiTransferControl
	{
		/// <summary>
		/// Defaults are no delay, zero bytes and MSB first. Subclasses must set ModeBit and
		/// ByteBit, which otherwise stay 0.
		/// </summary>
		protected internal SpiTransferControl(SpiMode mode)
		{
			Mode = mode;
			DelayCount = 0x0;
			ByteCount = 0x0;
			ByteFirst = SpiByteFirst.Msb;
		}

		#region Properties
		public SpiMode Mode { get; private set; }

		public uint DelayCount { get; set; }

		public uint ByteCount { get; set; }

		public SpiByteFirst ByteFirst { get; set; }

		protected int ModeBit { get; set; }

		protected int ByteBit { get; set; }
		#endregion

		/// <summary>
		/// Buffer mode sets bit ModeBit and LSB-first sets bit ByteBit. For example, the write
		/// control in buffer mode with LSB first gives settings | 0x8 | 0x4.
		/// </summary>
		internal uint GetControlBits(SpiAddress spiAddress)
		{
			uint modeBit = 0x0;
			uint byteOrderBit = 0x0;

			if (Mode == SpiMode.Buffer)
			{
				modeBit |= (uint)(1 << ModeBit);
			}

			if (ByteFirst == SpiByteFirst.Lsb)
			{
				byteOrderBit |= (uint)(1 << ByteBit);
			}

			return spiAddress.SpiRegisterSettings | byteOrderBit | modeBit;
		}

		internal abstract uint[] GetTransferControlWords(SpiAddress spiAddress);
	}
}
