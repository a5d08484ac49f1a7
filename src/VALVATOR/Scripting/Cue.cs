/*
 * Describes one scripted action as a type string and a data payload, and runs it against a target
 * object id. Execute awaits ScriptUtility for the Scripts.* types. It sends every other type
 * through the Dispatchers table, whose entries forward the target id, the data or both to the
 * matching signal, and it logs types it cannot route. CreateAndExecute serializes any object into
 * the data field and starts a new cue without awaiting it. The nested converter lets data be read
 * from a JSON string or from any other JSON value.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using deVoid.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Template.Scripts.Utilities;
using UnityEngine;
using VALVATOR.CoreTypes.Messaging;

namespace VALVATOR.Scripting
{
    [Serializable]
    public class Cue
    {
        public string id;
        /// <summary>
        /// Matched against the CueType constants with exact, case-sensitive comparison, both in the
        /// switch and in the table.
        /// </summary>
        public string type;
        /// <summary>
        /// On reading, the converter keeps the JSON text of non-string values; on writing, data
        /// always goes out as a JSON string.
        /// </summary>
        [JsonConverter(typeof(JsonTextConverter))]
        public string data;

        /// <summary>
        /// The returned task ends when an awaited script call finishes; for table entries it ends
        /// once the signal's listeners have returned, because Dispatch runs them synchronously.
        /// </summary>
        public async UniTask Execute(int targetObjectId)
        {
            // Scripts.* run in ScriptUtility; without one they count as having no receiver.
            var scripts = ScriptUtility.Instance;
            switch (type)
            {
                // data carries the id of what to load, and it is passed on unchanged along with
                // the target id.
                case CueType.ScriptsTriggerCueFromFile when scripts != null: await scripts.TriggerCueById(data, targetObjectId); return;
                case CueType.ScriptsTriggerCueCardFromFile when scripts != null: await scripts.TriggerCueCardById(data, targetObjectId); return;
                case CueType.ScriptsTriggerScriptFromFile when scripts != null: await scripts.TriggerScriptById(data, targetObjectId); return;
                // These last two script calls take only the data, so the target id is not used.
                case CueType.ScriptsTriggerCueCardOnLabeledCharacters when scripts != null: await scripts.TriggerCueCardOnLabeledCharacters(data); return;
                case CueType.ScriptsWaitForSeconds when scripts != null: await scripts.ExecuteWaitForSecondsCue(data); return;
            }

            // The null check is needed because Dictionary.TryGetValue throws on a null key.
            if (type != null && Dispatchers.TryGetValue(type, out var dispatch))
            {
                dispatch(targetObjectId, data);
            }
            else
            {
                Debug.LogWarning($"[Cue] No receiver for cue type '{type}'");
            }
        }

        /// <summary>
        /// Fire-and-forget: it returns before any scripted work finishes, and exceptions from
        /// Execute are not passed back to the caller.
        /// </summary>
        public static void CreateAndExecute(string cueType, object data, int targetObjectId)
        {
            // A serialization failure is logged, and no cue runs.
            if (!JsonHelper.TrySerializeObject(data, out string json))
            {
                Debug.LogError($"[Cue] Failed to serialize data for cue type '{cueType}'");
                return;
            }

            // The cue's id stays null; only type and data are set.
            new Cue { type = cueType, data = json }.Execute(targetObjectId).Forget();
        }

        /// <summary>
        /// For signals taking (int, string): passes both the target id and the data.
        /// </summary>
        private static Action<int, string> S<T>() where T : ASignal<int, string>, new() => (id, d) => Signals.Get<T>().Dispatch(id, d);
        /// <summary>
        /// For signals taking only an int: passes the target id, and the data is dropped.
        /// </summary>
        private static Action<int, string> I<T>() where T : ASignal<int>, new() => (id, _) => Signals.Get<T>().Dispatch(id);
        /// <summary>
        /// For signals taking only a string: passes the data, and the target id is dropped, as for
        /// spawning or time control.
        /// </summary>
        private static Action<int, string> D<T>() where T : ASignal<string>, new() => (_, d) => Signals.Get<T>().Dispatch(d);

        /// <summary>
        /// Built once by the static initializer; each value adapts (targetId, data) to its signal's
        /// parameters, so a new cue type needs an entry here with the helper matching that signal's
        /// shape. Because the initializer uses the indexer, a repeated key would replace the
        /// earlier entry rather than throw.
        /// </summary>
        private static readonly Dictionary<string, Action<int, string>> Dispatchers = new()
        {
            [CueType.AudioSetVolume] = S<SetVolumeCommandSignal>(),
            [CueType.AudioSetMusicAlbum] = S<SetMusicAlbumCommandSignal>(),
            [CueType.AudioPlaySoundEffect] = S<PlaySoundEffectCommandSignal>(),
            [CueType.AudioStopSoundEffect] = S<StopSoundEffectCommandSignal>(),
            [CueType.AudioStopAllSoundEffects] = I<StopAllSoundEffectsCommandSignal>(),
            [CueType.AudioStopAllLoopingSoundEffects] = I<StopAllLoopingSoundEffectsCommandSignal>(),
            [CueType.AudioPlayRandomSoundEffect] = S<PlayRandomSoundEffectCommandSignal>(),

            [CueType.StageSetTimeRunning] = D<SetTimeRunningCommandSignal>(),
            [CueType.StageSpawnCharacter] = D<SpawnCharacterCommandSignal>(),
            [CueType.StageDespawnCharacter] = D<DespawnCharacterCommandSignal>(),
            [CueType.StageDespawnCharacterInternal] = I<DespawnCharacterByDynamicIdCommandSignal>(),
            [CueType.StageClearStage] = I<ClearStageCommandSignal>(),

            [CueType.CharacterSetName] = S<CharacterSetNameCommandSignal>(),
            [CueType.CharacterSetDescription] = S<CharacterSetDescriptionCommandSignal>(),
            [CueType.CharacterSetClassification] = S<CharacterSetClassificationCommandSignal>(),
            [CueType.CharacterSetSize] = S<CharacterSetSizeCommandSignal>(),
            [CueType.CharacterSetSensorSprite] = S<CharacterSetSensorSpriteCommandSignal>(),
            [CueType.CharacterSetSensorSpriteColor] = S<CharacterSetSensorSpriteColorCommandSignal>(),
            [CueType.CharacterSetIdentifiedBy] = S<CharacterSetIdentifiedByCommandSignal>(),
            [CueType.CharacterSetDeepScannedBy] = S<CharacterSetDeepScannedByCommandSignal>(),
            [CueType.CharacterSetCommSignal] = S<CharacterSetCommSignalCommandSignal>(),
            [CueType.CharacterSetDetectability] = S<CharacterSetDetectabilityCommandSignal>(),
            [CueType.CharacterSetHealth] = S<CharacterSetHealthCommandSignal>(),
            [CueType.CharacterChangeHealth] = S<CharacterChangeHealthCommandSignal>(),
            [CueType.CharacterApplyDamage] = S<CharacterApplyDamageCommandSignal>(),
            [CueType.CharacterSetMaxHealth] = S<CharacterSetMaxHealthCommandSignal>(),
            [CueType.CharacterSetHealthRegenPerSecond] = S<CharacterSetHealthRegenPerSecondCommandSignal>(),
            [CueType.CharacterSetHealthRegenEnabled] = S<CharacterSetHealthRegenEnabledCommandSignal>(),
            [CueType.CharacterSetDamageAbsorptionEnabled] = S<CharacterSetDamageAbsorptionEnabledCommandSignal>(),
            [CueType.CharacterSetShields] = S<CharacterSetShieldsCommandSignal>(),
            [CueType.CharacterSetShieldsRegenEnabled] = S<CharacterSetShieldsRegenEnabledCommandSignal>(),
            [CueType.CharacterSetWeaponsPercent] = S<CharacterSetWeaponsPercentCommandSignal>(),
            [CueType.CharacterSetShieldsPercent] = S<CharacterSetShieldsPercentCommandSignal>(),
            [CueType.CharacterSetEnginesPercent] = S<CharacterSetEnginesPercentCommandSignal>(),
            [CueType.CharacterSetCanMove] = S<CharacterSetCanMoveCommandSignal>(),
            [CueType.CharacterSetNormalizedSpeed] = S<CharacterSetNormalizedSpeedCommandSignal>(),
            [CueType.CharacterSetNormalizedTurnSpeed] = S<CharacterSetNormalizedTurnSpeedCommandSignal>(),
            [CueType.CharacterSetMotionState] = S<CharacterSetMotionStateCommandSignal>(),
            [CueType.CharacterSetAggroRange] = S<CharacterSetAggroRangeCommandSignal>(),

            [CueType.SensorsSetMaxSensorRange] = S<SetMaxSensorRangeCommandSignal>(),
            [CueType.SensorsHighlightSensorTargetOnViewscreen] = S<HighlightSensorTargetOnViewscreenCommandSignal>(),
            [CueType.WeaponsSetMaxWeaponsRange] = S<SetMaxWeaponsRangeCommandSignal>(),
            [CueType.WeaponsFireWeapon] = S<FireWeaponCommandSignal>(),
            [CueType.DefenseSetShieldsUp] = S<SetShieldsUpCommandSignal>(),
            [CueType.DefenseEqualizeShields] = S<EqualizeShieldsCommandSignal>(),
            [CueType.DefenseSetDamageMultiplier] = S<SetDamageMultiplierCommandSignal>(),
            [CueType.CommunicationsSetMaxCommRange] = S<SetMaxCommRangeCommandSignal>(),
            [CueType.HelmReorient] = I<ReorientCommandSignal>(),

            // A null sender is handed the caller's connection, as Mirror's weaver does for a Command.
            [CueType.CrewStationsSetConnected] = (id, d) => Signals.Get<SetCrewStationConnectedCommandSignal>().Dispatch(id, d, null),
            [CueType.CrewStationsSetLoggedIn] = S<SetCrewStationLoggedInCommandSignal>(),
            [CueType.CrewStationsSetHealth] = S<SetCrewStationHealthCommandSignal>(),
            [CueType.CrewStationsModifyHealth] = S<ModifyCrewStationHealthCommandSignal>(),
            [CueType.CrewStationsModifyRandomHealth] = S<ModifyRandomCrewStationHealthCommandSignal>(),
            [CueType.CrewStationsModifyAllHealth] = S<ModifyAllCrewStationHealthCommandSignal>(),
            [CueType.CrewStationsSetOverlay] = S<SetCrewStationOverlayCommandSignal>(),
            [CueType.CrewStationsSetAllOverlays] = S<SetAllCrewStationOverlaysCommandSignal>(),
            [CueType.AlertsSetStatusText] = S<SetStatusTextCommandSignal>(),
            [CueType.AlertsSetAlertLevel] = S<SetAlertLevelCommandSignal>(),

            [CueType.SystemsSetSystemHealth] = S<SetSystemHealthCommandSignal>(),
            [CueType.SystemsModifySystemHealth] = S<ModifySystemHealthCommandSignal>(),
            [CueType.SystemsModifyRandomSystemHealth] = S<ModifyRandomSystemHealthCommandSignal>(),
            [CueType.SystemsModifyAllSystemsHealth] = S<ModifyAllSystemsHealthCommandSignal>(),
            [CueType.SystemsSetSystemPowerLevel] = S<SetSystemPowerLevelCommandSignal>(),
            [CueType.SystemsModifySystemPowerLevel] = S<ModifySystemPowerLevelCommandSignal>(),
            [CueType.SystemsSetReactorTemperature] = S<SetReactorTemperatureCommandSignal>(),
            [CueType.SystemsBlowoutReactor] = S<BlowoutReactorCommandSignal>(),
            [CueType.RepairsAssignRepairCrew] = S<AssignRepairCrewCommandSignal>(),
            [CueType.RepairsFulfillHelpRequest] = S<FulfillHelpRequestCommandSignal>(),
            [CueType.RepairsSetRepairSpeed] = S<SetRepairSpeedCommandSignal>(),

            [CueType.ControlCenterStartSpecialProcedure] = S<StartSpecialProcedureCommandSignal>(),
            [CueType.ControlCenterCancelSpecialProcedure] = S<CancelSpecialProcedureCommandSignal>(),
            [CueType.ControlCenterCompleteSpecialProcedure] = S<CompleteSpecialProcedureCommandSignal>(),
            [CueType.ControlCenterAssistSpecialProcedure] = S<AssistSpecialProcedureCommandSignal>(),
            [CueType.ControlCenterSetGizmoState] = S<SetControlCenterGizmoStateCommandSignal>(),

            [CueType.InventoryAddSlot] = S<AddInventorySlotCommandSignal>(),
            [CueType.InventoryRemoveSlot] = S<RemoveInventorySlotCommandSignal>(),
            [CueType.InventoryAddItem] = S<AddInventoryItemCommandSignal>(),
            [CueType.InventoryRemoveItem] = S<RemoveInventoryItemCommandSignal>(),
            [CueType.InventorySetItemQuantity] = S<SetInventoryItemQuantityCommandSignal>(),
            [CueType.InventoryCreateItemFromBlueprint] = S<CreateInventoryItemFromBlueprintCommandSignal>(),
            [CueType.InventoryDisassembleItem] = S<DisassembleInventoryItemCommandSignal>(),
        };

        // Content-pack files may give `data` as a JSON object instead of a string: keep its JSON text.
        private class JsonTextConverter : JsonConverter<string>
        {
            /// <summary>
            /// Examples: "data": {"volume": 0.5} becomes the text {"volume":0.5}, "data": "abc"
            /// stays abc, 5 becomes "5", and null stays null.
            /// </summary>
            public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                var token = JToken.Load(reader);
                return token.Type == JTokenType.String ? (string)token : token.Type == JTokenType.Null ? null : token.ToString(Formatting.None);
            }

            /// <summary>
            /// Writes the value as a JSON string, so an object that was read in is written back as
            /// a quoted string.
            /// </summary>
            public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer) => writer.WriteValue(value);
        }
    }
}
