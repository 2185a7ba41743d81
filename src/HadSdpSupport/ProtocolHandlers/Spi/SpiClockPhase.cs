namespace HadSdpSupport.ProtocolHandlers.Spi
{
	/// <summary>
	/// SpiClockPhase represents ClockPhase value when SCK starts.
	/// </summary>
	/// <remarks>
	///     Bit 05 = Clk_Edge, the value of which we only have control over
	///     as part of the base address register setting.
	///                 CPOL = 0   CPOL = 1
	///     CPH = 0     Falling    Falling      SCLK_STARTS_AT_LOW
	///     CPH = 1     Rising     Rising
	///     
	///     SCLK_Edge = CPH
	///     
	///     For normal Hif SPI settings (13 RST WE=0) SCLK=SCLK_STARTS_AT_LOW is normal.
	/// 
	///     Reference for CPOL and CPH: (CPOL and CPH)
	///     http://stackoverflow.com/questions/1740164/spi-clock-cpol-cpha-and-which-variations-are-sensible
	/// 
	///     "This is Motorola’s terminology. Polarity = CPOL = Idle state of SCK. Phase = CPHA = 1 if data is latched 
	///     on the trailing edge of SCK. Where the ‘trailing edge’ is determined by CPOL. For example: 
	///     CPOL=1 means the clock idles at Logic high and the active state is logic low. So the trailing edge of 
	///     the clock is the 0->1 edge."
	/// </remarks>
	public enum SpiClockPhase
	{
        /// <summary>
        /// LeadingEdge leaves bit 5 clear and TrailingEdge sets it (0x20). Values must stay clear
        /// of the 0x10, 0x40 and 0x80 bits because all of them are ORed into one settings word.
        /// </summary>
        LeadingEdge = 0,
        TrailingEdge = 0x20
	}
}
