/*
 * Fills a searchable combo box with the subfolders of a content-pack directory and turns the
 * user's pick into a cue aimed at the assigned ship. Subclasses supply the folder, log tag, cue
 * type, cue payload and change signal through the virtual properties. The base auto-properties
 * return null, so the class only works through a subclass. Awake wires up the combo box and the
 * signal, and Start launches the asynchronous folder scan. The signal handler keeps the box in
 * step with changes made elsewhere.
 */
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using VALVATOR.Audio;
using VALVATOR.Scripting;
using EditorAttributes;
using deVoid.Utils;
using VALVATOR.Config;
using VALVATOR.CoreTypes;
using VALVATOR.Scripting.Cues;
using Template.Scripts.Utilities;
using UnityEngine;
using UnityEngine.UI.Extensions;
using ZLinq;

namespace VALVATOR.FlightDirector.UI.Dashboard
{
    public class FdMusicAndSkyboxUiBase : MonoBehaviour
    {
        [SerializeField]
        protected AssignedShip assignedShip;

        [SerializeField]
        private AutoCompleteComboBoxModified comboBox;

        [SerializeField]
        [Space(10)]
        [ReadOnly]
        private List<string> items;

        /// <summary>
        /// Written just before the cue is built, so a DataObject override that reads it sees the
        /// new pick.
        /// </summary>
        protected string SelectedItem;
        protected virtual string ResourcesSubdirectory { get; }
        protected virtual string ClassName { get; }
        protected virtual string TargetCueType { get; }
        protected virtual ASignal<int, string> TargetSignal { get; }
        protected virtual object DataObject { get; }

        protected virtual void Awake()
        {
            comboBox.OnItemSelected.AddListener(OnItemSelected);
            // TargetSignal must already return a non-null signal when Awake runs; OnDestroy
            // removes this subscription again.
            TargetSignal.AddListener(OnItemChanged);
        }

        protected virtual void OnDestroy()
        {
            comboBox.OnItemSelected.RemoveListener(OnItemSelected);
            TargetSignal.RemoveListener(OnItemChanged);
        }

        private void Start()
        {
            LoadItemList().Forget();
        }

        private void OnItemSelected(string item)
        {
            // Null or empty selections are dropped, so no cue is sent with a blank value.
            if (string.IsNullOrEmpty(item))
            {
                return;
            }

            SelectedItem = item;
            // DataObject is read here, after SelectedItem has been updated; the cue targets the
            // assigned ship's Id.
            Cue.CreateAndExecute(TargetCueType, DataObject, assignedShip.Id);
        }

        private async UniTaskVoid LoadItemList()
        {
            var itemFolder = Path.Combine(ConfigManager.ContentPackPath, FileUtilities.NormalizePathSeparators(ResourcesSubdirectory));

            // A missing folder only logs an error; items keeps its serialized contents and the
            // combo box is not touched.
            if (!Directory.Exists(itemFolder))
            {
                Debug.LogError($"[{ClassName}] Folder does not exist: {itemFolder}");

                return;
            }

            try
            {
                // Scan the filesystem on a background thread to avoid blocking the main thread
                var allSubfolders = await UniTask.RunOnThreadPool(() =>
                {
                    var subfolders = Directory.GetDirectories(itemFolder, "*", SearchOption.AllDirectories);
                    var nonEmptyFolders = new List<string>(subfolders.Length);

                    foreach (var folder in subfolders)
                    {
                        // Only folders with at least one file directly inside are kept. A folder
                        // holding only subfolders is skipped, though its nested folders can still
                        // be listed.
                        if (Directory.GetFiles(folder, "*", SearchOption.TopDirectoryOnly).Length > 0)
                        {
                            nonEmptyFolders.Add(folder);
                        }
                    }

                    return nonEmptyFolders.ToArray();
                });

                // Marshal UI updates back to the main thread
                await UniTask.SwitchToMainThread();

                // ZLinq: stay in the deferred ValueEnumerable chain through sorting; allocate once at the end.
                var allSubfolderDirsRelative = allSubfolders
                    .AsValueEnumerable()
                    .Select(f => f.Replace(itemFolder, ""))
                    .Select(f => f.Replace("\\", "/"))
                    .ToList();

                // Both groups sort by ordinal comparison that ignores letter case, so "jazz" and
                // "Jazz" compare equal.
                var ordinalComparer = System.StringComparer.OrdinalIgnoreCase;

                var topLevel = allSubfolderDirsRelative
                    .AsValueEnumerable()
                    .Where(f => !f.Contains("/"))
                    .OrderBy(f => f, ordinalComparer);
                var categorized = allSubfolderDirsRelative
                    .AsValueEnumerable()
                    .Where(f => f.Contains("/"))
                    .OrderBy(f => f, ordinalComparer);

                // Entries with no slash in their relative path come first and nested ones follow,
                // e.g. [Rock/Live, jazz, Ambient] becomes [Ambient, jazz, Rock/Live].
                items = topLevel.Concat(categorized).ToList();

                // Runs on the main thread after the switch above, because it touches the combo
                // box.
                OnItemsLoaded();
            }
            catch (IOException ex)
            {
                // IO and access errors thrown inside the background scan surface here through the
                // await and are only logged.
                Debug.LogError($"[{ClassName}] Could not load folder: IOException - {ex.Message}");
            }
            catch (System.UnauthorizedAccessException ex)
            {
                Debug.LogError($"[{ClassName}] Could not load folder: UnauthorizedAccessException - {ex.Message}");
            }
        }

        private void OnItemsLoaded()
        {
            comboBox.SetAvailableOptions(items);
        }

        private void OnItemChanged(int objectId, string value)
        {
            // Changes reported for other ships are ignored.
            if (assignedShip.Id != objectId)
            {
                return;
            }
            // Shows the new value without going through OnItemSelected, so no further cue is
            // issued.
            comboBox.SetValueWithoutNotify(value);
        }
    }
}
