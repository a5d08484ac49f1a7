using System.Collections.Generic;
using System.Linq;
using AYellowpaper.SerializedCollections;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Ship.Shared;
using UnityEngine;
using UnityEngine.UI;
using ZLinq;

namespace VALVATOR.UI.Shared
{
    /// <summary>
    /// Base behaviour for a sensor screen that renders tracked spawned objects as blips, handles zoom,
    /// and manages blip/reticle pooling.
    ///
    /// Subscribes to the sensors component's <c>OnCharacterSpawnedEvent</c>/<c>OnCharacterDespawnedEvent</c>/
    /// <c>OnCharacterSelectedEvent</c>; derived classes may override the spawn/despawn handling, zoom and per-frame updates.
    ///
    /// The zoom model scales the content container, while blips and reticles receive the inverse "counter zoom"
    /// so they keep a constant on-screen size.
    /// </summary>
    public class SensorScreenUiBase : MonoBehaviour
    {
        /// <summary>
        /// Blip.Size is mapped from this range onto reticle sizes; InverseLerp clamps, so sizes
        /// below 1 or above 300 get the smallest or largest reticle.
        /// </summary>
        public const int MinCharacterSize = 1;
        public const int MaxCharacterSize = 300;
        public const int MinBlipSizeDelta = 25;
        public const int MaxBlipSizeDelta = 100;
        
        /// <summary>
        /// Reticle edge length before counter zoom. Example: a blip of Size 150.5 gives t = 0.5 and
        /// a 110 x 110 reticle.
        /// </summary>
        private const int MinReticleSizeDelta = 60;
        private const int MaxReticleSizeDelta = 160;

        /// <summary>
        /// Zoom stays within these bounds, so it is never zero and 1 / zoom is finite: counter zoom
        /// runs from about 7.69 at 0.13 down to 0.25 at 4.
        /// </summary>
        private const float MinZoom = 0.13f;
        private const float MaxZoom = 4f;
        
        [Header("Base Class References")]
        [SerializeField] protected SensorsBase sensorsBase;
        [SerializeField] protected Canvas canvas;
        [SerializeField] protected RectTransform contentContainer;
        [SerializeField] protected RectTransform sensorArea;
        [SerializeField] protected RectTransform blipContainer;
        [SerializeField] protected RectTransform reticleContainer;
        
        [Header("View")]
        [Tooltip("0 = top-down (use world Z), 90 = side view (use world Y). Interpolates between them.")]
        [SerializeField, Range(0f, 90f)] protected float viewAngleDegrees;
        
        [Header("Zoom")]
        [SerializeField] private bool allowZoom = true;
        [SerializeField, Range(MinZoom, MaxZoom)] protected float zoom = 1f;
        [SerializeField] protected float zoomSpeed = 0.1f;
        /// <summary>
        /// Zoom last applied to the container; Zoom rewrites the scales only when the clamped zoom
        /// differs from this.
        /// </summary>
        protected float LastZoom = 1f;
        
        protected Vector3 CounterZoom = Vector3.one;
        
        [SerializeField] protected RectTransform[] objectsThatConsumeZoom;

        [Space(10)]
        [SerializeField] protected GameObject blipPrefab;
        [SerializeField] protected List<SensorBlipUiBase> blipPool;

        [Space(10)]
        [SerializeField] protected GameObject reticlePrefab;
        [SerializeField] protected List<RectTransform> reticlePool;
        
        public float ViewAngleDegrees => viewAngleDegrees;
        
        protected virtual void OnEnable()
        {
            // Subscriptions last only while enabled, so spawns, despawns and selections raised
            // while disabled are not seen.
            sensorsBase.OnCharacterSpawnedEvent += OnCharacterSpawned;
            sensorsBase.OnCharacterDespawnedEvent += OnCharacterDespawned;
            sensorsBase.OnCharacterSelectedEvent += OnCharacterSelected;
            
            // Kept equal to the inverse of zoom, so it matches the serialized zoom before any
            // scroll.
            CounterZoom = Vector3.one * (1 / zoom);
        }
        
        protected virtual void OnDisable()
        {
            sensorsBase.OnCharacterSpawnedEvent -= OnCharacterSpawned;
            sensorsBase.OnCharacterDespawnedEvent -= OnCharacterDespawned;
            sensorsBase.OnCharacterSelectedEvent -= OnCharacterSelected;
        }
        
        private void Awake()
        {
            // Pooled reticles start hidden; only OnCharacterSelected shows them.
            foreach (var reticle in reticlePool)
            {
                reticle.gameObject.SetActive(false);
            }
        }

