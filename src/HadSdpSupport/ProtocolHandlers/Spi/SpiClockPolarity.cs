namespace HadSdpSupport.ProtocolHandlers.Spi
{
	/// <summary>
	/// SpiClockPolarity represents ClockPolarity value when the devce is powered on.
	/// </summary>
	/// <remarks>
	///     Bit 04 = Clk_Pol. This is '1' by default.
	///     From U52 BF533 HRM: "To ensure valid data transmission, reset the peripheral by asserting PFR9, 
	///     and wait for half a cycle before deasserting PFR9 as shown in Figure 22-19 and Figure 22-20."
	/// </remarks>
	public enum SpiClockPolarity
	{
        /// <summary>
        /// Low contributes no bits and High sets bit 4 (0x10) of the settings word. Low is the
        /// SpiPeripheralSettings default.
        /// </summary>
        Low = 0,
        High = 0x10
	}
}
