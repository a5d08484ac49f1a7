using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using deVoid.Utils;
using SpaceGraphicsToolkit.Cloud;
using SpaceGraphicsToolkit.Landscape;
using SpaceGraphicsToolkit.Ocean;
using SpaceGraphicsToolkit.Sky;
using UnityEngine;
using UnitySteer.Behaviors;
using Valvator.Example;
using VALVATOR.AddressableScripts;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.NPCs;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Scripting;
using Xunit;

namespace Valvator.Tests
{
    public class NpcTests
    {
        private static SpawnedObject Npc(int id) => SpawnedObject.GetSpawnedObjectById(id);
        private static Vector3 Pos(int id) => Npc(id).transform.position;
        private static CharacterMotionStateEnum State(int id) => Npc(id).NpcMotionState.CurrentMotionState;

        private static void Run(string type, object data, int target)
        {
            Cue.CreateAndExecute(type, data, target);
            Engine.Step();
        }

        // The Demo scene before its own frigate arrives (3 s); NPCs spawned here get ids 2, 3...
        private static int Spawn(string id, Vector3 position)
        {
            Run("Stage.SpawnCharacter", new { Id = id, Position = position }, 1);
            return SpawnedObject.AllSpawnedObjects.Max(o => o.Id);
        }

        // Cue cards that play a sound effect, as (target id, sound) pairs.
        private static List<(int, string)> Sounds()
        {
            var sounds = new List<(int, string)>();
            Signals.Get<PlaySoundEffectCommandSignal>().AddListener((id, data) => sounds.Add((id, data)));
            return sounds;
        }

        [Fact]
        public void NpcDemoSpawnsTwoConfiguredNpcsAndTheStageDespawnsThem()
        {
            using var log = new LogCapture();
            Scene.Build(Paths.ContentPack, "NpcDemo");
            var despawned = new List<int>();
            Signals.Get<CharacterDespawnedSignal>().AddListener(despawned.Add);
            Engine.RunFor(1.5f);

            Assert.Equal(1, SpawnedObject.GetPlayerShipId());
            var frigate = Npc(2);
            Assert.Equal(("Frigate", 40f), (frigate.CharacterState.CharacterName, frigate.CharacterState.Size));
            Assert.Equal((100f, 20f), (frigate.NpcHealthState.Health, frigate.NpcHealthState.Shields));
            Assert.Equal((CharacterMotionStateEnum.Meander, 0.5f, 2000f), (State(2), frigate.NpcMotionState.NormalizedSpeed, frigate.NpcMotionState.AggroRange));
            Assert.Equal(new[] { "PlayerShip" }, frigate.NpcAffiliationState.Enemies);
            var depot = Npc(3);
            Assert.Equal(("Depot", 300f, "Neutral"), (depot.CharacterState.CharacterName, depot.CharacterState.Size, depot.CharacterState.Classification));
            Assert.Equal(new Vector3(800, 0, 0), Pos(3));
            Assert.Equal(90f, depot.transform.rotation.eulerAngles.y, 1);
            Assert.False(depot.NpcMotionState.CanMove);
            Assert.True(log.Has("No character config for 'Dreadnought'"));

            var frigateModel = GameObject.Find("Frigate's Model");
            Run("Stage.DespawnCharacter", new { id = "Depot" }, 1);
            Run("Stage.DespawnCharacterInternal", new { }, 2);
            Assert.Equal(new[] { 3, 2 }, despawned);
            Assert.Null(Npc(2));
            Engine.Step();
            Assert.False(frigateModel);

            Spawn("Frigate", Vector3.zero);
            Spawn("Station", Vector3.one);
            Run("Stage.ClearStage", new { }, 1);
            Assert.Equal(new[] { 1 }, SpawnedObject.AllSpawnedObjects.Select(o => o.Id));
            Assert.Equal(4, despawned.Count);
        }

