/*
 * Signal types for the deVoid Signals hub: each class only fixes the parameter list used by
 * Signals.Get<T>().Dispatch, AddListener and RemoveListener. Most take an int first, which
 * listeners such as AssignedShip compare against their own id to ignore other objects. Names pair
 * a Command signal, usually carrying its argument as text, with a Changed signal carrying the
 * typed result, and Request signals pass a callback through which the answer is returned.
 */
using System;
using deVoid.Utils;
using UnityEngine;

namespace VALVATOR.CoreTypes.Messaging {
    /// <summary>
    /// AssignedShip.SetId dispatches this with the new id, and every IdentifiableObject receives it
    /// in RefreshHooks whatever the id.
    /// </summary>
    public class RefreshHookSignal : ASignal<int> { }
    
    /// <summary>
    /// Lifecycle notifications with no arguments; ServerOnClientDisconnected alone carries an int.
    /// </summary>
    public class OnServerStartedSignal : ASignal { }
    public class OnHostStartedSignal : ASignal { }
    public class OnClientConnectedSignal : ASignal { }
    public class OnClientDisconnectedSignal : ASignal { }
    public class ServerOnClientDisconnected : ASignal<int> { }

    /// <summary>
    /// Both take no arguments.
    /// </summary>
    public class CheckForContentPackUpdatesSignal : ASignal { }
    public class DownloadContentPackUpdatesSignal : ASignal { }

    /// <summary>
    /// Helm and Fd controls: throttle, horizontal and vertical commands take a float directly,
    /// while the String and override commands take text. Changed signals report a float for
    /// throttle and a bool for the overrides.
    /// </summary>
    public class SetHelmThrottleCommandSignal : ASignal<int, float> { }
    public class SetHelmThrottleStringCommandSignal : ASignal<int, string> { }
    public class HelmThrottleChangedSignal : ASignal<int, float> { }
    /// <summary>
    /// The callback receives an int and a float throttle.
    /// </summary>
    public class RequestHelmThrottleSignal : ASignal<int, Action<int, float>> { }
    public class MaxConstrainedThrottleChangedSignal : ASignal<int, float> { }
    public class SetHelmHorizontalCommandSignal : ASignal<int, float> { }
    public class SetHelmVerticalCommandSignal : ASignal<int, float> { }
    public class SetFdThrottleCommandSignal : ASignal<int, float> { }
    public class FdThrottleChangedSignal : ASignal<int, float> { }
    public class SetFdHorizontalCommandSignal : ASignal<int, float> { }
    public class SetFdVerticalCommandSignal : ASignal<int, float> { }
    public class SetFdSteeringOverrideCommandSignal : ASignal<int, string> { }
    public class SetFdThrottleOverrideCommandSignal : ASignal<int, string> { }
    public class FdSteeringOverrideChangedSignal : ASignal<int, bool> { }
    public class FdThrottleOverrideChangedSignal : ASignal<int, bool> { }
    /// <summary>
    /// Boosting, reorient, position and guidance commands; only boosting has a Changed signal here,
    /// reporting a bool, and reorient takes nothing beyond the int.
    /// </summary>
    public class SetBoostingCommandSignal : ASignal<int, string> { }
    public class BoostingChangedSignal : ASignal<int, bool> { }
    public class ReorientCommandSignal : ASignal<int> { }
    public class SetShipPositionCommandSignal : ASignal<int, string> { }
    public class ShowGuidanceCommandSignal : ASignal<int, string> { }
    
