/*
 * Loads and sizes a character's visual model on the client. When the appearance state reports a
 * model name, the loader requests it through a signal and instantiates the returned prefab once
 * under modelParent. A regular model is scaled to fit the bounding object's mesh bounds. A
 * procedural planet instead has its landscape, sky, cloud and ocean radii set from the character
 * size. The loaded model's appearance controller is then wired to death effects, motion-driven
 * trails and combat launch points. Later size changes rescale whichever kind was loaded.
 */
using System;
using SpaceGraphicsToolkit.Landscape;
using System.Collections.Generic;
using VALVATOR.AddressableScripts;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.NPCs.Combat;
using deVoid.Utils;
using UnityEngine;
using UnityEngine.AddressableAssets;
using ZLinq;

namespace VALVATOR.NPCs
{
    public class CharacterModelLoader : MonoBehaviour
    {
        [SerializeField] CharacterStateBase characterState;
        [SerializeField] CharacterHealthBase healthState;
        [SerializeField] NpcMotionState motionState;
        [SerializeField] NpcAppearanceState appearanceState;
        [SerializeField] CombatBase combatComponent;
        
        [SerializeField] Transform modelParent;
        [SerializeField] GameObject boundingObject;
        [SerializeField] ModelPositionSmoother positionSmoother;
        
        [SerializeField] Visuals.Effects.VisualEffectScaler visualEffectScaler;
        [SerializeField] Visuals.Effects.DelayedTrailRendererStarter delayedTrailRendererStarter;

        [SerializeField] GameObject audioPlayerPrefab;

        public Transform ModelParent => modelParent;
        
        private Bounds _targetBounds;
        private Bounds _boundingBounds;
        private string _model;
        private string _exhaustStyle;
        private NpcAppearanceController _appearanceController;
        private Action _onDiedHandler;
        private Action<CharacterMotionStateEnum> _onMotionStateChangedHandler;
        private bool _modelLoaded;
        private GameObject _clone;
        /// <summary>
        /// Set when a regular model is fitted, and reused by OnSizeChanged to scale visual effects.
        /// It stays 0 until a fit succeeds.
        /// </summary>
        private float _scaleFactor;
        /// <summary>
        /// The planet's radius, sky height and cloud radii are captured before its first resize, so
        /// UpdatePlanetSize can keep sky and cloud sizes in the original proportion to the planet.
        /// </summary>
        private float _planetOriginalRadius;
        private SgtSphereLandscape _planetaryLandscape;
        private SpaceGraphicsToolkit.Sky.SgtSky _planetSky;
        private SpaceGraphicsToolkit.Cloud.SgtCloud _planetCloud;
        private SpaceGraphicsToolkit.Ocean.SgtOcean _planetOcean;
        private float _skyOriginalHeight;
        private float _cloudOriginalOuterRadius;
        private float _cloudOriginalInnerRadius;
        
        private void Awake()
        {
            // Hook up client state events
            appearanceState.OnModelSetOnClient += OnModelSet;
            appearanceState.OnSizeChanged += OnSizeChanged;

            // Subscribe to refresh signal
            Signals.Get<RefreshModelsOnClientViewscreenSignal>().AddListener(RefreshModels);
        }
        
        private void OnDestroy()
        {
            if (appearanceState != null)
            {
                // Unhook client state events
                appearanceState.OnModelSetOnClient -= OnModelSet;
                appearanceState.OnSizeChanged -= OnSizeChanged;
            }

            // The died and motion handlers are only attached when a controller was found, so they
            // are detached under the same condition.
            if (_appearanceController != null)
            {
                healthState.OnDiedClient -= _onDiedHandler;

                if (motionState != null)
                {
                    motionState.OnMotionStateChangedEvent -= _onMotionStateChangedHandler;
                }
            }

            // Unsubscribe from refresh signal
            Signals.Get<RefreshModelsOnClientViewscreenSignal>().RemoveListener(RefreshModels);
        }

        private void OnModelSet(string model, string exhaustStyle)
        {
            // Empty names are ignored, which also makes RefreshModels do nothing before any model
            // has been set.
            if (string.IsNullOrEmpty(model))
            {
                return;
            }

            // The name and exhaust style are kept so RefreshModels can repeat the request, and so
            // the exhaust style is on hand when the model arrives.
            _model = model;
            _exhaustStyle = exhaustStyle;
            Signals.Get<RequestModelSignal>().Dispatch(model, OnCharacterModelReceived);
        }

