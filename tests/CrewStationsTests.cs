/*
 * Tests crew station state in the example scene: station setup from the ship config, connecting
 * and logging in by cue or network command, logging out when a client disconnects, health limits,
 * overlays, image transfer and alert and status signals. Start builds the scene on a chosen script
 * and content pack and returns a LogCapture the caller disposes. Run executes one cue without
 * stepping the engine, and Record subscribes to a station signal and turns each dispatch into an
 * "id:station=value" string, so whole signal histories can be compared as lists. NoisePng builds a
 * valid PNG by hand so the image test has a large file that has to be sent in chunks.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using deVoid.Utils;
using Mirror;
using Template.Scripts.Utilities;
using UnityEngine;
using Valvator.Example;
using VALVATOR.Config;
using VALVATOR.Config.CrewStations;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Scripting;
using VALVATOR.Ship.Alerts;
using VALVATOR.Ship.CrewStations;
using Xunit;

namespace Valvator.Tests
{
    public class CrewStationsTests
    {
        private static CrewStationState Stations => Scene.Get<CrewStationState>();

        private static CrewStationDetails Station(string name) => Stations.GetStationDetailsByName(name);

        // Starts the example on the CrewStationsDemo script; the script's first card runs on the first frame.
        private static LogCapture Start(string scriptId = "CrewStationsDemo", string contentPack = null)
        {
            // The capture starts before Build so messages from building the scene and the script's
            // first card are caught.
            var log = new LogCapture();
            Scene.Build(contentPack ?? Paths.ContentPack, scriptId);
            return log;
        }

        /// <summary>
        /// No engine step follows, so callers assert right away or step the engine themselves.
        /// </summary>
        private static void Run(string cueType, object data) => Cue.CreateAndExecute(cueType, data, 1);

        /// <summary>
        /// Each dispatch is stored as "id:station=value", for example "1:Helm=80".
        /// </summary>
        private static List<string> Record<TSignal, T>() where TSignal : ASignal<int, string, T>, new()
        {
            var seen = new List<string>();
            Signals.Get<TSignal>().AddListener((id, station, value) => seen.Add($"{id}:{station}={value}"));
            return seen;
        }

        [Fact]
        public void StationsAreSetUpFromTheShipConfigAndEachChangeIsSignalled()
        {
            using var log = Start("Demo");
            // Stations keep the order of the ship config.
            Assert.Equal(new[] { "Operations", "Helm", "Viewscreen" }, Stations.GetAllStationNames());
            Assert.False(Station("Operations").connected || Station("Operations").loggedIn);
            // Viewscreen starts connected and logged in, and is marked as having no station
            // controls.
            Assert.True(Station("Viewscreen").connected && Station("Viewscreen").loggedIn && Station("Viewscreen").noStationControls);
            Assert.Equal(100f, Station("Helm").health);
            Assert.Equal("", Station("Helm").overlay);
            Assert.Equal("Images/Login.png", Station("Helm").loginImagePath);
            Assert.Equal(new[] { "ControlCenter", "OperationsSensors", "Defense", "Reactor", "Repairs", "SynthesisLab", "Weapons", "Navigation", "WebView" }, Station("Operations").modules.Select(m => m.id));
            Assert.Equal("Coolant", Station("Operations").modules[0].GetSettings<ControlCenterModuleSettings>().sliderA.title);
            Assert.Equal(true, Stations.Peek("allowMenuButton"));
            Engine.Step(2);

            var connected = Record<CrewStationConnectedChangedSignal, bool>();
            var login = Record<CrewStationLoginChangedSignal, bool>();
            var health = Record<CrewStationHealthChangedSignal, float>();
            var overlay = Record<CrewStationOverlayChangedSignal, string>();
            var noControls = Record<CrewStationNoControlsChangedSignal, bool>();
            var menuButton = new List<bool>();
            Signals.Get<AllowMenuButtonOnCrewStationsChangedSignal>().AddListener((_, value) => menuButton.Add(value));
            // Clearing the preference before Initialize makes the re-raised menu-button value
            // false.
            PlayerPrefs.SetInt("Allow Menu Button on Crew Stations", 0);
            JsonHelper.TryDeserializeObject(File.ReadAllText(Path.Combine(Paths.ContentPack, "Ships", "Example_Ship.json")), out ShipConfig config);
            // A station with an empty name is put first to check that it is skipped and does not
            // get a signal.
            config.crewStations.Insert(0, new CrewStationConfig { name = "" });
            // Initializing again with the recorders attached raises every station's values once
            // more, in config order.
            Stations.Initialize(config.crewStations);
            Engine.Step(1);

            Assert.True(log.Has("[CrewStationManager] Skipping crew station with empty name."));
            Assert.Equal(new[] { "1:Operations=False", "1:Helm=False", "1:Viewscreen=True" }, connected);
            Assert.Equal(connected, login);
            // Health can be raised more than once per station here, so duplicates are removed
            // before comparing.
            Assert.Equal(new[] { "1:Operations=100", "1:Helm=100", "1:Viewscreen=100" }, health.Distinct());
            Assert.Equal(new[] { "1:Operations=", "1:Helm=", "1:Viewscreen=" }, overlay);
            Assert.Equal(connected, noControls);
            Assert.Equal(new[] { false }, menuButton);
        }

        [Fact]
        public void StationsConnectAndLogInByCueAndAClientDisconnectLogsOutItsStations()
        {
            using var log = Start();
            // By 0.5 s the script has connected and logged in Helm, through the connection with id
            // 0 that is later disconnected via NetworkServer.localConnection.
            Engine.RunFor(0.5f);
            Assert.True(Station("Helm").connected && Station("Helm").loggedIn);
            Assert.Equal(0, Station("Helm").connectionId);
            Assert.True(log.Has("Set Station Connected cue missing station name"));
            Assert.True(log.Has("Set Station Logged In cue missing station name"));
            Assert.False(Stations.IsModuleLoggedIn("Reactor"));

            // A second crew client (connection 7) takes Operations, as its Command would arrive on the server.
            var crew = new NetworkConnectionToClient(7);
            // The command arrives as JSON with the connection as sender, so Operations records
            // connection id 7.
            Signals.Get<SetCrewStationConnectedCommandSignal>().Dispatch(1, "{\"station\":\"Operations\",\"value\":true}", crew);
            Run(CueType.CrewStationsSetLoggedIn, new { station = "Operations", value = true });
            Assert.Equal(7, Station("Operations").connectionId);
            // Logging in Operations makes the modules it hosts count as logged in.
            Assert.All(new[] { "Reactor", "Repairs", "SynthesisLab" }, id => Assert.True(Stations.IsModuleLoggedIn(id)));

            // Disconnecting connection 7 logs out only the stations that connection owns; Helm
            // stays logged in until the local connection drops.
            crew.Disconnect();
            Assert.False(Station("Operations").connected || Station("Operations").loggedIn);
            Assert.False(Stations.IsModuleLoggedIn("Reactor"));
            Assert.True(Station("Helm").loggedIn);
            // Viewscreen stays connected after both disconnects.
            NetworkServer.localConnection.Disconnect();
            Assert.False(Station("Helm").connected || Station("Helm").loggedIn);
            Assert.True(Station("Viewscreen").connected);
        }

        [Theory]
        [InlineData("Helm", "L+", false, "because station is not connected")]
        [InlineData("Viewscreen", "L-", true, "because station has no station controls")]
        [InlineData("Helm", "C+ L+ C-", false, null)]
        public void LoginNeedsAConnectedStationWithControlsAndDisconnectingLogsOut(string station, string steps, bool loggedIn, string warning)
        {
            using var log = Start("Demo");
            Engine.Step(2);
            // Each step is a letter and a sign: C sets connected, L sets logged in, + means true
            // and - false, so "C+ L+ C-" connects, logs in, then disconnects.
            foreach (var step in steps.Split(' '))
            {
                Run(step[0] == 'C' ? CueType.CrewStationsSetConnected : CueType.CrewStationsSetLoggedIn, new { station, value = step[1] == '+' });
            }
            Assert.Equal(loggedIn, Station(station).loggedIn);
            // A null warning means no log message is checked.
            Assert.True(warning == null || log.Has(warning));
        }

        [Fact]
        public void HealthChangesGoThroughTheHealthControllerAndOverlaysReachConnectedStations()
        {
            using var log = Start();
            Engine.RunFor(0.5f);
            var health = new List<(string station, float value)>();
            Signals.Get<CrewStationHealthChangedSignal>().AddListener((_, station, value) => health.Add((station, value)));
            // The listener records only the changes made between 0.5 s and 2 s.
            Engine.RunFor(1.5f);

            Assert.Equal(new[] { ("Helm", 80f), ("Helm", 50f) }, health.Take(2));
            var before = new Dictionary<string, float> { ["Operations"] = 100f, ["Helm"] = 50f, ["Viewscreen"] = 100f };
            // The third change takes 10 from one randomly chosen station; then every station gains
            // 5, capped at 100. If Helm is hit: 50 → 40 → 45; if Operations is hit: 100 → 90 → 95
            // and Helm ends at 55.
            var (hit, hitValue) = health[2];
            Assert.Equal(before[hit] - 10f, hitValue);
            before[hit] = hitValue;
            Assert.All(before, b => Assert.Equal(Math.Min(100f, b.Value + 5f), Station(b.Key).health));
            // Three Modify cues in the script fail to parse and are expected to be logged as
            // errors.
            Assert.Equal(3, log.Errors.Count(e => e.Contains("Failed to parse Modify")));

            Engine.RunFor(1f);
            // The Damaged overlay reaches Helm and Viewscreen, which are connected; Operations is
            // not connected, so it keeps an empty overlay and a warning is logged.
            Assert.Equal("Damaged", Station("Helm").overlay);
            Assert.Equal("Damaged", Station("Viewscreen").overlay);
            Assert.Equal("", Station("Operations").overlay);
            Assert.True(log.Has("Attempted to set station 'Operations' overlay to Damaged while station is not connected. Ignoring."));
        }

        [Theory]
        [InlineData(CueType.CrewStationsModifyAllHealth, -150f, 0f, 0f)]
        [InlineData(CueType.CrewStationsModifyAllHealth, 50f, 100f, 100f)]
        [InlineData(CueType.CrewStationsModifyRandomHealth, -1000f, 0f, 100f)]
        [InlineData(CueType.CrewStationsModifyRandomHealth, 10f, 100f, 100f)]
        public void RandomAndAllHealthChangesStayInRange(string cueType, float value, float lowest, float highest)
        {
            using var log = Start("Demo");
            Engine.Step(2);
            Run(cueType, new { value });
            var healths = Stations.GetAllStationNames().Select(s => Station(s).health).ToList();
            Assert.Equal(lowest, healths.Min());
            Assert.Equal(highest, healths.Max());
        }

        [Fact]
        public void ImagesAreLoadedFromTheContentPackAndSentToTheAskingClient()
        {
            // The header image is a 96 x 96 noise PNG over 16 KB: it goes in several chunks, one a frame, and arrives last.
            var pack = Paths.CopyContentPack("CrewStationsTestsPack");
            // The copied pack is deleted in the finally block whatever the outcome.
            File.WriteAllBytes(Path.Combine(pack, "Images", "Header.png"), NoisePng(96));
            try
            {
                using var log = Start("Demo", pack);
                // Three steps are enough for the 64-pixel station selection sprites to load.
                Engine.Step(3);
                Assert.Equal(64, Station("Operations").stationSelectionSprite.texture.width);
                Assert.NotNull(Station("Helm").stationSelectionSprite);
                Assert.True(log.Has("for station 'Viewscreen' but no station selection image path is set."));

                var images = new List<string>();
                var pictures = new List<byte[]>();
                void Seen(string text, Sprite sprite)
                {
                    images.Add($"{text} {sprite.texture.width}");
                    pictures.Add(sprite.texture.EncodeToPNG());
                }
                Signals.Get<HeaderImageChangedSignal>().AddListener((id, sprite) => Seen($"header {id}", sprite));
                Signals.Get<LoginImageChangedSignal>().AddListener((id, sprite) => Seen($"login {id}", sprite));
                Signals.Get<ModuleIconChangedSignal>().AddListener((id, transferId, sprite) => Seen($"icon {id} {transferId}", sprite));
                var icon = Guid.NewGuid();
                // The requests are dispatched with a null connection, as if from the local client.
                Signals.Get<RequestHeaderImageCommandSignal>().Dispatch(1, "Operations", null);
                Signals.Get<RequestLoginImageCommandSignal>().Dispatch(1, "Helm", null);
                Signals.Get<RequestModuleIconCommandSignal>().Dispatch(1, ("Images/Ship.png", icon), null);
                // A missing icon file and a station with no header path produce a log message but
                // no image signal.
                Signals.Get<RequestModuleIconCommandSignal>().Dispatch(1, ("Images/Missing.png", Guid.NewGuid()), null);
                Signals.Get<RequestHeaderImageCommandSignal>().Dispatch(1, "Viewscreen", null);
                // After two steps the small login image and icon have arrived, but the header,
                // sent in chunks, has not.
                Engine.Step(2);
                Assert.Equal(new[] { "login 1 64", $"icon 1 {icon} 64" }, images);
                Engine.Step(2);

                Assert.Equal(new[] { "login 1 64", $"icon 1 {icon} 64", "header 1 96" }, images);
                // The received pictures, re-encoded to PNG, must equal the files in the pack, in
                // arrival order.
                Assert.Equal(new[] { "Login", "Ship", "Header" }.Select(f => File.ReadAllBytes(Path.Combine(pack, "Images", f + ".png"))), pictures);
                Assert.True(log.Has("[CrewStationSpriteLoader] Sprite file not found:"));
                Assert.True(log.Has("for station 'Viewscreen' but no header image path is set."));
                Assert.Empty(log.Errors);
            }
            finally
            {
                Directory.Delete(pack, true);
            }
        }

        // A real PNG of random RGBA pixels (noise does not compress, so the file stays larger than its pixels).
        private static byte[] NoisePng(int size)
        {
            // Each row is one filter byte and four bytes per RGBA pixel: 96 × (96 × 4 + 1) =
            // 36,960 bytes.
            var pixels = new byte[size * (size * 4 + 1)];
            new System.Random(7).NextBytes(pixels);
            for (var row = 0; row < size; row++)
            {
                // Filter byte 0 means no filtering, so the random bytes are the pixels as they
                // are.
                pixels[row * (size * 4 + 1)] = 0;
            }
            using var compressed = new MemoryStream();
            // The zlib stream is disposed before compressed is read, so all compressed data has
            // been written.
            using (var zlib = new System.IO.Compression.ZLibStream(compressed, System.IO.Compression.CompressionLevel.Optimal))
            {
                zlib.Write(pixels);
            }
            // IHDR holds width, height, bit depth 8 and colour type 6 (RGBA); compression, filter
            // and interlace stay 0.
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, size);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), size);
            header[8] = 8;
            header[9] = 6;
            using var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            foreach (var (type, data) in new[] { ("IHDR", header), ("IDAT", compressed.ToArray()), ("IEND", Array.Empty<byte>()) })
            {
                // The CRC covers the chunk type and its data but not the length.
                var chunk = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
                // Bitwise CRC-32 with the reflected polynomial; 0u - (v & 1) is all ones when the
                // low bit is set, so the polynomial is XORed only then.
                var crc = ~chunk.Aggregate(~0u, (c, b) => Enumerable.Range(0, 8).Aggregate(c ^ b, (v, _) => (v >> 1) ^ (0xEDB88320u & (0u - (v & 1)))));
                var length = new byte[4];
                // The length field counts only the data bytes.
                BinaryPrimitives.WriteInt32BigEndian(length, data.Length);
                png.Write(length);
                png.Write(chunk);
                // The length buffer is reused to write the CRC after the chunk.
                BinaryPrimitives.WriteUInt32BigEndian(length, crc);
                png.Write(length);
            }
            return png.ToArray();
        }

        [Fact]
        public void AlertsAndStatusChangeByCueAndAssigningTheShipReRaisesEveryState()
        {
            using var log = Start();
            var alerts = new List<string>();
            Signals.Get<AlertLevelChangedSignal>().AddListener((id, level) => alerts.Add($"{id}:{level}"));
            Signals.Get<StatusTextChangedSignal>().AddListener((id, text) => alerts.Add($"{id}:{text}"));
            Engine.RunFor(3.5f);
            // The script sets Green, an empty status, Red and "Helm damaged" by 3.5 s, and the
            // parse failures for the Red and "Helm damaged" cues are also logged.
            Assert.Equal(new[] { "1:Green", "1:", "1:Red", "1:Helm damaged" }, alerts);
            Assert.True(log.Has("[AlertsState] Failed to parse Set Alert Level cue: Red"));
            Assert.True(log.Has("[StatusState] Failed to parse Set Status Text cue: Helm damaged"));

            alerts.Clear();
            var assigned = new List<int>();
            Signals.Get<ShipAssignedSignal>().AddListener(assigned.Add);
            var health = Record<CrewStationHealthChangedSignal, float>();
            var menuButton = new List<bool>();
            Signals.Get<AllowMenuButtonOnCrewStationsChangedSignal>().AddListener((_, value) => menuButton.Add(value));
            // Assigning the ship must raise ShipAssigned once and send the current alert, status,
            // the health of each of the three stations and the menu-button setting again.
            Scene.Get<AssignedShip>().SetId(1, "Example Ship", null);

            Assert.Equal(new[] { 1 }, assigned);
            Assert.Equal(new[] { "1:Red", "1:Helm damaged" }, alerts);
            Assert.Contains($"1:Helm={Station("Helm").health}", health);
            Assert.Equal(3, health.Count);
            Assert.Equal(new[] { true }, menuButton);
        }
    }
}
