using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using HadSdpSupport.Boards;
using HadSdpSupport.ProtocolHandlers;
using HadSdpSupport.ProtocolHandlers.Fpga;
using Microsoft.Win32;
using sdpApi1;

namespace HadSdpSupport
{
	/// <summary>
	/// Represents an HADv6 board comprised of an HAD-motherboard, and optionally a SDP-ICE-board and/or a SDP-XM-board.
	/// Implements both CSA connectivity functionality and board-specific initialization functionality.
	/// Does not implement connect-once-and-use-for-everything functionality - a user of this class would
	/// have to const/mutable cast to SdpBase for that.
	/// </summary>
	internal class HadSdpBoard : IControllerBoard, IDisposable
	{
		#region Constants

		private const string CommonPathKeyName = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Analog Devices\\Common";
		private const string CommonPathValueName = "Path";
		private const string RelativeFirmwareFilePath = "Had\\Controller\\Firmware\\";
		private const string RelativeFirmwareLookupFilePath = "Had\\Controller\\Firmware\\board_firmware_lookup.xml";
		private const int DefaultConnectTimeout = 5000;
		private const int AppRequestSleepTimeout = 10;   // POLL every 10 ms
		private const int AppRequestDisconnectTimeout = 2000;   // Wait 2 seconds before CSA Controller disconnect
		#endregion

		#region Private members

		private readonly object lockObject = new object();

		private readonly Action<HadSdpBoard> initializeAction;
		private volatile HadSdpConnectionState connectionState = HadSdpConnectionState.Disconnected;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="HadSdpBoard"/> class.
		/// </summary>
		/// <param name="controllerType">An SDP controller type.</param>
		/// <param name="name">The name for this board.</param>
		/// <param name="instancePath">An hardware instance path.</param>
		/// <param name="initializeAction">An initialization delegate.</param>
		internal HadSdpBoard(SdpControllerType controllerType, string name, string instancePath, Action<HadSdpBoard> initializeAction)
		{
			ConnectTimeout = DefaultConnectTimeout;
			HoldOnDisconnect = true;

			Name = name;
			InstancePath = instancePath;
			this.initializeAction = initializeAction;
			HandlerManager = new HadSdpHandlerManager(this, controllerType);
		} // end of constructor HadSdpBoard

		#endregion

		#region Internal events

		internal event EventHandler ConnectionStateChanged;

		#endregion

		#region Public properties

		/// <summary>
		/// Gets the name of this board.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Gets the unique identification of this board.
		/// </summary>
		public string InstanceID
		{
			get
			{
				return GetInstanceID(this.InstancePath);
			}
		} // end of property InstanceID

		/// <summary>
		/// Gets the ProtocolHandlerManager instance.
		/// </summary>
		public ProtocolHandlerManager HandlerManager { get; private set; }

		#endregion

		#region Internal properties

		/// <summary>
		/// Gets the hardware instance path.
		/// </summary>
		internal string InstancePath { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this board has already been initialized.
		/// </summary>
		internal bool IsInitialized
		{
			get
			{
				return this.WrappedSdp != null;
			}
		} // end of property IsInitialized

		/// <summary>
		/// Gets a value indicating whether this board is connected.
		/// </summary>
		internal bool IsConnected
		{
			get
			{
				return this.connectionState == HadSdpConnectionState.Connected;
			}
		} // end of property IsConnected

		/// <summary>
		/// Gets the connection state of this board.
		/// </summary>
		internal HadSdpConnectionState ConnectionState
		{
			get
			{
				return this.connectionState;
			}

			private set
			{
				// The event fires only on an actual change. Connect, Disconnect and the polling
				// thread set the state while holding lockObject, so handlers run under that lock.
				if (this.connectionState != value)
				{
					this.connectionState = value;
					this.OnConnectionStateChanged(EventArgs.Empty);
				}
			}
		} // end of property ConnectionState

		/// <summary>
		/// Gets or sets I/O timeout values for connect in miliseconds. The default value is 5000.
		/// </summary>
		internal int ConnectTimeout { get; set; }

		/// <summary>
		/// Gets or sets a value whether the SDP Controller connection is dropped or held when the handler is closed
		/// </summary>
		internal bool HoldOnDisconnect { get; set; }

		/// <summary>
		/// Gets the bound border control.
		/// </summary>
		internal SdpBase WrappedSdp { get; private set; }

		/// <summary>
		/// Gets the bound FPGA core.
		/// </summary>
		internal Fpga WrappedFpga { get; private set; }

		#endregion

		#region Public methods

		/// <summary>
		/// Disposes this instance.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "Dispose(bool) can be overridden by a derived class.")]
		void IDisposable.Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		} // end of IDisposable.Dispose

