/*
 * Defines a value type that holds three SPI settings as shorts, built from either shorts or bools,
 * and an interface for programming an EEPROM, reading a system description and configuring SDRAM.
 */
using System;

using sdpApi1;

namespace HadBoardApi
{
	public struct HadSpiParameters
	{
		public short LongInst;
		public short LsbFirst;
		public short SdoActive;

		public HadSpiParameters(short longInst, short lsbFirst, short sdoActive)
		{
			LongInst = longInst;
			LsbFirst = lsbFirst;
			SdoActive = sdoActive;
		}

		/// <summary>
		/// Convert.ToInt16 maps true to 1 and false to 0, so new HadSpiParameters(true, false,
		/// true) stores 1, 0, 1.
		/// </summary>
		public HadSpiParameters(bool longInst, bool lsbFirst, bool sdoActive)
		{
			LongInst = Convert.ToInt16(longInst);
			LsbFirst = Convert.ToInt16(lsbFirst);
			SdoActive = Convert.ToInt16(sdoActive);
		}
	}
	public interface ISdpInterface
	{
		void ProgramEeprom(string key, SdpConnector connector, byte eepromAddress, string programFilePath);

		SystemDes GetSystemDescription();

		void ConfigureSdram(string filePath, bool reboot, bool reconnect);
	}
}
