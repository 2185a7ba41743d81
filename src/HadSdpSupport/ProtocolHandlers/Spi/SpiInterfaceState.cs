namespace HadSdpSupport.ProtocolHandlers.Spi
{
	/// <summary>
	/// SpiInterfaceState represents a settign for enabling or disabling the SPI interface. When
	/// enabled, the interface will accept transactions. When disabled, the interface will not
	/// process transactions. Initially, the interface is enabled. This setting is meant to
	/// allow custom transactions.
	/// </summary>
	/// <remarks>
	/// NOTE: This enum converts to its equivalent binary literal, which is ANDed with
	/// spiRegisterSetting to disable/enable SPI interface. 
    /// Bit 08 = SPI_EN 
	/// </remarks>
	internal enum SpiInterfaceState
	{
        /// <summary>
        /// Enable is bit 8 (0x100), above the byte-order and mode bits 0 to 3 and the clock bits 4
        /// to 7.
        /// </summary>
        Disable = 0,
		Enable = 0x100
	}
}
