/*
 * Mirrors the assigned ship's shield state from ShieldsUpChangedSignal into the local shieldsUp
 * field, and turns switch and button presses into Defense cues for that ship.
 */
using deVoid.Utils;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Scripting;
using VALVATOR.Scripting.Cues;
using UnityEngine;
using UnityEngine.UI;

namespace VALVATOR.UI.Shared
{
    // Shared shields panel: shows the assigned ship's shields state and sends the shields cues.
    public class ShieldsUiBase : MonoBehaviour
    {
        [SerializeField] protected AssignedShip assignedShip;
        [SerializeField] private Image shipImage;
        [SerializeField] private bool shieldsUp;

        protected virtual void Awake()
        {
            Signals.Get<ShieldsUpChangedSignal>().AddListener(OnShieldsUpChanged);
        }

        protected virtual void OnDestroy()
        {
            Signals.Get<ShieldsUpChangedSignal>().RemoveListener(OnShieldsUpChanged);
        }

        private void OnShieldsUpChanged(int targetObjectId, bool value)
        {
            // Signals for other ships are ignored.
            if (targetObjectId != assignedShip.Id) return;

            SetShields(value);
        }

        /// <summary>
        /// The base only records the state; subclasses override this to update visuals.
        /// </summary>
        protected virtual void SetShields(bool newState, bool fastForward = false)
        {
            shieldsUp = newState;
        }

        public void OnShieldSwitch(bool isOn)
        {
            // Sends the request but does not change shieldsUp itself. The panel changes state only
            // when ShieldsUpChangedSignal comes back.
            Cue.CreateAndExecute("Defense.SetShieldsUp", new ValueObject<bool>(isOn), assignedShip.Id);
        }

        public void OnEqualizeButtonClicked()
        {
            // Equalizing carries no data; VoidDataObject only fills the payload slot.
            Cue.CreateAndExecute("Defense.EqualizeShields", new VoidDataObject(), assignedShip.Id);
        }

        public void FetchShipImage()
        {
            // Copies the ship's current sprite once, so a later change needs another call.
            shipImage.sprite = assignedShip.Sprite;
        }
    }
}
