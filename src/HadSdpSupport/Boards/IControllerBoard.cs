using HadSdpSupport.ProtocolHandlers;
using System.Collections.Generic;

namespace HadSdpSupport.Boards
{
    /// <summary>
    /// Indicates a SDP Controller Board and provides its name and assigned instance.
    /// </summary>
    public interface IControllerBoard
    {
        string Name { get; }

        string InstanceID { get; }

        ProtocolHandlerManager HandlerManager { get; }
    }

    /// <summary>
    /// Manager for the attached controller boards; each board carries its own
    /// ProtocolHandlerManager.
    /// </summary>
    public interface IControllerBoardManager
    {
        IEnumerable<IControllerBoard> AttachedBoards { get; }

        void Refresh();
    }
}
