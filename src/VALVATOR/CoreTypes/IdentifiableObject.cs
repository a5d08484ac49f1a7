/*
 * Mirror network component whose int id is a SyncVar that only the server sets, through SetId,
 * which raises OnIdSetOnServer. When the value syncs, OnSetIdHook raises OnIdSetOnClient and then
 * dispatches CharacterSpawnedSignal with the id and GameObject. Subclasses override RefreshHooks,
 * which stays subscribed to RefreshHookSignal from Awake until OnDestroy.
 */
using System;
using deVoid.Utils;
using VALVATOR.CoreTypes.Messaging;
using Mirror;
using UnityEngine;

namespace VALVATOR.CoreTypes {
    public class IdentifiableObject : NetworkBehaviour {
        [SerializeField]
        [ReadOnly]
        [SyncVar(hook = nameof(OnSetIdHook))]
        protected int id = -1;
        
        public int Id => id;

        public event Action OnIdSetOnServer;
        public event Action OnIdSetOnClient;

        protected virtual void Awake() {
            Signals.Get<RefreshHookSignal>().AddListener(RefreshHooks);
        }

        protected virtual void OnDestroy() {
            Signals.Get<RefreshHookSignal>().RemoveListener(RefreshHooks);
        }

        /// <summary>
        /// Empty by default and called for every RefreshHookSignal, so overrides must compare
        /// targetObjectId with Id themselves.
        /// </summary>
        protected virtual void RefreshHooks(int targetObjectId) {
        }

        [Server]
        protected void SetId(int newId) {
            id = newId;

            OnIdSetOnServer?.Invoke();
        }

        protected virtual void OnSetIdHook(int oldValue, int newValue) {
            OnIdSetOnClient?.Invoke();
            
            Signals.Get<CharacterSpawnedSignal>().Dispatch(id, gameObject);
        }
    }
}
