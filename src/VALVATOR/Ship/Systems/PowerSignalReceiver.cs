/*
 * Connects the percent-changed handler inherited from SystemSignalReceiverBase to the power signal
 * on Awake and disconnects it on destroy.
 */
using VALVATOR.CoreTypes.Messaging;
using deVoid.Utils;
using UnityEngine;

namespace VALVATOR.Ship.Systems
{
    public class PowerSignalReceiver : SystemSignalReceiverBase
    {
        private void Awake()
        {
            Signals.Get<SystemPowerPercentChangedSignal>().AddListener(OnSystemPercentChanged);
        }
        private void OnDestroy()
        {
            Signals.Get<SystemPowerPercentChangedSignal>().RemoveListener(OnSystemPercentChanged);
        }
    }
}
