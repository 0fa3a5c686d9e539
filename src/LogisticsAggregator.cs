/*
 * Walks each planet's station pool and folds the remote-logistics storage slots of interstellar
 * stations (and orbital collectors, when configured) into per-item export and import aggregates.
 * AggregatePlanet and AggregateStar feed those aggregates through AggregatePlanetStations,
 * optionally net out traffic inside one system, link items found on both sides, and then hand off
 * to FinalizeSummary, which filters, flags import bottlenecks and sorts. Bottleneck flags rely on
 * a galaxy-wide supplier map kept in static fields for one second of unscaled time;
 * ScanGalaxyFinder also rewrites that map after its own full scan. Other helpers cache the item
 * ids present in any storage for five seconds, memoise recipe ingredient lookups, and list planets
 * and stars for a filter view. All caches are static and shared by every caller, and
 * InvalidateCaches only expires the two timed ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Stellogistics
{
    public static partial class LogisticsAggregator
    {
        /// <summary>
        /// Running counters passed by ref through AggregatePlanetStations so that several planets
        /// can add into one set. A collector adds only to TotalCollectorCount, while an ILS adds to
        /// the ILS count and to the warper, idle-ship and working-ship sums.
        /// </summary>
        private struct StationTotals
        {
            public int TotalIlsCount;
            public int TotalCollectorCount;
            public int TotalWarperCount;
            public int TotalIdleShips;
            public int TotalWorkShips;
        }

        /// <summary>
        /// Per-item record of planets that can supply a usable surplus, built by
        /// RecordPlanetSupplyAvailability. Callers only need to tell zero, one and more than one
        /// apart, so only the first supplier's planet and star are stored. MultipleStarSystems
        /// marks a later supplier whose star differs from that first one.
        /// </summary>
        private struct SupplyAvailability
        {
            public int HealthySupplierPlanetCount;
            public int SingleSupplierPlanetId;
            public int SingleSupplierStarId;
            public bool MultipleStarSystems;
        }

        /// <summary>
        /// The four _supplyCached fields and the seed are the cache key: the map is reused only
        /// while all of them match the request and the expiry time has not yet passed.
        /// </summary>
        private static bool _supplyCachedIncludeOc;
        private static readonly Dictionary<int, SupplyAvailability> _cachedSupplyAvailability = new Dictionary<int, SupplyAvailability>();
        /// <summary>
        /// -1 acts as "expired": Time.unscaledTime starts at zero, so now &lt; -1 is false and the
        /// next call rebuilds the map.
        /// </summary>
        private static float _supplyCacheExpiryTime = -1f;
        private static int _supplyCachedSeed = -1;
        private static int _supplyCachedCritPct = -1;
        private static int _supplyCachedWarnPct = -1;

        /// <summary>
        /// Only the two expiry times are reset. The cached contents stay in memory until the next
        /// CollectStoredItemIds or GetOrCollectGalaxySupplyAvailability call rebuilds them. The
        /// ingredient memo is left untouched.
        /// </summary>
        public static void InvalidateCaches()
        {
            _storedIdsCacheExpiryTime = -1f;
            _supplyCacheExpiryTime = -1f;
        }

        /// <summary>
        /// Calls action once for each planet whose factory has a station pool with at least one
        /// usable slot. Index 0 of a pool is never read, so a clamped cursor of 1 or less means the
        /// planet has no stations. The cursor handed to action is already clamped to the pool
        /// length.
        /// </summary>
        private static void ForEachLogisticsPlanet(Action<StarData, PlanetData, StationComponent[], int> action)
        {
            var stars = GameMain.galaxy?.stars;
            if (stars == null || GameMain.data == null) return;

            for (int i = 0; i < stars.Length; i++)
            {
                StarData star = stars[i];
                if (star?.planets == null) continue;
                for (int j = 0; j < star.planets.Length; j++)
                {
                    PlanetData planet = star.planets[j];
                    StationComponent[] stationPool = planet?.factory?.transport?.stationPool;
                    if (stationPool == null || planet.factory.transport.stationCursor <= 0) continue;
                    // The cursor can exceed the array length, so it is clamped before anyone
                    // indexes the pool with it.
                    int cursor = Math.Min(planet.factory.transport.stationCursor, stationPool.Length);
                    if (cursor <= 1) continue;
                    action(star, planet, stationPool, cursor);
                }
            }
        }

        /// <summary>
        /// Builds the summary for one planet. Every remote slot counts (AllRemoteSlots), and no
        /// planet-set dictionaries are passed, so PlanetCount stays at its initial 1 on each item.
        /// The planet id is passed to FinalizeSummary, so a bottleneck check looks for suppliers on
        /// any other planet.
        /// </summary>
        public static LogisticsSummary AggregatePlanet(PlanetData planet, StellogisticsConfig config)
        {
            int galaxySeed = GameMain.galaxy != null ? GameMain.galaxy.seed : 0;
            int targetId = planet?.astroId ?? 0;

            var summary = new LogisticsSummary
            {
                IsStarSystem = false,
                TargetAstroId = targetId,
                GalaxySeed = galaxySeed,
                TargetName = planet != null ? planet.displayName : ModLocalization.UnknownPlanet
            };

            // A null planet or missing game data returns a summary with only its identity fields
            // filled in and empty item lists.
            if (planet == null || GameMain.data == null) return summary;

            var exportsByItem = new Dictionary<int, CombinedLogisticsItem>();
            var importsByItem = new Dictionary<int, CombinedLogisticsItem>();
            StationComponent[] gStationPool = GameMain.data.galacticTransport?.stationPool;
            // The star id falls back to planet id divided by 100 when the planet has no star. For
            // example, planet id 305 gives star 3.
            int starId = planet.star != null ? planet.star.id : planet.id / 100;

            StationTotals totals = new StationTotals();
            AggregatePlanetStations(
                planet,
                starId,
                config.IncludeOrbitalCollectors.Value,
                EStarFilterMode.AllRemoteSlots,
                gStationPool,
                exportsByItem,
                importsByItem,
                null,
                null,
                ref totals);

            ApplyTotalsToSummary(summary, totals);
            summary.ColonizedPlanetCount = summary.HasAnyStations ? 1 : 0;
            // Runs on the unfiltered dictionaries, so an item is still marked as a hub even when
            // FinalizeSummary later hides one of its two sides.
            LinkHubItems(exportsByItem, importsByItem);
            FinalizeSummary(summary, exportsByItem, importsByItem, config, planet.id, 0);

            // Example: 3 ILS and 2 collectors give "<planet word> • 3 ILS, 2 OC". The collector
            // part is dropped when the count is zero.
            string ocText = summary.TotalCollectorCount > 0 ? $", {summary.TotalCollectorCount} OC" : "";
            summary.TargetSubtitle = $"{ModLocalization.PlanetWord} • {summary.TotalIlsCount} ILS{ocText}";
            return summary;
        }

        /// <summary>
        /// Aggregates every planet of a star into one summary. Per-item planet sets are passed in,
        /// so PlanetCount reports distinct planets. The configured filter mode both decides
        /// per-slot skipping inside AggregatePlanetStations and, after the loop, prunes items that
        /// are present on both sides.
        /// </summary>
        public static LogisticsSummary AggregateStar(StarData star, StellogisticsConfig config)
        {
            int galaxySeed = GameMain.galaxy != null ? GameMain.galaxy.seed : 0;
            int targetId = star?.astroId ?? 0;

            var summary = new LogisticsSummary
            {
                IsStarSystem = true,
                TargetAstroId = targetId,
                GalaxySeed = galaxySeed,
                TargetName = star != null ? ModLocalization.StarSystemTitle(star.displayName) : ModLocalization.UnknownSystem
            };

            if (star?.planets == null || GameMain.data == null) return summary;

            var exportsByItem = new Dictionary<int, CombinedLogisticsItem>();
            var importsByItem = new Dictionary<int, CombinedLogisticsItem>();
            // Sets of planet ids per item, filled by AccumulateSlot, so that several slots on one
            // planet count that planet only once.
            var exportPlanetsByItem = new Dictionary<int, HashSet<int>>();
            var importPlanetsByItem = new Dictionary<int, HashSet<int>>();
            StationComponent[] gStationPool = GameMain.data.galacticTransport?.stationPool;

            EStarFilterMode starFilterMode = config.StarSystemFilterMode.Value;
            bool includeCollectors = config.IncludeOrbitalCollectors.Value;
            StationTotals totals = new StationTotals();

            for (int i = 0; i < star.planets.Length; i++)
            {
                PlanetData planet = star.planets[i];
                if (planet == null) continue;
                // A planet counts as colonized when its pass raised either counter. With
                // collectors excluded, a planet that has only collectors is therefore not counted.
                int beforeIls = totals.TotalIlsCount;
                int beforeOc = totals.TotalCollectorCount;
                AggregatePlanetStations(
                    planet,
                    star.id,
                    includeCollectors,
                    starFilterMode,
                    gStationPool,
                    exportsByItem,
                    importsByItem,
                    exportPlanetsByItem,
                    importPlanetsByItem,
                    ref totals);
                if (totals.TotalIlsCount > beforeIls || totals.TotalCollectorCount > beforeOc)
                    summary.ColonizedPlanetCount++;
            }

            ApplyTotalsToSummary(summary, totals);

            // The pruning filters run before LinkHubItems, so an item with one side removed here
            // does not become a hub.
            if (starFilterMode == EStarFilterMode.InterstellarSmart)
                ApplyInterstellarSmartFilter(exportsByItem, importsByItem);
            else if (starFilterMode == EStarFilterMode.NetOutIntraSystem)
                ApplyNetOutIntraSystemFilter(exportsByItem, importsByItem);

            LinkHubItems(exportsByItem, importsByItem);
            // Planet id 0 together with the star id makes FinalizeSummary test for supply outside
            // this star rather than outside one planet.
            FinalizeSummary(summary, exportsByItem, importsByItem, config, 0, star.id);

            string modeShort = ModLocalization.StarFilterSubtitleMode(starFilterMode);
            string ocText = summary.TotalCollectorCount > 0 ? $" +{summary.TotalCollectorCount} OC" : "";
            // The planets count pairs colonized planets with all planets of the star, followed by
            // the ILS total and the optional collector total.
            summary.TargetSubtitle = $"{modeShort} • {ModLocalization.ColonizedPlanetsCount(summary.ColonizedPlanetCount, star.planets.Length)} • {summary.TotalIlsCount} ILS{ocText}";
            return summary;
        }

        /// <summary>
        /// Copies the accumulated counters into the summary. It is called once, after every
        /// AggregatePlanetStations pass has finished.
        /// </summary>
        private static void ApplyTotalsToSummary(LogisticsSummary summary, StationTotals totals)
        {
            summary.TotalIlsCount = totals.TotalIlsCount;
            summary.TotalCollectorCount = totals.TotalCollectorCount;
            summary.TotalWarperCount = totals.TotalWarperCount;
            summary.TotalIdleShips = totals.TotalIdleShips;
            summary.TotalWorkShips = totals.TotalWorkShips;
        }

        /// <summary>
        /// Core pass over one planet's station pool. Only interstellar stations whose id matches
        /// their pool index are read. Each slot that has an item and a remote logic goes to exports
        /// when it supplies and to imports otherwise, although InterstellarSmart mode may skip a
        /// slot. Import slots that are not full are also tested for energy starvation. The
        /// planet-set dictionaries may be null, and totals keep accumulating across calls.
        /// </summary>
        private static void AggregatePlanetStations(
            PlanetData planet,
            int starId,
            bool includeCollectors,
            EStarFilterMode filterMode,
            StationComponent[] gStationPool,
            Dictionary<int, CombinedLogisticsItem> exportsByItem,
            Dictionary<int, CombinedLogisticsItem> importsByItem,
            Dictionary<int, HashSet<int>> exportPlanetsByItem,
            Dictionary<int, HashSet<int>> importPlanetsByItem,
            ref StationTotals totals)
        {
            StationComponent[] stationPool = planet?.factory?.transport?.stationPool;
            // Returns before any counting when the planet has no factory, transport or pool.
            if (stationPool == null || planet.factory.transport.stationCursor <= 0) return;

            int cursor = Math.Min(planet.factory.transport.stationCursor, stationPool.Length);
            for (int id = 1; id < cursor; id++)
            {
                StationComponent station = stationPool[id];
                // Entries whose id differs from their index are treated as empty pool slots.
                // Stations that are not interstellar are ignored entirely.
                if (station == null || station.id != id || !station.isStellar) continue;
                if (station.isCollector)
                {
                    // With collectors excluded, a collector is skipped completely: it is not
                    // counted and its slots are not aggregated.
                    if (!includeCollectors) continue;
                    totals.TotalCollectorCount++;
                }
                else
                {
                    totals.TotalIlsCount++;
                    totals.TotalWarperCount += station.warperCount;
                    totals.TotalIdleShips += station.idleShipCount;
                    totals.TotalWorkShips += station.workShipCount;
                }

                StationStore[] storage = station.storage;
                if (storage == null) continue;

                // A collector always qualifies. An ILS qualifies only when its ship trip range
                // reaches OneLightYearMeters.
                bool tripRangeAllowsNetwork = station.isCollector || station.tripRangeShips >= OneLightYearMeters;
                // An ILS can start an interstellar trip when it has at least one ship, its range
                // qualifies, and either warpers are not required or it has warpers in its warper
                // count, free warping, or a storage slot that holds warpers.
                bool canStartInterstellarTrip =
                    !station.isCollector
                    && station.idleShipCount + station.workShipCount > 0
                    && tripRangeAllowsNetwork
                    && (!station.warperNecessary || station.warperCount > 0 || station.warperFree || HasWarperSlot(storage));

                for (int slot = 0; slot < storage.Length; slot++)
                {
                    StationStore store = storage[slot];
                    // Slots without an item, or with remote logic None, contribute nothing.
                    if (store.itemId <= 0 || store.remoteLogic == ELogisticStorage.None) continue;

                    bool externalPair = false;
                    bool internalPair = false;
                    // Pairs are inspected only in InterstellarSmart mode with a galactic pool
                    // available. Otherwise both flags stay false, so HasExternalStarPair is never
                    // set in the other modes.
                    if (filterMode == EStarFilterMode.InterstellarSmart && gStationPool != null)
                    {
                        InspectSlotRemotePairs(station, slot, starId, gStationPool, out externalPair, out internalPair);

                        // A slot is dropped in two cases. The first is when all its partners are
                        // in the same system and the station cannot start an interstellar trip.
                        // The second is when it is a demand slot on a station whose range is too
                        // short and it has no partner in another system. Example: a demand slot
                        // paired only with a same-star supplier, on an ILS with zero ships, is
                        // skipped.
                        if ((internalPair && !externalPair && !canStartInterstellarTrip)
                            || (store.remoteLogic == ELogisticStorage.Demand && !tripRangeAllowsNetwork && !externalPair))
                            continue;
                    }

                    if (store.remoteLogic == ELogisticStorage.Supply)
                    {
                        // Supply slots go to exports; the returned aggregate is not needed here.
                        AccumulateSlot(exportsByItem, exportPlanetsByItem, planet.id, store, station.isCollector, externalPair);
                        continue;
                    }

                    // Every remaining slot is accumulated as an import.
                    CombinedLogisticsItem impAgg = AccumulateSlot(
                        importsByItem, importPlanetsByItem, planet.id, store, station.isCollector, externalPair);

                    // A slot already at or above its max needs no delivery, so it is not tested
                    // for energy starvation.
                    if (impAgg == null || store.count >= store.max) continue;

                    // Counted once per starved slot, so one item can collect several starved slots
                    // across stations.
                    if (IsDemandSlotEnergyStarved(station, slot, gStationPool))
                        impAgg.EnergyStarvedSlotCount++;
                }
            }
        }

        /// <summary>
        /// True as soon as any storage slot holds the warper item with a positive count.
        /// </summary>
        private static bool HasWarperSlot(StationStore[] storage)
        {
            for (int i = 0; i < storage.Length; i++)
            {
                if (storage[i].itemId == WarperItemId && storage[i].count > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Scans the station's remote pair list for pairs that involve this station and this slot
        /// from either side. It resolves each partner in the galactic pool and classifies it as
        /// same-star or other-star, taking the partner's star as its planet id divided by 100.
        /// Example: partner planet 507 gives star 5, so with starId 3 the slot has an external
        /// pair. Both flags can end up true.
        /// </summary>
        private static void InspectSlotRemotePairs(
            StationComponent station,
            int slotIndex,
            int starId,
            StationComponent[] gStationPool,
            out bool hasExternalPair,
            out bool hasInternalPair)
        {
            hasExternalPair = false;
            hasInternalPair = false;
            SupplyDemandPair[] pairs = station.remotePairs;
            if (pairs == null) return;

            // The declared pair total is clamped to the array length before indexing.
            int total = Math.Min(station.remotePairTotalCount, pairs.Length);
            int gid = station.gid;

            for (int i = 0; i < total; i++)
            {
                SupplyDemandPair pair = pairs[i];
                int partnerId = -1;
                if (pair.supplyId == gid && pair.supplyIndex == slotIndex)
                    partnerId = pair.demandId;
                else if (pair.demandId == gid && pair.demandIndex == slotIndex)
                    partnerId = pair.supplyId;
                else
                    continue;

                // Partner ids outside the pool, and pool entries whose gid does not match, are
                // skipped rather than counted.
                if (partnerId <= 0 || partnerId >= gStationPool.Length) continue;
                StationComponent partnerStation = gStationPool[partnerId];
                if (partnerStation == null || partnerStation.gid != partnerId) continue;

                int partnerStarId = partnerStation.planetId / 100;
                if (partnerStarId != starId) hasExternalPair = true;
                else hasInternalPair = true;
            }
        }

        /// <summary>
        /// Decides whether a demand slot cannot afford a trip soon. It finds the cheapest in-range
        /// supplier paired with this slot, measures distance from planet positions and radii, and
        /// prices the trip with the station's own CalcTripEnergyCost. That cost is then compared
        /// with the stored energy and the charge rate.
        /// </summary>
        private static bool IsDemandSlotEnergyStarved(StationComponent station, int slotIndex, StationComponent[] gStationPool)
        {
            // Collectors and stations without an idle ship are never judged as starved.
            if (station == null || station.isCollector || station.idleShipCount <= 0) return false;

            SupplyDemandPair[] pairs = station.remotePairs;
            // Galaxy scans pass a null pool, so the game's current galactic pool is used instead.
            if (gStationPool == null)
                gStationPool = GameMain.data?.galacticTransport?.stationPool;

            AstroData[] astroPoses = GameMain.galaxy?.astrosData;
            GameHistoryData history = GameMain.history;
            if (pairs == null || gStationPool == null || astroPoses == null || history == null) return false;

            int stationPlanetId = station.planetId;
            // The station's planet id indexes astroPoses directly, so it must fall inside that
            // array.
            if (stationPlanetId <= 0 || stationPlanetId >= astroPoses.Length) return false;

            float sailSpeedModified = history.logisticShipSailSpeedModified;
            // The warp cost applies only when warp drive is researched and the station holds at
            // least one warper.
            bool useWarpDrive = history.logisticShipWarpDrive && station.warperCount > 0;

            int total = Math.Min(station.remotePairTotalCount, pairs.Length);
            int demandGid = station.gid;
            long cheapestSupplierCost = long.MaxValue;

            for (int i = 0; i < total; i++)
            {
                SupplyDemandPair pair = pairs[i];
                if (pair.demandId != demandGid || pair.demandIndex != slotIndex)
                    continue;

                int supplyId = pair.supplyId;
                if (supplyId <= 0 || supplyId >= gStationPool.Length) continue;
                StationComponent supply = gStationPool[supplyId];
                if (supply == null || supply.gid != supplyId || supply.planetId <= 0 || supply.planetId >= astroPoses.Length)
                    continue;

                AstroData demandPos = astroPoses[stationPlanetId];
                AstroData supplyPos = astroPoses[supply.planetId];
                // Distance runs centre to centre plus both planet radii. Suppliers beyond the
                // station's ship range are ignored.
                double tripDist = (demandPos.uPos - supplyPos.uPos).magnitude + demandPos.uRadius + supplyPos.uRadius;
                if (tripDist > station.tripRangeShips) continue;

                long supplierCost = station.CalcTripEnergyCost(tripDist, sailSpeedModified, useWarpDrive);
                if (supplierCost < cheapestSupplierCost)
                    cheapestSupplierCost = supplierCost;
            }

            // No reachable supplier, or enough stored energy for the cheapest trip, means the slot
            // is not starved.
            if (cheapestSupplierCost == long.MaxValue || station.energy >= cheapestSupplierCost) return false;
            // A cost above the station's capacity can never be met, and a non-positive charge rate
            // never closes the gap. This check also keeps the division below from dividing by
            // zero.
            if (station.energyMax < cheapestSupplierCost || station.energyPerTick <= 0L) return true;

            // Example: cost 1,000,000, energy 400,000 and energyPerTick 2,000 give a deficit of
            // 600,000, and 600,000 / 2,000 = 300 ticks, which is above 180, so the slot is
            // starved. At 5,000 per tick the result is 120 ticks, so it is not starved.
            long deficit = cheapestSupplierCost - station.energy;
            return deficit / station.energyPerTick > EnergyStarvedMinChargeTicks;
        }

        /// <summary>
        /// Adds one slot into the item's aggregate, creating the aggregate on first sight with the
        /// name and icon from the item database, or a fallback name when the lookup fails. Logic
        /// comes from the first slot seen. PlanetCount starts at 1 and is recomputed as the number
        /// of distinct planets only when a planet-set dictionary is passed. The aggregate is
        /// returned so callers can update it further.
        /// </summary>
        private static CombinedLogisticsItem AccumulateSlot(
            Dictionary<int, CombinedLogisticsItem> dict,
            Dictionary<int, HashSet<int>> planetsByItem,
            int planetId,
            StationStore store,
            bool isCollector,
            bool hasExternalPair)
        {
            if (!dict.TryGetValue(store.itemId, out CombinedLogisticsItem agg))
            {
                ItemProto it = LDB.items?.Select(store.itemId);
                agg = new CombinedLogisticsItem
                {
                    ItemId = store.itemId,
                    ItemName = it != null ? it.name : $"Item #{store.itemId}",
                    Icon = it != null ? it.iconSprite : null,
                    Category = CombinedLogisticsItem.ClassifyItem(it),
                    Logic = store.remoteLogic,
                    PlanetCount = 1
                };
                dict[store.itemId] = agg;
            }

            agg.StoredCount += store.count;
            agg.MaxCount += store.max;
            agg.InTransitOrder += store.remoteOrder;
            agg.SlotCount++;
            if (isCollector) agg.CollectorSlotCount++;
            // The flag is sticky: once any slot of the item had a partner in another star, the
            // item keeps it.
            if (hasExternalPair) agg.HasExternalStarPair = true;

            if (planetsByItem != null)
            {
                if (!planetsByItem.TryGetValue(store.itemId, out HashSet<int> uniquePlanets))
                {
                    uniquePlanets = new HashSet<int>();
                    planetsByItem[store.itemId] = uniquePlanets;
                }
                uniquePlanets.Add(planetId);
                agg.PlanetCount = uniquePlanets.Count;
            }
            return agg;
        }

        /// <summary>
        /// For each item found both in exports and imports, keeps only the side that has a partner
        /// in another star. When both sides have one, both stay. When neither does, the item is
        /// removed from both. Items found on only one side are never touched.
        /// </summary>
        private static void ApplyInterstellarSmartFilter(
            Dictionary<int, CombinedLogisticsItem> exportsByItem,
            Dictionary<int, CombinedLogisticsItem> importsByItem)
        {
            // Shared ids are gathered first so that neither dictionary is changed while its keys
            // are being enumerated.
            var commonIds = new List<int>();
            foreach (int itemId in exportsByItem.Keys)
            {
                if (importsByItem.ContainsKey(itemId)) commonIds.Add(itemId);
            }

            for (int i = 0; i < commonIds.Count; i++)
            {
                int itemId = commonIds[i];
                CombinedLogisticsItem exp = exportsByItem[itemId];
                CombinedLogisticsItem imp = importsByItem[itemId];

                if (exp.HasExternalStarPair && !imp.HasExternalStarPair)
                    importsByItem.Remove(itemId);
                else if (imp.HasExternalStarPair && !exp.HasExternalStarPair)
                    exportsByItem.Remove(itemId);
                else if (!exp.HasExternalStarPair && !imp.HasExternalStarPair)
                {
                    exportsByItem.Remove(itemId);
                    importsByItem.Remove(itemId);
                }
            }
        }

        /// <summary>
        /// Nets out items that are both exported and imported by comparing slot counts, with
        /// collector slots counted apart. Examples: 2 export and 3 import slots with no collectors
        /// removes the export; 3 and 3 removes both; 4 and 3 removes the import. Any collector slot
        /// on the export side always removes the import.
        /// </summary>
        private static void ApplyNetOutIntraSystemFilter(
            Dictionary<int, CombinedLogisticsItem> exportsByItem,
            Dictionary<int, CombinedLogisticsItem> importsByItem)
        {
            var commonIds = new List<int>();
            foreach (int itemId in exportsByItem.Keys)
            {
                if (importsByItem.ContainsKey(itemId)) commonIds.Add(itemId);
            }

            for (int i = 0; i < commonIds.Count; i++)
            {
                int itemId = commonIds[i];
                CombinedLogisticsItem exp = exportsByItem[itemId];
                CombinedLogisticsItem imp = importsByItem[itemId];

                // Collector slots are subtracted so that only ILS export slots are weighed against
                // import slots.
                int expTrueSlots = exp.SlotCount - exp.CollectorSlotCount;
                if (expTrueSlots <= imp.SlotCount && exp.CollectorSlotCount == 0)
                {
                    exportsByItem.Remove(itemId);
                    if (imp.SlotCount <= expTrueSlots)
                        importsByItem.Remove(itemId);
                }
                else
                {
                    importsByItem.Remove(itemId);
                }
            }
        }

        /// <summary>
        /// Marks each item that appears in both dictionaries as a hub on both sides and gives each
        /// side the other's capacity. The import side receives the export's MaxCount only when the
        /// export has stock or capacity; otherwise it receives 0.
        /// </summary>
        private static void LinkHubItems(
            Dictionary<int, CombinedLogisticsItem> exportsByItem,
            Dictionary<int, CombinedLogisticsItem> importsByItem)
        {
            foreach (KeyValuePair<int, CombinedLogisticsItem> kvp in exportsByItem)
            {
                if (!importsByItem.TryGetValue(kvp.Key, out CombinedLogisticsItem imp)) continue;

                CombinedLogisticsItem exp = kvp.Value;
                exp.IsHub = true;
                exp.HubCounterpartMax = imp.MaxCount;

                imp.IsHub = true;
                imp.HubCounterpartMax = (exp.StoredCount > 0 || exp.MaxCount > 0) ? exp.MaxCount : 0L;
            }
        }

        /// <summary>
        /// Registers a planet as a usable supplier of an item. Empty exports are skipped. A planet
        /// that also imports the item with a non-healthy status and a larger capacity than it
        /// exports does not count. A non-healthy export still counts when stored plus
        /// InTransitOrder reaches ExternalSupplyThreshold; for example, 300 + 150 = 450 counts even
        /// at Warning.
        /// </summary>
        private static void RecordPlanetSupplyAvailability(
            Dictionary<int, SupplyAvailability> supplyByItem,
            int planetId,
            int starId,
            CombinedLogisticsItem expItem,
            CombinedLogisticsItem impItemOnSamePlanet,
            int critPct,
            int warnPct)
        {
            if (expItem == null || expItem.StoredCount <= 0) return;

            EHealthStatus expStatus = expItem.GetHealthStatus(critPct, warnPct);
            if (impItemOnSamePlanet != null)
            {
                EHealthStatus impStatus = impItemOnSamePlanet.GetHealthStatus(critPct, warnPct);
                if (impStatus != EHealthStatus.Healthy && impItemOnSamePlanet.MaxCount > expItem.MaxCount)
                    return;
            }

            long netOutflowEstimate = expItem.StoredCount + expItem.InTransitOrder;
            if (expStatus != EHealthStatus.Healthy && netOutflowEstimate < ExternalSupplyThreshold) return;

            // The first supplier stores its planet and star. A repeat record for that same planet
            // leaves the count at 1. Once the count is above one, each further call adds one
            // without checking the planet. MultipleStarSystems always compares against the first
            // supplier's star.
            if (!supplyByItem.TryGetValue(expItem.ItemId, out SupplyAvailability avail))
            {
                avail.HealthySupplierPlanetCount = 1;
                avail.SingleSupplierPlanetId = planetId;
                avail.SingleSupplierStarId = starId;
                avail.MultipleStarSystems = false;
            }
            else
            {
                if (avail.HealthySupplierPlanetCount == 1 && avail.SingleSupplierPlanetId != planetId)
                    avail.HealthySupplierPlanetCount = 2;
                else if (avail.HealthySupplierPlanetCount > 1)
                    avail.HealthySupplierPlanetCount++;

                if (avail.SingleSupplierStarId != starId)
                    avail.MultipleStarSystems = true;
            }

            // SupplyAvailability is a struct and TryGetValue hands out a copy, so the updated
            // value has to be written back into the dictionary.
            supplyByItem[expItem.ItemId] = avail;
        }

        /// <summary>
        /// Answers whether a recorded supplier exists outside the target. For a planet target, that
        /// means a second supplier planet or a single one that is not the target. For a star
        /// target, it means suppliers in more than one star or a single star that is not the
        /// target. With neither id positive, any recorded supplier counts. Example: sole supplier
        /// on planet 302 of star 3; target planet 302 gives false, target star 4 gives true.
        /// </summary>
        private static bool HasExternalSupply(
            Dictionary<int, SupplyAvailability> supplyByItem,
            int itemId,
            int targetPlanetId,
            int targetStarId)
        {
            if (!supplyByItem.TryGetValue(itemId, out SupplyAvailability avail) || avail.HealthySupplierPlanetCount <= 0) return false;

            if (targetPlanetId > 0)
                return avail.HealthySupplierPlanetCount >= 2 || avail.SingleSupplierPlanetId != targetPlanetId;
            if (targetStarId > 0)
                return avail.MultipleStarSystems || avail.SingleSupplierStarId != targetStarId;
            return true;
        }

        /// <summary>
        /// Returns the shared galaxy supply map. It rebuilds the map when the cache has expired or
        /// any key (seed, collector flag, thresholds) differs, scanning each non-ignored logistics
        /// planet on its own with AllRemoteSlots. The returned dictionary is the static cache
        /// itself, so a later rebuild clears and refills the same instance.
        /// </summary>
        private static Dictionary<int, SupplyAvailability> GetOrCollectGalaxySupplyAvailability(
            StellogisticsConfig config,
            int galaxySeed,
            int critPct,
            int warnPct)
        {
            float now = Time.unscaledTime;
            bool includeCollectors = config.IncludeOrbitalCollectors.Value;
            if (now < _supplyCacheExpiryTime
                && _supplyCachedSeed == galaxySeed
                && _supplyCachedIncludeOc == includeCollectors
                && _supplyCachedCritPct == critPct
                && _supplyCachedWarnPct == warnPct)
            {
                return _cachedSupplyAvailability;
            }

            _cachedSupplyAvailability.Clear();
            _supplyCachedSeed = galaxySeed;
            _supplyCachedIncludeOc = includeCollectors;
            _supplyCachedCritPct = critPct;
            _supplyCachedWarnPct = warnPct;
            // A fresh map stays valid for one second of unscaled time.
            _supplyCacheExpiryTime = now + 1f;

            var planetExports = new Dictionary<int, CombinedLogisticsItem>();
            var planetImports = new Dictionary<int, CombinedLogisticsItem>();
            StationTotals ignoredTotals = new StationTotals();

            ForEachLogisticsPlanet((star, planet, _, __) =>
            {
                if (config.IsPlanetOrStarIgnored(galaxySeed, planet)) return;

                // The two dictionaries are reused for every planet and cleared first, so each
                // aggregate describes one planet only.
                planetExports.Clear();
                planetImports.Clear();
                // The totals are never read, but they are reset so that the captured struct does
                // not keep growing across planets.
                ignoredTotals = default;
                AggregatePlanetStations(
                    planet,
                    star.id,
                    includeCollectors,
                    EStarFilterMode.AllRemoteSlots,
                    null,
                    planetExports,
                    planetImports,
                    null,
                    null,
                    ref ignoredTotals);

                // Each export is checked against the same planet's import of that item, which
                // RecordPlanetSupplyAvailability uses to reject planets that need the item
                // themselves.
                foreach (CombinedLogisticsItem expItem in planetExports.Values)
                {
                    planetImports.TryGetValue(expItem.ItemId, out CombinedLogisticsItem impItem);
                    RecordPlanetSupplyAvailability(
                        _cachedSupplyAvailability,
                        planet.id,
                        star.id,
                        expItem,
                        impItem,
                        critPct,
                        warnPct);
                }
            });

            return _cachedSupplyAvailability;
        }

        /// <summary>
        /// Flags a demand import as a bottleneck when it is not healthy, its fill ratio plus
        /// inbound ratio is below BottleneckInboundFillThreshold, and a supplier exists outside the
        /// target. Starved slots make it an energy bottleneck; otherwise it is a logistics
        /// bottleneck. Example: 0.30 + 0.20 = 0.50 qualifies, while 0.70 + 0.20 = 0.90 does not.
        /// </summary>
        private static void EvaluateImportBottleneck(
            CombinedLogisticsItem impItem,
            EHealthStatus status,
            Dictionary<int, SupplyAvailability> supplyByItem,
            int planetId,
            int starId)
        {
            if (impItem == null || impItem.Logic != ELogisticStorage.Demand || impItem.MaxCount <= 0) return;
            if (status == EHealthStatus.Healthy || impItem.FillRatio + impItem.InboundTransitRatio >= BottleneckInboundFillThreshold) return;
            if (!HasExternalSupply(supplyByItem, impItem.ItemId, planetId, starId)) return;
            if (impItem.EnergyStarvedSlotCount > 0)
                impItem.HasEnergyBottleneck = true;
            else
                impItem.HasLogisticsBottleneck = true;
        }

        /// <summary>
        /// Ties are broken by item id so the order is stable. ShortageFirst puts larger capacity
        /// first among equal fills. Other sort orders use item id alone.
        /// </summary>
        private static int CompareItems(CombinedLogisticsItem a, CombinedLogisticsItem b, ESortOrder sortOrder)
        {
            if (sortOrder == ESortOrder.ShortageFirst)
            {
                // Ascending order, so the lowest displayed percent comes first, with fill ratio as
                // the finer tie-break.
                int cmp = a.DisplayPercent.CompareTo(b.DisplayPercent);
                if (cmp != 0) return cmp;
                cmp = a.FillRatio.CompareTo(b.FillRatio);
                if (cmp != 0) return cmp;
                cmp = b.MaxCount.CompareTo(a.MaxCount);
                if (cmp != 0) return cmp;
            }
            else if (sortOrder == ESortOrder.StoredAmountDesc)
            {
                // Same keys as ShortageFirst but reversed, with stored count rather than capacity
                // as the last tie-break before item id.
                int cmp = b.DisplayPercent.CompareTo(a.DisplayPercent);
                if (cmp != 0) return cmp;
                cmp = b.FillRatio.CompareTo(a.FillRatio);
                if (cmp != 0) return cmp;
                cmp = b.StoredCount.CompareTo(a.StoredCount);
                if (cmp != 0) return cmp;
            }

            return a.ItemId.CompareTo(b.ItemId);
        }

        /// <summary>
        /// Entries for the same item, or for items that compare equal, are ordered by planet id, so
        /// lists built in any planet order sort the same way.
        /// </summary>
        private static int CompareLocationEntries(PlanetItemLocationEntry a, PlanetItemLocationEntry b, ESortOrder sortOrder)
        {
            int cmp = CompareItems(a.Item, b.Item, sortOrder);
            return cmp != 0 ? cmp : a.PlanetId.CompareTo(b.PlanetId);
        }

        /// <summary>
        /// Copies ids and names from both planet and star; both are dereferenced, so neither may be
        /// null.
        /// </summary>
        private static PlanetItemLocationEntry MakeLocationEntry(
            PlanetData planet,
            StarData star,
            CombinedLogisticsItem item)
        {
            return new PlanetItemLocationEntry
            {
                Planet = planet,
                Star = star,
                PlanetId = planet.id,
                PlanetAstroId = planet.astroId,
                PlanetName = planet.displayName,
                StarName = star.displayName,
                Item = item
            };
        }

        /// <summary>
        /// Copies visible, non-excluded aggregates into the target list and counts everything it
        /// drops. Critical and Warning are tallied only for items that are kept. The counters are
        /// passed by ref, so exports and imports add into one FilteredOutItemCount.
        /// </summary>
        private static void FilterSummaryDictionary(
            Dictionary<int, CombinedLogisticsItem> source,
            List<CombinedLogisticsItem> target,
            StellogisticsConfig config,
            int critPct,
            int warnPct,
            ref int filteredOutCount,
            ref int critCount,
            ref int warnCount)
        {
            foreach (CombinedLogisticsItem agg in source.Values)
            {
                EHealthStatus status = agg.GetHealthStatus(critPct, warnPct);
                if (!config.IsItemVisible(agg.ItemId, agg.Category) || config.IsItemExcludedByFill(agg, status))
                {
                    filteredOutCount++;
                    continue;
                }

                target.Add(agg);
                if (status == EHealthStatus.Critical) critCount++;
                else if (status == EHealthStatus.Warning) warnCount++;
            }
        }

        /// <summary>
        /// Turns the dictionaries into the summary lists. It filters both sides, evaluates
        /// bottlenecks for kept imports that are unhealthy and underfed, and then sorts both lists
        /// by the configured order. Callers set either targetPlanetId or targetStarId, leaving the
        /// other 0.
        /// </summary>
        private static void FinalizeSummary(
            LogisticsSummary summary,
            Dictionary<int, CombinedLogisticsItem> exportsByItem,
            Dictionary<int, CombinedLogisticsItem> importsByItem,
            StellogisticsConfig config,
            int targetPlanetId,
            int targetStarId)
        {
            config.GetValidatedThresholds(out int critPct, out int warnPct);
            ESortOrder sortOrder = config.SortOrder.Value;

            FilterSummaryDictionary(exportsByItem, summary.Exports, config, critPct, warnPct, ref summary.FilteredOutItemCount, ref summary.CriticalExportCount, ref summary.WarningExportCount);
            FilterSummaryDictionary(importsByItem, summary.Imports, config, critPct, warnPct, ref summary.FilteredOutItemCount, ref summary.CriticalImportCount, ref summary.WarningImportCount);

            Dictionary<int, SupplyAvailability> supplyAvailability = null;
            for (int i = 0; i < summary.Imports.Count; i++)
            {
                CombinedLogisticsItem impItem = summary.Imports[i];
                EHealthStatus status = impItem.GetHealthStatus(critPct, warnPct);
                // Repeats the first tests of EvaluateImportBottleneck, so the galaxy scan runs
                // only when some import can qualify. It is fetched at most once per call.
                if (status != EHealthStatus.Healthy && impItem.FillRatio + impItem.InboundTransitRatio < BottleneckInboundFillThreshold)
                {
                    if (supplyAvailability == null)
                        supplyAvailability = GetOrCollectGalaxySupplyAvailability(config, summary.GalaxySeed, critPct, warnPct);
                    EvaluateImportBottleneck(impItem, status, supplyAvailability, targetPlanetId, targetStarId);
                }
            }

            Comparison<CombinedLogisticsItem> cmp = (a, b) => CompareItems(a, b, sortOrder);
            summary.Exports.Sort(cmp);
            summary.Imports.Sort(cmp);
        }

        /// <summary>
        /// Stored-id cache, valid for five seconds and tied to one galaxy seed.
        /// </summary>
        private static readonly HashSet<int> _cachedStoredIds = new HashSet<int>();
        private static float _storedIdsCacheExpiryTime = -1f;
        private static int _storedIdsCachedSeed = -1;

        /// <summary>
        /// Fills result with each item id found in any factory's station slots, dispenser filters,
        /// storage grids (both items and filters) and tank fluids. The set is cached per galaxy
        /// seed unless forceRefresh is set. result is cleared and filled with a copy, so a caller's
        /// changes do not reach the cache.
        /// </summary>
        public static void CollectStoredItemIds(HashSet<int> result, bool forceRefresh = false)
        {
            int currentSeed = GameMain.galaxy != null ? GameMain.galaxy.seed : 0;
            float now = Time.unscaledTime;
            if (!forceRefresh && now < _storedIdsCacheExpiryTime && _storedIdsCachedSeed == currentSeed)
            {
                result.Clear();
                result.UnionWith(_cachedStoredIds);
                return;
            }

            _cachedStoredIds.Clear();
            _storedIdsCachedSeed = currentSeed;
            _storedIdsCacheExpiryTime = now + 5f;

            GameData gd = GameMain.data;
            if (gd?.factories != null)
            {
                // Clamped so that a factory count larger than the array is never used as an index.
                int count = Math.Min(gd.factoryCount, gd.factories.Length);
                for (int fi = 0; fi < count; fi++)
                {
                    PlanetFactory factory = gd.factories[fi];
                    if (factory == null) continue;

                    PlanetTransport transport = factory.transport;
                    if (transport != null)
                    {
                        if (transport.stationPool != null)
                        {
                            StationComponent[] stationPool = transport.stationPool;
                            int cursor = Math.Min(transport.stationCursor, stationPool.Length);
                            // Pool index 0 is skipped, and an entry counts only when its id
                            // matches its index, as in the other pool walks.
                            for (int si = 1; si < cursor; si++)
                            {
                                StationComponent station = stationPool[si];
                                if (station == null || station.id != si || station.storage == null) continue;

                                StationStore[] slots = station.storage;
                                for (int j = 0; j < slots.Length; j++)
                                {
                                    int iid = slots[j].itemId;
                                    if (iid > 0) _cachedStoredIds.Add(iid);
                                }
                            }
                        }

                        if (transport.dispenserPool != null)
                        {
                            DispenserComponent[] ds = transport.dispenserPool;
                            int dc = Math.Min(transport.dispenserCursor, ds.Length);
                            for (int di = 1; di < dc; di++)
                            {
                                DispenserComponent d = ds[di];
                                if (d != null && d.id == di && d.filter > 0)
                                    _cachedStoredIds.Add(d.filter);
                            }
                        }
                    }

                    if (factory.factoryStorage?.storagePool != null)
                    {
                        StorageComponent[] st = factory.factoryStorage.storagePool;
                        int sc = Math.Min(factory.factoryStorage.storageCursor, st.Length);
                        for (int si = 1; si < sc; si++)
                        {
                            StorageComponent s = st[si];
                            if (s == null || s.id != si || s.grids == null) continue;

                            for (int j = 0; j < s.grids.Length; j++)
                            {
                                int iid = s.grids[j].itemId;
                                if (iid > 0) _cachedStoredIds.Add(iid);

                                int filt = s.grids[j].filter;
                                if (filt > 0) _cachedStoredIds.Add(filt);
                            }
                        }
                    }

                    if (factory.factoryStorage?.tankPool != null)
                    {
                        TankComponent[] tanks = factory.factoryStorage.tankPool;
                        int tc = Math.Min(factory.factoryStorage.tankCursor, tanks.Length);
                        for (int ti = 1; ti < tc; ti++)
                        {
                            TankComponent tank = tanks[ti];
                            // A tank counts only when its id matches its index and its fluid id is
                            // positive.
                            if (tank.id == ti && tank.fluidId > 0)
                                _cachedStoredIds.Add(tank.fluidId);
                        }
                    }
                }
            }

            result.Clear();
            result.UnionWith(_cachedStoredIds);
        }

        /// <summary>
        /// Memo of GetSourceIngredientIds results per item, empty lists included. Nothing here
        /// clears it.
        /// </summary>
        private static readonly Dictionary<int, List<int>> _cachedSourceIngredients = new Dictionary<int, List<int>>();

        /// <summary>
        /// True when the item resolves to at least one ingredient.
        /// </summary>
        public static bool HasSourceIngredients(int itemId)
        {
            var ings = GetSourceIngredientIds(itemId);
            return ings != null && ings.Count > 0;
        }

        /// <summary>
        /// Collects distinct ingredient ids for an item: first from its main recipe, then from its
        /// own recipe list, and only when both give nothing, from each database recipe whose
        /// results include the item. A recipe that also consumes the item itself is skipped whole.
        /// The item's own id and non-positive ids never appear. Null comes back, uncached, when the
        /// database or the item is missing; otherwise the same cached list instance is returned on
        /// every later call.
        /// </summary>
        public static List<int> GetSourceIngredientIds(int itemId)
        {
            if (itemId <= 0 || LDB.items == null) return null;
            if (_cachedSourceIngredients.TryGetValue(itemId, out var cached)) return cached;

            ItemProto itemProto = LDB.items.Select(itemId);
            if (itemProto == null) return null;

            var ingredients = new List<int>();
            var seen = new HashSet<int>();

            if (itemProto.maincraft?.Items != null)
            {
                int selfIndex = Array.IndexOf(itemProto.maincraft.Items, itemId);
                if (selfIndex < 0)
                {
                    for (int i = 0; i < itemProto.maincraft.Items.Length; i++)
                    {
                        int ingredientId = itemProto.maincraft.Items[i];
                        if (ingredientId > 0 && ingredientId != itemId && seen.Add(ingredientId)) ingredients.Add(ingredientId);
                    }
                }
            }

            if (itemProto.recipes != null)
            {
                for (int i = 0; i < itemProto.recipes.Count; i++)
                {
                    RecipeProto recipe = itemProto.recipes[i];
                    if (recipe?.Items == null) continue;
                    int selfIndex = Array.IndexOf(recipe.Items, itemId);
                    if (selfIndex < 0)
                    {
                        for (int j = 0; j < recipe.Items.Length; j++)
                        {
                            int ingredientId = recipe.Items[j];
                            if (ingredientId > 0 && ingredientId != itemId && seen.Add(ingredientId)) ingredients.Add(ingredientId);
                        }
                    }
                }
            }

            // The database-wide search runs only as a fallback, because it walks every recipe.
            if (ingredients.Count == 0 && LDB.recipes?.dataArray != null)
            {
                foreach (RecipeProto recipe in LDB.recipes.dataArray)
                {
                    if (recipe?.Results == null || recipe.Items == null) continue;
                    int selfIndex = Array.IndexOf(recipe.Results, itemId);
                    if (selfIndex < 0) continue;
                    int selfInputIndex = Array.IndexOf(recipe.Items, itemId);
                    if (selfInputIndex < 0)
                    {
                        for (int j = 0; j < recipe.Items.Length; j++)
                        {
                            int ingredientId = recipe.Items[j];
                            if (ingredientId > 0 && ingredientId != itemId && seen.Add(ingredientId)) ingredients.Add(ingredientId);
                        }
                    }
                }
            }

            _cachedSourceIngredients[itemId] = ingredients;
            return ingredients;
        }

        /// <summary>
        /// Galaxy-wide item finder. It first decides which items are in scope: a forced focus item,
        /// or the visible items among stored ids, widened to the whole item database when that
        /// gives a larger set of at most six. It then builds a display name and aggregates each
        /// logistics planet separately, recording supply and listing matching exports and imports.
        /// Finally it installs its supply map as the shared cache, flags bottlenecks and sorts.
        /// </summary>
        public static GalaxyItemSearchSummary ScanGalaxyFinder(StellogisticsConfig config, int focusItemId = 0)
        {
            int galaxySeed = GameMain.galaxy != null ? GameMain.galaxy.seed : 0;
            var storedIds = new HashSet<int>();
            CollectStoredItemIds(storedIds);

            int totalItemCount = 0;
            int visibleItemCount = 0;
            int focusId = -1;
            ItemProto focusProto = null;
            List<string> matchedVisibleNames = null;

            // A forced focus item counts as one checked item whatever the visibility filter says.
            if (focusItemId > 0)
            {
                focusProto = LDB.items?.Select(focusItemId);
                focusId = focusItemId;
                visibleItemCount = 1;
                totalItemCount = 1;
            }
            else
            {
                foreach (int iid in storedIds)
                {
                    ItemProto proto = LDB.items?.Select(iid);
                    if (proto == null || proto.ID <= 0 || proto.GridIndex <= 0) continue;

                    totalItemCount++;
                    EItemCategoryFilter cat = CombinedLogisticsItem.ClassifyItem(proto);
                    if (!config.IsItemVisible(iid, cat)) continue;

                    visibleItemCount++;
                    // A focus item is kept only while exactly one visible item has been seen; a
                    // second one clears it.
                    if (visibleItemCount == 1)
                    {
                        focusId = iid;
                        focusProto = proto;
                    }
                    else
                    {
                        focusId = -1;
                        focusProto = null;
                    }
                }

                // A second pass over the whole database counts visible items whether or not they
                // are stored. It records up to three names, which are used only when the total is
                // between one and three.
                if (LDB.items?.dataArray != null)
                {
                    int allVisibleCount = 0;
                    int allFocusId = -1;
                    ItemProto allFocusProto = null;
                    var names = new List<string>(4);
                    foreach (ItemProto proto in LDB.items.dataArray)
                    {
                        if (proto == null || proto.ID <= 0 || proto.GridIndex <= 0) continue;
                        EItemCategoryFilter cat = CombinedLogisticsItem.ClassifyItem(proto);
                        if (!config.IsItemVisible(proto.ID, cat)) continue;

                        allVisibleCount++;
                        if (allVisibleCount == 1)
                        {
                            allFocusId = proto.ID;
                            allFocusProto = proto;
                        }
                        if (allVisibleCount <= 3 && !string.IsNullOrEmpty(proto.name))
                            names.Add(proto.name);
                    }
                    if (allVisibleCount > 0 && allVisibleCount <= 3)
                        matchedVisibleNames = names;

                    // Example: the filter matches 4 database items but only 2 are stored, so the
                    // count becomes 4 and the focus is cleared. If the filter matches 20, the
                    // stored-based count is kept.
                    if (allVisibleCount > 0 && allVisibleCount <= 6 && allVisibleCount > visibleItemCount)
                    {
                        visibleItemCount = allVisibleCount;
                        if (visibleItemCount == 1)
                        {
                            focusId = allFocusId;
                            focusProto = allFocusProto;
                        }
                        else
                        {
                            focusId = -1;
                            focusProto = null;
                        }
                    }
                }
            }

            bool includeCollectors = config.IncludeOrbitalCollectors.Value;
            config.GetValidatedThresholds(out int critPct, out int warnPct);
            bool bottleneckOnly = config.ExcludeEnabled && config.ExcludeMode == EExcludeMode.Healthy;
            ESortOrder sortOrder = config.SortOrder.Value;

            string summaryName;
            // The name is chosen in order: nothing checked, a single focus item, two or three
            // joined names, then a bottleneck or item count label depending on the exclude mode.
            if (visibleItemCount == 0) summaryName = ModLocalization.FinderSummaryNoItemsChecked;
            else if (focusId > 0) summaryName = focusProto != null ? focusProto.name : $"Item #{focusId}";
            else if (matchedVisibleNames != null && matchedVisibleNames.Count > 1) summaryName = string.Join(" + ", matchedVisibleNames.ToArray());
            else if (bottleneckOnly) summaryName = visibleItemCount < totalItemCount ? ModLocalization.FinderSummaryBottlenecksCount(visibleItemCount) : ModLocalization.FinderSummaryBottlenecks;
            else summaryName = visibleItemCount < totalItemCount ? ModLocalization.FinderSummaryItemsCount(visibleItemCount) : ModLocalization.FinderSummaryAllItems;

            var summary = new GalaxyItemSearchSummary
            {
                IsBottleneckScan = focusId <= 0,
                CheckedItemCount = visibleItemCount,
                ItemId = focusId,
                ItemName = summaryName,
                Icon = focusProto != null ? focusProto.iconSprite : null
            };

            // With nothing in scope, or no galaxy data, the summary is returned with only its
            // header fields set.
            if (visibleItemCount == 0 || GameMain.galaxy?.stars == null || GameMain.data == null) return summary;

            var exportsByItem = new Dictionary<int, CombinedLogisticsItem>();
            var importsByItem = new Dictionary<int, CombinedLogisticsItem>();
            // A local map rather than the shared cache, so the shared cache stays intact if the
            // scan fails partway.
            var supplyAvailability = new Dictionary<int, SupplyAvailability>();

            ForEachLogisticsPlanet((star, planet, _, __) =>
            {
                // The dictionaries are reused per planet, so each aggregate describes one planet
                // only.
                exportsByItem.Clear(); importsByItem.Clear();
                StationTotals ignoredTotals = new StationTotals();
                AggregatePlanetStations(
                    planet,
                    star.id,
                    includeCollectors,
                    EStarFilterMode.AllRemoteSlots,
                    null,
                    exportsByItem,
                    importsByItem,
                    null,
                    null,
                    ref ignoredTotals);
                // Hubs are linked before entries are collected, so each listed item already
                // carries its hub fields.
                LinkHubItems(exportsByItem, importsByItem);

                bool isIgnored = config.IsPlanetOrStarIgnored(galaxySeed, planet);
                bool hadMatchOnPlanet = false;

                foreach (CombinedLogisticsItem expItem in exportsByItem.Values)
                {
                    // Ignored planets add no supply, so they can never make an import elsewhere
                    // look supplied.
                    if (isIgnored) continue;
                    importsByItem.TryGetValue(expItem.ItemId, out CombinedLogisticsItem impItem);
                    RecordPlanetSupplyAvailability(supplyAvailability, planet.id, star.id, expItem, impItem, critPct, warnPct);
                }

                CollectFinderMatchesForPlanet(
                    exportsByItem,
                    summary.ExportingPlanets,
                    planet,
                    star,
                    config,
                    focusItemId,
                    critPct,
                    warnPct,
                    isIgnored,
                    ref hadMatchOnPlanet,
                    ref summary.CriticalExportPlanetCount,
                    ref summary.WarningExportPlanetCount);

                CollectFinderMatchesForPlanet(
                    importsByItem,
                    summary.ImportingPlanets,
                    planet,
                    star,
                    config,
                    focusItemId,
                    critPct,
                    warnPct,
                    isIgnored,
                    ref hadMatchOnPlanet,
                    ref summary.CriticalImportPlanetCount,
                    ref summary.WarningImportPlanetCount);

                // hadMatchOnPlanet is set only on ignored planets, so this counts ignored planets
                // that had at least one match.
                if (hadMatchOnPlanet) summary.IgnoredPlanetMatchCount++;
            });

            // Copies the local map into the shared cache with the same key fields and a fresh
            // one-second expiry, so a FinalizeSummary that follows soon can reuse it without
            // scanning again.
            _cachedSupplyAvailability.Clear();
            foreach (var kvp in supplyAvailability)
                _cachedSupplyAvailability[kvp.Key] = kvp.Value;
            _supplyCachedSeed = galaxySeed;
            _supplyCachedIncludeOc = includeCollectors;
            _supplyCachedCritPct = critPct;
            _supplyCachedWarnPct = warnPct;
            _supplyCacheExpiryTime = Time.unscaledTime + 1f;

            for (int i = 0; i < summary.ImportingPlanets.Count; i++)
            {
                PlanetItemLocationEntry entry = summary.ImportingPlanets[i];
                EHealthStatus status = entry.Item.GetHealthStatus(critPct, warnPct);
                // Same fallback as AggregatePlanet: planet id divided by 100 when the entry has no
                // star.
                int targetStarId = entry.Star != null ? entry.Star.id : entry.PlanetId / 100;
                EvaluateImportBottleneck(entry.Item, status, supplyAvailability, entry.PlanetId, targetStarId);
            }

            Comparison<PlanetItemLocationEntry> cmp = (a, b) => CompareLocationEntries(a, b, sortOrder);
            summary.ExportingPlanets.Sort(cmp);
            summary.ImportingPlanets.Sort(cmp);
            return summary;
        }

        /// <summary>
        /// Adds a location entry for each aggregate on one planet that matches (the focus item when
        /// one is set, otherwise the visibility filter) and is not excluded by fill, tallying
        /// Critical and Warning. On ignored planets nothing is added or counted; a match only sets
        /// hadMatchOnPlanet.
        /// </summary>
        private static void CollectFinderMatchesForPlanet(
            Dictionary<int, CombinedLogisticsItem> source,
            List<PlanetItemLocationEntry> target,
            PlanetData planet,
            StarData star,
            StellogisticsConfig config,
            int focusItemId,
            int critPct,
            int warnPct,
            bool isIgnored,
            ref bool hadMatchOnPlanet,
            ref int critCount,
            ref int warnCount)
        {
            foreach (CombinedLogisticsItem agg in source.Values)
            {
                bool showItem = focusItemId > 0
                    ? agg.ItemId == focusItemId
                    : config.IsItemVisible(agg.ItemId, agg.Category);
                if (!showItem) continue;

                EHealthStatus status = agg.GetHealthStatus(critPct, warnPct);
                if (config.IsItemExcludedByFill(agg, status)) continue;
                if (isIgnored)
                {
                    hadMatchOnPlanet = true;
                    continue;
                }

                target.Add(MakeLocationEntry(planet, star, agg));
                if (status == EHealthStatus.Critical) critCount++;
                else if (status == EHealthStatus.Warning) warnCount++;
            }
        }

        /// <summary>
        /// Builds a flat list in which each listed star is followed by its listed planets. A planet
        /// appears when it has interstellar stations (collectors only if included) or is ignored. A
        /// star appears when any of its planets is listed or the star itself is ignored. A star's
        /// totals add up only its listed planets.
        /// </summary>
        public static void CollectLogisticsPlanetsAndStars(StellogisticsConfig config, List<PlanetLogisticsFilterEntry> outEntries)
        {
            outEntries.Clear();
            if (GameMain.galaxy?.stars == null) return;

            int galaxySeed = GameMain.galaxy.seed;
            bool includeCollectors = config.IncludeOrbitalCollectors.Value;
            var tempPlanets = new List<PlanetLogisticsFilterEntry>();

            foreach (StarData star in GameMain.galaxy.stars)
            {
                if (star?.planets == null) continue;
                tempPlanets.Clear();
                int starIlsTotal = 0;
                int starCollectorTotal = 0;
                for (int i = 0; i < star.planets.Length; i++)
                {
                    PlanetData p = star.planets[i];
                    if (p == null) continue;

                    int ilsCount = 0;
                    int collectorCount = 0;
                    StationComponent[] stationPool = p.factory?.transport?.stationPool;
                    if (stationPool != null && p.factory.transport.stationCursor > 0)
                    {
                        int cursor = Math.Min(p.factory.transport.stationCursor, stationPool.Length);
                        for (int j = 1; j < cursor; j++)
                        {
                            StationComponent st = stationPool[j];
                            // The same validity checks as AggregatePlanetStations, so these counts
                            // match the totals that the summaries report.
                            if (st == null || st.id != j || !st.isStellar) continue;
                            if (st.isCollector)
                            {
                                if (includeCollectors)
                                    collectorCount++;
                            }
                            else
                                ilsCount++;
                        }
                    }

                    bool isIgnored = config.IsAstroIgnored(galaxySeed, p.astroId);
                    // Ignored planets stay listed even with zero stations. Planets with nothing
                    // that are not ignored are dropped.
                    if (ilsCount <= 0 && collectorCount <= 0 && !isIgnored) continue;

                    starIlsTotal += ilsCount;
                    starCollectorTotal += collectorCount;

                    // Example: 2 ILS and 1 collector give "2 ILS +1 OC"; an ignored planet with no
                    // stations shows the localized zero-ILS label.
                    string meta;
                    if (ilsCount > 0 && collectorCount > 0)
                        meta = $"{ilsCount} ILS +{collectorCount} OC";
                    else if (collectorCount > 0)
                        meta = $"{collectorCount} OC";
                    else if (ilsCount > 0)
                        meta = $"{ilsCount} ILS";
                    else
                        meta = ModLocalization.ZeroIlsIgnored;

                    tempPlanets.Add(new PlanetLogisticsFilterEntry
                    {
                        IsStarSystem = false,
                        AstroId = p.astroId,
                        ParentStarAstroId = star.astroId,
                        Star = star,
                        Planet = p,
                        DisplayName = p.displayName,
                        MetaInfo = meta,
                        IlsCount = ilsCount,
                        CollectorCount = collectorCount
                    });
                }

                bool starIsIgnored = config.IsAstroIgnored(galaxySeed, star.astroId);
                if (tempPlanets.Count > 0 || starIsIgnored)
                {
                    string starMeta = starCollectorTotal > 0
                        ? $"{ModLocalization.SystemWord} • {ModLocalization.PlanetsCount(tempPlanets.Count)} • {starIlsTotal} ILS +{starCollectorTotal} OC"
                        : $"{ModLocalization.SystemWord} • {ModLocalization.PlanetsCount(tempPlanets.Count)} • {starIlsTotal} ILS";
                    // The star header is added before its planets, so they follow it directly in
                    // outEntries.
                    outEntries.Add(new PlanetLogisticsFilterEntry
                    {
                        IsStarSystem = true,
                        AstroId = star.astroId,
                        ParentStarAstroId = star.astroId,
                        Star = star,
                        Planet = null,
                        DisplayName = "★ " + star.displayName,
                        MetaInfo = starMeta,
                        IlsCount = starIlsTotal,
                        CollectorCount = starCollectorTotal
                    });

                    for (int i = 0; i < tempPlanets.Count; i++)
                        outEntries.Add(tempPlanets[i]);
                }
            }
        }

        private const double OneLightYearMeters = 2.39e+06;
        private const int WarperItemId = 1210;
        /// <summary>
        /// Charge time in ticks above which IsDemandSlotEnergyStarved reports a slot as starved.
        /// </summary>
        private const long EnergyStarvedMinChargeTicks = 180;
        /// <summary>
        /// Minimum of stored plus InTransitOrder at which a non-healthy export still counts as
        /// supply.
        /// </summary>
        private const long ExternalSupplyThreshold = 400L;
        /// <summary>
        /// Fill plus inbound ratio at or above which an import is never flagged as a bottleneck.
        /// </summary>
        private const float BottleneckInboundFillThreshold = 0.85f;
    }
}
