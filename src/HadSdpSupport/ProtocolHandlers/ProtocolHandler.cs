namespace HadSdpSupport.ProtocolHandlers
{
    /// <summary>
    /// Represents the base class for a procedure through which to communicate using a specific Had/Sdp protocol.
    /// </summary>
    public abstract class ProtocolHandler
    {
        /// <summary>
        /// Initializes a new instance of the ProtocolHandler class.
        /// </summary>
        /// <param name="manager">The manager creating this object.</param>
        protected ProtocolHandler(ProtocolHandlerManager manager)
        {
            Manager = manager;
        }

        /// <summary>
        /// Gets the protocol handler manager.
        /// </summary>
        public ProtocolHandlerManager Manager { get; private set; }

        /// <summary>
        /// Gets whether the handler is open.
        /// </summary>
        public bool IsOpen
        {
            // Open state is the manager's reference count for this handler, not a field here. The
            // handler is open while that count is above zero.
            get { return Manager.GetReferenceCount(this) > 0; }
        }

        /// <summary>
        /// Opens the handler if it is closed. 
        /// </summary>
        public void Open()
        {
            Manager.NotifyOpenHandler(this);
        }

        /// <summary>
        /// Closes the handler or decrements the reference count. 
        /// </summary>
        public void Close()
        {
            Manager.NotifyCloseHandler(this);
        }

        /// <summary>
        /// Internal so only this library, or SdpSupport through InternalsVisibleTo, can trigger
        /// handler setup.
        /// </summary>
        internal void Initialize()
        {
            DoInitialize();
        }

        /// <summary>
        /// Performs handler-specific initialization.
        /// </summary>
        protected virtual void DoInitialize()
        {
        }
    }
}
