/*
 * Plays and stops sound effects for one ship using a fixed pool of AudioSources. Each signal
 * handler first checks the ship id. A play request fetches the SoundEffect from the loader
 * asynchronously, applies its cooldown, then takes the first idle source and sets clip, loop,
 * volume and pitch. A stop request fades matching sources to zero over half a second, then stops
 * and clears them. During that fade a source still counts as playing, so it is not reused.
 */
using System;
using Cysharp.Threading.Tasks;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using PrimeTween;
using UnityEngine;
using deVoid.Utils;
using ZLinq;

namespace VALVATOR.Audio
{
    public class SoundEffectController : MonoBehaviour
    {
        [SerializeField] 
        private AssignedShip assignedShip;
        
        [SerializeField] 
        private SoundEffectLoader soundEffectLoader;
        
        [SerializeField]
        private AudioSource[] audioSources;
        
        [SerializeField] 
        private float pitchVariance = 0.1f;

        private void Awake()
        {
            Signals.Get<SoundEffectPlayedSignal>().AddListener(OnSoundEffectPlayed);
            Signals.Get<SoundEffectStoppedSignal>().AddListener(OnSoundEffectStopped);
            Signals.Get<AllSoundEffectsStoppedSignal>().AddListener(StopAllSoundEffects);
            Signals.Get<AllLoopingSoundEffectsStoppedSignal>().AddListener(StopAllLoopingSoundEffects);
        }

        private void OnDestroy()
        {
            Signals.Get<SoundEffectPlayedSignal>().RemoveListener(OnSoundEffectPlayed);
            Signals.Get<SoundEffectStoppedSignal>().RemoveListener(OnSoundEffectStopped);
            Signals.Get<AllSoundEffectsStoppedSignal>().RemoveListener(StopAllSoundEffects);
            Signals.Get<AllLoopingSoundEffectsStoppedSignal>().RemoveListener(StopAllLoopingSoundEffects);
        }

        private void OnSoundEffectPlayed(int targetObjectId, string id)
        {
            // The signal callback returns void, so the awaited loader lookup runs detached.
            PlaySoundEffect(targetObjectId, id).Forget();
        }
        
        private void OnSoundEffectStopped(int targetObjectId, string id)
        {
            StopSoundEffect(targetObjectId, id);
        }

        private async UniTaskVoid PlaySoundEffect(int targetObjectId, string id)
        {
            if (assignedShip.Id != targetObjectId)return;
            
            Debug.Log($"[SoundEffectController] Playing sound effect '{id}' for object ID {targetObjectId}");
            var soundEffect = await soundEffectLoader.GetSoundEffectForId(id);
            if (soundEffect == null)return;
            
            // Cooldown check
            if (Time.time - soundEffect.lastPlayedTime < soundEffect.cooldownInterval)
            {
                // With a 0.5-second cooldown and a last play at 10.0, a request at 10.2 lands here
                // with 0.3 seconds remaining and is dropped.
                var remaining = soundEffect.cooldownInterval - (Time.time - soundEffect.lastPlayedTime);
                Debug.Log($"[SoundEffectController] Sound effect '{id}' is on cooldown. Time remaining: {remaining:F1} sec.");
                return;
            }
            // The time is stamped before a free source is found, so a request dropped for lack of
            // sources still starts the cooldown.
            soundEffect.lastPlayedTime = Time.time;
            
            // Get first not playing audio source and assign sound effect, then play
            var source = audioSources.AsValueEnumerable().FirstOrDefault(src => !src.isPlaying);
            // When every source is busy, the request is dropped rather than interrupting a source.
            if (source == null)
            {
                Debug.LogWarning("[SoundEffectController] No available audio source to play sound effect.");
                return;
            }
            
            source.clip = soundEffect.clip;
            source.loop = soundEffect.loop;
            // Stop fades leave sources at volume 0, so the volume is restored before reuse.
            source.volume = 1f;
            
            if (soundEffect.varyPitch)
            {
                // With the default variance of 0.1, the pitch falls between 0.9 and 1.1.
                source.pitch = UnityEngine.Random.Range(1f - pitchVariance, 1f + pitchVariance);
            }
            else
            {
                // Pitch is reset because a reused source may still carry a varied pitch from an
                // earlier effect.
                source.pitch = 1f;
            }
            
            source.Play();
        }
        
        private void StopSoundEffect(int targetObjectId, string id)
        {
            if (assignedShip.Id != targetObjectId)return;
            
            var soundEffect = soundEffectLoader.GetSoundEffectForIdIfLoaded(id);
            // Sources are matched by clip reference, so without a SoundEffect and its clip there
            // is nothing to compare against.
            if (soundEffect == null || soundEffect.clip == null)return;
            
            foreach (var source in audioSources)
            {
                // Every source playing this clip fades out, including overlapping copies of the
                // same effect.
                if (source.isPlaying && source.clip == soundEffect.clip)
                {
                    Tween.AudioVolume(source, 0f, new TweenSettings {duration=0.5f})
                        .OnComplete(() =>
                        {
                            // Clearing the clip and loop flag returns the source to a neutral
                            // state for the next play.
                            source.Stop();
                            source.clip = null;
                            source.loop = false;
                            Debug.Log($"[SoundEffectController] Stopped sound effect '{id}'.");
                        });
                }
            }
        }
        
        /// <summary>
        /// Fades every playing source, whatever effect it holds.
        /// </summary>
        private void StopAllSoundEffects(int targetObjectId)
        {
            if (assignedShip.Id != targetObjectId) return;

            foreach (var source in audioSources)
            {
                if (source.isPlaying)
                {
                    // Smoothly fade out the volume to 0 in 0.5 seconds.
                    Tween.AudioVolume(source, 0f, new TweenSettings {duration=0.5f})
                        .OnComplete(() =>
                        {
                            source.Stop();
                            source.clip = null;
                            source.loop = false;
                        });
                }
            }
        }

        private void StopAllLoopingSoundEffects(int targetObjectId)
        {
            if (assignedShip.Id != targetObjectId) return;

            // Smoothly fade out only the looping audio sources.
            foreach (var source in audioSources)
            {
                // Only sources flagged to loop fade, so one-shot effects finish on their own.
                if (source.isPlaying && source.loop)
                {
                    Tween.AudioVolume(source, 0f, new TweenSettings {duration=0.5f})
                        .OnComplete(() =>
                        {
                            source.Stop();
                            source.clip = null;
                            source.loop = false;
                        });
                }
            }
        }
    }
}