        private void RefreshModels()
        {
            // Re-requests the last model. OnCharacterModelReceived returns once a clone exists, so
            // a refresh after loading does not create a second copy.
            OnModelSet(_model, _exhaustStyle);
        }

        private void OnCharacterModelReceived(GameObject model)
        {
            if (_modelLoaded)
            {
                return;
            }
            
            // Clone and setup loaded model
            _clone = Instantiate(model, modelParent);
            delayedTrailRendererStarter.StartTrailRenderers();
            _appearanceController = _clone.GetComponentInChildren<NpcAppearanceController>();
            List<MeshRenderer> excludeFromBounds = new List<MeshRenderer>();
            if (_appearanceController != null)
            {
                // Renderers in this list are left out of both the model's bounds and the bounding
                // object's bounds.
                excludeFromBounds = _appearanceController.ExcludeFromBounds;
            }
            ScaleModel(_clone, characterState.Size, excludeFromBounds);
            positionSmoother.DetachAndFollow(characterState.CharacterName + "'s Model");

            if (_appearanceController != null)
            {
                _appearanceController.SetTrailGradient(_exhaustStyle);
                combatComponent.SetLaunchPoints(_appearanceController.LaunchPoints);

                // The sound lists are converted to arrays when the death effect plays, so the
                // lists current at that moment are used.
                _onDiedHandler = () =>
                {
                    _appearanceController.PlayDeathEffect(characterState.Size,
                        audioPlayerPrefab,
                        appearanceState.InitialDeathSoundList.StringList.AsValueEnumerable().ToArray(),
                        appearanceState.FinalDeathSoundList.StringList.AsValueEnumerable().ToArray());
                };
                healthState.OnDiedClient += _onDiedHandler;
                
                // Trails emit in every motion state except None.
                _onMotionStateChangedHandler = (CharacterMotionStateEnum newState) =>
                {
                    _appearanceController.SetTrailEmit(newState != CharacterMotionStateEnum.None);
                };
                
                if (motionState != null)
                {
                    motionState.OnMotionStateChangedEvent += _onMotionStateChangedHandler;
                }
            }

            var sizeConsumers = _clone.GetComponentsInChildren<ISizeConsumer>();
            foreach (var consumer in sizeConsumers)
            {
                consumer.SetSize(characterState.Size);
            }

            // If the model has no appearance controller, these consumers receive null.
            var appearanceControllerConsumers = _clone.GetComponentsInChildren<INpcAppearanceControllerConsumer>();
            foreach (var consumer in appearanceControllerConsumers)
            {
                consumer.SetNpcAppearanceController(_appearanceController);
            }
            
            // Set last so that later responses, such as those from refreshes, are ignored.
            _modelLoaded = true;
        }
        
        private void ScaleModel(GameObject target, 
            float characterSize, 
            List<MeshRenderer> excludeFromBounds)
        {
            _planetaryLandscape = target.GetComponentInChildren<SgtSphereLandscape>();
            
            if (_planetaryLandscape != null)
            {
                // Procedural planets use their own scaling algorithm since 
                // they instantiate new prefabs based on host planet settings
                ScaleProceduralPlanet(target, _planetaryLandscape, characterSize);
            }
            else
            {
                ScaleToFitWithinBounds(target, boundingObject, excludeFromBounds);
            }
        }
        
        private void ScaleToFitWithinBounds(GameObject target,
            GameObject boundingObj,
            List<MeshRenderer> excludeFromBounds)
        {
            // World-space bounds are used for both objects, so the fit compares their sizes as
            // they currently appear in the scene.
            _targetBounds = GetBounds(target, excludeFromBounds);
            _boundingBounds = GetBounds(boundingObj, excludeFromBounds);
            
            // Avoid division by zero
            Vector3 originalSize = _targetBounds.size;
            Vector3 boundingSize = _boundingBounds.size;
            // Any zero extent, such as a model whose bounds collapse to its pivot, leaves the
            // model at its current scale and position.
            if (originalSize.x == 0 || originalSize.y == 0 || originalSize.z == 0 ||
                boundingSize.x == 0 || boundingSize.y == 0 || boundingSize.z == 0)
            {
                return;
            }

            // Calculate scaling factors for each dimension
            _scaleFactor = Mathf.Min(boundingSize.x / originalSize.x,
                boundingSize.y / originalSize.y,
                boundingSize.z / originalSize.z);
        
            // Scale the object
            target.transform.localScale *= _scaleFactor;
            float scaledSize = _scaleFactor * characterState.Size;
            
            // Correct the model position
            Vector3 offset = (_boundingBounds.center - _targetBounds.center) * _scaleFactor / characterState.Size;
            Vector3 position = target.transform.localPosition;
            position += offset;
            target.transform.localPosition = position;
            
            visualEffectScaler.SetScale(scaledSize);
        }

