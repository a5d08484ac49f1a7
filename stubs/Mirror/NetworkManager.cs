// Stand-in for Mirror's NetworkManager: StartHost starts the host (NetworkServer's host start) and makes this the
// active manager, whose OnServerDisconnect runs when a connection drops (NetworkConnectionToClient.Disconnect).
using UnityEngine;

namespace Mirror
{
    public class NetworkManager : MonoBehaviour
    {
        internal static NetworkManager singleton;

        public void StartHost()
        {
            singleton = this;
            NetworkServer.StartHost();
        }

        /// <summary>Runs on the server when a client's connection drops. The stand-in has no players to remove.</summary>
        public virtual void OnServerDisconnect(NetworkConnectionToClient conn) { }
    }
}
