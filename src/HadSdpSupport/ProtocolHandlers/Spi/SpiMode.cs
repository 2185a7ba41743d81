/*
 * Buffer or FIFO transfer mode; only Buffer sets the control mode bit.
 */
namespace HadSdpSupport.ProtocolHandlers.Spi
{
	public enum SpiMode
	{
		Buffer = 0,
		Fifo = 1
	}
}
