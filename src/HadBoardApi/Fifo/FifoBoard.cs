/*
 * Adapts the HadBoard contract to a FIFO board by forwarding each operation to the static
 * FifoInterface wrapper. That wrapper keeps one current device, so each method first re-selects
 * this board by InstanceID, which lets several instances share it. SpiInitInterface stores the
 * chip select and parameters it applies; the FPGA helpers switch to the FPGA chip select,
 * transfer, then re-apply those stored values.
 */
using System;
using HadBoardApi.HadBoardExceptions;

namespace HadBoardApi.Fifo
{
    internal sealed class FifoBoard : HadBoard
    {
        private const short MaxChipSelect = 4;
        /// <summary>
        /// Callers pass FpgaChipSelect, and the FPGA helpers send it directly; SpiInitInterface
        /// replaces it with OldFpgaChipSelect before it reaches firmware.
        /// </summary>
        private const short FpgaChipSelect = 0;
        private const short OldFpgaChipSelect = 5;

        /// <summary>
        /// These hold the last chip select, after mapping, and parameters applied by
        /// SpiInitInterface, so the FPGA helpers can restore the caller's SPI setup.
        /// </summary>
        private short originalChannel;
        private HadSpiParameters originalParam;

        /// <summary>
        /// Selecting the device first makes GetBoardVersion query this board. A failed version read
        /// throws BoardConnectionException, so construction fails.
        /// </summary>
        internal FifoBoard(string instanceID) : base(instanceID)
        {
            FifoInterface.SetDeviceName(instanceID);
            this.Name = FifoInterface.GetBoardVersion();
        }

        public override string GetDLLVersion()
        {
            FifoInterface.SetDeviceName(this.InstanceID);
            return FifoInterface.GetDllVersion().ToString();
        }

        public override string GetFirmwareVersion()
        {
            FifoInterface.SetDeviceName(this.InstanceID);
            return FifoInterface.GetFirmwareVersion();
        }

        public override void SpiInitInterface(short channel, HadSpiParameters param,
            bool isContinuousClockEnabled, bool isRWBitInverted, bool isAddressExtended)
        {
            // A call with channel 0 saves and applies 5. Any other channel passes through
            // unchanged.
            if (channel == FpgaChipSelect)
            {
                channel = OldFpgaChipSelect;
            }

            FifoInterface.SetDeviceName(this.InstanceID);

            // saving parameters for the purpose of resetting the modified parameters to their original values
            this.originalChannel = channel;
            this.originalParam = param;

            FifoInterface.SpiInitFirmware(channel, param);
        }

        public override void SpiInitChannel(HadSpiParameters param)
        {
            FifoInterface.SetDeviceName(this.InstanceID);
            FifoInterface.SpiInitChannel(param);
        }

        public override void SpiWrite(short address, byte[] data)
        {
            FifoInterface.SetDeviceName(this.InstanceID);
            FifoInterface.SpiWrite(address, data);
        }

        public override void SpiWrite(short[] address, byte[] data)
        {
            // Each element of data goes to the address at the same index as its own one-byte
            // write, so data needs at least as many elements as address.
            byte[] oneByte = new byte[1];

            FifoInterface.SetDeviceName(this.InstanceID);
            for (int byteCounter = 0; byteCounter < address.Length; byteCounter++)
            {
                oneByte[0] = data[byteCounter];
                FifoInterface.SpiWrite(address[byteCounter], oneByte);
            }
        }

        public override void SpiWriteRaw(byte[] writeData)
        {
            FifoInterface.SetDeviceName(this.InstanceID);
            FifoInterface.SpiWriteRaw(writeData);
        }

        public override byte[] SpiReadRaw(byte[] data, int length)
        {
            FifoInterface.SetDeviceName(this.InstanceID);
            return FifoInterface.SpiReadRaw(data, length);
        }

        public override byte[] SpiRead(short address, int length)
        {
            FifoInterface.SetDeviceName(this.InstanceID);
            return FifoInterface.SpiRead(address, length);
        }

        public override byte[] SpiRead(short[] address)
        {
            // Each address gets its own one-byte read, and the byte lands at the same index. An
            // empty address array yields an empty result.
            byte[] value = new byte[address.Length];

            FifoInterface.SetDeviceName(this.InstanceID);
            for (int byteCounter = 0; byteCounter < address.Length; byteCounter++)
            {
                Buffer.BlockCopy(FifoInterface.SpiRead(address[byteCounter], 1), 0, value, byteCounter, 1);
            }
            return value;
        }

