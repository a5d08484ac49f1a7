/*
 * Runs a networked Control Center in which logged-in crew stations receive randomly generated
 * "Special Procedure" tasks to complete in order by moving sliders, flipping switches and pressing
 * buttons. Every change to procedure state happens on the server. The server enters through Mirror
 * commands hooked to global signals, each filtered by the object's id. Gizmo updates change
 * per-station status and re-run the in-order completion check, which moves the synced task index
 * and progress forward and finishes the procedure. SyncVar hooks turn the synced procedure title,
 * task JSON, task index and progress into signals for clients. A separate request/transfer path
 * delivers per-station button and system sprites to the requesting client only.
 */
using System;
using System.Collections.Generic;
using AYellowpaper.SerializedCollections;
using Cysharp.Threading.Tasks;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.CoreTypes;
using VALVATOR.Config;
using VALVATOR.Config.CrewStations;
using VALVATOR.Networking;
using VALVATOR.Ship.CrewStations;
using VALVATOR.Ship.Alerts;
using VALVATOR.Scripting;
using deVoid.Utils;
using Mirror;
using PrimeTween;
using Template.Scripts.Utilities;
using ZLinq;
using UnityEngine;

namespace VALVATOR.Ship.Alerts
{
    /// <summary>
    /// Server-side state for one Control Center object. Initialize must run before any procedure
    /// starts, because the stations known to the Control Center are those it put into
    /// stationStatuses.
    /// </summary>
    public class ControlCenterState : NetworkBehaviour
    {
        /// <summary>
        /// Compared case-insensitively against module ids in TryGetControlCenterModule to decide
        /// whether a crew station takes part.
        /// </summary>
        private const string ControlCenterModuleId = "ControlCenter";
        private const string DefaultProcedureTitle = "Special Procedure";
        /// <summary>
        /// Synced as tasksJson whenever there is no procedure, and returned by SerializeTasks when
        /// there is nothing to serialize or serialization fails.
        /// </summary>
        private const string EmptyTaskListJson = "[]";

        /// <summary>
        /// JSON payload of the start command. tasksPerCrew must be above zero, or
        /// StartSpecialProcedure rejects the cue and clears any current procedure.
        /// </summary>
        [Serializable]
        public class StartSpecialProcedureCue
        {
            public string title;
            public int tasksPerCrew;
            public string cueCardId;
        }

        /// <summary>
        /// JSON payload of a gizmo update. gizmoType is parsed case-insensitively into GizmoType.
        /// sliderValue is read only for sliders and switchValue only for flip switches. Button
        /// presses use neither.
        /// </summary>
        [Serializable]
        public class SetControlCenterGizmoStateCue
        {
            public string station;
            public string gizmoType;
            public int sliderValue;
            public bool switchValue;
        }

        /// <summary>
        /// JSON payload of a sprite request. requesterId must parse to a non-empty Guid, and
        /// spriteType must parse case-insensitively to ControlCenterSpriteType.
        /// </summary>
        [Serializable]
        class RequestControlCenterSpriteCue
        {
            public string station;
            public string spriteType;
            public string requesterId;
        }

        /// <summary>
        /// Chooses both the settings path used to find a sprite and the received-sprite field that
        /// stores the finished transfer.
        /// </summary>
        enum ControlCenterSpriteType : byte
        {
            ButtonA,
            ButtonB,
            SystemImage
        }

        [Serializable]
        class ControlCenterStationStatus
        {
            public ControlCenterModuleSettings settings;
            public int sliderAValue;
            public int sliderBValue;
            public int sliderCValue;
            public bool flipSwitchAValue;
            public bool flipSwitchBValue;
        }

        /// <summary>
        /// Scratch copy of a station's gizmo values used only while tasks are generated. Planned
        /// tasks change this copy so the live status stays untouched.
        /// </summary>
        class PlannedStationStatus
        {
            public ControlCenterModuleSettings Settings;
            public int SliderAValue;
            public int SliderBValue;
            public int SliderCValue;
            public bool FlipSwitchAValue;
            public bool FlipSwitchBValue;
        }

        [SerializeField]
        IdentifiableObject spawnedObject;
        [SerializeField] CrewStationState crewStationState;
        /// <summary>
        /// Synced map from station name to a logged-in flag. Only stations with a true entry get
        /// tasks or may change gizmo state.
        /// </summary>
        [SerializeField] SyncDictionaryBool loggedInDictionary;

        /// <summary>
        /// Empty string while no procedure is shown. Stays set during the completion delay, until
        /// ClearSpecialProcedure runs.
        /// </summary>
        [SyncVar(hook = nameof(SpecialProcedureChangedHook))]
        [SerializeField, ReadOnly]
        string specialProcedure;

        /// <summary>
        /// Completed fraction in 0..1, recomputed only by UpdateProgress.
        /// </summary>
        [SyncVar(hook = nameof(ProgressChangedHook))]
        [SerializeField, ReadOnly]
        float progress;

        /// <summary>
        /// JSON list of the planned tasks in completion order, so clients can show them.
        /// </summary>
        [SyncVar(hook = nameof(TasksChangedHook))]
        [SerializeField, ReadOnly, TextArea(2, 8)]
        string tasksJson = "[]";

        /// <summary>
        /// Index of the next task to complete. It equals the task count once every task is done.
        /// </summary>
        [SyncVar(hook = nameof(CurrentTaskIndexChangedHook))]
        [SerializeField, ReadOnly]
        int currentTaskIndex;

        [Space(10)]
        [SerializeField]
        SerializedDictionary<string, ControlCenterStationStatus> stationStatuses = new();
        /// <summary>
        /// The full procedure in the order it must be completed. A task at index i can only finish
        /// after tasks 0..i-1.
        /// </summary>
        readonly List<ControlCenterProcedureTask> _plannedTasks = new();
        int _plannedTaskCount;
        /// <summary>
        /// Count of finished tasks, which is also the index in _plannedTasks of the task now being
        /// checked.
        /// </summary>
        int _completedTaskCount;
        /// <summary>
        /// Optional cue card run after the completion delay. It is not reset by
        /// ClearSpecialProcedure, but each start overwrites it.
        /// </summary>
        string _cueCardId;
        /// <summary>
        /// True from a successful start until completion or clearing. Assist and Complete do
        /// nothing without it.
        /// </summary>
        bool _inProgress;
        /// <summary>
        /// The pending delayed clear after completion. It is stopped on start, cancel and destroy,
        /// so an old delay cannot wipe a newer procedure.
        /// </summary>
        Tween _completionTween;
        const float CompletionTweenDuration = 2.0f;

