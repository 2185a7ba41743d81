namespace HadSdpSupport.ProtocolHandlers.Spi
{
    /// <summary>
	/// SpiClockMode specifies how the clock is driven.
    /// </summary>
    /// <remarks>
    /// NOTE: This enum converts to its equivalent binary literal, which is ANDed with
    /// spiRegisterSetting to modify the clock mode. Bit 06 = Clk_Mode.
    /// See section "Control Register Description" pages 26 to 27 of Blackfin 
    /// processor reference manual section for parallel peripheral interface 
    /// information.
    /// </remarks>
    public enum SpiClockMode
    {
        /// <summary>
        /// With this clocking mode specified, clock is free running. Your SPI 
        /// peripheral must not see MOSI pulled low until it is time to wake it up.
        /// </summary>
        Continuous = 0,

        /// <summary>
        /// With this clocking mode specified, between each byte, a free running clock
        /// will occur for 1-7 clocks cycles. Range is set with the delay setting.
        /// </summary>
        Burst = 0x40
    }
}