		/// <summary>
		/// Returns a string that represents this instance.
		/// </summary>
		/// <returns>A string that represents this instance.</returns>
		public override string ToString()
		{
			return string.Format(CultureInfo.CurrentCulture, "{0} ({1})", this.Name, this.InstanceID);
		} // end of ToString

		#endregion

		#region Internal methods

		/// <summary>
		/// Connects to this board.
		/// </summary>
		internal void Connect()
		{
			// Serialised with Disconnect and the hold polling thread. Once WrappedSdp is set,
			// later calls only reconnect. The firmware check, FPGA creation and initialize
			// delegate run once per instance.
			lock (this.lockObject)
			{
				if (this.IsInitialized)
				{
					this.InternalReconnect();
				}
				else
				{
					this.InternalConnect();
				}
			}
		} // end of Connect

		/// <summary>
		/// Dsconnects from this board.
		/// </summary>
		internal void Disconnect()
		{
			lock (this.lockObject)
			{
				if (this.IsInitialized)
				{
					// With HoldOnDisconnect (the default), the link stays open for up to 2000 ms
					// so that a quick reconnect avoids a full connect; otherwise it is dropped
					// now. Before the first Connect this does nothing.
					if (this.HoldOnDisconnect)
					{
						this.InternalHold();
					}
					else
					{
						this.InternalDisconnect();
					}
				}
			}
		} // end of Disconnect

		#endregion

		#region Protected methods

		protected virtual void OnConnectionStateChanged(EventArgs e)
		{
			if (this.ConnectionStateChanged != null)
			{
				this.ConnectionStateChanged(this, e);
			}
		} // end of OnConnectionStateChanged

