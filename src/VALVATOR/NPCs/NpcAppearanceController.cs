using System.Collections.Generic;
using AYellowpaper.SerializedCollections;
using deVoid.Utils;
using PrimeTween;
using UnityEngine;
using VALVATOR.CoreTypes.Messaging;

namespace VALVATOR.NPCs
{
    // Sits on a character model: its trails, launch points and death effect.
    public class NpcAppearanceController : MonoBehaviour
    {
        [SerializeField] private List<MeshRenderer> excludeFromBounds = new();
        [SerializeField] private List<Transform> launchPoints = new();
        // Each exhaust style has its own trails, whose renderers carry that style's gradient.
        [SerializeField] private SerializedDictionary<string, List<TrailRenderer>> trailsByExhaustStyle = new();
        [SerializeField] private GameObject deathEffectPrefab;
        [SerializeField] private float finalDeathSoundDelay = 1f;

        public List<MeshRenderer> ExcludeFromBounds => excludeFromBounds;
        public List<Transform> LaunchPoints => launchPoints;

        // A style the model has no trails for leaves its trails as they are.
        public void SetTrailGradient(string exhaustStyle)
        {
            // An unknown or null style changes nothing. A known style enables only its own trails
            // and disables the trails of every other style.
            if (exhaustStyle == null || !trailsByExhaustStyle.ContainsKey(exhaustStyle))
            {
                return;
            }
            foreach (var (style, trails) in trailsByExhaustStyle)
            {
                trails.ForEach(trail => trail.enabled = style == exhaustStyle);
            }
        }

        /// <summary>
        /// Applies to the trails of every style, enabled or not.
        /// </summary>
        public void SetTrailEmit(bool emit)
        {
            foreach (var trails in trailsByExhaustStyle.Values)
            {
                trails.ForEach(trail => trail.emitting = emit);
            }
        }

        // The death effect at the character's size, a random initial then a random final death sound; the model hides.
        public void PlayDeathEffect(float size, GameObject audioPlayerPrefab, string[] initialSounds, string[] finalSounds)
        {
            if (deathEffectPrefab != null)
            {
                Instantiate(deathEffectPrefab, transform.position, transform.rotation).transform.localScale = Vector3.one * size;
            }
            // Taken now so the delayed final sound plays where the character died, even if this
            // object moves or goes away before the delay ends.
            var position = transform.position;
            PlayRandomSound(audioPlayerPrefab, initialSounds, position);
            Tween.Delay(finalDeathSoundDelay).OnComplete(() => PlayRandomSound(audioPlayerPrefab, finalSounds, position));
            // The model is hidden, not destroyed.
            gameObject.SetActive(false);
        }

        private static void PlayRandomSound(GameObject audioPlayerPrefab, string[] sounds, Vector3 position)
        {
            // With no prefab or no sounds, no player object is spawned.
            if (audioPlayerPrefab == null || sounds.Length == 0)
            {
                return;
            }
            var player = Instantiate(audioPlayerPrefab, position, Quaternion.identity);
            // Random.Range with ints excludes the upper bound, so every index is valid.
            Signals.Get<RequestSoundEffectAudioClipSignal>().Dispatch(sounds[Random.Range(0, sounds.Length)], (clip, _) =>
            {
                var source = player.GetComponent<AudioSource>();
                source.clip = clip;
                source.Play();
                // The player object lives as long as its clip, or is destroyed at once if no clip
                // comes back.
                Destroy(player, clip != null ? clip.length : 0f);
            });
        }
    }
}
