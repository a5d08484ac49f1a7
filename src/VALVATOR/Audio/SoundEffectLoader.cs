/*
 * Indexes the content pack's sound effects, loads their clips lazily from disk with
 * UnityWebRequest, and answers clip and id requests that arrive as signals. Awake registers the
 * listeners, and Start begins an async scan. The scan adds an entry for each audio file, then adds
 * or replaces entries by id from the definitions file, awaits the preloads and finally dispatches
 * a loaded signal. The flightDirector flag picks which set of signals is used, so a Flight
 * Director loader and a crew loader can run side by side.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using VALVATOR.Config;
using VALVATOR.CoreTypes.Messaging;
using deVoid.Utils;
using Template.Scripts.Utilities;
using UnityEngine;
using UnityEngine.Networking;
using ZLinq;

namespace VALVATOR.Audio
{
    // Sound effects are the audio files under the content pack's Audio/SoundEffects/ (id = file name without extension);
    // the optional SoundEffects.json there lists SoundEffect entries (path relative to that folder) with their settings.
    public class SoundEffectLoader : MonoBehaviour
    {
        private const string SoundEffectsSubdirectory = "Audio/SoundEffects/";
        private const string DefinitionsFileName = "SoundEffects.json";
        private static readonly string[] SupportedExtensions = { ".wav", ".ogg", ".mp3" };

        [SerializeField] private bool flightDirector;

        private readonly Dictionary<string, SoundEffect> _soundEffects = new();

        /// <summary>
        /// The flag is read on each use, so it must not change between Awake and OnDestroy;
        /// otherwise the listener would be removed from a different signal than it was added to.
        /// </summary>
        private ASignal<string, Action<AudioClip, bool>> AudioClipRequest => flightDirector
            ? Signals.Get<FdRequestSoundEffectAudioClipSignal>() : Signals.Get<RequestSoundEffectAudioClipSignal>();

        private ASignal<string, Action<string>> IdFromPathRequest => flightDirector
            ? Signals.Get<FdRequestSoundEffectIdFromPathSignal>() : Signals.Get<RequestSoundEffectIdFromPathSignal>();

        private void Awake()
        {
            AudioClipRequest.AddListener(OnRequestSoundEffectAudioClip);
            IdFromPathRequest.AddListener(OnRequestSoundEffectIdFromPath);
        }

        private void OnDestroy()
        {
            AudioClipRequest.RemoveListener(OnRequestSoundEffectAudioClip);
            IdFromPathRequest.RemoveListener(OnRequestSoundEffectIdFromPath);
        }

        private void Start()
        {
            LoadSoundEffects().Forget();
        }

        public async UniTask<SoundEffect> GetSoundEffectForId(string id)
        {
            // Unknown ids, including any that arrive before the scan has added them, log an error
            // and return null.
            if (!_soundEffects.TryGetValue(id, out var soundEffect))
            {
                Debug.LogError($"[SoundEffectLoader] Unknown sound effect: {id}");
                return null;
            }

            if (soundEffect.clip == null)
            {
                var clip = await LoadClip(soundEffect.path);
                // Checked again after the await because another call for the same id may have
                // loaded the clip in the meantime; the first clip stored is kept.
                if (soundEffect.clip == null)
                {
                    soundEffect.clip = clip;
                }
            }

            // A failed load leaves clip null and returns null, so the next call for that id tries
            // to load it again.
            return soundEffect.clip != null ? soundEffect : null;
        }

        public SoundEffect GetSoundEffectForIdIfLoaded(string id)
        {
            // Returns the entry even if its clip has not loaded yet, so callers must check clip
            // themselves.
            return _soundEffects.TryGetValue(id, out var soundEffect) ? soundEffect : null;
        }

        private async UniTaskVoid LoadSoundEffects()
        {
            var folder = Path.Combine(ConfigManager.ContentPackPath, SoundEffectsSubdirectory);
            if (!Directory.Exists(folder))
            {
                Debug.LogError($"[SoundEffectLoader] Folder does not exist: {folder}");
                return;
            }

            // The search is recursive, so "Ui/Alarm.wav" gets path "Ui/Alarm.wav" and id "Alarm".
            // Two files with the same name in different folders share an id, and the one added
            // last wins.
            foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                // The extension is lower-cased first, so ".WAV" also counts, while
                // SoundEffects.json itself never does.
                if (SupportedExtensions.AsValueEnumerable().Contains(Path.GetExtension(file).ToLowerInvariant()))
                {
                    // Backslashes become forward slashes so these paths match the ones compared in
                    // OnRequestSoundEffectIdFromPath.
                    AddSoundEffect(new SoundEffect { path = Path.GetRelativePath(folder, file).Replace('\\', '/') });
                }
            }

            var definitionsPath = Path.Combine(folder, DefinitionsFileName);
            if (File.Exists(definitionsPath))
            {
                // If parsing fails, the error is logged and the entries from the file scan are
                // kept as they are.
                if (File.ReadAllText(definitionsPath).TryDeserializeObject(out List<SoundEffect> definitions))
                {
                    foreach (var definition in definitions)
                    {
                        // A definition whose id matches a scanned file's id replaces that entry. A
                        // definition without an id takes one from its path.
                        AddSoundEffect(definition);
                    }
                }
                else
                {
                    Debug.LogError($"[SoundEffectLoader] Failed to parse sound effects: {definitionsPath}");
                }
            }

            // Preloads run one at a time, each awaited, before the loaded signal is sent.
            foreach (var soundEffect in _soundEffects.Values.AsValueEnumerable().Where(s => s.preload).ToList())
            {
                await GetSoundEffectForId(soundEffect.id);
            }

            Debug.Log($"[SoundEffectLoader] Loaded {_soundEffects.Count} sound effects.");
            if (flightDirector)
            {
                // The logged count above includes entries whose clips failed to load.
                Signals.Get<FdSoundEffectsLoadedSignal>().Dispatch();
            }
            else
            {
                Signals.Get<SoundEffectsLoadedSignal>().Dispatch();
            }
        }

        private void AddSoundEffect(SoundEffect soundEffect)
        {
            if (string.IsNullOrEmpty(soundEffect.id))
            {
                // For example, a path of "Ui/Alarm.ogg" gives the id "Alarm".
                soundEffect.id = Path.GetFileNameWithoutExtension(soundEffect.path);
            }
            _soundEffects[soundEffect.id] = soundEffect;
        }

        private async UniTask<AudioClip> LoadClip(string relativePath)
        {
            var filePath = Path.GetFullPath(Path.Combine(ConfigManager.ContentPackPath, SoundEffectsSubdirectory, relativePath));
            // The full path is turned into an absolute file URI for UnityWebRequest, and the using
            // statement disposes the request on every exit.
            using var request = UnityWebRequestMultimedia.GetAudioClip(new Uri(filePath).AbsoluteUri, AudioType.UNKNOWN);

            var operation = request.SendWebRequest();
            while (!operation.isDone)
            {
                // Polls once per Update. Destroying this component cancels the wait, so the load
                // ends with a cancellation instead of returning a clip.
                await UniTask.Yield(PlayerLoopTiming.Update, this.GetCancellationTokenOnDestroy());
            }

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"[SoundEffectLoader] Failed to load sound effect: {filePath}");
                return null;
            }

            return DownloadHandlerAudioClip.GetContent(request);
        }

        private void OnRequestSoundEffectAudioClip(string id, Action<AudioClip, bool> callback)
        {
            // Runs fire-and-forget because the listener returns nothing; the callback fires later,
            // once the clip is ready or has failed.
            AnswerAudioClipRequest(id, callback).Forget();
        }

        private async UniTaskVoid AnswerAudioClipRequest(string id, Action<AudioClip, bool> callback)
        {
            var soundEffect = await GetSoundEffectForId(id);
            // On failure the callback gets a null clip and loop set to false.
            callback(soundEffect?.clip, soundEffect != null && soundEffect.loop);
        }

        private void OnRequestSoundEffectIdFromPath(string path, Action<string> callback)
        {
            var relativePath = path.Replace('\\', '/');
            // The match is exact and case-sensitive against the stored relative paths; if nothing
            // matches, the callback gets null.
            callback(_soundEffects.Values.AsValueEnumerable().FirstOrDefault(s => s.path == relativePath)?.id);
        }
    }
}
