/*
 * These tests run against the SystemsWatch script and exercise ship system health, power levels,
 * reactor temperature and blowout, weapon hits with shields and a damage multiplier, and repair
 * crews. Start builds the scene, lets it run 0.5 s and hands back a log capture that each test
 * disposes. Run sends a cue to the ship, id 1, and Click presses a flight-director button, each
 * then stepping two frames. TotalHealth sums each system's health percentage times 100, so seven
 * healthy systems give 700.
 */
using System.Collections.Generic;
using System.Linq;
using deVoid.Utils;
using UnityEngine;
using UnityEngine.UI;
using Valvator.Example;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.FlightDirector.UI.Dashboard;
using VALVATOR.Networking;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Scripting;
using VALVATOR.Ship.CrewStations.Repairs;
using VALVATOR.Ship.Defense;
using VALVATOR.Ship.Systems;
using VALVATOR.Weapons;
using Xunit;

namespace Valvator.Tests
{
    // Ship systems, power and reactor, hits on the ship and repairs (issue 8), on the SystemsWatch script:
    // time running, Operations (with the Reactor and Repairs modules) logged in.
    public class SystemsTests
    {
        private static SystemHealthController Health => Scene.Get<SystemHealthController>();
        private static PowerController Power => Scene.Get<PowerController>();

        /// <summary>
        /// The caller owns the returned capture and disposes it with using.
        /// </summary>
        private static LogCapture Start()
        {
            var log = new LogCapture();
            Scene.Build(Paths.ContentPack, "SystemsWatch");
            Engine.RunFor(0.5f);
            return log;
        }

        private static void Run(string type, object data)
        {
            Cue.CreateAndExecute(type, data, 1);
            Engine.Step(2);
        }

        private static void Click(string button)
        {
            ((Button)Scene.Get<FdSystemsUi>().Peek(button)).onClick.Invoke();
            Engine.Step(2);
        }

        /// <summary>
        /// The controller reports 0 to 1, so this scales to 0 to 100.
        /// </summary>
        private static float HealthOf(string system) => Health.GetHealthPercentForSystem(system) * 100f;

        private static float TotalHealth() => Scene.Systems.Sum(HealthOf);

        private static string Crew(string dictionary, string crewId)
        {
            ((SyncDictionaryString)Scene.Get<RepairCrewState>().Peek(dictionary)).TryGet(crewId, out var value);
            return value;
        }

        [Fact]
        public void SystemHealthFollowsConfigCuesAndWearWhileTimeRuns()
        {
            using var log = Start();
            var reactorBar = new List<float>();
            Scene.Get<HealthSignalReceiver>().OnSystemPercentChangedEvent += reactorBar.Add;
            Assert.Equal(700f, TotalHealth(), 3);

            Run("Systems.SetSystemHealth", new { system = "Reactor", value = 40f });
            Run("Systems.ModifySystemHealth", new { system = "Reactor", value = -10f });
            Run("Systems.ModifySystemHealth", new { system = "Warp", value = -10f });
            // Only the reactor's changes reach this receiver's event, so the Warp change adds no
            // entry.
            Assert.Equal(new[] { 0.4f, 0.3f }, reactorBar);
            Click("damageAllSystemsButton");
            Assert.Equal(0.25f, reactorBar.Last(), 3);
            Click("damageRandomSystemButton");
            // Damaging all systems takes 5 from each (reactor 30 to 25, the rest 95), and the
            // random button takes 25 more from the total: 25 + 6 × 95 - 25 = 570.
            Assert.Equal(25f + 6 * 95f - 25f, TotalHealth(), 3);

            Run("Stage.SetTimeRunning", new { value = false });
            Engine.RunFor(61f);
            // With time stopped there is no wear over 61 s; once running again, 61 s wears between
            // 1 and 4 points in total.
            Assert.Equal(570f, TotalHealth(), 3);
            Run("Stage.SetTimeRunning", new { value = true });
            Engine.RunFor(61f);
            Assert.InRange(TotalHealth(), 570f - 4f, 570f - 1f);
            Assert.Empty(log.Errors);
        }

