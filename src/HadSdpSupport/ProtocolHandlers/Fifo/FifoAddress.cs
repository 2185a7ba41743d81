namespace HadSdpSupport.ProtocolHandlers.Fifo
{
	/// <summary>
	/// Represents an FIFO address for read or write access.
	/// </summary>
	sealed class FifoAddress
	{
		const uint DefaultResets = 0x400000; // 0x400000. Bit 22
		const uint DefaultCaptureSizeExponent = 0x410000; // 0x410000. Bit 22, 16
		const uint DefaultStatus = 0x4a0000; // 0x4a0000. Bit 22, 19, 17

		uint addressOffset;

		internal FifoAddress(uint addressOffset)
		{
			SetAddressOffset(addressOffset);
		}

		/// <summary>
		/// Use to point to either DAC0/1 or ADC0/1.
		/// </summary>
		internal uint AddressOffset
		{
			get { return addressOffset; }
			// The derived addresses are recomputed only when the offset actually changes, so they
			// always match it.
			set { if (value != addressOffset) SetAddressOffset(value); }
		}

		internal uint Resets { get; private set; }
		internal uint CaptureSizeExponent { get; private set; }
		internal uint Status { get; private set; }

		/// <summary>
		/// Each register address is the offset ORed with fixed bits. For example, offset 0x1000000
		/// gives Resets 0x1400000 and Status 0x14a0000.
		/// </summary>
		private void SetAddressOffset(uint value)
		{
			addressOffset = value;
			Resets = addressOffset | DefaultResets;
			CaptureSizeExponent = addressOffset | DefaultCaptureSizeExponent;
			Status = addressOffset | DefaultStatus;
		}
	}
}
