/*
 * Drives one Control Center crew-station panel for the ship held by assignedShip. Init applies
 * module settings: it labels the slider, switch and hex-button gizmos, requests their sprites and
 * draws the procedure view. Each sprite request carries a fresh Guid per slot, and a returned
 * sprite is applied only when it comes back with that same Guid. Procedure name, progress, task
 * list JSON and current task index arrive as separate signals filtered by ship id, and each
 * handler stores its value and redraws the whole procedure view. Gizmo input goes the other way as
 * a ControlCenter.SetGizmoState cue, dropped until a ship id and station name both exist, which is
 * why slider and switch values are resent once the id is assigned.
 */
using System;
using VALVATOR.Config.CrewStations;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Scripting;
using VALVATOR.UI.CrewStations;
using VALVATOR.UI.CrewStations.ControlCenter;
using deVoid.Utils;
using EditorAttributes;
using UnityEngine;
using UnityEngine.UI;
using Mirror;
using Template.Scripts.Utilities;
using TMPro;

namespace VALVATOR.UI.CrewStations.ControlCenter
{
    public class ControlCenterUi : MonoBehaviour, IControlCenterModuleSettingsConsumer
    {
        /// <summary>
        /// Tasks payload meaning an empty list; it is matched literally, so no deserialization is
        /// attempted for it.
        /// </summary>
        private const string EmptyTaskListJson = "[]";
        /// <summary>
        /// Procedure title shown while specialProcedure is null, empty or whitespace.
        /// </summary>
        private const string IdleProcedureTitle = "AWAITING PROCEDURE";

        /// <summary>
        /// Names one of the three sprite slots; its name, via ToString, goes into the request
        /// payload as SpriteType.
        /// </summary>
        private enum ControlCenterSpriteRequestType : byte
        {
            ButtonA = 0,
            ButtonB = 1,
            SystemImage = 2,
        }

        [SerializeField] private AssignedShip assignedShip;
        [SerializeField] private StationModuleCanvasUi moduleCanvasUi;
        [SerializeField] private GameObject idleContainer;

        [Header("System")]
        [SerializeField] private Image systemImage;
        [SerializeField] private TextMeshProUGUI systemTitle;
        [SerializeField] private TextMeshProUGUI systemLabel;

        [Header("Special Procedure")]
        [SerializeField] private GameObject specialProcedureContainer;
        [SerializeField] private TextMeshProUGUI procedureTitleText;
        [SerializeField] private Slider procedureProgressSlider;
        /// <summary>
        /// Fixed pool of rows filled one per task by index, so tasks past the pool's count are not
        /// shown and surplus rows are hidden.
        /// </summary>
        [SerializeField] private System.Collections.Generic.List<ControlCenterTaskListItemUi> taskListItemUis;
        [SerializeField, ReadOnly] private string specialProcedure;
        [SerializeField, ReadOnly] private float progress;
        /// <summary>
        /// Index of the active task, with lower indices shown as completed;
        /// OnCurrentTaskIndexChanged never stores a negative value.
        /// </summary>
        [SerializeField, ReadOnly] private int currentTaskIndex;

        [Header("Gizmos")]
        [SerializeField] private SliderGizmo sliderGizmoA;
        [SerializeField] private SliderGizmo sliderGizmoB;
        [SerializeField] private SliderGizmo sliderGizmoC;
        [SerializeField] private FlipSwitchGizmo flipSwitchGizmoA;
        [SerializeField] private FlipSwitchGizmo flipSwitchGizmoB;
        [SerializeField] private HexButtonGizmo hexButtonGizmoA;
        [SerializeField] private HexButtonGizmo hexButtonGizmoB;
        /// <summary>
        /// Last sprites applied to the hex buttons, shown in the inspector; ClearSpriteTarget
        /// resets them to null.
        /// </summary>
        [SerializeField, ReadOnly] private Sprite gizmoButtonAIcon;
        [SerializeField, ReadOnly] private Sprite gizmoButtonBIcon;

        private string _stationName;
        /// <summary>
        /// Starts as defaults so that code reading it before Init sees a non-null object.
        /// </summary>
        private ControlCenterModuleSettings _settings = new();
        /// <summary>
        /// Guid of the latest outstanding request for each sprite slot, or Guid.Empty when none is
        /// outstanding. A newer request overwrites the Guid, so a reply to an older request no
        /// longer matches and is ignored.
        /// </summary>
        private Guid _pendingButtonARequesterId;
        private Guid _pendingButtonBRequesterId;
        private Guid _pendingSystemImageRequesterId;
        /// <summary>
        /// Parsed list from the latest tasks signal, replaced wholesale on each update.
        /// </summary>
        private readonly System.Collections.Generic.List<ControlCenterProcedureTask> _tasks = new();

