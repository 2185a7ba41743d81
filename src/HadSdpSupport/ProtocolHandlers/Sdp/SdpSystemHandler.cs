using System;
using HadSdpSupport.IO;

namespace HadSdpSupport.ProtocolHandlers.Sdp
{
	/// <summary>
	/// Represents the procedure through which to perform hardware system related operations on an SDP system.
	/// </summary>
	public class SdpSystemHandler : ProtocolHandler
	{
		/// <summary>
		/// Initializes a new instance of the SdpSystemHandler class.
		/// </summary>
		/// <param name="manager">The manager to associate this handler with.</param>
		internal SdpSystemHandler(HadSdpHandlerManager manager) : base(manager) { }

		sdpApi1.SdpBase Sdp
		{
			get { return ((HadSdpHandlerManager)Manager).Board.WrappedSdp; }
		}

		/// <summary>
		/// Programs the SDP hardware in a board-independent file-independent certify-independent way.
		/// </summary>
		/// <param name="key">
		/// The unique key identifying the connector and hardware.
		/// This can be any value.</param> 
		/// <param name="connector">The connector to program.</param>
		/// <param name="eepromAddress">The address in the EEPROM device to start programming.</param>
		/// <param name="programFilePath">An absolute or relative path to the appropriate connector EEPROM program file.</param>
		public void ProgramEeprom(string key, sdpApi1.SdpConnector connector, byte eepromAddress, string programFilePath)
		{
			// Only null is rejected here; any other key value is passed through to the device
			// unchanged.
			if (key == null)
				throw new ArgumentNullException("key", "Key cannot be null.");

			// Check programFilePath. Throw this first since this takes less time to error out.
			FileHelper.AssertFileExists(programFilePath);

			sdpApi1.DaughterManufacture daughterManufacture;
			// A new manufacture object is created for every call, using the given key.
			Sdp.newDaughterManufacture(key, out daughterManufacture);
            daughterManufacture.writeEepromFromFile(connector, eepromAddress, programFilePath);
		}

		/// <summary>
		/// Gets the latest system description.
		/// </summary>
		/// <returns>The latest system description.</returns>
		public sdpApi1.SystemDes GetSystemDescription()
		{
			sdpApi1.SystemDes result;

			// Each call fetches a fresh description from the device rather than reusing an earlier
			// one.
			Sdp.getSystemDescription(out result);

			return result;
		}
	}
}
