using PrimeTween;
using UnityEngine;

namespace VALVATOR.Visuals.Effects
{
    // Starts the trails under it after a delay, so a model placed at spawn leaves no streak.
    public class DelayedTrailRendererStarter : MonoBehaviour
    {
        [SerializeField] private float delay = 0.5f;

        public void StartTrailRenderers()
        {
            // Includes inactive children, so trails enabled later also wait for the delay.
            var trails = GetComponentsInChildren<TrailRenderer>(true);
            foreach (var trail in trails)
            {
                trail.emitting = false;
            }
            Tween.Delay(delay).OnComplete(() =>
            {
                foreach (var trail in trails)
                {
                    // Skips trails destroyed during the delay.
                    if (trail != null)
                    {
                        trail.emitting = true;
                    }
                }
            });
        }
    }
}
