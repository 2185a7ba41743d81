// Stand-in for sdpApi1, the hardware API of the SDP controller boards: a device that cannot be had here.
// It plays one attached board of each SdpControllerType, each with one FMC daughter board and one FPGA,
// and holds only the members that HadSdpSupport and HadBoardApi call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace sdpApi1
{
	public enum SdpControllerType
	{
		HaDv6,
		HaDv6FmcBridge,
		SdpH1,
		ADS7V1
	}

	public enum FPGAProgMode
	{
		FPGA_PROGMODE_JTAG,
		FPGA_PROGMODE_MPSSI
	}

	public enum FPGAFileType
	{
		FPGA_FILETYPE_POF,
		FPGA_FILETYPE_MCS
	}

	public enum SdpConnector
	{
		ConnectorA,
		ConnectorB
	}

	/// <summary>
	/// The error the SDP API reports.
	/// </summary>
	public class SdpApiErrEx : Exception
	{
		public SdpApiErrEx(string message, int number) : base(message)
		{
			this.number = number;
		}

		public int number;
	}

	/// <summary>
	/// The error the SDP USB driver reports.
	/// </summary>
	public class SdpDriverInterfaceException : Exception
	{
		public SdpDriverInterfaceException(string message, int number) : base(message)
		{
			this.number = number;
		}

		public int number;
	}

	/// <summary>
	/// Finds and connects the attached SDP boards.
	/// </summary>
	public static class SdpManager
	{
		// One board of each controller type, by its Windows USB device path.
		static readonly Dictionary<string, SdpBase> boards = Enum.GetValues(typeof(SdpControllerType))
			.Cast<SdpControllerType>()
			.ToDictionary(
				type => string.Format(@"\\?\usb#vid_0456&pid_b630#{0:D8}#{{a5dcbf10-6530-11d2-901f-00c04fb951ed}}", (int)type + 1),
				type => new SdpBase(type));

		public static string[] findAllSDPs(SdpControllerType controllerType)
		{
			return boards.Where(board => board.Value.ControllerType == controllerType).Select(board => board.Key).ToArray();
		}

		public static void connect(string instancePath, out SdpBase sdp, int timeout)
		{
			if (!boards.TryGetValue(instancePath, out sdp))
				throw new SdpApiErrEx("No SDP board at " + instancePath, -1);
			sdp.connected = true;
		}

		public static void reconnect(SdpBase sdp, int timeout)
		{
			sdp.connected = true;
		}
	}

	public class FirmwareVer
	{
		public int iBlackFinCodeRev;
	}

	public class DaughterBoard
	{
		public object EepromContents;
		public string UniqueId;
	}

	public class SystemDes
	{
		public List<DaughterBoard> DaughterBoards = new List<DaughterBoard>();
	}

	/// <summary>
	/// An SDP controller board.
	/// </summary>
	public class SdpBase
	{
		readonly Fpga fpga = new Fpga();
		readonly Dictionary<SdpConnector, byte[]> eeproms = new Dictionary<SdpConnector, byte[]>();

		internal SdpBase(SdpControllerType controllerType)
		{
			ControllerType = controllerType;
			FirmwareVersion = new FirmwareVer { iBlackFinCodeRev = 100 + (int)controllerType };
			SystemDescription = new SystemDes();
			SystemDescription.DaughterBoards.Add(new DaughterBoard
			{
				EepromContents = new Descriptor.FmcEepromDesc(),
				UniqueId = "FMC-" + controllerType
			});
		}

		public SdpControllerType ControllerType { get; private set; }

		public bool connected { get; internal set; }

		public FirmwareVer FirmwareVersion { get; private set; }

		public SystemDes SystemDescription { get; private set; }

		public void disconnect()
		{
			connected = false;
		}

		/// <summary>
		/// Gets the number of other applications waiting for this board: none here.
		/// </summary>
		public int getAppRequests()
		{
			return 0;
		}

		public void readFirmwareVersion(out int major, out int minor, out int patch, out int build, out string label, out string buildDate)
		{
			major = 2;
			minor = 4;
			patch = 0;
			build = FirmwareVersion.iBlackFinCodeRev;
			label = "release";
			buildDate = "Jan  1 2020";
		}

		/// <summary>
		/// Loads the firmware image into SDRAM; a reboot drops the connection unless it reconnects.
		/// </summary>
		public void programSdram(string filePath, bool reboot, bool reconnect)
		{
			ReadFile(filePath);
			if (reboot)
				connected = reconnect;
		}

		public void newFpga(int asyncTransactionSize, int asyncUsbTransferSize, bool continuousSampling, out Fpga fpga)
		{
			fpga = this.fpga;
		}

		public void newDaughterManufacture(string key, out DaughterManufacture daughterManufacture)
		{
			daughterManufacture = new DaughterManufacture(eeproms);
		}

		public void getSystemDescription(out SystemDes systemDescription)
		{
			systemDescription = SystemDescription;
		}

		internal static byte[] ReadFile(string filePath)
		{
			if (!File.Exists(filePath))
				throw new SdpApiErrEx("File not found: " + filePath, -2);
			return File.ReadAllBytes(filePath);
		}
	}

	/// <summary>
	/// Programs the EEPROM of a daughter board.
	/// </summary>
	public class DaughterManufacture
	{
		readonly Dictionary<SdpConnector, byte[]> eeproms;

		internal DaughterManufacture(Dictionary<SdpConnector, byte[]> eeproms)
		{
			this.eeproms = eeproms;
		}

		public void writeEepromFromFile(SdpConnector connector, byte address, string filePath)
		{
			byte[] data = SdpBase.ReadFile(filePath);
			byte[] eeprom;
			if (!eeproms.TryGetValue(connector, out eeprom))
				eeproms[connector] = eeprom = new byte[256];
			Array.Copy(data, 0, eeprom, address, Math.Min(data.Length, eeprom.Length - address));
		}
	}

	/// <summary>
	/// The FPGA of an SDP board: its register map (control interface) and its data interface.
	/// </summary>
	public class Fpga
	{
		readonly Dictionary<uint, uint> registers = new Dictionary<uint, uint>();
		readonly Dictionary<int, ushort[]> memories = new Dictionary<int, ushort[]>();
		bool configured;

		public bool autoConfigVadj;
		public int addressMode;
		public int asyncTransactionSize;
		public int asyncUsbTransferSize;
		public bool continuousSampling;
		public int ebiuAMBCTL0;
		public int flowControlMode;

		public void programFpga(string filePath, FPGAFileType fileType, FPGAProgMode progMode)
		{
			SdpBase.ReadFile(filePath);
			configured = true;
		}

		public void fpgaConfigStatus(int pin, out bool isConfigured)
		{
			isConfigured = configured;
		}

		/// <summary>
		/// Each word carries a register address in bits 30..16 and its data in bits 15..0; bit 31 set reads the
		/// register, clear writes it. The values read come back in order.
		/// </summary>
		public void fpgaControl(uint[] writeData, int readLength, out uint[] readData)
		{
			var values = new List<uint>();
			foreach (uint word in writeData)
			{
				uint address = (word >> 16) & 0x7FFF;
				if ((word & 0x80000000) == 0)
				{
					registers[address] = word & 0xFFFF;
				}
				else
				{
					uint value;
					registers.TryGetValue(address, out value);
					values.Add(value);
				}
			}
			readData = new uint[readLength];
			values.CopyTo(0, readData, 0, Math.Min(values.Count, readLength));
		}

		public void fpgaWrite(ushort[] data, int address)
		{
			memories[address] = (ushort[])data.Clone();
		}

		public void fpgaRead(int length, out ushort[] data, int address)
		{
			ushort[] memory;
			data = new ushort[length];
			if (memories.TryGetValue(address, out memory))
				Array.Copy(memory, data, Math.Min(memory.Length, length));
		}
	}
}

namespace sdpApi1.Descriptor
{
	/// <summary>
	/// The EEPROM contents of an FMC daughter board.
	/// </summary>
	public class FmcEepromDesc
	{
	}
}
