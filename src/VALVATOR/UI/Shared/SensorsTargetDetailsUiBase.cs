using VALVATOR.NPCs;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Ship.Shared;
using EditorAttributes;
using TMPro;
using Template.Scripts.Utilities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace VALVATOR.UI.Shared
{
    /// <summary>
    /// Base behaviour for the sensors UI panel that shows details about the currently selected sensor target.
    /// Listens to <see cref="SensorsBase.OnCharacterSelectedEvent"/> and updates the displayed name,
    /// classification and sensor sprite/colour accordingly, with an "unidentified" visual state for
    /// unidentified objects.
    /// </summary>
    public class SensorsTargetDetailsUiBase : MonoBehaviour
    {
        [SerializeField] protected CrewSensorsBase navigationSensors;
        [SerializeField] protected GameObject targetInfoContainer;
        [SerializeField] protected GameObject noTargetContainer;

        [SerializeField] private TextMeshProUGUI targetName;
        [SerializeField] private TextMeshProUGUI targetClassification;
        [SerializeField] private GameObject unidentifiedObject;
        [SerializeField] private Image spriteImage;
        [SerializeField] private Gradient2 spriteGradient;

        [SerializeField] protected Sprite unidentifiedSprite;

        private string _name;
        private string _classification;
        private bool _pauseUiNotificationCueExecution;
        
        protected bool IsTargetIdentified;
        
        protected virtual void Awake()
        {
            // Subscribed from Awake to OnDestroy, so the panel keeps updating while it is
            // disabled.
            navigationSensors.OnCharacterSelectedEvent += OnCharacterSelected;
        }

        protected virtual void OnDestroy()
        {
            navigationSensors.OnCharacterSelectedEvent -= OnCharacterSelected;
        }
        
        /// <summary>
        /// Handles the sensors screen changing its selection. Toggles the info/no-target containers depending on
        /// whether anything is selected before delegating to <see cref="UpdateSelection"/>.
        /// </summary>
        protected virtual void OnCharacterSelected(SpawnedObject selectedObject)
        {
            // The containers follow the whole selection count, not the argument. UpdateSelection
            // still runs and returns early when the argument is null.
            if (navigationSensors.SelectedObjects.Count == 0)
            {
                targetInfoContainer.SetActive(false);
                noTargetContainer.SetActive(true);
            }
            else
            {
                targetInfoContainer.SetActive(true);
                noTargetContainer.SetActive(false);
            }
            
            UpdateSelection(selectedObject);
        }

        /// <summary>
        /// Populates the panel from the given spawned object's character/appearance state, choosing between
        /// the real identification details and the "unidentified" placeholder based on the sensors'
        /// identification checks.
        /// </summary>
        protected virtual void UpdateSelection(SpawnedObject selectedObject)
        {
            // A null object leaves the previous name, classification and sprite on screen.
            if (selectedObject == null) return;
            
            IsTargetIdentified = IsIdentified(selectedObject);

            var characterState = selectedObject.CharacterState;

            // Without a character state the text fields keep their previous content, but the
            // sprite below is still updated.
            if (characterState != null)
            {
                if (IsTargetIdentified)
                {
                    targetName.gameObject.SetActive(true);
                    targetClassification.gameObject.SetActive(true);
                    unidentifiedObject.SetActive(false);

                    _name = characterState.CharacterName;
                    _classification = characterState.Classification;

                    targetName.text = _name.RemoveBracketedText().ToUpper();
                    targetClassification.text = _classification.RemoveBracketedText().ToUpper();
                }
                else
                {
                    targetName.gameObject.SetActive(false);
                    targetClassification.gameObject.SetActive(false);
                    unidentifiedObject.SetActive(true);
                }
            }

            var npcAppearanceState = selectedObject.NpcAppearanceState;

            if (npcAppearanceState != null)
            {
                // An unidentified target shows the placeholder sprite, yet the gradient still
                // takes the object's own sensor colour.
                spriteImage.sprite = IsTargetIdentified ? npcAppearanceState.SensorSprite : unidentifiedSprite;
                spriteGradient.EffectGradient = npcAppearanceState.SensorSpriteColor.GetGradientForHexColor();
            }
        }

        /// <summary>
        /// Returns true if the given spawned object is identified - i.e. its <c>IdentifiedBy</c> list
        /// contains this sensors' assigned ship id, or the object is the assigned ship itself.
        /// </summary>
        protected bool IsIdentified(SpawnedObject selectedObject)
        {
            // The assigned ship counts as identified even when it has no character state, because
            // this check comes first.
            if (selectedObject != null && selectedObject.Id == navigationSensors.AssignedShip.Id) return true;

            if (selectedObject == null || selectedObject.CharacterState == null ||
                selectedObject.CharacterState.IdentifiedBy == null)
            {
                return false;
            }

            return selectedObject.CharacterState.IdentifiedBy.Contains(navigationSensors.AssignedShip.Id);
        }

        /// <summary>
        /// Returns true if the given spawned object has been deep-scanned - i.e. its <c>DeepScannedBy</c> list
        /// contains this sensors' assigned ship id, or the object is the assigned ship itself.
        /// </summary>
        protected bool IsDeepScanned(SpawnedObject selectedObject)
        {
            // Same rule as IsIdentified: the assigned ship is always treated as deep-scanned.
            if (selectedObject != null && selectedObject.Id == navigationSensors.AssignedShip.Id) return true;

            if (selectedObject == null || selectedObject.CharacterState == null ||
                selectedObject.CharacterState.DeepScannedBy == null)
            {
                return false;
            }

            return selectedObject.CharacterState.DeepScannedBy.Contains(navigationSensors.AssignedShip.Id);
        }
    }
}
