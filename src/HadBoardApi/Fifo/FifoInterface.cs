using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using HadBoardApi.HadBoardExceptions;

namespace HadBoardApi.Fifo
{
    /// <summary>
    /// The static wrapper class for the FifoInterface.dll.
    /// </summary>
    internal static class FifoInterface
    {
        /// <summary>
        /// Every DllImport below binds to this file name; all native calls return 1 on success, and
        /// each wrapper method treats any other value as a status code.
        /// </summary>
        private const string FifoDllName = "FIFOInterface.dll";

        #region Result constants

        /// <summary>
        /// Negative result codes returned by the native functions. Only the ones compared below
        /// turn into exceptions.
        /// </summary>
        private const int ERRNODEVICES = -1;                /* No devices found */
        private const int ERRDEVICE = -2;                   /* Selected device not found */
        private const int ERRSTATUS = -32;                  /* FIFO_GetFIFOFullFlag() Error */
        private const int ERRFIFOFILL = -33;                /* FIFO_FillFIFO() Error */
        private const int ERRFIFOFINISH = -34;              /* FIFO_FillNoSuspendFinish() Error */
        private const int ERRFIFOCAPTURE = -35;             /* FIFO_CaptureFIFO() Error */
        private const int ERRSPIINIT = -39;                 /* SPI_Init() Error. GPIOs contain invalid value */
        private const int ERRSPINEEDINIT = -40;             /* SPI_Write not done before SPI_Read. */
        private const int ERRSPIREAD = -41;                 /* SPI_Read() Error */
        private const int ERRSPIWRITE = -42;                /* SPI_Write() Error */
        private const int ERRSPIMESSAGE = -43;              /* SPI_Read() return with extra bytes of information */
        private const int ERRSETOUTPUTWIDTH = -45;          /* There was an error in setting the output width */
        private const int ERRFILENOTFOUND = -47;            /* Unable to configure possibly incorrect file path */
        private const int ERRSETCONFIGURE = -48;            /* There was an error in configuring the board */
        private const int ERRCTRLUSB = -49;                 /* There was an error in controling board USB's GPIO pins */

        #endregion

        #region FIFO functions

        #region Basic Info functions

        [DllImport(FifoDllName, EntryPoint = "FindDevices")]
        private static extern short _FindDevices();

        [DllImport(FifoDllName, EntryPoint = "GetDeviceNameOf")]
        private static extern void _GetDeviceNameOf(short index, StringBuilder name);

        [DllImport(FifoDllName, EntryPoint = "GetDeviceName")]
        private static extern void _GetDeviceName(StringBuilder name);

        [DllImport(FifoDllName, EntryPoint = "SetDeviceName")]
        private static extern short _SetDeviceName(StringBuilder name);

        [DllImport(FifoDllName, EntryPoint = "BoardVersion")]
        private static extern int _BoardVersion(StringBuilder str);

        [DllImport(FifoDllName, EntryPoint = "Version")]
        private static extern short _Version(short index);

        [DllImport(FifoDllName, EntryPoint = "FWVersion")]
        private static extern int _FWVersion(short index, StringBuilder str);

        [DllImport(FifoDllName, EntryPoint = "ControlUSB_IO")]
        private static extern int _ControlUSB_IO(
            short usb1, short usb2, short usb3, short usb4, short usb5);

        #endregion

        #region SPI Functions

        [DllImport(FifoDllName, EntryPoint = "SPI_InitFW")]
        private static extern int _SPI_InitFW(short channel, ref HadSpiParameters param);

        [DllImport(FifoDllName, EntryPoint = "SPI_InitChannel")]
        private static extern int _SPI_InitChannel(ref HadSpiParameters param);

        [DllImport(FifoDllName, EntryPoint = "SPI_Read")]
        private static extern int _SPI_Read(short address, ref byte data, int length);

        [DllImport(FifoDllName, EntryPoint = "SPI_Write")]
        private static extern int _SPI_Write(short address, ref byte data, int length);

        [DllImport(FifoDllName, EntryPoint = "SPI_ReadRaw")]
        private static extern int _SPI_ReadRaw(ref byte writeData, int writeLength, ref byte readData, int readLength);

        [DllImport(FifoDllName, EntryPoint = "SPI_WriteRaw")]
        private static extern int _SPI_WriteRaw(ref byte writeData, int writeLength);

        #endregion

        #region FPGA Configuration

        [DllImport(FifoDllName, EntryPoint = "FPGAConfigure")]
        private static extern int _FPGA_Configure(StringBuilder filename);

