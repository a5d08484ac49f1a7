/*
 * JSON payload naming a cue, cue card or script id; defaults to empty.
 */
using System;

namespace VALVATOR.Scripting
{
    [Serializable]
    public class TriggerCueOrCueCardByIdData
    {
        public string id = "";
    }
}
