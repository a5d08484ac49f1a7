/*
 * Keeps each crew station's state in Mirror sync collections and copies every change into a local
 * details dictionary on both server and clients. Initialize fills the collections from config on
 * the server. Collection callbacks then write the values into crewStationDetails and send them on
 * as signals tagged with the owning object's id. Client requests arrive through global signals
 * wired to commands, so each instance ignores calls whose target id is not its own. Image requests
 * carry a transfer id: the server registers the sprite type on the requesting client, loads the
 * sprite and streams it to that client, which routes the finished sprite by the registered type.
 */
using System;
using System.Collections.Generic;
using AYellowpaper.SerializedCollections;
using Cysharp.Threading.Tasks;
using deVoid.Utils;
using VALVATOR.Config.CrewStations;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Networking;
using VALVATOR.Scripting;
using Mirror;
using Newtonsoft.Json;
using Template.Scripts.Utilities;
using UnityEngine;
using ZLinq;

namespace VALVATOR.Ship.CrewStations {
    public class CrewStationState : NetworkBehaviour {
        /// <summary>
        /// Local view of every station, keyed by name and built from the sync collections by the
        /// change callbacks on server and clients. IsModuleLoggedIn, GetStationDetailsByName, the
        /// disconnect handler and the all-overlays command read this dictionary rather than the
        /// collections.
        /// </summary>
        [Space(10)]
        [SerializeField]
        private SerializedDictionary<string, CrewStationDetails> crewStationDetails = new();

        /* Image transfer tracking - target-specific. */
        private readonly Dictionary<Guid, CrewStationSpriteType> _pendingTransferTypes = new();

        /// <summary>
        /// Tells OnSpriteTransferCompleted where a finished sprite goes. The client keeps one of
        /// these per transfer id in _pendingTransferTypes. TargetRegisterTransferType adds entries,
        /// and TargetUnregisterTransferType or the completion handler removes them.
        /// </summary>
        private enum CrewStationSpriteType : byte {
            Header,
            Login,
            StationSelection,
            ModuleIcon
        }

        /// <summary>
        /// Path and control fields sent as one JSON string per station through
        /// stationStaticDetailsJsonDictionary. OnStationStaticDetailsJsonChanged unpacks them back
        /// into CrewStationDetails.
        /// </summary>
        [Serializable]
        private class CrewStationStaticDetails {
            public string headerImagePath;
            public string loginImagePath;
            public string stationSelectionImagePath;
            public bool noStationControls;
        }

        /// <summary>
        /// JSON payload of the connected and logged-in commands. An empty station name is logged as
        /// an error and changes nothing.
        /// </summary>
        [Serializable]
        public class SetStationBoolValueCue {
            public string station;
            public bool value;
        }

        /// <summary>
        /// JSON payload of the set and modify health commands. The value is passed to the health
        /// controller unchanged.
        /// </summary>
        [Serializable]
        public class SetOrModifyStationHealthCue {
            public string station;
            public float value;
        }

        /// <summary>
        /// JSON payload of CmdSetStationOverlay. Both the station name and the overlay string come
        /// from the cue.
        /// </summary>
        [Serializable]
        public class SetStationOverlayCue {
            public string station;
            public string overlay;
        }

        /// <summary>
        /// Its Id is compared with the target id of every command and refresh, and it is attached
        /// to every outgoing signal. This lets several instances share the same global signals
        /// without reacting to each other's calls.
        /// </summary>
        [SerializeField]
        private IdentifiableObject spawnedObject;

        /// <summary>
        /// Receives every health command. This class only reads health back through
        /// healthDictionary in OnHealthChanged.
        /// </summary>
        [SerializeField]
        private CrewStationHealthController stationHealthController;

        /* Networked state tracking via typed sync collections. */
        [SerializeField]
        private SyncListString stationNameList;

        /// <summary>
        /// Per-station connected flag. On the server it changes only through SetStationConnected,
        /// which logs the station out before marking it disconnected.
        /// </summary>
        [SerializeField]
        private SyncDictionaryBool connectedDictionary;

        [SerializeField]
        private SyncDictionaryBool loggedInDictionary;

        [SerializeField]
        private SyncDictionaryFloat healthDictionary;

        [SerializeField]
        private SyncDictionaryString overlayDictionary;

        [SerializeField]
        private SyncDictionaryString moduleJsonDataDictionary;

        /// <summary>
        /// One JSON string of CrewStationStaticDetails per station. Initialize stores "{}" when
        /// serialization fails, so every named station still has an entry.
        /// </summary>
        [SerializeField]
        private SyncDictionaryString stationStaticDetailsJsonDictionary;

        /// <summary>
        /// Synced to clients, where the hook turns each change into a signal for this object's id.
        /// </summary>
        [Header("Settings")]
        [SyncVar(hook = nameof(AllowMenuButtonChangedHook))]
        [SerializeField]
        private bool allowMenuButton;

        [Header("Logo")]
        [SerializeField]
        private ChunkedSpriteTransferer spriteTransferer;

        /// <summary>
        /// Holds the last non-null sprite completed on this instance, whatever its type, even when
        /// no type was registered for it.
        /// </summary>
        [SerializeField]
        [ReadOnly]
        private Sprite receivedSprite;

        /// <summary>
        /// Client-side map from the transfer id chosen in OnStartClient to the station whose
        /// selection image it fetches. OnStationSelectionImageReceived reads each entry and removes
        /// it.
        /// </summary>
        private readonly Dictionary<Guid, string> _stationSelectionImageTransferIds = new();



