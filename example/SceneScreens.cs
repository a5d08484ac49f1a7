/*
 * Builds the Audio, FlightDirector and CrewStation roots of the example scene as parts of Scene.
 * It uses SceneBuilder nodes and the Add, Child and Wire helpers, and hands each component its
 * values under a field name. BuildAudio looks up a component on Stage, so it depends on Build
 * having called BuildStage first. Sliders, Ranged and BlipPrefab are shared helpers: per-system
 * slider dictionaries are keyed by the Systems names, and every slider widget gets its own
 * "Slider" child with a maximum set.
 */
using System.Collections.Generic;
using System.Linq;
using AYellowpaper.SerializedCollections;
using UnityEngine;
using UnityEngine.Audio;
using VALVATOR.Audio;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.FlightDirector;
using VALVATOR.FlightDirector.UI;
using VALVATOR.FlightDirector.UI.Dashboard;
using VALVATOR.Ship.CrewStations;
using VALVATOR.Ship.CrewStations.Defense;
using VALVATOR.Ship.CrewStations.Navigation;
using VALVATOR.Ship.CrewStations.Reactor;
using VALVATOR.Ship.CrewStations.Repairs;
using VALVATOR.Ship.CrewStations.SynthesisLab;
using VALVATOR.Ship.CrewStations.Weapons;
using VALVATOR.Ship.CrewStations.WebView;
using VALVATOR.Ship.CrewStations.Communications;
using VALVATOR.Ship.Shared;
using VALVATOR.Ship.Systems;
using VALVATOR.UI;
using VALVATOR.UI.CrewStations;
using VALVATOR.UI.CrewStations.ControlCenter;
using VALVATOR.UI.Operations;
using VALVATOR.UI.Shared;

namespace Valvator.Example
{
    public sealed partial class Scene
    {
        // The viewscreen's audio: music, sound effects and the mixer (all screens share the Flight Director's AssignedShip).
        private void BuildAudio()
        {
            Audio = SceneBuilder.Node("Audio");
            Audio.Add<MusicController>();
            // Creates four child AudioSources named SoundEffect0 to SoundEffect3, and the
            // controller receives them all as one array.
            var sources = Enumerable.Range(0, 4).Select(i => Audio.Child<AudioSource>($"SoundEffect{i}")).ToArray();
            // Stage must already exist here, since Build calls BuildStage before BuildAudio; in
            // the other order Stage would be null and this line would throw.
            Audio.Add<SoundEffectController>().Wire("audioSources", sources).Wire("soundEffectLoader", Stage.GetComponent<SoundEffectLoader>());
            var mixer = new AudioMixer { name = "Mixer" };
            // These six names are the same keys as VolumeState.VolumeKeys, and each is exposed
            // with an initial value of 0.
            foreach (var parameter in new[] { "MasterVolume", "MusicVolume", "SoundEffectsVolume", "EngineHumVolume", "AmbienceVolume", "VideoVolume" })
            {
                mixer.ExposeParameter(parameter, 0f);
            }
            Audio.Add<MixerController>().Wire("audioMixer", mixer);
        }

