/*
 * Stand-in for FIFOInterface.dll, the USB driver of the FIFO evaluation board: a device that cannot be had here.
 * It plays one attached FIFO board with the entry points that HadBoardApi's FifoInterface.cs imports: an SPI
 * register map per chip select, FPGA configuration, a USB GPIO port and a FIFO of 16-bit samples per channel.
 * Success is 1; the errors are those FifoInterface.cs lists.
 */
#include <stdio.h>
#include <string.h>

#define ERRDEVICE -2
#define ERRSTATUS -32
#define ERRFIFOFINISH -34
#define ERRFIFOCAPTURE -35
#define ERRSPIINIT -39
#define ERRSPINEEDINIT -40
#define ERRSPIREAD -41
#define ERRSPIWRITE -42
#define ERRSETOUTPUTWIDTH -45
#define ERRFILENOTFOUND -47
#define ERRCTRLUSB -49

#define DEVICE_NAME "FIFO-0001"
#define BOARD_NAME "FIFO-Board"
#define CHIP_SELECTS 6
#define REGISTERS 0x10000
#define FIFO_CHANNELS 2
#define FIFO_DEPTH 0x10000

typedef struct {
  short LongInst;
  short LsbFirst;
  short SdoActive;
} HadSpiParameters;

static const short driverVersion[4] = { 1, 0, 3, 0 };
static unsigned char registers[CHIP_SELECTS][REGISTERS];
static int chipSelect = -1;
static HadSpiParameters spiParameters;
static short outputWidth = 1;
static int fifoFilled;
static unsigned short fifo[FIFO_CHANNELS][FIFO_DEPTH];

short FindDevices(void) { return 1; }

void GetDeviceNameOf(short index, char *name) { strcpy(name, index == 0 ? DEVICE_NAME : ""); }

void GetDeviceName(char *name) { strcpy(name, DEVICE_NAME); }

short SetDeviceName(const char *name) { return strcmp(name, DEVICE_NAME) == 0 ? 1 : ERRDEVICE; }

int BoardVersion(char *str) {
  strcpy(str, BOARD_NAME);
  return 1;
}

short Version(short index) { return index >= 0 && index < 4 ? driverVersion[index] : 0; }

int FWVersion(short index, char *str) {
  strcpy(str, "2.1.0.17");
  return 1;
}

int ControlUSB_IO(short usb1, short usb2, short usb3, short usb4, short usb5) {
  short pins[5] = { usb1, usb2, usb3, usb4, usb5 };
  for (int i = 0; i < 5; i++)
    if (pins[i] != 0 && pins[i] != 1)
      return ERRCTRLUSB;
  return 1;
}

int SPI_InitFW(short channel, const HadSpiParameters *param) {
  if (channel < 0 || channel >= CHIP_SELECTS)
    return ERRSPIINIT;
  chipSelect = channel;
  spiParameters = *param;
  return 1;
}

int SPI_InitChannel(const HadSpiParameters *param) { return 1; }

/* Moves length bytes between the register map of the selected chip and data, from address on. */
static int transfer(int address, unsigned char *data, int length, int read) {
  if (chipSelect < 0)
    return ERRSPINEEDINIT;
  if (address < 0 || length < 0 || address + length > REGISTERS)
    return read ? ERRSPIREAD : ERRSPIWRITE;
  if (read)
    memcpy(data, &registers[chipSelect][address], length);
  else
    memcpy(&registers[chipSelect][address], data, length);
  return 1;
}

int SPI_Write(short address, unsigned char *data, int length) {
  return transfer((unsigned short)address, data, length, 0);
}

int SPI_Read(short address, unsigned char *data, int length) {
  return transfer((unsigned short)address, data, length, 1);
}

/* A raw transfer starts with the instruction: R/W bit 7, then a 5-bit (short) or 13-bit (long) address. */
static int instructionLength(void) { return spiParameters.LongInst ? 2 : 1; }

static int instructionAddress(const unsigned char *instruction) {
  return spiParameters.LongInst ? ((instruction[0] & 0x1F) << 8) | instruction[1] : instruction[0] & 0x1F;
}

int SPI_WriteRaw(unsigned char *writeData, int writeLength) {
  int length = instructionLength();
  if (chipSelect < 0)
    return ERRSPINEEDINIT;
  if (writeLength < length || (writeData[0] & 0x80))
    return ERRSPIWRITE;
  return transfer(instructionAddress(writeData), writeData + length, writeLength - length, 0);
}

int SPI_ReadRaw(unsigned char *writeData, int writeLength, unsigned char *readData, int readLength) {
  if (chipSelect < 0)
    return ERRSPINEEDINIT;
  if (writeLength < instructionLength() || !(writeData[0] & 0x80))
    return ERRSPIREAD;
  return transfer(instructionAddress(writeData), readData, readLength, 1);
}

int FPGAConfigure(const char *filename) {
  FILE *file = fopen(filename, "rb");
  if (file == NULL)
    return ERRFILENOTFOUND;
  fclose(file);
  return 1;
}

int SelectOutputWidth(short mode) {
  if (mode != 1 && mode != 2)
    return ERRSETOUTPUTWIDTH;
  outputWidth = mode;
  return 1;
}

/* Fills both FIFOs with the board's test pattern: a ramp, offset by channel. */
int FillNoSuspend(int delay) {
  for (int channel = 0; channel < FIFO_CHANNELS; channel++)
    for (int i = 0; i < FIFO_DEPTH; i++)
      fifo[channel][i] = (unsigned short)(channel * 0x1000 + i);
  fifoFilled = 1;
  return 1;
}

int FillNoSuspendFinish(void) { return fifoFilled ? 1 : ERRFIFOFINISH; }

int GetFIFOFullFlag(short *full, short fifoChannel) {
  if (fifoChannel < 0 || fifoChannel >= FIFO_CHANNELS)
    return ERRSTATUS;
  *full = (short)fifoFilled;
  return 1;
}

/* One sample per 16-bit output word; two concatenated samples per word at output width 2. */
int CaptureFIFO(int *data, int numSamples, short fifoChannel) {
  if (fifoChannel < 0 || fifoChannel >= FIFO_CHANNELS || numSamples < 0 || numSamples * outputWidth > FIFO_DEPTH)
    return ERRFIFOCAPTURE;
  for (int i = 0; i < numSamples; i++)
    data[i] = outputWidth == 1 ? fifo[fifoChannel][i]
                               : (fifo[fifoChannel][2 * i + 1] << 16) | fifo[fifoChannel][2 * i];
  return 1;
}

/* The samples' bytes, LSB first. */
int CaptureFIFO_Bytes(unsigned char *data, int numBytes, short fifoChannel) {
  if (fifoChannel < 0 || fifoChannel >= FIFO_CHANNELS || numBytes < 0 || numBytes > 2 * FIFO_DEPTH)
    return ERRFIFOCAPTURE;
  for (int i = 0; i < numBytes; i++)
    data[i] = (unsigned char)(fifo[fifoChannel][i / 2] >> (8 * (i % 2)));
  return 1;
}
