/*
 * Plays a shuffled folder of music files for one ship, cross-fading between two AudioSources. An
 * album-change signal for this ship finds the album folder under the content pack's music
 * directory, collects its audio files and starts a playback loop. Starting a new album cancels the
 * previous loop's token. The loop loads each clip through a small LRU cache, fades it in on the
 * idle source while the other fades out, waits until about one fade length before the clip ends,
 * then advances with wrap-around.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using VALVATOR.Config;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR;
using ExtensionMethods;
using deVoid.Utils;
using EditorAttributes;
using ZLinq;
using static Template.Scripts.Utilities.FileUtilities;
using UnityEngine;
using UnityEngine.Networking;

namespace VALVATOR.Audio
{
    public class MusicController : MonoBehaviour
    {
        [SerializeField]
        private AssignedShip assignedShip;
        
        // Album management
        [SerializeField, Range(0f, 1f)]
        private float volume = 0.4f;
        [SerializeField, ReadOnly]
        private List<string> songsInAlbum = new();
        /// <summary>
        /// Relative folder under ConfigManager.ContentPackPath that holds the albums; TryFindAlbum
        /// rewrites it in place with normalized separators on each call.
        /// </summary>
        private string _resourcesSubdirectory = "Audio/Music/";
        private static readonly List<string> SupportedExtensions = new List<string> { ".mp3", ".ogg", ".wav" };

        // Playback
        [SerializeField] 
        private AudioSource audioSourceA;
        [SerializeField] 
        private AudioSource audioSourceB;
        private int _currentSongIndex;
        private CancellationTokenSource _playbackCts;
        private const float CrossFadeDuration = 1f;
        /// <summary>
        /// True when audioSourceA carries the current song; it flips only after a cross-fade
        /// finishes.
        /// </summary>
        private bool _audioSourceAPlaying;
        private AudioClipCache _audioClipCache = new (10);

        private void Start()
        {
            Signals.Get<MusicAlbumChangedSignal>().AddListener(SetAlbum);
        }

        private void OnDestroy()
        {
            Signals.Get<MusicAlbumChangedSignal>().RemoveListener(SetAlbum);
            _playbackCts?.Cancel();
        }

        private void SetAlbum(int objectId, string albumPath)
        {
            if (assignedShip.Id != objectId)
            {
                return;
            }
            
            LoadNextAlbum(albumPath);
        }

        /// <summary>
        /// Null or empty paths are ignored, and a missing or empty album leaves the current
        /// playback running untouched.
        /// </summary>
        private void LoadNextAlbum(string relativePath)
        {
            if(string.IsNullOrEmpty(relativePath))
                return;
            
            var (foundAlbum, albumPath) = TryFindAlbum(relativePath);
            if (!foundAlbum)
            {
                Debug.LogError($"[Music] Could not find album: {relativePath}");
                return;
            }

            var songs = GetMusicFromAlbum(albumPath);
            if (songs.Count > 0)
            {
                songsInAlbum = songs;
                songsInAlbum.Shuffle();
                PlayAlbum();
            }
            else
            {
                Debug.LogError($"[Music] No music found in album: {relativePath}");
            }
        }

        /// <summary>
        /// Only files directly inside the album folder are listed, and the extension match ignores
        /// case, so song.MP3 counts as .mp3.
        /// </summary>
        private static List<string> GetMusicFromAlbum(string albumPath)
        {
            return Directory.GetFiles(albumPath).AsValueEnumerable()
                .Where(f => SupportedExtensions.AsValueEnumerable().Contains(Path.GetExtension(f), StringComparer.OrdinalIgnoreCase))
                .ToList();
        }
        
        private (bool foundAlbum, string albumPath) TryFindAlbum(string relativePath)
        {
            _resourcesSubdirectory = NormalizePathSeparators(_resourcesSubdirectory);
            relativePath = NormalizePathSeparators(relativePath);
            
            var basePath = Path.Combine(ConfigManager.ContentPackPath, _resourcesSubdirectory);
            var searchPath = Path.Combine(basePath, relativePath);
            // Without this check, a relative path such as ../../Other could reach folders outside
            // the music directory.
            if (!IsInsideFolder(basePath, searchPath))
            {
                Debug.LogError($"[Music] Album path is outside the music folder: {relativePath}");
                return (false, searchPath);
            }

            if (Directory.Exists(searchPath))
            {
                return (true, searchPath);
            }
            
            Debug.LogError($"[Music] Directory does not exist: {searchPath}");
            return (false, searchPath);
        }

        /// <summary>
        /// Both paths are made absolute, which resolves .. segments, and trailing separators are
        /// trimmed. The base plus a separator must then be a prefix, so with base /pack/Audio/Music
        /// the path /pack/Audio/Music2 is rejected while /pack/Audio/Music/Rock passes. The match
        /// is ordinal, so it is case-sensitive.
        /// </summary>
        private static bool IsInsideFolder(string basePath, string path)
        {
            var fullBase = Path.GetFullPath(basePath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var fullPath = Path.GetFullPath(path)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return string.Equals(fullPath, fullBase, StringComparison.Ordinal)
                   || fullPath.StartsWith(fullBase + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }

        private void PlayAlbum()
        {
            // Cancelling the old token stops the earlier PlaySongs loop at its next await, so it
            // does not keep running alongside the new one.
            _playbackCts?.Cancel();
            _playbackCts = new CancellationTokenSource();
            _currentSongIndex = 0;

            PlaySongs(_playbackCts.Token).Forget();
        }

      private async UniTaskVoid PlaySongs(CancellationToken token)
      {
        while (!token.IsCancellationRequested)
        {
            var songPath = songsInAlbum[_currentSongIndex];
            if (!await CrossFadeToSong(songPath, token))
            {
                // A song that fails to load leaves the album, so the next one plays at once.
                songsInAlbum.RemoveAt(_currentSongIndex);
                if (songsInAlbum.Count == 0) break;
                // Wraps the index when the removed song was the last: with three songs and index 2
                // failing, the index becomes 2 % 2 = 0.
                _currentSongIndex %= songsInAlbum.Count;
                continue;
            }
    
            // Determine which source is actually playing after the cross-fade
            var playingSource = _audioSourceAPlaying ? audioSourceA : audioSourceB;
            // Waits the clip length minus the fade time, so the next cross-fade overlaps the tail:
            // a 180-second clip waits 179 seconds, and a clip under a second waits zero.
            float songLength = Mathf.Max(0, (playingSource.clip != null ? playingSource.clip.length : 0f) - CrossFadeDuration);

            try
            {
                await UniTask.Delay(TimeSpan.FromSeconds(songLength), cancellationToken: token);
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the loop quietly instead of raising an exception from the
                // fire-and-forget task.
                break;
            }

            // After the last song the index wraps to 0, replaying the album in the same shuffled
            // order.
            _currentSongIndex = (_currentSongIndex + 1) % songsInAlbum.Count;
        }
    }

        private async UniTask<bool> CrossFadeToSong(string filePath, CancellationToken token)
        {
           // Use the cache instead of always hitting the disk
        if (!_audioClipCache.TryGet(filePath, out var clip))
        {
            // Only load if we aren't in the cache
            var uri = new Uri(filePath).AbsoluteUri;
            // The file path is turned into an absolute file URI for UnityWebRequest, and
            // AudioType.UNKNOWN leaves the format to be inferred because albums may mix mp3, ogg
            // and wav.
            using var download = UnityWebRequestMultimedia.GetAudioClip(uri, AudioType.UNKNOWN);
            
            var op = download.SendWebRequest();
            // Polls once per Update frame until the request completes; a cancelled token throws
            // out of the yield.
            while (!op.isDone)
            {
                await UniTask.Yield(PlayerLoopTiming.Update, token);
            }

            if (download.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"[Music] Failed to load audio: {filePath}");
                return false;
            }

            clip = DownloadHandlerAudioClip.GetContent(download);
            _audioClipCache.Add(filePath, clip); // Save it for next time
        }

        // The idle source takes the new clip while the audible one fades out, and the A/B flag
        // decides which is which.
        var fadeInSource = _audioSourceAPlaying ? audioSourceB : audioSourceA;
        var fadeOutSource = _audioSourceAPlaying ? audioSourceA : audioSourceB;

        fadeInSource.clip = clip;
        fadeInSource.volume = 0;
        fadeInSource.Play();

        float elapsedTime = 0f;
        float startFadeOut = fadeOutSource.volume;

        // A linear fade over CrossFadeDuration in frame time: halfway through, with volume 0.4,
        // the new source is at 0.2 and the old one at half its starting level.
        while (elapsedTime < CrossFadeDuration)
        {
            float t = elapsedTime / CrossFadeDuration;
            fadeInSource.volume = Mathf.Lerp(0f, volume, t);
            fadeOutSource.volume = Mathf.Lerp(startFadeOut, 0f, t);
            elapsedTime += Time.deltaTime;
            await UniTask.Yield(PlayerLoopTiming.Update, token);
        }

        // The loop exits with t just below 1, so the final volumes are set exactly before the old
        // source stops and the flag flips.
        fadeInSource.volume = volume;
        fadeOutSource.volume = 0f;
        fadeOutSource.Stop();
        _audioSourceAPlaying = !_audioSourceAPlaying;
        return true;
        }
    }
}
