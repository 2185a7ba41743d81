namespace HadSdpSupport.ProtocolHandlers.Spi
{
	/// <summary>
	/// SpiConnection represents connections of SPI API engine, three or four-wire.
	/// </summary>
	/// <remarks>
    /// NOTE: This enum converts to its equivalent binary literal, which is ANDed with
    /// spiRegisterSetting to modify the connection mode. Bit 07 = SPI_Extd.
    /// See section "Control Register Description" pages 26 to 27 of Blackfin 
    /// processor reference manual section for parallel peripheral interface 
    /// information.
    /// </remarks>
    public enum SpiConnection
    {
        /// <summary>
        /// FourWire is zero and adds no bits; ThreeWire sets bit 7 (0x80) when ORed into the
        /// settings word.
        /// </summary>
        FourWire = 0,
        ThreeWire = 0x80
    }
}
