/*
 * Keeps one networked inventory per spawned object: the server writes item counts, capacities and
 * serialized item details into three synced dictionaries, and each peer merges their change
 * callbacks into a local view and announces every updated entry. Global command signals are wired
 * to Mirror commands, which first drop requests aimed at another object id. Initialize must run on
 * the server first; it starts a timed loop that crafts, per cycle, one blueprint item whose stock
 * is below its auto-create threshold. Icons load on demand: a client asks, the server registers
 * the request on that client and streams the sprite through the chunked transferer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AYellowpaper.SerializedCollections;
using Cysharp.Threading.Tasks;
using VALVATOR.Config;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Inventory;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Inventory;
using VALVATOR.Networking;
using VALVATOR.Setup;
using VALVATOR.Ship.CrewStations;
using VALVATOR.Ship.Systems;
using deVoid.Utils;
using EditorAttributes;
using ExtensionMethods;
using global::Template.Scripts.Utilities;
using Mirror;
using UnityEngine;
using ZLinq;

namespace VALVATOR.Ship.Inventory
{
    /// <summary>
    /// Server writes go only through the synced dictionaries. The serialized `inventory` field is
    /// rebuilt from their callbacks on each peer, so direct edits to it are not shared over the
    /// network.
    /// </summary>
    public class InventoryState : NetworkBehaviour
    {
        /// <summary>
        /// Carries the owning object's id and the updated entry, so listeners can ignore other
        /// inventories.
        /// </summary>
        public class InventorySlotAndItemChangedSignal : ASignal<int, InventorySlotAndItem> { }

        [SerializeField] IdentifiableObject spawnedObject;
        [SerializeField] SystemHealthController systemHealthController;
        [SerializeField] PowerController powerController;
        [SerializeField] CrewStationState crewStationState;
        /// <summary>
        /// Local per-item view merged from the three synced dictionaries, plus server-only
        /// auto-create thresholds and client-loaded icons. AutomaticSynthesis reads quantity and
        /// threshold from it.
        /// </summary>
        [Space(10), SerializeField] SerializedDictionary<string, InventorySlotAndItem> inventory = new();
        /// <summary>
        /// Synced map from item id to count. AddItems, RemoveItems and SetItemQuantity keep each
        /// value between 0 and the item's capacity.
        /// </summary>
        [SerializeField] SyncDictionaryInt quantityDictionary;
        [SerializeField] SyncDictionaryInt capacityDictionary;
        /// <summary>
        /// Synced map from item id to the JSON form of the item details looked up when the slot was
        /// added. The server reads the icon path from it.
        /// </summary>
        [SerializeField] SyncDictionaryString inventoryJsonDataDictionary;
        /// <summary>
        /// Streams a sprite to a single client and reports finished transfers on the receiving side
        /// through OnTransferCompleted.
        /// </summary>
        [SerializeField] ChunkedSpriteTransferer spriteTransferer;

        InventoryConfig _settings;
        /// <summary>
        /// The crew-station login check and the power and health lookups all use this same id.
        /// </summary>
        const string ModuleId = "SynthesisLab";
        const string SystemId = "SynthesisLab";
        /// <summary>
        /// Frames waited before the first synthesis delay starts.
        /// </summary>
        const int SlowUpdateFrameStagger = 23;
        /// <summary>
        /// Client-side map from a request's Guid to the item id whose icon it fetches. The server's
        /// TargetRpc fills it, and it is cleared when the transfer completes or the server reports
        /// no sprite.
        /// </summary>
        readonly Dictionary<Guid, string> _pendingIconItemIds = new();

        /// <summary>
        /// Subscriptions here must match the removals in OnDestroy. The Cmd methods are registered
        /// as listeners, so dispatching those signals on a client sends the command to the server.
        /// </summary>
        void Awake()
        {
            spriteTransferer.OnTransferCompleted += OnSpriteTransferCompleted;
            quantityDictionary.OnItemAddedAction += OnQuantityChanged;
            quantityDictionary.OnItemChangedAction += OnQuantityChanged;
            quantityDictionary.OnItemRemovedAction += OnInventorySlotRemoved;

            capacityDictionary.OnItemAddedAction += OnCapacityChanged;
            capacityDictionary.OnItemChangedAction += OnCapacityChanged;
            inventoryJsonDataDictionary.OnItemAddedAction += OnInventoryJsonDataChanged;
            inventoryJsonDataDictionary.OnItemChangedAction += OnInventoryJsonDataChanged;

            Signals.Get<AddInventorySlotCommandSignal>().AddListener(CmdAddInventorySlot);
            Signals.Get<RemoveInventorySlotCommandSignal>().AddListener(CmdRemoveInventorySlot);
            Signals.Get<AddInventoryItemCommandSignal>().AddListener(CmdAddInventoryItem);
            Signals.Get<RemoveInventoryItemCommandSignal>().AddListener(CmdRemoveInventoryItem);
            Signals.Get<SetInventoryItemQuantityCommandSignal>().AddListener(CmdSetInventoryItemQuantity);
            Signals.Get<CreateInventoryItemFromBlueprintCommandSignal>().AddListener(CmdCreateItemFromBlueprint);
            Signals.Get<DisassembleInventoryItemCommandSignal>().AddListener(CmdDisassembleItem);

            // Unlike the Cmd listeners, these two run locally on the peer that dispatches the
            // signal.
            Signals.Get<RefreshHookSignal>().AddListener(RefreshHooks);
            Signals.Get<RequestInventoryIconSpriteSignal>().AddListener(OnRequestInventoryIconSprite);
        }

        /// <summary>
        /// Unsubscribes each handler added in Awake, so a destroyed component no longer receives
        /// dictionary callbacks or global signals. Pending icon requests are dropped, so transfers
        /// that finish later are logged and ignored.
        /// </summary>
        void OnDestroy()
        {
            spriteTransferer.OnTransferCompleted -= OnSpriteTransferCompleted;
            _pendingIconItemIds.Clear();
            quantityDictionary.OnItemAddedAction -= OnQuantityChanged;
            quantityDictionary.OnItemChangedAction -= OnQuantityChanged;
            quantityDictionary.OnItemRemovedAction -= OnInventorySlotRemoved;

            capacityDictionary.OnItemAddedAction -= OnCapacityChanged;
            capacityDictionary.OnItemChangedAction -= OnCapacityChanged;
            inventoryJsonDataDictionary.OnItemAddedAction -= OnInventoryJsonDataChanged;
            inventoryJsonDataDictionary.OnItemChangedAction -= OnInventoryJsonDataChanged;

            Signals.Get<AddInventorySlotCommandSignal>().RemoveListener(CmdAddInventorySlot);
            Signals.Get<RemoveInventorySlotCommandSignal>().RemoveListener(CmdRemoveInventorySlot);
            Signals.Get<AddInventoryItemCommandSignal>().RemoveListener(CmdAddInventoryItem);
            Signals.Get<RemoveInventoryItemCommandSignal>().RemoveListener(CmdRemoveInventoryItem);
            Signals.Get<SetInventoryItemQuantityCommandSignal>().RemoveListener(CmdSetInventoryItemQuantity);
            Signals.Get<CreateInventoryItemFromBlueprintCommandSignal>().RemoveListener(CmdCreateItemFromBlueprint);
            Signals.Get<DisassembleInventoryItemCommandSignal>().RemoveListener(CmdDisassembleItem);

            Signals.Get<RefreshHookSignal>().RemoveListener(RefreshHooks);
            Signals.Get<RequestInventoryIconSpriteSignal>().RemoveListener(OnRequestInventoryIconSprite);
        }

        /// <summary>
        /// Asks each synced dictionary to refresh its items, but only for this object, since every
        /// InventoryState listens to the same global signal.
        /// </summary>
        void RefreshHooks(int targetObjectId)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }

            quantityDictionary.RefreshAllItems();
            capacityDictionary.RefreshAllItems();
            inventoryJsonDataDictionary.RefreshAllItems();
        }

        /// <summary>
        /// Server-only reset: empties the three synced dictionaries, adds every starting slot from
        /// the config and starts the synthesis loop. The config is kept in _settings, which the
        /// loop reads each cycle, so a second call also replaces the interval; each call starts
        /// another loop.
        /// </summary>
        [Server]
        public void Initialize(InventoryConfig config)
        {
            _settings = config;
            quantityDictionary.Clear();
            capacityDictionary.Clear();
            inventoryJsonDataDictionary.Clear();
            foreach (var slot in _settings.startingSlots)
            {
                AddInventorySlot(slot);
            }

            SlowUpdateAsync().Forget();
        }

        /// <summary>
        /// Waits SlowUpdateFrameStagger frames, then repeats: wait the configured interval, then
        /// run AutomaticSynthesis. The interval in seconds becomes milliseconds, e.g. 2.5 becomes
        /// 2500 ms, and with ignoreTimeScale false the wait follows scaled time. The token is
        /// cancelled when this component is destroyed, which ends the waits and the loop.
        /// </summary>
        [Server]
        async UniTaskVoid SlowUpdateAsync()
        {
            var token = this.GetCancellationTokenOnDestroy();

            // Stagger start
            await UniTask.DelayFrame(SlowUpdateFrameStagger, PlayerLoopTiming.Update, token);

            while (!token.IsCancellationRequested)
            {
                await UniTask.Delay(Mathf.RoundToInt((_settings.automaticSynthesisInterval) * 1000), false,
                    PlayerLoopTiming.Update, token);
                AutomaticSynthesis();
            }
        }

        /// <summary>
        /// Makes one synthesis attempt. It returns early while time is paused, while the module
        /// reports a logged-in crew station, or while the system's power or health percent is below
        /// its offline threshold.
        /// </summary>
        [Server]
        void AutomaticSynthesis()
        {
            if (!TimeState.TimeRunning)
            {
                return;
            }

            if (crewStationState.IsModuleLoggedIn(ModuleId))
            {
                return;
            }

            if (powerController.GetPowerPercentForSystem(SystemId) < PowerController.SystemOfflinePercentThreshold)
            {
                return;
            }

            if (systemHealthController.GetHealthPercentForSystem(SystemId) < SystemHealthController.SystemOfflinePercentThreshold)
            {
                return;
            }

            // Collects candidates: items whose quantity is under their auto-create threshold, that
            // have a non-empty blueprint, and whose every ingredient is in stock. A threshold of 0
            // never qualifies an item with a non-negative quantity.
            var eligibleItems = new List<string>();
            foreach (var key in inventory.Keys)
            {
                if (inventory[key].quantity < inventory[key].createAutomaticallyIfLessThan)
                {
                    // The candidate is added inside the lookup callback, so the count check below
                    // only sees items whose callback ran before Dispatch returned.
                    Signals.Get<RequestInventoryItemSignal>().Dispatch(key, (itemDetails) =>
                    {
                        if (itemDetails == null)
                        {
                            Debug.LogError($"[InventoryState] AutomaticSynthesis: Failed to find {key}");
                            return;
                        }

                        if (itemDetails.blueprint == null || itemDetails.blueprint.Count == 0)
                        {
                            Debug.LogWarning($"[InventoryState] AutomaticSynthesis: Failed to create {key}: It does not have a blueprint.");
                            return;
                        }

                        if (!itemDetails.blueprint.AsValueEnumerable().All(blueprintItem => HaveEnoughItems(blueprintItem.id, blueprintItem.quantity)))
                        {
                            Debug.LogWarning($"[InventoryState] AutomaticSynthesis: Failed to create {key}: Not enough resources.");
                            return;
                        }

                        eligibleItems.Add(key);
                    });
                }
            }

            if (eligibleItems.Count == 0)
            {
                return;
            }

            // Only one item is made per cycle. CreateItemFromBlueprint repeats the checks and also
            // checks capacity, which this filter does not, so a picked item whose slot is full
            // logs a warning and nothing is made.
            var itemId = eligibleItems.GetRandomItem();
            CreateItemFromBlueprint(itemId);
        }

        /// <summary>
        /// Returns 0 for an item with no slot, the same as for an empty slot. GetCapacityForItemId
        /// likewise returns 0 for unknown ids.
        /// </summary>
        [Server]
        public int GetQuantityForItemId(string itemId)
        {
            if (!quantityDictionary.TryGet(itemId, out var quantity))
            {
                return 0;
            }
            return quantity;
        }

        [Server]
        public int GetCapacityForItemId(string itemId)
        {
            if (!capacityDictionary.TryGet(itemId, out var space))
            {
                return 0;
            }
            return space;
        }

        /// <summary>
        /// Adds or overwrites a slot once RequestInventoryItemSignal finds the item details; an
        /// unknown id logs an error and changes nothing. Quantity is capped at capacity, e.g.
        /// quantity 7 with capacity 5 is stored as 5.
        /// </summary>
        [Server]
        void AddInventorySlot(InventorySlot slot)
        {
            Signals.Get<RequestInventoryItemSignal>().Dispatch(slot.id, (itemDetails) =>
            {
                if (itemDetails == null)
                {
                    Debug.LogError($"[InventoryState] Failed to find {slot.id}");
                    return;
                }

                // Set is used for existing keys and Add for new ones, so re-adding a slot updates
                // it in place.
                if (quantityDictionary.ContainsKey(slot.id))
                {
                    quantityDictionary.Set(slot.id, Mathf.Min(slot.quantity, slot.capacity));
                }
                else
                {
                    quantityDictionary.Add(slot.id, Mathf.Min(slot.quantity, slot.capacity));
                }

                if (capacityDictionary.ContainsKey(slot.id))
                {
                    capacityDictionary.Set(slot.id, slot.capacity);
                }
                else
                {
                    capacityDictionary.Add(slot.id, slot.capacity);
                }

                // The auto-create threshold is kept only in the local view, because no synced
                // dictionary carries it.
                if (inventory.TryGetValue(slot.id, out var inventorySlotAndItem))
                {
                    inventorySlotAndItem.createAutomaticallyIfLessThan = slot.createAutomaticallyIfLessThan;
                    inventory[slot.id] = inventorySlotAndItem;
                }
                else
                {
                    inventory[slot.id] = new InventorySlotAndItem
                    {
                        id = slot.id,
                        createAutomaticallyIfLessThan = slot.createAutomaticallyIfLessThan,
                    };
                }

                // The full item details are serialized so clients can rebuild the item and the
                // server can later read its icon path.
                if (JsonHelper.TrySerializeObject(itemDetails, out var itemJson))
                {
                    if (inventoryJsonDataDictionary.ContainsKey(slot.id))
                    {
                        inventoryJsonDataDictionary.Set(slot.id, itemJson);
                    }
                    else
                    {
                        inventoryJsonDataDictionary.Add(slot.id, itemJson);
                    }
                }
                else
                {
                    Debug.LogError($"[InventoryState] Failed to serialize inventory item: {slot.id}");
                    // On serialization failure, an empty JSON object is stored in place of the
                    // details.
                    inventoryJsonDataDictionary.Set(slot.id, "{}");
                }
            });
        }

        /// <summary>
        /// Payload of the add-slot command; capacity's initializer is 1.
        /// </summary>
        [Serializable]
        public class InventorySlotCue
        {
            public string id;
            public int quantity;
            public int createAutomaticallyIfLessThan;
            public int capacity = 1;
        }

        /// <summary>
        /// Any client may call this, since authority is not required. Like every command here, it
        /// parses a small JSON cue instead of typed arguments, and a parse failure only logs.
        /// </summary>
        [Command(requiresAuthority = false)]
        void CmdAddInventorySlot(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }

            if (JsonHelper.TryDeserializeObject<InventorySlotCue>(data, out var cue))
            {
                var inventorySlot = new InventorySlot
                {
                    id = cue.id,
                    quantity = cue.quantity,
                    capacity = cue.capacity,
                    createAutomaticallyIfLessThan = cue.createAutomaticallyIfLessThan,
                };
                AddInventorySlot(inventorySlot);
            }
            else
            {
                Debug.LogError($"[InventoryState] Failed to parse Add Inventory Slot cue: {data}");
            }
        }

        /// <summary>
        /// The quantity dictionary's removed callback is wired to OnInventorySlotRemoved, which
        /// drops the local entry and announces the removal.
        /// </summary>
        [Server]
        void RemoveInventorySlot(string itemId)
        {
            quantityDictionary.Remove(itemId);
            capacityDictionary.Remove(itemId);
            inventoryJsonDataDictionary.Remove(itemId);
        }

        [Serializable]
        public class InventoryIdCue
        {
            public string id;
        }

        [Command(requiresAuthority = false)]
        void CmdRemoveInventorySlot(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }
            if (JsonHelper.TryDeserializeObject<InventoryIdCue>(data, out var cue))
            {
                RemoveInventorySlot(cue.id);
            }
            else
            {
                Debug.LogError($"[InventoryState] Failed to parse Remove Inventory Slot cue: {data}");
            }
        }

        /// <summary>
        /// Crafts one unit. It needs item details with a non-empty blueprint, every ingredient at
        /// or above its required count, and room in the slot. Ingredients are removed only after
        /// the item is added. Example: blueprint {a: 2, b: 1} with stock a 3, b 1 gives item +1, a
        /// becomes 1, b becomes 0.
        /// </summary>
        [Server]
        void CreateItemFromBlueprint(string itemId)
        {
            Signals.Get<RequestInventoryItemSignal>().Dispatch(itemId, (itemDetails) =>
            {
                if (itemDetails == null)
                {
                    Debug.LogError($"[InventoryState] Failed to find {itemId}");
                    return;
                }

                if (itemDetails.blueprint == null || itemDetails.blueprint.Count == 0)
                {
                    Debug.LogWarning($"[InventoryState] Failed to create {itemId}: It does not have a blueprint.");
                    return;
                }

                if (!itemDetails.blueprint.AsValueEnumerable().All(blueprintItem => HaveEnoughItems(blueprintItem.id, blueprintItem.quantity)))
                {
                    Debug.LogWarning($"[InventoryState] Failed to create {itemId}: Not enough resources.");
                    return;
                }

                // Passing this check means AddItems below has room for at least one unit, so
                // ingredients are not consumed without producing the item.
                if (GetQuantityForItemId(itemId) >= GetCapacityForItemId(itemId))
                {
                    Debug.LogWarning($"[InventoryState] Failed to create {itemId}: Inventory is full.");
                    return;
                }

                AddItems(itemId);
                foreach (var blueprintItem in itemDetails.blueprint)
                {
                    RemoveItems(blueprintItem.id, blueprintItem.quantity);
                }
            });
        }

        [Command(requiresAuthority = false)]
        void CmdCreateItemFromBlueprint(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }
            if (JsonHelper.TryDeserializeObject<InventoryIdCue>(data, out var cue))
            {
                CreateItemFromBlueprint(cue.id);
            }
            else
            {
                Debug.LogError($"[InventoryState] Failed to parse Create Item From Blueprint cue: {data}");
            }
        }

        /// <summary>
        /// Breaks one unit back into its blueprint ingredients; the item must have a quantity above
        /// 0 and a non-empty blueprint. Each ingredient goes through AddItems, so amounts past an
        /// ingredient's capacity are cut off, and an ingredient with no slot is logged and skipped
        /// while the unit is still consumed.
        /// </summary>
        [Server]
        void DisassembleItem(string itemId)
        {
            Signals.Get<RequestInventoryItemSignal>().Dispatch(itemId, (itemDetails) =>
            {
                if (itemDetails == null)
                {
                    Debug.LogError($"[InventoryState] Failed to find {itemId}");
                    return;
                }

                if (!quantityDictionary.TryGet(itemId, out var quantity) || quantity <= 0)
                {
                    Debug.LogWarning($"[InventoryState] Failed to disassemble {itemId}: Item not found or quantity is zero.");
                    return;
                }

                if (itemDetails.blueprint == null || itemDetails.blueprint.Count == 0)
                {
                    Debug.LogWarning($"[InventoryState] Failed to disassemble {itemId}: It does not have a blueprint.");
                    return;
                }

                RemoveItems(itemId);
                foreach (var blueprintItem in itemDetails.blueprint)
                {
                    AddItems(blueprintItem.id, blueprintItem.quantity);
                }
            });
        }

        [Command(requiresAuthority = false)]
        void CmdDisassembleItem(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }
            if (JsonHelper.TryDeserializeObject<InventoryIdCue>(data, out var cue))
            {
                DisassembleItem(cue.id);
            }
            else
            {
                Debug.LogError($"[InventoryState] Failed to parse Create Item From Blueprint cue: {data}");
            }
        }

        /// <summary>
        /// Adds up to quantityToAdd units, capped at the slot's capacity; an id without a capacity
        /// entry is rejected. Example: quantity 8, capacity 10, adding 5 stores 10. A missing
        /// quantity entry is created as 0, and the count is then treated as 0.
        /// </summary>
        [Server]
        void AddItems(string itemId, int quantityToAdd = 1)
        {
            if (!capacityDictionary.TryGet(itemId, out var space))
            {
                Debug.LogError($"[InventoryState] Failed to add {itemId}: No matching inventory slot found.");
                return;
            }

            if (!quantityDictionary.TryGet(itemId, out var quantity))
            {
                quantityDictionary.Add(itemId, 0);
            }

            if (quantity >= space)
            {
                Debug.LogWarning($"[InventoryState] Failed to add {itemId}: Inventory is full.");
                return;
            }

            if (quantity + quantityToAdd > space)
            {
                quantityToAdd = space - quantity;
            }

            quantityDictionary.Set(itemId, quantity + quantityToAdd);
        }

        /// <summary>
        /// Shared payload for the add, remove and set-quantity commands.
        /// </summary>
        [Serializable]
        public class InventoryIdQuantityCue
        {
            public string id;
            public int quantity;
        }

        [Command(requiresAuthority = false)]
        void CmdAddInventoryItem(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }

            if (JsonHelper.TryDeserializeObject<InventoryIdQuantityCue>(data, out var cue))
            {
                AddItems(cue.id, cue.quantity);
            }
            else
            {
                Debug.LogError($"[InventoryState] Failed to parse Add Inventory Item cue: {data}");
            }
        }

        /// <summary>
        /// Public server entry that subtracts up to quantityToRemove and never goes below 0:
        /// quantity 3 with a request of 5 ends at 0. A missing id logs an error, and an already
        /// empty slot logs a warning.
        /// </summary>
        [Server]
        public void RemoveItems(string itemId, int quantityToRemove = 1)
        {
            if (!quantityDictionary.ContainsKey(itemId))
            {
                Debug.LogError($"[InventoryState] Failed to remove {itemId}: Item not found");
                return;
            }

            if (!quantityDictionary.TryGet(itemId, out var quantity) || quantity <= 0)
            {
                Debug.LogWarning($"[InventoryState] Failed to remove {itemId}: Quantity is already zero");
                return;
            }

            if (quantity < quantityToRemove)
            {
                quantityToRemove = quantity;
            }

            quantityDictionary.Set(itemId, quantity - quantityToRemove);
        }

        /// <summary>
        /// Stores newQuantity clamped between 0 and capacity, e.g. 12 with capacity 10 stores 10
        /// and -4 stores 0. Unlike AddItems, it replaces the count rather than adding to it.
        /// </summary>
        [Server]
        public void SetItemQuantity(string itemId, int newQuantity = 0)
        {
            if (!capacityDictionary.TryGet(itemId, out var space))
            {
                Debug.LogError($"[InventoryState] Failed to update {itemId}: No matching inventory slot found.");
                return;
            }

            if (!quantityDictionary.TryGet(itemId, out _))
            {
                quantityDictionary.Add(itemId, 0);
            }

            newQuantity = Mathf.Clamp(newQuantity, 0, space);

            quantityDictionary.Set(itemId, newQuantity);
        }

        [Command(requiresAuthority = false)]
        void CmdRemoveInventoryItem(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }

            if (JsonHelper.TryDeserializeObject<InventoryIdQuantityCue>(data, out var cue))
            {
                RemoveItems(cue.id, cue.quantity);
            }
            else
            {
                Debug.LogError($"[InventoryState] Failed to parse Remove Inventory Item cue: {data}");
            }
        }

        [Command(requiresAuthority = false)]
        void CmdSetInventoryItemQuantity(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }

            if (JsonHelper.TryDeserializeObject<InventoryIdQuantityCue>(data, out var cue))
            {
                SetItemQuantity(cue.id, cue.quantity);
            }
            else
            {
                Debug.LogError($"[InventoryState] Failed to parse Set Inventory Item Quantity cue: {data}");
            }
        }

        /// <summary>
        /// Returns true when the stored count is at least quantity. An item with no slot logs an
        /// error and counts as not enough.
        /// </summary>
        [Server]
        bool HaveEnoughItems(string itemId, int quantity)
        {
            if (quantityDictionary.TryGet(itemId, out var actual))
            {
                return actual >= quantity;
            }

            Debug.LogError($"[InventoryState] Failed to check if have enough items with ID {itemId}: No matching inventory slot found.");
            return false;
        }

        /// <summary>
        /// Removal callback of the quantity dictionary. The entry is dropped from the local view,
        /// and the owning id is sent with the removal signal.
        /// </summary>
        void OnInventorySlotRemoved(string key, int oldValue)
        {
            inventory.Remove(key);
            Signals.Get<InventorySlotRemovedSignal>().Dispatch(spawnedObject.Id, key);
        }

        /// <summary>
        /// The three change callbacks each merge one field into the local entry, creating the entry
        /// if no other field has arrived yet, then announce the whole entry. Listeners can
        /// therefore receive entries whose other fields still hold defaults.
        /// </summary>
        void OnQuantityChanged(string key, int value)
        {
            if (inventory.TryGetValue(key, out var inventorySlotAndItem))
            {
                inventorySlotAndItem.quantity = value;
                inventory[key] = inventorySlotAndItem;
            }
            else
            {
                inventory[key] = new InventorySlotAndItem
                {
                    id = key,
                    quantity = value,
                };
            }

            Signals.Get<InventorySlotAndItemChangedSignal>().Dispatch(spawnedObject.Id, inventory[key]);
        }

        void OnCapacityChanged(string key, int value)
        {
            if (inventory.TryGetValue(key, out var inventorySlotAndItem))
            {
                inventorySlotAndItem.capacity = value;
                inventory[key] = inventorySlotAndItem;
            }
            else
            {
                inventory[key] = new InventorySlotAndItem
                {
                    id = key,
                    capacity = value,
                };
            }

            Signals.Get<InventorySlotAndItemChangedSignal>().Dispatch(spawnedObject.Id, inventory[key]);
        }

        /// <summary>
        /// JSON that fails to parse is logged and leaves the local entry and listeners untouched.
        /// </summary>
        void OnInventoryJsonDataChanged(string key, string json)
        {
            if (JsonHelper.TryDeserializeObject<InventoryItem>(json, out var item))
            {
                if (inventory.TryGetValue(key, out var inventorySlotAndItem))
                {
                    inventorySlotAndItem.item = item;
                    inventory[key] = inventorySlotAndItem;
                }
                else
                {
                    inventory[key] = new InventorySlotAndItem
                    {
                        id = key,
                        item = item,
                    };
                }

                Signals.Get<InventorySlotAndItemChangedSignal>().Dispatch(spawnedObject.Id, inventory[key]);
                return;
            }

            Debug.LogError($"[InventoryState] Failed to deserialize inventory item JSON for key {key}: {json}");
        }

        /// <summary>
        /// Client-side entry point for icon loading, filtered to this object's id.
        /// </summary>
        void OnRequestInventoryIconSprite(int targetObjectId, string itemId)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }

            RequestInventoryIconSpriteIfNeeded(itemId);
        }

        /// <summary>
        /// Skips the request if one is already registered for the item or the local entry already
        /// has an icon. A new Guid names the request, so the finished transfer can be matched back
        /// to the item.
        /// </summary>
        void RequestInventoryIconSpriteIfNeeded(string itemId)
        {
            if (_pendingIconItemIds.ContainsValue(itemId))
            {
                return;
            }

            if (inventory.TryGetValue(itemId, out var inventorySlotAndItem) &&
                inventorySlotAndItem.item?.icon != null)
            {
                return;
            }

            var requesterId = Guid.NewGuid();
            var cue = new RequestInventoryIconSpriteCue
            {
                itemId = itemId,
                requesterId = requesterId.ToString(),
            };

            if (!JsonHelper.TrySerializeObject(cue, out var data))
            {
                return;
            }

            CmdRequestInventoryIconSprite(spawnedObject.Id, data);
        }

        [Serializable]
        class RequestInventoryIconSpriteCue
        {
            public string itemId;
            public string requesterId;
        }

        /// <summary>
        /// Mirror fills sender with the calling connection on the server; a null sender is ignored
        /// because the reply must target a client. The request proceeds only with a non-empty
        /// requester Guid and an item whose stored JSON yields an icon path.
        /// </summary>
        [Command(requiresAuthority = false)]
        void CmdRequestInventoryIconSprite(int targetObjectId, string data, NetworkConnectionToClient sender = null)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }

            if (sender == null)
            {
                return;
            }

            if (!JsonHelper.TryDeserializeObject<RequestInventoryIconSpriteCue>(data, out var cue))
            {
                Debug.LogError($"[InventoryState] Failed to parse inventory icon sprite request cue: {data}");
                return;
            }

            if (!Guid.TryParse(cue.requesterId, out var requesterId) || requesterId == Guid.Empty)
            {
                Debug.LogWarning($"[InventoryState] Ignoring icon sprite request because requester id '{cue.requesterId}' is invalid.");
                return;
            }

            if (!inventoryJsonDataDictionary.TryGet(cue.itemId, out var itemJson) ||
                string.IsNullOrWhiteSpace(itemJson))
            {
                Debug.LogWarning($"[InventoryState] Ignoring icon sprite request for unknown item '{cue.itemId}'.");
                return;
            }

            if (!JsonHelper.TryDeserializeObject<InventoryItem>(itemJson, out var item) ||
                string.IsNullOrWhiteSpace(item?.iconPath))
            {
                Debug.LogWarning($"[InventoryState] Ignoring icon sprite request for item '{cue.itemId}': no icon path found.");
                return;
            }

            // The register message is sent before the sprite lookup starts, because the client
            // needs the Guid-to-item mapping when the transfer completes.
            TargetRegisterInventorySpriteRequester(sender, requesterId, cue.itemId);

            Signals.Get<RequestCrewStationSpriteSignal>().Dispatch(item.iconPath, (sprite) =>
            {
                OnInventoryIconSpriteReceivedForTarget(sender, requesterId, sprite);
            });
        }

        /// <summary>
        /// A missing sprite makes the client forget the requester, so it can ask again. Otherwise
        /// the sprite is streamed to that one client, tagged with the requester Guid.
        /// </summary>
        [Server]
        void OnInventoryIconSpriteReceivedForTarget(NetworkConnectionToClient target, Guid requesterId, Sprite sprite)
        {
            if (target == null)
            {
                return;
            }

            if (sprite == null)
            {
                TargetUnregisterInventorySpriteRequester(target, requesterId);
                return;
            }

            spriteTransferer.SendSpriteToTargetForRequester(target, sprite, requesterId).Forget();
        }

        /// <summary>
        /// Runs only on the target client and records which item the requester Guid belongs to.
        /// </summary>
        [TargetRpc]
        void TargetRegisterInventorySpriteRequester(NetworkConnectionToClient target, Guid requesterId, string itemId)
        {
            _pendingIconItemIds[requesterId] = itemId;
        }

        [TargetRpc]
        void TargetUnregisterInventorySpriteRequester(NetworkConnectionToClient target, Guid requesterId)
        {
            _pendingIconItemIds.Remove(requesterId);
        }

        /// <summary>
        /// Client callback for finished sprite transfers. The requester Guid picks the item, the
        /// pending mapping is removed, and the sprite becomes the item's icon, creating the item or
        /// the whole entry when absent, before the change signal fires. A null sprite or an unknown
        /// requester is logged and leaves the mapping as is.
        /// </summary>
        void OnSpriteTransferCompleted(Guid transferId, Guid requesterId, Sprite sprite)
        {
            if (sprite == null)
            {
                Debug.LogWarning($"[InventoryState] Received null inventory icon sprite for transfer {transferId}.");
                return;
            }

            if (!_pendingIconItemIds.TryGetValue(requesterId, out var itemId))
            {
                Debug.LogWarning($"[InventoryState] Received completed inventory icon sprite transfer {transferId} for requester {requesterId} with no registered item.");
                return;
            }

            _pendingIconItemIds.Remove(requesterId);
            if (inventory.TryGetValue(itemId, out var inventorySlotAndItem))
            {
                if (inventorySlotAndItem.item != null)
                {
                    inventorySlotAndItem.item.icon = sprite;
                }
                else
                {
                    inventorySlotAndItem.item = new InventoryItem { icon = sprite };
                }
                inventory[itemId] = inventorySlotAndItem;
            }
            else
            {
                inventory[itemId] = new InventorySlotAndItem
                {
                    id = itemId,
                    item = new InventoryItem { icon = sprite },
                };
            }

            Signals.Get<InventorySlotAndItemChangedSignal>().Dispatch(spawnedObject.Id, inventory[itemId]);
        }
    }
}
