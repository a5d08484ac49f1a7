/*
 * Optional per-spawn character overrides; CommSignal and Size are nullable, so null can stand
 * apart from false or zero.
 */
using System;
using UnityEngine;

namespace VALVATOR.CoreTypes {
    [Serializable]
    public class CharacterSpawnOverrides {
        public string id;
        public string name;
        public string classification;
        public bool? CommSignal;
        public float? Size;
    }
}
