/*
 * Loads cue, cue card and script definitions from JSON files under the content pack's Scripting
 * folder into three id-keyed caches, then runs entries by id on request. Awake makes the first
 * instance the singleton and hooks it to the config manager's script-load request. LoadScripts
 * lets only one load run at a time. Each load reads the three folders in parallel on the thread
 * pool, swaps in the new caches, and reports whether the default script exists. Files under a
 * Custom folder override others with the same id. The Trigger methods parse small JSON payloads,
 * look the target up in the caches and await its execution.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Cysharp.Threading.Tasks;
using Template.Scripts.Utilities;
using EditorAttributes;
using Newtonsoft.Json;
using AYellowpaper.SerializedCollections;
using VALVATOR.Config;
using UnityEngine;

namespace VALVATOR.Scripting
{
    public class ScriptUtility : MonoBehaviour
    {
        /// <summary>
        /// Folders resolve as ContentPackPath/Scripting/Cues, CueCards or Scripts. A path segment
        /// named Custom below them, matched case-insensitively, marks override files.
        /// </summary>
        private const string ParentDirectory = "Scripting";
        private const string CueSubdirectory = "Cues";
        private const string CueCardSubdirectory = "CueCards";
        private const string ScriptSubdirectory = "Scripts";
        private const string CustomSubdirectory = "Custom";
        
        /// <summary>
        /// Set by the first Awake and cleared only when that same instance is destroyed.
        /// </summary>
        public static ScriptUtility Instance { get; private set; }
        
        /// <summary>
        /// Together with _ongoingLoadTask, lets concurrent LoadScripts callers share one load
        /// instead of starting another; both reset when the load ends.
        /// </summary>
        private bool _isLoadingScripts;
        private UniTask<ConfigLoadStatus> _ongoingLoadTask;
        /// <summary>
        /// Static and reused, so every load returns this same object; the next load resets its
        /// ready flag and errors, and a caller holding it sees those changes.
        /// </summary>
        private static readonly ConfigLoadStatus ScriptConfigStatus = new();
        /// <summary>
        /// Raised after each completed load with the returned status.
        /// </summary>
        public event Action<ConfigLoadStatus> OnScriptsReloaded;
        
        /// <summary>
        /// Scripts are weird because their Init is called after Player class' init, and it may need to call Player methods
        /// Because of that, LoadScripts will take a closure that provides information instead of a primitive value or reference to a Player object
        /// </summary>
        public static Func<INpc[]> GetNpcsProvider;

        /// <summary>
        /// Each load replaces these dictionaries whole rather than editing them, so a reference
        /// taken before a reload keeps the old contents.
        /// </summary>
        [SerializeField][ReadOnly] private SerializedDictionary<string, Cue> cueCache = new();
        [SerializeField][ReadOnly] private SerializedDictionary<string, CueCard> cueCardCache = new();
        [SerializeField][ReadOnly] private SerializedDictionary<string, Script> scriptCache = new();
        
        /// <summary>
        /// A later duplicate destroys only this component, not its GameObject.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                ConfigManager.OnRequestScriptConfigLoad += Initialize;
            }
            else if (Instance != this)
            {
                Destroy(this);
            }
        }
        
        /// <summary>
        /// Only the registered singleton unhooks the event and clears Instance, so destroying a
        /// duplicate leaves both intact.
        /// </summary>
        private void OnDestroy()
        {
            if (Instance != this) return;
            ConfigManager.OnRequestScriptConfigLoad -= Initialize;
            Instance = null;
        }

        /// <summary>
        /// Handler for the config manager's request; it passes the requested default script id
        /// straight to LoadScripts.
        /// </summary>
        private async UniTask<ConfigLoadStatus> Initialize(string defaultScriptId)
        {
            return await LoadScripts(defaultScriptId);
        }
        
        /// <summary>
        /// Users of this class should call this function to get the most up-to-date Scripts and configure it.
        /// Ensures that only one invocation of LoadScripts happens at a time.
        /// </summary>
        public async UniTask<ConfigLoadStatus> LoadScripts(string defaultScriptId = null)
        {
            // A caller arriving mid-load awaits the shared task. Preserve makes that UniTask safe
            // to await more than once, which a plain UniTask does not allow.
            if (_isLoadingScripts)
            {
                return await _ongoingLoadTask;
            }
            
            _isLoadingScripts = true;
            // A null id falls back to the config manager's selected default script id.
            _ongoingLoadTask = InternalLoadScripts(defaultScriptId ?? ConfigManager.SelectedDefaultScriptId).Preserve();
            
            try
            {
                ConfigLoadStatus result = await _ongoingLoadTask;
                
                // A subscriber's exception is logged and swallowed so the result still reaches the
                // caller.
                try
                {
                    OnScriptsReloaded?.Invoke(result);
                }
                catch (Exception e)
                {
                    Debug.LogError($"[{nameof(ScriptUtility)}] Exception while invoking OnScriptsReloaded: {e}");
                }
                
                return result;
            }
            finally
            {
                // Runs even if the load throws, so a failed load cannot leave later calls waiting
                // on a stale task.
                _isLoadingScripts = false;
                _ongoingLoadTask = default;
            }
        }
        
        private async UniTask<ConfigLoadStatus> InternalLoadScripts(string defaultScriptId)
        {
            // Resets the shared status: ready stays false unless the default script is found, and
            // errors collects this load's messages.
            ScriptConfigStatus.ready = false;
            ScriptConfigStatus.errors.Clear();
            try
            {
                string cueDirectory = Path.Combine(ConfigManager.ContentPackPath, ParentDirectory, CueSubdirectory);
                string cueCardDirectory = Path.Combine(ConfigManager.ContentPackPath, ParentDirectory, CueCardSubdirectory);
                string scriptDirectory = Path.Combine(ConfigManager.ContentPackPath, ParentDirectory, ScriptSubdirectory);
                
                // The three folders load concurrently, and the caches are assigned only after all
                // three finish. If any folder throws, every previous cache stays in place.
                var (newCueCache, newCueCardCache, newScriptCache) = await UniTask.WhenAll(
                    LoadExecutablesFromDirectoryAsync<Cue>(cueDirectory),
                    LoadExecutablesFromDirectoryAsync<CueCard>(cueCardDirectory),
                    LoadExecutablesFromDirectoryAsync<Script>(scriptDirectory)
                );
                
                cueCache = newCueCache;
                cueCardCache = newCueCardCache;
                scriptCache = newScriptCache;
                
                // Readiness depends only on the default script's id being present; cue and cue
                // card contents are not checked here.
                Script selectedScript = GetScriptById(defaultScriptId);

                if (selectedScript != null)
                {
                    ScriptConfigStatus.ready = true;
                    ScriptConfigStatus.uiString = selectedScript.label;
                }
                else
                {
                    string errorMessage = $"Script ({defaultScriptId}) not found.";
                    Debug.LogError($"[{nameof(ScriptUtility)}] {errorMessage}");
                    ScriptConfigStatus.errors.Add(errorMessage);
                }
            }
            catch (Exception e)
            {
                // An exception from reading any folder, such as a file I/O error, lands here and
                // leaves ready false.
                string errorMessage = $"Failed to load scripts: {e}";
                Debug.LogError($"[{nameof(ScriptUtility)}] {errorMessage}");
                ScriptConfigStatus.errors.Add(errorMessage);
            }

            return ScriptConfigStatus;
        }
        
        /// <summary>
        /// Runs on the thread pool and returns a fresh dictionary; a missing folder gives an empty
        /// one plus a warning.
        /// </summary>
        private async UniTask<SerializedDictionary<string, TExecutable>> LoadExecutablesFromDirectoryAsync<TExecutable>(string directory) where TExecutable : class
        {
            return await UniTask.RunOnThreadPool(() =>
            {
                if (!Directory.Exists(directory))
                {
                    Debug.LogWarning($"[{nameof(ScriptUtility)}] Directory '{directory}' does not exist.");
                    return new SerializedDictionary<string, TExecutable>();
                }

                // Subfolders are searched too. Paths are sorted ordinally ignoring case, so which
                // duplicate comes first does not depend on the file system's listing order.
                string[] filePaths = Directory.GetFiles(directory, "*.json", SearchOption.AllDirectories);
                Array.Sort(filePaths, StringComparer.OrdinalIgnoreCase);
                // Per id: the parsed object, its source path and whether it came from a Custom
                // folder.
                Dictionary<string, (TExecutable, string, bool)> parsedById = new();

                foreach (string filePath in filePaths)
                {
                    string json = File.ReadAllText(filePath);

                    // Files that fail to parse, and objects without an id, are skipped without a
                    // log.
                    if (!JsonHelper.TryDeserializeObject(json, out TExecutable executable))
                    {
                        continue;
                    }

                    string id = GetExecutableId(executable);
                    if (string.IsNullOrEmpty(id)) continue;

                    bool isCustom = IsInCustomDirectory(directory, filePath);
                    if (parsedById.TryGetValue(id, out var existingExecutable))
                    {
                        string duplicatePath = GetRelativePathForLogging(directory, filePath);
                        string existingPath = GetRelativePathForLogging(directory, existingExecutable.Item2);
                        string typeName = typeof(TExecutable).Name;
                        // A Custom file replaces a non-Custom one; otherwise the earlier sorted
                        // file stays. For example, with A/x.json and Custom/x.json both using id
                        // intro, A sorts first, then the Custom file replaces it. Two Custom files
                        // keep the earlier one.
                        if (isCustom && !existingExecutable.Item3)
                        {
                            Debug.LogWarning(
                                $"[{nameof(ScriptUtility)}] Duplicate {typeName} ID '{id}' found in '{duplicatePath}'. Using Custom file instead of '{existingPath}'.");
                            parsedById[id] = (executable, filePath, true);
                        }
                        else
                        {
                            Debug.LogWarning(
                                $"[{nameof(ScriptUtility)}] Duplicate {typeName} ID '{id}' found in '{duplicatePath}'. Keeping existing file '{existingPath}'.");
                        }

                        continue;
                    }

                    parsedById[id] = (executable, filePath, isCustom);
                }

                SerializedDictionary<string, TExecutable> result = new();
                // Scripts are initialized only after duplicates are dropped, so only the kept
                // script for each id subscribes to its cue cards.
                foreach (var (id, parsedExecutable) in parsedById)
                {
                    if (parsedExecutable.Item1 is Script script)
                    {
                        script.Initialize();
                    }
                    result[id] = parsedExecutable.Item1;
                }

                return result;
            });
        }

        /// <summary>
        /// Uses reflection to read a public instance field named id in any letter case. A type
        /// without such a string field yields null, and its files are then skipped.
        /// </summary>
        private static string GetExecutableId(object executable)
        {
            FieldInfo idField = executable.GetType().GetField("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return idField?.GetValue(executable) as string;
        }

        /// <summary>
        /// For example, root Cues and file Cues/custom/a.json give the segments custom and a.json,
        /// so the file counts as Custom; a folder named CustomStuff does not.
        /// </summary>
        private static bool IsInCustomDirectory(string rootDirectory, string filePath)
        {
            string relativePath = GetRelativePathForLogging(rootDirectory, filePath);
            string[] segments = relativePath.Split(
                new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar },
                StringSplitOptions.RemoveEmptyEntries);

            foreach (string segment in segments)
            {
                if (string.Equals(segment, CustomSubdirectory, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Falls back to the full path if computing the relative one throws.
        /// </summary>
        private static string GetRelativePathForLogging(string rootDirectory, string filePath)
        {
            try
            {
                return Path.GetRelativePath(rootDirectory, filePath);
            }
            catch
            {
                return filePath;
            }
        }

        public async UniTask TriggerCueById(string data, int targetObjectId)
        {
            await TriggerByIdGeneric<Cue>(data, Path.Combine(ParentDirectory, CueSubdirectory), targetObjectId);
        }
        
        public async UniTask TriggerCueCardById(string data, int targetObjectId)
        {
            await TriggerByIdGeneric<CueCard>(data, Path.Combine(ParentDirectory, CueCardSubdirectory), targetObjectId);
        }
        
        public async UniTask TriggerScriptById(string data, int targetObjectId)
        {
            await TriggerByIdGeneric<Script>(data, Path.Combine(ParentDirectory, ScriptSubdirectory), targetObjectId);
        }
        
        /// <summary>
        /// data is JSON such as {"id":"intro"}. subdirectory only appears in error messages.
        /// </summary>
        private async UniTask TriggerByIdGeneric<TExecutable>(
            string data,
            string subdirectory,
            int targetObjectId) where TExecutable : class
        {
            try
            {
                if (!JsonHelper.TryDeserializeObject<TriggerCueOrCueCardByIdData>(data, out var deserializedData))
                {
                    Debug.LogError($"[{nameof(ScriptUtility)}] Failed to parse data: {data}");
                    return;
                }
                
                TExecutable executable = null;
                // Picks the cache by the type argument; any other type leaves executable null and
                // is reported as not found.
                if (typeof(TExecutable) == typeof(Cue))
                {
                    executable = cueCache.TryGetValue(deserializedData.id, out var cue) ? cue as TExecutable : null;
                }
                else if (typeof(TExecutable) == typeof(CueCard))
                {
                    executable = cueCardCache.TryGetValue(deserializedData.id, out var cueCard) ? cueCard as TExecutable : null;
                }
                else if (typeof(TExecutable) == typeof(Script))
                {
                    executable = scriptCache.TryGetValue(deserializedData.id, out var script) ? script as TExecutable : null;
                }

                if (executable == null)
                {
                    Debug.LogError($"[{nameof(ScriptUtility)}] No executable with ID '{deserializedData.id}' found in {subdirectory}.");
                    return;
                }
                
                // Awaits the matching Execute, so the caller resumes only when the cue, card or
                // script's own await chain completes.
                switch (executable)
                {
                    case Cue c: await c.Execute(targetObjectId); break;
                    case CueCard cc: await cc.Execute(targetObjectId); break;
                    case Script s: await s.Execute(targetObjectId); break;
                    default:
                        Debug.LogError($"[{nameof(ScriptUtility)}] No executable with ID '{deserializedData.id}' found in {subdirectory}.");
                        break;
                }
            }
            catch (Exception e)
            {
                // Parse, lookup and execution exceptions are logged, not rethrown, so the caller's
                // await completes normally.
                Debug.LogError($"[{nameof(ScriptUtility)}] Failed to execute Trigger By ID generic: {data}. Exception: {e}");
            }
        }

        /// <summary>
        /// Runs the cue card once per NPC that carries any listed label, awaiting each run in turn.
        /// The first matching label supplies the id, and break prevents a second run for an NPC
        /// with several labels. Unlike the Trigger-by-id methods, exceptions here reach the caller.
        /// </summary>
        public async UniTask TriggerCueCardOnLabeledCharacters(string data)
        {
            if (!JsonHelper.TryDeserializeObject(data, out TriggerCueCardOnLabeledCharactersCue deserializedData))
            {
                Debug.LogError($"[{nameof(ScriptUtility)}] Failed to parse Labeled Character Action cue: {data}");
                return;
            }

            if (GetNpcsProvider == null)
            {
                Debug.LogError($"[{nameof(ScriptUtility)}] No provider registered for NPCs.");
                return;
            }
            
            cueCardCache.TryGetValue(deserializedData.cueCardId, out CueCard cueCard);
            
            if (cueCard == null)
            {
                Debug.LogError($"[{nameof(ScriptUtility)}] No Cue Card with ID '{deserializedData.cueCardId}' found.");
                return;
            }
            
            // The provider is called at trigger time, so it returns the NPCs current at that
            // moment; null entries are skipped.
            INpc[] npcs = GetNpcsProvider();
            
            foreach (INpc npc in npcs)
            {
                if (npc == null) continue;
                
                foreach (string label in deserializedData.labels)
                {
                    if (npc.TryGetIdIfHasLabel(label, out int id))
                    {
                        await cueCard.Execute(id);
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// A special cue: No target, no identifier, no definition file, not reusable.
        /// Not an executable of its own because it's always in a cue card.
        /// Implemented in ScriptUtility for internal use.
        /// </summary>
        public async UniTask ExecuteWaitForSecondsCue(string data)
        {
            // For example, {"value":1.5} waits 1.5 seconds before the awaiting caller continues.
            if (!JsonHelper.TryDeserializeObject(data, out MultipurposeFloatValueCue deserializedData))
            {
                Debug.LogError($"[{nameof(ScriptUtility)}] Failed to parse Delay cue: {data}");
                return;
            }
            
            float interval = deserializedData.value;
            
            // if <= 0, behave like a fire-and-forget
            if (interval <= 0)
            {
                return;
            }
            
            await UniTask.Delay(TimeSpan.FromSeconds(interval));
        }

        /// <summary>
        /// Unknown ids return null instead of throwing.
        /// </summary>
        public Script GetScriptById(string id) => scriptCache.GetValueOrDefault(id);

        public Cue GetCueById(string id) => cueCache.GetValueOrDefault(id);

        public CueCard GetCueCardById(string id) => cueCardCache.GetValueOrDefault(id);

        /// <summary>
        /// Exposes the live dictionary, which each reload replaces.
        /// </summary>
        public SerializedDictionary<string, Script> ScriptCache => scriptCache;
    }
}
