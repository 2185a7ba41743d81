namespace HadSdpSupport.ProtocolHandlers.Spi
{
	/// <summary>
	/// SpiChipSelectPolarity specifies two modes of CS assertion, active-high and 
	/// active-low.
	/// </summary>
	/// <remarks>
	/// NOTE: This enum converts to its equivalent binary literal, which is ANDed with
	/// spiRegisterSetting to modify the CS polarity. Bit 31 = CS_POL_4, etc.
	/// See section "Control Register" pages 26 to 27 of Blackfin processor reference 
	/// manual section for parallel peripheral interface information. 
	/// </remarks>
	public enum SpiChipSelectPolarity
	{
		/// <summary>
		/// Zero, so default(SpiChipSelectPolarity) is ActiveLow, which is also the
		/// SpiPeripheralSettings default.
		/// </summary>
		ActiveLow = 0,

		ActiveHigh = 0x1
	}
}
