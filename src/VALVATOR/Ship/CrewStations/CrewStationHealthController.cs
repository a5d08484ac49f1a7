/*
 * Every write funnels through SetStationHealth. It clamps to 0..MaxStationHealth and rejects
 * unknown stations unless told to add them. The modify methods read the current value and add a
 * delta. Initialize re-clamps the values already in the dictionary.
 */
using System.Collections.Generic;
using VALVATOR.Networking;
using UnityEngine;

namespace VALVATOR.Ship.CrewStations
{
    // Writes crew-station health (0..100) into the health dictionary that CrewStationState publishes.
    public class CrewStationHealthController : MonoBehaviour
    {
        public const float MaxStationHealth = 100f;

        [SerializeField] private SyncDictionaryFloat healthDictionary;

        // Brings the configured default health of every station into range.
        internal void Initialize()
        {
            // Loops over a copy of the keys because each pass writes back into the dictionary.
            foreach (var station in new List<string>(healthDictionary.Keys))
            {
                healthDictionary.TryGet(station, out var health);
                SetStationHealth(station, health, false);
            }
        }

        internal void SetStationHealth(string station, float value, bool addIfMissing)
        {
            if (!addIfMissing && !healthDictionary.ContainsKey(station))
            {
                Debug.LogWarning($"[CrewStationHealthController] Unknown crew station '{station}'.");
                return;
            }

            // For example, 130 is stored as 100 and -5 as 0.
            healthDictionary.Set(station, Mathf.Clamp(value, 0f, MaxStationHealth));
        }

        internal void ModifyStationHealth(string station, float delta, bool addIfMissing)
        {
            // The delta is added to the stored value before clamping, so 90 plus 25 stores 100.
            healthDictionary.TryGet(station, out var current);
            SetStationHealth(station, current + delta, addIfMissing);
        }

        internal void ModifyRandomStationHealth(float delta)
        {
            var eligible = new List<string>();
            foreach (var station in healthDictionary.Keys)
            {
                healthDictionary.TryGet(station, out var health);
                // Only stations that can still move in the delta's direction are picked. With A at
                // 100 and B at 40, a +10 delta can only hit B, and a zero delta picks none, so
                // nothing changes.
                if ((delta > 0f && health < MaxStationHealth) || (delta < 0f && health > 0f))
                {
                    eligible.Add(station);
                }
            }

            if (eligible.Count > 0)
            {
                // The int overload of UnityEngine.Random.Range excludes its upper bound, so the
                // index stays inside the list.
                ModifyStationHealth(eligible[Random.Range(0, eligible.Count)], delta, false);
            }
        }

        internal void ModifyAllStationsHealth(float delta)
        {
            foreach (var station in new List<string>(healthDictionary.Keys))
            {
                ModifyStationHealth(station, delta, false);
            }
        }
    }
}