        [Fact]
        public void ReactorHeatsWarnsCountsDownAndBlowsOut()
        {
            using var log = Start();
            var fd = Scene.Get<FdSystemsUi>();
            var reactorBar = new List<float>();
            Scene.Get<PowerSignalReceiver>().OnSystemPercentChangedEvent += reactorBar.Add;
            Assert.Equal("Core Breach", fd.Peek("blowoutName"));
            Assert.Equal(0.75f, Power.GetPowerPercentForSystem("Engines"));

            Run("Systems.SetSystemPowerLevel", new { system = "Reactor", value = 60f });
            Run("Systems.ModifySystemPowerLevel", new { system = "Reactor", value = -20f });
            Assert.Equal(new[] { 0.6f, 0.4f }, reactorBar);
            Engine.RunFor(5f);
            // At 40 percent power the reactor heats above 1 degree within 5 s.
            Assert.True((float)Power.Peek("temperature") > 1f);
            Run("Systems.SetReactorTemperature", new { value = 90f });
            Engine.RunFor(1.1f);
            Assert.True((bool)fd.Peek("showWarning"));

            // Counting from the warning, the blowout has not happened by about 29 s but has by
            // about 33 s.
            Engine.RunFor(28f);
            Assert.False((bool)Power.Peek("blownOut"));
            Engine.RunFor(4f);
            Assert.True((bool)Scene.Get<PowerState>().Peek("reactorBlownOut"));
            Assert.Equal(0f, HealthOf("Reactor"));
            // The blowout zeroes reactor health and every system's power, plays Explosion and sets
            // the alert to Red.
            Assert.All(Scene.Systems, s => Assert.Equal(0f, Power.GetPowerPercentForSystem(s)));
            Assert.True(log.Has("Playing sound effect 'Explosion'"));
            Assert.Equal("Red", Scene.Get<VALVATOR.Ship.Alerts.AlertsState>().Peek("alertLevel"));

            Run("Systems.BlowoutReactor", new { value = false });
            Assert.False((bool)Scene.Get<PowerState>().Peek("reactorBlownOut"));
            Run("CrewStations.SetLoggedIn", new { station = "Operations", value = false });
            Engine.RunFor(4f);
            // After the flag is cleared and Operations logs out, each system's power settles near
            // 0.01 within 4 s.
            Assert.All(Scene.Systems, s => Assert.InRange(Power.GetPowerPercentForSystem(s), 0.0074f, 0.0126f));
            Assert.Empty(log.Errors);
        }

        [Fact]
        public void WeaponHitIsMultipliedAbsorbedAndSplitOverSystems()
        {
            using var log = Start();
            Run("Defense.SetDamageMultiplier", new { value = 2f });
            Run("Character.ApplyDamage", new { value = 30f });
            float afterShieldedHit = TotalHealth();
            // With the multiplier 2, a shielded 30-point hit costs between 32 and 33 points and
            // plays only Impact; unshielded it costs exactly 60 and plays Explosion.
            Assert.InRange(afterShieldedHit, 700f - 6f - 27f, 700f - 6f - 26f);
            Assert.True(log.Has("Playing sound effect 'Impact'"));
            Assert.False(log.Has("Playing sound effect 'Explosion'"));

            Run("Defense.SetShieldsUp", new { value = false });
            Run("Character.ApplyDamage", new { value = 30f });
            Assert.Equal(afterShieldedHit - 60f, TotalHealth(), 3);
            Assert.True(log.Has("Playing sound effect 'Explosion'"));
            Assert.Empty(log.Errors);
        }