        /// <summary>
        /// All subscriptions are made here and removed in OnDestroy. Commands are added as signal
        /// listeners directly: when a Mirror command is called on a client, the call is sent to the
        /// server and the method body runs there.
        /// </summary>
        private void Awake() {
            // Wire up transfer receivers
            spriteTransferer.OnTransferCompleted += OnSpriteTransferCompleted;

            // Wire up collection change listeners
            stationNameList.StringList.OnAdd += OnStationNameAdded;
            stationNameList.StringList.OnSet += OnStationNameChanged;
            stationNameList.StringList.OnClear += OnStationNamesCleared;
            connectedDictionary.OnItemAddedAction += OnConnectedChanged;
            connectedDictionary.OnItemChangedAction += OnConnectedChanged;
            loggedInDictionary.OnItemAddedAction += OnLoggedInChanged;
            loggedInDictionary.OnItemChangedAction += OnLoggedInChanged;
            healthDictionary.OnItemAddedAction += OnHealthChanged;
            healthDictionary.OnItemChangedAction += OnHealthChanged;
            overlayDictionary.OnItemAddedAction += OnOverlayChanged;
            overlayDictionary.OnItemChangedAction += OnOverlayChanged;
            moduleJsonDataDictionary.OnItemAddedAction += OnModuleDataChanged;
            moduleJsonDataDictionary.OnItemChangedAction += OnModuleDataChanged;
            stationStaticDetailsJsonDictionary.OnItemAddedAction += OnStationStaticDetailsJsonChanged;
            stationStaticDetailsJsonDictionary.OnItemChangedAction += OnStationStaticDetailsJsonChanged;

            // Subscribe to image requests from clients
            Signals.Get<RequestHeaderImageCommandSignal>().AddListener(CmdRequestHeaderImage);
            Signals.Get<RequestLoginImageCommandSignal>().AddListener(CmdRequestLoginImage);
            Signals.Get<RequestModuleIconCommandSignal>().AddListener(OnRequestModuleIconCommandSignal);

            // Wire up command signals
            Signals.Get<SetCrewStationConnectedCommandSignal>().AddListener(CmdSetStationConnected);
            Signals.Get<SetCrewStationLoggedInCommandSignal>().AddListener(CmdSetStationLoggedIn);
            Signals.Get<SetCrewStationHealthCommandSignal>().AddListener(CmdSetStationHealth);
            Signals.Get<ModifyCrewStationHealthCommandSignal>().AddListener(CmdModifyStationHealth);
            Signals.Get<ModifyRandomCrewStationHealthCommandSignal>().AddListener(CmdModifyRandomStationHealth);
            Signals.Get<ModifyAllCrewStationHealthCommandSignal>().AddListener(CmdModifyAllStationHealth);
            Signals.Get<SetCrewStationOverlayCommandSignal>().AddListener(CmdSetStationOverlay);
            Signals.Get<SetAllCrewStationOverlaysCommandSignal>().AddListener(CmdSetAllStationOverlays);
            Signals.Get<ServerOnClientDisconnected>().AddListener(OnClientDisconnected);
            Signals.Get<RefreshHookSignal>().AddListener(RefreshHooks);
        }

        /// <summary>
        /// Undoes every subscription made in Awake, so a destroyed instance stops receiving the
        /// global signals. It also drops the client's pending transfer types.
        /// </summary>
        private void OnDestroy() {
            spriteTransferer.OnTransferCompleted -= OnSpriteTransferCompleted;
            _pendingTransferTypes.Clear();

            // Unsubscribe from collection change listeners
            stationNameList.StringList.OnAdd -= OnStationNameAdded;
            stationNameList.StringList.OnSet -= OnStationNameChanged;
            stationNameList.StringList.OnClear -= OnStationNamesCleared;
            connectedDictionary.OnItemAddedAction -= OnConnectedChanged;
            connectedDictionary.OnItemChangedAction -= OnConnectedChanged;
            loggedInDictionary.OnItemAddedAction -= OnLoggedInChanged;
            loggedInDictionary.OnItemChangedAction -= OnLoggedInChanged;
            healthDictionary.OnItemAddedAction -= OnHealthChanged;
            healthDictionary.OnItemChangedAction -= OnHealthChanged;
            overlayDictionary.OnItemAddedAction -= OnOverlayChanged;
            overlayDictionary.OnItemChangedAction -= OnOverlayChanged;
            moduleJsonDataDictionary.OnItemAddedAction -= OnModuleDataChanged;
            moduleJsonDataDictionary.OnItemChangedAction -= OnModuleDataChanged;
            stationStaticDetailsJsonDictionary.OnItemAddedAction -= OnStationStaticDetailsJsonChanged;
            stationStaticDetailsJsonDictionary.OnItemChangedAction -= OnStationStaticDetailsJsonChanged;

            Signals.Get<RequestHeaderImageCommandSignal>().RemoveListener(CmdRequestHeaderImage);
            Signals.Get<RequestLoginImageCommandSignal>().RemoveListener(CmdRequestLoginImage);
            Signals.Get<RequestModuleIconCommandSignal>().RemoveListener(OnRequestModuleIconCommandSignal);
            Signals.Get<SetCrewStationConnectedCommandSignal>().RemoveListener(CmdSetStationConnected);
            Signals.Get<SetCrewStationLoggedInCommandSignal>().RemoveListener(CmdSetStationLoggedIn);
            Signals.Get<SetCrewStationHealthCommandSignal>().RemoveListener(CmdSetStationHealth);
            Signals.Get<ModifyCrewStationHealthCommandSignal>().RemoveListener(CmdModifyStationHealth);
            Signals.Get<ModifyRandomCrewStationHealthCommandSignal>().RemoveListener(CmdModifyRandomStationHealth);
            Signals.Get<ModifyAllCrewStationHealthCommandSignal>().RemoveListener(CmdModifyAllStationHealth);
            Signals.Get<SetCrewStationOverlayCommandSignal>().RemoveListener(CmdSetStationOverlay);
            Signals.Get<SetAllCrewStationOverlaysCommandSignal>().RemoveListener(CmdSetAllStationOverlays);
            Signals.Get<ServerOnClientDisconnected>().RemoveListener(OnClientDisconnected);
            Signals.Get<RefreshHookSignal>().RemoveListener(RefreshHooks);
        }

