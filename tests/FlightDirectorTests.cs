/*
 * Drives the flight director panels of the FlightDirectorDemo stage the way a user would, by
 * setting slider values, clicking toggles and buttons and picking sensor blips, then lets the
 * engine advance and checks ship, NPC and audio state against what the panels show. Small helpers
 * read named fields off panel objects, reach the sliders inside slider widgets, click pointer
 * handlers and record the string payloads of command signals. Most tests call Start first, so the
 * scene has run for a second before any input. Checks generally hold only after Engine.RunFor or
 * Engine.Step lets queued commands and throttled sliders go out, and several assert that values
 * arriving from cues are shown without being sent back as new commands.
 */
using System.Collections.Generic;
using System.Linq;
using AYellowpaper.SerializedCollections;
using deVoid.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Valvator.Example;
using VALVATOR.Audio;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.FlightDirector.UI;
using VALVATOR.FlightDirector.UI.Dashboard;
using VALVATOR.NPCs;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Scripting;
using VALVATOR.Ship;
using VALVATOR.Ship.Alerts;
using VALVATOR.Ship.CrewStations.Repairs;
using VALVATOR.Ship.Defense;
using VALVATOR.Ship.Shared;
using VALVATOR.Ship.Systems;
using VALVATOR.Ship.Weapons;
using VALVATOR.UI;
using VALVATOR.UI.Shared;
using Xunit;

namespace Valvator.Tests
{
    // The FD panels driven as the FD would, on the FlightDirectorDemo stage: time running, Frigates 2 and 3, Station 4.
    public class FlightDirectorTests
    {
        /// <summary>
        /// Builds the stage and runs it for one second so the script's startup cues have landed
        /// before a test touches a panel; callers dispose the returned capture with using.
        /// </summary>
        private static LogCapture Start()
        {
            // The capture starts before the build so errors raised while building also reach
            // log.Errors.
            var log = new LogCapture();
            Scene.Build(Paths.ContentPack, "FlightDirectorDemo");
            Engine.RunFor(1f);
            return log;
        }

        /// <summary>
        /// Casts whatever Peek returns for the named field to T, so asking for the wrong type
        /// throws InvalidCastException and fails the test at once.
        /// </summary>
        private static T F<T>(object owner, string field) => (T)owner.Peek(field);

        /// <summary>
        /// Slider widgets keep their Slider in a field named "slider", so this goes one level down:
        /// the owner's field, then that widget's slider.
        /// </summary>
        private static Slider S(object owner, string field) => F<Slider>(owner.Peek(field), "slider");

        /// <summary>
        /// For panels that keep one widget per system in a serialized dictionary, e.g.
        /// repairSliders["Engines"]; an unknown key throws KeyNotFoundException.
        /// </summary>
        private static Slider S(object owner, string field, string key) => F<Slider>(F<SerializedDictionary<string, SliderEntryWidget>>(owner, field)[key], "slider");

        /// <summary>
        /// The field may hold a GameObject or a Component; for a component its own GameObject is
        /// checked. activeSelf ignores parents, so an object under a hidden parent still counts as
        /// on.
        /// </summary>
        private static bool On(object owner, string field) => owner.Peek(field) is GameObject go ? go.activeSelf : F<Component>(owner, field).gameObject.activeSelf;

        /// <summary>
        /// No EventSystem is passed to the event data; the button argument lets a test send a right
        /// click, which the sound-effect buttons use to stop a sound.
        /// </summary>
        private static void Click(object owner, string field, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            F<IPointerClickHandler>(owner, field).OnPointerClick(new PointerEventData(null) { button = button });
        }

        /// <summary>
        /// Subscribes to signal T and appends each string payload to sent; passing an existing list
        /// lets several signal types share one record, as the last test does.
        /// </summary>
        private static List<string> Record<T>(List<string> sent = null) where T : ASignal<int, string>, new()
        {
            sent ??= new List<string>();
            Signals.Get<T>().AddListener((_, data) => sent.Add(data));
            return sent;
        }

