/*
 * Distinguishes read from write flow control; Read is zero, the default.
 */
namespace HadSdpSupport.ProtocolHandlers.Fpga
{
    internal enum FpgaFlowControlMode
    {
        Read,

        Write
    }
}
