/*
 * Flight Director config: a list of quick-access sound effects, each with an id, a color string
 * and a relative icon path.
 */
using System;
using System.Collections.Generic;

namespace VALVATOR.Config
{
    [Serializable]
    public class FdConfig
    {
        public List<QuickAccessSoundEffect> quickAccessSoundEffects = new();

        [Serializable]
        public class QuickAccessSoundEffect
        {
            public string id;
            public string color;
            public string iconRelativePath;
        }
    }
}
