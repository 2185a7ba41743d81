namespace HadSdpSupport.ProtocolHandlers.Fpga
{
    /// <summary>
    /// This enum represents the mode of use for addressable write or read
    /// command sets. When in incremental mode the address provided is incremented
    /// with every iteration to access a succession of FPGA block RAM (BRAM)
    /// word. When in fixed mode, the same BRAM word will be accessed with
    /// iteration.
    /// </summary>
    internal enum FpgaAddressMode
    {
        /// <summary>
        /// Fixed BRAM address.
        /// </summary>
        Fixed,

        /// <summary>
        /// Incremental BRAM address, which allows for spooling BRAM word reads
        /// or writes.
        /// </summary>
        Incrementing
    }
}