        [Fact]
        public void NpcDemoDrivesTheNpcsThroughGoToPointPatrolRamAndWarpOut()
        {
            using var log = new LogCapture();
            Scene.Build(Paths.ContentPack, "NpcDemo");
            var sounds = Sounds();
            var states = new List<CharacterMotionStateEnum>();
            Signals.Get<CharacterMotionStateChangedSignal>().AddListener((id, state) => { if (id == 2) states.Add((CharacterMotionStateEnum)state); });
            Engine.RunFor(1.9f);
            Assert.NotEqual(new Vector3(0, 0, 2500), Pos(2));

            Engine.RunFor(0.3f);
            var vehicle = Npc(2).GetComponentInChildren<AutonomousVehicle>();
            Assert.Equal((CharacterMotionStateEnum.GoToPoint, 100f, 0.5f), (State(2), vehicle.MaxSpeed, vehicle.TurnTime));
            Assert.True(log.Has("Failed to parse Character Set Motion State cue: {\"state\":\"Hover\"}"));
            Assert.True(Engine.RunUntil(() => State(2) == CharacterMotionStateEnum.HoldPosition, 12f));
            Assert.True(Vector3.Distance(Pos(2), new Vector3(0, 0, 1500)) < 2f);
            var held = Pos(2);
            Engine.RunFor(0.5f);
            Assert.Equal(held, Pos(2));

            Assert.True(Engine.RunUntil(() => Pos(2).x > 250f, 12f));
            Assert.True(Engine.RunUntil(() => Pos(2).x < -250f, 12f));
            Assert.Equal(CharacterMotionStateEnum.Patrol, State(2));

            Assert.True(Engine.RunUntil(() => sounds.Contains((1, "{\"id\":\"Impact\"}")), 20f));
            Assert.True(Pos(2).magnitude < 60f);

            var depot = Npc(3);
            Assert.True(depot.NpcMotionState.CanMove);
            Assert.Equal(CharacterMotionStateEnum.Meander, State(3));
            Assert.True(Vector3.Distance(Pos(3), new Vector3(800, 0, 0)) > 100f);
            Assert.True(log.Has("Unable to follow target with ID 99"));

            Assert.True(Engine.RunUntil(() => State(2) == CharacterMotionStateEnum.WarpOut, 20f));
            var start = Pos(2);
            Engine.RunFor(1.5f);
            Assert.True(Vector3.Distance(Pos(2), start) > 10000f);
            Assert.True(Engine.RunUntil(() => Npc(2) == null && Npc(3) == null, 2f));
            // The arrival at the point is reported once.
            Assert.Equal(new[] { "Meander", "GoToPoint", "HoldPosition", "Patrol", "Ram", "WarpOut" }, states.Select(s => s.ToString()));
        }

        [Fact]
        public void NpcFollowsATargetAndAttacksAnEnemyOnceItIsInAggroRange()
        {
            Scene.Build(Paths.ContentPack, "Demo");
            Engine.Step(2);
            int frigate = Spawn("Frigate", new Vector3(100000, 0, 0));
            int station = Spawn("Station", new Vector3(100000, 0, 1000));
            Run("Character.SetNormalizedSpeed", new { value = 1 }, frigate);
            Run("Character.SetMotionState", new { state = "Follow", Id = station }, frigate);
            Assert.True(Engine.RunUntil(() => Vector3.Distance(Pos(frigate), Pos(station)) < 60f, 15f));
            Assert.Equal(new Vector3(100000, 0, 1000), Pos(station));

            int raider = Spawn("Frigate", new Vector3(0, 0, 2500));
            Run("Character.SetNormalizedSpeed", new { value = 0 }, raider);
            Engine.RunFor(3f);
            Assert.Equal(CharacterMotionStateEnum.Meander, State(raider));
            Run("Character.SetAggroRange", new { value = 3000 }, raider);
            Assert.True(Engine.RunUntil(() => State(raider) == CharacterMotionStateEnum.AttackMotion, 1.5f));
            Assert.Equal(1, Npc(raider).NpcMotionState.TargetId);
            Run("Character.SetNormalizedSpeed", new { value = 1 }, raider);
            Assert.True(Engine.RunUntil(() => Pos(raider).magnitude < 700f, 40f));
        }