        [Header("Sprites")]
        [SerializeField]
        ChunkedSpriteTransferer spriteTransferer;
        [SerializeField, ReadOnly]
        string buttonASpritePath;
        [SerializeField, ReadOnly]
        Sprite buttonAReceivedSprite;
        [SerializeField, ReadOnly]
        string buttonBSpritePath;
        [SerializeField, ReadOnly]
        Sprite buttonBReceivedSprite;
        [SerializeField, ReadOnly]
        string systemImageSpritePath;
        [SerializeField, ReadOnly]
        Sprite systemImageReceivedSprite;
        /// <summary>
        /// Filled by TargetRegisterSpriteRequester on the requesting client. It maps each requester
        /// id to the sprite type its finished transfer should fill.
        /// </summary>
        readonly Dictionary<Guid, ControlCenterSpriteType> _pendingSpriteTypes = new();

        /// <summary>
        /// Subscribes the command methods to global signals. Because signals are not per-object,
        /// every command checks targetObjectId against this object's id before acting.
        /// </summary>
        void Awake()
        {
            spriteTransferer.OnTransferCompleted += OnSpriteTransferCompleted;

            Signals.Get<StartSpecialProcedureCommandSignal>().AddListener(CmdStartSpecialProcedure);
            Signals.Get<AssistSpecialProcedureCommandSignal>().AddListener(CmdAssistSpecialProcedure);
            Signals.Get<CancelSpecialProcedureCommandSignal>().AddListener(CmdCancelSpecialProcedure);
            Signals.Get<CompleteSpecialProcedureCommandSignal>().AddListener(CmdCompleteSpecialProcedure);
            Signals.Get<SetControlCenterGizmoStateCommandSignal>().AddListener(CmdSetControlCenterGizmoState);
            Signals.Get<RequestControlCenterSpriteCommandSignal>().AddListener(CmdRequestSprite);
            Signals.Get<RefreshHookSignal>().AddListener(RefreshHooks);
        }

        /// <summary>
        /// Mirrors every subscription from Awake. It also stops the completion tween so its
        /// callback cannot run on a destroyed object.
        /// </summary>
        void OnDestroy()
        {
            spriteTransferer.OnTransferCompleted -= OnSpriteTransferCompleted;
            _pendingSpriteTypes.Clear();
            _completionTween.Stop();

            Signals.Get<StartSpecialProcedureCommandSignal>().RemoveListener(CmdStartSpecialProcedure);
            Signals.Get<AssistSpecialProcedureCommandSignal>().RemoveListener(CmdAssistSpecialProcedure);
            Signals.Get<CancelSpecialProcedureCommandSignal>().RemoveListener(CmdCancelSpecialProcedure);
            Signals.Get<CompleteSpecialProcedureCommandSignal>().RemoveListener(CmdCompleteSpecialProcedure);
            Signals.Get<SetControlCenterGizmoStateCommandSignal>().RemoveListener(CmdSetControlCenterGizmoState);
            Signals.Get<RequestControlCenterSpriteCommandSignal>().RemoveListener(CmdRequestSprite);
            Signals.Get<RefreshHookSignal>().RemoveListener(RefreshHooks);
        }

        /// <summary>
        /// Calls each hook again with old and new set to the current value. Listeners that
        /// subscribed after the values arrived get the same signals a real change would send.
        /// </summary>
        void RefreshHooks(int targetObjectId)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }

