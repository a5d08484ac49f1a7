/*
 * Serializable payload holding a target id, a launcher id and a target system number.
 */
using System;

namespace VALVATOR.Scripting
{
    [Serializable]
    public class FireWeaponCue
    {
        public int targetId;
        public string launcherId;
        public int targetSystem;
    }
}
