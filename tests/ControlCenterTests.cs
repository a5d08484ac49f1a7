/*
 * Tests the Control Center crew station by building the example scene on the ControlCenterDemo
 * script and driving it the way a player would, then stepping the engine so the change reaches
 * state, UI and log. State and UI are read back through Peek on named private fields, and Tasks
 * decodes the current task list from ControlCenterState each time it is read. Player input goes
 * through Perform and Press, which find a gizmo's widget by a name built from its GizmoType, set
 * or click it, and step the engine. Each test builds the scene first, and most then wait until the
 * 'Stabilize Core' procedure has started before acting.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using deVoid.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valvator.Example;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Scripting;
using VALVATOR.Config.CrewStations;
using VALVATOR.Ship.Alerts;
using VALVATOR.Ship.CrewStations;
using VALVATOR.Ship.Inventory;
using VALVATOR.UI.CrewStations;
using VALVATOR.UI.CrewStations.ControlCenter;
using Template.Scripts.Utilities;
using Xunit;

namespace Valvator.Tests
{
    public class ControlCenterTests
    {
        /// <summary>
        /// These properties look the component up again on every access, so they always read the
        /// scene built most recently.
        /// </summary>
        private static ControlCenterState State => Scene.Get<ControlCenterState>();
        private static ControlCenterUi Ui => Scene.Get<ControlCenterUi>();
        /// <summary>
        /// Peek reads a private field by name; the casts throw if the field holds another type.
        /// </summary>
        private static string Title => (string)State.Peek("specialProcedure");
        private static int Index => (int)State.Peek("currentTaskIndex");
        private static float Progress => (float)State.Peek("progress");
        private static string Status => (string)Scene.Get<StatusState>().Peek("status");
        private static int Torpedoes => Scene.Get<InventoryState>().GetQuantityForItemId("Torpedo");

        /// <summary>
        /// The list is decoded fresh on each access, so it reflects the current tasks, and it is
        /// null if tasksJson does not deserialize.
        /// </summary>
        private static List<ControlCenterProcedureTask> Tasks =>
            ((string)State.Peek("tasksJson")).TryDeserializeObject(out List<ControlCenterProcedureTask> tasks) ? tasks : null;

        // The ControlCenterDemo script logs in Operations and starts 'Stabilize Core' (3 tasks, reward ProcedureReward).
        private static void StartDemo()
        {
            Scene.Build(Paths.ContentPack, "ControlCenterDemo");
            // Waits, up to the 5f limit, until the script has started the procedure, then takes
            // two more steps so the updates that follow the title change are in place before tests
            // read state.
            Assert.True(Engine.RunUntil(() => Title == "Stabilize Core", 5f));
            Engine.Step(2);
        }

        private static void Run(string cueType, object data)
        {
            Cue.CreateAndExecute(cueType, data, 1);
            Engine.Step(2);
        }

        private static T Widget<T>(GizmoType gizmo, string control) where T : Component
        {
            var name = gizmo.ToString();
            // The field name is the gizmo name with its first letter lowered and its last
            // character moved after "Gizmo": SliderA gives "s" + "lider" + "Gizmo" + "A" =
            // "sliderGizmoA", and HexButtonB gives "hexButtonGizmoB".
            var widget = (MonoBehaviour)Ui.Peek(char.ToLower(name[0]) + name[1..^1] + "Gizmo" + name[^1]);
            return (T)widget.Peek(control);
        }

        private static void Press(GizmoType button)
        {
            // A default PointerEventData reports the left button, which Unity's Button needs
            // before it invokes onClick.
            Widget<Button>(button, "button").OnPointerClick(new PointerEventData(null));
            Engine.Step(2);
        }

        // What the player does on the crew screen for a task.
        private static void Perform(ControlCenterProcedureTask task)
        {
            switch (task.gizmoType)
            {
                // Setting Slider.value or Toggle.isOn raises the change event only when the value
                // differs, so a task asking for the value already shown would not register.
                case GizmoType.SliderA or GizmoType.SliderB or GizmoType.SliderC:
                    Widget<Slider>(task.gizmoType, "slider").value = task.sliderValue;
                    break;
                case GizmoType.FlipSwitchA or GizmoType.FlipSwitchB:
                    Widget<Toggle>(task.gizmoType, "toggle").isOn = task.switchValue;
                    break;
                default:
                    Press(task.gizmoType);
                    break;
            }
            // Button tasks get two steps from Press and two more here; slider and switch tasks get
            // only these two.
            Engine.Step(2);
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException when no controller is registered under the id.
        /// </summary>
        private static CrewStationModuleController Controller(string moduleId) =>
            ((IDictionary<string, CrewStationModuleController>)Scene.Get<CrewStationUi>().Peek("moduleControllers"))[moduleId];

        private static string Text(Component owner, string field) => ((TMP_Text)owner.Peek(field)).text;

        [Fact]
        public void StartSpecialProcedureGeneratesTasksRunsTheStartedCardAndSignalsTheState()
        {
            // The listeners are attached after Build but before the engine runs, so they catch the
            // first values the script raises; the -1 starting values tell "never signalled" apart
            // from a signalled 0.
            using var log = new LogCapture();
            Scene.Build(Paths.ContentPack, "ControlCenterDemo");
            string title = null, tasksJson = null;
            int index = -1;
            float progress = -1f;
            Signals.Get<ControlCenterSpecialProcedureChangedSignal>().AddListener((_, v) => title = v);
            Signals.Get<ControlCenterTasksChangedSignal>().AddListener((_, v) => tasksJson = v);
            Signals.Get<ControlCenterCurrentTaskIndexChangedSignal>().AddListener((_, v) => index = v);
            Signals.Get<ControlCenterProgressChangedSignal>().AddListener((_, v) => progress = v);
            Assert.True(Engine.RunUntil(() => title == "Stabilize Core", 5f));
            Engine.Step(2);

            // The script asks for 'Too Early' before any station is logged in, and that request is
            // expected to be refused with a warning, not an error.
            Assert.True(log.Has("Ignoring Special Procedure 'Too Early' because no logged-in Control Center stations are available."));
            Assert.True(log.Has("Started Special Procedure 'Stabilize Core' with 3 task(s) across 1 Control Center station(s)."));
            Assert.Equal((string)State.Peek("tasksJson"), tasksJson);
            Assert.Equal(3, Tasks.Count);
            // With only Operations logged in, every task's display text carries that station's
            // name as a prefix.
            Assert.All(Tasks, t => Assert.StartsWith("Operations: ", t.displayText));
            Assert.Equal(0, index);
            Assert.Equal(0f, progress);
            Assert.Equal("Special procedure in progress", Status);
            Assert.Empty(log.Errors);
        }

        [Fact]
        public void CrewScreenGizmosCompleteTheTasksAndTheProcedureRunsItsCueCard()
        {
            using var log = new LogCapture();
            StartDemo();
            var tasks = Tasks;
            var torpedoes = Torpedoes;
            // All tasks but the last are done one by one; after task i the index is i + 1 and
            // progress is (i + 1) / 3, so 0.333 and then 0.667, compared to three decimal places.
            for (var i = 0; i < tasks.Count - 1; i++)
            {
                Perform(tasks[i]);
                Assert.Equal(i + 1, Index);
                Assert.Equal((i + 1) / 3f, Progress, 3);
            }

            Perform(tasks[^1]);
            Assert.True(log.Has("Completed Special Procedure 'Stabilize Core'."));
            Assert.Equal(1f, Progress);
            Assert.Equal("Special procedure completed", Status);
            // The reward must not have arrived 1.8 s after completion but must have arrived by 2.2
            // s, and by then the procedure title is cleared to empty.
            Engine.RunFor(1.8f);
            Assert.Equal(torpedoes, Torpedoes);
            Engine.RunFor(0.4f);
            Assert.Equal(torpedoes + 1, Torpedoes);
            Assert.Equal(string.Empty, Title);
            Assert.Empty(log.Errors);
        }

        [Fact]
        public void ScriptAssistsCompletesThenCancelsTheNextProcedure()
        {
            using var log = new LogCapture();
            StartDemo();
            // After 20.5 s the script's assist has completed exactly one of the three tasks; five
            // seconds more completes the rest.
            Engine.RunFor(20.5f);
            Assert.Equal(1, Index);
            Assert.Equal(1 / 3f, Progress, 3);

            Engine.RunFor(5f);
            Assert.True(log.Has("Completed Special Procedure 'Stabilize Core'."));
            // The script then starts 'Vent Plasma' and cancels it; a later assist finds nothing in
            // progress and logs that it cannot help.
            Assert.True(Engine.RunUntil(() => Title == "Vent Plasma", 5f));
            Assert.True(Engine.RunUntil(() => Status == "Special procedure canceled", 5f));
            Assert.Equal(string.Empty, Title);
            Assert.True(log.Has("Cannot assist Special Procedure because no procedure is currently in progress."));
        }

        [Fact]
        public void CrewScreenShowsSettingsProcedureAndSprites()
        {
            StartDemo();
            var ui = Ui;
            Assert.Equal("REACTOR CORE", Text(ui, "systemTitle"));
            Assert.Equal("Coolant", Text((Component)ui.Peek("sliderGizmoA"), "titleText"));
            // The max value of 4 comes from the Operations Control Center module settings in the
            // content pack.
            Assert.Equal(4f, Widget<Slider>(GizmoType.SliderA, "slider").maxValue);
            Assert.Equal("PUMPS", Text((Component)ui.Peek("flipSwitchGizmoA"), "labelText"));
            Assert.Equal("Seal", Text((Component)ui.Peek("hexButtonGizmoB"), "titleText"));
            var images = new[] { Widget<Image>(GizmoType.HexButtonA, "iconImage"), Widget<Image>(GizmoType.HexButtonB, "iconImage"), (Image)ui.Peek("systemImage") };
            // Sprites load after the scene is built, so the test waits until all three images have
            // one.
            Assert.True(Engine.RunUntil(() => images.All(i => i.sprite != null), 5f));
            // Each sprite's texture, encoded back to PNG, must equal the bytes of its source file
            // in the pack.
            Assert.Equal(new[] { "ButtonA", "ButtonB", "ControlCenterSystem" }.Select(f => File.ReadAllBytes(Path.Combine(Paths.ContentPack, "Images", f + ".png"))),
                images.Select(i => i.sprite.texture.EncodeToPNG()));

            Assert.Equal("STABILIZE CORE", Text(ui, "procedureTitleText"));
            Assert.True(((GameObject)ui.Peek("specialProcedureContainer")).activeSelf);
            Perform(Tasks[0]);
            var items = (List<ControlCenterTaskListItemUi>)ui.Peek("taskListItemUis");
            // Returns the one status text that is active; Single throws if none or more than one
            // is shown.
            string Shown(ControlCenterTaskListItemUi item) =>
                new[] { "completedText", "activeText", "pendingText" }.Single(f => ((Component)item.Peek(f)).gameObject.activeSelf);
            // After the first task is done, the rows read completed, active and pending in that
            // order.
            Assert.Equal(new[] { "completedText", "activeText", "pendingText" }, items.Take(3).Select(Shown));
            Assert.Equal(Tasks[1].displayText.ToUpperInvariant(), Text(items[1], "activeText"));
            // Rows past the three tasks exist but are hidden.
            Assert.All(items.Skip(3), item => Assert.False(item.gameObject.activeSelf));
            Assert.Equal(1 / 3f, ((Slider)ui.Peek("procedureProgressSlider")).value, 3);
        }

        [Fact]
        public void ModuleControllersHandTheirSettingsOrDefaultsToTheirScreens()
        {
            using var log = new LogCapture();
            Scene.Build(Paths.ContentPack, "ControlCenterDemo");
            var screens = new List<(CrewStationModuleController controller, CrewStationModuleScreen screen)>();
            // Weapons and Navigation each appear twice because each has two screen fields; every
            // pair wires a new screen component in place of the controller's own.
            foreach (var (id, field) in new[] { ("Defense", "stealthUi"), ("Reactor", "reactorUi"), ("Repairs", "repairsUi"), ("SynthesisLab", "synthesisLabUi"),
                ("Weapons", "ammoUi"), ("Weapons", "fireButtonUi"), ("WebView", "webViewUi"), ("Navigation", "steeringUi"), ("Navigation", "buttonsUi"), ("OperationsSensors", "viewscreenHudUi") })
            {
                screens.Add((Controller(id), Controller(id).gameObject.AddComponent<CrewStationModuleScreen>()));
                Controller(id).Wire(field, screens[^1].screen);
            }
            Assert.True(Engine.RunUntil(() => Title == "Stabilize Core", 5f));

            // Assert.Same compares references: a controller with settings must hand its screen
            // that exact object, and one without must hand the "none" string reference.
            Assert.All(screens, s => Assert.Same(s.controller.Peek("_settings") ?? "none", s.screen.Settings));
            Assert.Same(Controller("Defense").Peek("_settings"), Scene.Get<CrewShieldsUi>().Settings);
            // Initialising Control Center again from a config with no settings makes the UI fall
            // back to an empty title and a 0 slider maximum.
            Controller("ControlCenter").Init(new CrewStationModuleConfig { id = "ControlCenter" }, "Helm");
            Assert.Equal(string.Empty, Text(Ui, "systemTitle"));
            Assert.Equal(0f, Widget<Slider>(GizmoType.SliderA, "slider").maxValue);
            Assert.Empty(log.Errors);
        }

        [Fact]
        public void ModuleControllerLogsAScreenThatIsNotAConsumerAndSettingsItCannotRead()
        {
            using var log = new LogCapture();
            Scene.Build(Paths.ContentPack, "ControlCenterDemo");
            // CrewStationUi is wired into the reactor's screen field to check that a screen
            // lacking the consumer interface is logged instead of used.
            Controller("Reactor").Wire("reactorUi", Scene.Get<CrewStationUi>());
            Assert.True(Engine.RunUntil(() => Title == "Stabilize Core", 5f));
            Assert.True(log.Has("[ReactorModuleController] reactorUi (CrewStationUi) does not implement IReactorModuleSettingsConsumer interface."));

            "{\"id\": \"Weapons\", \"settings\": [1]}".TryDeserializeObject(out CrewStationModuleConfig module);
            Controller("Weapons").Init(module, "Operations");
            Assert.True(log.Has("[WeaponsModuleController] Module 'Weapons' has settings flag but failed to deserialize WeaponsModuleSettings."));
        }

        [Fact]
        public void TasksAreGeneratedPerLoggedInControlCenterStation()
        {
            StartDemo();
            // Connecting and logging in Helm makes two logged-in stations, so two tasks per crew
            // gives 2 × 2 = 4 tasks.
            Run("CrewStations.SetConnected", new { station = "Helm", value = true });
            Run("CrewStations.SetLoggedIn", new { station = "Helm", value = true });
            Run("ControlCenter.StartSpecialProcedure", new { title = "Drill", tasksPerCrew = 2 });

            var tasks = Tasks;
            Assert.Equal(4, tasks.Count);
            // Tasks come in rounds of one per station, and order within a round is not fixed,
            // hence the sort before comparing.
            for (var round = 0; round < 2; round++)
            {
                Assert.Equal(new[] { "Helm", "Operations" }, tasks.Skip(round * 2).Take(2).Select(t => t.station).OrderBy(s => s));
            }
            // Tasks for Helm are never slider tasks.
            Assert.All(tasks.Where(t => t.station == "Helm"), t => Assert.DoesNotContain(t.gizmoType, new[] { GizmoType.SliderA, GizmoType.SliderB, GizmoType.SliderC }));
        }

        [Fact]
        public void ANonMatchingGizmoDoesNotAdvanceAndAButtonPressCompletesAtMostOneTask()
        {
            StartDemo();
            // Reseeds Unity's Random and restarts 'Drill' until every generated task asks for
            // HexButtonA; with only Operations logged in that is two tasks.
            var seed = 0;
            do
            {
                Random.InitState(seed++);
                Run("ControlCenter.StartSpecialProcedure", new { title = "Drill", tasksPerCrew = 2 });
            }
            while (!Tasks.All(t => t.gizmoType == GizmoType.HexButtonA));

            // A button other than the one the current task asks for leaves the index at 0.
            Press(GizmoType.HexButtonB);
            Assert.Equal(0, Index);
            // A single press completes only one task, even though the next task asks for the same
            // button.
            Press(GizmoType.HexButtonA);
            Assert.Equal(1, Index);
            Press(GizmoType.HexButtonA);
            Assert.Equal(2, Index);
            Assert.Equal(1f, Progress);
        }

        /// <summary>
        /// A title of only whitespace counts as empty, and zero tasks per crew is refused.
        /// </summary>
        [Theory]
        [InlineData(" ", 2, "Ignoring Special Procedure with an empty title.")]
        [InlineData("Drill", 0, "Ignoring Special Procedure 'Drill' because TasksPerCrew must be greater than zero.")]
        public void StartIsRefused(string title, int tasksPerCrew, string warning)
        {
            using var log = new LogCapture();
            StartDemo();
            Run("ControlCenter.StartSpecialProcedure", new { title, tasksPerCrew });
            Assert.True(log.Has(warning));
            // Neither refused start may log a start message for 'Drill'.
            Assert.False(log.Has("Started Special Procedure 'Drill'"));
        }
    }
}
