/*
 * Holds the ship id, name and sprite this object is assigned to, and keeps the sprite current by
 * listening for sensor-sprite changes while enabled, ignoring signals for other ids. SetId stores
 * all three values first, then dispatches ShipAssignedSignal, then RefreshHookSignal, then raises
 * OnIdSet, each carrying the new id.
 */
using System;
using deVoid.Utils;
using VALVATOR.CoreTypes.Messaging;
using UnityEngine;

namespace VALVATOR.CoreTypes {
    [DisallowMultipleComponent]
    public class AssignedShip : MonoBehaviour {
        [SerializeField]
        private int id = -1;
        
        public int Id => id;

        public string Name { get; private set; }
        
        public Sprite Sprite { get; private set; }

        private void OnEnable() {
            Signals.Get<CharacterSensorSpriteChangedSignal>().AddListener(OnCharacterSensorSpriteChanged);
        }

        private void OnDisable() {
            Signals.Get<CharacterSensorSpriteChangedSignal>().RemoveListener(OnCharacterSensorSpriteChanged);
        }

        private void OnCharacterSensorSpriteChanged(int objectId, Sprite newValue) {
            if (objectId != Id) {
                return;
            }
            
            Sprite = newValue;
        }

        public void SetId(int newId, string newName, Sprite newSprite) {
            id = newId;
            Name = newName;
            Sprite = newSprite;

            // Name and Sprite are already set here, so listeners reacting to either signal or to
            // OnIdSet read the new values.
            Signals.Get<ShipAssignedSignal>().Dispatch(id);
            
            Signals.Get<RefreshHookSignal>().Dispatch(id);
            
            OnIdSet?.Invoke(id);
        }

        public event Action<int> OnIdSet;
    }
}