        [Theory]
        [InlineData("engines")]
        [InlineData("rooted")]
        [InlineData("towed")]
        public void NpcDoesNotMoveWhileRootedTowedOrWithoutEngines(string restraint)
        {
            Scene.Build(Paths.ContentPack, "Demo");
            Engine.Step(2);
            int frigate = Spawn("Frigate", new Vector3(100000, 0, 0));
            Run("Character.SetMotionState", new { state = "GoToPoint", Point = new Vector3(100000, 0, 2000) }, frigate);
            void Restrain(bool on)
            {
                // Nothing in the fragment sends the rooted/towed Commands: they run as Mirror runs a client's Command.
                var motion = Npc(frigate).NpcMotionState;
                if (restraint == "engines") Run("Character.SetEnginesPercent", new { value = on ? 0 : 1 }, frigate);
                else motion.GetType().GetMethod(restraint == "rooted" ? "CmdRooted" : "CmdSetBeingTowed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(motion, new object[] { frigate, on });
            }
            Engine.RunFor(2f);
            Restrain(true);
            var stopped = Pos(frigate);
            Engine.RunFor(3f);
            Assert.Equal(stopped, Pos(frigate));
            Restrain(false);
            Engine.RunFor(3f);
            Assert.True(Pos(frigate).z > stopped.z + 50f);
        }

        // Collisions arrive as the engine delivers them.
        private static void Collide(int id, int other, string message) =>
            Npc(id).gameObject.SendMessage(message, new Collision(Npc(other).gameObject));

        [Fact]
        public void BehaviourTriggersRunTheirCueCardsWithinCooldownAndMaximumCount()
        {
            Scene.Build(Paths.ContentPack, "Demo");
            Engine.Step(2);
            int frigate = Spawn("Frigate", new Vector3(100000, 0, 0));
            int station = Spawn("Station", new Vector3(100000, 0, 300));
            var sounds = Sounds();
            var impact = (station, "{\"id\":\"Impact\"}");
            float Health(int id) => Npc(id).NpcHealthState.Health;

            // Frigate: on ram arrival the ImpactEffect card runs on the target, once at most (cooldown 5 s from time 0).
            Engine.RunFor(3f);
            Run("Character.SetNormalizedSpeed", new { value = 1 }, frigate);
            Run("Character.SetMotionState", new { state = "Ram", Id = station }, frigate);
            Assert.True(Engine.RunUntil(() => sounds.Contains(impact), 10f));
            Run("Character.SetMotionState", new { state = "GoToPoint", Point = new Vector3(100000, 0, -400) }, frigate);
            Assert.True(Engine.RunUntil(() => State(frigate) == CharacterMotionStateEnum.HoldPosition, 15f));
            Run("Character.SetMotionState", new { state = "Ram", Id = station }, frigate);
            Assert.True(Engine.RunUntil(() => Vector3.Distance(Pos(frigate), Pos(station)) < 50f, 15f));
            Engine.Step(2);
            Assert.Single(sounds, impact);

            // Frigate: collision enter damages the other by 10, at most every 2 s.
            Collide(frigate, station, "OnCollisionEnter");
            Engine.Step();
            Collide(frigate, station, "OnCollisionEnter");
            Engine.Step();
            Assert.Equal(490f, Health(station));
            Engine.RunFor(2f);
            Collide(frigate, station, "OnCollisionEnter");
            Engine.Step();
            Assert.Equal(480f, Health(station));

            // Station: a ship staying docked is repaired by 5 at most every second; leaving plays one impact, once ever.
            Run("Character.ApplyDamage", new { value = 50 }, frigate);
            Assert.Equal(70f, Health(frigate));
            Collide(station, frigate, "OnCollisionStay");
            Engine.Step();
            Collide(station, frigate, "OnCollisionStay");
            Engine.Step();
            Assert.Equal(75f, Health(frigate));
            Engine.RunFor(1f);
            Collide(station, frigate, "OnCollisionStay");
            Engine.Step();
            Assert.Equal(80f, Health(frigate));
            Collide(station, frigate, "OnCollisionExit");
            Engine.RunFor(1f);
            Collide(station, frigate, "OnCollisionExit");
            Engine.Step();
            Assert.Equal(2, sounds.Count(s => s == impact));
        }

        [Fact]
        public void WeaponHitsWearShieldsThenHealthAndDeathRunsTheDiedCueCardAndHoldsPosition()
        {
            using var log = new LogCapture();
            Scene.Build(Paths.ContentPack, "Demo");
            Engine.Step(2);
            var sounds = Sounds();
            var died = new List<(int, bool)>();
            Signals.Get<CharacterAliveChangedSignal>().AddListener((id, alive) => died.Add((id, alive)));
            int frigate = Spawn("Frigate", new Vector3(100000, 0, 0));
            Engine.Step();
            Assert.Contains((frigate, "{\"id\":\"Click\"}"), sounds);

            var health = Npc(frigate).NpcHealthState;
            Run("Character.ApplyDamage", new { value = 30 }, frigate);
            Run("Character.ApplyDamage", new { value = "lots" }, frigate);
            Assert.Equal((0f, 90f, true), (health.Shields, health.Health, health.Alive));
            Assert.True(log.Has("[CharacterHealthBase] Failed to parse Apply Damage cue: {\"value\":\"lots\"}"));

            Run("Character.SetMotionState", new { state = "GoToPoint", Point = new Vector3(100000, 0, 2000) }, frigate);
            Engine.RunFor(2f);
            Run("Character.ApplyDamage", new { value = 200 }, frigate);
            Engine.Step();
            Assert.Equal((0f, false), (health.Health, health.Alive));
            Assert.Equal(new[] { (frigate, false) }, died);
            Assert.Contains((frigate, "{\"id\":\"Explosion\"}"), sounds);
            Assert.Equal(CharacterMotionStateEnum.HoldPosition, State(frigate));
            var wreck = Pos(frigate);
            Engine.RunFor(2f);
            Assert.Equal(wreck, Pos(frigate));
        }

        [Fact]
        public void ModelIsFittedToTheCharacterSizeWithItsTrailsFollowsSmoothlyAndPlaysTheDeathEffect()
        {
            Scene.Build(Paths.ContentPack, "Demo");
            Engine.Step(2);
            // The content pack's models as Unity's asset catalogue would hold them: a 2x1x4 hull with one trail, and a planet.
            var hull = Engine.CreatePrefab("Frigate");
            hull.Child<MeshRenderer>("Hull").transform.localScale = new Vector3(2, 1, 4);
            var trail = hull.Child<TrailRenderer>("Exhaust");
            var explosion = Engine.CreatePrefab("Explosion");
            hull.Add<NpcAppearanceController>().Wire("deathEffectPrefab", explosion)
                .Wire("trailsByExhaustStyle", new AYellowpaper.SerializedCollections.SerializedDictionary<string, List<TrailRenderer>> { ["Ion"] = new() { trail } });
            var planet = Engine.CreatePrefab("Station");
            planet.Add<SgtSphereLandscape>().Radius = 10;
            planet.Add<SgtSky>().Height = 2;
            var cloud = planet.Add<SgtCloud>();
            (cloud.OuterRadius, cloud.InnerRadius) = (12, 11);
            planet.Add<SgtOcean>();
            Scene.Get<ModelLoader>().Wire("models", new List<GameObject> { hull, planet });

            int frigate = Spawn("Frigate", new Vector3(100000, 0, 0));
            Engine.Step();
            var container = GameObject.Find("Frigate's Model").transform;
            Assert.Null(container.parent);
            var model = container.GetComponentInChildren<NpcAppearanceController>();
            Vector3 HullSize() => model.transform.Find("Hull").lossyScale;
            // Fitted to the unit box as the hull's world box fell (the frigate has begun to turn), then scaled by size 40.
            Assert.InRange(HullSize().z, 40f, 41f);
            Assert.Equal(HullSize().x, HullSize().z / 2, 3);
            var exhaust = model.GetComponentInChildren<TrailRenderer>();
            Assert.False(exhaust.emitting);
            Assert.Equal(HullSize().z / 4, exhaust.widthMultiplier, 3);
            Engine.RunFor(0.6f);
            Assert.True(exhaust.enabled && exhaust.emitting);
            Run("Character.SetSize", new { value = 80 }, frigate);
            Assert.InRange(HullSize().z, 80f, 82f);
            Assert.Equal(HullSize().z / 4, exhaust.widthMultiplier, 3);

            Run("Character.SetNormalizedSpeed", new { value = 1 }, frigate);
            Run("Character.SetMotionState", new { state = "GoToPoint", Point = new Vector3(100000, 0, 2000) }, frigate);
            Engine.RunFor(3f);
            float lag = Vector3.Distance(container.position, Pos(frigate));
            Assert.InRange(lag, 1f, 20f);
            Run("Character.SetMotionState", new { state = "HoldPosition" }, frigate);
            Engine.RunFor(2f);
            Assert.True(Vector3.Distance(container.position, Pos(frigate)) < 0.1f);

            Run("Character.ApplyDamage", new { value = 500 }, frigate);
            Engine.Step();
            Assert.False(model.gameObject.activeSelf);
            var blast = Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Single(t => t.name.StartsWith("Explosion"));
            Assert.Equal(Vector3.one * 80, blast.localScale);

            Run("Stage.SpawnCharacter", new { Id = "Station", Overrides = new { Size = 300 } }, 1);
            var world = GameObject.Find("Outpost's Model");
            Assert.Equal(150f, world.GetComponentInChildren<SgtSphereLandscape>().Radius);
            var sky = world.GetComponentInChildren<SgtSky>();
            Assert.Equal((150f, 30f), (sky.InnerMeshRadius, sky.Height));
            Assert.Equal((180f, 165f), (world.GetComponentInChildren<SgtCloud>().OuterRadius, world.GetComponentInChildren<SgtCloud>().InnerRadius));
            Assert.Equal(150f, world.GetComponentInChildren<SgtOcean>().Radius);
        }

        [Fact]
        public void LabeledCueCardsRunOnTheNpcsCarryingTheLabel()
        {
            Scene.Build(Paths.ContentPack, "Demo");
            Engine.RunFor(3.2f);
            int station = Spawn("Station", new Vector3(5000, 0, 0));
            Run("Scripts.TriggerCueCardOnLabeledCharacters", new { labels = new[] { "Neutral" }, cueCardId = "NpcDemoUndock" }, 1);
            Engine.Step();
            Assert.Equal((true, 500f), (Npc(station).NpcMotionState.CanMove, Npc(station).NpcMotionState.AggroRange));
            Assert.Equal("Frigate", Npc(2).CharacterState.CharacterName);
            Assert.Equal(2000f, Npc(2).NpcMotionState.AggroRange);
        }
    }
}