        // A click on the object's blip on the FD sensor screen.
        private static void Select(int id)
        {
            // The sensor screen keeps one blip per spawned object; a missing blip throws
            // KeyNotFoundException. The single step lets the selection reach the panels before the
            // caller reads them.
            var blips = F<SerializedDictionary<SpawnedObject, SensorBlipUiBase>>(Scene.Get<FdSensorScreenUi>(), "activeBlips");
            Click(blips[SpawnedObject.GetSpawnedObjectById(id)], "button");
            Engine.Step();
        }

        /// <summary>
        /// Returns a fraction of 1, not a slider value: the repair slider set to 40 below reads
        /// back here as 0.4.
        /// </summary>
        private static float Health(string system) => Scene.Get<SystemHealthController>().GetHealthPercentForSystem(system);

        [Fact]
        public void SystemsPanelSendsItsCuesAndShowsTheBlowoutCountdown()
        {
            using var log = Start();
            var ui = Scene.Get<FdSystemsUi>();
            S(ui, "repairSliders", "Engines").value = 40f;
            S(ui, "powerSliders", "Sensors").value = 150f; // past the slider's range: it sends its max
            S(ui, "repairSpeedSlider").value = 0f;
            Click(ui, "damageAbsorptionToggle"); // the script had it on
            // Half a second covers the 200 ms send window of the throttled sliders before state is
            // read.
            Engine.RunFor(0.5f);
            Assert.Equal((0.4f, 1f), (Health("Engines"), Scene.Get<PowerController>().GetPowerPercentForSystem("Sensors")));
            // Repair speed has no public getter, so the private field is read.
            Assert.Equal((0f, false), ((float)Scene.Get<RepairCrewState>().Peek("repairSpeed"), Scene.Get<DefenseState>().DamageAbsorptionEnabled));

            // The script's 150 degrees came back as the reactor's 100, which starts the blowout countdown.
            Assert.Equal("Time Until Reactor Core Breach", F<Tooltip>(ui, "blowoutTooltip").Text);
            // While the countdown runs the temperature label is hidden and the countdown shows a
            // time in the twenties of seconds, such as 00:27.
            Assert.False(On(ui, "reactorTemperatureLabel"));
            Assert.Matches(@"00:2\d", F<TextMeshProUGUI>(ui, "blowoutCountdownLabel").text);
            // Dropping the slider to 20 must end the countdown; 1.5 seconds covers the send window
            // plus the reactor cooling below 21.
            S(ui, "reactorTemperatureSlider").value = 20f;
            Engine.RunFor(1.5f);
            Assert.True((float)Scene.Get<PowerState>().Peek("reactorTemperature") < 21f);
            Assert.False(On(ui, "blowoutCountdownLabel"));

            // Damage-all takes 0.05 off the reactor and repair-all puts it back, each checked to
            // three decimals after 0.2 seconds.
            float reactor = Health("Reactor");
            Click(ui, "damageAllSystemsButton");
            Engine.RunFor(0.2f);
            Assert.Equal(reactor - 0.05f, Health("Reactor"), 3);
            Click(ui, "repairAllSystemsButton");
            Engine.RunFor(0.2f);
            Assert.Equal(reactor, Health("Reactor"), 3);
            // Summed over every system, the three clicks together take off 0.25, play both sounds
            // and raise the alert level to Red.
            float total = Scene.Systems.Sum(Health);
            Click(ui, "damageRandomSystemButton");
            Click(ui, "impactEffectButton");
            Click(ui, "blowoutReactorButton");
            Engine.RunFor(0.2f);
            Assert.Equal(total - 0.25f, Scene.Systems.Sum(Health), 3);
            Assert.True(log.Has("Playing sound effect 'Impact'") && log.Has("Playing sound effect 'Explosion'"));
            Assert.Equal("Red", Scene.Get<AlertsState>().Peek("alertLevel"));
            Assert.Empty(log.Errors);
        }

