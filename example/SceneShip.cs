/*
 * Assembles the player ship as one inactive root. It holds the ship's identity and character
 * components; its crew-station, system, inventory, repair, weapons and audio state components; and
 * the synchronized collections these use, each on its own named child. Many children share a
 * collection type, and Complete's Find returns nothing when a type has more than one match in the
 * root. So every collection is handed over by name here, and Complete later fills only fields that
 * are still empty and have a single match.
 */
using System.Linq;
using UnityEngine;
using UnitySteer.Behaviors;
using VALVATOR.Audio;
using VALVATOR.NPCs;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Networking;
using VALVATOR.Setup;
using VALVATOR.Ship;
using VALVATOR.Ship.Alerts;
using VALVATOR.Ship.CrewStations;
using VALVATOR.Ship.CrewStations.Repairs;
using VALVATOR.Ship.Defense;
using VALVATOR.Ship.Helm;
using VALVATOR.Ship.Inventory;
using VALVATOR.Ship.Shared;
using VALVATOR.Ship.Systems;
using VALVATOR.Ship.Weapons;

namespace Valvator.Example
{
    public sealed partial class Scene
    {
        // The player ship prefab: its id, its states with their sync collections, and the set-up.
        private void BuildShip()
        {
            // Built without a parent, so the ship stays inactive until Scene.Build has completed
            // and activated it.
            Ship = SceneBuilder.Node("PlayerShip");
            Ship.Add<SpawnedObject>();
            Ship.Add<ShipController>();
            Ship.Add<CharacterStateBase>().Wire("characterName", "Example Ship").Wire("classification", "Player Ship").Wire("size", 60f);
            Ship.Add<CharacterHealthBase>();
            Ship.Add<NpcAffiliationState>();
            Ship.Add<DetectableObject>();
            Ship.Add<ShipSetup>();
            Ship.Add<AlertsState>();
            Ship.Add<StatusState>();

            // The same station-health dictionary goes to both the health controller and the
            // crew-station state, so both hold one collection.
            var stationHealth = Ship.Child<SyncDictionaryFloat>("StationHealth");
            // The logged-in dictionary is shared the same way by the crew-station state and the
            // control-center state.
            var loggedIn = Ship.Child<SyncDictionaryBool>("LoggedIn");
            // This wiring is needed because the ship has five SyncDictionaryFloat children
            // (StationHealth, SystemHealth, SystemPower, FiringWindUp, FiringCooldown), which
            // Complete could not tell apart.
            Ship.Add<CrewStationHealthController>().Wire("healthDictionary", stationHealth);
            Ship.Add<CrewStationState>()
                .Wire("stationNameList", Ship.Child<SyncListString>("StationNames"))
                .Wire("connectedDictionary", Ship.Child<SyncDictionaryBool>("Connected"))
                .Wire("loggedInDictionary", loggedIn)
                .Wire("healthDictionary", stationHealth)
                .Wire("overlayDictionary", Ship.Child<SyncDictionaryString>("Overlay"))
                .Wire("moduleJsonDataDictionary", Ship.Child<SyncDictionaryString>("ModuleJson"))
                .Wire("stationStaticDetailsJsonDictionary", Ship.Child<SyncDictionaryString>("StaticDetails"))
                .Wire("spriteTransferer", Ship.Child<ChunkedSpriteTransferer>("CrewStationTransfer"));
            // A second ChunkedSpriteTransferer child goes here; with three under the ship, each
            // owner is given its own by name.
            Ship.Add<ControlCenterState>()
                .Wire("loggedInDictionary", loggedIn)
                .Wire("spriteTransferer", Ship.Child<ChunkedSpriteTransferer>("ControlCenterTransfer"));

            var systemHealth = Ship.Child<SyncDictionaryFloat>("SystemHealth");
            var systemPower = Ship.Child<SyncDictionaryFloat>("SystemPower");
            // ToList builds a new list on each call, so the health and power controllers each get
            // their own copy of the seven system names.
            Ship.Add<SystemHealthController>().Wire("healthDictionary", systemHealth).Wire("supportedSystems", Systems.ToList());
            Ship.Add<SystemHealthState>();
            // The signaler receives the same dictionary the health controller was given; the power
            // signaler below pairs with the power controller the same way.
            Ship.Add<HealthSignaler>().Wire("currentValueDict", systemHealth);
            Ship.Add<PowerController>().Wire("powerDictionary", systemPower).Wire("supportedSystems", Systems.ToList());
            Ship.Add<PowerState>();
            Ship.Add<PowerSignaler>().Wire("currentValueDict", systemPower);

            // Four SyncDictionaryInt children exist on the ship (Quantity, Capacity, CurrentAmmo,
            // MaxAmmo), so the inventory's two are named explicitly.
            Ship.Add<InventoryState>()
                .Wire("quantityDictionary", Ship.Child<SyncDictionaryInt>("Quantity"))
                .Wire("capacityDictionary", Ship.Child<SyncDictionaryInt>("Capacity"))
                .Wire("inventoryJsonDataDictionary", Ship.Child<SyncDictionaryString>("InventoryJson"))
                .Wire("spriteTransferer", Ship.Child<ChunkedSpriteTransferer>("InventoryTransfer"));

            // These components get nothing here; any serialized fields they have are left for
            // Complete to fill from single matches.
            Ship.Add<ShieldController>();
            Ship.Add<DefenseState>();
            Ship.Add<HelmState>();
            Ship.Add<ShipDamageHandler>();

            // RepairCrew is built with new rather than added to an object, and one is made for
            // each of the three ids, giving the controller an array of three.
            var crews = new[] { "Alpha", "Bravo", "Charlie" }.Select(id => new RepairCrew().Wire("crewId", id)).ToArray();
            Ship.Add<RepairCrewController>().Wire("repairCrews", crews);
            // Each repair-crew collection is its own child, and two of them share a type, so both
            // are named explicitly.
            Ship.Add<RepairCrewState>()
                .Wire("crewAssignmentDictionary", Ship.Child<SyncDictionaryString>("CrewAssignment"))
                .Wire("crewStatusDictionary", Ship.Child<SyncDictionaryString>("CrewStatus"))
                .Wire("crewHelpRequestedDictionary", Ship.Child<SyncDictionaryBool>("CrewHelpRequested"));

            // Seven separate weapon collections of three types are named explicitly, since several
            // of each type already exist on the ship.
            Ship.Add<WeaponsSystemState>()
                .Wire("loadedWeaponIdDict", Ship.Child<SyncDictionaryString>("LoadedWeaponId"))
                .Wire("loadedWeaponLabelDict", Ship.Child<SyncDictionaryString>("LoadedWeaponLabel"))
                .Wire("currentAmmoDict", Ship.Child<SyncDictionaryInt>("CurrentAmmo"))
                .Wire("maxAmmoDict", Ship.Child<SyncDictionaryInt>("MaxAmmo"))
                .Wire("ammoLabelsDict", Ship.Child<SyncDictionaryString>("AmmoLabels"))
                .Wire("firingWindUpTimeDict", Ship.Child<SyncDictionaryFloat>("FiringWindUp"))
                .Wire("firingCooldownDict", Ship.Child<SyncDictionaryFloat>("FiringCooldown"));
            Ship.Add<ShipWeaponsController>();
            Ship.Add<SensorsAndCommsState>();

            // The audio and volume states sit on the ship alongside the other states.
            Ship.Add<MusicState>();
            Ship.Add<SoundEffectState>();
            Ship.Add<VolumeState>();
        }
    }
}
