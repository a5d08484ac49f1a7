/*
 * Message envelope: a type string plus its payload as a Newtonsoft JObject.
 */
using System;
using Newtonsoft.Json.Linq;

namespace VALVATOR.CoreTypes.Messaging {
    [Serializable]
    public class MessageBase {
        public string type;
        public JObject Data;
    }
}
