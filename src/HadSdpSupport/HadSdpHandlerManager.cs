/*
 * Builds the protocol handlers for one board and ties the board's connection to whether any
 * handler is open. The base manager calls DoLoadHandler the first time a handler type is
 * requested, then calls DoNotifyOpenHandler and DoNotifyCloseHandler as open counts change. The
 * first open across all handlers connects the board, and the last close disconnects it, which in
 * HadSdpBoard may mean a hold rather than a drop.
 */
using System;
using System.Linq;
using HadSdpSupport.ProtocolHandlers;
using HadSdpSupport.ProtocolHandlers.Fifo;
using HadSdpSupport.ProtocolHandlers.Fpga;
using HadSdpSupport.ProtocolHandlers.Spi;
using HadSdpSupport.ProtocolHandlers.Sdp;
using sdpApi1;

namespace HadSdpSupport
{
	/// <summary>
	/// Creates instances of the supported protocol handlers, preventing vailation of singleton pattern.
	/// </summary>
	internal class HadSdpHandlerManager : ProtocolHandlerManager
	{
		#region Private members
		/// <summary>
		/// Fixed at construction; only the choice of FPGA configuration handler depends on it.
		/// </summary>
		private SdpControllerType controllerType;
		#endregion

		#region Constructors
		public HadSdpHandlerManager(HadSdpBoard board, SdpControllerType controllerType)
		{
			this.Board = board;
			this.controllerType = controllerType;
		} // end of constructor HadSdpHandlerManager
		#endregion

		#region Internal properties

		internal HadSdpBoard Board { get; private set; }

		#endregion

		#region Protected methods
		// Compares the SdpControllerType with the handlerType to return a ProtocolHandler.
		protected override ProtocolHandler DoLoadHandler(Type handlerType)
		{
			ProtocolHandler handler = null;
			// Types are matched exactly with Equals, so any type not listed here yields null, and
			// the base manager then registers nothing.
			if (handlerType.Equals(typeof(FpgaConfigurationHandler)))
			{
				// FPGA handler
				switch(controllerType)
				{
					case SdpControllerType.SdpH1:
						handler = new SdpH1FpgaConfigurationHandler(this);
						break;
					case SdpControllerType.ADS7V1:
						handler = new ADS7V1FpgaConfigurationHandler(this);
						break;
					// HaDv6, HaDv6FmcBridge and any other controller type end up here.
					default:
						// This is the default for the base HADv6 board
						handler = new Hadv6FpgaConfigurationHandler(this);
						break;
				}
			}
			else if (handlerType.Equals(typeof(FpgaControlHandler)))
			{
				handler = new Hadv6FpgaControlHandler(this);
			}
			else if (handlerType.Equals(typeof(FpgaDataReadHandler)))
			{
				handler = new Hadv6FpgaDataReadHandler(this);
			}
			else if (handlerType.Equals(typeof(FpgaDataWriteHandler)))
			{
				handler = new Hadv6FpgaDataWriteHandler(this);
			}
			else if (handlerType.Equals(typeof(SpiMaster)))
			{
				handler = new SpiMaster(this);
			}
			else if (handlerType.Equals(typeof(FifoDataReadHandler)))
			{
				handler = new FifoDataReadHandler(this);
			}
			else if (handlerType.Equals(typeof(SdpFirmwareHandler)))
			{
				handler = new SdpFirmwareHandler(this);
			}
			else if (handlerType.Equals(typeof(SdpSystemHandler)))
			{
				handler = new SdpSystemHandler(this);
			}

			return handler;
		} // end of DoLoadHandler

		protected override void DoNotifyOpenHandler(ProtocolHandler handler)
		{
			// The base calls this before it increments this handler's count, so this handler is
			// not yet in OpenedHandlers; the check is true only when no handler at all is open.
			// For example, opening SpiMaster while an FPGA handler is open skips the connect.
			if (!this.OpenedHandlers.Any())
			{
				try
				{
					this.Board.Connect();
				}
				catch (SdpApiErrEx error)
				{
					// Both SDP exception kinds are rewrapped with their message and error number;
					// because the throw leaves the base before it increments, the failed handler's
					// count stays at zero.
					string message = string.Format(
						System.Globalization.CultureInfo.CurrentCulture,
						"Error connecting to board. {0} ({1})",
						error.Message,
						error.number);
					throw new ProtocolHandlerConnectException(message, error);
				}
				catch (SdpDriverInterfaceException error)
				{
					string message = string.Format(
						System.Globalization.CultureInfo.CurrentCulture,
						"Error connecting to board. {0} ({1})",
						error.Message,
						error.number);
					throw new ProtocolHandlerConnectException(message, error);
				}
			}
		} // end of DoNotifyOpenHandler

		protected override void DoNotifyCloseHandler(ProtocolHandler handler)
		{
			// The base has already decremented the closing handler's count, so this is true only
			// when the last open handler closes.
			if (!this.OpenedHandlers.Any())
			{
				this.Board.Disconnect();
			}
		} // end of DoNotifyCloseHandler


		#endregion
	} // end of class HadSdpHandlerManager
} // end of namespace HadSdpSupport