        /// <summary>
        /// Subscribes to ship id assignment, gizmo input and five Control Center signals; OnDestroy
        /// removes the same handlers, so any listener added here must also be removed there.
        /// </summary>
        private void Awake()
        {
            assignedShip.OnIdSet += OnIdAssigned;

            sliderGizmoA.OnSliderValueChanged.AddListener(OnSliderGizmoAChanged);
            sliderGizmoB.OnSliderValueChanged.AddListener(OnSliderGizmoBChanged);
            sliderGizmoC.OnSliderValueChanged.AddListener(OnSliderGizmoCChanged);
            flipSwitchGizmoA.OnSwitched += OnFlipSwitchGizmoAChanged;
            flipSwitchGizmoB.OnSwitched += OnFlipSwitchGizmoBChanged;
            hexButtonGizmoA.OnClick.AddListener(OnHexButtonGizmoAClicked);
            hexButtonGizmoB.OnClick.AddListener(OnHexButtonGizmoBClicked);

            Signals.Get<ControlCenterSpecialProcedureChangedSignal>().AddListener(OnSpecialProcedureChanged);
            Signals.Get<ControlCenterProgressChangedSignal>().AddListener(OnProgressChanged);
            Signals.Get<ControlCenterTasksChangedSignal>().AddListener(OnTasksChanged);
            Signals.Get<ControlCenterCurrentTaskIndexChangedSignal>().AddListener(OnCurrentTaskIndexChanged);
            Signals.Get<ControlCenterSpriteChangedSignal>().AddListener(OnSpriteChanged);
        }

        private void OnDestroy()
        {
            assignedShip.OnIdSet -= OnIdAssigned;

            sliderGizmoA.OnSliderValueChanged.RemoveListener(OnSliderGizmoAChanged);
            sliderGizmoB.OnSliderValueChanged.RemoveListener(OnSliderGizmoBChanged);
            sliderGizmoC.OnSliderValueChanged.RemoveListener(OnSliderGizmoCChanged);
            flipSwitchGizmoA.OnSwitched -= OnFlipSwitchGizmoAChanged;
            flipSwitchGizmoB.OnSwitched -= OnFlipSwitchGizmoBChanged;
            hexButtonGizmoA.OnClick.RemoveListener(OnHexButtonGizmoAClicked);
            hexButtonGizmoB.OnClick.RemoveListener(OnHexButtonGizmoBClicked);

            Signals.Get<ControlCenterSpecialProcedureChangedSignal>().RemoveListener(OnSpecialProcedureChanged);
            Signals.Get<ControlCenterProgressChangedSignal>().RemoveListener(OnProgressChanged);
            Signals.Get<ControlCenterTasksChangedSignal>().RemoveListener(OnTasksChanged);
            Signals.Get<ControlCenterCurrentTaskIndexChangedSignal>().RemoveListener(OnCurrentTaskIndexChanged);
            Signals.Get<ControlCenterSpriteChangedSignal>().RemoveListener(OnSpriteChanged);
        }

        /// <summary>
        /// Must run before gizmo input or sprite requests can go out, since both bail out while
        /// _stationName is blank. A null settings object is replaced with defaults before Validate
        /// is called.
        /// </summary>
        public void Init(ControlCenterModuleSettings settings, string stationName)
        {
            _settings = settings ?? new ControlCenterModuleSettings();
            _settings.Validate();
            _stationName = stationName;

            // Order matters: labels come from the settings just stored, sprite requests need
            // _stationName already set, and the redraw shows the idle title if no procedure has
            // arrived yet.
            PopulateGizmos();
            TryFetchSprites();
            RefreshProcedureUi();
        }

        private void PopulateGizmos()
        {
            sliderGizmoA.PopulateUi(_settings.sliderA.title, _settings.sliderA.incrementLabels);
            sliderGizmoB.PopulateUi(_settings.sliderB.title, _settings.sliderB.incrementLabels);
            sliderGizmoC.PopulateUi(_settings.sliderC.title, _settings.sliderC.incrementLabels);

            flipSwitchGizmoA.PopulateUi(_settings.flipSwitchA.label);
            flipSwitchGizmoB.PopulateUi(_settings.flipSwitchB.label);

            hexButtonGizmoA.PopulateUi(_settings.buttonA.title, _settings.buttonA.label);
            hexButtonGizmoB.PopulateUi(_settings.buttonB.title, _settings.buttonB.label);

            systemTitle.SetText(_settings.system.title.ToUpperInvariant());
            // The label goes through FlipSwitchGizmo's styling helper instead of the plain
            // upper-casing used for the title.
            systemLabel.SetText(FlipSwitchGizmo.StyleStringForGizmo(_settings.system.label));
        }

