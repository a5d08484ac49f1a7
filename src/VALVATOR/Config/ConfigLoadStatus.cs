/*
 * Reports a script config load: a ready flag, error messages and a UI string.
 */
using System;
using System.Collections.Generic;

namespace VALVATOR.Config
{
    [Serializable]
    public class ConfigLoadStatus
    {
        public bool ready;
        public List<string> errors = new();
        public string uiString;
    }
}