        private static Bounds GetBounds(GameObject target, List<MeshRenderer> excludeFromBounds)
        {
            var meshRenderers = target.GetComponentsInChildren<MeshRenderer>(true);
            // The bounds start as a zero-size box at the object's pivot, so the pivot is always
            // inside the result. Inactive renderers are included as well.
            Bounds bounds = new Bounds(target.transform.position, Vector3.zero);
            foreach (var mr in meshRenderers)
            {
                if (excludeFromBounds != null && excludeFromBounds.Contains(mr))
                {
                    continue;
                }
                bounds.Encapsulate(mr.bounds);
            }
            
            return bounds;
        }

        private void ScaleProceduralPlanet(GameObject target, SgtSphereLandscape landscape, float characterSize)
        {
            // Cancels the character size on modelParent, so the planet's radius alone sets its
            // size. For size 10, the parent scale is 0.1 and UpdatePlanetSize sets the radius to
            // 5.
            target.transform.parent.localScale = Vector3.one / characterSize;

            // The originals are read before UpdatePlanetSize changes them, because it scales the
            // sky and clouds relative to these values.
            _planetOriginalRadius = landscape.Radius;
            
            _planetSky = target.GetComponentInChildren<SpaceGraphicsToolkit.Sky.SgtSky>();
            _planetCloud = target.GetComponentInChildren<SpaceGraphicsToolkit.Cloud.SgtCloud>();
            _planetOcean = target.GetComponentInChildren<SpaceGraphicsToolkit.Ocean.SgtOcean>();
            
            if (_planetSky != null)
            {
                _skyOriginalHeight = _planetSky.Height;
            }

            if (_planetCloud != null)
            {
                _cloudOriginalOuterRadius = _planetCloud.OuterRadius;
                _cloudOriginalInnerRadius = _planetCloud.InnerRadius;
            }
            
            UpdatePlanetSize(landscape, characterSize);
        }

        private void OnSizeChanged(float newValue)
        {
            // Size changes that arrive before a model is loaded are dropped. ScaleModel applies
            // the size in force when the model arrives.
            if (_clone == null)
            {
                return;
            }

            // Handle procedural planet scaling
            if (_planetaryLandscape != null)
            {
                // Planets change only their radii here, because their parent scale stays fixed at
                // the inverse of the first size.
                UpdatePlanetSize(_planetaryLandscape, newValue);
            }
            // Handle normal model scaling
            else
            {
                // Regular models scale modelParent uniformly, and effects are scaled by the
                // product of the fit factor and the new size.
                modelParent.localScale = Vector3.one * newValue;
                float scaledSize = _scaleFactor * newValue;
                visualEffectScaler.SetScale(scaledSize);
            }
        }
        
        private void UpdatePlanetSize(SgtSphereLandscape landscape, float characterSize)
        {
            // The radius is half the size, so the planet's diameter equals the character size.
            float newOuterRadius = characterSize * 0.5f;

            // The landscape is rebuilt only when the radius actually changes.
            if (!Mathf.Approximately(landscape.Radius, newOuterRadius))
            {
                landscape.Radius = newOuterRadius;
                landscape.MarkForRebuild();
            }

            // A non-positive original radius would make the ratios below meaningless, so the sky,
            // clouds and ocean keep their current values.
            if (_planetOriginalRadius <= 0)
            {
                return;
            }

            if (_planetSky != null)
            {
                _planetSky.InnerMeshRadius = newOuterRadius;
                // The original ratio is preserved. For example, an original radius of 100 with a
                // sky height of 10 gives 0.1, so size 20 yields a radius of 10 and a sky height of
                // 1.
                _planetSky.Height = newOuterRadius * (_skyOriginalHeight / _planetOriginalRadius);
                _planetSky.MarkLutDirty();
            }

            if (_planetCloud != null)
            {
                _planetCloud.OuterRadius = newOuterRadius * (_cloudOriginalOuterRadius / _planetOriginalRadius);
                _planetCloud.InnerRadius = newOuterRadius * (_cloudOriginalInnerRadius / _planetOriginalRadius);
            }
            
            if (_planetOcean != null)
            {
                _planetOcean.Radius = newOuterRadius;
            }
        }
    }
}
