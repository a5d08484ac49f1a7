using deVoid.Utils;
using ZLinq;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.NPCs;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Ship;
using VALVATOR.Ship.Shared;
using EditorAttributes;
using TMPro;
using Template.Scripts.Utilities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Object = UnityEngine.Object;

namespace VALVATOR.UI.Shared
{
    /// <summary>
    /// Base behaviour for a single sensor "blip" UI element on a sensor display.
    /// A blip represents a spawned object as it appears on a sensor screen.
    /// Handles positional tracking (smoothed move-toward), rotation (for player ships), dynamic sizing based on the
    /// spawned object's size, and response to sensor-sprite/colour/identification changes driven by signals.
    ///
    /// Derived classes may override the positioning maths (<see cref="CalculateTargetAnchoredPosition"/>) and
    /// when the identified sprite is shown.
    ///
    /// Sits on a blip prefab containing a <see cref="Button"/>, <see cref="Tooltip"/>, <see cref="Image"/>,
    /// <see cref="RectTransform"/> and a <see cref="Gradient2"/> hierarchy. Pooled via <see cref="SensorScreenUiBase"/>.
    /// </summary>
    public class SensorBlipUiBase : MonoBehaviour
    {
        /// <summary>
        /// This holds the clamped character size only from one frame after Init, when UpdateSize
        /// runs.
        /// </summary>
        public float Size => size;
        public RectTransform RectTransform => rectTransform;
        public Image Image => image;
        public Gradient2 Gradient => gradient;
        
        [Header("Base Class")]
        [SerializeField, EditorAttributes.ReadOnly] protected float size;
        [SerializeField] protected bool showBracketedNameText;
        [SerializeField] private BlipType blipType;
        
        [Header("Sprites")]
        [SerializeField] protected Sprite unidentifiedSprite;
        [SerializeField, UnityEngine.UI.Extensions.ReadOnly] private Sprite assignedSprite;

        [Header("UI References")]
        [SerializeField] protected Button button;
        [SerializeField] protected Tooltip tooltip;
        [SerializeField] protected Image image;
        [SerializeField] protected RectTransform rectTransform;
        [SerializeField] protected Gradient2 gradient;

        // Set in Init from the spawned object this blip tracks.
        protected SpawnedObject SpawnedObject;
        /// <summary>
        /// Base Init sets this to the same object as SpawnedObject. Position and rotation follow
        /// this one, while id filtering and clicks use SpawnedObject.
        /// </summary>
        protected SpawnedObject TargetSpawnedObject;
        
        /// <summary>
        /// SmoothDampAngle state carried from frame to frame.
        /// </summary>
        protected float RotationVelocity;
        protected float CurrentZ;
        protected bool IsPlayerShip;
        
        // Blips further than this distance (squared) snap instead of smoothly damping to their target,
        // so fast-moving objects don't trail visibly across the screen.
        private const float SqrSnapThreshold = 700f;
        
        // SmoothDamp time (seconds) used when moving the blip towards its target position.
        protected const float SmoothTime = 0.5f; // Time to smooth damp to target position
        
        private const string UnidentifiedTooltip = "Unidentified Object";

        /// <summary>
        /// SmoothDamp state carried from frame to frame for position.
        /// </summary>
        private Vector2 _velocity = Vector2.zero;
        
        /// <summary>Override to customise the position-smoothing time.</summary>
        protected virtual float GetSmoothTime() => SmoothTime;

        /// <summary>Override to customise the squared distance beyond which the blip snaps to its target.</summary>
        protected virtual float GetSnapThreshold() => SqrSnapThreshold;

        private void Awake()
        {
            // The image stays hidden until UpdateSprite first runs, so no sprite shows before one
            // is chosen.
            image.enabled = false;
        }

        protected virtual void OnEnable()
        {
            // Signals are heard only while enabled, so a pooled, inactive blip ignores them.
            button.onClick.AddListener(OnButtonClick);
            Signals.Get<CharacterSensorSpriteChangedSignal>().AddListener(AssignSprite);
            Signals.Get<CharacterSensorSpriteColorChangedSignal>().AddListener(SetColor);
            Signals.Get<CharacterIdentifiedByChangedSignal>().AddListener(OnIdentifiedByChanged);
        }

        protected virtual void OnDisable()
        {
            button.onClick.RemoveListener(OnButtonClick);
            Signals.Get<CharacterSensorSpriteChangedSignal>().RemoveListener(AssignSprite);
            Signals.Get<CharacterSensorSpriteColorChangedSignal>().RemoveListener(SetColor);
            Signals.Get<CharacterIdentifiedByChangedSignal>().RemoveListener(OnIdentifiedByChanged);
        }

