// Stand-in for Mirror's NetworkBehaviour (host mode): isServer once the object has started on the host,
// OnStartServer then OnStartClient. A network object that becomes active after the host started starts by itself.
using UnityEngine;

namespace Mirror
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        internal bool ServerStarted;

        /// <summary>True once this object has started on the (host's) server.</summary>
        public bool isServer => ServerStarted && NetworkServer.active;

        public virtual void OnStartServer() { }

        public virtual void OnStartClient() { }

        // Mirror spawns scene objects when the host starts; one that is inactive then (or created later without
        // NetworkServer.Spawn) is started when it becomes enabled, through the main-thread queue, so that the code
        // creating it finishes first and OnStartServer/OnStartClient still run before Start.
        internal override void RaiseEnable()
        {
            base.RaiseEnable();
            if (NetworkServer.active && !ServerStarted)
            {
                Engine.Post(() =>
                {
                    if (this && NetworkServer.active && !ServerStarted && gameObject.activeInHierarchy)
                    {
                        NetworkServer.StartObjects(GetComponents<NetworkBehaviour>());
                    }
                });
            }
        }
    }
}
