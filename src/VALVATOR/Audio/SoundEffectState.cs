/*
 * Turns sound-effect command signals into server commands, and those into client RPCs, for the
 * object whose IdentifiableObject id matches the target id. Each Cmd method checks the target,
 * parses its JSON cue if it has one, and then calls an Rpc method. On every client, that Rpc
 * method dispatches a played or stopped signal tagged with the object's id. Because the Cmd
 * methods are Mirror commands that need no authority, raising a command signal on any client sends
 * the call to the server.
 */
using System;
using System.Collections.Generic;
using ExtensionMethods;
using Mirror;
using UnityEngine;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Scripting;
using deVoid.Utils;
using Template.Scripts.Utilities;

namespace VALVATOR.Audio
{
    public class SoundEffectState : NetworkBehaviour
    {
        [SerializeField] private IdentifiableObject spawnedObject;

        private void Awake()
        {
            // Every instance hears each signal and sends its command; the id check on the server
            // lets only the targeted object act.
            Signals.Get<PlaySoundEffectCommandSignal>().AddListener(CmdPlaySoundEffect);
            Signals.Get<StopSoundEffectCommandSignal>().AddListener(CmdStopSoundEffect);
            Signals.Get<StopAllSoundEffectsCommandSignal>().AddListener(CmdStopAllSoundEffects);
            Signals.Get<StopAllLoopingSoundEffectsCommandSignal>().AddListener(CmdStopAllLoopingSoundEffects);
            Signals.Get<PlayRandomSoundEffectCommandSignal>().AddListener(CmdPlayRandomSoundEffect);
        }

        private void OnDestroy()
        {
            Signals.Get<PlaySoundEffectCommandSignal>().RemoveListener(CmdPlaySoundEffect);
            Signals.Get<StopSoundEffectCommandSignal>().RemoveListener(CmdStopSoundEffect);
            Signals.Get<StopAllSoundEffectsCommandSignal>().RemoveListener(CmdStopAllSoundEffects);
            Signals.Get<StopAllLoopingSoundEffectsCommandSignal>().RemoveListener(CmdStopAllLoopingSoundEffects);
            Signals.Get<PlayRandomSoundEffectCommandSignal>().RemoveListener(CmdPlayRandomSoundEffect);
        }

        /// <summary>
        /// With requiresAuthority set to false, a client that does not own this object can still
        /// send the command.
        /// </summary>
        [Command(requiresAuthority = false)]
        private void CmdPlaySoundEffect(int targetObjectId, string data)
        {
            if (spawnedObject.Id == targetObjectId && TryGetId(data, out var id))
            {
                RpcSoundEffectPlayed(id);
            }
        }

        [Command(requiresAuthority = false)]
        private void CmdStopSoundEffect(int targetObjectId, string data)
        {
            if (spawnedObject.Id == targetObjectId && TryGetId(data, out var id))
            {
                RpcSoundEffectStopped(id);
            }
        }

        [Command(requiresAuthority = false)]
        private void CmdStopAllSoundEffects(int targetObjectId)
        {
            if (spawnedObject.Id == targetObjectId)
            {
                RpcAllSoundEffectsStopped();
            }
        }

        [Command(requiresAuthority = false)]
        private void CmdStopAllLoopingSoundEffects(int targetObjectId)
        {
            if (spawnedObject.Id == targetObjectId)
            {
                RpcAllLoopingSoundEffectsStopped();
            }
        }

        [Command(requiresAuthority = false)]
        private void CmdPlayRandomSoundEffect(int targetObjectId, string data)
        {
            // Calls aimed at other objects are dropped silently, without logging.
            if (spawnedObject.Id != targetObjectId)
                return;

            // An empty id list is treated like a parse failure and logged.
            if (JsonHelper.TryDeserializeObject(data, out PlayRandomSoundEffectCue cue) && cue.ids.Count > 0)
            {
                // The random pick happens on the server and only the chosen id is sent, so every
                // client plays the same effect.
                RpcSoundEffectPlayed(cue.ids.GetRandomItem());
            }
            else
            {
                Debug.LogError($"[SoundEffectState] Failed to parse Play Random Sound Effect cue: {data}");
            }
        }

        private static bool TryGetId(string data, out string id)
        {
            // A parse failure and a missing or empty id both log an error and return false.
            id = JsonHelper.TryDeserializeObject(data, out MultipurposeStringIdCue cue) ? cue.id : null;
            if (string.IsNullOrEmpty(id))
            {
                Debug.LogError($"[SoundEffectState] Failed to parse sound effect cue: {data}");
                return false;
            }
            return true;
        }

        [ClientRpc]
        private void RpcSoundEffectPlayed(string id)
        {
            // The object's id goes with the signal so listeners can ignore effects meant for other
            // objects.
            Signals.Get<SoundEffectPlayedSignal>().Dispatch(spawnedObject.Id, id);
        }

        [ClientRpc]
        private void RpcSoundEffectStopped(string id)
        {
            Signals.Get<SoundEffectStoppedSignal>().Dispatch(spawnedObject.Id, id);
        }

        [ClientRpc]
        private void RpcAllSoundEffectsStopped()
        {
            Signals.Get<AllSoundEffectsStoppedSignal>().Dispatch(spawnedObject.Id);
        }

        [ClientRpc]
        private void RpcAllLoopingSoundEffectsStopped()
        {
            Signals.Get<AllLoopingSoundEffectsStoppedSignal>().Dispatch(spawnedObject.Id);
        }

        /// <summary>
        /// JSON shape of the random cue, for example {"ids":["Alarm","Klaxon"]}.
        /// </summary>
        [Serializable]
        public class PlayRandomSoundEffectCue
        {
            public List<string> ids = new();
        }
    }
}
