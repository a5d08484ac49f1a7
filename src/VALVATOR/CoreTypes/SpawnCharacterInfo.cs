/*
 * Payload of SpawnCharacterRequestedSignal: character id, position, rotation, warp-in flag and
 * optional overrides.
 */
using UnityEngine;

namespace VALVATOR.CoreTypes {
    public class SpawnCharacterInfo {
        public string Id;
        public Vector3 Position;
        public Vector3 Rotation;
        public bool WarpIn;
        public CharacterSpawnOverrides Overrides;
    }
}