        // The Flight Director's dashboards, sensor screen and target panels.
        private void BuildFlightDirector()
        {
            FlightDirector = SceneBuilder.Node("FlightDirector");
            FlightDirector.Add<AssignedShip>();
            FlightDirector.Add<FdConfigLoader>();
            // With flightDirector set to true, this loader listens on the Fd request signals and
            // dispatches FdSoundEffectsLoadedSignal instead of the crew-side signals.
            FlightDirector.Add<SoundEffectLoader>().Wire("flightDirector", true);
            FlightDirector.Add<VALVATOR.Inventory.InventoryLoader>().Wire("flightDirector", true);
            FlightDirector.Add<FdSensors>().Wire("blipType", BlipType.FlightDirector);
            // The blip prefab uses BlipType.FlightDirector, the same type given to FdSensors on
            // the line above.
            FlightDirector.Add<FdSensorScreenUi>().Wire("blipPrefab", BlipPrefab(BlipType.FlightDirector)).Wire("reticlePrefab", Engine.CreatePrefab("Reticle").Add<RectTransform>().gameObject);

            var systems = FlightDirector.Add<FdSystemsUi>();
            // Sliders yields one widget per system, looked up by name such as "ReactorHealth" and
            // then "ReactorPower" on the next line, each running from 0 to 100.
            systems.Wire("repairSliders", Sliders(systems.gameObject, "Health"));
            systems.Wire("powerSliders", Sliders(systems.gameObject, "Power"));
            // The repair speed slider runs from 0 to 5 and the reactor temperature slider from 0
            // to 100.
            systems.Wire("repairSpeedSlider", Ranged(systems.gameObject, "RepairSpeed", 5f)).Wire("reactorTemperatureSlider", Ranged(systems.gameObject, "ReactorTemperature", 100f));
            // The events child is a MonoBehaviorEventUtility, whose onStart event fires from its
            // Start.
            FlightDirector.Add<FdShieldsUi>().Wire("monoBehaviorEventUtility", FlightDirector.Child<Template.Scripts.Utilities.MonoBehaviorEventUtility>("ShieldsEvents"))
                .Wire("damageMultiplierSlider", Ranged(FlightDirector, "DamageMultiplier", 2f));
            var sensors = FlightDirector.Add<FdSensorsUi>();
            // Each widget's child object has the same name as the field it is wired to, for
            // example "sensorMaxRangeWidget", and each runs from 0 to 10000.
            foreach (var range in new[] { "sensorMaxRangeWidget", "weaponMaxRangeWidget", "commMaxRangeWidget" })
            {
                sensors.Wire(range, Ranged(FlightDirector, range, 10000f));
            }
            FlightDirector.Add<FdReorientUi>();
            FlightDirector.Add<FdMusicUi>();
            var quickAccess = FlightDirector.Add<FdQuickAccessSoundEffectUi>();
            // Builds four quick-access buttons; index i picks the children QuickAccess{i},
            // QuickAccessColor{i}, QuickAccessImage{i}, QuickAccessIcon{i} and
            // QuickAccessTooltip{i}. Each colour setter's targetGraphic is the image with the same
            // index.
            quickAccess.Wire("soundEffectButtons", Enumerable.Range(0, 4).Select(i => new FdQuickAccessSoundEffectUi.SoundEffectButton
            {
                button = quickAccess.gameObject.Child<MultiClickableButton>($"QuickAccess{i}"),
                colorBlockSetter = quickAccess.gameObject.Child<ColorBlockSetter>($"QuickAccessColor{i}").Wire("targetGraphic", quickAccess.gameObject.Child<UnityEngine.UI.Image>($"QuickAccessImage{i}")),
                iconSetter = quickAccess.gameObject.Child<AsyncSpriteSetter>($"QuickAccessIcon{i}"),
                tooltip = quickAccess.gameObject.Child<Tooltip>($"QuickAccessTooltip{i}")
            }).ToList());
            FlightDirector.Add<FdTargetHealthUi>();
            var motion = FlightDirector.Add<FdTargetMotionUi>();
            // The motion toggles are members of the speed controls' toggle group, as the panel sets them.
            var group = FlightDirector.Child<UnityEngine.UI.ToggleGroup>("SpeedControlsToggleGroup");
            foreach (var toggle in new[] { "meanderToggle", "holdPositionToggle", "followToggle", "combatMotionToggle" })
            {
                var member = FlightDirector.Child<UnityEngine.UI.Toggle>(toggle);
                member.group = group;
                // Each toggle is wired under the same name as its child object.
                motion.Wire(toggle, member);
            }
            FlightDirector.Add<FdTargetPlayerShipUi>();
        }

        /// <summary>
        /// Builds a seven-entry dictionary, one entry per Systems name. For example, kind "Health"
        /// maps "Shields" to the widget child "ShieldsHealth", with a maximum of 100.
        /// </summary>
        private static SerializedDictionary<string, SliderEntryWidget> Sliders(GameObject owner, string kind)
        {
            var sliders = new SerializedDictionary<string, SliderEntryWidget>();
            foreach (var system in Systems)
            {
                sliders[system] = Ranged(owner, $"{system}{kind}", 100f);
            }
            return sliders;
        }

        // A slider entry whose slider runs from 0 to max, as set in the scene.
        private static SliderEntryWidget Ranged(GameObject owner, string name, float max)
        {
            var widget = owner.Child<SliderEntryWidget>(name);
            // The slider is looked up under the widget's own object, so each widget gets its own
            // "Slider" child rather than a shared one.
            var slider = widget.gameObject.Child<UnityEngine.UI.Slider>("Slider");
            slider.maxValue = max;
            return widget.Wire("slider", slider);
        }

