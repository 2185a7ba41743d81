/*
 * Adapts a wrapped SDP controller board to the HadBoard API and the ISdpInterface calls. Most
 * operations get a protocol handler from the wrapped board's handler manager, open it, make one
 * call and close it in a finally block. Handler connect and open failures are rethrown as
 * BoardConnectionException and BoardApiException. SPI traffic takes one of two routes chosen by
 * SpiInitInterface: channel 0 forwards address-based reads and writes to the FPGA control handler
 * as packed 32-bit words, and any other channel configures the SPI master. The SPI-master route
 * keeps state between calls in fields and in the shared SpiTransaction object (chip select,
 * instruction length, address mask, R/W polarity, byte order). Its helpers therefore need a prior
 * SpiInitInterface call, then build instruction bytes with GetAddressBytes and split buffers to
 * fit a 256-byte transaction limit.
 */
#region

using System;
using System.Linq;
using HadBoardApi.HadBoardExceptions;
using HadSdpSupport.Boards;
using HadSdpSupport.ProtocolHandlers.Fifo;
using HadSdpSupport.ProtocolHandlers.Fpga;
using HadSdpSupport.ProtocolHandlers.Sdp;
using HadSdpSupport.ProtocolHandlers.Spi;
using sdpApi1;
using ProtocolHandlerConnectException = HadSdpSupport.ProtocolHandlers.ProtocolHandlerConnectException;
using ProtocolHandlerOpenException = HadSdpSupport.ProtocolHandlers.ProtocolHandlerOpenException;

#endregion

// ReSharper disable CheckNamespace

namespace HadBoardApi.HadSdp
{
    // ReSharper restore CheckNamespace

    /// <summary>
    /// Wrapper class for an SDP-II board.
    /// </summary>
    internal sealed class HadSdpBoard : HadBoard, ISdpInterface
    {
        #region Constructors and Finalizers

        /// <summary>
        /// Initializes a new instance of the <see cref="HadSdpBoard" /> class.
        /// </summary>
        /// <param name="wrappedBoard">The wrapped SDP-II board object.</param>
        internal HadSdpBoard(IControllerBoard wrappedBoard) : base(wrappedBoard.InstanceID)
        {
            // Every handler property below loads its handler through this board's HandlerManager,
            // so this reference must be set before any handler is touched.
            WrappedBoard = wrappedBoard;
            Name = wrappedBoard.Name;
        }

        #endregion

        #region Other Properties

        /// <summary>
        /// An interface for board-specific functions, as required by the SDP applications. 
        /// </summary>
        /// <value>
        /// The SDP interface which encapsulates this wrapped board.
        /// </value>
        public override ISdpInterface SdpInterface
        {
            // The board itself implements ISdpInterface explicitly, so callers reach the
            // system-description, EEPROM and SDRAM calls only through the interface reference
            // returned here.
            get { return this; }
        }

        /// <summary>
        /// Gets the underlying, wrapped SDP-II board.
        /// </summary>
        private IControllerBoard WrappedBoard { get; set; }

        #endregion

        #region Protocol Handlers

        /// <summary>
        /// Gets the FPGA configuration handler.
        /// </summary>
        private FpgaConfigurationHandler FpgaConfiguration
        {
            get
            {
                // Loads the handler on first use and caches it, so later operations reuse the same
                // instance and only Open and Close happen per call. The as-cast yields null when
                // the loaded object is not this type; the field then stays null and LoadHandler
                // runs again on the next access.
                return fpgaConfiguration ??
                       (fpgaConfiguration =
                        WrappedBoard.HandlerManager.LoadHandler(typeof(FpgaConfigurationHandler)) as
                        FpgaConfigurationHandler);
            }
        }

        /// <summary>
        /// Gets the FPGA control handler.
        /// </summary>
        private FpgaControlHandler FpgaControl
        {
            get
            {
                return fpgaControl ??
                       (fpgaControl =
                        WrappedBoard.HandlerManager.LoadHandler(typeof(FpgaControlHandler)) as FpgaControlHandler);
            }
        }

        /// <summary>
        /// Gets the FPGA data read handler.
        /// </summary>
        private FpgaDataReadHandler FpgaDataRead
        {
            get
            {
                return fpgaDataRead ??
                       (fpgaDataRead =
                        WrappedBoard.HandlerManager.LoadHandler(typeof(FpgaDataReadHandler)) as FpgaDataReadHandler);
            }
        }

        /// <summary>
        /// Gets the FPGA data write handler.
        /// </summary>
        private FpgaDataWriteHandler FpgaDataWrite
        {
            get
            {
                return fpgaDataWrite ??
                       (fpgaDataWrite =
                        WrappedBoard.HandlerManager.LoadHandler(typeof(FpgaDataWriteHandler)) as FpgaDataWriteHandler);
            }
        }

        /// <summary>
        /// Gets the SPI master handler.
        /// </summary>
        private SpiMaster SpiMaster
        {
            get
            {
                // DoSpiInitInterface reads the spiMaster field directly right after calling
                // SpiMaster.Open(), relying on this getter having filled the field first.
                return spiMaster ??
                       (spiMaster = WrappedBoard.HandlerManager.LoadHandler(typeof(SpiMaster)) as SpiMaster);
            }
        }

        /// <summary>
        /// Gets the FIFO data read handler.
        /// </summary>
        private FifoDataReadHandler FifoDataReader
        {
            get
            {
                return fifoDataReader ??
                       (fifoDataReader =
                        WrappedBoard.HandlerManager.LoadHandler(typeof(FifoDataReadHandler)) as FifoDataReadHandler);
            }
        }

