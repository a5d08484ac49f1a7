/*
 * Exercises the ship inventory through its cues and signals on the Demo and InventoryDemo stages:
 * loading the item catalogue from a content pack, slot changes, crafting and disassembly, quantity
 * limits, automatic synthesis, icon requests and torpedo ammo. Cues are built from a type and JSON
 * data and executed, then one engine step runs so their effects and signals land before quantities
 * are read. State is read through InventoryState queries and its slot dictionary, fetched from the
 * current scene on each use. One test works on a copied content pack holding faulty item files and
 * deletes the copy afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Template.Scripts.Utilities;
using AYellowpaper.SerializedCollections;
using deVoid.Utils;
using UnityEngine;
using Valvator.Example;
using VALVATOR.CoreTypes.Inventory;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Inventory;
using VALVATOR.Networking;
using VALVATOR.Scripting;
using VALVATOR.Ship.Inventory;
using VALVATOR.Ship.Weapons;
using Xunit;

namespace Valvator.Tests
{
    public class InventoryTests
    {
        private static InventoryState Inventory => Scene.Get<InventoryState>();

        private static int Q(string id) => Inventory.GetQuantityForItemId(id);

        /// <summary>
        /// The slot dictionary is keyed by item id and has no public getter, so the private field
        /// is read.
        /// </summary>
        private static SerializedDictionary<string, InventorySlotAndItem> Slots =>
            (SerializedDictionary<string, InventorySlotAndItem>)Inventory.Peek("inventory");

        private static void Run(string type, string data)
        {
            // One step after executing lets the cue's changes and signals happen before the caller
            // asserts.
            new Cue { type = type, data = data }.Execute(1);
            Engine.Step();
        }

        // Demo: Torpedo 4/10, Metal 25/50, Explosive 6/20.
        private static void BuildDemo()
        {
            Scene.Build(Paths.ContentPack, "Demo");
            // Three steps let the stage's starting slots load before a test reads them.
            Engine.Step(3);
        }

        [Fact]
        public void CatalogueLoadsAtStartAnswersQueuedRequestsValidatesAndWritesStubs()
        {
            // The copy gets two faulty items, one without an ID and one without a label whose
            // blueprint names an unknown item; the load must report both in the log.
            var pack = Paths.CopyContentPack("InventoryTestsPack");
            File.WriteAllText(Path.Combine(pack, "Inventory", "Nameless.json"), "{\"id\":\"\",\"label\":\"Nameless\"}");
            File.WriteAllText(Path.Combine(pack, "Inventory", "Junk.json"), "{\"id\":\"Junk\",\"blueprint\":[{\"id\":\"Nothing\",\"quantity\":1}]}");
            try
            {
                using var log = new LogCapture();
                Scene.Build(pack, "Demo");
                InventoryItem torpedo = null, fdMetal = null, scrap = new InventoryItem();
                // Requests made before the catalogue has loaded are held, so the callback has not
                // run yet; both the ship and the FD request signals are answered within a second.
                Signals.Get<RequestInventoryItemSignal>().Dispatch("Torpedo", item => torpedo = item);
                Signals.Get<FdRequestInventoryItemSignal>().Dispatch("Metal", item => fdMetal = item);
                Assert.Null(torpedo);

                Assert.True(Engine.RunUntil(() => torpedo != null && fdMetal != null, 1f));
                Assert.Equal(new[] { ("Metal", 2), ("Explosive", 1) }, torpedo.blueprint.Select(p => (p.id, p.quantity)));
                Assert.Equal("Metal", fdMetal.label);
                Assert.Equal(4, Q("Torpedo"));
                // scrap starts non-null, so the null check shows the callback ran, at once and
                // with null, for an id the loaded catalogue lacks.
                Signals.Get<RequestInventoryItemSignal>().Dispatch("Scrap", item => scrap = item);
                Assert.Null(scrap);
                Assert.True(log.Has("[InventoryLoader] Unsupported item: Scrap."));
                Assert.True(log.Has("Inventory item 'Nameless' has no ID."));
                Assert.True(log.Has("Inventory item 'Junk' has no label."));
                Assert.True(log.Has("references unknown blueprint: Nothing."));

                // The loader whose flightDirector flag is off is given newline-separated labels
                // and writes one stub per label under Inventory/RawMaterials, its id being the
                // label without spaces: "Plasma Coil" becomes PlasmaCoil.
                var loader = Object.FindObjectsByType<InventoryLoader>(FindObjectsSortMode.None).First(l => !(bool)l.Peek("flightDirector"));
                loader.Wire("inputLabels", "Plasma Coil\nIce\n").SendMessage("CreateJsonFiles");
                File.ReadAllText(Path.Combine(pack, "Inventory", "RawMaterials", "PlasmaCoil.json")).TryDeserializeObject<InventoryItem>(out var stub);
                Assert.Equal(("PlasmaCoil", "Plasma Coil"), (stub.id, stub.label));
                Assert.True(File.Exists(Path.Combine(pack, "Inventory", "RawMaterials", "Ice.json")));
            }
            finally
            {
                // Runs even when an assertion throws, so the copied pack is removed.
                Directory.Delete(pack, true);
            }
        }

        [Fact]
        public void StartingSlotsAndSlotCuesReachTheChangedSignalWithTheCatalogueItem()
        {
            BuildDemo();
            Assert.Equal((4, 10), (Q("Torpedo"), Inventory.GetCapacityForItemId("Torpedo")));
            var changes = new List<InventorySlotAndItem>();
            var removed = new List<string>();
            Signals.Get<InventoryState.InventorySlotAndItemChangedSignal>().AddListener((_, slot) => changes.Add(slot));
            Signals.Get<InventorySlotRemovedSignal>().AddListener((_, id) => removed.Add(id));

            // Removing Explosive must fire the removed signal and drop the key before the slot is
            // added back with new numbers.
            Run("Inventory.RemoveSlot", "{\"id\":\"Explosive\"}");
            Assert.Equal(new[] { "Explosive" }, removed);
            Assert.False(Slots.ContainsKey("Explosive"));
            Run("Inventory.AddSlot", "{\"id\":\"Explosive\",\"quantity\":3,\"capacity\":8}");
            // Torpedo starts at 4: adding 2 gives 6, removing 1 gives 5, setting gives 7, the
            // sequence checked below; each change carries the catalogue item with its two
            // blueprint parts.
            Run("Inventory.AddItem", "{\"id\":\"Torpedo\",\"quantity\":2}");
            Run("Inventory.RemoveItem", "{\"id\":\"Torpedo\",\"quantity\":1}");
            Run("Inventory.SetItemQuantity", "{\"id\":\"Torpedo\",\"quantity\":7}");

            var explosive = changes.Last(c => c.id == "Explosive");
            Assert.Equal((3, 8, "Explosive"), (explosive.quantity, explosive.capacity, explosive.item.label));
            Assert.Equal(new[] { 6, 5, 7 }, changes.Where(c => c.id == "Torpedo").Select(c => c.quantity));
            Assert.All(changes.Where(c => c.id == "Torpedo"), c => Assert.Equal((10, 2), (c.capacity, c.item.blueprint.Count)));
        }

        [Fact]
        public void CraftingTakesThePartsAndDisassemblyGivesThemBack()
        {
            BuildDemo();
            // A Torpedo's blueprint is 2 Metal and 1 Explosive: crafting moves Metal 25 to 23,
            // Explosive 6 to 5 and Torpedo 4 to 5, and disassembly returns all three.
            Run("Inventory.CreateItemFromBlueprint", "{\"id\":\"Torpedo\"}");
            Assert.Equal((5, 23, 5), (Q("Torpedo"), Q("Metal"), Q("Explosive")));
            Run("Inventory.DisassembleItem", "{\"id\":\"Torpedo\"}");
            Assert.Equal((4, 25, 6), (Q("Torpedo"), Q("Metal"), Q("Explosive")));
        }

        /// <summary>
        /// Traced on Metal 25/50: adding 100 or setting 99 stops at 50, a slot with 60 but capacity
        /// 40 holds 40, removing 99 or setting -5 stops at 0.
        /// </summary>
        [Theory]
        [InlineData("Inventory.AddItem", "{\"id\":\"Metal\",\"quantity\":100}", 50)]
        [InlineData("Inventory.SetItemQuantity", "{\"id\":\"Metal\",\"quantity\":99}", 50)]
        [InlineData("Inventory.AddSlot", "{\"id\":\"Metal\",\"quantity\":60,\"capacity\":40}", 40)]
        [InlineData("Inventory.RemoveItem", "{\"id\":\"Metal\",\"quantity\":99}", 0)]
        [InlineData("Inventory.SetItemQuantity", "{\"id\":\"Metal\",\"quantity\":-5}", 0)]
        public void QuantityStaysBetweenZeroAndCapacity(string type, string data, int expected)
        {
            BuildDemo();
            Run(type, data);
            Assert.Equal(expected, Q("Metal"));
        }

        [Theory]
        [InlineData("Inventory.CreateItemFromBlueprint", "Metal", "Torpedo", 4, "Failed to create Metal: It does not have a blueprint.")]
        [InlineData("Inventory.CreateItemFromBlueprint", "Torpedo", "Explosive", 0, "Failed to create Torpedo: Not enough resources.")]
        [InlineData("Inventory.CreateItemFromBlueprint", "Torpedo", "Torpedo", 10, "Failed to create Torpedo: Inventory is full.")]
        [InlineData("Inventory.DisassembleItem", "Metal", "Torpedo", 4, "Failed to disassemble Metal: It does not have a blueprint.")]
        [InlineData("Inventory.DisassembleItem", "Torpedo", "Torpedo", 0, "Failed to disassemble Torpedo: Item not found or quantity is zero.")]
        public void CraftingAndDisassemblyRefuseWithoutBlueprintPartsOrRoom(string type, string item, string setId, int setQuantity, string warning)
        {
            using var log = new LogCapture();
            BuildDemo();
            // Each case first sets one quantity to cause its refusal: Explosive 0 leaves too few
            // parts, Torpedo 10 fills its capacity of 10, Torpedo 0 leaves nothing to take apart;
            // afterwards all three counts must be unchanged.
            Run("Inventory.SetItemQuantity", $"{{\"id\":\"{setId}\",\"quantity\":{setQuantity}}}");
            var before = (Q("Torpedo"), Q("Metal"), Q("Explosive"));
            Run(type, $"{{\"id\":\"{item}\"}}");
            Assert.True(log.Has(warning));
            Assert.Equal(before, (Q("Torpedo"), Q("Metal"), Q("Explosive")));
        }

        // InventoryDemo leaves Torpedo at 1 (threshold 2), Metal 4, Explosive 19, time running and no station logged in.
        [Theory]
        [InlineData(2)]
        [InlineData(1, "CrewStations.SetConnected", "{\"station\":\"Operations\",\"value\":true}", "CrewStations.SetLoggedIn", "{\"station\":\"Operations\",\"value\":true}")]
        [InlineData(1, "Systems.SetSystemPowerLevel", "{\"system\":\"SynthesisLab\",\"value\":20}")]
        [InlineData(1, "Systems.SetSystemHealth", "{\"system\":\"SynthesisLab\",\"value\":1}")]
        [InlineData(1, "Stage.SetTimeRunning", "{\"value\":false}")]
        public void AutomaticSynthesisCraftsBelowThresholdUnlessStaffedUnderpoweredDamagedOrPaused(int expected, params string[] cues)
        {
            // Cues come as type and data pairs. With none, Torpedo at 1 is below its threshold, so
            // within 11 seconds one is crafted: Metal 4 to 2, Explosive 19 to 18. A logged-in
            // station, power 20, health 1 or stopped time each block it, leaving 1, 4 and 19.
            Scene.Build(Paths.ContentPack, "InventoryDemo");
            Engine.Step(3);
            Assert.Equal(1, Q("Torpedo"));
            for (var i = 0; i < cues.Length; i += 2)
            {
                Run(cues[i], cues[i + 1]);
            }
            Engine.RunFor(11f);
            Assert.Equal(expected, Q("Torpedo"));
            Assert.Equal(expected == 2 ? (2, 18) : (4, 19), (Q("Metal"), Q("Explosive")));
        }

        [Fact]
        public void IconRequestBringsTheItemIconFromTheServer()
        {
            BuildDemo();
            var icons = new List<Sprite>();
            // Records the icon each changed signal carries, so the sprite applied to the slot can
            // be matched against them.
            Signals.Get<InventoryState.InventorySlotAndItemChangedSignal>().AddListener((_, slot) => icons.Add(slot.item?.icon));
            Signals.Get<RequestInventoryIconSpriteSignal>().Dispatch(1, "Torpedo");
            Assert.True(Engine.RunUntil(() => Slots["Torpedo"].item.icon != null, 1f));
            Assert.Equal("Torpedo", Slots["Torpedo"].item.label);
            // The sprite is re-encoded to PNG and must match the bytes of the pack's image file
            // exactly.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Paths.ContentPack, "Images", "Torpedo.png")), Slots["Torpedo"].item.icon.texture.EncodeToPNG());
            Assert.Contains(Slots["Torpedo"].item.icon, icons);
        }

        [Fact]
        public void EachTorpedoShotSpendsOneRound()
        {
            using var log = new LogCapture();
            BuildDemo();
            Engine.RunFor(4f);
            var ammo = (SyncDictionaryInt)Scene.Get<WeaponsSystemState>().Peek("currentAmmoDict");
            // A shot from the Forward launcher takes one Torpedo from the inventory, and the
            // launcher's ammo count reads 3 as well; at 0 the shot is refused with a log line and
            // the quantity stays at 0.
            Run("Weapons.FireWeapon", "{\"targetId\":2,\"launcherId\":\"Forward\"}");
            Assert.Equal(3, Q("Torpedo"));
            Assert.True(ammo.TryGet("Forward", out var rounds) && rounds == 3);
            Run("Inventory.SetItemQuantity", "{\"id\":\"Torpedo\",\"quantity\":0}");
            Run("Weapons.FireWeapon", "{\"targetId\":2,\"launcherId\":\"Forward\"}");
            Assert.True(log.Has("No ammo for weapon Torpedo"));
            Assert.Equal(0, Q("Torpedo"));
        }
    }
}
