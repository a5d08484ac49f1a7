/*
 * Loads inventory item definitions from the JSON files under the content pack's Inventory folder
 * into an id-keyed dictionary, and answers item requests that arrive as signals. A request that
 * arrives before loading ends is queued under its item id and answered once loading finishes,
 * whether loading succeeded or threw. The flightDirector flag picks which of the two signal types
 * this component listens to, so two instances can serve separate request channels. A context-menu
 * command also writes starter JSON files from a list of labels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AYellowpaper.SerializedCollections;
using Cysharp.Threading.Tasks;
using VALVATOR.Config;
using VALVATOR.CoreTypes.Inventory;
using deVoid.Utils;
using Template.Scripts.Utilities;
using UnityEngine;

namespace VALVATOR.Inventory
{
    /// <summary>
    /// Carries an item id and a callback, which receives the matching item or null.
    /// </summary>
    public class RequestInventoryItemSignal : ASignal<string, Action<InventoryItem>> { }
    public class FdRequestInventoryItemSignal : ASignal<string, Action<InventoryItem>> { }

    public class InventoryLoader :
        MonoBehaviour
    {
        [SerializeField]
        private bool flightDirector;

        [Space(10), SerializeField]
        private SerializedDictionary<string, InventoryItem> items = new();

        [Header("JSON File Creation")]
        [SerializeField, TextArea(3, 10)]
        private string inputLabels;
        [SerializeField]
        private string outputSubfolder = "RawMaterials";        

        private const string ResourcesSubdirectory = "Inventory";
        
        
        /// <summary>
        /// Holds callbacks per item id until loading ends; it is emptied only by
        /// FlushPendingRequests.
        /// </summary>
        private readonly Dictionary<string, List<Action<InventoryItem>>> _pendingRequests = new();
        private bool _inventoryLoaded;

        /// <summary>
        /// OnDestroy removes the listener from the signal chosen by the same flag, so the flag must
        /// not change between Awake and OnDestroy.
        /// </summary>
        private void Awake()
        {
            if (flightDirector)
            {
                Signals.Get<FdRequestInventoryItemSignal>().AddListener(OnItemRequested);
            }
            else
            {
                Signals.Get<RequestInventoryItemSignal>().AddListener(OnItemRequested);
            }        
        }

        private void OnDestroy()
        {
            if (flightDirector)
            {
                Signals.Get<FdRequestInventoryItemSignal>().RemoveListener(OnItemRequested);
            }
            else
            {
                Signals.Get<RequestInventoryItemSignal>().RemoveListener(OnItemRequested);
            }
        }

        private void Start()
        {
            LoadInventory().Forget();
        }
        
        /// <summary>
        /// For example, two requests for "Iron" before loading ends give one list with two
        /// callbacks, and both are invoked in that order on flush.
        /// </summary>
        private void OnItemRequested(string itemId, Action<InventoryItem> callback)
        {
            if (!_inventoryLoaded)
            {
                if (_pendingRequests.TryGetValue(itemId, out var pendingCallbacks))
                {
                    pendingCallbacks.Add(callback);
                }
                else
                {
                    _pendingRequests[itemId] = new List<Action<InventoryItem>> { callback };
                }

                return;
            }

            ResolveItemRequest(itemId, callback);
        }

        /// <summary>
        /// An unknown id logs an error and still invokes the callback with null, so callers must
        /// handle a null item; a null callback is skipped.
        /// </summary>
        private void ResolveItemRequest(string itemId, Action<InventoryItem> callback)
        {
            if (!items.TryGetValue(itemId, out var item))
            {
                Debug.LogError(
                    $"[InventoryLoader] Unsupported item: {itemId}. FD = {flightDirector}.");
                callback?.Invoke(null);
                return;
            }

            callback?.Invoke(item);
        }

        private async UniTaskVoid LoadInventory()
        {
            // Every exception inside the try is caught below, so this fire-and-forget task never
            // leaves an unobserved failure.
            var baseFolder = Path.Combine(ConfigManager.ContentPackPath, ResourcesSubdirectory);

            try
            {
                // Enumerate the JSON files on a background thread
                var filePaths = await UniTask.RunOnThreadPool(() =>
                    {
                        // Passing true resumes on the calling thread after the search, so the rest
                        // of the loop and the dictionary writes are not run on the pool thread.
                        return Directory.GetFiles(baseFolder, "*.json", SearchOption.AllDirectories);
                    }, true);

                foreach (var filePath in filePaths)
                {
                    // A file that cannot be read or parsed is logged and skipped, and loading goes
                    // on with the next file.
                    if (!FileUtilities.TryReadFromFile(filePath, out var json))
                    {
                        Debug.LogError(
                            $"[InventoryLoader] Failed to read inventory data from file: {filePath}.");
                        continue;
                    }
                    
                    if (!json.TryDeserializeObject<InventoryItem>(out var item))
                    {
                        Debug.LogError(
                            $"[InventoryLoader] Failed to parse inventory data from file: {filePath}.");
                        continue;
                    }
                    
                    // A null id is stored under the empty string. If an id is already present,
                    // whether from an earlier file or from the serialized dictionary, the existing
                    // entry is kept.
                    if (!items.TryAdd(item.id ?? string.Empty, item))
                    {
                        Debug.LogError(
                            $"[InventoryLoader] Duplicate inventory item ID '{item.id}' in file: {filePath}.");
                    }
                }
                
                // Validation only logs problems; it never removes entries.
                ValidateInventory();
            }
            catch (Exception e)
            {
                Debug.LogError($"[InventoryLoader] Failed to load inventory from '{baseFolder}'. Exception: {e.Message}");
            }
            finally
            {
                // Set before flushing, so that a callback which sends a new request is answered at
                // once instead of being added to the queue while it is being iterated.
                _inventoryLoaded = true;
                FlushPendingRequests();
            }
        }

        /// <summary>
        /// Checks each entry for an id, a label and blueprint ids that all exist in the dictionary.
        /// </summary>
        private void ValidateInventory()
        {
            foreach (var (id, item) in items)
            {
                if (string.IsNullOrEmpty(item.id))
                {
                    Debug.LogError($"[InventoryLoader] Inventory item '{item.label}' has no ID.");
                }

                if (string.IsNullOrEmpty(item.label))
                {
                    Debug.LogError($"[InventoryLoader] Inventory item '{item.id}' has no label.");
                }

                foreach (var component in item.blueprint)
                {
                    if (!items.TryGetValue(component.id, out _))
                    {
                        Debug.LogError(
                            $"[InventoryLoader] Inventory item '{item.label}' references unknown blueprint: {component.id}.");
                    }
                }
            }
        }

        /// <summary>
        /// Requests are answered from whatever was loaded, so after a failed load every callback
        /// receives null.
        /// </summary>
        private void FlushPendingRequests()
        {
            if (_pendingRequests.Count == 0)
                return;

            foreach (var (itemId, callbacks) in _pendingRequests)
            {
                foreach (var callback in callbacks)
                {
                    ResolveItemRequest(itemId, callback);
                }
            }

            _pendingRequests.Clear();
        }

        [ContextMenu("Create JSON Files")]
        private void CreateJsonFiles()
        {
            // Runs only in play mode.
            if (!Application.isPlaying)
            {
                Debug.LogError("[InventoryLoader] Cannot create JSON files while not playing.");
                return;
            }
            
            // Splits into one label per line; a trailing carriage return on a line is stripped by
            // the Trim below.
            var labels = inputLabels.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            
            var outputFolder = Path.Combine(Path.Combine(ConfigManager.ContentPackPath, ResourcesSubdirectory), outputSubfolder);
            
            foreach (var label in labels)
            {
                var trimmed = label.Trim();
                if (string.IsNullOrEmpty(trimmed))
                    continue;
                
                // For example, "Copper Wire" becomes id "CopperWire" and is written to
                // RawMaterials/CopperWire.json under the Inventory folder.
                var id = trimmed.Replace(" ", ""); // Remove spaces to create a valid ID
                
                var item = new InventoryItem { id = id, label = trimmed };
                
                if (!JsonHelper.TrySerializeObject(item, out var json))
                {
                    Debug.LogError($"[InventoryLoader] Failed to serialize inventory item: {id}.");
                    continue;
                }
                
                var filePath = Path.Combine(outputFolder, $"{id}.json");
                FileUtilities.WriteToFile(filePath, json);
                Debug.Log($"[InventoryLoader] Created JSON file: {filePath}");
            }
        }
    }   
}
