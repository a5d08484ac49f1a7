/*
 * Installs, once after the first scene loads, a delegate on ScriptUtility that scans the scene on
 * each call and returns every NpcAffiliationState it finds as an INpc array.
 */
using ZLinq;
using VALVATOR.Scripting;
using UnityEngine;

namespace VALVATOR.NPCs
{
    public class NpcProvider : MonoBehaviour
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void RegisterProvider()
        {
            ScriptUtility.GetNpcsProvider = () =>
            {
                return FindObjectsByType<NpcAffiliationState>().AsValueEnumerable().Cast<INpc>().ToArray();
            };
        }
    }
}
