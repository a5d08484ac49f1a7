/*
 * Scales the width of each trail renderer on this object and its children, inactive ones included,
 * from the width cached when that trail was first seen.
 */
using AYellowpaper.SerializedCollections;
using UnityEngine;

namespace VALVATOR.Visuals.Effects
{
    public class VisualEffectScaler : MonoBehaviour
    {
        [SerializeField] private SerializedDictionary<TrailRenderer, float> widthMultiplierCache = new();

        public void SetScale(float scale)
        {
            var trailRenderers = GetComponentsInChildren<TrailRenderer>(true);
            foreach (var trailRenderer in trailRenderers)
            {
                // A width is cached only on first sight, so scales do not compound: with base
                // width 1, SetScale(2) then SetScale(3) gives 3, not 6.
                if (!widthMultiplierCache.TryGetValue(trailRenderer, out float originalWidth))
                {
                    originalWidth = trailRenderer.widthMultiplier;
                    widthMultiplierCache.Add(trailRenderer, originalWidth);
                }
                
                trailRenderer.widthMultiplier = widthMultiplierCache[trailRenderer] * scale;
            }
        }
    }
}
