/*
 * Keeps mixer volumes in a Mirror SyncDictionary so that values set on the server reach the
 * clients. It saves known parameters to PlayerPrefs and announces each change with
 * VolumeChangedSignal. The server seeds the dictionary from PlayerPrefs when it starts, and Set
 * Volume cues from any client go through CmdSetVolume. RefreshHooks replays the current values
 * when asked.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using deVoid.Utils;
using Template.Scripts.Utilities;

namespace VALVATOR.Audio
{
    public class VolumeState : NetworkBehaviour
    {
        // Exposed mixer parameter -> PlayerPrefs key its volume is kept under.
        private static readonly Dictionary<string, string> VolumeKeys = new()
        {
            { "MasterVolume", PlayerPrefsConstants.MasterVolumeKey },
            { "MusicVolume", PlayerPrefsConstants.MusicVolumeKey },
            { "SoundEffectsVolume", PlayerPrefsConstants.SoundEffectsVolumeKey },
            { "EngineHumVolume", PlayerPrefsConstants.EngineHumVolumeKey },
            { "AmbienceVolume", PlayerPrefsConstants.AmbienceVolumeKey },
            { "VideoVolume", PlayerPrefsConstants.VideoVolumeKey }
        };

        [SerializeField] private IdentifiableObject spawnedObject;

        /// <summary>
        /// Written only on the server, in OnStartServer and CmdSetVolume; the changes then sync to
        /// clients.
        /// </summary>
        private readonly SyncDictionary<string, float> volumes = new();

        private void Awake()
        {
            // Hooked in Awake, before OnStartServer seeds the dictionary.
            volumes.OnChange += OnVolumesChanged;
            Signals.Get<SetVolumeCommandSignal>().AddListener(CmdSetVolume);
            Signals.Get<RefreshHookSignal>().AddListener(RefreshHooks);
        }

        private void OnDestroy()
        {
            volumes.OnChange -= OnVolumesChanged;
            Signals.Get<SetVolumeCommandSignal>().RemoveListener(CmdSetVolume);
            Signals.Get<RefreshHookSignal>().RemoveListener(RefreshHooks);
        }

        public override void OnStartServer()
        {
            foreach (var (parameter, key) in VolumeKeys)
            {
                // Only parameters saved earlier are loaded; the others stay absent, and nothing is
                // dispatched for them.
                if (PlayerPrefs.HasKey(key))
                {
                    volumes[parameter] = PlayerPrefs.GetFloat(key);
                }
            }
        }

        private void RefreshHooks(int targetObjectId)
        {
            if (spawnedObject.Id != targetObjectId) return;

            // Replays every stored value, each with the object's id.
            foreach (var (parameter, volume) in volumes)
            {
                Signals.Get<VolumeChangedSignal>().Dispatch(spawnedObject.Id, parameter, volume);
            }
        }

        [Command(requiresAuthority = false)]
        private void CmdSetVolume(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
                return;

            if (JsonHelper.TryDeserializeObject(data, out SetVolumeCue cue) && !string.IsNullOrEmpty(cue.mixerParameter))
            {
                // Any parameter name is accepted, but a name not in VolumeKeys is synced and
                // announced without being saved.
                volumes[cue.mixerParameter] = cue.volume;
            }
            else
            {
                Debug.LogError($"[VolumeState] Failed to parse Set Volume cue: {data}");
            }
        }

        /// <summary>
        /// The third argument is the old value, so the new value is read from the dictionary.
        /// </summary>
        private void OnVolumesChanged(SyncDictionary<string, float>.Operation op, string parameter, float oldValue)
        {
            // Removals and clears are ignored; only additions and updates are saved and announced.
            if (op != SyncDictionary<string, float>.Operation.OP_ADD && op != SyncDictionary<string, float>.Operation.OP_SET)
                return;

            var volume = volumes[parameter];
            if (VolumeKeys.TryGetValue(parameter, out var key))
            {
                // Runs wherever OnChange fires, so the value is saved to PlayerPrefs there as
                // well.
                PlayerPrefs.SetFloat(key, volume);
            }
            Signals.Get<VolumeChangedSignal>().Dispatch(spawnedObject.Id, parameter, volume);
        }

        [Serializable]
        public class SetVolumeCue
        {
            public string mixerParameter;
            public float volume;
        }
    }
}