        [Fact]
        public void ShieldsPanelSwitchesEqualizesAndSetsTheDamageMultiplier()
        {
            using var log = Start();
            var ui = Scene.Get<FdShieldsUi>();
            // Front shields get a value first, so the front-equals-left check after the equalize
            // click depends on that click.
            var shields = Scene.Get<ShieldController>().Wire("frontShields", 10f);
            // Counts shield commands: only the toggle click may send one, since the state shown
            // back must not be echoed.
            var sent = Record<SetShieldsUpCommandSignal>();
            Click(ui, "equalizeButton");
            S(ui, "damageMultiplierSlider").value = 0.5f;
            Click(ui, "shieldToggle");
            Engine.RunFor(0.2f);
            Assert.Equal(shields.GetNormalizedFrontShields(), shields.GetNormalizedLeftShields());
            Assert.Equal((0.5f, false), (Scene.Get<DefenseState>().DamageMultiplier, shields.ShieldsUp));
            Assert.Equal((false, false, 1), (On(ui, "equalizeButton"), F<Toggle>(ui, "shieldToggle").isOn, sent.Count)); // shown back, not sent back
            Assert.Empty(log.Errors);
        }

        [Fact]
        public void SensorsPanelSetsTheRangesAndHandsTheRingModesOn()
        {
            // Unlike Start, the ring mode preference is written after the build but before any
            // frame runs, so the panel and screen come up in Current mode; the capture starts
            // after the build.
            Scene.Build(Paths.ContentPack, "FlightDirectorDemo");
            PlayerPrefs.SetString("Sensor Range Ring Mode", "Current");
            using var log = new LogCapture();
            Engine.RunFor(1f);
            var ui = Scene.Get<FdSensorsUi>();
            var screen = Scene.Get<FdSensorScreenUi>();
            var state = Scene.Get<SensorsAndCommsState>();
            Assert.True(F<Toggle>(ui, "sensorCurrentRangeToggle").isOn);
            Assert.Equal(FdSensorScreenUi.RingRangeMode.Current, screen.Peek("_sensorRingRangeMode"));

            S(ui, "sensorMaxRangeWidget").value = 4000f;
            S(ui, "weaponMaxRangeWidget").value = 2500f;
            S(ui, "commMaxRangeWidget").value = 6000f;
            // The comm ring toggle stores its mode under its own PlayerPrefs key, checked below as
            // "Current".
            Click(ui, "commCurrentRangeToggle");
            Click(ui, "highlightOnViewscreenToggle");
            Engine.RunFor(1.5f);
            Assert.Equal((4000f, 2500f, 6000f), ((float)state.Peek("maxSensorRange"), Scene.Get<WeaponsSystemState>().MaxWeaponsRange, (float)state.Peek("maxCommRange")));
            Assert.False((bool)state.Peek("highlightSensorTargetOnViewscreen")); // the script had it on
            Assert.Equal("Current", PlayerPrefs.GetString("Comm Range Ring Mode"));
            // Rings are sized at half the range they show: weapon range 2500 gives a ring 1250
            // wide; the comm ring follows the current range, not the maximum, because its mode is
            // Current.
            Assert.Equal((float)state.Peek("currentCommRange") / 2f, F<RectTransform>(screen, "commRangeRing").sizeDelta.x, 1);
            Assert.Equal(2500f / 2f, F<RectTransform>(screen, "weaponRangeRing").sizeDelta.x, 1);
            Assert.Empty(log.Errors);
        }

        [Fact]
        public void ReorientMusicAndQuickAccessSoundEffects()
        {
            using var log = Start();
            var reorient = Scene.Get<FdReorientUi>();
            var ship = Scene.Get<ShipController>().transform;
            // Tilted on all three axes; the reorient click keeps only the yaw of 70 and levels
            // pitch and roll at once, then keeps the button disabled until somewhere short of 2.1
            // seconds.
            ship.rotation = Quaternion.Euler(20f, 70f, -30f);
            Click(reorient, "reorientButton");
            Assert.False(F<Button>(reorient, "reorientButton").interactable);
            Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(0f, 70f, 0f), ship.rotation), 2);
            Engine.RunFor(2.1f);
            Assert.True(F<Button>(reorient, "reorientButton").interactable);

