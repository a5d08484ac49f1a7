/*
 * Builds the CombatDemo scene and checks its weapons, ammo, sensor selection and range filtering,
 * the communications antenna, and the sensor screen with its details panel. Most tests start from
 * Start(3f), after the demo's events at 2 s, then change the state with cues run through Run and
 * clicks dispatched as CharacterClickedSignal. Results are read from components' public state,
 * from private fields by name through Peek, or from listeners added to the game's signals.
 */
using System.Collections.Generic;
using System.Linq;
using deVoid.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valvator.Example;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.FlightDirector.UI;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Scripting;
using VALVATOR.Ship.CrewStations.Navigation;
using VALVATOR.Ship.CrewStations.Weapons;
using VALVATOR.Ship.Shared;
using VALVATOR.UI.Operations;
using VALVATOR.UI.Shared;
using Xunit;

namespace Valvator.Tests
{
    // CombatDemo: Frigate (id 2) at z 1500, Outpost (id 3, detectability 0.5) at x 4000, max ranges 2500/4000/4000,
    // then at 2 s the Frigate is identified and deep scanned, one torpedo hits it, two fire cues fail.
    public class CombatTests
    {
        /// <summary>
        /// The caller owns the returned capture and disposes of it with using; it is opened before
        /// the build, so the scene's own log lines are kept.
        /// </summary>
        private static LogCapture Start(float seconds)
        {
            var log = new LogCapture();
            Scene.Build(Paths.ContentPack, "CombatDemo");
            Engine.RunFor(seconds);
            return log;
        }

        /// <summary>
        /// Executes a cue for the given target, ship 1 by default, then lets 1.1 s pass so that
        /// what it changes has settled.
        /// </summary>
        private static void Run(string type, object data, int target = 1)
        {
            Cue.CreateAndExecute(type, data, target);
            Engine.RunFor(1.1f);
        }

        private static SpawnedObject Obj(int id) => SpawnedObject.GetSpawnedObjectById(id);

        private static void Click(int id, BlipType type) => Signals.Get<CharacterClickedSignal>().Dispatch(id, type);

        /// <summary>
        /// One of the antenna's private dictionaries of spawned objects, keyed by id.
        /// </summary>
        private static IDictionary<int, SpawnedObject> Comm(string field) => (IDictionary<int, SpawnedObject>)Scene.Get<CommunicationsAntenna>().Peek(field);

        [Fact]
        public void WeaponsLaunchersFromConfigAndFireCueHitTheTarget()
        {
            using var log = new LogCapture();
            Scene.Build(Paths.ContentPack, "CombatDemo");
            var seen = new Dictionary<string, object>();
            // Each listener stores its value under the signal name plus the launcher label, so the
            // values for Forward are read back as "idForward", "ammoForward" and so on.
            Signals.Get<LoadedWeaponIdChangedSignal>().AddListener((_, l, v) => seen["id" + l] = v);
            Signals.Get<LoadedWeaponLabelChangedSignal>().AddListener((_, l, v) => seen["label" + l] = v);
            Signals.Get<AmmoChangedSignal>().AddListener((_, l, v) => seen["ammo" + l] = v);
            Signals.Get<MaxAmmoChangedSignal>().AddListener((_, l, v) => seen["max" + l] = v);
            Signals.Get<AmmoLabelChangedSignal>().AddListener((_, l, v) => seen["ammoLabel" + l] = v);
            Signals.Get<FireWeaponWindUpChangedSignal>().AddListener((_, l, v) => seen["windUp" + l] = v);
            Signals.Get<FireWeaponCooldownChangedSignal>().AddListener((_, l, v) => seen["cooldown" + l] = v);
            // The listeners are attached before any frame runs, so the values sent as the
            // launchers load from config are caught.
            Engine.RunFor(1.5f);

            // Forward carries Torpedo with 4 of 10 rounds, a 1 s wind-up and a 3 s cooldown.
            Assert.Equal(new object[] { "Torpedo", "Torpedo", 4, 10, "Torpedoes", 1f, 3f },
                new[] { "id", "label", "ammo", "max", "ammoLabel", "windUp", "cooldown" }.Select(k => seen[k + "Forward"]));
            var weapons = Scene.Get<WeaponsSensors>();
            Assert.Equal(2500f, weapons.MaxWeaponsRange);
            // The current range depends on the weapons system's state, so only its bounds are
            // checked: above 1 and at most the 2500 maximum.
            Assert.InRange(weapons.CurrentWeaponsRange, 1f, 2500f);

            Engine.RunFor(1.5f);
            // 40 damage: 20 taken by the shields, 20 by the hull; one round spent, none by the two failed cues.
            Assert.Equal(0f, Obj(2).NpcHealthState.Shields);
            Assert.Equal(80f, Obj(2).NpcHealthState.Health);
            Assert.Equal(3, seen["ammoForward"]);
            Assert.True(log.Has("[ShipWeaponsController] Could not find loaded weapon in launcher Aft"));
            Assert.True(log.Has("[ShipWeaponsController] Target with ID 9 not found"));

            // The demo's fire cue left the Frigate selected; once Weapons drops to zero health,
            // the range falls below 100 and the Frigate, some 1500 away, no longer stays selected.
            Assert.Equal(2, weapons.SelectedObject.Id);
            Run("Systems.SetSystemHealth", new { system = "Weapons", value = 0f });
            Assert.InRange(weapons.CurrentWeaponsRange, 0f, 100f); // the repair autopilot mends a little each second
            Assert.Null(weapons.SelectedObject);
        }

