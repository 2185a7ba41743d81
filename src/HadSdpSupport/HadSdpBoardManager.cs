using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using HadSdpSupport.Boards;
using HadSdpSupport.ProtocolHandlers;
using HadSdpSupport.ProtocolHandlers.Fpga;
using Microsoft.Win32;
using sdpApi1;

namespace HadSdpSupport
{
	/// <summary>
	/// Manages all HADv6 board objects found on the PC. Implements IControllerBoardManager.
	/// </summary>
	internal class HadSdpBoardManager : IControllerBoardManager
	{
		#region Constants

		private const string DefaultHadv6Name = "HADv6";
		private const string DefaultHadv6FmcName = "HADv6-FMC";
		private const string DefaultSdpH1Name = "SDP-H1";
		private const string DefaultADS7Name = "ADS7V1";
		private const string WinUsbDllName = "winusb.dll";
		private const string CommonPathKeyName = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Analog Devices\\Common";
		private const string CommonPathValueName = "Path";
		private const string RelativeControllerLookupFilePath = "Had\\Controller\\controller_type_list.xml";

		#endregion

		#region Private members

		private readonly bool internalVersion = false;

		private readonly List<IControllerBoard> attachedBoards;

		private readonly List<SdpControllerType> controllerTypeList;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="HadSdpBoardManager"/> class.
		/// </summary>
		public HadSdpBoardManager()
		{
			this.attachedBoards = new List<IControllerBoard>();

			this.controllerTypeList = new List<SdpControllerType>();
			XDocument xDoc = SetupControllerTypeListFile();
			if (xDoc != null)
			{
				PopulateControllerTypeList(xDoc, controllerTypeList);
			}

			// Construction already scans and, for listed controller types, connects to each board.
			this.Refresh();
		} // end of constructor HadSdpBoardManager

		#endregion

		#region Public properties

		/// <summary>
		/// Gets all controller objects plugged into a USB port and managed by the manager object.
		/// </summary>
		/// <value>An enumerable collection of the controller objects.</value>
		public IEnumerable<IControllerBoard> AttachedBoards
		{
			get
			{
				return this.attachedBoards;
			}
		} // end of property AttachedBoards

		#endregion

		#region Public methods

		/// <summary>
		/// Scans for all controller objects plugged into the USB port. The scan result will be
		/// automatically arranged for asking through the AttachedBoards property.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complexity is acceptable.")]
		public void Refresh()
		{
			// Dispose on all attached controller objects
			foreach (IDisposable attachedBoard in this.attachedBoards)
			{
				attachedBoard.Dispose();
			}
			this.attachedBoards.Clear();

			// 'winusb.dll' is needed to communicate with the boards
			if (CheckForWinUsbDll())
			{
				// This order fixes the order of AttachedBoards: HADv6, HADv6-FMC, SDP-H1, then
				// ADS7V1.
				this.AddBoards(SdpControllerType.HaDv6, DefaultHadv6Name);
				this.AddBoards(SdpControllerType.HaDv6FmcBridge, DefaultHadv6FmcName);
				this.AddBoards(SdpControllerType.SdpH1, DefaultSdpH1Name);
				this.AddBoards(SdpControllerType.ADS7V1, DefaultADS7Name);
			}
		} // end of Refresh

		#endregion

		#region Private methods

		private static string[] FindInstancePaths(SdpControllerType controllerType)
		{
			string[] paths = SdpManager.findAllSDPs(controllerType);
			return paths;
		} // end of FindInstancePaths

		/// <summary>
		/// After plugging the HADv6 board to a host PC it checks for 'winusb.dll' in appropriate folder.
		/// 'winusb.dll' is a prerequisite for communication to SDP-ICE.
		/// Hence, this method checks for the existence of the file.
		/// </summary>
		/// <returns>returns true if 'winusb.dll' is present.</returns>
		private static bool CheckForWinUsbDll()
		{
			string dllPath = Path.Combine(Environment.SystemDirectory, WinUsbDllName);
			return File.Exists(dllPath);
		} // end of CheckForWinUsbDll

