using HadSdpSupport.ProtocolHandlers.Fpga;
using System;

namespace HadSdpSupport.ProtocolHandlers.Spi
{
	/// <summary>
	/// SpiTransaction provides support for attaching a SpiMaster instance with transaction 
	/// settings that define a single SPI transaction with the given settings. Transaction 
	/// settings include TransferCount, TransferDelay and ChipSelectCount,ReturnBytes.
	/// </summary>
	/// <remarks>
	/// T3 commands to drive the equivalent of this class:
	/// 
	/// dof: [n] Slot[4] = Small16
	/// HAD_SLM_DateLib > l;
	/// HAD_Calibration_SetResistance_From_Web_Scale(Slmnb: 63) ;
	/// HAD_ArmControl_W_OFSM_SPI_Both_4Wire
	/// HAD_ArmControl_W_OFSM_SPI_Both_4Wire //Calls this three times in a row
	/// HAD_ArmControl_R_OFSM_SPI_Both_4Wire
	/// HAD_ArmControl_W_OFSM_SPI_SLM_4Wire  //Calls this three times in a row
	/// HAD_ArmControl_W_OFSM_SPI_SLM_AMDemod_4Wire
	/// HAD_ArmControl_R_OFSM_SPI_SLM_4Wire  //Callse this three times in a row
	/// </remarks>
	public class SpiTransaction
	{
		#region Fields
		/// <summary>
		/// Must equal four transaction words plus the two words that each of the write and read
		/// controls returns, because the copy loops below fill exactly this many slots.
		/// </summary>
		const int TransactionControlWordLength = 8;
		private SpiTransferWriteControl writeTransferControl;
		private SpiTransferReadControl readTransferControl;
		#endregion

		#region Constructor
		/// <summary>
		/// Defaults are one transfer, delay 1 and a chip-select count of 8. Byte counts start at
		/// zero, so nothing is written or read until they are set.
		/// </summary>
		public SpiTransaction(SpiMode mode)
		{
			readTransferControl = new SpiTransferReadControl(mode);
			writeTransferControl = new SpiTransferWriteControl(mode);
			TransferCount = 1;
			TransferDelay = 1;
			ChipSelectCount = 8;
		}
		#endregion

		#region Properties
		public uint TransferCount { get; set; }

		public uint TransferDelay { get; set; }

		public uint ChipSelectCount { get; set; }

		public SpiTransferControl WriteTransferControl { get { return writeTransferControl; } }

		public SpiTransferControl ReadTransferControl { get { return readTransferControl; } }
		#endregion

		/// <summary>
		/// Keeps the caller's array reference without copying it, so later changes to that array
		/// show up in the next GetWriteData.
		/// </summary>
		public void SetWriteData(byte[] writeData)
		{
			if (writeData == null)
				throw new ArgumentNullException("writeData");

			writeTransferControl.SetWriteData(writeData);
		}

		public byte[] GetReadData()
		{
			return readTransferControl.GetReadData();
		}

		internal uint[] GetTransactionControlWords(SpiAddress spiAddress)
		{
			uint[] result = new uint[TransactionControlWordLength];

			int index = 0;

			// Data occupies the low 16 bits of each word. Values must fit there, since larger ones
			// merge into the register-select bits.
			result[index++] = spiAddress.SpiTransferCount | TransferCount;
			result[index++] = spiAddress.SpiTransferDelay | TransferDelay;
			// ChipSelectCount is split across two registers. For example, 0x12345 sends 0x2345 to
			// the low register and 0x1 to the MSB register.
			result[index++] = spiAddress.SpiChipSelectCount | (ChipSelectCount & 0xffff);
			result[index++] = spiAddress.SpiChipSelectCountMsb | ((ChipSelectCount >> 16) & 0xffff);

			// The word order is fixed: count, delay, CS low, CS high, then write delay and byte
			// count, then read delay and byte count.
			uint[] writeTransferControlWords = writeTransferControl.GetTransferControlWords(spiAddress);

			for (int i = 0; i < writeTransferControlWords.Length; i++)
			{
				result[index++] = writeTransferControlWords[i];
			}

			uint[] readTransferControlWords = readTransferControl.GetTransferControlWords(spiAddress);

			for (int i = 0; i < readTransferControlWords.Length; i++)
			{
				result[index++] = readTransferControlWords[i];
			}

			return result;
		}

		/// <summary>
		/// Both controls OR into one settings word. Write uses bits 2 and 3 and read uses bits 0
		/// and 1, so their bits do not overlap.
		/// </summary>
		internal uint GetPeripheralSettingBits(SpiAddress spiAddress)
		{
			return writeTransferControl.GetControlBits(spiAddress) | readTransferControl.GetControlBits(spiAddress);
		}

		internal uint[] GetWriteData(SpiAddress spiAddress)
		{
			// Throws if ByteCount times TransferCount exceeds the bytes passed to SetWriteData.
			return writeTransferControl.GetWriteData(TransferCount, spiAddress);
		}

		internal void DoReadControl(FpgaControlHandler fpgaControl, uint spiReadBufferAddress)
		{
			readTransferControl.DoReadControl(fpgaControl, spiReadBufferAddress, TransferCount);
		}

		/// <summary>
		/// Uses a transfer count of 1, so it reads ReadTransferControl.ByteCount bytes and replaces
		/// what GetReadData returns.
		/// </summary>
		internal void DoReadXferStatus(FpgaControlHandler fpgaControl, uint spiXferStatusAddress)
		{
			readTransferControl.DoReadControl(fpgaControl, spiXferStatusAddress, 1);
		}
	}
}
