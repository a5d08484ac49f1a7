using System;

namespace VALVATOR.Config
{
    // The ship config's Control Center section; it has no settings of its own yet.
    [Serializable]
    public class ControlCenterConfig
    {
        /// <summary>
        /// Does nothing, since the section has no fields to check.
        /// </summary>
        public void Validate() { }
    }
}
