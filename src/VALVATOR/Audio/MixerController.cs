/*
 * Tweens a named AudioMixer parameter to a new volume when a volume-change signal names this ship.
 * The incoming 0–100 value is scaled to 0–1. The mixer's current decibel value is converted back
 * to that scale to start the tween, and each tween step converts to decibels again before writing.
 */
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using deVoid.Utils;
using PrimeTween;
using UnityEngine;
using UnityEngine.Audio;

namespace VALVATOR.Audio
{
    public class MixerController : MonoBehaviour
    {
        [SerializeField] private AssignedShip assignedShip;
        [SerializeField] private AudioMixer audioMixer;
        [SerializeField] private float transitionDuration = 1f;

        private void Awake()
        {
            Signals.Get<VolumeChangedSignal>().AddListener(SetVolume);
        }
        
        private void OnDestroy()
        {
            Signals.Get<VolumeChangedSignal>().RemoveListener(SetVolume);
        }

        private void SetVolume(int objectId, string parameterName, float volume)
        {
            // A volume of 50 becomes 0.5, which the tween finally writes as about -6 dB.
            var valueToTween = volume * 0.01f;
            
            if (assignedShip.Id != objectId)
            {
                return;
            }

            audioMixer.GetFloat(parameterName, out float currentValue);
            Tween.Custom<float>(GetNormalizedVolumeFromDecibels(currentValue), valueToTween, transitionDuration,
                newVal => audioMixer.SetFloat(parameterName, GetDecibelsFromNormalizedVolume(newVal)));
        }

        private static float GetDecibelsFromNormalizedVolume(float normalizedVolume)
        {
            // Zero maps to -80 dB, since Log10(0) would be negative infinity.
            return Mathf.Approximately(normalizedVolume, 0) ? -80 : Mathf.Log10(normalizedVolume) * 20;
        }

        private static float GetNormalizedVolumeFromDecibels(float decibelVolume)
        {
            return Mathf.Approximately(decibelVolume, -80) ? 0 : Mathf.Pow(10, decibelVolume / 20);
        }
    }
}