        /// <summary>
        /// Gets the SDP firmware handler.
        /// </summary>
        private SdpFirmwareHandler FirmwareHandler
        {
            get
            {
                return firmwareHandler ??
                       (firmwareHandler =
                        WrappedBoard.HandlerManager.LoadHandler(typeof(SdpFirmwareHandler)) as SdpFirmwareHandler);
            }
        }

        /// <summary>
        /// Gets the SDP system handler.
        /// </summary>
        private SdpSystemHandler SystemHandler
        {
            get
            {
                return systemHandler ??
                       (systemHandler =
                        WrappedBoard.HandlerManager.LoadHandler(typeof(SdpSystemHandler)) as SdpSystemHandler);
            }
        }

        #endregion

        #region ISdpInterface Members

        /// <summary>
        /// Gets the system description EEPROM (91C46) contents.
        /// </summary>
        /// <returns>The EEPROM contents exposed as a <c>SystemDes</c> structure.</returns>
        SystemDes ISdpInterface.GetSystemDescription()
        {
            try
            {
                // Open sits outside the inner try, so a failed Open skips Close; once Open
                // succeeds, Close runs even if the call throws, and the returned value is handed
                // back only after Close completes. The same open/try/finally-close shape and
                // exception mapping repeat in each handler-backed method below.
                SystemHandler.Open();
                try
                {
                    return SystemHandler.GetSystemDescription();
                }
                finally
                {
                    SystemHandler.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                // Only the two handler exception types are translated, keeping the message and the
                // original as inner exception; any other exception from Open, the call or Close
                // propagates unchanged.
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }
        }

        /// <summary>
        /// Programs the EEPROM contents for this board using the given program file.
        /// </summary>
        /// <param name="key">The authentication key.</param>
        /// <param name="connector">The SDP connector for this board.</param>
        /// <param name="eepromAddress">The EEPROM address.</param>
        /// <param name="programFilePath">The program file path.</param>
        void ISdpInterface.ProgramEeprom(string key, SdpConnector connector, byte eepromAddress, string programFilePath)
        {
            try
            {
                SystemHandler.Open();
                try
                {
                    // Key, connector, EEPROM address and file path pass through unchanged; none of
                    // them is checked here.
                    SystemHandler.ProgramEeprom(key, connector, eepromAddress, programFilePath);
                }
                finally
                {
                    SystemHandler.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }
        }

        /// <summary>
        /// Configures the SDRAM using a given configuration file.
        /// 
        /// Reconfiguring the board will cause a disconnect.
        /// </summary>
        /// <param name="filePath">The file path for the firmware configuration.</param>
        /// <param name="reboot">if set to true, performs a soft-boot after configuration, otherwise performs a soft-boot followed by a software reboot.</param>
        /// <param name="reconnect">if set to true, attempt to reconnect to the board after configuration, otherwise just disconnect.</param>
        void ISdpInterface.ConfigureSdram(string filePath, bool reboot, bool reconnect)
        {
            try
            {
                FirmwareHandler.Open();
                try
                {
                    // Both flags go to the firmware handler unchanged, and the Close in finally
                    // still runs once the call returns or throws.
                    FirmwareHandler.ConfigureSdram(filePath, reboot, reconnect);
                }
                finally
                {
                    FirmwareHandler.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }
        }

        #endregion

        #region Board Functions

        public override string GetDLLVersion()
        {
            // Reports the version of the assembly that defines IControllerBoard, not this
            // assembly, and opens no handler.
            var executingAssembly = System.Reflection.Assembly.GetAssembly(typeof(IControllerBoard));
            var assemblyName = executingAssembly.GetName();

            return assemblyName.Version.ToString();
        }

        public override string GetFirmwareVersion()
        {
            try
            {
                FirmwareHandler.Open();
                try
                {
                    // The firmware version object is converted to text with its own ToString
                    // before the handler is closed.
                    return FirmwareHandler.GetFirmwareVersion().ToString();
                }
                finally
                {
                    FirmwareHandler.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }
        }

        #endregion

        #region SPI

        public override void SpiInitInterface(short channel, HadSpiParameters param, bool isContinuousClockEnabled,
                                              bool isRWBitInverted, bool isAddressExtended)
        {
            // Channel 0 only sets the forwarding flag and leaves spiInitialized and every
            // SPI-master setting as it was; any other channel clears the flag and configures the
            // SPI master for that channel.
            if (channel == FpgaChipSelect)
            {
                forwardSpiToFpga = true;
            }
            else
            {
                forwardSpiToFpga = false;
                DoSpiInitInterface(channel, param, isContinuousClockEnabled, isRWBitInverted, isAddressExtended);
            }
        }

        public override void SpiInitChannel(HadSpiParameters param)
        {
            // Does nothing while SPI is forwarded to the FPGA.
            if (!forwardSpiToFpga)
            {
                short channel = 0;
                // Builds one byte from three masks, each included when its parameter is nonzero.
                // With all three set the byte is 0x18 | 0x42 | 0x81 = 0xDB; with only LongInst set
                // it is 0x18. Each mask reads the same from either bit end, so the byte is
                // identical in LSB-first and MSB-first order.
                var writeData = new[]
                                    {
                                        (byte)(((param.LongInst == 0x00 ? 0 : 1) * 0x18) |
                                               ((param.LsbFirst == 0x00 ? 0 : 1) * 0x42) |
                                               ((param.SdoActive == 0x00 ? 0 : 1) * 0x81))
                                    };
                // Written to address 0 on the currently configured chip select, so DoSpiWrite's
                // initialization check and instruction encoding apply.
                DoSpiWrite(channel, writeData);
            }
        }

        public override void SpiWriteRaw(byte[] data)
        {
            // Raw writes ignore forwardSpiToFpga and always use the SPI master, so they need an
            // earlier SpiInitInterface on a non-zero channel even while forwarding is active.
            DoSpiWriteRaw(data);
        }

        public override void SpiWrite(short address, byte[] data)
        {
            if (forwardSpiToFpga)
            {
                // Only the first data byte reaches the FPGA; the rest is ignored and an empty
                // array throws IndexOutOfRangeException. A negative short address wraps in the
                // cast, so -1 becomes 0xFFFF.
                FpgaSpiWrite((ushort)address, data[0]);
            }
            else
            {
                DoSpiWrite(address, data);
            }
        }

        public override void SpiWrite(short[] address, byte[] data)
        {
            if (forwardSpiToFpga)
            {
                // Addresses are reinterpreted as ushort and data bytes widened, so byte 0xAB
                // becomes 0x00AB in the low half of its FPGA control word.
                var unsignedAddress = Array.ConvertAll(address, value => (ushort)value);
                var unsignedData = Array.ConvertAll(data, value => (ushort)value);

                FpgaSpiWrite(unsignedAddress, unsignedData);
            }
            else
            {
                DoSpiWrite(address, data);
            }
        }

        public override byte[] SpiReadRaw(byte[] writeData, int length)
        {
            // Like SpiWriteRaw, this bypasses the FPGA forwarding flag.
            return DoSpiReadRaw(writeData, length);
        }

        public override byte[] SpiRead(short address, int length)
        {
            if (forwardSpiToFpga)
            {
                // The length argument is ignored on this route: one FPGA register is read and only
                // its low 8 bits are returned, so a register value of 0x1234 yields the single
                // byte 0x34.
                var data = FpgaSpiRead((ushort)address);
                return new[] { (byte)(data & 0xFF) };
            }
            return DoSpiRead(address, length);
        }

        public override byte[] SpiRead(short[] address)
        {
            if (forwardSpiToFpga)
            {
                var unsignedAddress = Array.ConvertAll(address, value => (ushort)value);
                var retVal = FpgaSpiRead(unsignedAddress);
                // Each 16-bit FPGA result is cut to its low byte, giving one output byte per
                // address in input order.
                return Array.ConvertAll(retVal, value => (byte)(value & 0xFF));
            }
            return DoSpiRead(address);
        }

        public override byte[] SpiReadDataStream(short address, int length)
        {
            // Always uses the SPI master, whatever the forwarding flag says.
            return DoSpiReadDataStream(address, length);
        }

        #endregion

        #region USB

        public override void ControlUsbIO(short usb1, short usb2, short usb3, short usb4, short usb5)
        {
        }

        #endregion

        #region DLL

        #region FPGA Functions

        public override void ConfigureFpga(string filePath)
        {
            try
            {
                FpgaConfiguration.Open();
                try
                {
                    // The same configuration handler later reports IsConfigured in
                    // GetFpgaConfigurationStatus.
                    FpgaConfiguration.Configure(filePath);
                }
                finally
                {
                    FpgaConfiguration.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }
        }

        public override void SelectOutputWidth(short mode)
        {
            // Not used
        }

        #endregion

        #region FIFO Functions

        public override void FillFifos(int fillLength)
        {
            try
            {
                FifoDataReader.Open();
                try
                {
                    // Only starts the fill and closes the handler; completion is not awaited here,
                    // and GetFifoFullFlag reports readiness separately.
                    FifoDataReader.StartFill(fillLength);
                }
                finally
                {
                    FifoDataReader.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }
        }

        public override bool GetFifoFullFlag(short fifoChannel)
        {
            var isReadyForRead = false;

            try
            {
                FifoDataReader.Open();
                try
                {
                    // fifoChannel is not used; the result is the FIFO reader's IsReadyForRead.
                    isReadyForRead = FifoDataReader.IsReadyForRead;
                }
                finally
                {
                    FifoDataReader.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }

            return isReadyForRead;
        }

        public override void CaptureFifoWords(ushort[] data, int numWords, short fifoChannel)
        {
            try
            {
                FifoDataReader.Open();
                try
                {
                    // Read is called with 0 and numWords, and fifoChannel plays no part.
                    // Array.Copy then copies exactly numWords elements and throws if the result or
                    // data holds fewer.
                    var fifoData = FifoDataReader.Read(0, numWords);
                    Array.Copy(fifoData, data, numWords);
                }
                finally
                {
                    FifoDataReader.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }
        }

        public override void CaptureFifoBytes(byte[] data, int numBytes, short fifoChannel)
        {
            try
            {
                FifoDataReader.Open();
                try
                {
                    // Each 16 bit word is stored LSB first.
                    var fifoData = FifoDataReader.Read(0, numBytes / 2);
                    // numBytes is halved with integer division, so an odd count drops the last
                    // byte: numBytes 5 reads 2 words and fills data[0] to data[3]. Word 0x1234 at
                    // index i lands as data[2i] = 0x34 and data[2i+1] = 0x12, so data must hold at
                    // least twice as many bytes as words returned.
                    for (var i = 0; i < fifoData.Length; i++)
                    {
                        data[2 * i + 0] = (byte)(fifoData[i] & 0x00FF);
                        data[2 * i + 1] = (byte)((fifoData[i] >> 8) & 0x00FF);
                    }
                }
                finally
                {
                    FifoDataReader.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }
        }

        #endregion

        #region Direct FPGA Access

        public override void FpgaSpiWrite(ushort[] addressArray, ushort[] dataArray)
        {
            // The loop runs over addressArray's length and indexes dataArray with it, so a shorter
            // dataArray throws IndexOutOfRangeException after the handler is open; Close still
            // runs.
            var controlWordCount = addressArray.Length;
            var fpgaControlWords = new uint[controlWordCount];

            try
            {
                FpgaControl.Open();
                try
                {
                    for (var i = 0; i < controlWordCount; i++)
                    {
                        // The address goes into the upper 16 bits and the data into the lower 16,
                        // so address 0x0012 with data 0x0034 becomes 0x00120034.
                        fpgaControlWords[i] = ((uint)(addressArray[i]) << 16) | dataArray[i];
                    }

                    // The second argument 0 asks for no returned words, whereas FpgaSpiRead passes
                    // its word count.
                    FpgaControl.Control(fpgaControlWords, 0);
                }
                finally
                {
                    FpgaControl.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }
        }

        public override ushort[] FpgaSpiRead(ushort[] addressArray)
        {
            var controlWordCount = addressArray.Length;
            var retVal = new ushort[controlWordCount];
            var fpgaControlWords = new uint[controlWordCount];

            try
            {
                FpgaControl.Open();
                try
                {
                    for (var i = 0; i < controlWordCount; i++)
                    {
                        // Read words set bit 31, put the address in the upper half and leave the
                        // lower half zero, so address 0x0012 becomes 0x80120000.
                        fpgaControlWords[i] = (0x80000000) | ((uint)(addressArray[i]) << 16);
                    }

                    // One returned word is expected per control word; receivedWords must hold at
                    // least controlWordCount entries for the loop below.
                    var receivedWords = FpgaControl.Control(fpgaControlWords, controlWordCount);

                    for (var i = 0; i < controlWordCount; i++)
                    {
                        // Only the low 16 bits of each returned word are kept, in the same order
                        // as addressArray.
                        retVal[i] = (ushort)(receivedWords[i] & 0xFFFF);
                    }
                }
                finally
                {
                    FpgaControl.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }

            return retVal;
        }

        #endregion

        public override void DataWrite(int address, ushort[] data)
        {
            try
            {
                FpgaDataWrite.Open();
                try
                {
                    // The block is handed to the FPGA data-write handler as is; no length or
                    // address check is done here.
                    FpgaDataWrite.Write(address, data);
                }
                finally
                {
                    FpgaDataWrite.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }
        }

        public override ushort[] DataRead(int address, int readLength)
        {
            try
            {
                FpgaDataRead.Open();
                try
                {
                    // The read result is returned after the handler closes, through the finally
                    // block.
                    return FpgaDataRead.Read(address, readLength);
                }
                finally
                {
                    FpgaDataRead.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }
        }

        protected override bool GetFpgaConfigurationStatus()
        {
            try
            {
                FpgaConfiguration.Open();
                try
                {
                    // Overrides the base hook and opens the configuration handler only to read
                    // IsConfigured.
                    return FpgaConfiguration.IsConfigured;
                }
                finally
                {
                    FpgaConfiguration.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }
        }

        #endregion

        #region General

        #region SPI

        private void DoSpiInitInterface(short channel, HadSpiParameters param, bool isContinuousClockEnabled,
                                        bool isRWBitInverted, bool isAddressExtended)
        {
            try
            {
                SpiMaster.Open();
                try
                {
                    // SPI channel numbers are one-based, so channel 1 maps to chip select 0 and
                    // channel 3 to chip select 2. Channel 0 never reaches here because
                    // SpiInitInterface routes it to the FPGA.
                    chipSelect = channel - 1;

                    SpiPeripheralSettings periphSettings;
                    bool periphFound;

                    // When settings already exist for this chip select, that object is modified
                    // and not registered again; a new object is registered only after all of its
                    // fields are set below.
                    if (spiMaster.GetPeripheralSettings(chipSelect) == null)
                    {
                        periphSettings = new SpiPeripheralSettings();
                        periphFound = false;
                    }
                    else
                    {
                        periphSettings = spiMaster.GetPeripheralSettings(chipSelect);
                        periphFound = true;
                    }

                    // SdoActive zero selects three-wire and any other value four-wire; the clock
                    // flag picks continuous or burst mode.
                    periphSettings.Connection = param.SdoActive == 0x00 ? SpiConnection.ThreeWire : SpiConnection.FourWire;
                    periphSettings.ClockMode = isContinuousClockEnabled ? SpiClockMode.Continuous : SpiClockMode.Burst;

                    // Byte order is stored on the shared transaction object, not per peripheral,
                    // so it holds for every later transaction. GetAddressBytes and both
                    // PrepareWriteBuffer overloads read it back. LsbFirst zero maps to
                    // SpiByteFirst.Lsb and any other value to Msb.
                    transactionObj.ReadTransferControl.ByteFirst = param.LsbFirst == 0x00 ? SpiByteFirst.Lsb : SpiByteFirst.Msb;
                    transactionObj.WriteTransferControl.ByteFirst = param.LsbFirst == 0x00 ? SpiByteFirst.Lsb : SpiByteFirst.Msb;

                    // Short instructions are one byte with a 5-bit address mask (0x1F); long ones
                    // are two bytes with a 13-bit mask (0x1FFF).
                    maxAddressRange = param.LongInst == 0x00 ? 0x1F : 0x1FFF;
                    instructionLength = param.LongInst == 0x00 ? 1 : 2;

                    this.isRWBitInverted = isRWBitInverted;
                    this.isAddressExtended = isAddressExtended;
                    // Extended addressing widens the mask by two bits, turning 0x1F into 0x7F and
                    // 0x1FFF into 0x7FFF. GetAddressBytes then leaves out the byte-count field
                    // that would otherwise occupy bits 5 and 6.
                    if (this.isAddressExtended)
                    {
                        maxAddressRange <<= 2;
                        maxAddressRange |= 0x3;
                    }

                    // This class never clears spiInitialized, so after the first initialization
                    // reaches this line every Do* helper accepts calls.
                    spiInitialized = true;

                    if (!periphFound)
                    {
                        SpiMaster.RegisterPeripheral(chipSelect, periphSettings);
                    }
                }
                finally
                {
                    SpiMaster.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }
        }

        private void DoSpiWriteRaw(byte[] writeData)
        {
            if (!spiInitialized)
            {
                throw new SpiInitRequiredException();
            }

            // The 256-byte limit covers the raw buffer alone, since no instruction bytes are
            // added.
            if (writeData.Length > MaxTransactionSize)
            {
                throw new InvalidOperationException("Exceeded allowed transaction size of 256 bytes!");
            }

            try
            {
                SpiMaster.Open();
                try
                {
                    // In LSB-first mode the whole buffer is reversed, so [0x01, 0x02, 0x03] goes
                    // out as [0x03, 0x02, 0x01].
                    var writeBuffer = PrepareWriteBuffer(writeData);

                    // One transfer carries the whole buffer, with chip select held for its bit
                    // count (3 bytes keep it for 24 clocks). The read count is reset to 0 because
                    // transactionObj still holds values from the previous call.
                    transactionObj.TransferCount = 1;
                    transactionObj.WriteTransferControl.ByteCount = (uint)writeBuffer.Length;
                    transactionObj.ChipSelectCount = transactionObj.WriteTransferControl.ByteCount * 8;
                    transactionObj.ReadTransferControl.ByteCount = 0;

                    transactionObj.SetWriteData(writeBuffer);
                    SpiMaster.PerformTransaction(chipSelect, transactionObj);
                }
                finally
                {
                    SpiMaster.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }
        }

        private void DoSpiWrite(short address, byte[] data)
        {
            if (!spiInitialized)
            {
                throw new SpiInitRequiredException();
            }

            // The limit includes the instruction bytes, so with a two-byte instruction at most 254
            // data bytes fit.
            if ((instructionLength + data.Length) > MaxTransactionSize)
            {
                throw new InvalidOperationException("Exceeded allowed transaction size of 256 bytes!");
            }

            try
            {
                SpiMaster.Open();
                try
                {
                    // The buffer holds the write instruction for address, with its byte-count
                    // field taken from data.Length, followed by data, which is reversed in
                    // LSB-first mode.
                    var writeBuffer = PrepareWriteBuffer(address, data);

                    transactionObj.TransferCount = 1;
                    transactionObj.WriteTransferControl.ByteCount = (uint)writeBuffer.Length;
                    transactionObj.ChipSelectCount = transactionObj.WriteTransferControl.ByteCount * 8;
                    transactionObj.ReadTransferControl.ByteCount = 0;

                    transactionObj.SetWriteData(writeBuffer);
                    SpiMaster.PerformTransaction(chipSelect, transactionObj);
                }
                finally
                {
                    SpiMaster.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }
        }

        private void DoSpiWrite(short[] address, byte[] data)
        {
            if (!spiInitialized)
            {
                throw new SpiInitRequiredException();
            }

            // Each address pairs with the data byte at the same index, and each pair is sent as
            // its own framed transfer.
            if (address.Length != data.Length)
            {
                throw new InvalidOperationException("Mismatch in address and data lengths!");
            }

            try
            {
                SpiMaster.Open();
                try
                {
                    // A packet is the instruction bytes plus one data byte: 2 bytes for short
                    // instructions and 3 for long ones.
                    var dataLen = instructionLength + 1;                                                // Data length per packet
                    // MaxTransactionSize / dataLen is already integer division, so the floor
                    // changes nothing. This gives 128 pairs (256 bytes) per transaction for short
                    // instructions and 85 pairs (255 bytes) for long ones.
                    var maxPktCnt = (int)Math.Floor(Convert.ToDecimal(MaxTransactionSize / dataLen));   // Max packet count per transaction
                    var maxByteCnt = maxPktCnt * dataLen;                                               // Max buffer size per transaction
                    // Example: 300 pairs with short instructions need ceil(300 / 128) = 3
                    // transactions of 128, 128 and 44 pairs. Empty arrays give 0 transactions, but
                    // the SPI master is still opened and closed.
                    var numOfTrans = (int)Math.Ceiling(Convert.ToDecimal(data.Length) / Convert.ToDecimal(maxPktCnt));

                    var numOfBytesLeft = data.Length;
                    var numOfBytesToSend = 0;
                    var numOfTransToSend = 0;
                    var numOfBytesSent = 0;
                    var numOfTransSent = 0;
                    var i = 0;

                    for (i = 0; i < numOfTrans; i++)
                    {
                        // Caps this batch at maxByteCnt. In the 300-pair example, 600 bytes exceed
                        // 256, so 256 bytes (128 pairs) go first; the last pass sends 88 bytes (44
                        // pairs).
                        numOfBytesToSend = (numOfBytesLeft * dataLen > maxByteCnt) ? maxByteCnt : numOfBytesLeft * dataLen;
                        numOfBytesSent = numOfBytesToSend / dataLen;
                        numOfTransToSend = (int)Math.Ceiling(Convert.ToDecimal(numOfBytesToSend) / Convert.ToDecimal(dataLen));
                        numOfBytesToSend = numOfTransToSend * dataLen;

                        var writeData = GetWriteTransactionData(address, data, numOfTransSent, numOfTransToSend, dataLen);

                        // The transaction repeats numOfTransToSend transfers of dataLen bytes
                        // each, holding chip select for dataLen*8 clocks per transfer, so each
                        // pair is framed separately.
                        transactionObj.TransferCount = (uint)numOfTransToSend;
                        transactionObj.WriteTransferControl.ByteCount = (uint)dataLen;
                        transactionObj.ReadTransferControl.ByteCount = 0;
                        transactionObj.ChipSelectCount = transactionObj.WriteTransferControl.ByteCount * 8;
                        transactionObj.SetWriteData(writeData);
                        SpiMaster.PerformTransaction(chipSelect, transactionObj);

                        // Both counters count address/data pairs rather than bytes; numOfTransSent
                        // is the start index of the next batch passed to GetWriteTransactionData.
                        numOfBytesLeft = numOfBytesLeft - numOfBytesSent;
                        numOfTransSent = numOfTransSent + numOfBytesSent;
                    }
                }
                finally
                {
                    SpiMaster.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }
        }

        private byte[] DoSpiReadRaw(byte[] writeData, int length)
        {
            if (!spiInitialized)
            {
                throw new SpiInitRequiredException();
            }

            // The limit counts written and read bytes together.
            if ((writeData.Length + length) > MaxTransactionSize)
            {
                throw new InvalidOperationException("Exceeded allowed transaction size of 256 bytes!");
            }

            try
            {
                SpiMaster.Open();
                try
                {
                    var writeBuffer = PrepareWriteBuffer(writeData);

                    transactionObj.TransferCount = 1;
                    transactionObj.WriteTransferControl.ByteCount = (uint)writeBuffer.Length;
                    transactionObj.ReadTransferControl.ByteCount = (uint)length;
                    // The read is delayed by the written bit count so it starts after the write
                    // phase, and chip select spans both phases. For example, 2 written and 4 read
                    // bytes give a delay of 16 and a chip select count of 48.
                    transactionObj.ReadTransferControl.DelayCount = transactionObj.WriteTransferControl.ByteCount * 8;
                    transactionObj.ChipSelectCount = (transactionObj.WriteTransferControl.ByteCount + transactionObj.ReadTransferControl.ByteCount) *
                                                     8;

                    transactionObj.SetWriteData(writeBuffer);
                    SpiMaster.PerformTransaction(chipSelect, transactionObj);

                    var readData = transactionObj.GetReadData();

                    // In LSB-first mode multi-byte results are reversed to match the reversed
                    // write order; a single byte is returned as is.
                    if ((transactionObj.ReadTransferControl.ByteFirst == SpiByteFirst.Lsb) &&
                        (readData.Length > 1))
                    {
                        readData = readData.Reverse().ToArray();
                    }

                    return readData;
                }
                finally
                {
                    SpiMaster.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }
        }

        private byte[] DoSpiRead(short address, int length)
        {
            if (!spiInitialized)
            {
                throw new SpiInitRequiredException();
            }

            if ((instructionLength + length) > MaxTransactionSize)
            {
                throw new InvalidOperationException("Exceeded allowed transaction size of 256 bytes!");
            }

            try
            {
                SpiMaster.Open();
                try
                {
                    // Builds a read instruction with coercion. In LSB-first mode with length 3,
                    // the instruction carries address + 2, the highest address of the range, and
                    // the result is reversed below.
                    var addressBytes = GetAddressBytes(address, length, true, true);

                    transactionObj.TransferCount = 1;
                    transactionObj.WriteTransferControl.ByteCount = (uint)addressBytes.Length;
                    transactionObj.ReadTransferControl.ByteCount = (uint)length;
                    transactionObj.ReadTransferControl.DelayCount = transactionObj.WriteTransferControl.ByteCount * 8;
                    transactionObj.ChipSelectCount = (transactionObj.WriteTransferControl.ByteCount + transactionObj.ReadTransferControl.ByteCount) *
                                                     8;

                    transactionObj.SetWriteData(addressBytes);
                    SpiMaster.PerformTransaction(chipSelect, transactionObj);

                    var readData = transactionObj.GetReadData();

                    if ((transactionObj.ReadTransferControl.ByteFirst == SpiByteFirst.Lsb) &&
                        (readData.Length > 1))
                    {
                        readData = readData.Reverse().ToArray();
                    }

                    return readData;
                }
                finally
                {
                    SpiMaster.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }
        }

        private byte[] DoSpiRead(short[] address)
        {
            if (!spiInitialized)
            {
                throw new SpiInitRequiredException();
            }

            try
            {
                SpiMaster.Open();
                try
                {
                    // Each transfer writes only the instruction bytes and reads one byte back, so
                    // a packet is instructionLength bytes. Up to 256 (short) or 128 (long)
                    // addresses fit per transaction, and the read bytes are not counted against
                    // the limit.
                    var dataLen = instructionLength;                                                // Data length per packet
                    var maxPktCnt = (int)Math.Floor(Convert.ToDecimal(MaxTransactionSize / dataLen));   // Max packet count per transaction
                    var maxByteCnt = maxPktCnt * dataLen;                                               // Max buffer size per transaction
                    // Example: 300 addresses with short instructions need ceil(300 / 256) = 2
                    // transactions of 256 and 44 reads.
                    var numOfTrans = (int)Math.Ceiling(Convert.ToDecimal(address.Length) / Convert.ToDecimal(maxPktCnt));

                    var retData = new byte[address.Length];
                    var numOfBytesToSend = 0;
                    var numOfTransToSend = 0;
                    var numOfBytesSent = 0;
                    var numOfTransSent = 0;
                    var numOfBytesLeft = address.Length;
                    var i = 0;

                    for (i = 0; i < numOfTrans; i++)
                    {
                        numOfBytesToSend = (numOfBytesLeft * dataLen > maxByteCnt) ? maxByteCnt : numOfBytesLeft * dataLen;
                        numOfBytesSent = numOfBytesToSend / dataLen;
                        numOfTransToSend = (int)Math.Ceiling(Convert.ToDecimal(numOfBytesToSend / dataLen));
                        numOfBytesToSend = numOfTransToSend * dataLen;

                        var addressBytes = GetReadTransactionData(address, numOfTransSent, numOfTransToSend, dataLen);

                        transactionObj.TransferCount = (uint)numOfTransToSend;
                        transactionObj.WriteTransferControl.ByteCount = (uint)dataLen;
                        // One byte is read per transfer, delayed until the instruction bits have
                        // been sent; each read is a single byte, so no byte-order reversal is
                        // applied.
                        transactionObj.ReadTransferControl.ByteCount = 1;
                        transactionObj.ReadTransferControl.DelayCount = transactionObj.WriteTransferControl.ByteCount * 8;
                        transactionObj.ChipSelectCount = (transactionObj.WriteTransferControl.ByteCount + transactionObj.ReadTransferControl.ByteCount) * 8;
                        transactionObj.SetWriteData(addressBytes);
                        SpiMaster.PerformTransaction(chipSelect, transactionObj);

                        var readData = transactionObj.GetReadData();

                        // Each batch's bytes are copied in at the index of its first address, so
                        // in the 300-address example the second batch starts at retData[256].
                        Buffer.BlockCopy(readData, 0, retData, numOfTransSent, readData.Length);

                        numOfBytesLeft = numOfBytesLeft - numOfBytesSent;
                        numOfTransSent = numOfTransSent + numOfBytesSent;
                    }

                    return retData;
                }
                finally
                {
                    SpiMaster.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }
        }

        private byte[] DoSpiReadDataStream(short address, int length)
        {
            if (!spiInitialized)
            {
                throw new SpiInitRequiredException();
            }

            try
            {
                SpiMaster.Open();
                try
                {
                    // Unlike DoSpiRead, the address is not coerced, the length is not checked
                    // against the 256-byte limit, and the result is not reversed in LSB-first
                    // mode; bytes come back in the order GetReadData returns them.
                    var addressBytes = GetAddressBytes(address, length, true, false);

                    transactionObj.TransferCount = 1;
                    transactionObj.WriteTransferControl.ByteCount = (uint)addressBytes.Length;
                    transactionObj.ReadTransferControl.ByteCount = (uint)length;
                    transactionObj.ReadTransferControl.DelayCount = transactionObj.WriteTransferControl.ByteCount * 8;
                    transactionObj.ChipSelectCount = (transactionObj.WriteTransferControl.ByteCount + transactionObj.ReadTransferControl.ByteCount) *
                                                     8;

                    transactionObj.SetWriteData(addressBytes);
                    SpiMaster.PerformTransaction(chipSelect, transactionObj);

                    return transactionObj.GetReadData();
                }
                finally
                {
                    SpiMaster.Close();
                }
            }
            catch (ProtocolHandlerConnectException pce)
            {
                throw new BoardConnectionException(pce.Message, pce);
            }
            catch (ProtocolHandlerOpenException poe)
            {
                throw new BoardApiException(poe.Message, poe);
            }
        }

        private byte[] GetReadTransactionData(short[] address, int startIndex, int numOfTransfers, int bytesPerTransfer)
        {
            // Concatenates one read instruction per address from startIndex on, each built for a
            // one-byte read so coercion adds nothing. With short, non-extended instructions and
            // normal R/W polarity, addresses 0x01 and 0x02 become [0x81, 0x82].
            var addressBytes = new byte[numOfTransfers * bytesPerTransfer];
            var addressIndex = 0;
            for (var i = 0; i < numOfTransfers; i++)
            {
                var addrByte = GetAddressBytes(address[startIndex++], 1, true, true);
                for (var j = 0; j < instructionLength; j++)
                {
                    addressBytes[addressIndex++] = addrByte[j];
                }
            }
            return addressBytes;
        }

        private byte[] GetWriteTransactionData(short[] address, byte[] data, int startIndex, int numOfTransfers, int bytesPerTransfer)
        {
            // Builds numOfTransfers packets, each the write instruction for address[startIndex]
            // followed by data[startIndex]. The shared index advances only after the data byte, so
            // both arrays stay aligned. With short instructions and normal R/W polarity, address
            // 0x03 and data 0x55 give [0x03, 0x55].
            var writeData = new byte[numOfTransfers * bytesPerTransfer];
            var dataIndex = 0;
            for (var i = 0; i < numOfTransfers; i++ )
            {
                var addrByte = GetAddressBytes(address[startIndex], 1, false, true);
                for (var j = 0; j < instructionLength; j++)
                {
                    writeData[dataIndex++] = addrByte[j];
                }
                writeData[dataIndex++] = data[startIndex++];
            }
            return writeData;
        }

        private byte[] GetAddressBytes(short address, int dataLength, bool isReadOperation, bool coerceAddressChange)
        {
            var addressBytes = new byte[instructionLength];
            // The byte-count field encodes the transfer length minus one, capped at 3: lengths 1
            // to 4 give 0 to 3, longer lengths give 3, and 0 gives 0.
            var byteCountInstField = (byte)((dataLength > 4) ? 0x03 : (dataLength == 0) ? 0x00 : (dataLength - 1));
            var byteFirstState = transactionObj.WriteTransferControl.ByteFirst;
            var dataIndex = 0;
            if (coerceAddressChange)
            {
                // In LSB-first mode the address moves to the last byte of the range, so address
                // 0x10 with length 3 becomes 0x12; MSB-first leaves it unchanged.
                address = (short)((byteFirstState == SpiByteFirst.Lsb) ? (address + dataLength - 1) : address);
            }
            // Masking keeps the address within the range set at initialization. BitConverter works
            // on the int in machine byte order; on a little-endian machine index 0 is the low byte
            // and index 1 the high byte.
            var addrArray = BitConverter.GetBytes(address & maxAddressRange);

            if (instructionLength > 1)
            {
                // For two-byte instructions, the low address byte goes to index 1 in LSB-first
                // mode and index 0 otherwise. The index then flips, so the instruction byte, with
                // the high address bits, count field and R/W bit, takes the other slot.
                dataIndex = (byte)((byteFirstState == SpiByteFirst.Lsb) ? 1 : 0);
                addressBytes[dataIndex] = addrArray[0];
                dataIndex ^= 1;
            }

            // Extended addresses fill up to 7 bits, so no count field is added. Otherwise the
            // count sits in bits 5 and 6 above a 5-bit address: short instruction, address 0x05,
            // length 2 gives 0x20 | 0x05 = 0x25.
            if (isAddressExtended)
            {
                addressBytes[dataIndex] = addrArray[instructionLength - 1];
            }
            else
            {
                addressBytes[dataIndex] = (byte)((byteCountInstField << 5) | (addrArray[instructionLength - 1]));
            }

            // With normal polarity a read sets bit 7 (0x25 becomes 0xA5) and a write leaves it
            // clear; inverted polarity sets it for writes instead.
            if (isRWBitInverted)
            {
                addressBytes[dataIndex] = isReadOperation ? addressBytes[dataIndex] : (byte)(addressBytes[dataIndex] | RWBit);
            }
            else
            {
                addressBytes[dataIndex] = isReadOperation ? (byte)(addressBytes[dataIndex] | RWBit) : addressBytes[dataIndex];
            }

            return addressBytes;
        }

        private byte[] PrepareWriteBuffer(short address, byte[] data)
        {
            // Instruction bytes come first and then data; in LSB-first mode only the data is
            // reversed. Short instruction, address 0x04, data [0x11, 0x22], LSB-first: the address
            // is coerced to 0x05, the instruction is 0x25, and the buffer is [0x25, 0x22, 0x11].
            var writeBuffer = new byte[data.Length + instructionLength];
            var byteFirstState = transactionObj.WriteTransferControl.ByteFirst;
            var addressBytes = GetAddressBytes(address, data.Length, false, true);
            var dataIndex = addressBytes.Length;

            for (var i = 0; i < instructionLength; i++)
            {
                writeBuffer[i] = addressBytes[i];
            }

            if (byteFirstState == SpiByteFirst.Lsb)
            {
                for (var i = (data.Length - 1); i >= 0; i--)
                {
                    writeBuffer[dataIndex++] = data[i];
                }
            }
            else
            {
                for (var i = 0; i < data.Length; i++)
                {
                    writeBuffer[dataIndex++] = data[i];
                }
            }
            return writeBuffer;
        }

        private byte[] PrepareWriteBuffer(byte[] data)
        {
            // Returns a new buffer, reversed in LSB-first mode and copied in order otherwise;
            // empty input yields an empty buffer.
            var writeBuffer = new byte[data.Length];
            var byteFirstState = transactionObj.WriteTransferControl.ByteFirst;
            var dataIndex = 0;

            if (byteFirstState == SpiByteFirst.Lsb)
            {
                for (var i = (data.Length - 1); i >= 0; i--)
                {
                    writeBuffer[dataIndex++] = data[i];
                }
            }
            else
            {
                for (var i = 0; i < data.Length; i++)
                {
                    writeBuffer[dataIndex++] = data[i];
                }
            }

            return writeBuffer;
        }

        #endregion

        #endregion

        #region Sdp File Data

        #region Constants

        /// <summary>
        /// The FPGA chip select number.
        /// </summary>
        private const short FpgaChipSelect = 0;

        /// <summary>
        /// The maximum allowed transaction size.
        /// </summary>
        private const int MaxTransactionSize = 256;

        /// <summary>
        /// The mask for the R/W bit in the instruction byte.
        /// </summary>
        private const byte RWBit = 0x80;

        #endregion

        #region Private Members

        /// <summary>
        /// The FPGA configuration handler
        /// </summary>
        private FpgaConfigurationHandler fpgaConfiguration;

        /// <summary>
        /// The FPGA control handler
        /// </summary>
        private FpgaControlHandler fpgaControl;

        /// <summary>
        /// The FPGA data read handler
        /// </summary>
        private FpgaDataReadHandler fpgaDataRead;

        /// <summary>
        /// The FPGA data write handler
        /// </summary>
        private FpgaDataWriteHandler fpgaDataWrite;

        /// <summary>
        /// The data read handler for the FIFO.
        /// </summary>
        private FifoDataReadHandler fifoDataReader;

        /// <summary>
        /// The firmware handler.
        /// </summary>
        private SdpFirmwareHandler firmwareHandler;

        /// <summary>
        /// The system handler.
        /// </summary>
        private SdpSystemHandler systemHandler;

        /// <summary>
        /// The core SPI transaction object.
        /// </summary>
        private readonly SpiTransaction transactionObj = new SpiTransaction(SpiMode.Buffer);

        /// <summary>
        /// The SPI master handler.
        /// </summary>
        private SpiMaster spiMaster;

        /// <summary>
        /// Indicates whether the SPI port has been initialized or not.
        /// </summary>
        private bool spiInitialized = false;

        /// <summary>
        /// Indicates if the SPI operations should be forwarded to the FPGA or not.
        /// </summary>
        private bool forwardSpiToFpga = false;

        /// <summary>
        /// Holds the chip selected number for the connected SPI peripheral.
        /// </summary>
        private int chipSelect;

        /// <summary>
        /// The SPI instruction length specified by LongInst.
        /// </summary>
        private int instructionLength = 1;

        /// <summary>
        /// The maximum address range based on the setting of LongInst.
        /// </summary>
        private int maxAddressRange = 0x1F;

        /// <summary>
        /// Active high to indicate the R/W bit is inverted.
        /// </summary>
        private bool isRWBitInverted = false;

        /// <summary>
        /// Active high to indicate the the extended address is enabled.
        /// </summary>
        private bool isAddressExtended = false;

        #endregion

        #endregion
    }
}