        /// <summary>
        /// Sprite requests and gizmo updates made while the id was still negative were skipped, so
        /// both are replayed here once an id arrives.
        /// </summary>
        private void OnIdAssigned(int assignedShipId)
        {
            TryFetchSprites();
            SendCurrentGizmoStateToServer();
        }

        /// <summary>
        /// Replays slider and switch positions through the normal change handlers so the server
        /// receives the panel's current state; hex buttons hold no state and are not replayed.
        /// </summary>
        private void SendCurrentGizmoStateToServer()
        {
            OnSliderGizmoAChanged(sliderGizmoA.CurrentValue);
            OnSliderGizmoBChanged(sliderGizmoB.CurrentValue);
            OnSliderGizmoCChanged(sliderGizmoC.CurrentValue);
            OnFlipSwitchGizmoAChanged(flipSwitchGizmoA.CurrentState);
            OnFlipSwitchGizmoBChanged(flipSwitchGizmoB.CurrentState);
        }

        /// <summary>
        /// Needs a non-negative ship id and a station name; if either is missing nothing is
        /// requested, and the next call from Init or OnIdAssigned tries again.
        /// </summary>
        private void TryFetchSprites()
        {
            if (assignedShip == null || assignedShip.Id < 0)
            {
                return;
            }

            if (_settings == null || string.IsNullOrWhiteSpace(_stationName))
            {
                return;
            }

            FetchSprite(ControlCenterSpriteRequestType.ButtonA, _settings.buttonA?.spritePath);
            FetchSprite(ControlCenterSpriteRequestType.ButtonB, _settings.buttonB?.spritePath);
            FetchSprite(ControlCenterSpriteRequestType.SystemImage, _settings.system.imagePath);
        }

        /// <summary>
        /// A blank path clears the slot instead of requesting. Otherwise a new Guid is stored as
        /// the slot's pending id before dispatch so OnSpriteChanged can match the reply, and the
        /// default branch returns without sending for an unknown slot value.
        /// </summary>
        private void FetchSprite(ControlCenterSpriteRequestType spriteType, string spritePath)
        {
            if (string.IsNullOrWhiteSpace(spritePath))
            {
                ClearSpriteTarget(spriteType);
                return;
            }

            var requesterId = Guid.NewGuid();
            switch (spriteType)
            {
                case ControlCenterSpriteRequestType.ButtonA:
                    _pendingButtonARequesterId = requesterId;
                    break;
                case ControlCenterSpriteRequestType.ButtonB:
                    _pendingButtonBRequesterId = requesterId;
                    break;
                case ControlCenterSpriteRequestType.SystemImage:
                    _pendingSystemImageRequesterId = requesterId;
                    break;
                default:
                    return;
            }

            // Anonymous object serialized to JSON; SpriteType carries the enum name, e.g.
            // "ButtonB", and RequesterId the Guid in string form.
            var requestPayload = new
            {
                station = _stationName,
                SpriteType = spriteType.ToString(),
                RequesterId = requesterId.ToString(),
            };

            if (!JsonHelper.TrySerializeObject(requestPayload, out var requestJson))
            {
                // The pending id is reset to Guid.Empty so the slot does not wait on a request
                // that was never sent.
                switch (spriteType)
                {
                    case ControlCenterSpriteRequestType.ButtonA:
                        _pendingButtonARequesterId = Guid.Empty;
                        break;
                    case ControlCenterSpriteRequestType.ButtonB:
                        _pendingButtonBRequesterId = Guid.Empty;
                        break;
                    case ControlCenterSpriteRequestType.SystemImage:
                        _pendingSystemImageRequesterId = Guid.Empty;
                        break;
                }

                Debug.LogWarning(
                    $"[ControlCenterUi] Failed to serialize {spriteType} sprite request for station '{_stationName}'.");
                return;
            }

            // Any reply is matched in OnSpriteChanged by the Guid placed in the payload.
            Signals.Get<RequestControlCenterSpriteCommandSignal>()
                   .Dispatch(assignedShip.Id, requestJson, null);
        }

