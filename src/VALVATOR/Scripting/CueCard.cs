/*
 * Runs a card's cues one after another against a target object id and raises an event once all
 * have finished; the cue list can also be reordered in place.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;

namespace VALVATOR.Scripting
{
    [Serializable]
    public class CueCard
    {
        public string id;
        public string label;
        public List<Cue> cues;
        public bool autoAdvance;
        public event Action<CueCard, int> OnExecuted;

        public async UniTask Execute(int targetObjectId)
        {
            foreach (var cue in cues)
            {
                // Each cue is awaited before the next starts, so cues never overlap.
                await cue.Execute(targetObjectId);
            }
            
            // If a cue throws, this line is never reached and subscribers are not notified.
            OnExecuted?.Invoke(this, targetObjectId);
        }
        
        public void ReorderCues(int fromIndex, int toIndex)
        {
            if (fromIndex == toIndex || fromIndex < 0 || fromIndex >= cues.Count 
                || toIndex < 0 || toIndex >= cues.Count)
            {
                return;
            }
            var cue = cues[fromIndex];
            // Removing first shifts later items down, so moving 0 to 2 in [A,B,C] gives [B,C] then
            // [B,C,A].
            cues.RemoveAt(fromIndex);
            cues.Insert(toIndex, cue);
        }

        public String color = "Gray";
        
        public CueCard()
        {
        }
    }
}
