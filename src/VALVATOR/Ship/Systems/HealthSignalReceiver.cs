/*
 * Subscribes the inherited OnSystemPercentChanged handler to the global system-health percent
 * signal for this component's lifetime.
 */
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using UnityEngine;
using deVoid.Utils;

namespace VALVATOR.Ship.Systems
{
    public class HealthSignalReceiver : SystemSignalReceiverBase
    {
        private void Awake()
        {
            Signals.Get<SystemHealthPercentChangedSignal>().AddListener(OnSystemPercentChanged);
        }

        /// <summary>
        /// Signals are global, so the listener is removed here to stop dispatches reaching a
        /// destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            Signals.Get<SystemHealthPercentChangedSignal>().RemoveListener(OnSystemPercentChanged);
        }
    }
}