    /// <summary>
    /// VolumeChangedSignal puts a string between the int and the float value.
    /// </summary>
    public class SetVolumeCommandSignal : ASignal<int, string> { }
    public class VolumeChangedSignal : ASignal<int, string, float> { }
    public class SetMusicAlbumCommandSignal: ASignal<int, string> { }
    public class MusicAlbumChangedSignal: ASignal<int, string> { }
    public class PlaySoundEffectCommandSignal : ASignal<int, string> { }
    public class StopSoundEffectCommandSignal : ASignal<int, string> { }
    /// <summary>
    /// The StopAll commands carry only the int, as do their AllStopped counterparts.
    /// </summary>
    public class StopAllSoundEffectsCommandSignal : ASignal<int> { }
    public class StopAllLoopingSoundEffectsCommandSignal : ASignal<int> { }
    public class PlayRandomSoundEffectCommandSignal : ASignal<int, string> { }
    public class SoundEffectPlayedSignal : ASignal<int, string> { }
    public class SoundEffectStoppedSignal : ASignal<int, string> { }
    public class AllSoundEffectsStoppedSignal : ASignal<int> { }
    public class AllLoopingSoundEffectsStoppedSignal : ASignal<int> { }
    /// <summary>
    /// The Loaded signals take no arguments. Each Request signal below takes a string and a
    /// callback: the clip requests pass an AudioClip and a bool, and the id requests return a
    /// string. Fd-prefixed copies keep the same parameter lists.
    /// </summary>
    public class SoundEffectsLoadedSignal : ASignal { }
    public class FdSoundEffectsLoadedSignal : ASignal { }
    public class RequestSoundEffectAudioClipSignal : ASignal<string, Action<AudioClip, bool>> { }
    public class FdRequestSoundEffectAudioClipSignal : ASignal<string, Action<AudioClip, bool>> { }
    public class RequestSoundEffectIdFromPathSignal : ASignal<string, Action<string>> { }
    public class FdRequestSoundEffectIdFromPathSignal : ASignal<string, Action<string>> { }
    
    /// <summary>
    /// Skybox commands take their value as text; tint and skybox changes report strings, while
    /// exposure, rotation and transition duration report floats.
    /// </summary>
    public class SetSkyboxCommandSignal : ASignal<int, string> { }
    public class SetSkyboxExposureCommandSignal : ASignal<int, string> { }
    public class SetSkyboxRotationCommandSignal : ASignal<int, string> { }
    public class SkyboxChangedSignal : ASignal<int, string> { }
    public class SkyboxTintColorChangedSignal : ASignal<int, string> { }
    public class SkyboxExposureChangedSignal : ASignal<int, float> { }
    public class SkyboxRotationChangedSignal : ASignal<int, float> { }
    public class SkyboxTransitionDurationChangedSignal: ASignal<int, float> { }
    
    /// <summary>
    /// Play takes a string and stop only the int; the Played and Stopped signals mirror those
    /// parameters.
    /// </summary>
    public class PlayVideoCommandSignal: ASignal<int, string> { }
    public class VideoPlayedSignal : ASignal<int, string> { }
    public class StopVideoCommandSignal : ASignal<int> { }
    public class VideoStoppedSignal : ASignal<int> { }
    public class RequestVideoIdFromPathSignal : ASignal<string, Action<string>> { }
    
    /// <summary>
    /// Both are keyed by a string; the request returns a Sprite through its callback.
    /// </summary>
    public class RequestViewscreenImageSignal : ASignal<string, Action<Sprite>> { }
    public class ReleaseViewscreenImageSignal : ASignal<string> { }
    
    /// <summary>
    /// The camera position command takes text, but its Changed signal carries a
    /// ViewscreenCameraPosition; the overlay stop signals carry only the int.
    /// </summary>
    public class SetViewscreenCameraPositionCommandSignal : ASignal<int, string> { }
    public class ViewscreenCameraPositionChangedSignal : ASignal<int, ViewscreenCameraPosition> { }
    public class SetViewscreenOverlayCommandSignal : ASignal<int, string> { }
    public class StopViewscreenOverlayCommandSignal : ASignal<int> { }
    public class ViewscreenOverlayStoppedSignal : ASignal<int> { }

    /// <summary>
    /// Effect commands take only the int, and each Played signal carries the same single int.
    /// </summary>
    public class PlayHyperjumpEffectCommandSignal : ASignal<int> { }
    public class HyperjumpEffectPlayedSignal : ASignal<int> { }
    public class PlayExitHyperspaceEffectCommandSignal : ASignal<int> { }
    public class ExitHyperspaceEffectPlayedSignal : ASignal<int> { }
    
    /// <summary>
    /// Toggle pairs: each command takes text and its Changed signal reports a bool; the same shape
    /// repeats for the headlight and for bloom, vignette, lens flares and chromatic aberration.
    /// </summary>
    public class SetSpaceMotionEffectsCommandSignal : ASignal<int, string> { }
    public class SpaceMotionEffectsChangedSignal : ASignal<int, bool> { }