        [Fact]
        public void AmmoFollowsTheInventoryAndIsSpentOnlyOnAShot()
        {
            using var log = Start(3f);
            int ammo = -1;
            Signals.Get<AmmoChangedSignal>().AddListener((_, launcher, value) => ammo = value);
            // Setting the inventory quantity updates the launcher's ammo at once, to 7.
            Run("Inventory.SetItemQuantity", new { id = "Torpedo", quantity = 7 });
            Assert.Equal(7, ammo);

            // A shot at the Outpost spends one round (7 to 6) and leaves its health at 460.
            Run("Weapons.FireWeapon", new { targetId = 3, launcherId = "Forward", targetSystem = 1 });
            Assert.Equal(6, ammo);
            Assert.Equal(460f, Obj(3).NpcHealthState.Health);

            Run("Inventory.SetItemQuantity", new { id = "Torpedo", quantity = 0 });
            // With 0 rounds the shot is refused with a log line, and the Outpost's health stays at
            // 460.
            Run("Weapons.FireWeapon", new { targetId = 3, launcherId = "Forward", targetSystem = 1 });
            Assert.True(log.Has("[ShipWeaponsController] No ammo for weapon Torpedo"));
            Assert.Equal(0, ammo);
            Assert.Equal(460f, Obj(3).NpcHealthState.Health);
        }

        [Fact]
        public void SensorsTrackSelectByClickAndRefreshTheSelection()
        {
            using var log = Start(3f);
            var all = new SensorsBase[] { Scene.Get<FdSensors>(), Scene.Get<OperationsSensors>(), Scene.Get<NavigationSensors>(), Scene.Get<WeaponsSensors>() };
            // Each of the four sensor views tracks the same three objects, ids 1 to 3.
            Assert.All(all, s => Assert.Equal(new[] { 1, 2, 3 }, ((IDictionary<int, SpawnedObject>)s.Peek("spawnedObjects")).Keys.OrderBy(k => k)));

            var ops = Scene.Get<OperationsSensors>();
            // A click on a Weapons blip does not reach the Operations selection, which stays on 1;
            // only a NavigationAndSensors click moves it, and Navigation's selection too, to 2.
            Click(2, BlipType.Weapons);
            Assert.Equal(1, ops.SelectedObject.Id);
            Click(2, BlipType.NavigationAndSensors);
            Assert.Equal(2, ops.SelectedObject.Id);
            Assert.Equal(2, Scene.Get<NavigationSensors>().SelectedObject.Id);

            var raised = new List<SpawnedObject>();
            ops.OnCharacterSelectedEvent += raised.Add;
            // Each cue on the selected character raises the selection event once more, three in
            // all for id 2.
            Run("Character.SetName", new { value = "Raider [Mk II]" }, 2);
            Run("Character.SetClassification", new { value = "Pirate" }, 2);
            Run("Character.SetHealth", new { value = 50f }, 2);
            Assert.Equal(3, raised.Count(o => o.Id == 2));
            var details = Scene.Get<OperationsTargetDetailsUi>();
            // The details panel shows the name upper-cased and with its bracketed part dropped,
            // "Raider [Mk II]" becoming "RAIDER".
            Assert.Equal("RAIDER", ((TMPro.TMP_Text)details.Peek("targetName")).text);
            Assert.Equal("PIRATE", ((TMPro.TMP_Text)details.Peek("targetClassification")).text);
        }

