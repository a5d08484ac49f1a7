/*
 * A script holds an ordered list of cue cards and runs them as a chain. Initialize subscribes to
 * each card's executed event. Execute starts only the first card. After that, each executed card
 * with autoAdvance set starts the next card fire-and-forget.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace VALVATOR.Scripting
{
    [Serializable]
    public class Script
    {
        public string id;
        public string label;
        public List<CueCard> cueCards = new List<CueCard>();

        /// <summary>
        /// Must run once before Execute; a second call subscribes again, so each card would start
        /// its successor twice.
        /// </summary>
        public void Initialize()
        {
            foreach (CueCard cueCard in cueCards)
            {
                cueCard.OnExecuted += OnCueCardExecuted;
            }
        }

        public async UniTask Execute(int targetObjectId)
        {
            if (cueCards.Count > 0)
            {
                await cueCards[0].Execute(targetObjectId);
            }
        }
        
        /// <summary>
        /// Moves one card. For example, moving index 0 to 2 in [A,B,C] removes A to leave [B,C],
        /// then inserts it at 2 to give [B,C,A]. Equal or out-of-range indices leave the list
        /// unchanged.
        /// </summary>
        public void ReorderCueCards(int fromIndex, int toIndex)
        {
            if (fromIndex == toIndex ||
                fromIndex < 0 || fromIndex >= cueCards.Count ||
                toIndex < 0 || toIndex >= cueCards.Count)
            {
                return;
            }
            
            var cueCard = cueCards[fromIndex];
            cueCards.RemoveAt(fromIndex);
            cueCards.Insert(toIndex, cueCard);
        }
        
        private void OnCueCardExecuted(CueCard cueCard, int targetObjectId)
        {
            // Auto advance to the next cue card.
            if (!cueCard.autoAdvance) return;
            
            int currentIndex = cueCards.IndexOf(cueCard);
            
            // The last card ends the chain.
            if (currentIndex >= cueCards.Count - 1) return;
            
            cueCards[currentIndex + 1].Execute(targetObjectId).Forget();
        }
    }
}
