/*
 * Waits for its own station on its assigned ship to log in, then looks up that station's details.
 * It calls Init on each module controller whose id is listed among those modules.
 */
using AYellowpaper.SerializedCollections;
using deVoid.Utils;
using UnityEngine;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Ship.CrewStations;

namespace VALVATOR.UI.CrewStations
{
    // A crew station's screen: once its station logs in, hands each module controller its module config.
    public class CrewStationUi : MonoBehaviour
    {
        [SerializeField] private AssignedShip assignedShip;
        [SerializeField] private CrewStationState crewStationState;
        [SerializeField] private string stationName;
        [SerializeField] private SerializedDictionary<string, CrewStationModuleController> moduleControllers = new();

        private void Awake()
        {
            Signals.Get<CrewStationLoginChangedSignal>().AddListener(OnLoginChanged);
        }

        private void OnDestroy()
        {
            Signals.Get<CrewStationLoginChangedSignal>().RemoveListener(OnLoginChanged);
        }

        private void OnLoginChanged(int shipId, string station, bool loggedIn)
        {
            // Ignores other ships, other stations and logouts. Each repeated login initializes the
            // controllers again.
            if (shipId != assignedShip.Id || station != stationName || !loggedIn)
            {
                return;
            }

            var details = crewStationState.GetStationDetailsByName(stationName);
            foreach (var module in details.modules)
            {
                // A module with no matching controller is skipped, and a controller with no listed
                // module is never initialized.
                if (moduleControllers.TryGetValue(module.id, out var controller))
                {
                    controller.Init(module, stationName);
                }
            }
        }
    }
}