            SpecialProcedureChangedHook(specialProcedure, specialProcedure);
            ProgressChangedHook(progress, progress);
            TasksChangedHook(tasksJson, tasksJson);
            CurrentTaskIndexChangedHook(currentTaskIndex, currentTaskIndex);
        }

        /// <summary>
        /// Resets all procedure state and rebuilds stationStatuses from config, with every slider
        /// at 0 and every switch off. A null config is replaced with a default one and validated.
        /// </summary>
        [Server]
        public void Initialize(ControlCenterConfig controlCenterConfig, List<CrewStationConfig> stations)
        {
            if (controlCenterConfig == null)
            {
                controlCenterConfig = new ControlCenterConfig();
            }
            controlCenterConfig.Validate();

            // Clears the previous station table and procedure first, so a null station list leaves
            // an empty Control Center rather than stale stations.
            stationStatuses.Clear();
            _plannedTasks.Clear();
            _plannedTaskCount = 0;
            _completedTaskCount = 0;
            specialProcedure = string.Empty;
            progress = 0f;
            tasksJson = EmptyTaskListJson;
            currentTaskIndex = 0;

            if (stations == null)
            {
                Debug.LogWarning("[ControlCenterState] No crew stations were provided during initialization.");
                return;
            }

            foreach (var station in stations)
            {
                // Stations without a usable name are skipped, since the name is the key used by
                // every later lookup.
                if (station == null || string.IsNullOrWhiteSpace(station.name))
                {
                    Debug.LogWarning("[ControlCenterState] Skipping Control Center initialization for a crew station with no name.");
                    continue;
                }

                // Stations without the Control Center module are left out silently. A later
                // station with the same name replaces the earlier entry.
                if (TryGetControlCenterModule(station, out var module))
                {
                    var settings = module.GetSettings<ControlCenterModuleSettings>() ?? new ControlCenterModuleSettings();
                    settings.Validate();
                    stationStatuses[station.name] = new ControlCenterStationStatus
                    {
                        settings = settings,
                        sliderAValue = 0,
                        sliderBValue = 0,
                        sliderCValue = 0,
                        flipSwitchAValue = false,
                        flipSwitchBValue = false
                    };
                }
            }
        }

        /// <summary>
        /// Every rejection path clears any procedure already running, so a bad start request also
        /// removes the current one.
        /// </summary>
        [Server]
        void StartSpecialProcedure(string title, int tasksPerCrew, string cueCardId)
        {
            if (string.IsNullOrWhiteSpace(title))
            {
                Debug.LogWarning("[ControlCenterState] Ignoring Special Procedure with an empty title.");
                ClearSpecialProcedure();
                return;
            }
            if (tasksPerCrew <= 0)
            {
                Debug.LogWarning($"[ControlCenterState] Ignoring Special Procedure '{title}' because TasksPerCrew must be greater than zero.");
                ClearSpecialProcedure();
                return;
            }
            // Only logged-in Control Center stations get tasks. A station that logs in later gets
            // none in this procedure.
            var loggedInStations = GetLoggedInControlCenterStations();
            var loggedInStationCount = loggedInStations.Count;
            if (loggedInStationCount <= 0)
            {
                Debug.LogWarning($"[ControlCenterState] Ignoring Special Procedure '{title}' because no logged-in Control Center stations are available.");
                ClearSpecialProcedure();
                return;
            }
            var generatedTasks = GeneratePlannedTasks(loggedInStations, tasksPerCrew);
            if (generatedTasks.Count <= 0)
            {
                Debug.LogWarning($"[ControlCenterState] Failed to generate tasks for Special Procedure '{title}'.");
                ClearSpecialProcedure();
                return;
            }

            // Stopping the old completion tween before the new state is written keeps a pending
            // clear from the last procedure from erasing this one.
            _cueCardId = cueCardId;
            Cue.CreateAndExecute("Scripts.TriggerCueCardFromFile", new TriggerCueOrCueCardByIdData { id = "SpecialProcedureStarted" }, spawnedObject.Id);
            _completionTween.Stop();
            _inProgress = true;
            _plannedTasks.Clear();
            _plannedTasks.AddRange(generatedTasks);
            _plannedTaskCount = _plannedTasks.Count;
            _completedTaskCount = 0;
            specialProcedure = string.IsNullOrWhiteSpace(title)
                ? DefaultProcedureTitle
                : title.Trim();
            // The synced JSON is written once here. Task progress is then carried only by
            // currentTaskIndex and progress.
            tasksJson = SerializeTasks(_plannedTasks);
            currentTaskIndex = 0;
            // Runs the normal completion path once, so currentTaskIndex and progress are synced
            // the same way as after any gizmo change, and any leading tasks already met by live
            // state move forward.
            UpdateProgress();
            TryCompletePendingTasks();
            Debug.Log($"[ControlCenterState] Started Special Procedure '{specialProcedure}' with {_plannedTaskCount} task(s) across {loggedInStationCount} Control Center station(s).");
        }

        /// <summary>
        /// requiresAuthority is false, so any client may start a procedure. The payload must
        /// deserialize to StartSpecialProcedureCue or it is only logged.
        /// </summary>
        [Command(requiresAuthority = false)]
        void CmdStartSpecialProcedure(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }

            if (JsonHelper.TryDeserializeObject(data, out StartSpecialProcedureCue cue))
            {
                StartSpecialProcedure(cue.title, cue.tasksPerCrew, cue.cueCardId);
            }
            else
            {
                Debug.LogError($"[ControlCenterState] Failed to parse Start Special Procedure cue: {data}");
            }
        }

        /// <summary>
        /// Counts the current task as done without checking its gizmo. TryCompletePendingTasks then
        /// moves past any following tasks already met and finishes the procedure if none remain.
        /// </summary>
        [Server]
        void AssistSpecialProcedure()
        {
            if (!_inProgress)
            {
                Debug.LogWarning("[ControlCenterState] Cannot assist Special Procedure because no procedure is currently in progress.");
                return;
            }
            // Once every task is counted, a further assist changes nothing.
            if (_plannedTasks.Count == 0 || _completedTaskCount >= _plannedTasks.Count)
            {
                return;
            }

            _completedTaskCount++;
            TryCompletePendingTasks();
        }

        [Command(requiresAuthority = false)]
        void CmdAssistSpecialProcedure(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }

            AssistSpecialProcedure();
        }

        /// <summary>
        /// Plays the cancel cue and clears the procedure, then stops the delayed clear, whether or
        /// not a procedure is in progress.
        /// </summary>
        [Command(requiresAuthority = false)]
        void CmdCancelSpecialProcedure(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }

            Cue.CreateAndExecute("Scripts.TriggerCueCardFromFile", new TriggerCueOrCueCardByIdData { id = "SpecialProcedureCanceled" }, spawnedObject.Id);
            _completionTween.Stop();
            ClearSpecialProcedure();
        }

        /// <summary>
        /// Reached from TryCompletePendingTasks when the last task is done, or directly by command.
        /// The _inProgress guard makes a second call before the delay ends do nothing.
        /// </summary>
        [Server]
        void CompleteSpecialProcedure()
        {
            if (!_inProgress)
            {
                return;
            }

            _inProgress = false;
            Debug.Log($"[ControlCenterState] Completed Special Procedure '{specialProcedure}'.");
            // Forces the counts to full so progress reads 1 and the index is past the last task,
            // even when completion came by command with tasks left.
            _completedTaskCount = _plannedTaskCount;
            currentTaskIndex = _plannedTaskCount;
            UpdateProgress();
            Cue.CreateAndExecute("Scripts.TriggerCueCardFromFile", new TriggerCueOrCueCardByIdData { id = "SpecialProcedureCompleted" }, spawnedObject.Id);
            // Waits CompletionTweenDuration seconds (2) with the finished procedure still synced
            // before running the follow-up cue card, if one was given, and clearing.
            _completionTween = Tween.Delay(CompletionTweenDuration).OnComplete(() =>
            {
                if (!string.IsNullOrEmpty(_cueCardId))
                {
                    Cue.CreateAndExecute("Scripts.TriggerCueCardFromFile", new TriggerCueOrCueCardByIdData { id = _cueCardId }, spawnedObject.Id);
                }

                ClearSpecialProcedure();
            });
        }

        [Command(requiresAuthority = false)]
        void CmdCompleteSpecialProcedure(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }

            CompleteSpecialProcedure();
        }

        /// <summary>
        /// Runs on clients when the title changes, and by hand from RefreshHooks. An empty value
        /// means no procedure.
        /// </summary>
        void SpecialProcedureChangedHook(string oldValue, string newValue)
        {
            Signals.Get<ControlCenterSpecialProcedureChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }

        /// <summary>
        /// Validates the cue in order: parse, station name, logged-in state, gizmo type. Each
        /// failure logs and stops before any state changes. Logged-in stations missing from
        /// stationStatuses pass here but are ignored by the handlers.
        /// </summary>
        [Command(requiresAuthority = false)]
        void CmdSetControlCenterGizmoState(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }

            if (!JsonHelper.TryDeserializeObject(data, out SetControlCenterGizmoStateCue cue))
            {
                Debug.LogError($"[ControlCenterState] Failed to parse Control Center gizmo update cue: {data}");
                return;
            }

            if (string.IsNullOrWhiteSpace(cue.station))
            {
                Debug.LogWarning("[ControlCenterState] Ignoring Control Center gizmo update because no station name was provided.");
                return;
            }

            if (!loggedInDictionary.TryGet(cue.station, out bool isLoggedIn) || !isLoggedIn)
            {
                Debug.LogWarning($"[ControlCenterState] Ignoring gizmo update because {cue.station} is not logged in.");
                return;
            }

            if (!Enum.TryParse(cue.gizmoType, true, out GizmoType gizmoType))
            {
                Debug.LogWarning($"[ControlCenterState] Ignoring unknown gizmo type '{cue.gizmoType}' for station '{cue.station}'.");
                return;
            }

            // Sliders and switches store a value and then re-check tasks. Buttons store nothing
            // and are passed as a one-time press event.
            switch (gizmoType)
            {
                case GizmoType.SliderA:
                    OnSliderAValueChanged(cue.station, cue.sliderValue);
                    break;
                case GizmoType.SliderB:
                    OnSliderBValueChanged(cue.station, cue.sliderValue);
                    break;
                case GizmoType.SliderC:
                    OnSliderCValueChanged(cue.station, cue.sliderValue);
                    break;
                case GizmoType.FlipSwitchA:
                    OnFlipSwitchAValueChanged(cue.station, cue.switchValue);
                    break;
                case GizmoType.FlipSwitchB:
                    OnFlipSwitchBValueChanged(cue.station, cue.switchValue);
                    break;
                case GizmoType.HexButtonA:
                    OnButtonPressed(cue.station, GizmoType.HexButtonA);
                    break;
                case GizmoType.HexButtonB:
                    OnButtonPressed(cue.station, GizmoType.HexButtonB);
                    break;
                default:
                    Debug.LogWarning($"[ControlCenterState] Unhandled gizmo type '{gizmoType}' for station '{cue.station}'.");
                    break;
            }
        }

        /// <summary>
        /// Mirror fills sender on the server with the calling client's connection. The sprite is
        /// sent to that client only, and requesterId lets the client match the transfer to its
        /// request.
        /// </summary>
        [Command(requiresAuthority = false)]
        void CmdRequestSprite(int targetObjectId, string data, NetworkConnectionToClient sender = null)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }

            if (sender == null)
            {
                return;
            }

            if (!JsonHelper.TryDeserializeObject(data, out RequestControlCenterSpriteCue cue))
            {
                Debug.LogError($"[ControlCenterState] Failed to parse Control Center sprite request cue: {data}");
                return;
            }

            if (!Guid.TryParse(cue.requesterId, out var requesterId) || requesterId == Guid.Empty)
            {
                Debug.LogWarning($"[ControlCenterState] Ignoring button sprite request because requester id '{cue.requesterId}' is invalid.");
                return;
            }

            if (!Enum.TryParse(cue.spriteType, true, out ControlCenterSpriteType spriteType))
            {
                Debug.LogWarning($"[ControlCenterState] Ignoring Control Center sprite request because sprite type '{cue.spriteType}' is invalid.");
                return;
            }

            if (!TryResolveSpriteRequest(cue.station, spriteType, out var spritePath))
            {
                return;
            }

            // Tells the requesting client which sprite type this requester id stands for before
            // the sprite is fetched, so the finished transfer can be mapped back to ButtonA,
            // ButtonB or SystemImage.
            TargetRegisterSpriteRequester(sender, requesterId, spriteType);

            // The sprite comes back through a callback. The lambda captures sender and requesterId
            // so the reply goes to the right client and request.
            Signals.Get<RequestCrewStationSpriteSignal>().Dispatch(
                spritePath,
                sprite => OnSpriteReceivedForTarget(sender, requesterId, sprite));
        }

        /// <summary>
        /// Callback for a resolved sprite. A null sprite removes the client's pending registration
        /// instead of starting a transfer, so the entry is not left waiting.
        /// </summary>
        [Server]
        void OnSpriteReceivedForTarget(NetworkConnectionToClient target, Guid requesterId, Sprite sprite)
        {
            if (target == null)
            {
                return;
            }

            if (sprite == null)
            {
                TargetUnregisterSpriteRequester(target, requesterId);
                return;
            }

            spriteTransferer.SendSpriteToTargetForRequester(target, sprite, requesterId).Forget();
        }

        /// <summary>
        /// Runs only on the target client and records the pending requester there. The server's own
        /// map is not the one used by OnSpriteTransferCompleted on a remote client.
        /// </summary>
        [TargetRpc]
        void TargetRegisterSpriteRequester(
            NetworkConnectionToClient target,
            Guid requesterId,
            ControlCenterSpriteType spriteType)
        {
            _pendingSpriteTypes[requesterId] = spriteType;
        }

        [TargetRpc]
        void TargetUnregisterSpriteRequester(NetworkConnectionToClient target, Guid requesterId)
        {
            _pendingSpriteTypes.Remove(requesterId);
        }

        /// <summary>
        /// Called by the transferer when a chunked sprite finishes arriving. Transfers with no
        /// registered requester are dropped, and each registration is removed after one use.
        /// </summary>
        void OnSpriteTransferCompleted(Guid transferId, Guid requesterId, Sprite sprite)
        {
            if (sprite == null)
            {
                Debug.LogWarning($"[ControlCenterState] Received null Control Center sprite transfer {transferId}.");
                return;
            }

            if (!_pendingSpriteTypes.TryGetValue(requesterId, out var spriteType))
            {
                Debug.LogWarning($"[ControlCenterState] Received completed Control Center sprite transfer {transferId} for requester {requesterId} with no registered type.");
                return;
            }

            _pendingSpriteTypes.Remove(requesterId);
            switch (spriteType)
            {
                case ControlCenterSpriteType.ButtonA:
                    buttonAReceivedSprite = sprite;
                    break;
                case ControlCenterSpriteType.ButtonB:
                    buttonBReceivedSprite = sprite;
                    break;
                case ControlCenterSpriteType.SystemImage:
                    systemImageReceivedSprite = sprite;
                    break;
            }

            // Listeners get the requester id as well as the sprite, so each requester can pick out
            // its own image.
            Signals.Get<ControlCenterSpriteChangedSignal>().Dispatch(spawnedObject.Id, requesterId, sprite);
        }

        /// <summary>
        /// Maps a station and sprite type to a configured path. It also stores that path in the
        /// matching inspector field. It fails on a missing station, an unknown station, an
        /// unsupported type or a blank path.
        /// </summary>
        [Server]
        bool TryResolveSpriteRequest(
            string stationName,
            ControlCenterSpriteType spriteType,
            out string spritePath)
        {
            spritePath = null;

            if (string.IsNullOrWhiteSpace(stationName))
            {
                Debug.LogWarning("[ControlCenterState] Ignoring button sprite request because no station name was provided.");
                return false;
            }

            if (!stationStatuses.TryGetValue(stationName, out var status) || status == null)
            {
                Debug.LogWarning($"[ControlCenterState] Ignoring button sprite request because station '{stationName}' is not configured for Control Center.");
                return false;
            }

            // Settings are re-validated on each lookup, and a missing settings object is replaced
            // in place by GetValidatedSettings.
            var settings = GetValidatedSettings(status);
            switch (spriteType)
            {
                case ControlCenterSpriteType.ButtonA:
                    spritePath = settings.buttonA?.spritePath;
                    buttonASpritePath = spritePath;
                    break;
                case ControlCenterSpriteType.ButtonB:
                    spritePath = settings.buttonB?.spritePath;
                    buttonBSpritePath = spritePath;
                    break;
                case ControlCenterSpriteType.SystemImage:
                    spritePath = settings.system.imagePath;
                    systemImageSpritePath = spritePath;
                    break;
                default:
                    Debug.LogWarning($"[ControlCenterState] Ignoring sprite request for unsupported Control Center sprite type '{spriteType}' at station '{stationName}'.");
                    return false;
            }

            if (string.IsNullOrWhiteSpace(spritePath))
            {
                Debug.LogWarning(
                    $"[ControlCenterState] No sprite path configured for {spriteType} at station '{stationName}'.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// These hooks only forward the new value as a signal tagged with this object's id.
        /// RefreshHooks calls them by hand to replay current values.
        /// </summary>
        void ProgressChangedHook(float oldValue, float newValue)
        {
            Signals.Get<ControlCenterProgressChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }

        void TasksChangedHook(string oldValue, string newValue)
        {
            Signals.Get<ControlCenterTasksChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }

        void CurrentTaskIndexChangedHook(int oldValue, int newValue)
        {
            Signals.Get<ControlCenterCurrentTaskIndexChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }

        /// <summary>
        /// Clamps before storing, so a task value outside the slider's range can never be matched
        /// by accident. For example, with 5 increment labels the range is 0..4 and an input of 9 is
        /// stored as 4.
        /// </summary>
        [Server]
        void OnSliderAValueChanged(string stationName, int value)
        {
            if (stationStatuses.TryGetValue(stationName, out var status))
            {
                status.sliderAValue = ClampSliderValue(GetValidatedSettings(status).sliderA, value);
                TryCompletePendingTasks();
            }
        }

        [Server]
        void OnSliderBValueChanged(string stationName, int value)
        {
            if (stationStatuses.TryGetValue(stationName, out var status))
            {
                status.sliderBValue = ClampSliderValue(GetValidatedSettings(status).sliderB, value);
                TryCompletePendingTasks();
            }
        }

        [Server]
        void OnSliderCValueChanged(string stationName, int value)
        {
            if (stationStatuses.TryGetValue(stationName, out var status))
            {
                status.sliderCValue = ClampSliderValue(GetValidatedSettings(status).sliderC, value);
                TryCompletePendingTasks();
            }
        }

        /// <summary>
        /// Switch values are stored as given, and tasks are re-checked so a matching switch task
        /// can complete at once.
        /// </summary>
        [Server]
        void OnFlipSwitchAValueChanged(string stationName, bool value)
        {
            if (stationStatuses.TryGetValue(stationName, out var status))
            {
                status.flipSwitchAValue = value;
                TryCompletePendingTasks();
            }
        }

        [Server]
        void OnFlipSwitchBValueChanged(string stationName, bool value)
        {
            if (stationStatuses.TryGetValue(stationName, out var status))
            {
                status.flipSwitchBValue = value;
                TryCompletePendingTasks();
            }
        }

        /// <summary>
        /// Buttons keep no state. A press only counts while TryCompletePendingTasks runs for this
        /// call, and only for the station and button passed in.
        /// </summary>
        [Server]
        void OnButtonPressed(string stationName, GizmoType buttonGizmoType)
        {
            if (!stationStatuses.ContainsKey(stationName))
            {
                return;
            }

            TryCompletePendingTasks(stationName, buttonGizmoType);
        }

        /// <summary>
        /// Resets only the procedure. Station gizmo values stay as they are, so the next procedure
        /// plans its tasks from the current physical state.
        /// </summary>
        [Server]
        void ClearSpecialProcedure()
        {
            _plannedTasks.Clear();
            _plannedTaskCount = 0;
            _completedTaskCount = 0;
            specialProcedure = string.Empty;
            tasksJson = EmptyTaskListJson;
            currentTaskIndex = 0;
            progress = 0f;
            _inProgress = false;
        }

        /// <summary>
        /// The result follows the enumeration order of stationStatuses. GeneratePlannedTasks
        /// shuffles the order later when it interleaves tasks.
        /// </summary>
        [Server]
        List<string> GetLoggedInControlCenterStations()
        {
            var loggedInStations = new List<string>();
            foreach (var stationName in stationStatuses.Keys)
            {
                if (loggedInDictionary.TryGet(stationName, out bool isLoggedIn) && isLoggedIn)
                {
                    loggedInStations.Add(stationName);
                }
            }

            return loggedInStations;
        }

        /// <summary>
        /// Plans tasksPerCrew tasks for each station, then interleaves them. In each round the
        /// station order is shuffled and every station adds its next task, so each station's own
        /// tasks keep their planned order across the shared list.
        /// </summary>
        [Server]
        List<ControlCenterProcedureTask> GeneratePlannedTasks(List<string> stationNames, int tasksPerCrew)
        {
            var generatedTasks = new List<ControlCenterProcedureTask>(stationNames.Count * tasksPerCrew);
            var stationOrder = new List<string>(stationNames);
            // Holds each station's simulated gizmo state after its planned tasks. It is filled but
            // never read after the loop.
            var plannedStatuses = new Dictionary<string, PlannedStationStatus>();
            var stationTasks = new Dictionary<string, List<ControlCenterProcedureTask>>();

            foreach (var stationName in stationNames)
            {
                if (!stationStatuses.TryGetValue(stationName, out var status)
                    || status == null)
                {
                    continue;
                }

                var settings = GetValidatedSettings(status);
                var plannedStatus = new PlannedStationStatus
                {
                    Settings = settings,
                    SliderAValue = status.sliderAValue,
                    SliderBValue = status.sliderBValue,
                    SliderCValue = status.sliderCValue,
                    FlipSwitchAValue = status.flipSwitchAValue,
                    FlipSwitchBValue = status.flipSwitchBValue
                };

                var plannedTasks = new List<ControlCenterProcedureTask>(tasksPerCrew);
                // Each task is drawn from the state left by the station's earlier planned tasks,
                // so consecutive tasks on one station always ask for a change.
                for (var taskIndex = 0; taskIndex < tasksPerCrew; taskIndex++)
                {
                    if (!TryCreateRandomTask(stationName, plannedStatus, out var task))
                    {
                        break;
                    }

                    plannedTasks.Add(task);
                    // Applies the chosen task to the scratch state. For example, after "SliderA to
                    // 3" the next slider option list for SliderA leaves out 3 instead of the live
                    // value.
                    ApplyTaskToPlannedState(plannedStatus, task);
                }

                plannedStatuses[stationName] = plannedStatus;
                stationTasks[stationName] = plannedTasks;
            }

            // Example with stations S1 and S2 and 2 tasks each: round 0 might shuffle to [S2, S1]
            // and round 1 to [S1, S2], giving S2#0, S1#0, S1#1, S2#1.
            for (var taskIndex = 0; taskIndex < tasksPerCrew; taskIndex++)
            {
                Shuffle(stationOrder);
                foreach (var stationName in stationOrder)
                {
                    if (!stationTasks.TryGetValue(stationName, out var plannedTasks))
                    {
                        continue;
                    }

                    // A station whose planning stopped early has fewer tasks and is skipped in the
                    // later rounds, so the total can be below stations × tasksPerCrew.
                    if (taskIndex >= plannedTasks.Count)
                    {
                        continue;
                    }

                    generatedTasks.Add(plannedTasks[taskIndex]);
                }
            }

            return generatedTasks;
        }

        /// <summary>
        /// Builds every possible next task for a station from its planned state and picks one
        /// uniformly. Options that appear more than once in the list are more likely to be chosen.
        /// </summary>
        [Server]
        static bool TryCreateRandomTask(
            string stationName,
            PlannedStationStatus plannedStatus,
            out ControlCenterProcedureTask task)
        {
            var options = new List<ControlCenterProcedureTask>();

            // Each slider adds one option per reachable value except its current one. A slider
            // with a single increment or none adds nothing.
            AddSliderTaskOptions(
                options,
                stationName,
                plannedStatus.Settings.sliderA,
                GizmoType.SliderA,
                plannedStatus.SliderAValue);
            AddSliderTaskOptions(
                options,
                stationName,
                plannedStatus.Settings.sliderB,
                GizmoType.SliderB,
                plannedStatus.SliderBValue);
            AddSliderTaskOptions(
                options,
                stationName,
                plannedStatus.Settings.sliderC,
                GizmoType.SliderC,
                plannedStatus.SliderCValue);

            // A switch option always targets the opposite of the planned value. Each call appends
            // one copy, so the three calls per switch make a switch flip three times as likely as
            // any single slider value.
            AddFlipSwitchTaskOption(
                options,
                stationName,
                plannedStatus.Settings.flipSwitchA,
                GizmoType.FlipSwitchA,
                !plannedStatus.FlipSwitchAValue);
            AddFlipSwitchTaskOption(
                options,
                stationName,
                plannedStatus.Settings.flipSwitchA,
                GizmoType.FlipSwitchA,
                !plannedStatus.FlipSwitchAValue);
            AddFlipSwitchTaskOption(
                options,
                stationName,
                plannedStatus.Settings.flipSwitchA,
                GizmoType.FlipSwitchA,
                !plannedStatus.FlipSwitchAValue);
            AddFlipSwitchTaskOption(
                options,
                stationName,
                plannedStatus.Settings.flipSwitchB,
                GizmoType.FlipSwitchB,
                !plannedStatus.FlipSwitchBValue);
            AddFlipSwitchTaskOption(
                options,
                stationName,
                plannedStatus.Settings.flipSwitchB,
                GizmoType.FlipSwitchB,
                !plannedStatus.FlipSwitchBValue);
            AddFlipSwitchTaskOption(
                options,
                stationName,
                plannedStatus.Settings.flipSwitchB,
                GizmoType.FlipSwitchB,
                !plannedStatus.FlipSwitchBValue);
            // Button options change no planned state and are always available. Each button is
            // added three times, as the switches are.
            AddButtonTaskOption(
                options,
                stationName,
                plannedStatus.Settings.buttonA,
                GizmoType.HexButtonA);
            AddButtonTaskOption(
                options,
                stationName,
                plannedStatus.Settings.buttonA,
                GizmoType.HexButtonA);
            AddButtonTaskOption(
                options,
                stationName,
                plannedStatus.Settings.buttonA,
                GizmoType.HexButtonA);
            AddButtonTaskOption(
                options,
                stationName,
                plannedStatus.Settings.buttonB,
                GizmoType.HexButtonB);
            AddButtonTaskOption(
                options,
                stationName,
                plannedStatus.Settings.buttonB,
                GizmoType.HexButtonB);
            AddButtonTaskOption(
                options,
                stationName,
                plannedStatus.Settings.buttonB,
                GizmoType.HexButtonB);

            if (options.Count == 0)
            {
                task = null;
                return false;
            }

            // The integer overload of Random.Range excludes the upper bound, so any index
            // 0..Count-1 can be chosen.
            task = options[UnityEngine.Random.Range(0, options.Count)];
            return true;
        }

        /// <summary>
        /// Moves forward through consecutive satisfied tasks starting at _completedTaskCount and
        /// stops at the first unmet one. A button press passed in may satisfy at most one button
        /// task during the call.
        /// </summary>
        [Server]
        void TryCompletePendingTasks(
            string buttonPressStationName = null,
            GizmoType? buttonPressGizmoType = null)
        {
            // With no tasks it only syncs progress (to 0) and never completes anything.
            if (_plannedTasks.Count == 0)
            {
                UpdateProgress();
                return;
            }

            var hasConsumedButtonPress = false;
            while (_completedTaskCount < _plannedTasks.Count)
            {
                var task = _plannedTasks[_completedTaskCount];
                // Once a button task has used the press, later button tasks are checked with no
                // press and so stop the loop until the next press.
                var stationForEvaluation = hasConsumedButtonPress ? null : buttonPressStationName;
                var gizmoTypeForEvaluation = hasConsumedButtonPress ? null : buttonPressGizmoType;

                if (!IsTaskSatisfied(
                        task,
                        stationForEvaluation,
                        gizmoTypeForEvaluation))
                {
                    break;
                }

                _completedTaskCount++;
                if (IsButtonGizmoType(task.gizmoType) && !string.IsNullOrWhiteSpace(stationForEvaluation))
                {
                    // Only one completed task can consume a button event.
                    hasConsumedButtonPress = true;
                }
            }

            // Syncs the next-task index. After an assist past the end the clamp keeps it at the
            // task count.
            currentTaskIndex = Mathf.Clamp(_completedTaskCount, 0, _plannedTasks.Count);
            UpdateProgress();

            // Reaching the planned count ends the procedure here. CompleteSpecialProcedure's own
            // guard keeps it from running twice.
            if (_plannedTaskCount > 0 && _completedTaskCount >= _plannedTaskCount)
            {
                CompleteSpecialProcedure();
            }
        }

        /// <summary>
        /// Compares the task with live station state. A task with no station, or one whose station
        /// is not in stationStatuses, is never met.
        /// </summary>
        [Server]
        bool IsTaskSatisfied(
            ControlCenterProcedureTask task,
            string buttonPressStationName,
            GizmoType? buttonPressGizmoType)
        {
            if (task == null || string.IsNullOrWhiteSpace(task.station))
            {
                return false;
            }

            if (!stationStatuses.TryGetValue(task.station, out var status) || status == null)
            {
                return false;
            }

            switch (task.gizmoType)
            {
                case GizmoType.SliderA:
                    return status.sliderAValue == task.sliderValue;
                case GizmoType.SliderB:
                    return status.sliderBValue == task.sliderValue;
                case GizmoType.SliderC:
                    return status.sliderCValue == task.sliderValue;
                case GizmoType.FlipSwitchA:
                    return status.flipSwitchAValue == task.switchValue;
                case GizmoType.FlipSwitchB:
                    return status.flipSwitchBValue == task.switchValue;
                // Buttons need a press event on the same button at the same station. The station
                // name is compared case-insensitively.
                case GizmoType.HexButtonA:
                case GizmoType.HexButtonB:
                    return !string.IsNullOrWhiteSpace(buttonPressStationName) &&
                           buttonPressGizmoType.HasValue &&
                           buttonPressGizmoType.Value == task.gizmoType &&
                           string.Equals(task.station, buttonPressStationName, StringComparison.OrdinalIgnoreCase);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Example: 3 of 4 tasks done gives 0.75. With no planned tasks it is 0 rather than a
        /// division by zero.
        /// </summary>
        [Server]
        void UpdateProgress()
        {
            progress = _plannedTaskCount <= 0
                ? 0f
                : Mathf.Clamp01((float)_completedTaskCount / _plannedTaskCount);
        }

        /// <summary>
        /// Updates the scratch state as if the task were done. Button tasks change nothing, so
        /// repeated button tasks leave the options unchanged.
        /// </summary>
        [Server]
        static void ApplyTaskToPlannedState(PlannedStationStatus plannedStatus, ControlCenterProcedureTask task)
        {
            if (plannedStatus == null || task == null)
            {
                return;
            }

            switch (task.gizmoType)
            {
                case GizmoType.SliderA:
                    plannedStatus.SliderAValue = task.sliderValue;
                    break;
                case GizmoType.SliderB:
                    plannedStatus.SliderBValue = task.sliderValue;
                    break;
                case GizmoType.SliderC:
                    plannedStatus.SliderCValue = task.sliderValue;
                    break;
                case GizmoType.FlipSwitchA:
                    plannedStatus.FlipSwitchAValue = task.switchValue;
                    break;
                case GizmoType.FlipSwitchB:
                    plannedStatus.FlipSwitchBValue = task.switchValue;
                    break;
            }
        }

        /// <summary>
        /// Example: with 3 increment labels (max 2) and a current value of 1, it adds options for 0
        /// and 2.
        /// </summary>
        [Server]
        static void AddSliderTaskOptions(
            List<ControlCenterProcedureTask> options,
            string stationName,
            SliderGizmoSettings sliderSettings,
            GizmoType gizmoType,
            int currentValue)
        {
            var maxValue = GetSliderMaxValue(sliderSettings);
            for (var value = 0; value <= maxValue; value++)
            {
                if (value == currentValue)
                {
                    continue;
                }

                options.Add(new ControlCenterProcedureTask
                {
                    station = stationName,
                    gizmoType = gizmoType,
                    sliderValue = value,
                    displayText = BuildSliderTaskDisplayText(stationName, sliderSettings, value)
                });
            }
        }

        [Server]
        static void AddFlipSwitchTaskOption(
            List<ControlCenterProcedureTask> options,
            string stationName,
            FlipSwitchGizmoSettings switchSettings,
            GizmoType gizmoType,
            bool switchValue)
        {
            options.Add(new ControlCenterProcedureTask
            {
                station = stationName,
                gizmoType = gizmoType,
                switchValue = switchValue,
                displayText = BuildFlipSwitchTaskDisplayText(stationName, switchSettings, switchValue)
            });
        }

        [Server]
        static void AddButtonTaskOption(
            List<ControlCenterProcedureTask> options,
            string stationName,
            HexButtonGizmoSettings buttonSettings,
            GizmoType gizmoType)
        {
            options.Add(new ControlCenterProcedureTask
            {
                station = stationName,
                gizmoType = gizmoType,
                displayText = BuildButtonTaskDisplayText(stationName, buttonSettings)
            });
        }

        static bool IsButtonGizmoType(GizmoType gizmoType)
        {
            return gizmoType == GizmoType.HexButtonA || gizmoType == GizmoType.HexButtonB;
        }

        /// <summary>
        /// Builds text such as "S1: Set Power to High". A missing title becomes "Slider" and a
        /// missing label becomes the numeric value.
        /// </summary>
        static string BuildSliderTaskDisplayText(
            string stationName,
            SliderGizmoSettings sliderSettings,
            int value)
        {
            var title = GetPreferredText(sliderSettings?.title, "Slider");
            var valueLabel = GetSliderValueLabel(sliderSettings, value);
            return $"{stationName}: Set {title} to {valueLabel}";
        }

        static string BuildFlipSwitchTaskDisplayText(
            string stationName,
            FlipSwitchGizmoSettings switchSettings,
            bool switchValue)
        {
            var switchName = GetPreferredText(switchSettings?.label, "Switch");
            // Text reads "Enable" or "Disable" by the target value, with "Switch" used when no
            // label is set.
            return $"{stationName}: {(switchValue ? "Enable" : "Disable")} {switchName}";
        }

        static string BuildButtonTaskDisplayText(string stationName, HexButtonGizmoSettings buttonSettings)
        {
            return $"{stationName}: {BuildButtonLabel(buttonSettings)}";
        }

        /// <summary>
        /// Given both parts it puts the label before the title, for example label "Vent" and title
        /// "Reactor" give "Vent Reactor". With one part it adds "Press", and with neither it
        /// returns "Press Button".
        /// </summary>
        static string BuildButtonLabel(HexButtonGizmoSettings buttonSettings)
        {
            var title = GetPreferredText(buttonSettings?.title, string.Empty);
            var label = GetPreferredText(buttonSettings?.label, string.Empty);
            if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(label))
            {
                return $"{label} {title}";
            }

            if (!string.IsNullOrEmpty(title))
            {
                return $"Press {title}";
            }

            if (!string.IsNullOrEmpty(label))
            {
                return $"Press {label}";
            }

            return "Press Button";
        }

        /// <summary>
        /// Uses the trimmed label at that index when it exists and is not blank. Otherwise it falls
        /// back to the number, for example "2".
        /// </summary>
        static string GetSliderValueLabel(SliderGizmoSettings sliderSettings, int value)
        {
            if (sliderSettings?.incrementLabels != null &&
                value >= 0 &&
                value < sliderSettings.incrementLabels.Length)
            {
                var configuredValue = sliderSettings.incrementLabels[value];
                if (!string.IsNullOrWhiteSpace(configuredValue))
                {
                    return configuredValue.Trim();
                }
            }

            return value.ToString();
        }

        /// <summary>
        /// Blank or whitespace-only text counts as missing. Kept text is trimmed.
        /// </summary>
        static string GetPreferredText(string text, string fallback)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                return text.Trim();
            }

            return fallback;
        }

        [Server]
        static int ClampSliderValue(SliderGizmoSettings sliderSettings, int value)
        {
            // Upper bound comes from the label count, so a slider with no labels is pinned to 0.
            return Mathf.Clamp(value, 0, GetSliderMaxValue(sliderSettings));
        }

        /// <summary>
        /// The label count sets the slider's range: 5 labels give a max of 4 (values 0..4). Null or
        /// empty label arrays give 0.
        /// </summary>
        static int GetSliderMaxValue(SliderGizmoSettings sliderSettings)
        {
            if (sliderSettings?.incrementLabels == null || sliderSettings.incrementLabels.Length == 0)
            {
                return 0;
            }

            return sliderSettings.incrementLabels.Length - 1;
        }

        /// <summary>
        /// Empty input and failed or blank serialization both fall back to "[]", so clients always
        /// get a JSON array.
        /// </summary>
        static string SerializeTasks(List<ControlCenterProcedureTask> tasks)
        {
            if (tasks == null || tasks.Count <= 0)
            {
                return EmptyTaskListJson;
            }

            if (!JsonHelper.TrySerializeObject(tasks, out var json) || string.IsNullOrWhiteSpace(json))
            {
                return EmptyTaskListJson;
            }

            return json;
        }

        /// <summary>
        /// In-place Fisher–Yates shuffle. Index i swaps with a random index in i..Count-1. For
        /// example, with 3 items, index 0 may swap with 0, 1 or 2, and index 1 with 1 or 2.
        /// </summary>
        [Server]
        static void Shuffle<T>(IList<T> values)
        {
            if (values == null)
            {
                return;
            }

            for (var index = 0; index < values.Count - 1; index++)
            {
                var swapIndex = UnityEngine.Random.Range(index, values.Count);
                (values[index], values[swapIndex]) = (values[swapIndex], values[index]);
            }
        }

        /// <summary>
        /// Changes the status as it reads it: a null settings object is replaced with a default and
        /// then validated. Callers always get a non-null result.
        /// </summary>
        [Server]
        static ControlCenterModuleSettings GetValidatedSettings(ControlCenterStationStatus status)
        {
            status.settings ??= new ControlCenterModuleSettings();
            status.settings.Validate();
            return status.settings;
        }

        /// <summary>
        /// Returns the first module whose id matches case-insensitively. Null stations, null module
        /// lists and null entries simply fail to match.
        /// </summary>
        [Server]
        static bool TryGetControlCenterModule(CrewStationConfig station, out CrewStationModuleConfig module)
        {
            if (station?.modules != null)
            {
                foreach (var configuredModule in station.modules)
                {
                    if (configuredModule != null && string.Equals(configuredModule.id, ControlCenterModuleId, StringComparison.OrdinalIgnoreCase))
                    {
                        module = configuredModule;
                        return true;
                    }
                }
            }

            module = null;
            return false;
        }
    }
}
