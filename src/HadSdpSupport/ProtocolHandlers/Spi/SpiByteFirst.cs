/*
 * Selects byte order; SpiTransferControl sets its byte-order bit only for Lsb.
 */
namespace HadSdpSupport.ProtocolHandlers.Spi
{
	public enum SpiByteFirst
	{
		Lsb = 0,

		Msb = 1
	}
}