            // Works both ways: picking an album sets MusicState after one step, and an album cue
            // coming in updates the box text.
            var comboBox = F<AutoCompleteComboBoxModified>(Scene.Get<FdMusicUi>(), "comboBox");
            Assert.Equal(new[] { "Ambient", "Battle" }, comboBox.AvailableOptions);
            comboBox.PickOption("Battle");
            Engine.Step();
            Assert.Equal("Battle", Scene.Get<MusicState>().Peek("album"));
            Cue.CreateAndExecute("Audio.SetMusicAlbum", new SetMusicAlbumCue { Album = "Ambient" }, 1);
            Engine.Step();
            Assert.Equal("Ambient", comboBox.Text);

            var buttons = F<List<FdQuickAccessSoundEffectUi.SoundEffectButton>>(Scene.Get<FdQuickAccessSoundEffectUi>(), "soundEffectButtons");
            // Only the first two of the four sound-effect buttons are shown, with their colour,
            // icon and tooltip applied.
            Assert.Equal(new[] { true, true, false, false }, buttons.Select(b => b.button.gameObject.activeSelf));
            Assert.Equal(64f / 255f, F<Graphic>(buttons[0].colorBlockSetter, "targetGraphic").color.g, 3);
            Assert.NotNull(F<Image>(buttons[1].iconSetter, "image").sprite);
            Assert.Equal("Impact", buttons[1].tooltip.Text);
            // A left click plays the sound and a right click stops it; the log must show both.
            Click(buttons[0], "button");
            Engine.RunFor(0.2f);
            Click(buttons[0], "button", PointerEventData.InputButton.Right);
            Engine.RunFor(0.6f);
            Assert.True(log.Has("Playing sound effect 'Alarm'") && log.Has("Stopped sound effect 'Alarm'"));
        }

        [Fact]
        public void TargetHealthPanelShowsAndSetsTheSelectedNpc()
        {
            using var log = Start();
            var ui = Scene.Get<FdTargetHealthUi>();
            var frigate = SpawnedObject.GetSpawnedObjectById(2).NpcHealthState;
            var health = S(ui, "healthSlider");
            Assert.True(On(Scene.Get<FdTargetPlayerShipUi>(), "container")); // the own ship, selected first
            Select(2);
            Assert.False(On(Scene.Get<FdTargetPlayerShipUi>(), "container"));
            // The health slider is a fraction of a 100-point Frigate, so 0.5 below becomes Health
            // 50; the shields slider at 0.25 becomes 5.
            Assert.Equal(1f, health.value);
            Assert.False(On(ui, "healthRegenToggle")); // a Frigate does not regenerate

            health.value = 0.5f;
            S(ui, "shieldsSlider").value = 0.25f;
            Click(ui, "damageAbsorptionToggle");
            // The rate arrives by cue for object 2, then the toggle switches regeneration on; a
            // second at 10 per second lifts health from 50 to past 58, and the slider keeps
            // showing Health / 100.
            Cue.CreateAndExecute("Character.SetHealthRegenPerSecond", new { value = 10f }, 2);
            Engine.RunFor(0.2f);
            Assert.Equal((50f, 5f, true), (frigate.Health, frigate.Shields, frigate.DamageAbsorptionEnabled));
            Click(ui, "healthRegenToggle");
            Engine.RunFor(1f);
            Assert.True(frigate.HealthRegenEnabled);
            Assert.Equal(frigate.Health / 100f, health.value, 3);
            Assert.True(health.value > 0.58f);
            Assert.Empty(log.Errors);
        }

        [Fact]
        public void TargetMotionPanelOrdersTheSelectedNpc()
        {
            using var log = Start();
            var ui = Scene.Get<FdTargetMotionUi>();
            var motion = SpawnedObject.GetSpawnedObjectById(2).NpcMotionState;
            // The Station has no motion controls; despawning it by cue empties the selection after
            // two steps.
            Select(4);
            Assert.False(On(ui, "motionContainer")); // a Station cannot move
            Cue.CreateAndExecute("Stage.DespawnCharacter", new { id = "Station" }, 1);
            Engine.Step(2);
            Assert.Empty(Scene.Get<FdSensors>().SelectedObjects);
            // A mouse position is set so a background click would have a point to send; with
            // nothing selected Frigate 2 must stay in Meander.
            Input.mousePosition = new Vector3(100f, 50f);
            Click(ui, "sensorBackgroundButton"); // nothing selected: nothing to send
            Engine.Step();
            Assert.Equal(CharacterMotionStateEnum.Meander, motion.CurrentMotionState);

            // Frigate 2 starts meandering at half speed; the motion toggles are exclusive, so
            // picking hold turns meander off.
            Select(2);
            Assert.True(F<Toggle>(ui, "meanderToggle").isOn);
            Assert.Equal(0.5f, F<Slider>(ui, "normalizedSpeedSlider").value);
            Click(ui, "holdPositionToggle");
            F<Slider>(ui, "normalizedSpeedSlider").value = 0.8f;
            Engine.RunFor(0.2f);
            Assert.Equal((CharacterMotionStateEnum.HoldPosition, 0.8f), (motion.CurrentMotionState, motion.NormalizedSpeed));
            Assert.False(F<Toggle>(ui, "meanderToggle").isOn);

            // The follow toggle opens a target picker; choosing the ship sets Follow with target 1
            // and closes the picker.
            Click(ui, "followToggle");
            Assert.True(On(ui, "followTargetSelection"));
            Click(ui, "followShipButton");
            Engine.RunFor(0.5f);
            Assert.Equal((CharacterMotionStateEnum.Follow, 1), (motion.CurrentMotionState, motion.TargetId));
            Assert.False(On(ui, "followTargetSelection"));
            Click(ui, "combatMotionToggle");
            Click(ui, "attackMotionShipButton");
            Engine.RunFor(0.2f);
            Assert.Equal(CharacterMotionStateEnum.AttackMotion, motion.CurrentMotionState);
            // In attack motion a background click turns into go-to-point, using the mouse position
            // set earlier, which gives the world point below.
            Click(ui, "sensorBackgroundButton");
            Engine.RunFor(0.2f);
            Assert.Equal((CharacterMotionStateEnum.GoToPoint, new Vector3(400f, 0f, 200f)), (motion.CurrentMotionState, motion.TargetPoint));
            Assert.Empty(log.Errors);
        }

        [Fact]
        public void MultiSelectionShowsOnlyWhatAllShare()
        {
            using var log = Start();
            var ui = Scene.Get<FdTargetMotionUi>();
            var toggles = new[] { "meanderToggle", "holdPositionToggle", "followToggle", "combatMotionToggle" };
            Select(2);
            // Frigate 3 joins the selection list directly rather than by a click, giving a
            // two-object selection.
            F<List<SpawnedObject>>(Scene.Get<FdSensors>(), "selectedSpawnedObjects").Add(SpawnedObject.GetSpawnedObjectById(3));
            // Speeds now differ, so the speed controls hide; both still meander, so only that
            // toggle stays lit, and the health panel's single-select part hides.
            Cue.CreateAndExecute("Character.SetNormalizedSpeed", new { value = 0.3f }, 3);
            Engine.Step(2);
            Assert.False(On(ui, "speedControlsContainer"));
            Assert.Equal(new[] { true, false, false, false }, toggles.Select(t => F<Toggle>(ui, t).isOn));
            Assert.False(On(Scene.Get<FdTargetHealthUi>(), "singleSelectContainer"));

            // Once 3 holds while 2 meanders, no toggle is lit; clicking hold moves 2 as well, and
            // the shared state lights the toggle.
            Cue.CreateAndExecute("Character.SetMotionState", new { state = "HoldPosition" }, 3);
            Engine.Step(2);
            Assert.All(toggles, t => Assert.False(F<Toggle>(ui, t).isOn));
            Click(ui, "holdPositionToggle");
            Engine.Step(2);
            Assert.Equal(CharacterMotionStateEnum.HoldPosition, SpawnedObject.GetSpawnedObjectById(2).NpcMotionState.CurrentMotionState);
            Assert.True(F<Toggle>(ui, "holdPositionToggle").isOn);

            // A go-to-point that all share has no toggle: the lit one goes off.
            foreach (int id in new[] { 2, 3 }) Cue.CreateAndExecute("Character.SetMotionState", new { state = "GoToPoint", Point = new Vector3(0, 0, 500) }, id);
            Engine.Step(2);
            Assert.All(toggles, t => Assert.False(F<Toggle>(ui, t).isOn));
            Assert.Empty(log.Errors);
        }

        [Theory]
        [InlineData("health")]
        [InlineData("power")]
        [InlineData("temperature")]
        [InlineData("multiplier")]
        public void SlidersSendAtMostOneTrailingValuePer200Ms(string kind)
        {
            using var log = Start();
            var ui = Scene.Get<FdSystemsUi>();
            // Each case pairs a slider with the command signal it sends; all four must keep the
            // same timing.
            var (slider, sent) = kind switch
            {
                "health" => (S(ui, "repairSliders", "Weapons"), Record<SetSystemHealthCommandSignal>()),
                "power" => (S(ui, "powerSliders", "Weapons"), Record<SetSystemPowerLevelCommandSignal>()),
                "temperature" => (S(ui, "reactorTemperatureSlider"), Record<SetReactorTemperatureCommandSignal>()),
                _ => (S(Scene.Get<FdShieldsUi>(), "damageMultiplierSlider"), Record<SetDamageMultiplierCommandSignal>())
            };
            // Traced: 0.9 goes out at once, 0.8 is replaced by 0.7 inside the window, so after
            // 0.15 s only 0.9 is recorded and by 0.25 s the trailing 0.7 has followed; 0.8 never
            // goes out.
            slider.value = 0.9f;
            slider.value = 0.8f;
            Engine.Step();
            slider.value = 0.7f;
            Engine.RunFor(0.15f);
            Assert.Equal(new[] { true }, sent.Select(d => d.Contains("0.9")));
            Engine.RunFor(0.1f);
            Assert.Equal(new[] { true, true }, sent.Select((d, i) => d.Contains(i == 0 ? "0.9" : "0.7")));
        }

        [Fact]
        public void ValuesSetFromSignalsAreShownWithoutBeingSentBack()
        {
            // The capture and listeners are in place right after the build, before any time runs,
            // so every command sent during startup is counted.
            using var log = new LogCapture();
            Scene.Build(Paths.ContentPack, "FlightDirectorDemo");
            var sent = Record<SetSystemHealthCommandSignal>();
            Record<SetSystemPowerLevelCommandSignal>(sent); Record<SetReactorTemperatureCommandSignal>(sent); Record<SetRepairSpeedCommandSignal>(sent);
            Record<CharacterSetDamageAbsorptionEnabledCommandSignal>(sent); Record<SetDamageMultiplierCommandSignal>(sent);
            Record<SetMaxSensorRangeCommandSignal>(sent); Record<SetMaxWeaponsRangeCommandSignal>(sent); Record<SetMaxCommRangeCommandSignal>(sent);
            Record<HighlightSensorTargetOnViewscreenCommandSignal>(sent);
            Engine.RunFor(0.5f);

            var systems = Scene.Get<FdSystemsUi>();
            var sensors = Scene.Get<FdSensorsUi>();
            var shown = new[]
            {
                S(systems, "repairSliders", "Engines").value, S(systems, "powerSliders", "Weapons").value, S(systems, "reactorTemperatureSlider").value,
                S(systems, "repairSpeedSlider").value, S(Scene.Get<FdShieldsUi>(), "damageMultiplierSlider").value,
                S(sensors, "sensorMaxRangeWidget").value, S(sensors, "weaponMaxRangeWidget").value, S(sensors, "commMaxRangeWidget").value
            };
            // Shown values are rounded to the nearest quarter before comparing, e.g. 59.9 times 4
            // is 239.6, rounded 240, back to 60.
            Assert.Equal(new[] { 60f, 30f, 100f, 2f, 1.5f, 5000f, 3000f, 8000f }, shown.Select(v => Mathf.Round(v * 4f) / 4f));
            Assert.True(F<Toggle>(systems, "damageAbsorptionToggle").isOn && F<Toggle>(sensors, "highlightOnViewscreenToggle").isOn);
            Assert.Equal(10, sent.Count); // the script's cues, none sent back
            Assert.Empty(log.Errors);
        }
    }
}
