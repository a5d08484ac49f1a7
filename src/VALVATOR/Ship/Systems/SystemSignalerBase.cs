/*
 * Watches a synced float dictionary and rebroadcasts every added or changed entry as a fraction of
 * a maximum, through a signal chosen by the subclass. Subclasses supply TargetSignal and MaxValue,
 * whose base values are null and 0. A refresh signal for this object re-pushes every item so
 * listeners can catch up on current values. Change subscriptions follow OnEnable and OnDisable,
 * while the refresh listener lasts from Awake to OnDestroy.
 */
using deVoid.Utils;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Networking;
using VALVATOR.NPCs.Spawning;
using UnityEngine;

namespace VALVATOR.Ship.Systems
{
    public abstract class SystemSignalerBase : MonoBehaviour
    {
        [SerializeField] protected SpawnedObject spawnedObject;
        [SerializeField] protected SyncDictionaryFloat currentValueDict;
        
        protected virtual ASignal<int, string, float> TargetSignal => null;
        protected virtual float MaxValue => default;

        private void Awake()
        {
            Signals.Get<RefreshHookSignal>().AddListener(RefreshHooks);
        }

        private void OnDestroy()
        {
            Signals.Get<RefreshHookSignal>().RemoveListener(RefreshHooks);
        }
        
        /// <summary>
        /// Overrides must call the base methods, or dictionary changes stop being forwarded or the
        /// handlers are never removed.
        /// </summary>
        protected virtual void OnEnable()
        {
            currentValueDict.OnItemChangedAction += OnItemChangedAction;
            currentValueDict.OnItemAddedAction += OnItemChangedAction;
        }

        protected virtual void OnDisable()
        {
            currentValueDict.OnItemChangedAction -= OnItemChangedAction;
            currentValueDict.OnItemAddedAction -= OnItemChangedAction;
        }
        
        private void RefreshHooks(int targetObjectId)
        {
            if (spawnedObject.Id != targetObjectId) return;
            
            currentValueDict.RefreshAllItems();
        }

        private void OnItemChangedAction(string key, float value)
        {
            // Example: value 75 with a MaxValue of 100 is sent as 0.75, tagged with this object's
            // id and the entry's key.
            float percent = value / MaxValue;
            DispatchSignal(spawnedObject.Id, key, percent);
        }

        private void DispatchSignal(int spawnedObjectId, string key, float percent)
        {
            TargetSignal.Dispatch(spawnedObjectId, key, percent);
        }
    }
}
