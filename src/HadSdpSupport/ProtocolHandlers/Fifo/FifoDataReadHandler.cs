using System;
using System.Linq;
using HadSdpSupport.ProtocolHandlers.Fpga;

namespace HadSdpSupport.ProtocolHandlers.Fifo
{
	// The log calculation would never be negative due to exponent always being >= 8
	/// <summary>
	/// Represents the procedure through which to read from an FIFO-based data readback on an HAD or SDP system.
	/// </summary>
	public class FifoDataReadHandler : ProtocolHandler
	{
		const uint DefaultAddressOffset = 0x1000000;

		const uint ReadIndicator = 0x80000000; // Bit 31
		const uint MinExpValue = 8;
		const uint StartDataCaptureValue = 2; // Bit 1.
		const uint ReadReadyFlagValue = 8; // Bit 3.

		FifoAddress fifoAddress;

		/// <summary>	
		/// Initializes this handler with the given manager.
		/// </summary>
		/// <param name="manager"></param>
		public FifoDataReadHandler(ProtocolHandlerManager manager)
			: base(manager)
		{
			//Point to the starting address of FifoRead.
			fifoAddress = new FifoAddress(DefaultAddressOffset);
		}

		/// <summary>
		/// Gets if the device is ready to be read.
		/// </summary>
		public bool IsReadyForRead
		{
			get { return GetIsReadyForRead(); }
		}

		FpgaControlHandler FpgaControl { get; set; }
		FpgaDataReadHandler FpgaDataRead { get; set; }

		/// <summary>
		/// Starts filling the buffer.
		/// </summary>
		/// <param name="fillLength">The fill length. It is rounded up to the form 2^X, with a minimum of 2^8.
		/// </param>
		public void StartFill(int fillLength)
		{
			//Writing to FIFO_CAPTURE_SIZE_EXPONENT Register
			WriteFillLength(fillLength);
			//Writing to FIFO_RESETS Register. Sets FIFO_CAPTURE_START bit to 1.
			WriteRegister(fifoAddress.Resets, StartDataCaptureValue);
		}

		/// <summary>
		/// Reads the FIFO data.
		/// </summary>
		/// <param name="address"></param>
		/// <param name="readLength"></param>
		/// <returns></returns>
		public ushort[] Read(int address, int readLength)
		{
			ushort[] results;

			// The ready flag is checked before every read. If bit 3 of Status is clear, nothing is
			// read and the call throws.
			if (GetIsReadyForRead() == true)
			{
				results = FpgaDataRead.Read(address, readLength);
			}
			else
				throw new InvalidOperationException("Read cannot be performed because FIFO is not ready for readback.");

			//Done
			return results;
		}

		protected override void DoInitialize()
		{
			// Must run before StartFill, Read or IsReadyForRead, since those use these handlers. A
			// result of another type becomes null through "as".
			FpgaControl = Manager.LoadHandler(typeof(FpgaControlHandler)) as FpgaControlHandler;
			FpgaDataRead = Manager.LoadHandler(typeof(FpgaDataReadHandler)) as FpgaDataReadHandler;
		}

		private bool GetIsReadyForRead()
		{
			bool isReady = false;

			// Each call queries the hardware, so the result is never cached between calls.
			uint data = ReadRegister(fifoAddress.Status);
			if ((data & ReadReadyFlagValue) != 0)
			{
				isReady = true;
			}

			return isReady;
		}

		//fillLength is the power of 2
		private void WriteFillLength(int fillLength)
		{
			double len;
			uint num;
			uint result;

			// Zero or negative lengths are rejected because Math.Log returns negative infinity or
			// NaN for them.
			if (fillLength > 0)
			{
				// Example: 1000 gives log2 ≈ 9.97, which is ceiled to 10, giving 10 - 8 = 2.
				// Example: 100 gives 6.64, which is ceiled to 7, then raised to 8, giving 0.
				// Because of the Max, the subtraction never underflows.
				len = System.Math.Log(fillLength, 2); //Pow(2,Y) = fillLength;
				num = (uint)System.Math.Ceiling(len);//round up
				result = System.Math.Max(num, MinExpValue); //Log_calculation_rounded_up, MinExpvalue - return the larger one
				result = result - 8;
				WriteRegister(fifoAddress.CaptureSizeExponent, result); //Writes to FIFO_CAPTURE_SIZE_EXPONENT register
			}
			else
				throw new ArgumentException("Fill length must be greater than zero.", "fillLength");
		}
		/// <summary>
		/// Writes the given data to the specified address.
		/// </summary>
		/// <param name="address"></param>
		/// <param name="data"></param>
		private void WriteRegister(uint address, uint data)
		{
			uint[] writeBuffer = new uint[1];

			// Data is ORed into the address word, so it must fit in the bits the address leaves
			// clear. For example, Resets 0x1400000 | 2 gives 0x1400002.
			writeBuffer[0] = address | data;

			FpgaControl.Control(writeBuffer, 1);
		}

		/// <summary>
		/// Reads the data from the specified address.
		/// </summary>
		/// <param name="address"></param>
		/// <returns></returns>
		private uint ReadRegister(uint address)
		{
			uint[] writeBuffer = new uint[1];

			// Bit 31 marks the word as a read of that address. Only the low 16 bits of the first
			// returned word are kept.
			writeBuffer[0] = ReadIndicator | address;

			uint[] readData = FpgaControl.Control(writeBuffer, 1);
			return readData[0] & 0xFFFF; //Takes the lower 16 bits of word.
		}
	}
}
