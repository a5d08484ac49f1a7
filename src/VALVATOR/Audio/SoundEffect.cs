/*
 * Serializable sound-effect definitions with per-effect playback options and cooldown state,
 * grouped into labelled collections, plus a helper that turns ids into readable labels.
 */
using System;
using Newtonsoft.Json;

using UnityEngine;
using UnityEngine.Serialization;

namespace VALVATOR.Audio
{
    [Serializable]
    public class SoundEffect
    {
        [HideInInspector]
        public string id;
        public string path;
        public bool varyPitch;
        public bool loop;
        public bool preload;
        
        public float cooldownInterval = 0.5f; // Cooldown interval between plays in seconds
        /// <summary>
        /// Starting far below zero lets the first play pass the cooldown check even at Time.time 0.
        /// </summary>
        [HideInInspector]
        public float lastPlayedTime = -100f;

        public AudioClip clip;

        /// <summary>
        /// Underscores become spaces, then a space goes before each capital that does not already
        /// follow one: engineStart_loop becomes engine Start loop, and ABC becomes A B C.
        /// </summary>
        public static string Prettify(string id)
        {
            // Replace underscores with spaces.
            id = id.Replace("_", " ");

            // Insert spaces before uppercase letters that are not at the start.
            for (int i = 0; i < id.Length; i++)
            {
                if (char.IsUpper(id[i]) && i > 0 && id[i - 1] != ' ')
                {
                    id = id.Insert(i, " ");
                    i++;
                }
            }

            return id;
        }
    }
    
    [Serializable]
    public class SoundEffectCollection
    {
        public string label;
        public SoundEffect[] soundEffects;

        public SoundEffectCollection(string collectionLabel, SoundEffect[] soundEffects)
        {
            label = collectionLabel;
            this.soundEffects = soundEffects;
        }
    }
    
}