        /// <summary>
        /// Runs only for this object's id. It asks each sync collection to refresh all its items
        /// and then calls the menu-button hook with the current value, so listeners get the present
        /// state again.
        /// </summary>
        private void RefreshHooks(int targetObjectId) {
            if (spawnedObject.Id != targetObjectId) {
                return;
            }

            stationNameList.RefreshAllItems();
            connectedDictionary.RefreshAllItems();
            loggedInDictionary.RefreshAllItems();
            healthDictionary.RefreshAllItems();
            overlayDictionary.RefreshAllItems();
            moduleJsonDataDictionary.RefreshAllItems();
            stationStaticDetailsJsonDictionary.RefreshAllItems();

            // Old and new values are the same here, and the hook only uses the new one, so this
            // just sends the current setting again.
            AllowMenuButtonChangedHook(allowMenuButton, allowMenuButton);
        }


        /// <summary>
        /// Server-only reset and fill from config. Every collection and the local details are
        /// cleared first, so a second call replaces the station set instead of adding duplicate
        /// keys. Names that are null or empty are skipped, and each kept name gets one entry in
        /// every collection.
        /// </summary>
        [Server]
        public void Initialize(List<CrewStationConfig> stations) {
            stationNameList.Clear();
            connectedDictionary.Clear();
            loggedInDictionary.Clear();
            healthDictionary.Clear();
            overlayDictionary.Clear();
            moduleJsonDataDictionary.Clear();
            stationStaticDetailsJsonDictionary.Clear();
            crewStationDetails.Clear();

            // A missing preference defaults to 1, which allows the button. Only a stored 1 gives
            // true; any other stored number, such as 0 or 2, gives false.
            allowMenuButton = PlayerPrefs.GetInt("Allow Menu Button on Crew Stations", 1) == 1;

            foreach (var stationConfig in stations) {
                if (string.IsNullOrEmpty(stationConfig.name)) {
                    Debug.LogWarning("[CrewStationManager] Skipping crew station with empty name.");
                    continue;
                }

                // The name is added before its values so that the details entry made by the name
                // callback can exist when the value callbacks for that name look it up.
                stationNameList.Add(stationConfig.name);
                // Connected and logged-in both start equal to noStationControls. A station without
                // controls starts connected and logged in; any other starts disconnected and
                // logged out.
                connectedDictionary.Add(stationConfig.name, stationConfig.noStationControls);
                loggedInDictionary.Add(stationConfig.name, stationConfig.noStationControls);
                healthDictionary.Add(stationConfig.name, stationConfig.defaultHealth);
                overlayDictionary.Add(stationConfig.name, stationConfig.defaultOverlay);

                if (JsonHelper.TrySerializeObject(
                        new CrewStationStaticDetails {
                            headerImagePath = stationConfig.headerImagePath,
                            loginImagePath = stationConfig.loginImagePath,
                            stationSelectionImagePath = stationConfig.stationSelectionImagePath,
                            noStationControls = stationConfig.noStationControls
                        }, out var stationStaticDetailsJson)) {
                    stationStaticDetailsJsonDictionary.Add(stationConfig.name, stationStaticDetailsJson);
                } else {
                    Debug.LogWarning(
                        $"[CrewStationManager] Failed to serialize static details for station: {stationConfig.name}");
                    stationStaticDetailsJsonDictionary.Add(stationConfig.name, "{}");
                }

                // Modules are written here and read back in OnModuleDataChanged with the same
                // custom converter. If serialization fails, an empty JSON array is stored so the
                // station still has a module entry.
                var converter = new CrewStationModuleConfigJsonConverter();
                if (JsonHelper.TrySerializeObject(stationConfig.modules, out string json, converter)) {
                    moduleJsonDataDictionary.Add(stationConfig.name, json);
                } else {
                    Debug.LogWarning($"[CrewStationManager] Failed to serialize modules for station: {stationConfig.name}");
                    moduleJsonDataDictionary.Add(stationConfig.name, "[]");
                }
            }

            // Runs only after every configured station has been added to the collections.
            stationHealthController.Initialize();
        }

        /// <summary>
        /// At start, each client asks the server for the selection image of every station in the
        /// synced name list. The client creates each transfer id itself and records it against the
        /// station name before sending. That way the finished transfer can be matched back to its
        /// station.
        /// </summary>
        public override void OnStartClient() {
            base.OnStartClient();

            foreach (var stationName in GetAllStationNames()) {
                var transferId = Guid.NewGuid();
                _stationSelectionImageTransferIds[transferId] = stationName;
                CmdRequestStationSelectionImage(spawnedObject.Id, stationName, transferId);
            }
        }

