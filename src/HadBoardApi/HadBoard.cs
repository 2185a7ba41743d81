using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using HadBoardApi.Fifo;
using HadBoardApi.HadSdp;
using HadSdpSupport;
using HadSdpSupport.Boards;

namespace HadBoardApi
{
    /// <summary>
    /// Represents a HAD board.
    /// </summary>
    public abstract class HadBoard
    {
        /// <summary>
        /// Handles firmware update event.
        /// </summary>
        [Obsolete("THIS EVENT IS DEPRECATED AND WILL NOT BE USED ON FUTURE VERSIONS.")]
        public static event EventHandler NeedsFirmwareUpdate;

        #region Properties

        /// <summary>
        /// Gets the current, selected HAD board.
        /// </summary>
        public static HadBoard Board { get; private set; }

        /// <summary>
        /// Indicates whether all required firmware versions are
        /// already present on the selected board.
        /// </summary>
        [Obsolete("THIS PROPERTY IS DEPRECATED AND WILL NOT BE USED ON FUTURE VERSIONS.")]
        public static bool CheckForFirmwareVersionUpdate { get; set; }

        /// <summary>
        /// Gets the collection of available HAD boards.
        /// </summary>
        public static IEnumerable<HadBoard> Boards
        {
            // Returns the live list rather than a copy. A later FindBoards clears and refills what
            // earlier callers see, and a List enumeration in progress while that happens throws
            // InvalidOperationException.
            get { return boards; }
        }

        /// <summary>
        /// Gets the number of available HAD boards.
        /// </summary>
        public static int BoardCount
        {
            get { return boards.Count; }
        }

        /// <summary>
        /// Gets the index of the currently selected HAD board.
        /// </summary>
        public static int BoardIndex
        {
            get
            {
                // 0 is returned both for the first board and when nothing is selected, which
                // includes an empty collection. Check BoardCount or Board itself to tell these
                // cases apart.
                int index = 0;
                if (Board != null)
                {
                    // Board is only ever assigned from this list, so IndexOf finds it unless
                    // FindBoards has cleared the list and is still running.
                    index = boards.IndexOf(Board);
                }
                return index;
            }
        }

        /// <summary>
        /// Gets or sets the current compatibility to design different types
        /// of HAD boards.
        /// </summary>
        public static CompatibilityFlags Compatibility
        {
            // Takes effect only on the next FindBoards call; boards already in the collection
            // stay. With no flags set, FindBoards finds nothing and Board becomes null.
            get { return compatibility; }
            set { compatibility = value; }
        }

        /// <summary>
        /// Gets or sets the current name of the HAD board.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets the identifier of the full instance of the HAD board.
        /// </summary>
        public string InstanceID { get; private set; }

        /// <summary>
        /// Indicates whether the FPGA firmware is configured on the HAD board.
        /// </summary>
        public bool IsFpgaConfigured
        {
            // Each read asks the board through the abstract method; the result is not cached.
            get { return GetFpgaConfigurationStatus(); }
        }

        /// <summary>
        /// Gets a value indicating whether the HAD board provides access to
        /// a HAD SDP interface.
        /// </summary>
        public bool HasSdpInterface
        {
            get { return SdpInterface != null; }
        }

