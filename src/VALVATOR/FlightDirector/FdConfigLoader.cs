/*
 * MonoBehaviour that reads the config once in Start, synchronously from disk, then exposes it and
 * raises OnConfigLoaded.
 */
using System;
using System.IO;
using Template.Scripts.Utilities;
using UnityEngine;
using VALVATOR.Config;

namespace VALVATOR.FlightDirector
{
    // Loads the Flight Director config from the content pack's FlightDirector/FdConfig.json.
    public class FdConfigLoader : MonoBehaviour
    {
        private const string ConfigRelativePath = "FlightDirector/FdConfig.json";

        /// <summary>
        /// Stays null when the file is missing or cannot be parsed; no event fires in that case.
        /// </summary>
        public FdConfig FlightDirectorConfig { get; private set; }

        /// <summary>
        /// A handler added after Start has run is not called for that load.
        /// </summary>
        public event Action OnConfigLoaded;

        private void Start()
        {
            // If ContentPackPath is relative, as the default "ContentPack" is, File.Exists
            // resolves it against the process working directory.
            var path = Path.Combine(ConfigManager.ContentPackPath, ConfigRelativePath);
            if (!File.Exists(path))
            {
                Debug.LogError($"[FdConfigLoader] Config does not exist: {path}");
                return;
            }

            if (!File.ReadAllText(path).TryDeserializeObject(out FdConfig config))
            {
                Debug.LogError($"[FdConfigLoader] Failed to parse config: {path}");
                return;
            }

            FlightDirectorConfig = config;
            OnConfigLoaded?.Invoke();
        }
    }
}
