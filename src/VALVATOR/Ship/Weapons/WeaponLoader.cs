/*
 * Builds a Weapon from its JSON config on request and hands it to the caller's callback. A
 * supplied callback is called exactly once: with the weapon, or with null when the file can't be
 * read or doesn't parse.
 */
using System;
using System.IO;
using deVoid.Utils;
using Template.Scripts.Utilities;
using UnityEngine;
using VALVATOR.Config;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Weapons;

namespace VALVATOR.Ship.Weapons
{
    // Answers RequestWeaponSignal with the weapon defined in <content pack>/Weapons/<id>.json (a WeaponConfig).
    public class WeaponLoader : MonoBehaviour
    {
        private const string ResourcesSubdirectory = "Weapons";

        private void Awake()
        {
            Signals.Get<RequestWeaponSignal>().AddListener(OnWeaponRequested);
        }

        private void OnDestroy()
        {
            Signals.Get<RequestWeaponSignal>().RemoveListener(OnWeaponRequested);
        }

        private void OnWeaponRequested(string weaponId, Action<Weapon> callback)
        {
            // For example, weaponId "laser" reads ContentPackPath/Weapons/laser.json.
            var filePath = Path.Combine(ConfigManager.ContentPackPath, ResourcesSubdirectory, $"{weaponId}.json");
            if (!FileUtilities.TryReadFromFile(filePath, out var json))
            {
                Debug.LogWarning($"[WeaponLoader] Unknown weapon: {weaponId}");
                callback?.Invoke(null);
                return;
            }

            if (!json.TryDeserializeObject<WeaponConfig>(out var config))
            {
                Debug.LogError($"[WeaponLoader] Failed to parse weapon data from file: {filePath}");
                callback?.Invoke(null);
                return;
            }

            // Every weapon gets a new default WeaponStyle; only the config comes from the file.
            callback?.Invoke(new Weapon(config, new WeaponStyle()));
        }
    }
}
