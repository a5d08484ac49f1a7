/*
 * These xUnit tests build content-pack scenes, drive NPCs by executing cues and sending collision
 * messages, then step the engine and check positions, motion states, health and the signals
 * raised. Small helpers cover the common steps. Run executes a cue against a target id and steps
 * one frame so the next assertion sees its effect. Go packs a motion-state cue, and Spawn adds a
 * character and returns its id. Sounds records the play-sound signal as "target clip" strings. Ids
 * follow spawn order: the player ship is 1 and NPCs take 2, 3 and up, which the tests rely on when
 * they read objects by number.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AYellowpaper.SerializedCollections;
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
using M = VALVATOR.NPCs.CharacterMotionStateEnum;

namespace Valvator.Tests
{
    public class NpcTests
    {
        /// <summary>
        /// The lookup yields null once an object has been despawned, which the warp-out test waits
        /// for.
        /// </summary>
        private static SpawnedObject Npc(int id) => SpawnedObject.GetSpawnedObjectById(id);
        private static Vector3 Pos(int id) => Npc(id).transform.position;
        private static M State(int id) => Npc(id).NpcMotionState.CurrentMotionState;
        private static float Health(int id) => Npc(id).NpcHealthState.Health;

        /// <summary>
        /// Stepping one frame after the cue makes its effect visible to the caller's next read;
        /// stage cues are sent with target 1, the player ship.
        /// </summary>
        private static void Run(string type, object data, int target)
        {
            Cue.CreateAndExecute(type, data, target);
            Engine.Step();
        }

        /// <summary>
        /// The anonymous object carries the state name, an optional point and an optional target
        /// Id; leaving target null sends no follow target.
        /// </summary>
        private static void Go(int id, string state, object point = null, int? target = null) =>
            Run("Character.SetMotionState", new { state, Point = point, Id = target }, id);

        // Delivered as the engine delivers a collision.
        private static void Collide(int id, int other, string message)
        {
            Npc(id).gameObject.SendMessage(message, new Collision(Npc(other).gameObject));
            Engine.Step();
        }

        // The Demo scene before its own frigate arrives (3 s): NPCs spawned here get ids 2, 3...
        private static void Demo()
        {
            Scene.Build(Paths.ContentPack, "Demo");
            Engine.Step(2);
        }

        private static int Spawn(string id, float x, float z = 0)
        {
            Run("Stage.SpawnCharacter", new { Id = id, Position = new Vector3(x, 0, z) }, 1);
            // The new object is taken to be the one with the highest id, so ids must grow with
            // each spawn; if the spawn does not happen, this returns the previous highest id.
            return SpawnedObject.AllSpawnedObjects.Max(o => o.Id);
        }

        // The sound-effect cues that cue cards run, as "target sound".
        private static List<string> Sounds()
        {
            var sounds = new List<string>();
            // Data is a JSON string, and splitting on quotes puts the first key's value at index
            // 3: {"clip":"Impact"} gives "{", "clip", ":", "Impact", "}", so the entry becomes "5
            // Impact" for target 5.
            Signals.Get<PlaySoundEffectCommandSignal>().AddListener((id, data) => sounds.Add($"{id} {data.Split('"')[3]}"));
            return sounds;
        }

        [Fact]
        public void NpcDemoSpawnsTwoConfiguredNpcsAndTheStageDespawnsThem()
        {
            using var log = new LogCapture();
            Scene.Build(Paths.ContentPack, "NpcDemo");
            var despawned = new List<int>();
            Signals.Get<CharacterDespawnedSignal>().AddListener(despawned.Add);
            // Three frames in, the depot still sits far out on negative x; only after the next 1.5
            // s is it at its configured place.
            Engine.Step(3);
            Assert.True(Pos(3).x < -90000f);
            Engine.RunFor(1.5f);

            Assert.Equal(1, SpawnedObject.GetPlayerShipId());
            var frigate = Npc(2);
            Assert.Equal(("Frigate", 100f, 20f), (frigate.CharacterState.CharacterName, frigate.NpcHealthState.Health, frigate.NpcHealthState.Shields));
            Assert.Equal((M.Meander, 0.5f, 2000f), (State(2), frigate.NpcMotionState.NormalizedSpeed, frigate.NpcMotionState.AggroRange));
            var depot = Npc(3);
            Assert.Equal(("Depot", 300f, false), (depot.CharacterState.CharacterName, depot.CharacterState.Size, depot.NpcMotionState.CanMove));
            Assert.Equal(new Vector3(800, 0, 0), Pos(3));
            Assert.Equal(90f, depot.transform.rotation.eulerAngles.y, 1);
            // A character id without config is logged rather than thrown, and the scene still
            // spawns the two configured NPCs.
            Assert.True(log.Has("No character config for 'Dreadnought'"));

            // The model is fetched before despawning so the check below can use Unity's overloaded
            // bool, which is false for a destroyed object.
            var model = GameObject.Find("Frigate's Model");
            // One despawn names the config id "Depot" and is sent via the ship; the internal one
            // targets NPC 2 itself with empty data, giving the order 3 then 2.
            Run("Stage.DespawnCharacter", new { id = "Depot" }, 1);
            Run("Stage.DespawnCharacterInternal", new { }, 2);
            Assert.Equal(new[] { 3, 2 }, despawned);
            Assert.False(model);
            Spawn("Frigate", 0);
            Spawn("Station", 1);
            // Clearing leaves only the player ship, so the count grows from 2 to 4 with the two
            // NPCs spawned just above.
            Run("Stage.ClearStage", new { }, 1);
            Assert.Equal(new[] { 1 }, SpawnedObject.AllSpawnedObjects.Select(o => o.Id));
            Assert.Equal(4, despawned.Count);
        }

        [Fact]
        public void NpcDemoDrivesTheLabeledNpcsThroughGoToPointPatrolRamAndWarpOut()
        {
            using var log = new LogCapture();
            Scene.Build(Paths.ContentPack, "NpcDemo");
            var sounds = Sounds();
            var states = new List<M>();
            Signals.Get<CharacterMotionStateChangedSignal>().AddListener((id, state) => { if (id == 2) states.Add((M)state); });
            // At 1.9 s the frigate has left (0, 0, 2500), yet the GoToPoint check only holds 0.3 s
            // later.
            Engine.RunFor(1.9f);
            Assert.NotEqual(new Vector3(0, 0, 2500), Pos(2));

            Engine.RunFor(0.3f);
            var vehicle = Npc(2).GetComponentInChildren<AutonomousVehicle>();
            Assert.Equal((M.GoToPoint, 100f, 0.5f), (State(2), vehicle.MaxSpeed, vehicle.TurnTime));
            // The demo's "Hover" cue is rejected with a logged parse failure, and the frigate
            // stays in the state it already had.
            Assert.True(log.Has("Failed to parse Character Set Motion State cue: {\"state\":\"Hover\"}"));
            Assert.True(Engine.RunUntil(() => State(2) == M.HoldPosition, 12f));
            Assert.True(Vector3.Distance(Pos(2), new Vector3(0, 0, 1500)) < 2f);
            var held = Pos(2);
            // Half a second with no drift shows HoldPosition stops the vehicle exactly, not just
            // slows it.
            Engine.RunFor(0.5f);
            Assert.Equal(held, Pos(2));

            // Patrol is seen by the frigate swinging past x = 250 and then past x = -250.
            Assert.True(Engine.RunUntil(() => Pos(2).x > 250f, 12f));
            Assert.True(Engine.RunUntil(() => Pos(2).x < -250f, 12f));
            // The ram ends with an Impact sound played on target 1, with the frigate within 60
            // units of the origin.
            Assert.True(Engine.RunUntil(() => sounds.Contains("1 Impact"), 20f));
            Assert.True(Pos(2).magnitude < 60f);

            // The card for Neutral NPCs let the depot move; it lost its unknown follow target and meanders.
            Assert.Equal((true, M.Meander), (Npc(3).NpcMotionState.CanMove, State(3)));
            Assert.True(Vector3.Distance(Pos(3), new Vector3(800, 0, 0)) > 100f);
            Assert.True(log.Has("Unable to follow target with ID 99"));

            Assert.True(Engine.RunUntil(() => State(2) == M.WarpOut, 20f));
            Engine.RunFor(1.5f);
            Assert.True(Pos(2).magnitude > 10000f);
            Assert.True(Engine.RunUntil(() => Npc(2) == null && Npc(3) == null, 2f));
            // The arrival at the point is reported once.
            Assert.Equal(new[] { M.Meander, M.GoToPoint, M.HoldPosition, M.Patrol, M.Ram, M.WarpOut }, states);
        }

        [Fact]
        public void NpcFollowsATargetAndAttacksAnEnemyOnceItIsInAggroRange()
        {
            Demo();
            // Spawning at x = 100000 keeps these NPCs far from the demo scene's own objects.
            int frigate = Spawn("Frigate", 100000);
            int station = Spawn("Station", 100000, 1000);
            // A normalized speed of 1 is full speed; the default seen in the first test is 0.5.
            Run("Character.SetNormalizedSpeed", new { value = 1 }, frigate);
            Go(frigate, "Follow", target: station);
            Assert.True(Engine.RunUntil(() => Vector3.Distance(Pos(frigate), Pos(station)) < 60f, 15f));

            // Protect follows as Follow does; TakeCover and AutoNav head for the point last given.
            int dock = Spawn("Station", 100000);
            var point = new Vector3(100000, 0, 500);
            Go(frigate, "GoToPoint", point);
            // Holding after the GoToPoint leaves that point stored as the last one given, which
            // TakeCover and AutoNav then use.
            Go(frigate, "HoldPosition");
            foreach (var (state, goal) in new[] { ("TakeCover", point), ("Protect", Pos(dock)), ("AutoNav", point) })
            {
                Go(frigate, state, target: dock);
                // The state name is passed as the assertion message, so a failure names which
                // state did not arrive.
                Assert.True(Engine.RunUntil(() => Vector3.Distance(Pos(frigate), goal) < 60f, 15f), state);
            }

            // With speed 0 the raider cannot move, so only the aggro-range change can start its
            // attack: with the configured 2000 it keeps meandering, and with 3000 it picks target
            // 1.
            int raider = Spawn("Frigate", 0, 2500);
            Run("Character.SetNormalizedSpeed", new { value = 0 }, raider);
            Engine.RunFor(3f);
            Assert.Equal(M.Meander, State(raider));
            Run("Character.SetAggroRange", new { value = 3000 }, raider);
            Assert.True(Engine.RunUntil(() => State(raider) == M.AttackMotion, 1.5f));
            Assert.Equal(1, Npc(raider).NpcMotionState.TargetId);
            Run("Character.SetNormalizedSpeed", new { value = 1 }, raider);
            Assert.True(Engine.RunUntil(() => Pos(raider).magnitude < 700f, 40f));
        }

        /// <summary>
        /// Each case stops the frigate in a different way: engines at 0 percent, or the rooted or
        /// towed command.
        /// </summary>
        [Theory]
        [InlineData("engines")]
        [InlineData("CmdRooted")]
        [InlineData("CmdSetBeingTowed")]
        public void NpcDoesNotMoveWhileRootedTowedOrWithoutEngines(string restraint)
        {
            Demo();
            int frigate = Spawn("Frigate", 100000);
            Go(frigate, "GoToPoint", new Vector3(100000, 0, 2000));
            // Nothing in the fragment sends the rooted/towed Commands: they run as Mirror runs a client's Command.
            var motion = Npc(frigate).NpcMotionState;
            void Restrain(bool on)
            {
                // The command name must match a non-public instance method taking (id, bool)
                // exactly; otherwise GetMethod yields null and Invoke throws.
                if (restraint == "engines") Run("Character.SetEnginesPercent", new { value = on ? 0 : 1 }, frigate);
                else motion.GetType().GetMethod(restraint, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(motion, new object[] { frigate, on });
            }
            Engine.RunFor(2f);
            Restrain(true);
            // Run has already stepped one frame, so this position is taken after the restraint
            // applies.
            var stopped = Pos(frigate);
            // A point given while restrained does not move it either.
            Go(frigate, "GoToPoint", new Vector3(100000, 0, 3000));
            Engine.RunFor(3f);
            Assert.Equal(stopped, Pos(frigate));
            Restrain(false);
            Engine.RunFor(3f);
            // Once released, the frigate resumes toward z = 3000 and must gain more than 50 units
            // within 3 s.
            Assert.True(Pos(frigate).z > stopped.z + 50f);
        }

        [Fact]
        public void BehaviourTriggersRunTheirCueCardsWithinCooldownAndMaximumCount()
        {
            Demo();
            int frigate = Spawn("Frigate", 100000);
            int station = Spawn("Station", 100000, 300);
            var sounds = Sounds();
            // The station is the ram and collision target, so its sounds are recorded under its
            // own id.
            string impact = $"{station} Impact";

            // Frigate: on ram arrival the ImpactEffect card runs on the target, once at most (cooldown 5 s from time 0).
            Engine.RunFor(3f);
            Run("Character.SetNormalizedSpeed", new { value = 1 }, frigate);
            Go(frigate, "Ram", target: station);
            Assert.True(Engine.RunUntil(() => sounds.Contains(impact), 10f));
            Go(frigate, "GoToPoint", new Vector3(100000, 0, -400));
            Assert.True(Engine.RunUntil(() => State(frigate) == M.HoldPosition, 15f));
            Go(frigate, "Ram", target: station);
            Assert.True(Engine.RunUntil(() => Vector3.Distance(Pos(frigate), Pos(station)) < 50f, 15f));
            // The two extra frames let a second trigger fire, if it would, before the count is
            // checked.
            Engine.Step(2);
            Assert.Single(sounds, impact);

            // Frigate: collision enter damages the other by 10, at most every 2 s.
            Collide(frigate, station, "OnCollisionEnter");
            Collide(frigate, station, "OnCollisionEnter");
            Assert.Equal(490f, Health(station));
            Engine.RunFor(2f);
            Collide(frigate, station, "OnCollisionEnter");
            Assert.Equal(480f, Health(station));

            // Station: a ship staying docked is repaired by 5 at most every second; leaving plays one impact, once ever.
            Run("Character.ApplyDamage", new { value = 50 }, frigate);
            Assert.Equal(70f, Health(frigate));
            // Two stays within one second repair once (70 to 75), and the next after 1 s gives 80.
            Collide(station, frigate, "OnCollisionStay");
            Collide(station, frigate, "OnCollisionStay");
            Assert.Equal(75f, Health(frigate));
            Engine.RunFor(1f);
            Collide(station, frigate, "OnCollisionStay");
            Assert.Equal(80f, Health(frigate));
            // Two exits a second apart add one Impact in total, so the count is the ram's one plus
            // this one.
            Collide(station, frigate, "OnCollisionExit");
            Engine.RunFor(1f);
            Collide(station, frigate, "OnCollisionExit");
            Assert.Equal(2, sounds.Count(s => s == impact));
        }

        [Fact]
        public void WeaponHitsWearShieldsThenHealthAndDeathRunsTheDiedCueCardAndHoldsPosition()
        {
            using var log = new LogCapture();
            Demo();
            var sounds = Sounds();
            var alive = new List<(int, bool)>();
            Signals.Get<CharacterAliveChangedSignal>().AddListener((id, value) => alive.Add((id, value)));
            int frigate = Spawn("Frigate", 100000);
            // The extra frame lets the spawn card run, which plays Click on the new frigate.
            Engine.Step();
            Assert.Contains($"{frigate} Click", sounds);

            var health = Npc(frigate).NpcHealthState;
            // Thirty damage takes the 20 shields and 10 health, giving 90; the unparseable "lots"
            // leaves both unchanged.
            Run("Character.ApplyDamage", new { value = 30 }, frigate);
            Run("Character.ApplyDamage", new { value = "lots" }, frigate);
            Assert.Equal((0f, 90f, true), (health.Shields, health.Health, health.Alive));
            Assert.True(log.Has("Failed to parse Apply Damage cue: {\"value\":\"lots\"}"));

            Go(frigate, "GoToPoint", new Vector3(100000, 0, 2000));
            Engine.RunFor(2f);
            // The fatal 200 clamps health at 0 rather than -110, raises the alive signal once with
            // false and switches to HoldPosition.
            Run("Character.ApplyDamage", new { value = 200 }, frigate);
            Engine.Step();
            Assert.Equal((0f, false, M.HoldPosition), (health.Health, health.Alive, State(frigate)));
            Assert.Equal(new[] { (frigate, false) }, alive);
            Assert.Contains($"{frigate} Explosion", sounds);
            var wreck = Pos(frigate);
            // The model's death sounds play: the Frigate's initial one, then its final one.
            bool Playing(string clip) => Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None).Any(s => s.name.StartsWith("AudioPlayer") && s.isPlaying && s.clip.name == clip);
            Assert.True(Engine.RunUntil(() => Playing("Explosion"), 0.5f));
            Assert.True(Engine.RunUntil(() => Playing("Impact"), 1.5f));
            Engine.RunFor(2f);
            // The wreck stays put even though a GoToPoint order was active when it died.
            Assert.Equal(wreck, Pos(frigate));
        }

        [Fact]
        public void ModelIsFittedToTheCharacterSizeWithItsTrailsFollowsSmoothlyAndPlaysTheDeathEffect()
        {
            Demo();
            // The models as Unity's asset catalogue would hold them: a 2x1x4 hull with a trail, and a planet.
            var hull = Engine.CreatePrefab("Frigate");
            hull.Child<MeshRenderer>("Hull").transform.localScale = new Vector3(2, 1, 4);
            var trail = hull.Child<TrailRenderer>("Exhaust");
            trail.widthMultiplier = 0.5f;
            hull.Add<NpcAppearanceController>().Wire("deathEffectPrefab", Engine.CreatePrefab("Explosion"))
                .Wire("trailsByExhaustStyle", new SerializedDictionary<string, List<TrailRenderer>> { ["Ion"] = new() { trail } });
            var planet = Engine.CreatePrefab("Station");
            // The planet parts start at landscape radius 10, sky height 2 and clouds 12 and 11, so
            // spawning at size 300 scales all of them by 300 / (2 × 10) = 15.
            planet.Add<SgtSphereLandscape>().Radius = 10;
            planet.Add<SgtSky>().Height = 2;
            planet.Add<SgtCloud>().Wire("outerRadius", 12f).Wire("innerRadius", 11f);
            planet.Add<SgtOcean>();
            // Replacing the loader's model list makes both spawns below use these two prefabs.
            Scene.Get<ModelLoader>().Wire("models", new List<GameObject> { hull, planet });

            int frigate = Spawn("Frigate", 100000);
            Engine.Step();
            var container = GameObject.Find("Frigate's Model").transform;
            // The model container has no parent, so it moves on its own and can lag the NPC, as
            // checked below.
            Assert.Null(container.parent);
            var model = container.GetComponentInChildren<NpcAppearanceController>();
            var exhaust = model.GetComponentInChildren<TrailRenderer>();
            // Fitted to the unit box (by world boxes: the frigate has begun to turn), scaled by the size; trails half as wide.
            void AssertSize(float size)
            {
                var hullSize = model.transform.Find("Hull").lossyScale;
                // The 3 percent margin allows for the turning hull's world box; the x extent is
                // half of z, as in the 2x1x4 hull, and the trail width is z / 8, the 0.5 width set
                // on a 4-long hull. At size 40 that gives z 40, x 20 and width 5.
                Assert.InRange(hullSize.z, size, size * 1.03f);
                Assert.Equal((hullSize.z / 2, hullSize.z / 8), (hullSize.x, exhaust.widthMultiplier));
            }
            AssertSize(40);
            // The trail does not emit at spawn and starts only by 0.6 s later.
            Assert.False(exhaust.emitting);
            Engine.RunFor(0.6f);
            Assert.True(exhaust.enabled && exhaust.emitting);
            Run("Character.SetSize", new { value = 80 }, frigate);
            AssertSize(80);

            Run("Character.SetNormalizedSpeed", new { value = 1 }, frigate);
            Go(frigate, "GoToPoint", new Vector3(100000, 0, 2000));
            Engine.RunFor(3f);
            // While moving, the container trails the frigate by 1 to 20 units; after holding for 2
            // s it has caught up to within 0.1.
            Assert.InRange(Vector3.Distance(container.position, Pos(frigate)), 1f, 20f);
            Go(frigate, "HoldPosition");
            Engine.RunFor(2f);
            Assert.True(Vector3.Distance(container.position, Pos(frigate)) < 0.1f);

            Run("Character.ApplyDamage", new { value = 500 }, frigate);
            Engine.Step();
            // On death the model is deactivated and a single Explosion object appears, scaled by
            // the size, 80.
            Assert.False(model.gameObject.activeSelf);
            var blast = Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Single(t => t.name.StartsWith("Explosion"));
            Assert.Equal(Vector3.one * 80, blast.localScale);

            // The size override makes the factor 15: landscape, sky inner radius and ocean 150,
            // sky height 30, clouds 180 and 165.
            Run("Stage.SpawnCharacter", new { Id = "Station", Overrides = new { Size = 300 } }, 1);
            var world = GameObject.Find("Outpost's Model");
            T Part<T>() => world.GetComponentInChildren<T>();
            Assert.Equal((150f, 150f, 30f, 150f), (Part<SgtSphereLandscape>().Radius, Part<SgtSky>().InnerMeshRadius, Part<SgtSky>().Height, Part<SgtOcean>().Radius));
            Assert.Equal((180f, 165f), (Part<SgtCloud>().OuterRadius, Part<SgtCloud>().InnerRadius));
        }
    }
}