        /// <summary>
        /// Ignores sprites for other ships and null sprites. The Guid is checked against the
        /// pending ids in turn, button A, then button B, then the system image; a match clears that
        /// pending id, so a second reply with the same Guid is ignored.
        /// </summary>
        private void OnSpriteChanged(int targetObjectId, Guid requesterId, Sprite value)
        {
            if (assignedShip == null || assignedShip.Id != targetObjectId || value == null)
            {
                return;
            }

            if (_pendingButtonARequesterId != Guid.Empty && requesterId == _pendingButtonARequesterId)
            {
                _pendingButtonARequesterId = Guid.Empty;
                gizmoButtonAIcon = value;
                if (hexButtonGizmoA != null)
                {
                    hexButtonGizmoA.SetIcon(gizmoButtonAIcon);
                }
                return;
            }

            if (_pendingButtonBRequesterId != Guid.Empty && requesterId == _pendingButtonBRequesterId)
            {
                _pendingButtonBRequesterId = Guid.Empty;
                gizmoButtonBIcon = value;
                if (hexButtonGizmoB != null)
                {
                    hexButtonGizmoB.SetIcon(gizmoButtonBIcon);
                }
                return;
            }

            if (_pendingSystemImageRequesterId == Guid.Empty || requesterId != _pendingSystemImageRequesterId)
            {
                return;
            }

            _pendingSystemImageRequesterId = Guid.Empty;
            if (systemImage != null)
            {
                systemImage.sprite = value;
            }
        }

