/*
 * Plain serializable record of one character's settings: identity and sensor visibility,
 * presentation assets and death sounds, labels and enemies, health and shield pools with
 * regeneration switches, and nested motion and behaviour sections.
 */
using System;
using System.Collections.Generic;

namespace VALVATOR.Config
{
    // A character as the content pack defines it: Characters/<id>.json.
    [Serializable]
    public class CharacterConfig
    {
        public string name;
        public string classification;
        public string description;
        /// <summary>
        /// size and detectability default to 1 when the JSON leaves them out; the other numbers
        /// start at 0 and the bools at false.
        /// </summary>
        public float size = 1f;
        public float detectability = 1f;
        public bool commSignal;

        public string model;
        public string exhaustStyle;
        public string sensorSprite;
        public string sensorSpriteColor;
        public List<string> initialDeathSounds = new();
        public List<string> finalDeathSounds = new();

        public List<string> labels = new();
        public List<string> enemies = new();
        public bool canAttack;

        public float maxHealth;
        public float healthRegenPerSecond;
        public bool healthRegenEnabled;
        public float maxShields;
        public float shieldsRegenPerSecond;
        public bool shieldsRegenEnabled;
        public bool damageAbsorptionEnabled;

        /// <summary>
        /// Both sections start as fresh objects, so they exist even when the JSON has no motion or
        /// behavior key.
        /// </summary>
        public NpcMotionConfig motion = new();
        public NpcBehaviorConfig behavior = new();
    }
}
