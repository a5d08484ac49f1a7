/*
 * Payload parsed from command JSON; Album becomes the synced album.
 */
using System;
using UnityEngine;

namespace VALVATOR.Audio
{
    [Serializable]
    public class SetMusicAlbumCue
    {
        public string Album = "";   
    }
}