		/// <summary>
		/// Selects the initialization behaviour appropriate for the specific FPGA or CPLD being connected to
		/// </summary>
		/// <param name="controllerType">The SDP controller type.</param>
		/// <returns>Delegate to a function that performs the additional initialization routines required</returns>
		private static Action<HadSdpBoard> GetInitializeAction(SdpControllerType controllerType)
		{
			Action<HadSdpBoard> result;
			if (controllerType == SdpControllerType.HaDv6)
			{
				result = HadSdpInitialization.AutoConfigureHadv6Fpga;
			}
			else if (controllerType == SdpControllerType.SdpH1)
			{
				result = HadSdpInitialization.AutoConfigureSdpH1Fpga;
			}
			else if (controllerType == SdpControllerType.ADS7V1)
			{
				result = HadSdpInitialization.AutoConfigureADS7V1Fpga;
			}
			else
			{
				// HaDv6FmcBridge and any other type get an initializer that does nothing.
				result = (board) => { };
			}

			return result;
		} // end of GetInitializeAction

		/// <summary>
		/// Returns null when the registry value or the lookup file is missing. The controller list
		/// then stays empty and no board is probed.
		/// </summary>
		private static XDocument SetupControllerTypeListFile()
		{
			string advInstall = null;
			string controllerLookupFile = null;
			XDocument xDoc = null;

			try
			{
				advInstall = (string)Registry.GetValue(CommonPathKeyName, CommonPathValueName, null);
			}
			catch (IOException)
			{
			}
			catch (System.Security.SecurityException)
			{
			}

			if (advInstall != null)
			{
				controllerLookupFile = Path.Combine(advInstall, RelativeControllerLookupFilePath);

				if (File.Exists(controllerLookupFile))
				{
					xDoc = XDocument.Load(controllerLookupFile);
				}
			}
			return xDoc;
		} // end of SetupControllerTypeListFile

		private static void PopulateControllerTypeList(XDocument xmldoc, List<SdpControllerType> controllerList)
		{
			IEnumerable<XElement> xBoards = xmldoc.Descendants("Board").Descendants("Name");
			if (xBoards.Count() != 0)
			{
				for (int i = 0; i < xBoards.Count(); i++)
				{
					string xBoard = xBoards.ElementAt(i).Value;
					// Enum.IsDefined is case-sensitive, so only names that exactly match an
					// SdpControllerType member are taken, even though Parse ignores case. Unknown
					// names are skipped, and duplicates are added again.
					if (Enum.IsDefined(typeof(SdpControllerType), xBoard))
					{
						SdpControllerType controllerType = (SdpControllerType)Enum.Parse(typeof(SdpControllerType), xBoard, true);
						controllerList.Add(controllerType);
					}
				}
			}
		} // end of PopulateControllerTypeList

		private void AddBoards(SdpControllerType controllerType, string name)
		{
			string[] instancePaths = FindInstancePaths(controllerType);
			Action<HadSdpBoard> initialize = GetInitializeAction(controllerType);

			foreach (string instancePath in instancePaths)
			{
				this.AddNewBoard(controllerType, name, instancePath, initialize);
			}
		} // end of AddBoards

		/// <summary>
		/// Creates a board and adds it to the attached boards when it is valid.
		/// </summary>
		/// <param name="controllerType">
		/// The SDP type. (HaDv6 or HaDv6FmcBridge, SdpH1, ADS7V1)
		/// Enumeration is given by the findAllSDPs method of the prioprietary SDP API.
		/// </param>
		/// <param name="name">The name for the board.</param>
		/// <param name="instancePath">The hardware instance path.</param>
		/// <param name="initializeAction">The initialization delegate.</param>
		private void AddNewBoard(SdpControllerType controllerType, string name, string instancePath, Action<HadSdpBoard> initializeAction)
		{
			// Boards whose type appears in the controller list are probed. Connect runs the full
			// first connect, including any firmware update and the initialize delegate, and the
			// board is dropped if it reports no daughterboards. Other types are added without
			// probing. A Connect failure propagates out of Refresh and the constructor.
			bool valid = true;
			HadSdpBoard newBoard = new HadSdpBoard(controllerType, name, instancePath, initializeAction);

			// Internal versions do not need this check as the controller list may not exist
			// ...or could be missing SDP-H1
			if (!this.internalVersion && controllerTypeList.Contains(controllerType))
			{
				newBoard.Connect();
				// HadDaughterboard consideration
				if (newBoard.WrappedSdp.SystemDescription.DaughterBoards.Count == 0)
				{
					// No HadDaughterboard plugged in.
					valid = false;
				}
				// HoldOnDisconnect is still true, so this only enters Hold. The connection closes
				// within about 2000 ms unless it is reconnected first.
				newBoard.Disconnect();
			}

			if (valid)
			{
				this.attachedBoards.Add(newBoard);
			}
		} // end of AddNewBoard
		#endregion
	} // end of class HadSdpBoardManager
} // end of namespace HadSdpSupport
