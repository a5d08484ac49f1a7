using System;
using Newtonsoft.Json;
using Template.Scripts.Utilities;

namespace VALVATOR.Config.CrewStations
{
    // A module of a crew station; its settings stay raw JSON until a module reads them as its own type.
    [Serializable]
    [JsonConverter(typeof(CrewStationModuleConfigJsonConverter))]
    public class CrewStationModuleConfig
    {
        public string id;
        public string label;
        internal string settingsJson;

        /// <summary>
        /// Whitespace-only settings count as none.
        /// </summary>
        public bool HasSettings() => !string.IsNullOrWhiteSpace(settingsJson);

        /// <summary>
        /// Returns null when there are no settings or they do not parse as T, so callers must
        /// check.
        /// </summary>
        public T GetSettings<T>() where T : class =>
            HasSettings() && JsonHelper.TryDeserializeObject(settingsJson, out T settings) ? settings : null;
    }
}
