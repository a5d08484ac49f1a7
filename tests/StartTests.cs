/*
 * Builds the Demo scene, runs it for 5 s and checks that setup and the Demo script left the crew
 * stations, time, alert level, inventory, system health, music, the spawned frigate and the
 * started special procedure as configured, with no logged errors.
 */
using System.Linq;
using UnityEngine;
using Valvator.Example;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Setup;
using VALVATOR.Ship.Alerts;
using VALVATOR.Ship.CrewStations;
using VALVATOR.Ship.Inventory;
using VALVATOR.Ship.Systems;
using VALVATOR.Audio;
using Xunit;

namespace Valvator.Tests
{
    public class StartTests
    {
        [Fact]
        public void ExampleSceneInitializesTheShipAndRunsTheDemoScript()
        {
            using var log = new LogCapture();
            Scene.Build(Paths.ContentPack, "Demo");
            // Five seconds covers the Demo script's start-up cues, including the frigate that
            // arrives at 3 s.
            Engine.RunFor(5f);

            Assert.True(log.Has("[ShipSetup] Initialized ship 'Example Ship'"));
            Assert.True(log.Has("[ShipSetup] Running script 'Demo'"));
            var stations = Scene.Get<CrewStationState>();
            Assert.Equal(new[] { "Operations", "Helm", "Viewscreen" }, stations.GetAllStationNames());
            Assert.True(stations.GetStationDetailsByName("Operations").loggedIn);
            Assert.True(TimeState.TimeRunning);
            Assert.Equal("Yellow", Scene.Get<AlertsState>().Peek("alertLevel"));
            Assert.Equal(25, Scene.Get<InventoryState>().GetQuantityForItemId("Metal"));
            Assert.Equal(0.8f, Scene.Get<SystemHealthController>().GetHealthPercentForSystem("Engines"), 3);
            Assert.Equal("Ambient", Scene.Get<MusicState>().Peek("album"));
            Assert.Contains(SpawnedObject.AllSpawnedObjects, o => o.CharacterState.CharacterName == "Frigate");
            Assert.True(log.Has("Started Special Procedure 'Stabilize Core'"));
            Assert.Empty(log.Errors);
        }
    }
}