        /// <summary>
        /// Gets a reference to the HAD board's HAD SDP interface if it provides one,
        /// otherwise <c>null</c> is stored.
        /// </summary>
        public virtual ISdpInterface SdpInterface
        {
            // The base class offers no SDP interface, so HasSdpInterface is false unless a
            // subclass overrides this.
            get { return null; }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="HadBoard"/> class.
        /// </summary>
        /// <param name="instanceID">The identifier of the full instance of the HAD board.</param>
        protected internal HadBoard(string instanceID)
        {
            // Stored exactly as given. SelectBoard(string) later matches against this value.
            this.InstanceID = instanceID;
        }

        #region Methods

        /// <summary>
        /// Retrieves all available HAD boards.
        /// </summary>
        public static void FindBoards()
        {
            // Accepts every board, subject only to the compatibility flags.
            FindBoards(board => true);
        }

        /// <summary>
        /// Retrieves all available HAD boards with the given names.
        /// </summary>
        /// <param name="names">The array of board names to compare with the
        /// available boards.</param>
        public static void FindBoards(params string[] names)
        {
            // Names are compared with default string equality, which is exact and case-sensitive.
            // An empty names array admits no board.
            FindBoards(board => names.Contains(board.Name));
        }

        /// <summary>
        /// Retrieves all available HAD boards whose name passes the
        /// specified filter.
        /// </summary>
        /// <param name="filter">The filter to compare with the available boards.</param>
        public static void FindBoards(Predicate<HadBoard> filter)
        {
            // Clearing first makes each search replace the collection instead of appending to it.
            // Board keeps pointing at the previous selection until the assignment at the end of
            // this method.
            boards.Clear();

            // FIFO boards are added before HadSdp boards, so they always get the lower indices.
            // Index-based selection and BoardIndex depend on this order.
            if (CheckCompatibility(CompatibilityFlags.Fifo))
            {
                FindFifoBoards(filter);
            }

            if (CheckCompatibility(CompatibilityFlags.HadSdp))
            {
                FindHadSdpBoards(filter);
            }

            // The previous selection is discarded even if that board is still attached. Board
            // becomes the first board that passed the filter, or null when none did.
            Board = boards.FirstOrDefault();
        }

        /// <summary>
        /// Selects the HAD board identified by the given identifier.
        /// </summary>
        /// <param name="instanceID">The identifier that enables the HAD board
        /// to be unambiguously identified.</param>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="instanceID"/> is a null reference.
        /// </exception>
        public static void SelectBoard(string instanceID)
        {
            bool found = false;
            if (instanceID != null)
            {
                foreach (HadBoard board in HadBoard.Boards)
                {
                    // Comparison is ordinal and case-sensitive, and the first board with a
                    // matching identifier wins.
                    if (board.InstanceID.Equals(instanceID))
                    {
                        Board = board;
                        found = true;
                        break;
                    }
                }

                // On failure the current selection is left unchanged.
                if (!found)
                {
                    throw new InvalidOperationException(
                        "A board with the given instance identifier was not found in the collection.");
                }
            }
            else
            {
                throw new ArgumentNullException(
                    "instanceID", "The given instance identifier must not be null.");
            }
        }
        
        /// <summary>
        /// Selects the HAD board at the specified zero-based index.
        /// </summary>
        /// <param name="index">The zero-based index at which the HAD
        /// board should be selected.</param>
        public static void SelectBoard(int index)
        {
            // This also rejects every index when the collection is empty. The selection is
            // unchanged when this throws.
            if (index < 0 || index >= boards.Count)
            {
                throw new ArgumentOutOfRangeException(
                    "index", index, "The given board index is out of range.");
            }

            Board = boards[index];
        }

        /// <summary>
        /// Gets the identifier of the full instance of the specified HAD board.
        /// </summary>
        /// <param name="index">The zero-based index of the HAD board.</param>
        public static string GetInstanceID(int index)
        {
            string instanceID = string.Empty;
            // The initial empty string is never returned, because the else branch always throws.
            if (index >= 0 && index < boards.Count)
            {
                instanceID = boards[index].InstanceID;
            }
            else
            {
                throw new ArgumentOutOfRangeException(
                    "index", index, "The given board index is out of range.");
            }
            return instanceID;
        }

        /// <summary>
        /// Retrieves the DLL version of the currently selected HAD board.
        /// </summary>
        public abstract string GetDLLVersion();

        /// <summary>
        /// Retrieves the firmware version of the currently selected HAD board.
        /// </summary>
        public abstract string GetFirmwareVersion();

        /// <summary>
        /// Initializes the SPIMOSI and SPIMISO signals of the currently selected HAD board.
        /// </summary>
        /// <param name="channel">The chip select channel in which data will be transferred.</param>
        /// <param name="param">The class that contains SPI parameters mode, data input and output edge.</param>
        public void SpiInitInterface(short channel, HadSpiParameters param)
        {
            // The omitted options default to false: continuous clock off, R/W bit not inverted,
            // and 8-bit addresses.
            SpiInitInterface(channel, param, false, false, false);
        }

        /// <summary>
        /// Initializes the SPIMOSI and SPIMISO signals of the currently selected HAD board.
        /// </summary>
        /// <param name="channel">The chip select channel in which data will be transferred.</param>
        /// <param name="param">The class that contains SPI parameters mode, data input and output edge.</param>
        /// <param name="isContinuousClockEnabled">Setting this to true will keep the clock active when chip select goes high.</param>
        public void SpiInitInterface(short channel, HadSpiParameters param, bool isContinuousClockEnabled)
        {
            // R/W inversion and extended addressing default to false.
            SpiInitInterface(channel, param, isContinuousClockEnabled, false, false);
        }

        /// <summary>
        /// Initializes the SPIMOSI and SPIMISO signals of the currently selected HAD board.
        /// </summary>
        /// <param name="channel">The chip select channel in which data will be transferred.</param>
        /// <param name="param">The class that contains SPI parameters - mode, data input and output edge.</param>
        /// <param name="isContinuousClockEnabled">Setting this to true will keep the clock active when chip select goes high.</param>
        /// <param name="isRWBitInverted">Setting this to true will invert the read/write function signal, making it active low.</param>
        public void SpiInitInterface(short channel, HadSpiParameters param, bool isContinuousClockEnabled, bool isRWBitInverted)
        {
            // Extended addressing defaults to false, which gives 8-bit addresses.
            SpiInitInterface(channel, param, isContinuousClockEnabled, isRWBitInverted, false);
        }

        /// <summary>
        /// Initializes the SPIMOSI and SPIMISO signals of the currently selected HAD board.
        /// </summary>
        /// <param name="channel">The chip select channel in which data will be transferred.</param>
        /// <param name="param">The class that contains SPI parameters - mode, data input and output edge.</param>
        /// <param name="isContinuousClockEnabled">Setting this to true will keep the clock active when chip select goes high.</param>
        /// <param name="isRWBitInverted">Setting this to true will invert the read/write function signal, making it active low.</param>
        /// <param name="isAddressExtended">Setting this to true will extend addresses to a 16-bit instruction; Setting this to false will 
        /// shrink the byte size of addresses to 8 bits.</param>
        public abstract void SpiInitInterface(short channel, HadSpiParameters param, bool isContinuousClockEnabled, bool isRWBitInverted, bool isAddressExtended);

        /// <summary>
        /// Initializes chip select for SPI register access to/from an 8- or 16-bit register, and for DataStream register access.
        /// </summary>
        /// <param name="param">The class that contains SPI parameters mode, data input and output edge.</param>
        public abstract void SpiInitChannel(HadSpiParameters param);

        /// <summary>
        /// Writes data to a raw SPI interface.
        /// </summary>
        /// <param name="writeData">The array of bytes to be transmitted via the SPI bus.</param>
        public abstract void SpiWriteRaw(byte[] writeData);

        /// <summary>
        /// Writes data to a single register at the specified 16-bit address.
        /// </summary>
        /// <param name="address">The register address to write to.</param> 
        /// <param name="data">The data to write to the register.</param>
        public void SpiWrite(short address, byte data)
        {
            // A single byte goes through the array overload as a one-element array.
            SpiWrite(address, new byte[] { data });
        }

        /// <summary>
        /// Writes data to registers at the specified 16-bit address.
        /// </summary>
        /// <param name="address">The starting register address to write to.</param> 
        /// <param name="data">The array of bytes to write to the registers.</param>
        /// <remarks>This method assumes that in the target hardware system, each consecutive address that is written
        /// to, will not auto-increment to the next register address.</remarks> 
        public abstract void SpiWrite(short address, byte[] data);

        /// <summary>
        /// Writes data to an array of addresses.
        /// </summary>
        /// <param name="address">The array of address to write to.</param> 
        /// <param name="data">The array of bytes to write to the registers.</param>
        /// <remarks>This method assumes that in the target hardware system, each consecutive address that is written
        /// to, will not auto-increment to the previous-specified address in the array.</remarks> 
        public abstract void SpiWrite(short[] address, byte[] data);

        /// <summary>
        /// Reads data from a raw SPI interface.
        /// </summary>
        /// <param name="writeData">Data to be written as instructions via the SPI bus.</param>
        /// <param name="length">Length of data to read back from the target device via the SPI bus</param>
        /// <returns>Returns the array of bytes read back from the raw SPI interface.</returns>
        public abstract byte[] SpiReadRaw(byte[] writeData, int length);

        /// <summary>
        /// Reads data from register at the specified 16-bit address.
        /// </summary>
        /// <param name="address">The starting register address to read from.</param> 
        /// <returns>Returns the byte retrieved from the register specified.</returns>
        public byte SpiRead(short address)
        {
            // The result must hold at least one byte; an empty array throws
            // IndexOutOfRangeException on the next line.
            byte[] data = SpiRead(address, 1);
            return (data[0]);
        }

        /// <summary>
        /// Reads data from registers at the specified 16-bit address.
        /// </summary>
        /// <param name="address">The starting register address to read from.</param> 
        /// <param name="length">The number of bytes to read from the registers.</param>
        /// <returns>Returns the array of bytes retrieved from the sequential registers specified.</returns> 
        /// <remarks>This method assumes that in the target hardware system, each consecutive address that is read from,
        /// will not auto-increment to the next register address.</remarks> 
        public abstract byte[] SpiRead(short address, int length);

        /// <summary>
        /// Reads data from an array of addresses.
        /// </summary>
        /// <param name="address">The array of address to read from.</param> 
        /// <returns>Returns the array of bytes retrieved from the specified array of register addresses.</returns>
        /// <remarks>This method assumes that in the target hardware system, each consecutive address that is read from,
        /// will not auto-increment to the address previous to it in the array.</remarks> 
        public abstract byte[] SpiRead(short[] address);

        /// <summary>
        /// Reads data from a SPI DataStream interface.
        /// </summary>
        /// <param name="address">The 16-bit SPI DataStream address.</param> 
        /// <param name="length">The number of bytes to read from the registers.</param>
        /// <remarks>This method is essentially the same as <see cref="SpiRead(short,int)"/> except that this 
        /// method is required for ADS-827x products which have a DataStream register function; all other 
        /// ADS-8xxx products can use either this method or <see cref="SpiRead(short,int)"/> to read from 
        /// a DataStream.</remarks> 
        public abstract byte[] SpiReadDataStream(short address, int length);

        /// <summary>
        /// Controls the USB1, USB2, USB3, USB4 and USB5 GPIO pins on the target hardware system via the FT4232H device.
        /// </summary>        
        /// <param name="usb1">0 to drive USB1 low, 1 to float the USB1.</param>
        /// <param name="usb2">0 to drive USB2 low, 1 to float the USB2.</param>
        /// <param name="usb3">0 to drive USB3 low, 1 to float the USB3.</param>
        /// <param name="usb4">0 to drive USB4 low, 1 to float the USB4.</param>
        /// <param name="usb5">0 to drive USB5 low, 1 to float the USB5.</param>
        public abstract void ControlUsbIO(short usb1, short usb2, short usb3, short usb4, short usb5);

        /// <summary>
        /// Checks the fpga configuration status.
        /// </summary>     
        /// <returns>Returns true when fpga is configured; otherwise,false.</returns>
        protected abstract bool GetFpgaConfigurationStatus();

        /// <summary>
        /// Configures the DSP Board's FPGA with the .bit file defined by the filepath.
        /// </summary>
        /// <param name="filePath">The file path to the .bit file that contains the FPGA
        /// configuration code for the DSP Board.</param>
        /// <remarks>
        /// Please wait for some seconds before communicating with the board after
        /// configuring the board successfully.
        /// </remarks>
        public abstract void ConfigureFpga(string filePath);
        /// <summary>
        /// This function selects the output channel width of the recieved data.
        /// </summary>        
        /// <param name="mode">The number of output channels. Set to 2 or 4.</param>
        public abstract void SelectOutputWidth(short mode);

        /// <summary>
        /// Configure the board to fill the FIFO for the specified number of samples.
        /// </summary>
        /// <param name="fillLength">The number of samples to fill the FIFO with.</param>
        public abstract void FillFifos(int fillLength);

        /// <summary>
        /// Configure the board to fill the FIFO for the specified number of samples
        /// and wait for the FIFO to fill and stabilize.
        /// </summary>
        /// <param name="fillLength">The number of samples to fill the FIFO with.</param>
        /// <param name="millisecondsTimeout">The number of milliseconds to wait before
        /// continuing. Use 0 (zero) to indicate that this method will not wait at all,
        /// Use Timeout.Infinite (-1) to wait indefinitely for the FIFO to fill and settle.</param>
        public void FillFifos(int fillLength, int millisecondsTimeout)
        {
            // Any negative timeout throws before FillFifos(int) is called, so no fill is started
            // on that path.
            if (millisecondsTimeout >= 0)
            {
                FillFifos(fillLength);
                // A zero timeout returns right after starting the fill.
                if (millisecondsTimeout > 0)
                {
                    // This is a fixed wait. It does not poll GetFifoFullFlag, so the FIFO may
                    // still not be full afterwards.
                    Thread.Sleep(millisecondsTimeout);
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException(
                    "millisecondsTimeout", millisecondsTimeout,
                    "The given timeout value must not be negative.");
            }
        }

        /// <summary>
        /// This function returns whether the FIFO is full.
        /// </summary>
        /// <param name="fifoChannel">The FIFO channel to monitor (0 or 1)</param>
        public abstract bool GetFifoFullFlag(short fifoChannel);

        /// <summary>
        /// Captures data from the selected FIFO channel that had already
        /// been filled by the desired number of samples (16-bit data).
        /// </summary>
        /// <param name="data">Array of 16-bit wide FIFO sample values returned from the caller method.</param>
        /// <param name="numWords">The number of 16-bit FIFO samples to collect from the board.</param>
        /// <param name="fifoChannel">The FIFO channel to read (0 or 1)</param>
        public abstract void CaptureFifoWords(ushort[] data, int numWords, short fifoChannel);

        /// <summary>
        /// This function captures data from the selected FIFO channel that had already
        /// been filled by the desired number of samples (16-bit data).
        /// </summary>
        /// <param name="numWords">The number of 16-bit FIFO samples to collect from the board.</param>
        /// <param name="fifoChannel">The FIFO channel to read (0 or 1)</param>
        public ushort[] CaptureFifoWords(int numWords, short fifoChannel)
        {
            // The buffer holds exactly numWords samples. Zero gives an empty array, and a negative
            // count throws OverflowException before the board is accessed.
            ushort[] data = new ushort[numWords];
            CaptureFifoWords(data, numWords, fifoChannel);
            return data;
        }

        /// <summary>
        /// Captures data from the selected FIFO channel that had already
        /// been filled by the desired number of samples (8-bit data).
        /// </summary>
        /// <param name="data">Array of 8-bit FIFO sample values returned from the caller method.</param>
        /// <param name="numBytes">The number of 8-bit FIFO samples to collect from the board.</param>
        /// <param name="fifoChannel">The FIFO channel to read (0 or 1)</param>
        public abstract void CaptureFifoBytes(byte[] data, int numBytes, short fifoChannel);

        /// <summary>
        /// This function captures data from the selected FIFO channel that had already
        /// been filled by the desired number of samples (8-bit data).
        /// </summary>
        /// <param name="numBytes">The number of 8-bit FIFO samples to collect from the board.</param>
        /// <param name="fifoChannel">The FIFO channel to read (0 or 1)</param>
        public byte[] CaptureFifoBytes(int numBytes, short fifoChannel)
        {
            // The buffer holds exactly numBytes samples. Zero gives an empty array, and a negative
            // count throws OverflowException before the board is accessed.
            byte[] data = new byte[numBytes];
            CaptureFifoBytes(data, numBytes, fifoChannel);
            return data;
        }

        /// <summary>
        /// Writes data to a register in the DSP board's FPGA.
        /// </summary>
        /// <param name="address">The address of the FPGA register.</param>
        /// <param name="data">The data to write to the FPGA register.</param>
        public void FpgaSpiWrite(ushort address, ushort data)
        {
            // Wraps the single register write as one-element address and data arrays for the array
            // overload.
            this.FpgaSpiWrite(new ushort[] { address }, new ushort[] { data });
        }

        /// <summary>
        /// Reads data from a register in the DSP board's FPGA.
        /// </summary>
        /// <param name="address">The address of the FPGA register.</param>
        public ushort FpgaSpiRead(ushort address)
        {
            // Relies on the array overload returning at least one value for one address.
            ushort[] data = this.FpgaSpiRead(new ushort[] { address });
            return data[0];
        }

        /// <summary>
        /// Write value to FPGA registers providing the starting address.
        /// </summary>
        /// <param name="addressArray">Starting address value of the register to which values are going to be written</param>
        /// <param name="dataArray">Values to write to FPGA</param>
        public abstract void FpgaSpiWrite(ushort[] addressArray, ushort[] dataArray);

        /// <summary>
        /// Reads data from a set of registers in the DSP Board's FPGA.
        /// </summary>
        /// <param name="addressArray">The starting address of a nonvolatile FPGA register.</param>
        public abstract ushort[] FpgaSpiRead(ushort[] addressArray);

        /// <summary>
        /// Writes data to a DSP Data Register that resides on the DSP Board.
        /// </summary>
        /// <param name="address">The DSP Data Register address.</param>
        /// <param name="data">The data to write to the DSP Data Register.</param>
        /// <remarks>
        /// The FPGA must be loaded with a firmware that supports this method.
        /// </remarks>
        public abstract void DataWrite(int address, ushort[] data);

        /// <summary>
        /// Reads data from a DSP Data Register that resides on the DSP Board.
        /// </summary>
        /// <param name="address">The DSP Data Register address.</param>
        /// <param name="readLength">The length of data to read.</param>
        /// <remarks>
        /// The FPGA must be loaded with a firmware that supports this method.
        /// </remarks>
        public abstract ushort[] DataRead(int address, int readLength);

        #region Private methods

        /// <summary>
        /// Checks for supported FIFO boards in the current machine and adds
        /// them to the HAD board collection.
        /// </summary>
        /// <param name="filter">The filter to compare with the available boards.</param>
        private static void FindFifoBoards(Predicate<HadBoard> filter)
        {
            // One FifoBoard is created for each instance identifier returned here.
            string[] instances = FifoInterface.FindHardware();

            foreach (string instance in instances)
            {
                // A FifoBoard is created for every instance found, including ones the filter then
                // rejects, because the filter needs a HadBoard to inspect.
                HadBoard.TryAddBoard(new FifoBoard(instance), filter);
            }
        }

        /// <summary>
        /// Checks for supported HadSdp boards in the current machine and adds
        /// them to the HAD board collection.
        /// </summary>
        /// <param name="filter">The filter to compare with the available boards.</param>
        private static void FindHadSdpBoards(Predicate<HadBoard> filter)
        {
            IControllerBoardManager manager = Hardware.ControllerBoardManager;
            // Refresh runs before AttachedBoards is read, on every search.
            manager.Refresh();
            
            foreach (IControllerBoard board in manager.AttachedBoards)
            {
                // A HadSdpBoard is created for every attached controller board before filtering,
                // just as for FIFO boards.
                HadBoard.TryAddBoard(new HadSdpBoard(board), filter);
            }
        }

        /// <summary>
        /// Adds the given board to the HAD board collection if it passes the specified filter.
        /// </summary>
        /// <param name="board">The HAD board to add.</param>
        /// <param name="filter">The filter to apply.</param>
        private static void TryAddBoard(HadBoard board, Predicate<HadBoard> filter)
        {
            // The filter runs once per board, after the board object has been constructed. If it
            // throws, FindBoards stops with a partly filled list and Board still set to the old
            // selection.
            if (filter(board))
            {
                boards.Add(board);
            }
        }

        /// <summary>
        /// Indicates whether the given compatibility is set.
        /// </summary>
        /// <param name="value">The value to compare with the current compatiblity.</param>
        /// <returns>
        /// <b>true</b> if <paramref name="value"/> is part of the current compatibility;
        /// otherwise <b>false</b>.
        /// </returns>
        private static bool CheckCompatibility(CompatibilityFlags value)
        {
            // All bits of value must be set, not just one. A value of zero always returns true.
            return ((compatibility & value) == value);
        }

        #endregion

        #endregion

        #region Static variables

        /// <summary>
        /// The list of available HAD boards.
        /// </summary>
        private static List<HadBoard> boards = new List<HadBoard>();

        /// <summary>
        /// The current compatibility to support different types of boards.
        /// </summary>
        private static CompatibilityFlags compatibility
            = CompatibilityFlags.Fifo | CompatibilityFlags.HadSdp;

        #endregion

        /// <summary>
        /// Specifies the type of compatibility to design different types
        /// of HAD boards.
        /// </summary>
        [Flags]
        public enum CompatibilityFlags
        {
            /// <summary>
            /// Fifo board operation.
            /// </summary>
            Fifo = 0x1,

            /// <summary>
            /// HadSdp board operation.
            /// </summary>
            HadSdp = 0x2,
        }
    }
}