        [DllImport(FifoDllName, EntryPoint = "SelectOutputWidth")]
        private static extern int _SelectOutputWidth(short mode);

        [DllImport(FifoDllName, EntryPoint = "GetFIFOFullFlag")]
        private static extern int _GetFIFOFullFlag(ref short full, short fifoChannel);

        #endregion

        #region FIFO capture functions

        [DllImport(FifoDllName, EntryPoint = "FillNoSuspend")]
        private static extern int _FillNoSuspend(int delay);


        [DllImport(FifoDllName, EntryPoint = "FillNoSuspendFinish")]
        private static extern int _FillNoSuspendFinish();

        [DllImport(FifoDllName, EntryPoint = "CaptureFIFO")]
        private static extern int _CaptureFIFO(ref int data, int numSamples, short fifoChannel);

        [DllImport(FifoDllName, EntryPoint = "CaptureFIFO_Bytes")]
        private static extern int _CaptureFIFO_Bytes(ref byte data, int numBytes, short fifoChannel);

        #endregion

        #endregion

        #region Public members

        /// <summary>
        /// Retrieves the DLL version.
        /// </summary>
        /// <returns>The DLL version.</returns>
        public static Version GetDllVersion()
        {
            // Each call asks for one version component by index 0 to 3. System.Version throws
            // ArgumentOutOfRangeException if any returned component is negative.
            return new Version(_Version(0), _Version(1), _Version(2), _Version(3));
        }

        /// <summary>
        /// Retrieves the device names for each recognized HAD board.
        /// </summary>
        public static string[] FindHardware()
        {
            // Returns a count, or a negative error code. Zero or negative gives an empty array
            // rather than an exception.
            short numDevices = _FindDevices();
            if (numDevices > 0)
            {
                string[] nameArray = new string[numDevices];
                for (short deviceCounter = 0; deviceCounter < numDevices; deviceCounter++)
                {
                    nameArray[deviceCounter] = GetDeviceNameOf(deviceCounter);
                }
                return nameArray;
            }
            return new string[0];
        }

        /// <summary>
        /// Retrieves the device name for the device with the given index.
        /// </summary>
        /// <param name="index">The index of the device.</param>
        public static string GetDeviceNameOf(short index)
        {
            // The native call writes the name into this buffer, so its capacity of 256 sets the
            // size passed to native code.
            StringBuilder stringBuilder = new StringBuilder(256);
            _GetDeviceNameOf(index, stringBuilder);
            return stringBuilder.ToString();
        }


