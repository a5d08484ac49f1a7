/*
 * Keeps an NPC's synced label and enemy lists, filled once on the server from a CharacterConfig
 * with null lists skipped. It also reports whether the NPC carries a given label.
 */
using Mirror;
using UnityEngine;
using VALVATOR.Config;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Scripting;

namespace VALVATOR.NPCs
{
    // The labels an NPC carries and the labels it treats as enemies.
    public class NpcAffiliationState : NetworkBehaviour, INpc
    {
        [SerializeField] private SpawnedObject spawnedObject;

        private readonly SyncList<string> labels = new();
        private readonly SyncList<string> enemies = new();

        public SyncList<string> Labels => labels;
        public SyncList<string> Enemies => enemies;

        [Server]
        public void Initialize(CharacterConfig config)
        {
            config.labels?.ForEach(labels.Add);
            config.enemies?.ForEach(enemies.Add);
        }

        public bool TryGetIdIfHasLabel(string label, out int id)
        {
            // id is set even when the label is absent, so callers must check the returned bool
            // before using it.
            id = spawnedObject.Id;
            return labels.Contains(label);
        }
    }
}