    public class SetInfiniteAsteroidFieldCommandSignal : ASignal<int, string> { }
    public class InfiniteAsteroidFieldChangedSignal : ASignal<int, bool> { }

    public class SetInfiniteGasCloudCommandSignal : ASignal<int, string> { }
    public class InfiniteGasCloudChangedSignal : ASignal<int, bool> { }

    public class SetHeadlightCommandSignal : ASignal<int, string> { }
    public class HeadlightChangedSignal : ASignal<int, bool> { }

    /// <summary>
    /// Intensity reports a float and rotation a Vector3, both set from string commands.
    /// </summary>
    public class SetStageLightIntensityCommandSignal : ASignal<int, string> { }
    public class StageLightIntensityChangedSignal : ASignal<int, float> { }

    public class SetStageLightRotationCommandSignal : ASignal<int, string> { }
    public class StageLightRotationChangedSignal : ASignal<int, Vector3> { }

    public class SetBloomCommandSignal : ASignal<int, string> { }
    public class BloomChangedSignal : ASignal<int, bool> { }
    public class SetVignetteCommandSignal : ASignal<int, string> { }
    public class VignetteChangedSignal : ASignal<int, bool> { }
    public class SetLensFlaresCommandSignal : ASignal<int, string> { }
    public class LensFlaresChangedSignal : ASignal<int, bool> { }
    public class SetChromaticAberrationCommandSignal : ASignal<int, string> { }
    public class ChromaticAberrationChangedSignal : ASignal<int, bool> { }
    
    /// <summary>
    /// Shake takes only the int, and the two Allow signals report a bool per id.
    /// </summary>
    public class ShakeViewscreenCameraCommandSignal : ASignal<int> { }
    public class ViewscreenCameraShakenSignal : ASignal<int> { }
    public class AllowCameraShakeOnViewscreenChangedSignal : ASignal<int, bool> { }
    public class AllowCameraShakeOnCrewStationsChangedSignal: ASignal<int, bool> { }

    /// <summary>
    /// Time and stage signals: commands arrive as strings, while SpawnCharacterRequestedSignal
    /// carries a SpawnCharacterInfo. Despawning can target a string or an int dynamic id, directly
    /// or through the queue signals.
    /// </summary>
    public class SetTimeRunningCommandSignal : ASignal<string> { }
    public class TimeRunningChangedSignal : ASignal<bool> { }
    public class SpawnCharacterCommandSignal : ASignal<string> { }
    public class SpawnCharacterRequestedSignal : ASignal<SpawnCharacterInfo> { }
    public class DespawnCharacterCommandSignal : ASignal<string> { }
    public class DespawnCharacterRequestedSignal : ASignal<string> { }
    public class DespawnCharacterByDynamicIdCommandSignal : ASignal<int> { }
    public class QueueDespawnByCharacterIdSignal : ASignal<string> { }
    public class QueueDespawnByDynamicIdSignal : ASignal<int> { }
    /// <summary>
    /// Both answer through callbacks; RequestSpawnedGameObjectSignal's callback gets an int along
    /// with the GameObject.
    /// </summary>
    public class RequestModelSignal : ASignal<string, Action<GameObject>> { }
    public class RefreshModelsOnClientViewscreenSignal : ASignal { }
    public class RequestSpawnedGameObjectSignal : ASignal<int, Action<int, GameObject>> { }
    public class ClearStageCommandSignal : ASignal<int> { }
    public class RequestClearStageSignal : ASignal<int> { }
    /// <summary>
    /// IdentifiableObject's id hook dispatches this with the object's id and GameObject.
    /// </summary>
    public class CharacterSpawnedSignal : ASignal<int, GameObject> { }
    public class CharacterDespawnedSignal : ASignal<int> { }
    
    /// <summary>
    /// The tray command takes one string, while its Changed signal delivers a List of strings.
    /// </summary>
    public class SetSpawnTrayCommandSignal : ASignal<int, string> { }
    public class SpawnTrayChangedSignal : ASignal<int, System.Collections.Generic.List<string>> { }

