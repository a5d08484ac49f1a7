/*
 * Filters system-percent notifications down to one assigned ship and one system id, then forwards
 * the value to both a C# event for code subscribers and a UnityEvent wired in the inspector.
 * Derived classes pass their notifications into OnSystemPercentChanged.
 */
using System;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using UnityEngine;
using UnityEngine.Events;

namespace VALVATOR.Ship.Systems
{
    public class SystemSignalReceiverBase : MonoBehaviour
    {
        [SerializeField] private AssignedShip assignedShip;
        [SerializeField] private string systemId;

        public event Action<float> OnSystemPercentChangedEvent;
    
        public UnityEvent<float> systemPercentChangedEvent;

        /// <summary>
        /// Both the ship id and the system key must match; the value is forwarded unchanged to both
        /// events.
        /// </summary>
        protected void OnSystemPercentChanged(int targetObjectId, string systemKey, float value)
        {
            if (targetObjectId != assignedShip.Id) return;
            if (systemKey != systemId) return;
        
            OnSystemPercentChangedEvent?.Invoke(value);
            systemPercentChangedEvent?.Invoke(value);
        }
    }
}
