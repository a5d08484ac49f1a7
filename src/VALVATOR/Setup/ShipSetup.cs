/*
 * Runs once when the server starts. The ship config id comes from PlayerPrefs, and its JSON is
 * read from the content pack's Ships folder. Each serialized state or controller is then
 * initialized from its section of that config. The async follow-up waits a frame, stamps the ship
 * id and name onto each AssignedShip found in the scene, loads the selected default script and
 * fires a ScriptsTriggerScriptFromFile cue targeted at shipId. A failed read or parse stops
 * everything: no component is initialized and no script runs.
 */
using System.IO;
using Cysharp.Threading.Tasks;
using Mirror;
using Template.Scripts.Utilities;
using UnityEngine;
using VALVATOR.Config;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Scripting;
using VALVATOR.Ship.Alerts;
using VALVATOR.Ship.CrewStations;
using VALVATOR.Ship.CrewStations.Repairs;
using VALVATOR.Ship.Inventory;
using VALVATOR.Ship.Systems;
using VALVATOR.Ship.Weapons;

namespace VALVATOR.Setup
{
    // Sets up the player ship when the server starts: loads its config from the content pack, initializes each state,
    // assigns the ship, loads the scripts and runs the selected default script.
    public class ShipSetup : NetworkBehaviour
    {
        /// <summary>
        /// Id given to the spawned object, passed to each AssignedShip and used as the target of
        /// the script cue.
        /// </summary>
        [SerializeField] private int shipId = 1;
        [SerializeField] private SpawnedObject spawnedObject;
        [SerializeField] private CrewStationState crewStationState;
        [SerializeField] private ControlCenterState controlCenterState;
        [SerializeField] private InventoryState inventoryState;
        [SerializeField] private SystemHealthController systemHealthController;
        [SerializeField] private PowerController powerController;
        [SerializeField] private RepairCrewController repairCrewController;
        [SerializeField] private ShipWeaponsController shipWeaponsController;

        public override void OnStartServer()
        {
            string configId = PlayerPrefs.GetString(SessionPrefConstants.AssignedShipConfigIdKey, SessionPrefConstants.AssignedShipConfigFallbackValue);
            // For config id "X" this resolves to ContentPackPath/Ships/X.json.
            string path = Path.Combine(ConfigManager.ContentPackPath, "Ships", configId + ".json");

            if (!FileUtilities.TryReadFromFile(path, out string json) || !JsonHelper.TryDeserializeObject(json, out ShipConfig config))
            {
                Debug.LogError($"[ShipSetup] Failed to load ship config '{path}'.");
                return;
            }

            // The id is assigned before the initializers run, and ShipWeaponsController receives
            // this same spawnedObject; the player ship label goes into its affiliation labels.
            spawnedObject.AssignId(shipId);
            spawnedObject.NpcAffiliationState.Labels.Add(GeneralConstants.PlayerShipLabel);
            crewStationState.Initialize(config.crewStations);
            // ControlCenterState and PowerController each take a second config section (crew
            // stations, systems) besides their own.
            controlCenterState.Initialize(config.controlCenter, config.crewStations);
            inventoryState.Initialize(config.inventory);
            systemHealthController.Initialize(config.systems);
            powerController.Initialize(config.power, config.systems);
            repairCrewController.Initialize(config.repairs);
            shipWeaponsController.Initialize(config.weapons, spawnedObject);
            Debug.Log($"[ShipSetup] Initialized ship '{config.name}' ({configId}) with id {shipId}.");

            // Fire-and-forget: OnStartServer returns at once and the rest continues
            // asynchronously.
            AssignShipAndRunScript(config.name).Forget();
        }

        private async UniTaskVoid AssignShipAndRunScript(string shipName)
        {
            // Defers the remaining work to the next frame, after OnStartServer has finished
            // initializing the states above.
            await UniTask.DelayFrame(1);

            foreach (var assignedShip in FindObjectsByType<AssignedShip>())
            {
                assignedShip.SetId(shipId, shipName, null);
            }

            string scriptId = ConfigManager.SelectedDefaultScriptId;
            var status = await ConfigManager.RequestScriptConfigLoad(scriptId);
            // When the scripts are not ready, the errors are joined with spaces into one log line
            // and no cue is sent.
            if (!status.ready)
            {
                Debug.LogError($"[ShipSetup] Scripts not ready: {string.Join(" ", status.errors)}");
                return;
            }

            Debug.Log($"[ShipSetup] Running script '{status.uiString}' ({scriptId}).");
            Cue.CreateAndExecute(CueType.ScriptsTriggerScriptFromFile, new TriggerCueOrCueCardByIdData { id = scriptId }, shipId);
        }
    }
}
