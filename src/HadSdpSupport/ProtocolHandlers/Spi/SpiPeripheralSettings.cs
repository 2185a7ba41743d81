/*
 * Holds one peripheral's SPI line settings, each an enum whose value is a register bit mask;
 * SpiMaster reads ChipSelectPolarity when registering and ORs this control word into its
 * register-settings command.
 */
namespace HadSdpSupport.ProtocolHandlers.Spi
{
	public class SpiPeripheralSettings
	{
		public SpiPeripheralSettings()
		{
            Connection = SpiConnection.FourWire;
            ClockPhase = SpiClockPhase.LeadingEdge;
            ClockPolarity = SpiClockPolarity.Low;
            ClockMode = SpiClockMode.Burst;
            ChipSelectPolarity = SpiChipSelectPolarity.ActiveLow;
		}

		#region Properties
        public SpiConnection Connection { get; set; }

        public SpiClockPhase ClockPhase { get; set; }

        public SpiClockPolarity ClockPolarity { get; set; }

        public SpiClockMode ClockMode { get; set; }

        public SpiChipSelectPolarity ChipSelectPolarity { get; set; }
		#endregion

        internal uint GetPeripheralSettingsControlWord(SpiAddress spiAddress)
        {
            // The masks 0x10, 0x20, 0x40 and 0x80 do not overlap, so OR combines them; constructor
            // defaults yield SpiRegisterSettings | 0x40.
            return spiAddress.SpiRegisterSettings |
                (uint)Connection |
                (uint)ClockMode |
                (uint)ClockPhase |
                (uint)ClockPolarity;
        }
	}
}
