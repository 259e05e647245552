/*
 * Told by TormeraServerBaseAPI whenever the current session changes: whether a server connection
 * is available now, and the id of the session.
 */
namespace IxroVex.TormeraServerAPI
{
    public interface IServerConnectionStatus
    {
        void setServerConnectionAvailable(bool available, string sessionId);
    }
}
