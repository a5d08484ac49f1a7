using System.Linq;
using UnityEngine;
using VALVATOR.Config;
using VALVATOR.Networking;
using VALVATOR.Scripting;
using Object = UnityEngine.Object;

namespace Valvator.Example
{
    // The objects that Unity's Stage, Flight Director and crew-station scenes and the ship prefab would hold.
    public sealed partial class Scene
    {
        public static readonly string[] Systems = { "Reactor", "Engines", "Weapons", "Shields", "Sensors", "Communications", "SynthesisLab" };
        public const string CrewStationName = "Operations";

        public GameObject Stage { get; private set; }
        public GameObject Ship { get; private set; }
        public GameObject FlightDirector { get; private set; }
        public GameObject CrewStation { get; private set; }
        public GameObject Audio { get; private set; }
        public GameObject NpcPrefab { get; private set; }

        /// <summary>Builds the scene on a content pack, starts the Mirror host and runs Unity's after-scene-load step.</summary>
        public static Scene Build(string contentPack, string scriptId = null)
        {
            Engine.Reset();
            ConfigManager.ContentPackPath = System.IO.Path.GetFullPath(contentPack);
            ConfigManager.SelectedDefaultScriptId = scriptId;

            var scene = new Scene();
            scene.BuildNpcPrefab();
            scene.BuildStage();
            scene.BuildShip();
            scene.BuildAudio();
            scene.BuildFlightDirector();
            scene.BuildCrewStation();

            var roots = new[] { scene.Stage, scene.Ship, scene.Audio, scene.FlightDirector, scene.CrewStation };
            foreach (var root in roots.Append(scene.NpcPrefab))
            {
                SceneBuilder.Complete(root);
            }
            foreach (var root in roots)
            {
                root.SetActive(true);
            }
            Engine.RunAfterSceneLoad(typeof(Cue).Assembly);
            scene.Stage.GetComponent<ValvatorNetworkManager>().StartHost();
            return scene;
        }

        /// <summary>The one component of this type in the scene.</summary>
        public static T Get<T>() where T : class => Object.FindFirstObjectByType<T>();
    }
}
