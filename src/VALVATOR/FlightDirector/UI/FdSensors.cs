/*
 * Extends the base sensor display with a click mode and a command that moves selected NPCs.
 * SetClickMode stores the mode and tells subscribers through OnSensorClickModeChanged.
 * CharacterGoToPoint turns a click on the blip container into a world point on the y = 0 plane and
 * issues a GoToPoint motion cue to each selected object that can move, skipping the assigned ship.
 * The signal listeners for regen, absorption, motion state and speed changes ask the base class to
 * refresh the character with that id.
 */
using System;
using deVoid.Utils;
using UnityEngine;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.NPCs;
using VALVATOR.Scripting;
using VALVATOR.Ship.Shared;

namespace VALVATOR.FlightDirector.UI
{
    public class FdSensors : SensorsBase
    {
        /// <summary>
        /// Only stored and announced here; what each mode does to clicks is decided by subscribers.
        /// </summary>
        public enum SensorClickMode
        {
            Default,
            AttackTargetSelection,
            FollowTargetSelection,
            AttackMotionTargetSelection
        }

        [SerializeField] private SensorClickMode clickMode;

        public event Action<SensorClickMode> OnSensorClickModeChanged;

        /// <summary>
        /// base.Awake runs first, then the listeners are added; OnDestroy removes the same five. A
        /// listener left on the global signal would keep calling into a destroyed component.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Signals.Get<CharacterHealthRegenEnabledChangedSignal>().AddListener(OnCharacterBoolChanged);
            Signals.Get<CharacterShieldsRegenEnabledChangedSignal>().AddListener(OnCharacterBoolChanged);
            Signals.Get<CharacterDamageAbsorptionEnabledChangedSignal>().AddListener(OnCharacterBoolChanged);
            Signals.Get<CharacterMotionStateChangedSignal>().AddListener(OnCharacterMotionStateChanged);
            Signals.Get<CharacterNormalizedSpeedChangedSignal>().AddListener(OnCharacterNormalizedSpeedChanged);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Signals.Get<CharacterHealthRegenEnabledChangedSignal>().RemoveListener(OnCharacterBoolChanged);
            Signals.Get<CharacterShieldsRegenEnabledChangedSignal>().RemoveListener(OnCharacterBoolChanged);
            Signals.Get<CharacterDamageAbsorptionEnabledChangedSignal>().RemoveListener(OnCharacterBoolChanged);
            Signals.Get<CharacterMotionStateChangedSignal>().RemoveListener(OnCharacterMotionStateChanged);
            Signals.Get<CharacterNormalizedSpeedChangedSignal>().RemoveListener(OnCharacterNormalizedSpeedChanged);
        }

        /// <summary>
        /// The event fires even when the new mode equals the old one.
        /// </summary>
        public void SetClickMode(SensorClickMode newClickMode)
        {
            clickMode = newClickMode;
            OnSensorClickModeChanged?.Invoke(clickMode);
        }

        // Sends the movable selected NPCs to the world point under a screen position on the sensor blip container.
        public void CharacterGoToPoint(RectTransform container, Vector3 screenPosition)
        {
            // The null camera is Unity's form for an overlay canvas. A false result means the
            // click could not be mapped, and no cue is sent.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(container, screenPosition, null, out var localPoint))
                return;

            // The container's 2D x/y become world x/z, scaled back from sensor units. For example,
            // local (50, -20) with SensorScale 0.5 gives (100, 0, -40).
            var point = new Vector3(localPoint.x, 0f, localPoint.y) / SensorScale;
            foreach (var selectedObject in SelectedObjects)
            {
                // The null-conditional checks skip missing objects and ones without a motion
                // state. The player's own ship is never sent.
                if (selectedObject?.NpcMotionState?.CanMove == true && selectedObject.Id != assignedShip.Id)
                {
                    // Each object gets its own cue, addressed by its id, with the same target
                    // point.
                    Cue.CreateAndExecute("Character.SetMotionState", new { state = CharacterMotionStateEnum.GoToPoint, Point = point }, selectedObject.Id);
                }
            }
        }

        /// <summary>
        /// The three handlers differ only in their signatures, which match their signals. The
        /// changed value is ignored; only the id drives the refresh.
        /// </summary>
        private void OnCharacterBoolChanged(int id, bool value)
        {
            RefreshSelectedCharacter(id);
        }

        private void OnCharacterMotionStateChanged(int id, int value)
        {
            RefreshSelectedCharacter(id);
        }

        private void OnCharacterNormalizedSpeedChanged(int id, float value)
        {
            RefreshSelectedCharacter(id);
        }
    }
}