        [Fact]
        public void WeaponsSensorsRefuseTheOwnShipAndKeepOnlyTargetsInWeaponsRange()
        {
            using var log = Start(3f);
            var weapons = Scene.Get<WeaponsSensors>();
            Assert.Equal(2, weapons.SelectedObject.Id);
            // Clicking the own ship, id 1, leaves the Frigate selected.
            Click(1, BlipType.Weapons);
            Engine.Step();
            Assert.Equal(2, weapons.SelectedObject.Id);

            // The Outpost is selected at once, but the next frame drops it, as it lies outside the
            // 2500 weapons range.
            Click(3, BlipType.Weapons);
            Assert.Equal(3, weapons.SelectedObject.Id);
            Engine.Step();
            Assert.Null(weapons.SelectedObject);

            // At 20000 the Outpost is kept through the next frame.
            Run("Weapons.SetMaxWeaponsRange", new { value = 20000f });
            Click(3, BlipType.Weapons);
            Engine.Step();
            Assert.Equal(3, weapons.SelectedObject.Id);
        }

        [Theory]
        [InlineData(2, 4000f, true)]   // Frigate near z 1500, detectability 1: inside 4000 x power/health
        [InlineData(3, 6000f, false)]  // Outpost at 4000, detectability 0.5: outside 6000 x 0.5 x power/health
        [InlineData(3, 20000f, true)]
        public void CrewSensorsKeepATargetOnlyInsideSensorRangeTimesDetectability(int id, float maxRange, bool kept)
        {
            using var log = Start(3f);
            Run("Sensors.SetMaxSensorRange", new { value = maxRange });
            var ops = Scene.Get<OperationsSensors>();
            // The current range lies in (max/2, max], so power and health only partly scale it
            // down.
            Assert.True(ops.CurrentSensorRange <= maxRange && ops.CurrentSensorRange > maxRange / 2);
            Click(id, BlipType.NavigationAndSensors);
            Engine.Step();
            // A dropped target leaves no selection, and the panel then shows its no-target
            // container.
            Assert.Equal(kept ? id : null, ops.SelectedObject?.Id);

            var noTarget = (GameObject)Scene.Get<OperationsTargetDetailsUi>().Peek("noTargetContainer");
            Assert.Equal(!kept, noTarget.activeSelf);
        }

        [Fact]
        public void SelectionClearedWhenTheObjectLeavesRangeOrDespawns()
        {
            using var log = Start(3f);
            var ops = Scene.Get<OperationsSensors>();
            Click(2, BlipType.NavigationAndSensors);
            // At range 100 the selected Frigate, some 1500 away, is dropped.
            Run("Sensors.SetMaxSensorRange", new { value = 100f });
            Assert.Null(ops.SelectedObject);

            Click(2, BlipType.FlightDirector);
            Assert.Equal(2, Scene.Get<FdSensors>().SelectedObject.Id);
            // Despawning the Frigate clears the selection in every sensor view that held it, here
            // the Flight Director's and the Weapons one.
            Run("Stage.DespawnCharacter", new { id = "Frigate" });
            Assert.Null(Scene.Get<FdSensors>().SelectedObject);
            Assert.Null(Scene.Get<WeaponsSensors>().SelectedObject);
        }

        [Fact]
        public void AntennaKeepsCommTargetsAndThoseInCommRange()
        {
            using var log = Start(3f);
            var antenna = Scene.Get<CommunicationsAntenna>();
            var events = new List<string>();
            antenna.OnCommSignalInRangeAddedEvent += o => events.Add($"in {o.Id}");
            antenna.OnCommSignalInRangeRemovedEvent += o => events.Add($"out {o.Id}");
            antenna.OnCommSignalRemovedEvent += o => events.Add($"removed {o.Id}");
            // Both NPCs are comm targets, but at first only the Frigate is within communications
            // range.
            Assert.Equal(new[] { 2, 3 }, Comm("allCommTargets").Keys.OrderBy(k => k));
            Assert.Equal(new[] { 2 }, Comm("commTargetsInRange").Keys);

            Run("Communications.SetMaxCommRange", new { value = 20000f });
            Assert.Equal(new[] { 2, 3 }, Comm("commTargetsInRange").Keys.OrderBy(k => k));
            // Turning off the Frigate's comm signal first takes it out of range and then removes
            // it; despawning Station does the same for id 3, in the order asserted below.
            Run("Character.SetCommSignal", new { value = false }, 2);
            Run("Stage.DespawnCharacter", new { id = "Station" });
            Assert.Empty(Comm("allCommTargets"));
            Assert.Empty(Comm("commTargetsInRange"));
            Assert.Equal(new[] { "in 3", "out 2", "removed 2", "out 3", "removed 3" }, events);
        }