        /// <summary>
        /// Retrieves the device name for the currently selected device.
        /// </summary>
        public static string GetDeviceName()
        {
            StringBuilder stringBuilder = new StringBuilder(256);
            _GetDeviceName(stringBuilder);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Sets the device name for the currently selected device.
        /// </summary>
        /// <param name="name">The name of the device to select.</param>
        public static void SetDeviceName(string name)
        {
            StringBuilder stringBuilder = new StringBuilder(name);
            // The short result is widened to int. Only the shared connection and SPI codes throw.
            HadExceptionWrapper(_SetDeviceName(stringBuilder));
        }

        /// <summary>
        /// Retrieves the version of the HAD board's hardware.
        /// </summary>
        public static string GetBoardVersion()
        {
            StringBuilder str = new StringBuilder(256);
            int status = _BoardVersion(str);
            // Here every non-1 status throws BoardConnectionException, including the codes
            // HadExceptionWrapper would map.
            if (status == 1)
            {
                return str.ToString();
            }

            throw new BoardConnectionException(
                "Board connection exception thrown.", status, "USB cable possibly disconnected!");
        }

        /// <summary>
        /// Retrieves the firmware version of the HAD board.
        /// </summary>
        public static string GetFirmwareVersion()
        {
            string result = string.Empty;
            string fwVersion = string.Empty;
            string fwString = string.Empty;
            string fwSubVersion = string.Empty;

            int firstIndexOf = 0, secondIndexOf = 0, thirdIndexOf = 0;

            Regex checkDigit = new Regex(@"\d");

            StringBuilder str = new StringBuilder(256);
            int status = _FWVersion(2, str);
            if (status == 1)
            {
                fwVersion = str.ToString();
                firstIndexOf = fwVersion.IndexOf(".", 0);
                secondIndexOf = fwVersion.IndexOf(".", firstIndexOf + 1);
                thirdIndexOf = fwVersion.IndexOf(".", secondIndexOf + 1);
                // Expects at least three dots followed by at least one character; shorter text
                // makes Substring throw ArgumentOutOfRangeException.
                fwString = fwVersion.Substring(0, thirdIndexOf + 2);
                result = fwString;

                if (fwVersion.Length > thirdIndexOf + 2)
                {
                    fwSubVersion = fwVersion.Substring(thirdIndexOf + 2, 1);
                    // Checks whether the firmware version has sub-version
                    if (checkDigit.IsMatch(fwSubVersion))
                    {
                        result = fwString + fwSubVersion;
                    }
                }

                return result;
            }

            // Any status other than the three shared codes returns the empty string without an
            // exception.
            HadExceptionWrapper(status);

            return result;

        }

        /// <summary>
        /// Control usb action
        /// </summary>
        /// <param name="usb1">1 to turn on USB1, 0 to turn off USB1.</param>
        /// <param name="usb2">1 to turn on USB2, 0 to turn off USB2.</param>
        /// <param name="usb3">1 to turn on USB3, 0 to turn off USB3.</param>
        /// <param name="usb4">1 to turn on USB4, 0 to turn off USB4.</param>
        /// <param name="usb5">1 to turn on USB5, 0 to turn off USB5.</param>
        public static void ControlUsbIO(
            short usb1, short usb2, short usb3, short usb4, short usb5)
        {
            int status = _ControlUSB_IO(usb1, usb2, usb3, usb4, usb5);
            if (status != 1)
            {
                // The shared connection and SPI codes are checked first, then this method's own
                // code. Any other non-1 value returns without an exception.
                HadExceptionWrapper(status);
                if (status == ERRCTRLUSB)
                {
                    throw new BoardApiException(
                        "Board API exception thrown.", status,
                        "Error in _ControlUSB_IO(), possibly incorrect input parameters.");
                }
            }
        }

        /// <summary>
        /// Initializes SPI Firmware to given Chip select and HADSpiParameters
        /// </summary>
        /// <param name="channel">The chip select channel in which data will be transferred.</param>
        /// <param name="param">The class that contains SPI parameters mode, data input and output edge.</param>
        public static void SpiInitFirmware(short channel, HadSpiParameters param)
        {
            int status = _SPI_InitFW(channel, ref param);
            if (status != 1)
            {
                HadExceptionWrapper(status);
                if (status == ERRSPIINIT)
                {
                    throw new BoardApiException(
                        "Board API exception thrown.", status,
                        "Error in _SPI_Init(), possibly incorrect input parameters.");
                }
            }
        }

        /// <summary>
        /// Initialize the 5th chip select line for SPI to different types of load register or different 
        /// word lengths(with the exception of AD 5300 which only supports 16-bits).
        /// </summary>
        /// <param name="param">The class that contains SPI parameters mode, data input and output edge.</param>
        public static void SpiInitChannel(HadSpiParameters param)
        {
            int status = _SPI_InitChannel(ref param);
            if (status != 1)
            {
                HadExceptionWrapper(status);
                // Here only ERRSPIWRITE gets the method-specific exception; ERRSPIINIT falls
                // through without one.
                if (status == ERRSPIWRITE)
                {
                    throw new BoardApiException(
                        "Board API exception thrown.", status,
                        "Error in _SPI_InitChannel(), possibly incorrect input parameters.");
                }
            }
        }

        /// <summary>
        /// Read data from the board's FIFO channel
        /// </summary>
        /// <param name="address">The source address of the data to be read.</param>
        /// <param name="length">The length of the data to be read.</param>
        public static byte[] SpiRead(short address, int length)
        {
            byte[] data = new byte[length];

            // ref data[0] passes the address of the array's first element, so the native side
            // writes up to data.Length bytes straight into it. length must be at least 1, or
            // data[0] throws IndexOutOfRangeException.
            int status = _SPI_Read(address, ref data[0], data.Length);
            if (status == 1)
            {
                return data;
            }
            else
            {
                HadExceptionWrapper(status);
                if (status == ERRSPIREAD)
                {
                    throw new BoardApiException(
                        "Board API exception thrown.", status,
                        "Error in _SPI_Read(), possibly incorrect input parameters.");
                }
                if (status == ERRSPIMESSAGE)
                {
                    throw new BoardApiException(
                        "Board API exception thrown.", status,
                        "Error in _SPI_Read(), possibly incorrect input parameters.");
                }
                return data;
            }
        }

        /// <summary>
        /// Writes data to the board's FIFO channel
        /// </summary>
        /// <param name="address">The destination address to which the data is written.</param>
        /// <param name="data">The array of bytes that is to be written.</param>
        public static void SpiWrite(short address, byte[] data)
        {
            // data must be non-empty, since data[0] is taken to pass the buffer address.
            int status = _SPI_Write(address, ref data[0], data.Length);
            if (status != 1)
            {
                HadExceptionWrapper(status);
                if (status == ERRSPIWRITE)
                {
                    throw new BoardApiException(
                        "Board API exception thrown.", status,
                        "Error in _SPI_Write(), possibly incorrect input parameters.");
                }
            }
        }

        /// <summary>
        /// Reads a raw input inputs to the fifo board's FIFO channel.
        /// </summary>
        /// <param name="writeData">The data to be written - usually target address and reg_rw</param>
        /// <param name="readLength">The length of the data to read</param>
        public static byte[] SpiReadRaw(byte[] writeData, int readLength)
        {
            byte[] data = new byte[readLength];

            // Both arrays must be non-empty for the ref data[0] arguments to be valid.
            int status = _SPI_ReadRaw(ref writeData[0], writeData.Length, ref data[0], data.Length);
            if (status == 1)
            {
                return data;
            }
            else
            {
                HadExceptionWrapper(status);
                if (status == ERRSPIREAD)
                {
                    throw new BoardApiException(
                        "Board API exception thrown.", status,
                        "Error in _SPI_ReadRaw(), possibly incorrect input parameters.");
                }
                if (status == ERRSPIMESSAGE)
                {
                    throw new BoardApiException(
                        "Board API exception thrown.", status,
                        "Error in _SPI_ReadRaw(), possibly incorrect input parameters.");
                }
                return data;
            }
        }

        /// <summary>
        /// Writes a raw input inputs to the fifo board's FIFO channel.
        /// </summary>
        /// <param name="writeData">The data to be written - usually target address and reg_rw</param>
        public static void SpiWriteRaw(byte[] writeData)
        {
            int status = _SPI_WriteRaw(ref writeData[0], writeData.Length);
            if (status != 1)
            {
                HadExceptionWrapper(status);
                if (status == ERRSPIWRITE)
                {
                    throw new BoardApiException(
                        "Board API exception thrown.", status,
                        "Error in _SPI_WriteRaw(), possibly incorrect input parameters.");
                }
            }
        }

        /// <summary>
        /// Configures the DSP Board's FPGA with the .bit file defined by the filepath.
        /// </summary>
        /// <param name="filePath">The file path to the .bit file that contains the FPGA
        /// configuration code for the DSP Board.</param>
        public static void ConfigureFpga(string filePath)
        {
            StringBuilder filename = new StringBuilder(filePath);
            int status = _FPGA_Configure(filename);
            if (status != 1)
            {
                HadExceptionWrapper(status);
                if (status == ERRFILENOTFOUND)
                {
                    throw new BoardApiException(
                        "Board API exception thrown.", status,
                        "Possibly incorrect file name.");
                }
                if (status == ERRSETCONFIGURE)
                {
                    throw new BoardApiException(
                        "Board API exception thrown.", status,
                        "Error in _FPGA_Configure().");
                }
            }
        }

        /// <summary>
        /// This function selects the output width of the data recieved from FIFO
        /// </summary>
        /// <param name="mode">Set to 1 for 16-bits output, and 2 for concatenated 32-bits output.</param>
        public static void SelectOutputWidth(short mode)
        {
            // Mode 1 selects 16-bit output and 2 selects concatenated 32-bit output; other values
            // are passed through unchecked.
            int status = _SelectOutputWidth(mode);
            if (status != 1)
            {
                HadExceptionWrapper(status);
                if (status == ERRSETOUTPUTWIDTH)
                {
                    throw new BoardApiException(
                        "Board API exception thrown.", status,
                        "Error in _SelectOutputWidth().");
                }
            }
        }

        /// <summary>
        /// Configures the board to fill the FIFO.
        /// </summary>
        public static void FillFifos()
        {
            // A delay of 0 is passed to the native fill call.
            int status = _FillNoSuspend(0);
            if (status != 1)
            {
                HadExceptionWrapper(status);
                if (status == ERRFIFOFILL)
                {
                    throw new BoardApiException(
                        "Board API exception thrown.", status,
                        "Error in _FillNoSuspend().");
                }
            }
        }

        /// <summary>
        /// Checks if the FIFO on a FIFO board is full.
        /// </summary>
        /// <param name="fifoChannel">The target FIFO channel to check.</param>
        /// <returns></returns>
        public static bool GetFifoFullFlag(short fifoChannel)
        {
            short result = 0;
            int status = _GetFIFOFullFlag(ref result, fifoChannel);
            // The flag is derived before the status is checked. If the native call leaves result
            // untouched, it stays 0 and reads as not full.
            bool fifoFullFlag = result == 1;

            if (status == 1)
                return fifoFullFlag;

            HadExceptionWrapper(status);
            if (status == ERRSTATUS)
            {
                throw new BoardApiException(
                    "Board API exception thrown.", status,
                    "Error in _GetFifoFullFlag().");
            }
            return fifoFullFlag;
        }

        /// <summary>
        /// Captures 16-bit data from the selected FIFO channel that had already
        /// been filled by the desired number of samples.
        /// </summary>
        /// <param name="data">Array of 16-bit FIFO sample values returned from the caller method.</param>
        /// <param name="numWords">The number of 16-bit FIFO samples to collect from the board.</param>
        /// <param name="fifoChannel">The FIFO channel to read (0 or 1)</param>
        public static void CaptureFifoWords(ushort[] data, int numWords, short fifoChannel)
        {
            // The fill started by FillFifos has to be finished before the FIFO can be captured. If
            // finishing fails, no capture is attempted.
            int status = _FillNoSuspendFinish();
            if (status == 1)
            {
                // The buffer holds at least one element so that ref samples[0] is valid when
                // numWords is 0. The native side fills 32-bit ints, and only the low 16 bits of
                // each are kept, e.g. 0x0001ABCD becomes 0xABCD.
                int[] samples = new int[Math.Max(numWords, 1)];
                status = _CaptureFIFO(ref samples[0], numWords, fifoChannel);
                // Copies no more than the caller's array holds. The copy runs before the status
                // check, so data is overwritten even when the capture then fails.
                int count = Math.Min(numWords, data.Length);
                for (int sampleCounter = 0; sampleCounter < count; sampleCounter++)
                {
                    data[sampleCounter] = (ushort)samples[sampleCounter];
                }
                if (status != 1)
                {
                    HadExceptionWrapper(status);
                    if (status == ERRFIFOCAPTURE)
                    {
                        throw new BoardApiException(
                            "Board API exception thrown.", status,
                            "Error in _CaptureFIFO().");
                    }
                }
            }
            else
            {
                HadExceptionWrapper(status);
                if (status == ERRFIFOFINISH)
                {
                    throw new BoardApiException(
                        "Board API exception thrown.", status,
                        "Error in _FillNoSuspendFinish().");
                }
            }
        }

        /// <summary>
        /// Captures 8-bit data from the selected FIFO channel that had already
        /// been filled by the desired number of samples.
        /// </summary>
        /// <param name="data">Array of 8-bit FIFO sample values returned from the caller method.</param>
        /// <param name="numBytes">The number of 8-bit FIFO samples to collect from the board.</param>
        /// <param name="fifoChannel">The FIFO channel to read (0 or 1)</param>
        public static void CaptureFifoData(byte[] data, int numBytes, short fifoChannel)
        {
            int status = _FillNoSuspendFinish();
            if (status == 1)
            {
                // The native side writes straight into the caller's array, so data must hold at
                // least numBytes bytes and at least one element, or data[0] throws.
                status = _CaptureFIFO_Bytes(ref data[0], numBytes, fifoChannel);
                if (status != 1)
                {
                    HadExceptionWrapper(status);
                    if (status == ERRFIFOCAPTURE)
                    {
                        throw new BoardApiException(
                            "Board API exception thrown.", status,
                            "Error in _CaptureFIFO_Bytes().");
                    }
                }
            }
            else
            {
                HadExceptionWrapper(status);
                if (status == ERRFIFOFINISH)
                {
                    throw new BoardApiException(
                        "Board API exception thrown.", status,
                        "Error in _FillNoSuspendFinish().");
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// This helper method is used to throw exceptions when necessary. Not all exceptions are being
        /// checked by this method, other exceptions will be handled accordingly.
        /// </summary>
        /// <param name="result">The value returned from the API, indicating the desired state of the board.</param> 
        private static void HadExceptionWrapper(int result)
        {
            // Throws only for the three codes shared by all native calls. It returns for every
            // other value, including 1, so callers check their own method-specific code after
            // calling it.
            if (result == ERRNODEVICES)
            {
                throw new BoardConnectionException(
                     "Board connection exception thrown.",
                     result, "No devices were found. USB cable possibly disconnected!");
            }

            if (result == ERRDEVICE)
            {
                throw new BoardConnectionException(
                    "Board connection exception thrown.",
                    result, "Selected device not found. USB cable possibly disconnected!");
            }

            if (result == ERRSPINEEDINIT)
            {
                throw new SpiInitRequiredException(
                    "SPI initialization required exception thrown.",
                    result, "Possibly board disconnected.");
            }
        }

        #endregion
    }
}
