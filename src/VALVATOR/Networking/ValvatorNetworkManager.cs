using deVoid.Utils;
using Mirror;
using VALVATOR.CoreTypes.Messaging;

namespace VALVATOR.Networking
{
    // The game's network manager: passes Mirror's server events on to the game as signals.
    public class ValvatorNetworkManager : NetworkManager
    {
        public override void OnServerDisconnect(NetworkConnectionToClient conn)
        {
            Signals.Get<ServerOnClientDisconnected>().Dispatch(conn.connectionId);
            // The signal is sent before the base call, so listeners still get the connection id
            // before Mirror's own disconnect handling runs.
            base.OnServerDisconnect(conn);
        }
    }
}
