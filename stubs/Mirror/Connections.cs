// Stand-in for Mirror's connections: the host's local client is the connection with connectionId 0.
// Disconnect drops a connection: the active NetworkManager's OnServerDisconnect runs for it.
namespace Mirror
{
    public abstract class NetworkConnection { }

    public class NetworkConnectionToClient : NetworkConnection
    {
        public readonly int connectionId;

        public NetworkConnectionToClient(int networkConnectionId)
        {
            connectionId = networkConnectionId;
        }

        public void Disconnect() => NetworkManager.singleton?.OnServerDisconnect(this);

        public override string ToString() => $"connection({connectionId})";
    }
}