        /// <summary>
        /// Clears the pending id as well as the image, so a reply still in flight for that slot
        /// cannot bring back an old sprite.
        /// </summary>
        private void ClearSpriteTarget(ControlCenterSpriteRequestType spriteType)
        {
            switch (spriteType)
            {
                case ControlCenterSpriteRequestType.ButtonA:
                    _pendingButtonARequesterId = Guid.Empty;
                    gizmoButtonAIcon = null;
                    if (hexButtonGizmoA != null)
                    {
                        hexButtonGizmoA.SetIcon(null);
                    }
                    break;
                case ControlCenterSpriteRequestType.ButtonB:
                    _pendingButtonBRequesterId = Guid.Empty;
                    gizmoButtonBIcon = null;
                    if (hexButtonGizmoB != null)
                    {
                        hexButtonGizmoB.SetIcon(null);
                    }
                    break;
                case ControlCenterSpriteRequestType.SystemImage:
                    _pendingSystemImageRequesterId = Guid.Empty;
                    if (systemImage != null)
                    {
                        systemImage.sprite = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Null counts as empty. An empty name shows the idle container; a non-empty one shows the
        /// procedure view and asks this module's tab button to show its attention indicator, on
        /// every non-empty update, including a repeat of the same name.
        /// </summary>
        private void OnSpecialProcedureChanged(int targetObjectId, string value)
        {
            if (assignedShip.Id != targetObjectId)
            {
                return;
            }

            specialProcedure = value ?? string.Empty;
            var hasProcedure = specialProcedure.Length > 0;

            idleContainer.SetActive(!hasProcedure);
            specialProcedureContainer.SetActive(hasProcedure);

            if (hasProcedure)
            {
                Signals.Get<CrewStationRequestTabButtonAttentionIndicatorSignal>()
                       .Dispatch(moduleCanvasUi.ModuleIndex);
            }

            RefreshProcedureUi();
        }

        private void OnProgressChanged(int targetObjectId, float value)
        {
            if (assignedShip.Id != targetObjectId)
            {
                return;
            }

            // Clamped on receipt, e.g. 1.4 becomes 1 and -0.2 becomes 0.
            progress = Mathf.Clamp01(value);
            RefreshProcedureUi();
        }

        private void OnTasksChanged(int targetObjectId, string value)
        {
            if (assignedShip.Id != targetObjectId)
            {
                return;
            }

            // Cleared first so that an empty, "[]" or unparseable payload leaves an empty list
            // rather than the previous tasks.
            _tasks.Clear();

            if (!string.IsNullOrWhiteSpace(value) && !string.Equals(value, EmptyTaskListJson))
            {
                if (JsonHelper.TryDeserializeObject<System.Collections.Generic.List<ControlCenterProcedureTask>>(
                        value, out var tasks) && tasks != null)
                {
                    _tasks.AddRange(tasks);
                }
                else
                {
                    Debug.LogWarning($"[ControlCenterUi] Failed to deserialize Control Center tasks for ship {targetObjectId}.");
                }
            }

            RefreshProcedureUi();
        }

        private void OnCurrentTaskIndexChanged(int targetObjectId, int value)
        {
            if (assignedShip.Id != targetObjectId)
            {
                return;
            }

            // Negative indices become 0, e.g. -1 makes the first task active.
            currentTaskIndex = Mathf.Max(0, value);
            RefreshProcedureUi();
        }

        /// <summary>
        /// Redraws the title, the progress bar and every task row from stored state; each signal
        /// handler calls it after changing one field, and Init calls it once.
        /// </summary>
        private void RefreshProcedureUi()
        {
            var title = string.IsNullOrWhiteSpace(specialProcedure)
                ? IdleProcedureTitle
                : specialProcedure.ToUpperInvariant();

            procedureTitleText.SetText(title.ToUpperInvariant());
            procedureProgressSlider.value = Mathf.Clamp01(progress);

            // The upper bound is _tasks.Count, not Count - 1, so an index at or past the end marks
            // every task completed. With 3 tasks and index 5: clamped to 3, rows 0 to 2 are
            // completed, and row 3 is marked active but hidden because 3 is not below the task
            // count.
            var clampedTaskIndex = Mathf.Clamp(currentTaskIndex, 0, _tasks.Count);

            for (var i = 0; i < taskListItemUis.Count; i++)
            {
                var taskListItemUi = taskListItemUis[i];
                // Rows beyond the task count are hidden but still updated, with empty text.
                taskListItemUi.gameObject.SetActive(i < _tasks.Count);
                var taskStatus = ControlCenterTaskStatus.Pending;

                if (i < clampedTaskIndex)
                {
                    taskStatus = ControlCenterTaskStatus.Completed;
                }
                else if (i == clampedTaskIndex)
                {
                    taskStatus = ControlCenterTaskStatus.Active;
                }

                var taskDescription = i < _tasks.Count ? _tasks[i].displayText : string.Empty;
                taskListItemUi.UpdateUi(taskDescription, taskStatus);
            }
        }

        /// <summary>
        /// Each input handler forwards to SendGizmoStateUpdate with its gizmo type; sliders pass
        /// their integer value, switches their on/off state.
        /// </summary>
        private void OnSliderGizmoAChanged(int value)
        {
            SendGizmoStateUpdate(GizmoType.SliderA, value);
        }

        private void OnSliderGizmoBChanged(int value)
        {
            SendGizmoStateUpdate(GizmoType.SliderB, value);
        }

        private void OnSliderGizmoCChanged(int value)
        {
            SendGizmoStateUpdate(GizmoType.SliderC, value);
        }

        private void OnFlipSwitchGizmoAChanged(bool value)
        {
            SendGizmoStateUpdate(GizmoType.FlipSwitchA, switchValue: value);
        }

        private void OnFlipSwitchGizmoBChanged(bool value)
        {
            SendGizmoStateUpdate(GizmoType.FlipSwitchB, switchValue: value);
        }

        /// <summary>
        /// A click carries no value, so the defaults, sliderValue 0 and switchValue false, are
        /// sent.
        /// </summary>
        private void OnHexButtonGizmoAClicked()
        {
            SendGizmoStateUpdate(GizmoType.HexButtonA);
        }

        private void OnHexButtonGizmoBClicked()
        {
            SendGizmoStateUpdate(GizmoType.HexButtonB);
        }

        /// <summary>
        /// Parameters a gizmo type does not use keep their defaults, so every cue carries both
        /// sliderValue and switchValue.
        /// </summary>
        private void SendGizmoStateUpdate(
            GizmoType gizmoType,
            int sliderValue = 0,
            bool switchValue = false)
        {
            // Updates are dropped until a ship id and station name exist; OnIdAssigned later
            // resends slider and switch state, but a button click dropped here is not resent.
            if (assignedShip == null || assignedShip.Id < 0 || string.IsNullOrWhiteSpace(_stationName))
            {
                return;
            }

            // gizmoType is sent as the enum name, e.g. "FlipSwitchA", rather than its numeric
            // value.
            var arguments = new
            {
                station = _stationName,
                gizmoType = gizmoType.ToString(),
                sliderValue,
                switchValue,
            };

            // The cue is addressed to the assigned ship's id, the same id that the signal handlers
            // filter on.
            Cue.CreateAndExecute("ControlCenter.SetGizmoState", arguments, assignedShip.Id);
        }
    }
}
