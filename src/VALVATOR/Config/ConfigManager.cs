/*
 * Static entry point for content config: it holds the content pack path and the chosen default
 * script id, and forwards script config loads to whatever handler has subscribed, awaiting its
 * status.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using VALVATOR.CoreTypes;

namespace VALVATOR.Config
{
    public static class ConfigManager
    {
        private static string _selectedDefaultScriptId;

        public static string ContentPackPath { get; set; } = "ContentPack";

        public static string SelectedDefaultScriptId
        {
            // A value set in code wins; until then the id is read from PlayerPrefs on each get,
            // falling back to the constant default.
            get => _selectedDefaultScriptId ?? PlayerPrefs.GetString(PlayerPrefsConstants.DefaultScriptIdKey, PlayerPrefsConstants.DefaultScriptFallbackValue);
            set => _selectedDefaultScriptId = value;
        }

        public static event Func<string, UniTask<ConfigLoadStatus>> OnRequestScriptConfigLoad;

        public static async UniTask<ConfigLoadStatus> RequestScriptConfigLoad(string defaultScriptId = null)
        {
            if (OnRequestScriptConfigLoad == null)
            {
                Debug.LogError("[ConfigManager] No handler for script config load.");
                // With no subscriber the request fails at once: ready stays false and one error is
                // listed.
                return new ConfigLoadStatus { errors = { "No script loader." } };
            }

            // With several subscribers, a multicast Func awaits only the last handler's task.
            return await OnRequestScriptConfigLoad(defaultScriptId ?? SelectedDefaultScriptId);
        }
    }
}
