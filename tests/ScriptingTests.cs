/*
 * These tests cover how scripts, cue cards and cues are loaded from a content pack and then run.
 * They check the start-up load, the order cards run in and their auto-advance, reordering, labeled
 * cards that run once per NPC, cue dispatch to command signals, how duplicate ids are resolved and
 * which game events trigger which cards. Sent<T> records what reaches one command signal while it
 * lives. Write and Card build content-pack files in temporary folders, which the tests point the
 * loader at or copy the pack into.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using deVoid.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valvator.Example;
using VALVATOR.Config;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.FlightDirector.UI.Dashboard;
using VALVATOR.NPCs;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Scripting;
using VALVATOR.Setup;
using VALVATOR.Ship.Alerts;
using Xunit;

namespace Valvator.Tests
{
    public class ScriptingTests
    {
        /// <summary>
        /// Peek reads the status state's "status" field, which is the text the last status cue set.
        /// </summary>
        private static string Status => (string)Scene.Get<StatusState>().Peek("status");

        /// <summary>
        /// Id 1 is the player ship and is skipped; names come out in spawn order.
        /// </summary>
        private static IEnumerable<string> NpcNames =>
            SpawnedObject.AllSpawnedObjects.Where(o => o.Id > 1).OrderBy(o => o.Id).Select(o => o.CharacterState.CharacterName);

        // Records what a cue sends through a command signal: (target id, data's "value").
        private sealed class Sent<T> : IDisposable where T : ASignal<int, string>, new()
        {
            public readonly List<(int id, string value)> Items = new();
            /// <summary>
            /// Subscribing in the constructor and removing in Dispose limits recording to the using
            /// block it is created in.
            /// </summary>
            public Sent() => Signals.Get<T>().AddListener(On);
            /// <summary>
            /// Only the data's "value" field is kept, as a string, paired with the cue's target id.
            /// </summary>
            private void On(int id, string data) => Items.Add((id, (string)JObject.Parse(data)["value"]));
            public void Dispose() => Signals.Get<T>().RemoveListener(On);
        }

        private static void Write(string root, string path, string json)
        {
            path = Path.Combine(root, path);
            // Parent folders are created first, so nested paths such as
            // Scripting/CueCards/Custom/... can be written in one call.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, json);
        }

        /// <summary>
        /// Card("Zeta", "custom") yields a card with id Zeta, label custom and one cue setting the
        /// status text to "x".
        /// </summary>
        private static string Card(string id, string label, string status = "x") =>
            $"{{\"id\":\"{id}\",\"label\":\"{label}\",\"cues\":[{{\"type\":\"Alerts.SetStatusText\",\"data\":{{\"value\":\"{status}\"}}}}]}}";

        [Fact]
        public void TheStartLoadsTheContentPackScriptsAndReportsAMissingScript()
        {
            using var log = new LogCapture();
            Scene.Build(Paths.ContentPack, "ScriptingDemo");
            Engine.RunFor(0.5f);
            var scripts = ScriptUtility.Instance;
            Assert.True(log.Has("[ShipSetup] Running script 'Scripting demo' (ScriptingDemo)."));
            Assert.Equal("Status (Custom)", scripts.GetCueCardById("ScriptingStatus").label);
            Assert.Equal("Alerts.SetAlertLevel", scripts.GetCueById("RedAlert").type);

            ConfigLoadStatus reloaded = null;
            scripts.OnScriptsReloaded += s => reloaded = s;
            var load = ConfigManager.RequestScriptConfigLoad("NoSuchScript").AsTask();
            var joined = scripts.LoadScripts().AsTask(); // asked for while the first load runs: joins it
            Assert.True(Engine.RunUntil(() => load.IsCompleted && joined.IsCompleted, 5f));
            // Both callers and the reload event receive the same status object, showing the second
            // request joined the first load rather than starting another.
            Assert.Same(load.Result, reloaded);
            Assert.Same(load.Result, joined.Result);
            Assert.False(reloaded.ready);
            Assert.Equal(new[] { "Script (NoSuchScript) not found." }, reloaded.errors);
        }

        [Fact]
        public void AScriptRunsItsCardsInOrderAndAutoAdvancesToTheLast()
        {
            using var log = new LogCapture();
            Scene.Build(Paths.ContentPack, "ScriptingDemo");
            using var status = new Sent<SetStatusTextCommandSignal>();
            Engine.RunFor(1f);
            Assert.Equal("Red", Scene.Get<AlertsState>().Peek("alertLevel"));
            Assert.Equal("Status from the Custom card", Status);
            Engine.RunFor(3f);
            Assert.Equal(new[] { "Status from the Custom card", "Waited 2 seconds", "Scripting demo done" }, status.Items.Select(s => s.value));
            Assert.Equal("Scripting demo done", Status);
            // The missing card id is logged as the only error, and the script still runs through
            // to its last card.
            Assert.True(log.Has("[ScriptUtility] No executable with ID 'ScriptingNoSuchCard' found in Scripting/CueCards."));
            Assert.Single(log.Errors);
        }

        [Fact]
        public void ReorderedCardsAndCuesRunInTheNewOrderAndOutOfRangeMovesDoNothing()
        {
            Scene.Build(Paths.ContentPack, "ScriptingDemo");
            Engine.RunFor(4f);
            var script = ScriptUtility.Instance.GetScriptById("ScriptingDemo");
            // Moving index 2 to 0 turns Start, Labels, End into End, Start, Labels; moves from 0
            // to 3 and from -1 leave the order unchanged.
            script.ReorderCueCards(2, 0);
            script.ReorderCueCards(0, 3);
            script.ReorderCueCards(-1, 1);
            var start = script.cueCards[1];
            // Moving cue 7 to 6 swaps the two, putting the wait at index 7; the move from 8 to 0
            // must leave it there.
            start.ReorderCues(7, 6);
            start.ReorderCues(8, 0);
            Assert.Equal(new[] { "ScriptingEnd", "ScriptingStart", "ScriptingLabels" }, script.cueCards.Select(c => c.id));
            Assert.Equal("Scripts.WaitForSeconds", start.cues[7].type);

            using var status = new Sent<SetStatusTextCommandSignal>();
            Cue.CreateAndExecute(CueType.ScriptsTriggerScriptFromFile, new TriggerCueOrCueCardByIdData { id = "ScriptingDemo" }, 1);
            Engine.RunFor(1.5f);
            // With End first its status comes first, and the 3 s that follow add nothing, so the
            // last card does not advance further.
            Assert.Equal(new[] { "Scripting demo done", "Status from the Custom card", "Waited 2 seconds" }, status.Items.Select(s => s.value));
            Engine.RunFor(3f);
            Assert.Equal(3, status.Items.Count);
        }

        [Fact]
        public void ALabeledCardRunsOnceForEachNpcWithALabelAfterTheWait()
        {
            Scene.Build(Paths.ContentPack, "ScriptingDemo");
            using var names = new Sent<CharacterSetNameCommandSignal>();
            Engine.RunFor(1.5f);
            Assert.Equal(new[] { "Frigate", "Frigate", "Outpost" }, NpcNames);
            // The labeled card has not run at 1.5 s; by 2.5 s it has renamed the two frigates, ids
            // 2 and 3, but not the Outpost.
            Assert.Empty(names.Items);
            Engine.RunFor(1f);
            Assert.Equal(new[] { (2, "Marked hostile"), (3, "Marked hostile") }, names.Items);
            Assert.Equal(new[] { "Marked hostile", "Marked hostile", "Outpost" }, NpcNames);
        }

        [Fact]
        public void ACueSendsItsTypesCommandSignalAndAnUnmappedTypeOnlyWarns()
        {
            Scene.Build(Paths.ContentPack, "ScriptingDemo");
            Engine.RunFor(4f);
            using var log = new LogCapture();
            using var status = new Sent<SetStatusTextCommandSignal>();
            // Target 7 need not be a spawned object for a status cue; the signal carries whatever
            // id the cue was given.
            new Cue { type = "Alerts.SetStatusText", data = "{\"value\":\"Direct\"}" }.Execute(7).Forget();
            Cue.CreateAndExecute("Alerts.SetAlertLevel", new { value = "Green" }, 1);
            Cue.CreateAndExecute("Stage.SetTimeRunning", new { value = false }, 0);
            Cue.CreateAndExecute("Helm.SetThrottle", new { value = 1f }, 1);
            Engine.Step(2);
            Assert.Equal(new[] { (7, "Direct") }, status.Items);
            Assert.Equal("Green", Scene.Get<AlertsState>().Peek("alertLevel"));
            Assert.False(TimeState.TimeRunning);
            // An unmapped cue type is logged as a warning, and the test then requires that no
            // error was logged.
            Assert.True(log.Has("[Cue] No receiver for cue type 'Helm.SetThrottle'"));
            Assert.Empty(log.Errors);
        }

        [Fact]
        public void DuplicateIdsKeepTheFirstFileUnlessAnotherIsInACustomFolder()
        {
            Scene.Build(Paths.ContentPack, "ScriptingDemo");
            Engine.RunFor(0.5f);
            var dir = Directory.CreateTempSubdirectory("valvator-scripting-").FullName;
            Write(dir, "Scripting/Cues/A.json", "{\"id\":\"Dup\",\"type\":\"A\"}");
            Write(dir, "Scripting/Cues/B.json", "{\"id\":\"Dup\",\"type\":\"B\"}");
            Write(dir, "Scripting/CueCards/A.json", Card("Card", "shipped"));
            Write(dir, "Scripting/CueCards/custom/Card.json", Card("Card", "custom"));
            // Card resolves to the "custom" folder copy even with a lowercase folder name, and
            // Zeta to the Custom one whichever file comes first; both duplicate Cue files and both
            // duplicate Scripts keep the first.
            Write(dir, "Scripting/CueCards/Custom/Zeta.json", Card("Zeta", "custom"));
            Write(dir, "Scripting/CueCards/Zeta.json", Card("Zeta", "shipped"));
            Write(dir, "Scripting/Scripts/Custom/One.json", "{\"id\":\"One\",\"label\":\"first\"}");
            Write(dir, "Scripting/Scripts/Custom/Two.json", "{\"id\":\"One\",\"label\":\"second\"}");
            ConfigManager.ContentPackPath = dir;

            var scripts = ScriptUtility.Instance;
            var load = scripts.LoadScripts("One").AsTask();
            Assert.True(Engine.RunUntil(() => load.IsCompleted, 5f));
            // The folder can go once loading ends, since the checks read the loaded objects and
            // not the files.
            Directory.Delete(dir, true);
            Assert.Equal(("first", true), (load.Result.uiString, load.Result.ready));
            Assert.Equal("A", scripts.GetCueById("Dup").type);
            Assert.Equal("custom", scripts.GetCueCardById("Card").label);
            Assert.Equal("custom", scripts.GetCueCardById("Zeta").label);
            // Pointing ContentPackPath at the temp folder means the demo pack's cards are no
            // longer loaded.
            Assert.Null(scripts.GetCueCardById("ScriptingStatus"));
        }

        // Each caller's trigger data reaches the card it names: Custom probe cards report (target id, card id).
        [Fact]
        public void EveryCallersTriggerDataRunsTheCardItNames()
        {
            string[] probes = { "SpecialProcedureStarted", "SpecialProcedureCompleted", "ProcedureReward", "NpcSpawned", "CollisionDamage",
                "RamArrived", "ShipDamageSoundEffect", "CameraShake", "BlowoutReactor", "DamageRandomSystem25" };
            var dir = Paths.CopyContentPack("ScriptingTestsPack");
            foreach (var id in probes)
            {
                // Each probe card sets the status to its own id, so a recorded item reads (target
                // id, card id).
                Write(dir, $"Scripting/CueCards/Custom/{id}.json", Card(id, "probe", id));
            }
            var frigate = JObject.Parse(File.ReadAllText(Path.Combine(dir, "Characters/Frigate.json")));
            frigate["behavior"]["onRamArrivedOther"] = JObject.FromObject(new { cueCardIds = new[] { "RamArrived" } });
            // A zero cooldown lets the direct OnRamArrived call below fire even though the
            // frigate's usual cooldown would still be running at 4 s.
            frigate["behavior"]["RamArrivedCooldown"] = 0;
            Write(dir, "Characters/Frigate.json", frigate.ToString());

            var scene = Scene.Build(dir, "Demo");
            using var sent = new Sent<SetStatusTextCommandSignal>();
            Engine.RunFor(4f);
            var npc = SpawnedObject.GetSpawnedObjectById(2);
            npc.gameObject.SendMessage("OnCollisionEnter", new Collision(scene.Ship));
            npc.GetComponent<MotionBehaviorHandler>().OnRamArrived(SpawnedObject.GetSpawnedObjectById(1));
            Cue.CreateAndExecute("Character.ApplyDamage", new { value = 500f }, 1);
            Cue.CreateAndExecute("Systems.BlowoutReactor", new { value = true }, 1);
            Cue.CreateAndExecute("ControlCenter.CompleteSpecialProcedure", new { }, 1);
            ((Button)Scene.Get<FdSystemsUi>().Peek("damageRandomSystemButton")).OnPointerClick(new PointerEventData(null));
            Engine.RunFor(2.5f);
            Directory.Delete(dir, true);

            // Only NpcSpawned runs on the NPC, id 2; every other probe runs on the ship, id 1.
            // Extra recorded items do not fail the check.
            var expected = probes.Select(id => (id == "NpcSpawned" ? 2 : 1, id)).ToHashSet();
            Assert.Empty(expected.Except(sent.Items));
        }
    }
}