        /// <summary>
        /// Binds this blip to a spawned object. Invoked by the owning <see cref="SensorScreenUiBase"/> when the
        /// object is spotted/created so the blip can track it.
        /// </summary>
        /// <param name="spawnedObject">The tracked hierarchy whose position/rotation/size drive this blip.</param>
        /// <param name="counterZoom">Inverse of the sensor screen zoom, applied as local scale to keep blip
        /// visuals a constant on-screen size as the user zooms in/out.</param>
        /// <param name="sensorScreenUi">The owning sensor screen (currently unused by the base implementation).</param>
        public virtual void Init(SpawnedObject spawnedObject, Vector3 counterZoom, SensorScreenUiBase sensorScreenUi)
        {
            // Activating first runs OnEnable, subscribing to signals before the blip is bound.
            gameObject.SetActive(true);

            SpawnedObject = spawnedObject;
            TargetSpawnedObject = spawnedObject;
            // Only objects with a ShipController count as player ships, and only these rotate.
            IsPlayerShip = spawnedObject.GetComponent<ShipController>() != null;

            rectTransform.localScale = counterZoom;

            if (spawnedObject.NpcAppearanceState != null)
            {
                if (spawnedObject.NpcAppearanceState.SensorSprite != null)
                {
                    // SpawnedObject must already be set, because AssignSprite and SetColor drop
                    // calls whose id doesn't match it. Later changes arrive through signals.
                    AssignSprite(spawnedObject.Id, spawnedObject.NpcAppearanceState.SensorSprite);
                }

                if (spawnedObject.NpcAppearanceState.SensorSpriteColor != null)
                {
                    SetColor(spawnedObject.Id, spawnedObject.NpcAppearanceState.SensorSpriteColor);
                }
            }
            
            // Jump straight to position, so a reused blip doesn't damp across from its previous
            // object.
            GoToTargetPos();
            UpdateSize(spawnedObject).Forget();
            UpdateTooltip(spawnedObject).Forget();
            
            // All three delayed updates run one frame after Init.
            UpdateSpriteAsync().Forget(); // Delayed application to provide enough time for the NpcAppearanceState of complex spawned objects to be setup
        }
        
        private void Update()
        {
            UpdateBlip();
        }

        /// <summary>Per-frame update; despawns the blip if its target spawned object is gone or dead.</summary>
        protected virtual void UpdateBlip()
        {
            // Unity's null check treats a destroyed target as null.
            if (SpawnedObject != null && SpawnedObject.CharacterHealthState.Alive && TargetSpawnedObject != null &&
                TargetSpawnedObject.gameObject != null)
            {
                
                MoveTowardTargetPos();
                RotateTowardTargetRot();

                return;
            }
            
            // Update stops on an inactive object, so this runs once until the next Init.
            OnDespawned();
        }
        
        /// <summary>Instantly moves this blip to its calculated target position (no smoothing).</summary>
        private void GoToTargetPos()
        {
            rectTransform.anchoredPosition = CalculateTargetAnchoredPosition();
        }

        /// <summary>
        /// Smoothly moves this blip towards its calculated target position using SmoothDamp.
        /// Large jumps (beyond the snap threshold) are snapped directly rather than damped, so blips that
        /// teleport or respawn far away don't sweep across the screen.
        /// </summary>
        private void MoveTowardTargetPos()
        {
            var targetPosition = CalculateTargetAnchoredPosition();
            var sqrDistance = (rectTransform.anchoredPosition - targetPosition).sqrMagnitude;

            // The threshold is squared: 700 means a snap once the distance reaches about 26.5
            // anchored units. Below that, the blip damps over about GetSmoothTime() seconds.
            rectTransform.anchoredPosition = sqrDistance < GetSnapThreshold()
                ? Vector2.SmoothDamp(rectTransform.anchoredPosition, targetPosition, ref _velocity, GetSmoothTime())
                : targetPosition;
        }

        /// <summary>
        /// Calculates where this blip should be drawn, derived from the target spawned object's world x/z position.
        /// Virtual so derived classes can override the projection.
        /// </summary>
        protected virtual Vector2 CalculateTargetAnchoredPosition()
        {
            // World x/z map to screen x/y, and height is dropped. World (10, 3, -4) gives (10, -4)
            // times SensorScale.
            return new Vector2(TargetSpawnedObject.transform.position.x, TargetSpawnedObject.transform.position.z) * SensorsBase.SensorScale;
        }

        /// <summary>
        /// Smoothly rotates this blip to match its target's Y rotation. Only applies to player ships.
        /// </summary>
        protected virtual void RotateTowardTargetRot()
        {
            if (!IsPlayerShip) return;

            var rotation = TargetSpawnedObject.transform.rotation;
            // This always uses the SmoothTime constant, so overriding GetSmoothTime changes
            // position smoothing only.
            var newZ = Mathf.SmoothDampAngle(CurrentZ, rotation.eulerAngles.y, ref RotationVelocity, SmoothTime);
            // Negated so a clockwise turn seen from above also turns clockwise on screen, since UI
            // z rotation runs the other way.
            rectTransform.rotation = Quaternion.Euler(0, 0, newZ * -1);

            CurrentZ = newZ;
        }
        
