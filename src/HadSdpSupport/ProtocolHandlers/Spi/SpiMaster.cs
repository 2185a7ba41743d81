using HadSdpSupport.ProtocolHandlers.Fpga;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace HadSdpSupport.ProtocolHandlers.Spi
{
	/// <summary>
	/// The spiMaster class allows communication with multiple SPI peripherals attached to a specific 
	/// listener instance.
	/// </summary>
	/// <remarks>
	/// It provides functionality to register and deregister SPI peripherals with the instance and 
	/// to perform peripheral transactions designed for each peripheral.
	/// </remarks>
	public class SpiMaster : ProtocolHandler
	{
		#region Fields
		// The following represent default or starting bit values for the active high and enable flags.
		// Please see Qsys ICD for details on bit values.
		private uint chipPolarity = 0;  // Represents bits to be set for chips with active high polarity.
		/// <summary>
		/// ORed into a register address to form a read command.
		/// </summary>
		private const uint SpiReadBufferConstant = 0x80000000;
		private SpiAddress addressVector;
		private uint addressOffset;
		private const uint DefaultAddressOffset = 0x2000000;
		/// <summary>
		/// Keyed by chip select index, 0 to 15.
		/// </summary>
		private IDictionary<int, SpiPeripheralSettings> peripherals = new Dictionary<int, SpiPeripheralSettings>();
		// Represents whether the SPI interface is enabled.
		private SpiInterfaceState interfaceEnabled = SpiInterfaceState.Enable;
		private const int TransferTimeout = 1000; // Unit ms.
		private const int ChipSelectStart = 0x0;
		private const int ChipSelectEnd = 0xF;
		#endregion

		#region Constructor
		public SpiMaster(ProtocolHandlerManager manager)
			: base(manager)
		{
			// Goes through the setter so that addressVector is built. The setter only builds it
			// when the value differs from the current field, which starts at 0.
			AddressOffset = DefaultAddressOffset;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Increment/decrement the base address for the SPI register based on the variable passed.
		/// </summary>
		public uint AddressOffset
		{
			get { return addressOffset; }

			set
			{
				// addressVector is rebuilt only when the offset actually changes.
				if (value != addressOffset)
				{
					addressOffset = value;
					addressVector = new SpiAddress(addressOffset);
				}
			}
		}

		private FpgaControlHandler FpgaControl { get; set; }
		#endregion

		/// <summary>
		/// Returns the index of the first registered settings equal to the argument, or -1 when
		/// none match.
		/// </summary>
		public int GetIndexOf(SpiPeripheralSettings peripheralSettings)
		{
			int result = -1;

			foreach (KeyValuePair<int, SpiPeripheralSettings> i in peripherals)
			{
				if (i.Value.Equals(peripheralSettings))
				{
					result = i.Key;
					break;
				}
			}
			return result;
		}

		public SpiPeripheralSettings GetPeripheralSettings(int index)
		{
			SpiPeripheralSettings result = null;

			if (peripherals.ContainsKey(index))
			{
				result = peripherals[index];
			}
			return result;
		}

		public bool Contains(SpiPeripheralSettings peripheralSettings)
		{
			if (GetIndexOf(peripheralSettings) < 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// The index must be 0 to 15 and the settings must not be null; registering an index twice
		/// throws InvalidOperationException.
		/// </summary>
		public void RegisterPeripheral(int index, SpiPeripheralSettings peripheralSettings)
		{
			CheckIndexValidity(index);

			if (peripheralSettings == null)
				throw new ArgumentNullException("peripheralSettings");

			if (!peripherals.ContainsKey(index))
			{
				peripherals.Add(index, peripheralSettings);
				if (peripheralSettings.ChipSelectPolarity == SpiChipSelectPolarity.ActiveHigh)
				{
					// Only active-high peripherals set a bit; active-low leaves their bit clear.
					chipPolarity = SetBit(chipPolarity, index);
				}
			}
			else
			{
				throw new InvalidOperationException("index");
			}
		}

		public void DeregisterPeripheral(int index)
		{
			CheckIndexValidity(index);

			// An unregistered index is a no-op here, and its polarity bit is cleared either way.
			peripherals.Remove(index);
			// Make it active low if it was active high
			chipPolarity = ClearBit(chipPolarity, index);  
		}

		/// <summary>
		/// An unregistered index throws. CheckTransferStatus returns true or throws
		/// TimeoutException, so a timeout stops the transaction before the commands are sent or
		/// read back.
		/// </summary>
		public void PerformTransaction(int index, SpiTransaction transactionObject)
		{
			CheckIndexValidity(index);

			if (peripherals.ContainsKey(index))
			{
				// get enqueue commands to do peripheral settings transaction
				uint[] settingCommands = GetSettingControlWords(index, transactionObject);

				// obtain reference write data from transaction object
				uint[] writeData = transactionObject.GetWriteData(addressVector);

				// prepare the enqueue using both the settings and the write commands
				uint[] transactionCommands = PrepareTransaction(settingCommands, writeData);

				// check transfer status to see if it's idle. This step is necessary as multiple SPI peripherals can be
				// accessed through the same interface, so we need to know if a previous transaction was completed.
				if (CheckTransferStatus())
				{
					// do the transaction
					FpgaControl.Control(transactionCommands, 0);
				}

				// check transfer status to see if it's idle. This step is necessary as multiple SPI peripherals can be
				// accessed through the same interface, so we need to know if a previous transaction was completed.
				if (CheckTransferStatus())
				{
					// transaction complete, do read readback if necessary
					transactionObject.DoReadControl(FpgaControl, addressVector.SpiReadBuffer);
				}
			}
			else
			{
				throw new InvalidOperationException("index");
			}
		}

		protected override void DoInitialize()
		{
			// Runs from LoadHandler while the manager's lock is held; the nested LoadHandler call
			// re-enters that lock.
			FpgaControl = (Manager.LoadHandler(typeof(FpgaControlHandler)) as FpgaControlHandler);
		}

		// Spin wait (blocking) until the current transaction is over or the timeout elapses.
		private bool CheckTransferStatus()
		{
			// Set default flag to indicate status is busy.
			bool result = false;

			// enqueue read command
			uint[] toRead = new uint[1];
			// Status read command: the read flag ORed into the transfer status register address.
			toRead[0] = SpiReadBufferConstant | addressVector.SpiXferStatus;

			// start a stopwatch to determine how long the following loop will operate to
			// check for timeouts
			Stopwatch timer = new Stopwatch();

			do
			{
				// Start on a running Stopwatch does nothing, so the elapsed time counts from the
				// first poll. The status is always polled at least once, and polling stops after
				// about 1000 ms.
				timer.Start();

				// get status
				uint[] fpgaResponse = FpgaControl.Control(toRead, 1);

				// convert status to bytes
				byte[] responseData = BitConverter.GetBytes(fpgaResponse[0]);

				// first byte of data is the status
				if (responseData.Length > 0 && responseData[0] == 0) // first byte is transfer count status.
				{
					result = true;  // idle
					timer.Reset();

					return result;
				}
			} while (timer.ElapsedMilliseconds <= TransferTimeout);

			throw new TimeoutException("Timed out waiting for previous transaction to finish!");
		}

		private uint[] PrepareTransaction(uint[] settings, uint[] data)
		{
			// The extra slot holds the transfer start word.
			uint[] result = new uint[settings.Length + data.Length + 1];

			int index = 0;

			// The order is settings, then write data, then the start word.
			for (int i = 0; i < settings.Length; i++)
			{
				result[index++] = settings[i];
			}

			for (int i = 0; i < data.Length; i++)
			{
				result[index++] = data[i];
			}

			// This must follow all other writes as the transaction processor module will treat it as a flag to start processing.
			result[index] = addressVector.SpiTransferStart | 0x01;

			return result;
		}

		private uint[] GetSettingControlWords(int chipSelectIndex, SpiTransaction transactionObject)
		{
			uint chipSelectEnable = 0;
			// There are 3 fixed words and up to 8 transaction control words; more than 8 throws
			// IndexOutOfRangeException. Slots left unfilled stay 0 and remain in the returned
			// array.
			int totalSettings = 11;
			int index = 0;
			uint[] settings = new uint[totalSettings];
			// The index must already be registered; PerformTransaction checks this before calling.
			SpiPeripheralSettings peripheralSettings = peripherals[chipSelectIndex];

			settings[index++] = peripheralSettings.GetPeripheralSettingsControlWord(addressVector) |          // spiRegisterSettings
								(uint)interfaceEnabled |                                                      // spiRegisterSettings
								transactionObject.GetPeripheralSettingBits(addressVector);                      // spiRegisterSettings 
			// SPI_EN DataByte NByte TMode BMode CPolarity CPhase

			chipSelectEnable = SetBit(chipSelectEnable, chipSelectIndex);

			// One-hot enable: chip select 3 gives 0x8.
			settings[index++] = addressVector.SpiChipSelectEnable | chipSelectEnable;            // chipEnable
			// Bit band enables 31:0 where bit 0 is lowest enable, bit 31 is highest enable!

			settings[index++] = addressVector.SpiChipSelectPolarity | chipPolarity;	        // chipPolarity
			// Bit band polarities 31:0 where bit 0 is lowest polarity, bit 31 is highest polarity!

			uint[] transactionControlWords = transactionObject.GetTransactionControlWords(addressVector);

			for (int i = 0; i < transactionControlWords.Length; i++)
			{
				settings[index++] = transactionControlWords[i];
			}

			// Note: It appears there is no hardware control of transaction flow. Therefore, it is the burden
			// of software to do the following two tasks before the serial port communication goes operational: 
			// 0) Enable the interface so that the process is awake to receive transaction requests. If not done, 
			//    the engine sits in sleeping state.
			// 1) Send transaction requests one at a time and poll transfer status at the end of each enqueue. 
			//    Add the next command only after the status says the transaction has completed. 
			//    If not done, multiple communications are sent to the engine. This can result in unexpected behavior 
			//    of the communication channel. For example, if there are two continuous write commands before the status 
			//    goes back to "idle", both commands will be sent to the engine. The engine will execute the second
			//    write as soon as it sees the status go "idle" from the first write. This can potentially 
			//    overwrite whatever the surrounding peripheral circuit is going to do with the first write operation. 

			return settings;
		}

		private void CheckIndexValidity(int index)
		{
			// Keeping the index at 15 or below also keeps the shifts in SetBit and ClearBit inside
			// a uint.
			if (index < ChipSelectStart || index > ChipSelectEnd)
				throw new ArgumentOutOfRangeException("index");
		}

		private uint SetBit(uint number, int index)
		{
			// For example, index 5 gives 0x20.
			return number | (1u << index);
		}

		private uint ClearBit(uint number, int index)
		{
			return number & ~(1u << index);
		}
	}
}
