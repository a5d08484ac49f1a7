using Mirror;
using VALVATOR.Config;

namespace VALVATOR.NPCs
{
    // Whether an NPC attacks enemies that come within its aggro range.
    public class NpcCombatState : NetworkBehaviour
    {
        [SyncVar] private bool canAttack;

        public bool CanAttack => canAttack;

        /// <summary>
        /// Server only; clients get the value through the SyncVar.
        /// </summary>
        [Server]
        public void Initialize(CharacterConfig config)
        {
            canAttack = config.canAttack;
        }
    }
}