        [Fact]
        public void RepairCrewTravelsRepairsAndGoesIdleAtFullHealth()
        {
            using var log = Start();
            var speeds = new List<float>();
            Signals.Get<RepairSpeedChangedSignal>().AddListener((_, speed) => speeds.Add(speed));
            Run("Systems.SetSystemHealth", new { system = "Weapons", value = 90f });
            Run("Systems.SetSystemHealth", new { system = "Sensors", value = 50f });
            Run("Repairs.SetRepairSpeed", new { value = 2f });
            Run("Repairs.AssignRepairCrew", new { crewId = "Alpha", system = "Weapons" });
            // Setting the speed raises the speed signal once, with 2.
            Assert.Equal(new[] { 2f }, speeds);
            Assert.Equal(("Weapons", "InTransit"), (Crew("crewAssignmentDictionary", "Alpha"), Crew("crewStatusDictionary", "Alpha")));

            // For 19 s the crew is in transit and Weapons stays at 90; by 21 s it is repairing,
            // and by 27 s Weapons is at 100 and the crew is idle with an empty assignment.
            Engine.RunFor(19f);
            Assert.Equal(90f, HealthOf("Weapons"));
            Engine.RunFor(2f);
            Assert.Equal("Repairing", Crew("crewStatusDictionary", "Alpha"));
            Engine.RunFor(6f);
            Assert.Equal(100f, HealthOf("Weapons"));
            Assert.Equal(("", "Idle"), (Crew("crewAssignmentDictionary", "Alpha"), Crew("crewStatusDictionary", "Alpha")));

            Assert.Equal(50f, HealthOf("Sensors"));
            Run("CrewStations.SetLoggedIn", new { station = "Operations", value = false });
            Engine.RunFor(3f);
            // Sensors has no crew assigned, yet after Operations logs out it rises from 50 to
            // between 52 and 62 within 3 s.
            Assert.InRange(HealthOf("Sensors"), 52f, 62f);
            Assert.Empty(log.Errors);
        }

        [Fact]
        public void HealthAndPowerClampAtZeroAndHundred()
        {
            using var log = Start();
            Run("Systems.SetSystemHealth", new { system = "Engines", value = 150f });
            Run("Systems.ModifySystemHealth", new { system = "Weapons", value = -150f });
            Run("Systems.SetSystemPowerLevel", new { system = "Engines", value = -5f });
            Run("Systems.ModifySystemPowerLevel", new { system = "Weapons", value = 50f });
            Run("Systems.SetReactorTemperature", new { value = 120f });
            // Health clamps to 100 and 0, power to 0 and 1 and temperature to 100.
            Assert.Equal((100f, 0f), (HealthOf("Engines"), HealthOf("Weapons")));
            Assert.Equal((0f, 1f), (Power.GetPowerPercentForSystem("Engines"), Power.GetPowerPercentForSystem("Weapons")));
            Assert.Equal(100f, (float)Power.Peek("temperature"));
            Assert.Empty(log.Errors);
        }

        [Fact]
        public void BlowoutOnlyPastTheWarningTimeAndCoolingWindsTheCountdownBack()
        {
            using var log = Start();
            Run("Systems.SetReactorTemperature", new { value = 90f });
            Engine.RunFor(20f);
            // Cooling for 15 s clears the warning and winds the count back; if it had kept the
            // first 20 s, the next 20 s would pass the roughly 33 s blowout point.
            Run("Systems.SetReactorTemperature", new { value = 10f });
            Engine.RunFor(15f);
            Assert.False((bool)Scene.Get<FdSystemsUi>().Peek("showWarning"));
            Run("Systems.SetReactorTemperature", new { value = 90f });
            Engine.RunFor(20f);
            Assert.False((bool)Power.Peek("blownOut"));
            Assert.False(log.Has("due to blowout"));
            Engine.RunFor(10f);
            Assert.True((bool)Power.Peek("blownOut"));
        }

