/*
 * Runs the example from the command line. It reads up to three optional positional arguments,
 * builds the scene on the chosen content pack, and attaches console loggers to the ship's
 * state-change signals. It then advances engine time for the given number of seconds and reports
 * how long it ran. The loggers must be attached before Engine.RunFor, or nothing raised while time
 * runs is printed.
 */
using System;
using System.Globalization;
using deVoid.Utils;
using UnityEngine;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.NPCs;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Ship.Inventory;

namespace Valvator.Example
{
    // The start: builds the scene on a content pack, runs the selected script and engine time, printing the log.
    // Arguments: [content pack folder (ContentPack/)] [script id (PlayerPrefs "Default Script Id", else Demo)] [seconds (60)]
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The arguments are positional, so a script id can only be given after a content pack,
            // and a duration only after both.
            string contentPack = args.Length > 0 ? args[0] : "ContentPack/";
            // A null id is passed on unchanged as ConfigManager.SelectedDefaultScriptId inside
            // Scene.Build.
            string scriptId = args.Length > 1 ? args[1] : null;
            // Parsing with the invariant culture makes "1.5" mean one and a half seconds under any
            // locale; text that is not a number throws here, before anything is built.
            float seconds = args.Length > 2 ? float.Parse(args[2], CultureInfo.InvariantCulture) : 60f;

            Scene.Build(contentPack, scriptId);
            // Scene.Build has already reset the engine and started the host by this point, so
            // changes raised during that start come before these listeners exist.
            PrintStateChanges();
            Engine.RunFor(seconds);
            Console.WriteLine($"[Example] Ran {seconds:0.#} s of engine time.");
            // The exit code is 0 whenever the run returns; failures surface as exceptions instead.
            return 0;
        }

        // What the screens would show: the state changes the ship's states raise.
        private static void PrintStateChanges()
        {
            Signals.Get<TimeRunningChangedSignal>().AddListener(running => Debug.Log($"[Example] Time running: {running}"));
            Signals.Get<CrewStationConnectedChangedSignal>().AddListener((_, station, value) => Debug.Log($"[Example] Station {station} connected: {value}"));
            Signals.Get<CrewStationLoginChangedSignal>().AddListener((_, station, value) => Debug.Log($"[Example] Station {station} logged in: {value}"));
            Signals.Get<CrewStationHealthChangedSignal>().AddListener((_, station, value) => Debug.Log($"[Example] Station {station} health: {value}"));
            Signals.Get<CrewStationOverlayChangedSignal>().AddListener((_, station, value) => Debug.Log($"[Example] Station {station} overlay: {value}"));
            Signals.Get<AlertLevelChangedSignal>().AddListener((_, level) => Debug.Log($"[Example] Alert level: {level}"));
            Signals.Get<StatusTextChangedSignal>().AddListener((_, text) => Debug.Log($"[Example] Status: {text}"));
            // Prints the slot's quantity against its capacity, for example 3/10.
            Signals.Get<InventoryState.InventorySlotAndItemChangedSignal>().AddListener((_, slot) => Debug.Log($"[Example] Inventory {slot.id}: {slot.quantity}/{slot.capacity}"));
            // P0 prints a fraction as a whole percentage, so 0.754 shows as 75 percent, with
            // spacing and sign placement following the current culture.
            Signals.Get<SystemHealthPercentChangedSignal>().AddListener((_, system, percent) => Debug.Log($"[Example] {system} health: {percent:P0}"));
            Signals.Get<SystemPowerPercentChangedSignal>().AddListener((_, system, percent) => Debug.Log($"[Example] {system} power: {percent:P0}"));
            Signals.Get<ReactorShowBlowoutWarningChangedSignal>().AddListener((_, warning) => Debug.Log($"[Example] Reactor blowout warning: {warning}"));
            Signals.Get<RepairSpeedChangedSignal>().AddListener((_, speed) => Debug.Log($"[Example] Repair speed: {speed}"));
            Signals.Get<MusicAlbumChangedSignal>().AddListener((_, album) => Debug.Log($"[Example] Music album: {album}"));
            Signals.Get<VolumeChangedSignal>().AddListener((_, parameter, volume) => Debug.Log($"[Example] Volume {parameter}: {volume}"));
            // The state arrives as a number and is cast to CharacterMotionStateEnum so its name is
            // printed; if no spawned object has the id, the ?. yields null and the position prints
            // empty.
            Signals.Get<CharacterMotionStateChangedSignal>().AddListener((id, state) => Debug.Log($"[Example] NPC {id} {(CharacterMotionStateEnum)state} at {SpawnedObject.GetSpawnedObjectById(id)?.transform.position}"));
            Signals.Get<CharacterDespawnedSignal>().AddListener(id => Debug.Log($"[Example] NPC {id} despawned"));
            Signals.Get<ControlCenterProgressChangedSignal>().AddListener((_, progress) => Debug.Log($"[Example] Special procedure progress: {progress:P0}"));
            Signals.Get<CharacterNameChangedSignal>().AddListener((id, name) => Debug.Log($"[Example] Character {id} name: {name}"));
            Signals.Get<AmmoChangedSignal>().AddListener((_, launcher, ammo) => Debug.Log($"[Example] Launcher {launcher} ammo: {ammo}"));
            // The 0 format rounds health to a whole number, so 87.6 prints as 88.
            Signals.Get<CharacterHealthChangedSignal>().AddListener((id, health) => Debug.Log($"[Example] Character {id} health: {health:0}"));
        }
    }
}
