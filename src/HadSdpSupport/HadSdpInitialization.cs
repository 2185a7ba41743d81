/*
 * Finds a default FPGA programming file and loads it onto a newly attached board whose FPGA
 * reports it is not configured yet. Each AutoConfigure method gets the board's
 * FpgaConfigurationHandler, builds a file path from an install directory read from the registry,
 * and calls Configure only if that file exists. For SDP-H1 and ADS7-V1, the unique id of the
 * daughter board with an FMC EEPROM descriptor selects the file through a board_fpga_lookup.xml
 * table; the Hadv6 file path is fixed. Resolved paths are cached in static fields.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using System.Xml.Linq;
using HadSdpSupport.ProtocolHandlers.Fpga;

namespace HadSdpSupport
{
	static class HadSdpInitialization
	{
		/// <summary>
		/// The registry value here gives the base directory that every relative path below is
		/// joined to; if it is absent, no path resolves and no configuration happens.
		/// </summary>
		const string CommonPathKeyName = @"HKEY_LOCAL_MACHINE\SOFTWARE\Analog Devices\Common";
		const string CommonPathValueName = "Path";

		const string RelativeHadv6FilePath = @"Had\Controller\Hadv6\Fpga\hadv6_default.mcs";
		const string DefaultRelativeAds7V1FilePath = @"Had\Controller\Ads7V1\Fpga\ads7v1_default.mcs";
		const string RelativeSdpH1FilePath = @"Had\Controller\SdpH1\Fpga\";
		const string RelativeAds7V1FilePath = @"Had\Controller\Ads7V1\Fpga\";
		const string RelativeSDPH1LookupFilePath = @"Had\Controller\SdpH1\Fpga\board_fpga_lookup.xml";
		const string RelativeADS7V1LookupFilePath = @"Had\Controller\Ads7V1\Fpga\board_fpga_lookup.xml";

		/// <summary>
		/// A null value means the path is not resolved yet. The board id fields record which id
		/// each SDP-H1 and ADS7-V1 cached path was resolved for.
		/// </summary>
		static string hadv6FpgaFilePath = null;
		static string sdpH1FpgaFilePath = null;
		static string ads7V1FpgaFilePath = null;
		static string sdpH1BoardId = null;
		static string ads7V1BoardId = null;

		// The voltage configured in the system.
		static double voltageLevel = 1.80;
		internal static double VoltageLevel
		{
			set
			{
				voltageLevel = value;
			}

			get
			{
				return voltageLevel;
			}
		}

		// Assumption-There is only 1 board connected to the host
		internal static void AutoConfigureHadv6Fpga(HadSdpBoard board)
		{
			FpgaConfigurationHandler fpgaConfigHandler;

			// The `as` cast gives null for a handler of another type, and the null check below
			// then skips configuration.
			fpgaConfigHandler = board.HandlerManager.LoadHandler(typeof(FpgaConfigurationHandler)) as FpgaConfigurationHandler;

			if (fpgaConfigHandler != null && (fpgaConfigHandler.IsConfigured == false))
			{
				string filePath = GetDefaultHadv6FpgaFilePath();

				// File.Exists returns false for a null path, so an unresolved registry value skips
				// configuration instead of throwing.
				if (File.Exists(filePath))
					fpgaConfigHandler.Configure(filePath);
			}
		}

		// Assumption-There is only 1 board connected to the host
		internal static void AutoConfigureSdpH1Fpga(HadSdpBoard board)
		{
			FpgaConfigurationHandler fpgaConfigHandler = board.HandlerManager.LoadHandler(typeof(FpgaConfigurationHandler)) as FpgaConfigurationHandler;

			// With no daughter boards, SDP-H1 does nothing, while ADS7-V1 falls back to its
			// default file.
			if (board.WrappedSdp.SystemDescription.DaughterBoards.Count > 0)
			{
				// First() throws InvalidOperationException if daughter boards exist but none holds
				// an FmcEepromDesc.
				string boardUID = (from db in board.WrappedSdp.SystemDescription.DaughterBoards
								   where (db != null)
								   select db into dbs
								   where dbs.EepromContents is sdpApi1.Descriptor.FmcEepromDesc
								   select dbs).First().UniqueId;

				if (fpgaConfigHandler != null && (fpgaConfigHandler.IsConfigured == false))
				{
					string filePath = GetDefaultSdpH1FpgaFilePath(boardUID);

					if (File.Exists(filePath))
						fpgaConfigHandler.Configure(filePath);
				}
			}
		}

		internal static void AutoConfigureADS7V1Fpga(HadSdpBoard board)
		{
			FpgaConfigurationHandler fpgaConfigHandler = board.HandlerManager.LoadHandler(typeof(FpgaConfigurationHandler)) as FpgaConfigurationHandler;

			// An empty id tells GetDefaultADS7V1FpgaFilePath to use the fixed default file without
			// a lookup.
			string boardUID = string.Empty;

			if (board.WrappedSdp.SystemDescription.DaughterBoards.Count > 0)
			{
				boardUID = (from db in board.WrappedSdp.SystemDescription.DaughterBoards
								   where (db != null)
								   select db into dbs
								   where dbs.EepromContents is sdpApi1.Descriptor.FmcEepromDesc
								   select dbs).First().UniqueId;
			}

			if (fpgaConfigHandler != null && (fpgaConfigHandler.IsConfigured == false))
			{
				string filePath = GetDefaultADS7V1FpgaFilePath(boardUID);

				if (File.Exists(filePath))
					fpgaConfigHandler.Configure(filePath);
			}
		}

		// Note that the returned file path is absolute.
		static string GetDefaultHadv6FpgaFilePath()
		{
			string absolutePath = null;

			// After one successful read the cached path is reused; a missing registry value leaves
			// it null, so the next call reads the registry again.
			if (hadv6FpgaFilePath == null)
			{
				try
				{
					// Registry.GetValue returns null when the key or the value is absent.
					absolutePath = (string)Registry.GetValue(CommonPathKeyName, CommonPathValueName, null);
				}
				catch (IOException) { } // Mostly for unit tests
				catch (System.Security.SecurityException) { }

				if (absolutePath != null)
					hadv6FpgaFilePath = Path.Combine(absolutePath, RelativeHadv6FilePath);
			}

			return hadv6FpgaFilePath;
		}

		// Note that the returned file path is absolute.
		static string GetDefaultSdpH1FpgaFilePath(string boardID)
		{
			string absolutePath = null;

			string lookupFilePath = null;

			string fpgaFileName = null;

			// The path is resolved again when the board id differs from the cached one or nothing
			// is cached yet.
			if (boardID.Equals(sdpH1BoardId) == false || sdpH1FpgaFilePath == null)
			{
				// Clearing the cache first means a failed lookup returns null rather than the
				// previous board's path.
				sdpH1FpgaFilePath = null;

				try
				{
					absolutePath = (string)Registry.GetValue(CommonPathKeyName, CommonPathValueName, null);
				}
				catch (IOException) { } // Mostly for unit tests
				catch (System.Security.SecurityException) { }

				if (absolutePath != null)
				{
					XDocument xmlDoc;

					try
					{
						lookupFilePath = Path.Combine(absolutePath, RelativeSDPH1LookupFilePath);

						// Only a missing directory or file is caught; exceptions from malformed
						// XML reach the caller.
						xmlDoc = XDocument.Load(lookupFilePath);
					}
					catch (DirectoryNotFoundException)
					{
						return sdpH1FpgaFilePath;
					}
					catch (FileNotFoundException)
					{
						return sdpH1FpgaFilePath;
					}

					// An id with no entry leaves the cached path null and sdpH1BoardId unchanged,
					// so the next call looks it up again.
					if ((fpgaFileName = LookupDefaultFpgaFile(xmlDoc, boardID)) != null)
					{
						// For example, a name of "x.mcs" becomes Had\Controller\SdpH1\Fpga\x.mcs
						// under the base directory.
						fpgaFileName = RelativeSdpH1FilePath + fpgaFileName;

						sdpH1FpgaFilePath = Path.Combine(absolutePath, fpgaFileName);

						sdpH1BoardId = boardID;

						return sdpH1FpgaFilePath;
					}
				}
			}

			return sdpH1FpgaFilePath;
		}

		// Note that the returned file path is absolute.
		static string GetDefaultADS7V1FpgaFilePath(string boardID)
		{
			string absolutePath = null;

			string lookupFilePath = null;

			string fpgaFileName = null;

			if (boardID.Equals(ads7V1BoardId) == false || ads7V1FpgaFilePath == null)
			{
				ads7V1FpgaFilePath = null;

				try
				{
					absolutePath = (string)Registry.GetValue(CommonPathKeyName, CommonPathValueName, null);
				}
				catch (IOException) { } // Mostly for unit tests
				catch (System.Security.SecurityException) { }

				if (absolutePath != null)
				{
					// The default path is cached under the empty id, so later calls with no
					// daughter board skip the registry read.
					if (boardID == string.Empty)
					{
						// No need to look up
						ads7V1FpgaFilePath = Path.Combine(absolutePath, DefaultRelativeAds7V1FilePath);

						ads7V1BoardId = boardID;
					}
					else
					{
						XDocument xmlDoc;

						try
						{
							lookupFilePath = Path.Combine(absolutePath, RelativeADS7V1LookupFilePath);

							xmlDoc = XDocument.Load(lookupFilePath);
						}
						catch (DirectoryNotFoundException)
						{
							return ads7V1FpgaFilePath;
						}
						catch (FileNotFoundException)
						{
							return ads7V1FpgaFilePath;
						}

						if ((fpgaFileName = LookupDefaultFpgaFile(xmlDoc, boardID)) != null)
						{
							fpgaFileName = RelativeAds7V1FilePath + fpgaFileName;

							ads7V1FpgaFilePath = Path.Combine(absolutePath, fpgaFileName);

							ads7V1BoardId = boardID;

							return ads7V1FpgaFilePath;
						}
						
					}

					
				}
			}

			return ads7V1FpgaFilePath;
		}

		static string LookupDefaultFpgaFile(XDocument xmlDoc, string boardID)
		{
			// Each Board element needs an Id child, because Value on a missing element throws. The
			// matching boards yield their FpgaFiles/File/Name elements.
			var boardIDElements = from i in xmlDoc.Descendants("Board")
						where i.Element("Id").Value == boardID
						select i.Descendants("FpgaFiles").Descendants("File").Descendants("Name");

			if (boardIDElements.Count() != 0)
			{
				// Only the first Name of the first matching Board is used; a matching Board with
				// no Name makes First() throw.
				XElement boardIDElement = boardIDElements.ElementAt(0).First();
				return boardIDElement.Value;
			}

			return null;
		}
	}
}