        [Theory]
        [InlineData(0f, 10f, true, 5f)]
        [InlineData(0f, -10f, true, 22f)]
        [InlineData(10f, 0f, true, 5f)]
        [InlineData(-10f, 0f, true, 22f)]
        [InlineData(0f, 10f, false, 20f)]
        public void ShieldsAbsorbOnlyWhenUpAndFromTheirQuadrant(float x, float z, bool shieldsUp, float expectedLoss)
        {
            using var log = Start();
            // Front and right shields get 6, back and left 0. Hits from +z and +x lose 5, from -z
            // and -x lose 22, and with shields down 20.
            Scene.Get<ShieldController>().Wire("frontShields", 6f).Wire("rightShields", 6f).Wire("backShields", 0f).Wire("leftShields", 0f);
            Run("Defense.SetShieldsUp", new { value = shieldsUp });
            var ship = SpawnedObject.GetSpawnedObjectById(1);
            // The hit has no source object, and its offset from the ship sets the quadrant it
            // lands on.
            ship.ApplyWeaponHit(null, ship.transform.position + new Vector3(x, 0f, z), new Weapon(new WeaponConfig { effectValue = 20f }, new WeaponStyle()), WeaponTarget.Primary);
            Assert.Equal(700f - expectedLoss, TotalHealth(), 3);
        }

        [Fact]
        public void CrewWithAnOpenHelpRequestDoesNotRepair()
        {
            using var log = Start();
            Run("Systems.SetSystemHealth", new { system = "Weapons", value = 10f });
            Run("Repairs.AssignRepairCrew", new { crewId = "Alpha", system = "Weapons" });
            var help = (SyncDictionaryBool)Scene.Get<RepairCrewState>().Peek("crewHelpRequestedDictionary");
            // The crew may take up to 90 s to open a help request; while it is open, Weapons
            // health must not rise.
            Assert.True(Engine.RunUntil(() => help.TryGet("Alpha", out var open) && open, 90f));
            float health = HealthOf("Weapons");
            Engine.RunFor(5f);
            Assert.True(HealthOf("Weapons") <= health);

            Run("Repairs.FulfillHelpRequest", new { crewId = "Alpha" });
            // Fulfilling the request sets the entry to false rather than removing it, and repair
            // resumes.
            Assert.True(help.TryGet("Alpha", out var stillOpen) && !stillOpen);
            Engine.RunFor(3f);
            Assert.True(HealthOf("Weapons") > health);
        }

        [Fact]
        public void BlowoutCardFromTheFdButtonDoesNotBlowOutTheReactor()
        {
            using var log = Start();
            // The button's card plays Explosion but does not set the reactor's blown-out state.
            Click("blowoutReactorButton");
            Engine.RunFor(2f);
            Assert.True(log.Has("Playing sound effect 'Explosion'"));
            Assert.False(log.Has("due to blowout"));
            Assert.False((bool)Power.Peek("blownOut"));
        }

        [Fact]
        public void SystemsDemoRunsEachCueAndShrugsOffItsMistakes()
        {
            using var log = new LogCapture();
            Scene.Build(Paths.ContentPack, "SystemsDemo");
            Engine.RunFor(95f);

            // The SystemsDemo script has exactly eleven malformed cues; each is logged as a parse
            // failure while the rest still run.
            Assert.Equal(11, log.Errors.Count());
            Assert.All(log.Errors, e => Assert.Contains("Failed to parse", e));
            Assert.True(log.Has("[PowerController] Setting power of Reactor to 0 due to blowout"));
            Assert.True(log.Has("Playing sound effect 'Explosion'"));
            Assert.Equal(("", "Idle"), (Crew("crewAssignmentDictionary", "Bravo"), Crew("crewStatusDictionary", "Bravo")));
            Assert.Equal("Repairing", Crew("crewStatusDictionary", "Alpha"));
            Assert.False((bool)Scene.Get<PowerState>().Peek("reactorBlownOut"));
        }
    }
}
