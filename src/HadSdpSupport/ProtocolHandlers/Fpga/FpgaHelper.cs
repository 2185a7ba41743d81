using System;
using System.Linq;

namespace HadSdpSupport.ProtocolHandlers.Fpga
{
	static class FpgaHelper
	{
		const int DefaultEbiuAmbCtl0 = 0x22542254;
		// Transfer size must be a multiple of 256. It is very important to enforce this.
		const int DefaultAsyncTransactionSize = 0x100;
		const int DefaultMinAsyncUsbTransferSize = 0x200;
		const int DefaultMaxAsyncUsbTransferSize = 0x10000;
		const int DefaultMaxDataInterfaceAddress = 0xF;

		public static int EbiuAmbCtl0
		{
			get { return DefaultEbiuAmbCtl0; }
		}

		public static int AsyncTransactionSize
		{
			get { return DefaultAsyncTransactionSize; }
		}

		public static int MinAsyncUsbTransferSize
		{
			get { return DefaultMinAsyncUsbTransferSize; }
		}

		public static int MaxAsyncUsbTransferSize
		{
			get { return DefaultMaxAsyncUsbTransferSize; }
		}

		public static int MaxDataInterfaceAddress
		{
			get { return DefaultMaxDataInterfaceAddress; }
		}

		/// <summary>
		/// Calculates the total USB transfer length based on the requested length.
		/// Note that this is the USB transfer length (byte count) and not the number
		/// of DAC samples.
		/// </summary>
		/// <param name="requestedTransferLength"></param>
		/// <returns></returns>
		public static int CalculateUsbTransferSize(int requestedTransferLength)
		{
			// total length
			int totalLength = CalculateTotalTransferLength(requestedTransferLength);

			// USB transfer length
			int usbLength = totalLength * 2; // byte count

			// Must be a power of 2 in bytes, at most 65536 (0x10000).
			int asyncUsbTransferSize = DefaultMaxAsyncUsbTransferSize;

			// Halves from 0x10000 until it divides usbLength. For example, a request of 2304 gives
			// 4608 bytes and a size of 512. The loop always stops: the total is a multiple of 256,
			// so usbLength is a multiple of 512 and the result is at least 0x200.
			while ((usbLength % asyncUsbTransferSize) > 0)
			{
				asyncUsbTransferSize >>= 1;
			}

			// done
			return asyncUsbTransferSize;
		}

		/// <summary>
		/// Calculates the total transfer length that must be a multiple of the async
		/// transaction size. Note that this is the total transfer count and not the 
		/// number of bytes.
		/// </summary>
		/// <param name="requestedTransferLength"></param>
		/// <returns></returns>
		public static int CalculateTotalTransferLength(int requestedTransferLength)
		{
			int length;

			// Rounds up to a multiple of 256, so 300 gives 512 and 512 stays 512. Zero or any
			// negative request falls to the else branch and gives 256.
			if ((requestedTransferLength % DefaultAsyncTransactionSize) > 0)
			{
				int multiple = (int)Math.Ceiling((double)requestedTransferLength / 
					                             (double)DefaultAsyncTransactionSize);

				length = multiple * DefaultAsyncTransactionSize;
			}
			else
			{
				length = Math.Max(requestedTransferLength, DefaultAsyncTransactionSize);
			}

			return length;
		}

		/// <summary>
		/// Returns an array of the given size at least. (There seems to be a bug in the underlying driver
		/// that require the length to be a multiple of some size greater than 1. Hence newLength can
		/// be at least greater than what is asked.)
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="newLength"></param>
		/// <returns></returns>
		public static T[] GetData<T>(T[] data, int newLength)
		{
			T[] result;

			// An equal length returns the same array instance. Otherwise the data is copied,
			// either truncated or padded with default values.
			if (newLength == data.Length)
				result = data;
			else
			{
				result = new T[newLength];
				Array.Copy(data, result, Math.Min(data.Length, result.Length));
			}

			return result;
		}

		public static void AssertDataInterfaceAddress(int address)
		{
			// The valid range is 0 to 15 inclusive; both comparisons are side-effect free, so the
			// non-short-circuit | has no effect on the result.
			if (address < 0 | address > DefaultMaxDataInterfaceAddress)
				throw new ArgumentOutOfRangeException("address", address, 
					string.Format("Address must be within the range {0} and {1}, inclusive.", 0, MaxDataInterfaceAddress));
		}

		internal static void InitializeFpgaObject(sdpApi1.Fpga fpgaObject, FpgaFlowControlMode flowControlMode,
			int totalTransferLength)
		{
			fpgaObject.addressMode = 0;
			fpgaObject.asyncTransactionSize = DefaultAsyncTransactionSize;
			// The request is rounded to a multiple of 256 before the USB size is derived from it.
			fpgaObject.asyncUsbTransferSize = CalculateUsbTransferSize(totalTransferLength);
		    fpgaObject.continuousSampling = false;
			fpgaObject.ebiuAMBCTL0 = DefaultEbiuAmbCtl0;
			fpgaObject.flowControlMode = (int)flowControlMode;
		}
	}
}