        /// <summary>Per-frame update; drives zoom handling. Override to add further per-frame visual updates.</summary>
        protected virtual void Update()
        {
            Zoom();
        }

        /// <summary>
        /// Per-frame late update. Reticle position updates are deferred to LateUpdate so they sample
        /// blip.anchoredPosition after blip movement (in Update) has completed, avoiding one-frame lag.
        /// </summary>
        protected virtual void LateUpdate()
        {
            UpdateReticlePositions();
        }
        
        protected virtual void Zoom()
        {
            if (!allowZoom) return;
            
            // A Screen Space Overlay canvas needs a null camera for RectTransformUtility; other
            // modes use the canvas camera, which is also null when there is no canvas.
            var renderCamera = canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas?.worldCamera;
            
            var isPointerInZoomableArea = RectTransformUtility.RectangleContainsScreenPoint(sensorArea, Input.mousePosition, renderCamera);
            if (!isPointerInZoomableArea) return;

            // Active elements listed here keep the wheel to themselves, so scrolling over one
            // leaves zoom unchanged. Inactive ones are ignored.
            var isPointerOverImage = objectsThatConsumeZoom.AsValueEnumerable().Any(zoomConsumer => 
                zoomConsumer.gameObject.activeInHierarchy && RectTransformUtility.RectangleContainsScreenPoint(zoomConsumer, Input.mousePosition, renderCamera));
            
            if (isPointerOverImage) return;
            
            // One wheel notch (scroll 1) at zoomSpeed 0.1 takes zoom from 1 to 1.1.
            zoom = Mathf.Clamp(zoom + Input.mouseScrollDelta.y * zoomSpeed, MinZoom, MaxZoom);

            // No scroll, or scrolling further against a limit, leaves zoom equal to LastZoom, and
            // nothing is moved.
            if (Mathf.Approximately(zoom, LastZoom)) return;
            
            // The content point under the cursor becomes the new pivot and is then placed back
            // under the cursor, so scaling around the pivot keeps that point fixed on screen.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(contentContainer, 
                Input.mousePosition, renderCamera, out var oldLocalMousePos);
            
            RectTransformUtility.ScreenPointToLocalPointInRectangle(sensorArea, 
                Input.mousePosition, renderCamera, out var areaLocalMousePos);
            
            var normalizedPointInArea = Rect.PointToNormalized(sensorArea.rect, areaLocalMousePos);
            
            var areaRect = sensorArea.rect;
            var areaWidth = areaRect.width;
            var areaHeight = areaRect.height;
            
            // Rect.PointToNormalized clamps to 0..1, so a cursor outside the content rect pins the
            // pivot to its nearest edge.
            var newPivot = Rect.PointToNormalized(contentContainer.rect, oldLocalMousePos);

            // Offset of the cursor from the centre of sensorArea. Example: normalized (0.75, 0.5)
            // in an 800 x 600 area gives (200, 0).
            var pivotOffsetInSensorArea = new Vector2(
                normalizedPointInArea.x * areaWidth - areaWidth / 2f, 
                normalizedPointInArea.y * areaHeight - areaHeight / 2);

            contentContainer.pivot = newPivot;
            contentContainer.anchoredPosition = pivotOffsetInSensorArea;
            contentContainer.localScale = Vector3.one * zoom;
            CounterZoom = Vector3.one * (1 / zoom);

            // Only active blips are rescaled here; a pooled blip gets its counter zoom from Init
            // when it is reused.
            foreach (var blip in activeBlips.Values)
            {
                blip.RectTransform.localScale = CounterZoom;
            }

            foreach (var reticle in ActiveReticles.Values)
            {
                reticle.localScale = CounterZoom;
            }

            LastZoom = zoom;
        }

        /// <summary>
        /// Syncs each active reticle's position and size with its associated blip. Runs in LateUpdate
        /// so blip positions (updated in Update) are already finalized for the frame.
        /// </summary>
        private void UpdateReticlePositions()
        {
            foreach (var (spawnedObject, reticle) in ActiveReticles)
            {
                // A reticle whose object has no blip keeps its last position and size.
                if (!activeBlips.ContainsKey(spawnedObject)) continue;
                
                var blip = activeBlips[spawnedObject];
                if (blip == null) continue;

                reticle.anchoredPosition = blip.RectTransform.anchoredPosition;

                var sizeDeltaScale = Mathf.InverseLerp(MinCharacterSize, MaxCharacterSize, blip.Size);
                var scaledSizeDelta = Mathf.Lerp(MinReticleSizeDelta, MaxReticleSizeDelta, sizeDeltaScale);
                reticle.sizeDelta = new Vector2(scaledSizeDelta, scaledSizeDelta);
            }
        }
        
