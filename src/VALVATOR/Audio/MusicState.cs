/*
 * Holds the networked album name for one spawned object and republishes it locally as a
 * MusicAlbumChangedSignal. A SetMusicAlbumCommandSignal triggers a Mirror command that any client
 * may send. The server parses the JSON cue and sets the SyncVar. Mirror then runs AlbumChangedHook
 * on clients, which dispatches the object's Id with the new album.
 */
using Mirror;
using UnityEngine;
using UnityEngine.Serialization;

using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using deVoid.Utils;
using Template.Scripts.Utilities;

namespace VALVATOR.Audio
{
    public class MusicState : NetworkBehaviour
    {
        [SpaceAttribute(10f)]
        [SyncVar(hook = nameof(AlbumChangedHook))]
        [SerializeField] private string album = "";
        [SerializeField] private IdentifiableObject spawnedObject;

        #region Unity Lifetime

        private void Awake()
        {
            Signals.Get<SetMusicAlbumCommandSignal>().AddListener(CmdSetMusicAlbum);
            Signals.Get<RefreshHookSignal>().AddListener(RefreshHooks);
        }

        private void OnDestroy()
        {
            
            Signals.Get<SetMusicAlbumCommandSignal>().RemoveListener(CmdSetMusicAlbum);
            Signals.Get<RefreshHookSignal>().RemoveListener(RefreshHooks);
        }
        
        /// <summary>
        /// Re-dispatches the current album for the matching object, so listeners can catch up
        /// without waiting for the value to change.
        /// </summary>
        private void RefreshHooks(int targetObjectId)
        {
            if (spawnedObject.Id != targetObjectId)return;
            
            AlbumChangedHook(album, album);
        }
        
        #endregion
        
        #region Command

        //Command
        [Command(requiresAuthority = false)]
        private void CmdSetMusicAlbum(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
                return;
            
            if (JsonHelper.TryDeserializeObject(data, out SetMusicAlbumCue cue))
            {
                // An empty album in the cue leaves the current album unchanged.
                if (!string.IsNullOrEmpty(cue.Album))
                {
                    album = cue.Album;
                }
            }
            else
            {
                Debug.LogError($"[MusicState] Failed to parse Set Music Album cue: {data}");
            }
        }
 
        #endregion

        #region Sync Var Hooks

        private void AlbumChangedHook(string oldValue, string newValue)
        {
            Signals.Get<MusicAlbumChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }

        #endregion

        
    }
}