        [Fact]
        public void SensorScreenShowsABlipPerObjectAndTheDetailsPanelTheSelection()
        {
            using var log = Start(3f);
            // The screen's private map from each tracked object to its blip.
            var blips = (IDictionary<SpawnedObject, SensorBlipUiBase>)Scene.Get<FdSensorScreenUi>().Peek("activeBlips");
            Assert.Equal(new[] { 1, 2, 3 }, blips.Keys.Select(o => o.Id).OrderBy(k => k));
            var outpost = blips[Obj(3)];
            // The Outpost at x 4000 is drawn at (1000, 0), a quarter of its world distance.
            Assert.Equal(new Vector2(1000f, 0f), outpost.RectTransform.anchoredPosition);
            Assert.Equal(200f, outpost.Size);
            // Blip width is Lerp(25, 100, InverseLerp(1, 300, size)); for size 200 that is 25 + 75
            // × 199/299 ≈ 74.92.
            Assert.Equal(Mathf.Lerp(25, 100, Mathf.InverseLerp(1, 300, 200)), outpost.RectTransform.sizeDelta.x, 3);
            ColorUtility.TryParseHtmlString("#40FF40", out var green);
            Assert.Equal(green, outpost.Gradient.EffectGradient.Evaluate(0f));
            Assert.NotNull(Obj(3).NpcAppearanceState.SensorSprite);
            string Tip(SensorBlipUiBase blip) => blip.GetComponentInChildren<VALVATOR.UI.Tooltip>().Text;
            // Though the Outpost has a sensor sprite, as long as it is unidentified its blip shows
            // no sprite and a generic tooltip.
            Assert.Equal(((Sprite)null, "Unidentified Object"), (outpost.Image.sprite, Tip(outpost)));
            Assert.NotNull(Obj(2).NpcAppearanceState.SensorSprite); // the Frigate, identified at 2 s
            Assert.Equal((Obj(2).NpcAppearanceState.SensorSprite, "Frigate"), (blips[Obj(2)].Image.sprite, Tip(blips[Obj(2)])));

            ((Button)outpost.Peek("button")).OnPointerClick(new PointerEventData(null));
            Assert.Equal(3, Scene.Get<FdSensors>().SelectedObject.Id);

            var details = Scene.Get<OperationsTargetDetailsUi>();
            string Text(string field) => ((TMPro.TMP_Text)details.Peek(field)).text;
            bool Shown(string field) => ((GameObject)details.Peek(field)).activeSelf;
            Click(3, BlipType.NavigationAndSensors);
            // The range is raised in the same call that follows the click, so the Outpost stays
            // selected and the panel shows it as unidentified, with an empty description.
            Run("Sensors.SetMaxSensorRange", new { value = 20000f });
            Assert.True(Shown("unidentifiedObject"));
            Assert.Equal("", Text("targetDescription"));

            Click(2, BlipType.NavigationAndSensors);
            Assert.Equal(new[] { "FRIGATE", "HOSTILE", "A raider frigate." }, new[] { Text("targetName"), Text("targetClassification"), Text("targetDescription") });
            Assert.False(Shown("unidentifiedObject"));
            // The Frigate, identified and deep scanned at 2 s, shows its upper-cased name and
            // classification, its description as written, and the deep scan indicator.
            Assert.True(Shown("deepScannedIndicator"));

            // Once ship 1 identifies it, the Outpost's blip switches to its sprite and name.
            Run("Character.SetIdentifiedBy", new { value = new[] { 1 } }, 3);
            Assert.Equal((Obj(3).NpcAppearanceState.SensorSprite, "Outpost"), (outpost.Image.sprite, Tip(outpost)));
        }
    }
}