		/// <summary>
		/// Releases the unmanaged resources used by this instance and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">Specify whether to also dispose the managed resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Cleared first so that disposing drops the connection at once instead of starting
				// a hold thread.
				this.HoldOnDisconnect = false;
				this.Disconnect();
			}
		} // end of Dispose

		#endregion

		#region Private methods

		/// <summary>
		/// Expects at least three '#'-separated tokens and returns the third; a shorter path throws
		/// IndexOutOfRangeException.
		/// </summary>
		private static string GetInstanceID(string instancePath)
		{
			string[] tokens = instancePath.Split('#');
			return tokens[2];
		} // end of GetInstanceID

		/// <summary>
		/// First connect. The firmware check and FPGA creation run before WrappedSdp is set, so if
		/// either throws, IsInitialized stays false and the next Connect repeats the whole
		/// sequence. The initialize delegate runs last, with the state already Connected and
		/// lockObject held.
		/// </summary>
		private void InternalConnect()
		{
			SdpBase sdp;
			Fpga fpga;
			SdpManager.connect(this.InstancePath, out sdp, this.ConnectTimeout);
			this.CheckAndUpdateFirmware(sdp);
			sdp.newFpga(FpgaHelper.AsyncTransactionSize, FpgaHelper.MaxAsyncUsbTransferSize, false, out fpga);
			fpga.autoConfigVadj = true;

			this.WrappedSdp = sdp;
			this.WrappedFpga = fpga;
			this.ConnectionState = HadSdpConnectionState.Connected;

			this.initializeAction(this);
		} // end of InternalConnect

		private void InternalReconnect()
		{
			// Checking whether the board is already connected.
			if (!this.WrappedSdp.connected)
			{
				SdpManager.reconnect(this.WrappedSdp, this.ConnectTimeout);
			}
			// Setting Connected while a hold is pending makes the polling thread exit without
			// disconnecting, so a quick reconnect keeps the live connection.
			this.ConnectionState = HadSdpConnectionState.Connected;
		} // end of InternalReconnect

		private void InternalDisconnect()
		{
			if (this.WrappedSdp.connected)
			{
				this.WrappedSdp.disconnect();
			}
			this.ConnectionState = HadSdpConnectionState.Disconnected;
		} // end of InternalDisconnect

		/// <summary>
		/// Only a connected board in the Connected state enters Hold, so a second Disconnect during
		/// a hold starts no further polling thread.
		/// </summary>
		private void InternalHold()
		{
			if (this.WrappedSdp.connected &&
				(this.ConnectionState == HadSdpConnectionState.Connected))
			{

				this.ConnectionState = HadSdpConnectionState.Hold;

				Thread thread = new Thread(this.CheckAppRequestCallback);
				thread.Start();
			}
		} // end of InternalHold

		/// <summary>
		/// Runs on the thread started by InternalHold. Every 10 ms it takes lockObject and, while
		/// the state is still Hold, asks the board for app requests. A positive count, or 2000 ms
		/// of accumulated sleep, ends the hold with a real disconnect. If Connect or Disconnect
		/// changed the state in the meantime, the loop exits without touching the board.
		/// </summary>
		private void CheckAppRequestCallback()
		{
			int totalSleepTimeout = 0;
			while (true)
			{
				lock (this.lockObject)
				{
					if (this.ConnectionState == HadSdpConnectionState.Hold)
					{
						int result = this.WrappedSdp.getAppRequests();

						// Sleep time is added after this check, so the timeout fires on the poll
						// after the 200th sleep (200 × 10 ms = 2000 ms).
						if ((result > 0) || (totalSleepTimeout >= AppRequestDisconnectTimeout))
						{
							this.InternalDisconnect();
							break;
						}
					}
					else
					{
						break;
					}
				}
				// Marking sleep after the appRequestDisconnect window is checked to avoid continued sleep.
				Thread.Sleep(AppRequestSleepTimeout);
				totalSleepTimeout += AppRequestSleepTimeout;
			}
		} // end of CheckAppRequestCallback

		/// <summary>
		/// Runs only for SdpH1, ADS7V1 and HaDv6. A missing registry value, lookup file, Version
		/// element or firmware file skips the update without error.
		/// </summary>
		private void CheckAndUpdateFirmware(SdpBase sdp)
		{
			string advInstall = null;
			string hadFirmwareLookup = null;
			string responseString = null;
			XDocument xDoc = null;

			//Supports SDP-H1, ADS7V1, SDP-HADv6 candidates
			if ((sdp.ControllerType == SdpControllerType.SdpH1) ||
				(sdp.ControllerType == SdpControllerType.ADS7V1) ||
				(sdp.ControllerType == SdpControllerType.HaDv6))
			{
				try
				{
					// Registry.GetValue returns null when the key or value is absent. IO and
					// security errors are swallowed too, so all these cases skip the update.
					advInstall = (string)Registry.GetValue(CommonPathKeyName, CommonPathValueName, null);
				}
				catch (IOException)
				{
				}
				catch (System.Security.SecurityException)
				{
				}

				// Was the install path available?
				if (advInstall != null)
				{
					// Build the entire file path to the firmware lookup file
					hadFirmwareLookup = Path.Combine(advInstall, RelativeFirmwareLookupFilePath);
					// Check if firmware lookup file exists
					if (File.Exists(hadFirmwareLookup))
					{
						// Metadata eXtensible Document
						xDoc = XDocument.Load(hadFirmwareLookup);
					}
					else
					{
						return;
					}

					// Get bootversion from XML file of the corresponding board
					IEnumerable<XElement> responses = xDoc.Descendants("Board")
						.Where(implBoard => implBoard.Element("Name").Value == this.Name)
						.Descendants("FirmwareFiles")
						.Descendants("File")
						.Descendants("Version");

					if (responses.Count() != 0)
					{
						XElement result = responses.ElementAt(0);

						// The XElement cast parses the text as an integer and throws
						// FormatException if it is not one. Example: board revision 3 and lookup
						// version 5 reflash the board; revision 5 or higher leaves it as is.
						if (sdp.FirmwareVersion.iBlackFinCodeRev < (int)result)
						{
						// Get name of the corresponding board firmware
						IEnumerable<XElement> responsesFile = xDoc.Descendants("Board")
							.Where(implBoard => implBoard.Element("Name").Value == this.Name)
							.Descendants("FirmwareFiles")
							.Descendants("File")
							.Descendants("Name");
						// The file is taken by position: the first Name under the same board's
						// File elements, which are paired with the first Version above.
						XElement resultFile = responsesFile.ElementAt(0);
						if (resultFile != null)
						{
							responseString = Path.Combine(advInstall, RelativeFirmwareFilePath);
							responseString = Path.Combine(responseString, resultFile.Value);
							if (File.Exists(responseString))
							{
								sdp.programSdram(responseString, true, true);
							}
						}
					}
					}
				}
			}
		} // end of CheckAndUpdateFirmware
		#endregion
	} // end of class HadSdpBoard
} // end of namespace HadSdpSupport
