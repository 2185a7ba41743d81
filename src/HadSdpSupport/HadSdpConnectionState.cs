/*
 * Names three internal connection states: Connected, Disconnected and Hold.
 */
namespace HadSdpSupport
{
    internal enum HadSdpConnectionState
    {
        Connected,
        Disconnected,
        Hold
    }
}
