/*
 * Builds small galaxies, or reuses the default one from Host.BuildGalaxy, and checks what
 * LogisticsAggregator reports for a star, a planet, the planet list and the item finder under
 * different config settings. xUnit makes a fresh instance per test, so the constructor rebuilds
 * the default galaxy, clears the aggregator's caches and makes a config on its own temporary file
 * before each test body. Tests that need a particular layout call Galaxy first. Galaxy replaces
 * GameMain.galaxy, the galactic station pool and the factory list together, and only then do those
 * tests aggregate.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Xunit;

namespace Stellogistics.Tests
{
    /// <summary>The aggregator's rules, on small galaxies built for each case.</summary>
    public class AggregatorRuleTests
    {
        /// <summary>
        /// The item id that Slots fills every slot with; the finder test's data names it Iron
        /// Ingot.
        /// </summary>
        private const int Item = 1101;
        private readonly StellogisticsConfig _config;

        public AggregatorRuleTests()
        {
            Host.BuildGalaxy();
            LogisticsAggregator.InvalidateCaches();
            // A random directory per instance keeps a test from reading a config file that another
            // test saved.
            string file = Path.Combine(Path.GetTempPath(), "stellogistics-tests", Path.GetRandomFileName(), "rules.cfg");
            _config = new StellogisticsConfig(new ConfigFile(file));
        }

        /// <summary>
        /// Star 1 has planets 101 and 102, star 2 has planet 201; each planet gets the given
        /// stations (ids from 1), and the galactic pool lists them by gid.
        /// </summary>
        private static void Galaxy(StationComponent[] p101, StationComponent[] p102 = null, StationComponent[] p201 = null)
        {
            var near = new StarData { id = 1, astroId = 100, displayName = "Near" };
            var far = new StarData { id = 2, astroId = 200, displayName = "Far" };
            near.planets = new[] { Host.Planet(near, 101, "Near I", p101), Host.Planet(near, 102, "Near II", p102 ?? new StationComponent[0]) };
            far.planets = new[] { Host.Planet(far, 201, "Far I", p201 ?? new StationComponent[0]) };
            var astros = new AstroData[300];
            // Only planet 201 gets a position, 5,000,000 along x, and every other astro stays at
            // the origin. The far planet therefore lies between the two trip ranges the
            // InterstellarSmart test tries, 1,000,000 and 10,000,000.
            astros[201].uPos = new VectorLF3(5000000, 0, 0);
            GameMain.galaxy = new GalaxyData { seed = 7, stars = new[] { near, far }, astrosData = astros };
            // The pool is indexed by gid, so every station passed in needs a gid below 20; a
            // missing planet list counts as empty.
            var pool = new StationComponent[20];
            foreach (StationComponent s in p101.Concat(p102 ?? new StationComponent[0]).Concat(p201 ?? new StationComponent[0])) pool[s.gid] = s;
            GameMain.data.galacticTransport.stationPool = pool;
            GameMain.data.factories = new[] { near.planets[0].factory, near.planets[1].factory, far.planets[0].factory };
            GameMain.data.factoryCount = 3;
        }

        /// <summary>
        /// Repeats one slot definition count times: every slot holds Item with the same logic, 500
        /// of 1000 stored by default.
        /// </summary>
        private static StationStore[] Slots(int count, ELogisticStorage logic, int stored = 500, int max = 1000) =>
            Enumerable.Repeat(Host.Slot(Item, logic, stored, max), count).ToArray();

        /// <summary>
        /// The exporter sits on planet 101 and the importer on planet 102 of the same star, and a
        /// one-slot importer sits on the far planet 201. InterstellarSmart shows the export only
        /// when it is paired with that far importer, and never shows the import. NetOutIntraSystem
        /// shows the side with more slots: 2 against 3 shows the import, 3 against 2 the export,
        /// and a tie shows neither. A collector's single export still shows against 3 import slots.
        /// AllRemoteSlots shows both sides.
        /// </summary>
        [Theory]
        [InlineData(EStarFilterMode.InterstellarSmart, 1, 1, false, true, true, false)]
        [InlineData(EStarFilterMode.InterstellarSmart, 1, 1, false, false, false, false)]
        [InlineData(EStarFilterMode.NetOutIntraSystem, 2, 3, false, false, false, true)]
        [InlineData(EStarFilterMode.NetOutIntraSystem, 3, 2, false, false, true, false)]
        [InlineData(EStarFilterMode.NetOutIntraSystem, 2, 2, false, false, false, false)]
        [InlineData(EStarFilterMode.NetOutIntraSystem, 1, 3, true, false, true, false)]
        [InlineData(EStarFilterMode.AllRemoteSlots, 1, 1, false, false, true, true)]
        public void StarFilter_DecidesWhichSideOfAnItemTradedInsideTheSystemShows(
            EStarFilterMode mode, int exportSlots, int importSlots, bool collectorExports, bool exportReachesAnotherStar, bool exportShown, bool importShown)
        {
            var exporter = Host.Station(1, 1, 101, collectorExports, Slots(exportSlots, ELogisticStorage.Supply));
            var importer = Host.Station(1, 2, 102, false, Slots(importSlots, ELogisticStorage.Demand));
            var farImporter = Host.Station(1, 3, 201, false, Slots(1, ELogisticStorage.Demand));
            // This pairing is the only link from the exporter to another star.
            if (exportReachesAnotherStar) Host.Pair(exporter, 0, farImporter, 0);
            Galaxy(new[] { exporter }, new[] { importer }, new[] { farImporter });
            _config.StarSystemFilterMode.Value = mode;

            // Star 0 is Near, which holds both the exporter and the importer.
            LogisticsSummary summary = LogisticsAggregator.AggregateStar(GameMain.galaxy.stars[0], _config);

            Assert.Equal(exportShown, summary.Exports.Any(i => i.ItemId == Item));
            Assert.Equal(importShown, summary.Imports.Any(i => i.ItemId == Item));
        }

        [Theory]
        [InlineData(10000000.0, true)]
        [InlineData(1000000.0, false)]
        public void InterstellarSmart_DropsADemandSlotWhoseShipsCannotReachAnotherStar(double tripRange, bool shown)
        {
            var importer = Host.Station(1, 1, 101, false, Slots(1, ELogisticStorage.Demand));
            // With the far planet 5,000,000 away, a range of 10,000,000 keeps the demand slot
            // listed and 1,000,000 drops it.
            importer.tripRangeShips = tripRange;
            Galaxy(new[] { importer });

            LogisticsSummary summary = LogisticsAggregator.AggregateStar(GameMain.galaxy.stars[0], _config);

            Assert.Equal(shown, summary.Imports.Count == 1);
        }

        [Theory]
        [InlineData(0, 0, 0L)]
        [InlineData(0, 800, 800L)]
        [InlineData(300, 0, 0L)]
        public void Hub_GivesEachSideTheOthersCapacity_ImportGetsNoneFromAnEmptyCapacitylessExport(int exportStored, int exportMax, long importCounterpart)
        {
            // One station holding both a supply slot and a demand slot of Item makes both rows
            // hubs; the demand slot stores 100 of 500.
            Galaxy(new[] { Host.Station(1, 1, 101, false, Host.Slot(Item, ELogisticStorage.Supply, exportStored, exportMax), Host.Slot(Item, ELogisticStorage.Demand, 100, 500)) });

            LogisticsSummary summary = LogisticsAggregator.AggregatePlanet(GameMain.galaxy.stars[0].planets[0], _config);

            Assert.True(summary.Exports[0].IsHub && summary.Imports[0].IsHub);
            // The export side's counterpart is the demand slot's max, 500, in every row.
            Assert.Equal(500L, summary.Exports[0].HubCounterpartMax);
            // Per row: stored 0 with max 0 expects 0, and stored 0 with max 800 expects 800 from
            // the last column. Stored 300 takes exportMax, which is 0.
            Assert.Equal(exportStored > 0 ? exportMax : importCounterpart, summary.Imports[0].HubCounterpartMax);
        }

        /// <summary>
        /// Which bottleneck flag the starved-import rows expect; None means neither flag is set.
        /// </summary>
        public enum Flag { None, Logistics, Energy }

        /// <summary>
        /// The importer holds none of its 1000. With an 800 supplier on the far star and nothing
        /// inbound, it gets the logistics flag. At zero energy and a 1,000,000 charge rate it gets
        /// the energy flag instead, while a 100,000,000 charge rate brings back the logistics flag.
        /// 900 inbound, a supplier holding only 100, or a supplier on the same planet clears both
        /// flags.
        /// </summary>
        [Theory]
        [InlineData(800, false, 0, 12000000000L, 1000000L, Flag.Logistics)]
        [InlineData(800, false, 0, 0L, 1000000L, Flag.Energy)]
        [InlineData(800, false, 0, 0L, 100000000L, Flag.Logistics)]
        [InlineData(800, false, 900, 12000000000L, 1000000L, Flag.None)]
        [InlineData(100, false, 0, 12000000000L, 1000000L, Flag.None)]
        [InlineData(800, true, 0, 12000000000L, 1000000L, Flag.None)]
        public void StarvedImport_IsFlaggedOnlyWithHealthySupplyElsewhere_EnergyStarvedFirst(
            int supplierStored, bool supplierOnSamePlanet, int importerInbound, long importerEnergy, long importerCharge, Flag expected)
        {
            var importer = Host.Station(1, 1, 101, false, Host.Slot(Item, ELogisticStorage.Demand, 0, 1000, importerInbound));
            importer.energy = importerEnergy;
            importer.energyPerTick = importerCharge;
            var supplier = Host.Station(supplierOnSamePlanet ? 2 : 1, 2, supplierOnSamePlanet ? 101 : 201, false, Host.Slot(Item, ELogisticStorage.Supply, supplierStored, 1000));
            Host.Pair(supplier, 0, importer, 0);
            if (supplierOnSamePlanet) Galaxy(new[] { importer, supplier });
            else Galaxy(new[] { importer }, null, new[] { supplier });

            CombinedLogisticsItem import = LogisticsAggregator.AggregatePlanet(GameMain.galaxy.stars[0].planets[0], _config).Imports[0];

            Assert.Equal(expected == Flag.Logistics, import.HasLogisticsBottleneck);
            Assert.Equal(expected == Flag.Energy, import.HasEnergyBottleneck);
        }

        /// <summary>
        /// The slots are 1001 at 50 of 100, 1101 at 500 of 1000 and 1120 at 90 of 100.
        /// ShortageFirst puts the two 50% items first, 1101 ahead of 1001, and 1120 last.
        /// StoredAmountDesc puts 1120 first although 1101 stores more units, so its expected order
        /// follows fill percentage, again with 1101 before 1001.
        /// </summary>
        [Theory]
        [InlineData(ESortOrder.ShortageFirst, new[] { 1101, 1001, 1120 })]
        [InlineData(ESortOrder.ItemId, new[] { 1001, 1101, 1120 })]
        [InlineData(ESortOrder.StoredAmountDesc, new[] { 1120, 1101, 1001 })]
        public void SortOrder_OrdersRowsWithItsOwnTieBreaks(ESortOrder order, int[] expectedIds)
        {
            Galaxy(new[] { Host.Station(1, 1, 101, false,
                Host.Slot(1001, ELogisticStorage.Supply, 50, 100),
                Host.Slot(1101, ELogisticStorage.Supply, 500, 1000),
                Host.Slot(1120, ELogisticStorage.Supply, 90, 100)) });
            _config.SortOrder.Value = order;

            LogisticsSummary summary = LogisticsAggregator.AggregatePlanet(GameMain.galaxy.stars[0].planets[0], _config);

            Assert.Equal(expectedIds, summary.Exports.Select(i => i.ItemId));
        }

        [Theory]
        [InlineData(true, 1, 1)]
        [InlineData(false, 0, 0)]
        public void OrbitalCollectors_CountAndSupplyOnlyWhenIncluded(bool include, int collectors, int exports)
        {
            // Planet 101 has no stations and the only station is an orbital collector on planet
            // 102, so colonised planets, collectors and exports all follow the include switch.
            Galaxy(new StationComponent[0], new[] { Host.Station(1, 1, 102, true, Host.Slot(1120, ELogisticStorage.Supply, 10, 100)) });
            _config.IncludeOrbitalCollectors.Value = include;

            LogisticsSummary summary = LogisticsAggregator.AggregateStar(GameMain.galaxy.stars[0], _config);

            Assert.Equal(collectors, summary.TotalCollectorCount);
            Assert.Equal(exports, summary.Exports.Count);
            Assert.Equal(collectors, summary.ColonizedPlanetCount);
        }

        [Fact]
        public void PlanetList_ShowsStarsWithStations_AndIgnoredPlanetsEvenWithoutAny()
        {
            _config.IncludeOrbitalCollectors.Value = false;
            var entries = new List<PlanetLogisticsFilterEntry>();
            LogisticsAggregator.CollectLogisticsPlanetsAndStars(_config, entries);
            // Each star's header row, prefixed with ★, comes before its planets in the expected
            // list.
            Assert.Equal(new[] { "★ Vega", "Vega I", "★ Rigel", "Rigel I" }, entries.Select(e => e.DisplayName));

            // Ignoring planet 102 in galaxy 1234 lists it with zero ILS. The same list is passed
            // again, and Single requires exactly one entry for 102.
            _config.ToggleAstroIgnored(1234, 102);
            LogisticsAggregator.CollectLogisticsPlanetsAndStars(_config, entries);
            Assert.Equal("0 ILS (Ignored)", entries.Single(e => e.AstroId == 102).MetaInfo);
        }

        [Fact]
        public void StoredItems_ComeFromStationsDispensersStorageAndTanks_SkippingStaleIds()
        {
            PlanetFactory factory = GameMain.galaxy.stars[1].planets[0].factory;
            // Renumbering station 1 to id 9 makes its pool entry stale, so none of its items may
            // appear in the result.
            factory.transport.stationPool[1].id = 9;
            // Slot 0 of each pool is empty and each cursor is 2, so the expected ids come from one
            // dispenser (1210), one storage grid (6001) and one tank (1120).
            factory.transport.dispenserPool = new[] { null, new DispenserComponent { id = 1, filter = 1210 } };
            factory.transport.dispenserCursor = 2;
            factory.factoryStorage = new FactoryStorage
            {
                storagePool = new[] { null, new StorageComponent { id = 1, grids = new[] { new StorageComponent.GRID { filter = 6001 } } } },
                storageCursor = 2,
                tankPool = new[] { default, new TankComponent { id = 1, fluidId = 1120 } },
                tankCursor = 2
            };
            GameMain.data.factories = new[] { factory };
            GameMain.data.factoryCount = 1;

            var ids = new HashSet<int>();
            LogisticsAggregator.CollectStoredItemIds(ids, true);

            // A HashSet has no order, so it is sorted before comparing.
            Assert.Equal(new[] { 1120, 1210, 6001 }, ids.OrderBy(id => id));
        }

        /// <summary>
        /// The rows cover no checked item, one item's name, two names joined by " + ", and a count
        /// for four items.
        /// </summary>
        [Theory]
        [InlineData(new int[0], "No Items Checked", 0)]
        [InlineData(new[] { 6001 }, "Electromagnetic Matrix", 1)]
        [InlineData(new[] { 1001, 1101 }, "Iron Ore + Iron Ingot", 2)]
        [InlineData(new[] { 1001, 1101, 1120, 1301 }, "4 Items", 4)]
        public void Finder_NamesTheScanAfterTheCheckedItems(int[] checkedIds, string name, int checkedCount)
        {
            _config.SetOnlyItemsVisible(checkedIds);

            GalaxyItemSearchSummary summary = LogisticsAggregator.ScanGalaxyFinder(_config);

            Assert.Equal(name, summary.ItemName);
            Assert.Equal(checkedCount, summary.CheckedItemCount);
        }

        [Fact]
        public void Finder_CountsMatchesOnIgnoredPlanetsInsteadOfListingThem()
        {
            _config.ToggleAstroIgnored(1234, 200);
            _config.SetOnlyItemsVisible(new[] { 1001 });

            GalaxyItemSearchSummary summary = LogisticsAggregator.ScanGalaxyFinder(_config);

            Assert.Equal(1, summary.IgnoredPlanetMatchCount);
            Assert.Empty(summary.ExportingPlanets);
            Assert.Equal("Vega I", summary.ImportingPlanets.Single().PlanetName);
            Assert.False(summary.ImportingPlanets.Single().Item.HasLogisticsBottleneck);
        }
    }
}