        /// <summary>
        /// Sizes this blip's rect transform proportionally to the spawned object's <c>CharacterState.Size</c>,
        /// clamped to a minimum and maximum pixel size. Runs on a slight delay so the character state has
        /// initialized before reading from it.
        /// </summary>
        private async UniTaskVoid UpdateSize(SpawnedObject spawnedObject)
        {
            // Delayed to enable CharacterState to init first.
            await UniTask.DelayFrame(1);
            
            // Sizes outside the range are clamped to the end sizes. A size halfway between Min and
            // MaxCharacterSize gives a square halfway between Min and MaxBlipSizeDelta.
            size = Mathf.Clamp(spawnedObject.CharacterState.Size, SensorScreenUiBase.MinCharacterSize, SensorScreenUiBase.MaxCharacterSize);
            var sizeDelta = Mathf.Lerp(SensorScreenUiBase.MinBlipSizeDelta, SensorScreenUiBase.MaxBlipSizeDelta, Mathf.InverseLerp(SensorScreenUiBase.MinCharacterSize, SensorScreenUiBase.MaxCharacterSize, size));
            rectTransform.sizeDelta = Vector2.one * sizeDelta;
        }
        
        private void OnButtonClick()
        {
            // The click reports SpawnedObject's id together with this blip's type.
            Signals.Get<CharacterClickedSignal>().Dispatch(SpawnedObject.Id, blipType);
        }
        
        /// <summary>Assigns a new sensor sprite to this blip's image when the target object's id matches.</summary>
        private void AssignSprite(int id, Sprite newValue)
        {
            // Sensor signals are broadcast for every character, so each blip filters by its own
            // id.
            if (id != SpawnedObject.Id) return;
            
            // The sprite is kept even while unidentified, ready for when
            // ShouldShowIdentifiedSprite turns true.
            assignedSprite = newValue;
            UpdateSprite();
        }
        
        private void OnIdentifiedByChanged(int id, List<int> newIdentifiedBy)
        {
            if (id != SpawnedObject.Id) return;
            
            // The tooltip follows a frame later, because UpdateTooltip waits one frame.
            UpdateSprite();
            UpdateTooltip(SpawnedObject).Forget();
        }

        /// <summary>
        /// Refreshes the blip's displayed sprite based on whether the object is currently shown as identified.
        /// </summary>
        protected void UpdateSprite()
        {
            // With the base rule, assignedSprite is never shown; derived classes decide.
            image.sprite = ShouldShowIdentifiedSprite() ? assignedSprite : unidentifiedSprite;
            // Every refresh turns the image on, including the first one that Awake left hidden.
            image.enabled = true;
        }

        /// <summary>
        /// Override in subclasses to control when the identified (real) sprite is shown vs. the
        /// unidentified placeholder. Defaults to always showing the unidentified sprite.
        /// </summary>
        protected virtual bool ShouldShowIdentifiedSprite() => false;

        /// <summary>Applies a hex colour (e.g. <c>#RRGGBB</c>) as a gradient effect on the blip image.</summary>
        private void SetColor(int id, string hexColor)
        {
            if (id != SpawnedObject.Id) return;
            
            gradient.EffectGradient = hexColor.GetGradientForHexColor();
        }
        
        /// <summary>
        /// Updates this blip's tooltip text, delayed one frame to allow the spawned object's character state to
        /// initialize. Shows <see cref="UnidentifiedTooltip"/> for unidentified objects, otherwise the character name.
        /// </summary>
        private async UniTaskVoid UpdateTooltip(SpawnedObject spawnedObject)
        {
            // Delayed to enable CharacterState to init first.
            await UniTask.DelayFrame(1);
            
            // The tooltip uses the same identification rule as the sprite.
            if (!ShouldShowIdentifiedSprite())
            {
                tooltip.SetText(UnidentifiedTooltip);
                return;
            }
            
            var characterName = spawnedObject.CharacterState.CharacterName;

            if (!showBracketedNameText)
            {
                // Bracketed parts of the name are stripped unless showBracketedNameText is set.
                characterName = characterName.RemoveBracketedText();
            }
            
            tooltip.SetText(characterName);
        }

        private async UniTaskVoid UpdateSpriteAsync()
        {
            // Delayed to enable appearance state to init first.
            await UniTask.DelayFrame(1);
            
            // This runs whether or not Init found a sprite, so the image is shown within a frame
            // of Init.
            UpdateSprite();
        }
        
        /// <summary>
        /// Called when the target spawned object is no longer valid (despawned/dead). Hides the blip GameObject
        /// so it returns to the pooled, invisible state until it's reused via <see cref="Init"/>.
        /// </summary>
        public virtual void OnDespawned()
        {
            if (gameObject != null)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
