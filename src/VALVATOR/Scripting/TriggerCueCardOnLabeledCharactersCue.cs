/*
 * JSON payload naming a cue card to run on NPCs carrying any of the listed labels.
 */
using System;
using System.Collections.Generic;

namespace VALVATOR.Scripting
{
    [Serializable]
    public class TriggerCueCardOnLabeledCharactersCue
    {
        public List<string> labels;
        public string cueCardId;
    }
}