        private static GameObject BlipPrefab(BlipType blipType)
        {
            // The prefab is named after the enum value, for example "FlightDirectorBlip".
            var blip = Engine.CreatePrefab($"{blipType}Blip");
            blip.Add<RectTransform>();
            blip.Add<FdSensorBlipUi>().Wire("blipType", blipType);
            // Completed here because the blip is not one of the roots that Build completes.
            SceneBuilder.Complete(blip);
            return blip;
        }

        // A crew station (the one named CrewStationName in the ship config) with its module screens and sensors.
        private void BuildCrewStation()
        {
            CrewStation = SceneBuilder.Node("CrewStation");
            var controllers = new SerializedDictionary<string, CrewStationModuleController>();
            // The dictionary is handed over empty, and the module controllers are added to it
            // below.
            CrewStation.Add<CrewStationUi>().Wire("stationName", CrewStationName).Wire("moduleControllers", controllers);

            // This one ModuleScreen object is wired as the UI for most of the modules below, such
            // as stealth, reactor, repairs, weapons and navigation.
            var screen = CrewStation.Child<CrewStationModuleScreen>("ModuleScreen");
            var controlCenterUi = CrewStation.Child<ControlCenterUi>("ControlCenterUi");
            // Eight task list items, named Task0 to Task7.
            controlCenterUi.Wire("taskListItemUis", Enumerable.Range(0, 8).Select(i => controlCenterUi.gameObject.Child<ControlCenterTaskListItemUi>($"Task{i}")).ToList());
            controllers["ControlCenter"] = CrewStation.Child<ControlCenterModuleController>("ControlCenter").Wire("controlCenterUi", controlCenterUi);
            controllers["Defense"] = CrewStation.Child<DefenseModuleController>("Defense").Wire("shieldsUi", CrewStation.Child<CrewShieldsUi>("ShieldsUi")).Wire("stealthUi", screen);
            controllers["Reactor"] = CrewStation.Child<ReactorModuleController>("Reactor").Wire("reactorUi", screen);
            controllers["Repairs"] = CrewStation.Child<RepairsModuleController>("Repairs").Wire("repairsUi", screen);
            controllers["SynthesisLab"] = CrewStation.Child<SynthesisLabModuleController>("SynthesisLab").Wire("synthesisLabUi", screen);
            controllers["Weapons"] = CrewStation.Child<WeaponsModuleController>("Weapons").Wire("ammoUi", screen).Wire("fireButtonUi", screen);
            controllers["WebView"] = CrewStation.Child<WebViewModuleController>("WebView").Wire("webViewUi", screen);
            controllers["Navigation"] = CrewStation.Child<NavigationModuleController>("Navigation").Wire("steeringUi", screen).Wire("buttonsUi", screen);
            // Communications is the only module here with no UI wired.
            controllers["Communications"] = CrewStation.Child<CommunicationsModuleController>("Communications");

            // Operations sensors use the NavigationAndSensors blip type, and the target details
            // panel reads from them.
            var operationsSensors = CrewStation.Child<OperationsSensors>("OperationsSensors").Wire("blipType", BlipType.NavigationAndSensors);
            var targetDetails = CrewStation.Child<OperationsTargetDetailsUi>("TargetDetails").Wire("navigationSensors", operationsSensors);
            controllers["OperationsSensors"] = CrewStation.Child<OperationSensorsModuleController>("OperationsSensorsModule").Wire("targetDetailsUi", targetDetails).Wire("viewscreenHudUi", screen);
            CrewStation.Child<NavigationSensors>("NavigationSensors").Wire("blipType", BlipType.NavigationAndSensors);
            // Weapons sensors use their own blip type and are wired with allowTargetOwnShip set to
            // false.
            CrewStation.Child<WeaponsSensors>("WeaponsSensors").Wire("blipType", BlipType.Weapons).Wire("allowTargetOwnShip", false);
            CrewStation.Add<CommunicationsAntenna>();
            // Both reactor bars use the systemId "Reactor", which is one of the Systems names.
            CrewStation.Child<HealthSignalReceiver>("ReactorHealthBar").Wire("systemId", "Reactor");
            CrewStation.Child<PowerSignalReceiver>("ReactorPowerBar").Wire("systemId", "Reactor");
        }
    }
}