        public override byte[] SpiReadDataStream(short address, int length)
        {
            throw this.CreateNotSupportedException("SpiReadDataStream");
        }

        public override void ControlUsbIO(short usb1, short usb2, short usb3, short usb4, short usb5)
        {
            FifoInterface.SetDeviceName(this.InstanceID);
            FifoInterface.ControlUsbIO(usb1, usb2, usb3, usb4, usb5);
        }

        public override void ConfigureFpga(string filePath)
        {
            FifoInterface.SetDeviceName(this.InstanceID);
            FifoInterface.ConfigureFpga(filePath);
        }

        public override void SelectOutputWidth(short mode)
        {
            FifoInterface.SetDeviceName(this.InstanceID);
            FifoInterface.SelectOutputWidth(mode);
        }

        public override void FillFifos(int fillLength)
        {
            // FillNoSuspendFinish must be called so that it knows that
            // a complete sample(2 or 4 consecutive words) has been captured.
            FifoInterface.SetDeviceName(this.InstanceID);
            // Starts the fill with no delay. The finish step runs inside the FifoInterface capture
            // methods, so a capture call must follow.
            FifoInterface.FillFifos();
        }

        public override bool GetFifoFullFlag(short fifoChannel)
        {
            FifoInterface.SetDeviceName(this.InstanceID);
            return FifoInterface.GetFifoFullFlag(fifoChannel);
        }

        public override void CaptureFifoWords(ushort[] data, int numWords, short fifoChannel)
        {
            FifoInterface.SetDeviceName(this.InstanceID);
            // FifoInterface finishes the fill, captures ints and narrows each to ushort, copying
            // at most data.Length words.
            FifoInterface.CaptureFifoWords(data, numWords, fifoChannel);
        }

        public override void CaptureFifoBytes(byte[] data, int numBytes, short fifoChannel)
        {
            FifoInterface.SetDeviceName(this.InstanceID);
            FifoInterface.CaptureFifoData(data, numBytes, fifoChannel);
        }

        public override void FpgaSpiWrite(ushort[] addressArray, ushort[] dataArray)
        {
            FifoInterface.SetDeviceName(this.InstanceID);

            // Fixed parameters for FPGA register access, applied on the unmapped FpgaChipSelect.
            HadSpiParameters SpiParamsFpga = new HadSpiParameters(1, 0, 1);

            FifoInterface.SpiInitFirmware(FpgaChipSelect, SpiParamsFpga);

            byte[] oneByte = new byte[1];
            for (int byteCounter = 0; byteCounter < addressArray.Length; byteCounter++)
            {
                // Only the first byte BitConverter returns is sent. On a little-endian machine
                // that is the low byte, so 0x1234 writes 0x34.
                oneByte[0] = (BitConverter.GetBytes(dataArray[byteCounter])[0]);

                SpiWrite((short) addressArray[byteCounter], oneByte);
            }

            // Re-applies what SpiInitInterface saved, so SpiInitInterface should run before this.
            FifoInterface.SpiInitFirmware(this.originalChannel, this.originalParam);
        }

        public override ushort[] FpgaSpiRead(ushort[] addressArray)
        {
            FifoInterface.SetDeviceName(this.InstanceID);

            HadSpiParameters SpiParamsFpga = new HadSpiParameters(1, 0, 1);

            FifoInterface.SpiInitFirmware(FpgaChipSelect, SpiParamsFpga);

            ushort[] value = new ushort[addressArray.Length];
            
            for (int byteCounter = 0; byteCounter < addressArray.Length; byteCounter++)
            {
                // Each register is read as one byte and widened, so 0xAB comes back as 0x00AB.
                value[byteCounter] = FifoInterface.SpiRead((short)addressArray[byteCounter], 1)[0];
            }

            FifoInterface.SpiInitFirmware(this.originalChannel, this.originalParam);

            return value;
        }

        public override void DataWrite(int address, ushort[] data)
        {
            throw this.CreateNotSupportedException("DataWrite");
        }

        public override ushort[] DataRead(int address, int readLength)
        {
            throw this.CreateNotSupportedException("DataRead");
        }

        protected override bool GetFpgaConfigurationStatus()
        {
            // The base IsFpgaConfigured property calls this, so reading it on a FIFO board throws.
            throw CreateNotSupportedException("GetFpgaConfigurationStatus");
        }

        private NotSupportedException CreateNotSupportedException(string methodName)
        {
            // For example: "DataRead" method not supported for <Name> boards.
            return new NotSupportedException(string.Format(
                "\"{0}\" method not supported for {1} boards.",
                methodName, this.Name));
        }

    }
}
