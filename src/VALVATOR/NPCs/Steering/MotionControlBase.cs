/*
 * Holds the flags each motion controller uses to decide whether it may move: active, towed, rooted
 * and engines online. CanMove combines these flags with the global time-running state. Each setter
 * stores its flag and then calls UpdateSteeringForCurrentState, which subclasses override to
 * enable or disable their steering behaviours. A time-running signal triggers the same refresh.
 */
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Setup;
using deVoid.Utils;
using UnityEngine;

namespace VALVATOR.NPCs.Steering
{
    public class MotionControlBase : MonoBehaviour
    {
        protected bool Active;
        protected bool BeingTowed;
        protected bool Rooted;
        protected bool EnginesOnline = true;

        private void Awake()
        {
            // Subscribing in Awake, with removal only in OnDestroy, keeps the listener attached
            // while Stop deactivates the GameObject.
            Signals.Get<TimeRunningChangedSignal>().AddListener(OnTimeRunningChanged);
        }

        private void OnDestroy()
        {
            Signals.Get<TimeRunningChangedSignal>().RemoveListener(OnTimeRunningChanged);
        }

        private void OnTimeRunningChanged(bool newValue)
        {
            UpdateSteeringForCurrentState();
        }

        internal virtual void Stop()
        {
            gameObject.SetActive(false);
            Active = false;
            // Refreshes steering after Active is cleared, so subclasses disable their behaviours.
            UpdateSteeringForCurrentState();
        }

        internal void SetBeingTowed(bool newBeingTowed)
        {
            BeingTowed = newBeingTowed;
            UpdateSteeringForCurrentState();
        }

        internal void SetRooted(bool newRooted)
        {
            Rooted = newRooted;
            UpdateSteeringForCurrentState();
        }

        internal void SetEnginesOnline(bool newEnginesOnline)
        {
            EnginesOnline = newEnginesOnline;
            UpdateSteeringForCurrentState();
        }
        
        protected virtual void UpdateSteeringForCurrentState()
        {
            
        }

        protected bool CanMove()
        {
            // All four flags must allow motion and game time must be running, so any single block
            // stops steering.
            return Active && EnginesOnline && !BeingTowed && !Rooted && TimeState.TimeRunning;
        }
    }
}
