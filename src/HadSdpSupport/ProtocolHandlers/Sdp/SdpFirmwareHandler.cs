using System;
using HadSdpSupport.IO;
using IOLogger = HadSdpSupport.IO.Logger;

namespace HadSdpSupport.ProtocolHandlers.Sdp
{
	/// <summary>
	/// Represents the procedure through which to perform ARM firmware related operations on an SDP system.
	/// </summary>
	public class SdpFirmwareHandler : ProtocolHandler
	{
		/// <summary>
		/// Initializes a new instance of the SdpFirmwareHandler class.
		/// </summary>
		/// <param name="manager">The manager to associate this handler with.</param>
		internal SdpFirmwareHandler(HadSdpHandlerManager manager) : base(manager) { }
		
		sdpApi1.SdpBase Sdp
		{
			get { return ((HadSdpHandlerManager)Manager).Board.WrappedSdp; }
		}

		/// <summary>
		/// Gets the ARM firmware version.
		/// </summary>
		/// <returns>The ARM firmware version.</returns>
		public Version GetFirmwareVersion()
		{
			int firmMajorVersion;
			int firmMinorVersion;
			int firmPatchVersion;
			int firmBuildVersion;
			string firmLabelVersion;
			string firmBuildDate;

			// The label and build date are read but discarded; the returned Version holds only the
			// four numeric parts.
			Sdp.readFirmwareVersion(out firmMajorVersion, out firmMinorVersion, out firmPatchVersion, out firmBuildVersion, out firmLabelVersion, out firmBuildDate);

			// The Version constructor throws ArgumentOutOfRangeException if the device reports any
			// negative part.
			return new Version(firmMajorVersion, firmMinorVersion, firmPatchVersion, firmBuildVersion);
		}

		/// <summary>
		/// Programs the ARM firmware SDRAM image of an SDP system.
		/// </summary>
		/// <param name="filePath">An absolute or relative path to the ARM firmware file.</param>
		/// <param name="reboot">True to reboot the system; Otherwise, false.</param>
		/// <param name="reconnect">True to reconnect after reboot; Otherwise, false.</param>
		public void ConfigureSdram(string filePath, bool reboot, bool reconnect)
		{
			// The file is checked before any logging or programming, so a null or missing path
			// never reaches the device.
			FileHelper.AssertFileExists(filePath);

			IOLogger.WriteLine("ConfigureSdram.filePath:"+filePath);
			IOLogger.WriteLine("ConfigureSdram.reboot:" + reboot);
			IOLogger.WriteLine("ConfigureSdram.reconnect:" + reconnect);

			Sdp.programSdram(filePath, reboot, reconnect);
		}
	}
}