        /// <summary>
        /// Returns null for an unknown name, because TryGetValue leaves the out value at its
        /// default. The result is the stored instance, so changing it changes the local state.
        /// </summary>
        public CrewStationDetails GetStationDetailsByName(string stationName) {
            crewStationDetails.TryGetValue(stationName, out var details);
            return details;
        }

        /// <summary>
        /// Returns a new list copied from the synced names, so callers can change it without
        /// touching the synced list.
        /// </summary>
        public List<string> GetAllStationNames() => stationNameList.StringList.AsValueEnumerable().ToList();

        /// <summary>
        /// True only if some station is both connected and logged in and lists a module whose id
        /// matches, ignoring case. For example, a module "Navigation" matches a request for
        /// "navigation". A connected station that is logged out does not count.
        /// </summary>
        [Server]
        public bool IsModuleLoggedIn(string moduleId) {
            foreach (CrewStationDetails stationDetails in crewStationDetails.Values) {
                if (stationDetails.connected && stationDetails.loggedIn) {
                    foreach (var module in stationDetails.modules) {
                        if (module.id.Equals(moduleId, StringComparison.OrdinalIgnoreCase)) {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /* Server event handlers */
        [Server]
        private void OnClientDisconnected(int connectionId) {
            // Every station whose recorded connection id equals the departing connection is set
            // disconnected. SetStationConnected also tries to log it out.
            foreach (var (station, details) in crewStationDetails) {
                if (details.connectionId == connectionId) {
                    SetStationConnected(station, false);
                }
            }
        }

        /// <summary>
        /// Creates a details entry only for a name not seen before. An existing entry keeps the
        /// values already copied into it.
        /// </summary>
        private void OnStationNameAdded(int index) {
            var stationName = stationNameList.StringList[index];
            if (!crewStationDetails.ContainsKey(stationName)) {
                crewStationDetails[stationName] = new CrewStationDetails { name = stationName };
            }
        }

        /// <summary>
        /// When a list slot is replaced, an entry is added for the new name. The entry for the old
        /// name stays in the dictionary.
        /// </summary>
        private void OnStationNameChanged(int index, string oldValue) {
            var stationName = stationNameList.StringList[index];
            if (!crewStationDetails.ContainsKey(stationName)) {
                crewStationDetails[stationName] = new CrewStationDetails { name = stationName };
            }
        }

        /// <summary>
        /// Clearing the name list drops all local details, matching the full reset in Initialize.
        /// </summary>
        private void OnStationNamesCleared() => crewStationDetails.Clear();

        /// <summary>
        /// Copies the four static fields into the station's existing details entry and signals the
        /// no-controls flag. If no entry exists yet for the name, the JSON is ignored without a
        /// warning.
        /// </summary>
        private void OnStationStaticDetailsJsonChanged(string stationName, string json) {
            if (JsonHelper.TryDeserializeObject<CrewStationStaticDetails>(json, out var staticDetails)) {
                if (!crewStationDetails.TryGetValue(stationName, out var details)) {
                    return;
                }

                details.headerImagePath = staticDetails.headerImagePath;
                details.loginImagePath = staticDetails.loginImagePath;
                details.stationSelectionImagePath = staticDetails.stationSelectionImagePath;
                details.noStationControls = staticDetails.noStationControls;

                Signals.Get<CrewStationNoControlsChangedSignal>()
                    .Dispatch(spawnedObject.Id, stationName, details.noStationControls);
            } else {
                Debug.LogWarning($"[CrewStationManager] Failed to deserialize static details for station: {stationName}");
            }
        }

        /// <summary>
        /// Called from the completion handler for StationSelection transfers. The transfer id is
        /// looked up in the map filled by OnStartClient. A null stored name becomes an empty string
        /// and is reported below.
        /// </summary>
        private void OnStationSelectionImageReceived(Guid transferId, Sprite value) {
            var stationName = _stationSelectionImageTransferIds[transferId] ?? string.Empty;
            // The entry is removed before use, so each transfer id is consumed once.
            _stationSelectionImageTransferIds.Remove(transferId);

            if (string.IsNullOrEmpty(stationName)) {
                Debug.LogWarning($"[CrewStationState] Received completed image transfer {transferId} with no station name.");
                return;
            }

            crewStationDetails[stationName].stationSelectionSprite = value;
        }

        /// <summary>
        /// Runs on both server and clients. Both replace the station's module list, and only the
        /// server also validates it. If no details entry exists, the modules are not stored, but
        /// the server still validates them.
        /// </summary>
        private void OnModuleDataChanged(string stationName, string moduleJson) {
            var converter = new CrewStationModuleConfigJsonConverter();
            if (JsonHelper.TryDeserializeObject(moduleJson, out List<CrewStationModuleConfig> modules, converter)) {
                if (crewStationDetails.TryGetValue(stationName, out var details)) {
                    details.modules = modules;
                }

                if (isServer) {
                    ValidateModules(stationName, modules);
                }
            } else {
                Debug.LogWarning($"[CrewStationManager] Failed to deserialize module data for station: {stationName}");
            }
        }

        /// <summary>
        /// Only logs; it never changes the modules. A missing or empty list warns once, a module
        /// without an id is an error and is skipped, and a missing label warns. Settings are
        /// checked only for modules that report having them.
        /// </summary>
        [Server]
        private void ValidateModules(string stationName, List<CrewStationModuleConfig> modules) {
            if (modules == null || modules.Count == 0) {
                Debug.LogWarning($"[CrewStationManager] Station '{stationName}' has no modules defined.");
                return;
            }

            foreach (var module in modules) {
                if (string.IsNullOrEmpty(module.id)) {
                    Debug.LogError($"[CrewStationManager] Module in station '{stationName}' has empty or null id!");
                    continue;
                }

                if (string.IsNullOrEmpty(module.label)) {
                    Debug.LogWarning(
                        $"[CrewStationManager] Module '{module.id}' in station '{stationName}' has no label.");
                }

                // Validate settings based on module ID
                if (!module.HasSettings()) {
                    continue;
                }

                ValidateModuleSettings(stationName, module);
            }
        }

        /// <summary>
        /// The lower-cased id picks which settings type to parse. Only navigation and weapons are
        /// checked, and a null from GetSettings is logged as a parse failure. Other ids pass
        /// without checks.
        /// </summary>
        [Server]
        private static void ValidateModuleSettings(string stationName, CrewStationModuleConfig module) {
            switch (module.id.ToLower()) {
                case "navigation":
                    if (module.GetSettings<NavigationModuleSettings>() == null) {
                        Debug.LogError($"[CrewStationManager] Failed to deserialize Navigation settings for station '{stationName}'");
                    }

                    break;
                case "weapons":
                    if (module.GetSettings<WeaponsModuleSettings>() == null) {
                        Debug.LogError($"[CrewStationManager] Failed to deserialize weapons settings for station '{stationName}'");
                    }

                    break;
            }
        }

        /// <summary>
        /// SyncVar hook, also called by RefreshHooks. Only the new value is forwarded, tagged with
        /// this object's id.
        /// </summary>
        private void AllowMenuButtonChangedHook(bool oldValue, bool newValue) {
            Signals.Get<AllowMenuButtonOnCrewStationsChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }


        /* Headers and Logins Image Transfer request and receive logic */
        [Command(requiresAuthority = false)]
        private void CmdRequestHeaderImage(
            int targetObjectId,
            string stationName,
            NetworkConnectionToClient sender = null
        ) {
            // Any client may call this command because authority is not required, and Mirror fills
            // sender with the calling connection on the server. The target id check comes first,
            // so the other instances that also received the signal do nothing.
            if (spawnedObject.Id != targetObjectId) {
                return;
            }

            if (sender == null) {
                return;
            }

            var station = GetStationDetailsByName(stationName);

            if (station == null) {
                return;
            }

            var spritePath = station.headerImagePath;

            // An empty path only triggers a warning. The request still goes to the loader, and a
            // null sprite coming back removes the client's pending entry.
            if (string.IsNullOrEmpty(spritePath)) {
                Debug.LogWarning(
                    $"[CrewStationState] Received request for header image from connection {sender.connectionId} for station '{stationName}' but no header image path is set.");
            }

            // For header and login images the server chooses the transfer id. The client is told
            // the id's type first, then the sprite request is sent with a callback that delivers
            // the result only to this sender.
            var transferId = Guid.NewGuid();
            TargetRegisterTransferType(sender, transferId, CrewStationSpriteType.Header);

            Signals.Get<RequestCrewStationSpriteSignal>()
                .Dispatch(spritePath, sprite => OnHeaderImageReceivedForTarget(sender, transferId, sprite));
        }

        /// <summary>
        /// Callback from the sprite loader. A null sprite removes the client's pending type, so no
        /// entry is left waiting for a transfer that will not come. Otherwise the sprite is
        /// streamed to this one connection, and the returned task is not awaited.
        /// </summary>
        [Server]
        private void OnHeaderImageReceivedForTarget(
            NetworkConnectionToClient target,
            Guid transferId,
            Sprite sprite
        ) {
            if (target == null) {
                return;
            }

            if (sprite == null) {
                TargetUnregisterTransferType(target, transferId);
                return;
            }

            spriteTransferer.SendSpriteToTarget(target, sprite, transferId).Forget();
        }

        /// <summary>
        /// Runs only on the target client, so each client's pending map holds just its own
        /// requests, keyed by the id chosen by the server or by the client.
        /// </summary>
        [TargetRpc]
        private void TargetRegisterTransferType(
            NetworkConnectionToClient target,
            Guid transferId,
            CrewStationSpriteType spriteType) {
            _pendingTransferTypes[transferId] = spriteType;
        }

        /// <summary>
        /// Client-side removal of a registration, sent when the server got no sprite for the
        /// request.
        /// </summary>
        [TargetRpc]
        private void TargetUnregisterTransferType(NetworkConnectionToClient target, Guid transferId) {
            _pendingTransferTypes.Remove(transferId);
        }

        /// <summary>
        /// Completion callback on the receiving client. A null sprite is logged and dropped.
        /// Otherwise the pending entry is consumed and its type decides the route. Header and login
        /// sprites go out as signals, and station selection sprites are stored on the station
        /// details. Module icons are signaled with their transfer id so the requester can match the
        /// icon to its own request.
        /// </summary>
        private void OnSpriteTransferCompleted(Guid transferId, Guid requesterId, Sprite sprite) {
            if (sprite == null) {
                Debug.LogWarning($"[CrewStationState] Received null image transfer {transferId}.");
                return;
            }

            receivedSprite = sprite;

            // A transfer with no registered type is logged and not routed, although receivedSprite
            // has already been set to it.
            if (!_pendingTransferTypes.TryGetValue(transferId, out var imageType)) {
                Debug.LogWarning($"[CrewStationState] Received completed image transfer {transferId} with no registered type.");
                return;
            }

            _pendingTransferTypes.Remove(transferId);

            switch (imageType) {
                case CrewStationSpriteType.Header: {
                    Signals.Get<HeaderImageChangedSignal>().Dispatch(spawnedObject.Id, sprite);
                    break;
                }
                case CrewStationSpriteType.Login: {
                    Signals.Get<LoginImageChangedSignal>().Dispatch(spawnedObject.Id, sprite);
                    break;
                }
                case CrewStationSpriteType.StationSelection: {
                    OnStationSelectionImageReceived(transferId, sprite);
                    break;
                }
                case CrewStationSpriteType.ModuleIcon: {
                    Signals.Get<ModuleIconChangedSignal>().Dispatch(spawnedObject.Id, transferId, sprite);
                    break;
                }
                default: {
                    Debug.LogWarning($"[CrewStationState] Received completed image transfer {transferId} with unknown type {imageType}.");
                    return;
                }
            }
        }

        /* Login Image Transfer request and receive logic */
        [Command(requiresAuthority = false)]
        private void CmdRequestLoginImage(
            int targetObjectId,
            string stationName,
            NetworkConnectionToClient sender = null
        ) {
            // Same flow as the header request; only the path field read and the registered Login
            // type differ.
            if (spawnedObject.Id != targetObjectId) {
                return;
            }

            if (sender == null) {
                return;
            }

            var station = GetStationDetailsByName(stationName);
            if (station == null) {
                return;
            }

            var spritePath = station.loginImagePath;

            if (string.IsNullOrEmpty(spritePath)) {
                Debug.LogWarning(
                    $"[CrewStationState] Received request for login image from connection {sender.connectionId} for station '{stationName}' but no login image path is set.");
            }

            var transferId = Guid.NewGuid();
            TargetRegisterTransferType(sender, transferId, CrewStationSpriteType.Login);

            Signals.Get<RequestCrewStationSpriteSignal>()
                .Dispatch(spritePath, sprite => OnLoginImageReceivedForTarget(sender, transferId, sprite));
        }

        [Server]
        private void OnLoginImageReceivedForTarget(
            NetworkConnectionToClient target,
            Guid transferId,
            Sprite sprite
        ) {
            if (target == null) {
                return;
            }

            if (sprite == null) {
                TargetUnregisterTransferType(target, transferId);
                return;
            }

            spriteTransferer.SendSpriteToTarget(target, sprite, transferId).Forget();
        }

        /*  Station Selection Image Transfer request and receive logic */
        [Command(requiresAuthority = false)]
        private void CmdRequestStationSelectionImage(
            int targetObjectId,
            string stationName,
            Guid transferId,
            NetworkConnectionToClient sender = null
        ) {
            // Unlike header and login, the transfer id here comes from the client, which has
            // already mapped it to the station name in OnStartClient. The server reuses that id
            // for registration and for sending.
            if (spawnedObject.Id != targetObjectId) {
                return;
            }

            if (sender == null) {
                return;
            }

            var station = GetStationDetailsByName(stationName);
            if (station == null) {
                return;
            }

            var spritePath = station.stationSelectionImagePath;

            if (string.IsNullOrEmpty(spritePath)) {
                Debug.LogWarning(
                    $"[CrewStationState] Received request for station selection image from connection {sender.connectionId} for station '{stationName}' but no station selection image path is set.");
            }

            // Registering with the client's own id lets the completion handler route the sprite to
            // OnStationSelectionImageReceived, which then finds the station name by the same id.
            TargetRegisterTransferType(sender, transferId, CrewStationSpriteType.StationSelection);

            Signals.Get<RequestCrewStationSpriteSignal>()
                .Dispatch(spritePath,
                    sprite => OnStationSelectionImageReceivedForTarget(sender, transferId, sprite));
        }

        [Server]
        private void OnStationSelectionImageReceivedForTarget(
            NetworkConnectionToClient target,
            Guid transferId,
            Sprite sprite
        ) {
            if (target == null) {
                return;
            }

            if (sprite == null) {
                TargetUnregisterTransferType(target, transferId);
                return;
            }

            spriteTransferer.SendSpriteToTarget(target, sprite, transferId).Forget();
        }

        /* Module Icon Image Transfer request and receive logic */
        private void OnRequestModuleIconCommandSignal(int targetObjectId, (string relativePath, Guid transferId) data, NetworkConnectionToClient sender) =>
            CmdRequestModuleIcon(targetObjectId, data.relativePath, data.transferId, sender);

        /// <summary>
        /// Reached through the module icon signal adapter, which unpacks the path and the
        /// client-chosen transfer id. There is no station lookup: the relative path goes to the
        /// loader as given, and the finished icon is signaled with the same id.
        /// </summary>
        [Command(requiresAuthority = false)]
        private void CmdRequestModuleIcon(
            int targetObjectId,
            string relativePath,
            Guid transferId,
            NetworkConnectionToClient sender = null
        ) {
            if (spawnedObject.Id != targetObjectId) {
                return;
            }

            if (sender == null) {
                return;
            }

            if (string.IsNullOrEmpty(relativePath)) {
                Debug.LogWarning(
                    $"[CrewStationState] Received request for module icon from connection {sender.connectionId} but no icon path is set.");
            }

            TargetRegisterTransferType(sender, transferId, CrewStationSpriteType.ModuleIcon);

            Signals.Get<RequestCrewStationSpriteSignal>()
                .Dispatch(relativePath, sprite => OnModuleIconReceivedForTarget(sender, transferId, sprite));
        }

        /// <summary>
        /// Handles the loaded icon the same way as the other loader callbacks: a null sprite
        /// unregisters the id on the client, anything else is streamed to that connection.
        /// </summary>
        [Server]
        private void OnModuleIconReceivedForTarget(
            NetworkConnectionToClient target,
            Guid transferId,
            Sprite sprite
        ) {
            if (target == null) {
                return;
            }

            if (sprite == null) {
                TargetUnregisterTransferType(target, transferId);
                return;
            }

            spriteTransferer.SendSpriteToTarget(target, sprite, transferId).Forget();
        }

        /* Station Connected Logic */
        [Server]
        private void SetStationConnected(string stationName, bool value) {
            /* Make sure client is logged out if they have disconnected from the station. */
            if (!value) {
                // The logout runs before connected turns false, because SetStationLoggedIn refuses
                // changes once a station is marked disconnected. A station without controls
                // ignores the logout and keeps its logged-in value.
                SetStationLoggedIn(stationName, false);
            }

            connectedDictionary.Set(stationName, value);
        }

        /// <summary>
        /// Connected state is set before the connection id. On a connect, the station is already
        /// marked connected, so the id is stored. On a disconnect, SetStationConnectionId ignores
        /// the call and the old id stays. A null sender would record -1.
        /// </summary>
        [Command(requiresAuthority = false)]
        private void CmdSetStationConnected(
            int targetObjectId,
            string data,
            NetworkConnectionToClient sender = null
        ) {
            if (spawnedObject.Id != targetObjectId) {
                return;
            }

            if (JsonHelper.TryDeserializeObject<SetStationBoolValueCue>(data, out var cue)) {
                if (!string.IsNullOrEmpty(cue.station)) {
                    SetStationConnected(cue.station, cue.value);
                    SetStationConnectionId(cue.station, sender != null ? sender.connectionId : -1);
                } else {
                    Debug.LogError("[CrewStationState] Set Station Connected cue missing station name: " + data);
                }
            } else {
                Debug.LogError("[CrewStationState] Failed to parse Set Station Connected cue: " + data);
            }
        }

        /// <summary>
        /// Copies each added or changed connected value into the details entry and then signals it.
        /// The indexer needs the name's details entry to exist already.
        /// </summary>
        private void OnConnectedChanged(string stationName, bool value) {
            crewStationDetails[stationName].connected = value;
            Signals.Get<CrewStationConnectedChangedSignal>().Dispatch(spawnedObject.Id, stationName, value);
        }

        /// <summary>
        /// Only a station known to be disconnected blocks the id. A name missing from
        /// connectedDictionary passes this check, and the details indexer then needs an entry for
        /// it.
        /// </summary>
        [Server]
        private void SetStationConnectionId(string stationName, int value) {
            if (connectedDictionary.TryGet(stationName, out bool isConnected) && !isConnected) {
                Debug.LogWarning(
                    $"[CrewStationState] Attempted to set station '{stationName}' connection ID to {value} while station is not connected. Ignoring.");
                return;
            }

            crewStationDetails[stationName].connectionId = value;
        }

        /* Station Login Logic */
        [Server]
        private void SetStationLoggedIn(string stationName, bool value) {
            // Two guards run in order. Through this method, a station without controls never
            // changes its logged-in value, and a known disconnected station cannot log in or out.
            // For example, with connected false, a login cue with value true is logged and
            // dropped.
            if (crewStationDetails.TryGetValue(stationName, out var stationDetails) &&
                stationDetails.noStationControls) {
                Debug.LogWarning(
                    $"[CrewStationState] Ignoring attempt to set '{stationName}' station logged in state to {value} because station has no station controls.");
                return;
            }

            if (connectedDictionary.TryGet(stationName, out bool isConnected) && !isConnected) {
                Debug.LogWarning(
                    $"[CrewStationState] Ignoring attempt to set '{stationName}' station logged in state to {value} because station is not connected.");
                return;
            }

            loggedInDictionary.Set(stationName, value);
        }

        /// <summary>
        /// This command has no sender parameter, so login cues never update the station's
        /// connection id.
        /// </summary>
        [Command(requiresAuthority = false)]
        private void CmdSetStationLoggedIn(
            int targetObjectId,
            string data
        ) {
            if (spawnedObject.Id != targetObjectId) {
                return;
            }

            if (JsonHelper.TryDeserializeObject<SetStationBoolValueCue>(data, out var cue)) {
                if (!string.IsNullOrEmpty(cue.station)) {
                    SetStationLoggedIn(cue.station, cue.value);
                } else {
                    Debug.LogError("[CrewStationState] Set Station Logged In cue missing station name: " + data);
                }
            } else {
                Debug.LogError("[CrewStationState] Failed to parse Set Station Logged In cue: " + data);
            }
        }

        /// <summary>
        /// Copies each added or changed logged-in value into the details entry and signals it with
        /// this object's id.
        /// </summary>
        private void OnLoggedInChanged(string stationName, bool value) {
            crewStationDetails[stationName].loggedIn = value;
            Signals.Get<CrewStationLoginChangedSignal>().Dispatch(spawnedObject.Id, stationName, value);
        }


        /* Health Logic */
        [Command(requiresAuthority = false)]
        private void CmdSetStationHealth(int targetObjectId, string data) {
            // Health is not written here. Parsed values go to the health controller, and
            // OnHealthChanged copies whatever reaches healthDictionary.
            if (spawnedObject.Id != targetObjectId) {
                return;
            }

            if (JsonHelper.TryDeserializeObject<SetOrModifyStationHealthCue>(data, out var cue)) {
                if (!string.IsNullOrEmpty(cue.station)) {
                    stationHealthController.SetStationHealth(cue.station, cue.value, false);
                } else {
                    Debug.LogError("[CrewStationState] Set Station Health cue missing station name: " + data);
                }
            } else {
                Debug.LogError("[CrewStationState] Failed to parse Set Station Health cue: " + data);
            }
        }

        [Command(requiresAuthority = false)]
        private void CmdModifyStationHealth(int targetObjectId, string data) {
            if (spawnedObject.Id != targetObjectId) {
                return;
            }

            // Unlike the set command, an empty station name is not rejected here; the controller
            // receives the cue as parsed.
            if (JsonHelper.TryDeserializeObject<SetOrModifyStationHealthCue>(data, out var cue)) {
                stationHealthController.ModifyStationHealth(cue.station, cue.value, false);
            } else {
                Debug.LogError("[CrewStationState] Failed to parse Modify Crew Station Health cue: " + data);
            }
        }

        [Command(requiresAuthority = false)]
        private void CmdModifyRandomStationHealth(int targetObjectId, string data) {
            if (spawnedObject.Id != targetObjectId) {
                return;
            }

            // Random and all-station changes take a single float cue with no station name.
            if (JsonHelper.TryDeserializeObject<MultipurposeFloatValueCue>(data, out var cue)) {
                stationHealthController.ModifyRandomStationHealth(cue.value);
            } else {
                Debug.LogError("[CrewStationState] Failed to parse Modify Random Crew Station Health cue: " + data);
            }
        }

        [Command(requiresAuthority = false)]
        private void CmdModifyAllStationHealth(int targetObjectId, string data) {
            if (spawnedObject.Id != targetObjectId) {
                return;
            }

            if (JsonHelper.TryDeserializeObject<MultipurposeFloatValueCue>(data, out var cue)) {
                stationHealthController.ModifyAllStationsHealth(cue.value);
            } else {
                Debug.LogError("[CrewStationState] Failed to parse Modify All Crew Stations' Health cue: " + data);
            }
        }

        /// <summary>
        /// Copies each added or changed health value into the details entry and signals it with
        /// this object's id.
        /// </summary>
        private void OnHealthChanged(string stationName, float value) {
            crewStationDetails[stationName].health = value;
            Signals.Get<CrewStationHealthChangedSignal>().Dispatch(spawnedObject.Id, stationName, value);
        }


        /* Overlay Logic */
        [Server]
        private void SetStationOverlay(string stationName, string value) {
            // Overlays on a station known to be disconnected are refused. A name missing from
            // connectedDictionary still reaches Set.
            if (connectedDictionary.TryGet(stationName, out bool isConnected) && !isConnected) {
                Debug.LogWarning($"[CrewStationState] Attempted to set station '{stationName}' overlay to {value} while station is not connected. Ignoring.");
                return;
            }

            overlayDictionary.Set(stationName, value);
        }

        [Command(requiresAuthority = false)]
        private void CmdSetStationOverlay(int targetObjectId, string data) {
            if (spawnedObject.Id != targetObjectId) {
                return;
            }

            if (JsonHelper.TryDeserializeObject<SetStationOverlayCue>(data, out var cue)) {
                if (!string.IsNullOrEmpty(cue.station)) {
                    SetStationOverlay(cue.station, cue.overlay);
                } else {
                    Debug.LogError("[CrewStationState] Set Station Overlay cue missing station name: " + data);
                }
            } else {
                Debug.LogError("[CrewStationState] Failed to parse Set Station Overlay cue: " + data);
            }
        }

        /// <summary>
        /// Applies one overlay to every station held in the local details.
        /// </summary>
        [Command(requiresAuthority = false)]
        private void CmdSetAllStationOverlays(int targetObjectId, string data) {
            if (spawnedObject.Id != targetObjectId) {
                return;
            }

            if (JsonHelper.TryDeserializeObject<MultipurposeStringValueCue>(data, out var cue)) {
                if (!string.IsNullOrEmpty(cue.value)) {
                    // Each station goes through SetStationOverlay, so disconnected stations are
                    // skipped with a warning while the rest change. For example, with A connected
                    // and B not, only A takes the new overlay. An empty value is rejected before
                    // the loop starts.
                    foreach (var (station, _) in crewStationDetails) {
                        SetStationOverlay(station, cue.value);
                    }
                } else {
                    Debug.LogError("[CrewStationState] Set Station Overlay cue missing station name: " + data);
                }
            } else {
                Debug.LogError("[CrewStationState] Failed to parse Set Station Overlay cue: " + data);
            }
        }

        /// <summary>
        /// Copies each added or changed overlay into the details entry and signals it with this
        /// object's id.
        /// </summary>
        private void OnOverlayChanged(string stationName, string value) {
            crewStationDetails[stationName].overlay = value;
            Signals.Get<CrewStationOverlayChangedSignal>().Dispatch(spawnedObject.Id, stationName, value);
        }
    }
}