    /// <summary>
    /// Every character property command takes the target int and a string. Changed signals report
    /// the typed result: strings for text fields, a float for size and detectability, a bool for
    /// the comm signal, and a List of ints for identified-by and deep-scanned-by.
    /// </summary>
    public class CharacterSetNameCommandSignal : ASignal<int, string> { }
    public class CharacterSetClassificationCommandSignal : ASignal<int, string> { }
    public class CharacterSetDescriptionCommandSignal : ASignal<int, string> { }
    public class CharacterSetDetailsCommandSignal : ASignal<int, string> { }
    public class CharacterSetSizeCommandSignal : ASignal<int, string> { }
    public class CharacterSizeChangedSignal : ASignal<int, float> { }
    public class CharacterSetCommSignalCommandSignal : ASignal<int, string> { }
    public class CharacterCommSignalChangedSignal : ASignal<int, bool> { }
    public class CharacterSetIdentifiedByCommandSignal : ASignal<int, string> { }
    public class CharacterIdentifiedByChangedSignal : ASignal<int, System.Collections.Generic.List<int>> { }
    public class CharacterSetDeepScannedByCommandSignal : ASignal<int, string> { }
    public class CharacterDeepScannedByChangedSignal : ASignal<int, System.Collections.Generic.List<int>> { }
    public class CharacterIdChangedSignal : ASignal<int, string> { }
    public class CharacterNameChangedSignal : ASignal<int, string> { }
    public class CharacterClassificationChangedSignal : ASignal<int, string> { }
    public class CharacterDescriptionChangedSignal : ASignal<int, string> { }
    public class CharacterSetDetectabilityCommandSignal : ASignal<int, string> { }
    public class CharacterDetectabilityChangedSignal : ASignal<int, float> { }

    /// <summary>
    /// AssignedShip listens to CharacterSensorSpriteChangedSignal and replaces its Sprite only when
    /// the int equals its Id. The colour Changed signal keeps its value as a string, and sprite
    /// requests return a Sprite through a callback, with an Fd copy of the same shape.
    /// </summary>
    public class CharacterSetSensorSpriteCommandSignal : ASignal<int, string> { }
    public class CharacterSensorSpriteChangedSignal : ASignal<int, Sprite> { }
    public class CharacterSetSensorSpriteColorCommandSignal : ASignal<int, string> { }
    public class CharacterSensorSpriteColorChangedSignal : ASignal<int, string> { }
    public class RequestSensorSpriteSignal : ASignal<string, Action<Sprite>> { }
    public class FdRequestSensorSpriteSignal : ASignal<string, Action<Sprite>> { }

    /// <summary>
    /// Takes a string and returns a Sprite through the callback.
    /// </summary>
    public class RequestCrewStationSpriteSignal : ASignal<string, Action<Sprite>> { }

    /// <summary>
    /// Health commands (set, change, apply damage, max, regen rate) all take strings. Health, max
    /// health and regen rate are reported as floats, and alive, regen-enabled and damage-absorption
    /// flags as bools.
    /// </summary>
    public class CharacterAliveChangedSignal : ASignal<int, bool> { }
    public class CharacterSetHealthCommandSignal : ASignal<int, string> { }
    public class CharacterChangeHealthCommandSignal : ASignal<int, string> { }
    public class CharacterApplyDamageCommandSignal : ASignal<int, string> { }
    public class CharacterSetMaxHealthCommandSignal : ASignal<int, string> { }
    public class CharacterSetHealthRegenPerSecondCommandSignal : ASignal<int, string> { }
    public class CharacterHealthChangedSignal : ASignal<int, float> { }
    public class CharacterMaxHealthChangedSignal : ASignal<int, float> { }
    public class CharacterHealthRegenRateChangedSignal : ASignal<int, float> { }
    public class CharacterSetHealthRegenEnabledCommandSignal : ASignal<int, string> { }
    public class CharacterHealthRegenEnabledChangedSignal : ASignal<int, bool> { }
    public class CharacterSetDamageAbsorptionEnabledCommandSignal : ASignal<int, string> { }
    public class CharacterDamageAbsorptionEnabledChangedSignal : ASignal<int, bool> { }
}
