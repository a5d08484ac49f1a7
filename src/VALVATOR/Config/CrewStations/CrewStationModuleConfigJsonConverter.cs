/*
 * Lets a module's settings have any JSON shape. ReadJson keeps the settings object as compact
 * text, which GetSettings later parses into the module's own type; WriteJson parses that text
 * back, so a round trip writes settings as nested JSON rather than as a string.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VALVATOR.Config.CrewStations
{
    // Reads and writes a module config with its "settings" object kept as raw JSON.
    public class CrewStationModuleConfigJsonConverter : JsonConverter<CrewStationModuleConfig>
    {
        public override CrewStationModuleConfig ReadJson(JsonReader reader, Type objectType, CrewStationModuleConfig existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            // A JSON null for a whole module gives a null list entry, not an empty module.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var json = JObject.Load(reader);
            // A missing settings key and an explicit null both leave settingsJson null, so
            // HasSettings is false.
            var settings = json["settings"];
            return new CrewStationModuleConfig
            {
                id = (string)json["id"],
                label = (string)json["label"],
                settingsJson = settings == null || settings.Type == JTokenType.Null ? null : settings.ToString(Formatting.None)
            };
        }

        public override void WriteJson(JsonWriter writer, CrewStationModuleConfig value, JsonSerializer serializer)
        {
            var json = new JObject { ["id"] = value.id, ["label"] = value.label };
            // Blank settings text is left out of the output instead of being written as an empty
            // value.
            if (value.HasSettings())
            {
                json["settings"] = JToken.Parse(value.settingsJson);
            }

            json.WriteTo(writer);
        }
    }
}