        /// <summary>
        /// A second spawn event for an object that already has a blip is ignored.
        /// </summary>
        protected virtual void OnCharacterSpawned(SpawnedObject spawnedObject)
        {
            if (activeBlips.ContainsKey(spawnedObject))
            {
                return;
            }
            
            // Reuses the first pooled blip, else instantiates one under blipContainer; removing a
            // fresh instance from the pool below does nothing.
            var blip = blipPool.Count > 0
                ? blipPool[0]
                : Instantiate(blipPrefab, blipContainer).GetComponent<SensorBlipUiBase>();
            
            var counterZoom = Vector3.one * (1 / zoom);
            
            blip.Init(spawnedObject, counterZoom, this);
            
            activeBlips.Add(spawnedObject, blip);
            blipPool.Remove(blip);
        }
        
        protected virtual void OnCharacterDespawned(SpawnedObject spawnedObject)
        {
            if (!activeBlips.ContainsKey(spawnedObject)) return;
            
            var blip = activeBlips[spawnedObject];
            if (blip == null) return;
            
            // After OnDespawned the blip goes back to the pool, ready for the next
            // OnCharacterSpawned.
            blip.OnDespawned();
            
            activeBlips.Remove(spawnedObject);
            blipPool.Add(blip);
        }

        /// <summary>
        /// Rebuilds the active reticles to match the current <see cref="SensorsBase.SelectedObjects"/> set,
        /// so each selected object that has a blip gets exactly one reticle sitting over it.
        /// </summary>
        private void OnCharacterSelected(SpawnedObject spawnedObject)
        {
            // Every selection event returns all reticles to the pool and rebuilds them from the
            // whole SelectedObjects set, whatever object the event names.
            foreach (var reticle in ActiveReticles.Values)
            {
                reticle.gameObject.SetActive(false);
                reticlePool.Add(reticle);
            }
            
            ActiveReticles.Clear();
            
            if (sensorsBase?.SelectedObjects == null) return;

            foreach (var selectedObject in sensorsBase.SelectedObjects)
            {
                // A selected object without a blip gets no reticle.
                if (!activeBlips.ContainsKey(selectedObject))
                {
                    continue;
                }
                
                RectTransform reticle;
                if (reticlePool.Count > 0)
                {
                    reticle = reticlePool[0];
                    reticlePool.RemoveAt(0);
                }
                else
                {
                    reticle = Instantiate(reticlePrefab, reticleContainer).GetComponent<RectTransform>();
                }
                
                reticle.gameObject.SetActive(true);

                // Set here because Zoom rescales reticles only when zoom changes.
                var counterZoom = Vector3.one * (1 / zoom);
                reticle.localScale = counterZoom;
                
                ActiveReticles.Add(selectedObject, reticle);
            }
        }
        
        /// <summary>
        /// Projects a world-space position onto the sensor screen's 2D plane using the configured view angle.
        /// The view angle blends between a top-down view (uses world Z) and a side view (uses world Y),
        /// producing an isometric-like projection when the angle is between 0 and 90.
        /// </summary>
        /// <param name="worldPosition">World-space position to project.</param>
        /// <param name="scale">Pixels-per-world-unit scale applied to the final 2D position.</param>
        public Vector2 ProjectWorldToAnchoredPosition(Vector3 worldPosition, float scale = SensorsBase.SensorScale)
        {
            // 0 = top-down (use world Z), 90 = side view (use world Y)
            var angleRadians = viewAngleDegrees * Mathf.Deg2Rad;
            // Example: at 0° the screen y is world z; at 90° it is world y; at 45° a point with z
            // = 10 and y = 0 gets 7.07 before scale.
            var yComponent = worldPosition.z * Mathf.Cos(angleRadians) + worldPosition.y * Mathf.Sin(angleRadians);
            return new Vector2(worldPosition.x, yComponent) * scale;
        }

        public bool TopDownView { get; protected set; } = true;
        
        [Space(10)]
        [SerializeField] protected SerializedDictionary<SpawnedObject, SensorBlipUiBase> activeBlips = new();
        
        // Runtime-only mapping from tracked spawned object -> active reticle, rebuilt by OnCharacterSelected.
        protected readonly Dictionary<SpawnedObject, RectTransform> ActiveReticles = new();
    }
}
