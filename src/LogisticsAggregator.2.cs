using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BepInEx;
using BepInEx.Configuration;
using System;
using System.Collections.Generic;

namespace Stellogistics
{
    public static class LogisticsAggregator
    {
        private const double OneLightYearMeters = 2_390_000.0;
        private const int WarperItemId = 1210;
        public static LogisticsSummary AggregatePlanet(PlanetData planet, StellogisticsConfig config)
        {
            // The seed is 0 when there is no galaxy, and config lookups are keyed by that seed.
            int galaxySeed = GameMain.galaxy != null ? GameMain.galaxy.seed : 0;
            int astroId = (planet != null) ? planet.astroId : 0;
            EItemCategoryFilter activeFilter = config.GetFilterForAstro(galaxySeed, astroId);

            LogisticsSummary result = new LogisticsSummary
            {
                IsStarSystem = false,
                TargetAstroId = astroId,
                GalaxySeed = galaxySeed,
                ActiveCategoryFilter = activeFilter,
                TargetName = (planet != null) ? planet.displayName : "Unknown Planet"
            };

            // With no planet or no game data, the result carries only name, ids and filter, with
            // all counts at zero.
            if (planet == null || GameMain.data == null) return result;

            var exportsByItem = new Dictionary<int, CombinedLogisticsItem>();
            var importsByItem = new Dictionary<int, CombinedLogisticsItem>();

            StationComponent[] gStationPool = GameMain.data.galacticTransport?.stationPool;
            // Without a star reference, the star id falls back to planet.id / 100, the same rule
            // InspectSlotRemotePairs uses.
            int starId = (planet.star != null) ? planet.star.id : (planet.id / 100);

            bool includeCollectors = config.IncludeOrbitalCollectors.Value;
            AggregatePlanetStations(planet, starId, includeCollectors, EStarFilterMode.AllRemoteSlots,
                gStationPool, exportsByItem, importsByItem, null, null,
                ref result.TotalIlsCount, ref result.TotalCollectorCount, ref result.TotalWarperCount,
                ref result.TotalIdleShips, ref result.TotalWorkShips);

            // A planet counts as colonized only when at least one station was counted.
            result.ColonizedPlanetCount = result.HasAnyStations ? 1 : 0;
            LinkHubItems(exportsByItem, importsByItem);
            FinalizeSummary(result, exportsByItem, importsByItem, config, planet.id, 0);
            string collSuffix = result.TotalCollectorCount > 0 ? $", {result.TotalCollectorCount} OC" : "";
            result.TargetSubtitle = $"Planet • {result.TotalIlsCount} ILS{collSuffix}";
            return result;
        }
        public static LogisticsSummary AggregateStar(StarData star, StellogisticsConfig config)
        {
            int galaxySeed = GameMain.galaxy != null ? GameMain.galaxy.seed : 0;
            int astroId = (star != null) ? star.astroId : 0;
            EItemCategoryFilter activeFilter = config.GetFilterForAstro(galaxySeed, astroId);

            LogisticsSummary result = new LogisticsSummary
            {
                IsStarSystem = true,
                TargetAstroId = astroId,
                GalaxySeed = galaxySeed,
                ActiveCategoryFilter = activeFilter,
                TargetName = (star != null) ? (star.displayName + " System") : "Unknown System"
            };

            if (star == null || star.planets == null || GameMain.data == null) return result;

            var exportsByItem = new Dictionary<int, CombinedLogisticsItem>();
            var importsByItem = new Dictionary<int, CombinedLogisticsItem>();
            var exportPlanetsByItem = new Dictionary<int, HashSet<int>>();
            var importPlanetsByItem = new Dictionary<int, HashSet<int>>();

            StationComponent[] gStationPool = GameMain.data.galacticTransport?.stationPool;
            EStarFilterMode starMode = config.StarSystemFilterMode.Value;
            bool includeCollectors = config.IncludeOrbitalCollectors.Value;

            for (int p = 0; p < star.planets.Length; p++)
            {
                PlanetData planet = star.planets[p];
                if (planet == null) continue;

                int preIls = result.TotalIlsCount;
                int preColl = result.TotalCollectorCount;

                AggregatePlanetStations(planet, star.id, includeCollectors, starMode, gStationPool, exportsByItem, importsByItem, exportPlanetsByItem, importPlanetsByItem,
                    ref result.TotalIlsCount, ref result.TotalCollectorCount, ref result.TotalWarperCount,
                    ref result.TotalIdleShips, ref result.TotalWorkShips);

                // A planet counts as colonized when it added a logistics station or a counted
                // collector. Ships and warpers alone do not count.
                if (result.TotalIlsCount > preIls || result.TotalCollectorCount > preColl)
                {
                    result.ColonizedPlanetCount++;
                }
            }

            // The mode filters run after all planets are summed, so overlaps are judged across the
            // whole system.
            if (starMode == EStarFilterMode.InterstellarSmart)
            {
                ApplyInterstellarSmartFilter(exportsByItem, importsByItem);
            }
            else if (starMode == EStarFilterMode.NetOutIntraSystem)
            {
                ApplyNetOutIntraSystemFilter(exportsByItem, importsByItem);
            }

            LinkHubItems(exportsByItem, importsByItem);
            FinalizeSummary(result, exportsByItem, importsByItem, config, 0, star.id);

            string modeLabel = (starMode == EStarFilterMode.InterstellarSmart) ? "Interstellar" :
                               (starMode == EStarFilterMode.NetOutIntraSystem) ? "Netted" : "All Remote";
            string collSuffix = result.TotalCollectorCount > 0 ? $" +{result.TotalCollectorCount} OC" : "";
            result.TargetSubtitle = $"{modeLabel} • {result.ColonizedPlanetCount}/{star.planets.Length} Planets • {result.TotalIlsCount} ILS{collSuffix}";
            return result;
        }
        private static void AggregatePlanetStations(PlanetData planet, int starId, bool includeCollectors, EStarFilterMode filterMode, StationComponent[] gStationPool, Dictionary<int, CombinedLogisticsItem> exportsByItem, Dictionary<int, CombinedLogisticsItem> importsByItem, Dictionary<int, HashSet<int>> exportPlanetsByItem, Dictionary<int, HashSet<int>> importPlanetsByItem, ref int totalIlsCount, ref int totalCollectorCount, ref int totalWarperCount, ref int totalIdleShips, ref int totalWorkShips)
        {
            StationComponent[] stations = planet.factory?.transport?.stationPool;
            int stCursor = planet.factory?.transport != null ? planet.factory.transport.stationCursor : 0;

            if (stations == null || stCursor <= 0) return;

            // Pool index 0 is never used and the cursor is exclusive, so valid entries are 1 to
            // stCursor - 1.
            for (int i = 1; i < stCursor; i++)
            {
                StationComponent station = stations[i];
                // An entry whose id differs from its index is a freed or reused slot and is
                // skipped, as are stations that are not interstellar.
                if (station == null || station.id != i || !station.isStellar) continue;

                if (station.isCollector)
                {
                    // When collectors are excluded, they add nothing to any count or item.
                    if (!includeCollectors) continue;
                    totalCollectorCount++;
                }
                else
                {
                    totalIlsCount++;
                    totalWarperCount += station.warperCount;
                    totalIdleShips += station.idleShipCount;
                    totalWorkShips += station.workShipCount;
                }

                StationStore[] store = station.storage;
                if (store == null) continue;

                // Orbital collectors always count as long-range. A logistics station counts only
                // when its ship trip range reaches OneLightYearMeters.
                bool has4BJump = station.isCollector || (station.tripRangeShips >= OneLightYearMeters);
                // A station can warp only if it is not a collector, has at least one ship, passes
                // the range test, and either needs no warpers, holds warpers, gets them free, or
                // has a warper slot with stock.
                bool canWarp = (!station.isCollector) && (station.idleShipCount + station.workShipCount > 0) && has4BJump && (!station.warperNecessary || station.warperCount > 0 || station.warperFree || HasWarperSlot(store));

                for (int j = 0; j < store.Length; j++)
                {
                    StationStore slot = store[j];
                    if (slot.itemId <= 0 || slot.remoteLogic == ELogisticStorage.None) continue;

                    bool hasExternalPair = false;
                    bool hasInternalPair = false;

                    // Pair inspection runs only in AllRemoteSlots mode and only when a galactic
                    // pool is given. The galaxy scans pass null, so they keep every remote slot
                    // and both pair flags stay false.
                    if (filterMode == EStarFilterMode.AllRemoteSlots && gStationPool != null)
                    {
                        InspectSlotRemotePairs(station, j, starId, gStationPool, out hasExternalPair, out hasInternalPair);

                        // A slot paired only with stations in the same star system is dropped when
                        // this station cannot warp. A slot with no pairs at all is still counted.
                        if (hasInternalPair && !hasExternalPair && !canWarp) continue;

                        // A demand slot on a short-range station is dropped unless it is paired
                        // with a station in another star system.
                        if (slot.remoteLogic == ELogisticStorage.Demand && !has4BJump && !hasExternalPair) continue;
                    }

                    if (slot.remoteLogic == ELogisticStorage.Supply)
                    {
                        AccumulateSlot(exportsByItem, exportPlanetsByItem, planet.id, slot, station.isCollector, hasExternalPair, canWarp);
                    }
                    else if (slot.remoteLogic == ELogisticStorage.Demand)
                    {
                        AccumulateSlot(importsByItem, importPlanetsByItem, planet.id, slot, station.isCollector, hasExternalPair, canWarp);
                    }
                }
            }
        }

        private static bool HasWarperSlot(StationStore[] storage)
        {
            for (int i = 0; i < storage.Length; i++)
            {
                if (storage[i].itemId == WarperItemId && storage[i].count > 0)
                    return true;
            }
            return false;
        }

        private static void InspectSlotRemotePairs(StationComponent station, int slotIndex, int starId, StationComponent[] gStationPool, out bool hasExternalPair, out bool hasInternalPair)
        {
            hasExternalPair = false;
            hasInternalPair = false;
            var pairs = station.remotePairs;
            if (pairs == null) return;

            // The pair count is clamped to the array length, so a stale total cannot index past
            // the end.
            int pairCount = Math.Min(station.remotePairTotalCount, pairs.Length);
            int gid = station.gid;

            for (int k = 0; k < pairCount; k++)
            {
                var pair = pairs[k];
                int otherStationId = -1;

                // A pair matches this slot only when both the station gid and the slot index match
                // on the same side. The other side's id is then looked up in the galactic pool.
                if (pair.supplyId == gid && pair.supplyIndex == slotIndex) otherStationId = pair.demandId;
                else if (pair.demandId == gid && pair.demandIndex == slotIndex) otherStationId = pair.supplyId;

                if (otherStationId > 0 && otherStationId < gStationPool.Length)
                {
                    var otherSt = gStationPool[otherStationId];
                    // The gid check rejects pool entries that were freed or reused.
                    if (otherSt != null && otherSt.gid == otherStationId)
                    {
                        // The star is taken as planetId / 100, the same rule used as the fallback
                        // for starId in AggregatePlanet.
                        if ((otherSt.planetId / 100) != starId)
                            hasExternalPair = true;
                        else
                            hasInternalPair = true;
                    }
                }
            }
        }

        private static void AccumulateSlot(Dictionary<int, CombinedLogisticsItem> dict, Dictionary<int, HashSet<int>> planetsByItem, int planetId, StationStore store, bool isCollector, bool hasExternalPair, bool hasWarpCapableStation)
        {
            // The first slot of an item fixes its Logic and sets PlanetCount to 1. Later slots
            // only add to the sums.
            if (!dict.TryGetValue(store.itemId, out CombinedLogisticsItem item))
            {
                var protoItem = LDB.items?.Select(store.itemId);
                item = new CombinedLogisticsItem
                {
                    ItemId = store.itemId,
                    ItemName = protoItem != null ? protoItem.name : $"Item #{store.itemId}",
                    Icon = protoItem != null ? protoItem.iconSprite : null,
                    Category = CombinedLogisticsItem.ClassifyItem(protoItem),
                    Logic = store.remoteLogic,
                    PlanetCount = 1
                };
                dict[store.itemId] = item;
            }
            // Sums run across all slots. Two slots holding 3000/5000 and 1000/5000 give
            // StoredCount 4000 and MaxCount 10000.
            item.StoredCount += store.count;
            item.MaxCount += store.max;
            item.InTransitOrder += store.remoteOrder;
            item.SlotCount++;
            if (isCollector) item.CollectorSlotCount++;
            if (hasExternalPair) item.HasExternalStarPair = true;
            if (hasWarpCapableStation) item.HasWarpCapableStation = true;

            // PlanetCount is recounted only when a per-item planet set is supplied (star
            // aggregation). For a single planet it stays 1.
            if (planetsByItem != null)
            {
                if (!planetsByItem.TryGetValue(store.itemId, out var set))
                {
                    set = new HashSet<int>();
                    planetsByItem[store.itemId] = set;
                }
                set.Add(planetId);
                // The set holds distinct planet ids, so many slots on one planet still count as
                // one planet.
                item.PlanetCount = set.Count;
            }
        }

        private static void ApplyInterstellarSmartFilter(Dictionary<int, CombinedLogisticsItem> exportsByItem, Dictionary<int, CombinedLogisticsItem> importsByItem)
        {
            // Overlapping keys are gathered first because removing entries while enumerating the
            // dictionary would throw.
            var overlapItems = new List<int>();
            foreach (int itemId in exportsByItem.Keys)
            {
                if (importsByItem.ContainsKey(itemId)) overlapItems.Add(itemId);
            }

            for (int i = 0; i < overlapItems.Count; i++)
            {
                int itemId = overlapItems[i];
                var exp = exportsByItem[itemId];
                var imp = importsByItem[itemId];

                // When only one side has a pair outside the system, that side is kept and the
                // other is dropped. When neither has one, the flow is purely internal and both are
                // dropped. When both have one, both stay.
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

        private static void ApplyNetOutIntraSystemFilter(Dictionary<int, CombinedLogisticsItem> exportsByItem, Dictionary<int, CombinedLogisticsItem> importsByItem)
        {
            var overlapItems = new List<int>();
            foreach (int itemId in exportsByItem.Keys)
            {
                if (importsByItem.ContainsKey(itemId)) overlapItems.Add(itemId);
            }

            for (int i = 0; i < overlapItems.Count; i++)
            {
                int itemId = overlapItems[i];
                var exp = exportsByItem[itemId];
                var imp = importsByItem[itemId];

                // Worker slots are export slots not on collectors. With 2 export and 3 import
                // slots, the export is dropped and the import kept. With 2 and 2, both are
                // dropped. With 3 and 2, only the import is dropped.
                int expWorkerSlots = exp.SlotCount - exp.CollectorSlotCount;

                // Any collector export slot keeps the export and drops the import, whatever the
                // slot counts.
                if (expWorkerSlots <= imp.SlotCount && exp.CollectorSlotCount == 0)
                {
                    exportsByItem.Remove(itemId);
                    if (imp.SlotCount <= expWorkerSlots)
                        importsByItem.Remove(itemId);
                }
                else
                {
                    importsByItem.Remove(itemId);
                }
            }
        }

        /// <summary>
        /// Each side of an item present in both lists receives the other side's stored, max and
        /// slot counts. In AggregateStar this runs after the mode filters, so only pairs that
        /// survive get linked.
        /// </summary>
        private static void LinkHubItems(Dictionary<int, CombinedLogisticsItem> exportsByItem, Dictionary<int, CombinedLogisticsItem> importsByItem)
        {
            foreach (var kvp in exportsByItem)
            {
                if (importsByItem.TryGetValue(kvp.Key, out var impItem))
                {
                    var expItem = kvp.Value;
                    expItem.IsHub = true;
                    expItem.HubCounterpartStored = impItem.StoredCount;
                    expItem.HubCounterpartMax = impItem.MaxCount;
                    expItem.HubCounterpartSlots = impItem.SlotCount;

                    impItem.IsHub = true;
                    impItem.HubCounterpartStored = expItem.StoredCount;
                    impItem.HubCounterpartMax = expItem.MaxCount;
                    impItem.HubCounterpartSlots = expItem.SlotCount;
                }
            }
        }
        /// <summary>
        /// This is a value type. RecordPlanetSupplyAvailability edits a copy and must write it back
        /// into the dictionary.
        /// </summary>
        private struct SupplyAvailability
        {
            public int HealthySupplierPlanetCount;
            public int SingleSupplierPlanetId;
            public int SingleSupplierStarId;
            public bool MultipleStarSystems;
        }

        private static void RecordPlanetSupplyAvailability(Dictionary<int, SupplyAvailability> supplyByItem, int planetId, int starId, CombinedLogisticsItem expItem, CombinedLogisticsItem impItemOnSamePlanet, int critPct, int warnPct)
        {
            // An exporter with nothing stored never counts as a supplier.
            if (expItem == null || expItem.StoredCount <= 0) return;

            var expStatus = expItem.GetHealthStatus(critPct, warnPct);
            // A planet is skipped as a supplier when its own demand for the same item is unhealthy
            // and has more capacity than its export.
            if (impItemOnSamePlanet != null &&
                impItemOnSamePlanet.GetHealthStatus(critPct, warnPct) != EHealthStatus.Healthy &&
                impItemOnSamePlanet.MaxCount > expItem.MaxCount) return;

            // The sum is a long, so it cannot overflow when large counts are added.
            long availableSupply = expItem.StoredCount + expItem.InTransitOrder;

            // An unhealthy exporter still counts as a supplier if stock plus outstanding order is
            // at least 400.
            if (expStatus != EHealthStatus.Healthy && availableSupply < 400) return;

            if (!supplyByItem.TryGetValue(expItem.ItemId, out var avail))
            {
                avail = new SupplyAvailability { HealthySupplierPlanetCount = 1, SingleSupplierPlanetId = planetId, SingleSupplierStarId = starId, MultipleStarSystems = false };
            }
            else
            {
                // A second distinct planet raises the count to 2. A repeat call for the first
                // planet leaves it at 1. Once the count is above 1, every call adds one, repeats
                // included.
                if (avail.HealthySupplierPlanetCount == 1 && avail.SingleSupplierPlanetId != planetId)
                {
                    avail.HealthySupplierPlanetCount = 2;
                }
                else if (avail.HealthySupplierPlanetCount > 1)
                {
                    avail.HealthySupplierPlanetCount++;
                }

                // The single-supplier ids always stay those of the first planet recorded. Any
                // later supplier from another star sets MultipleStarSystems.
                if (avail.SingleSupplierStarId != starId)
                {
                    avail.MultipleStarSystems = true;
                }
            }
            supplyByItem[expItem.ItemId] = avail;
        }

        private static bool HasExternalSupply(Dictionary<int, SupplyAvailability> supplyByItem, int itemId, int targetPlanetId, int targetStarId)
        {
            if (!supplyByItem.TryGetValue(itemId, out var avail)) return false;
            if (avail.HealthySupplierPlanetCount <= 0) return false;

            if (targetPlanetId > 0)
            {
                // For a planet target, supply is external if there are two or more suppliers or
                // the only one is a different planet.
                return (avail.HealthySupplierPlanetCount >= 2) || (avail.SingleSupplierPlanetId != targetPlanetId);
            }
            else if (targetStarId > 0)
            {
                // For a star target, two or more suppliers also count as external, even if they
                // are in the same system.
                return avail.MultipleStarSystems || (avail.SingleSupplierStarId != targetStarId) || (avail.HealthySupplierPlanetCount >= 2);
            }
            // With neither target id set, any recorded supplier counts as external.
            return true;
        }

        private static void CollectGalaxySupplyAvailability(StellogisticsConfig config, int galaxySeed, int critPct, int warnPct, Dictionary<int, SupplyAvailability> outSupplyByItem)
        {
            // The output dictionary is cleared first, so it holds only this scan's results.
            outSupplyByItem.Clear();
            if (GameMain.galaxy?.stars == null || GameMain.data == null) return;
            bool includeCollectors = config.IncludeOrbitalCollectors.Value;

            var tmpExp = new Dictionary<int, CombinedLogisticsItem>();
            var tmpImp = new Dictionary<int, CombinedLogisticsItem>();

            foreach (var star in GameMain.galaxy.stars)
            {
                if (star == null || star.planets == null) continue;
                for (int p = 0; p < star.planets.Length; p++)
                {
                    PlanetData planet = star.planets[p];
                    StationComponent[] stations = planet?.factory?.transport?.stationPool;
                    int stCursor = planet?.factory?.transport != null ? planet.factory.transport.stationCursor : 0;
                    if (stations == null || stCursor <= 0) continue;
                    // Ignored planets and stars are never recorded as suppliers.
                    if (config.IsPlanetOrStarIgnored(galaxySeed, planet)) continue;

                    tmpExp.Clear();
                    tmpImp.Clear();
                    int ils = 0, col = 0, warp = 0, idle = 0, work = 0;
                    // A null galactic pool skips pair filtering, so every remote slot on the
                    // planet is considered.
                    AggregatePlanetStations(planet, star.id, includeCollectors, EStarFilterMode.AllRemoteSlots, null, tmpExp, tmpImp, null, null, ref ils, ref col, ref warp, ref idle, ref work);

                    foreach (var expItem in tmpExp.Values)
                    {
                        tmpImp.TryGetValue(expItem.ItemId, out var impItem);
                        RecordPlanetSupplyAvailability(outSupplyByItem, planet.id, star.id, expItem, impItem, critPct, warnPct);
                    }
                }
            }
        }

        private static void EvaluateImportBottleneck(CombinedLogisticsItem impItem, EHealthStatus status, Dictionary<int, SupplyAvailability> supplyByItem, int planetId, int starId)
        {
            if (impItem == null || impItem.Logic != ELogisticStorage.Demand || impItem.MaxCount <= 0) return;

            // An import is a bottleneck only if it is unhealthy, fill plus inbound transit is
            // below 0.85, and supply exists outside the target.
            if (status != EHealthStatus.Healthy && (impItem.FillRatio + impItem.InboundTransitRatio) < 0.85f)
            {
                if (HasExternalSupply(supplyByItem, impItem.ItemId, planetId, starId))
                    impItem.HasLogisticsBottleneck = true;
            }
        }

        private static void FinalizeSummary(LogisticsSummary summary, Dictionary<int, CombinedLogisticsItem> exportsByItem, Dictionary<int, CombinedLogisticsItem> importsByItem, StellogisticsConfig config, int targetPlanetId, int targetStarId)
        {
            int critPct = config.CriticalThresholdPercent.Value;
            int warnPct = config.WarningThresholdPercent.Value;
            // The full-threshold percent is clamped to 40–100. A configured 30 behaves as 40.
            int excludeFullPct = Mathf.Clamp(config.ExcludeFullThresholdPercent.Value, 40, 100);
            ESortOrder sortOrder = config.SortOrder.Value;

            bool exclude100 = config.GetExclude100PercentForAstro(summary.GalaxySeed, summary.TargetAstroId);
            Dictionary<int, SupplyAvailability> supplyByItem = null;

            foreach (var expItem in exportsByItem.Values)
            {
                // Items at or above the threshold are hidden only when the per-astro exclude
                // option is on. Hidden and category-filtered items both add to
                // FilteredOutItemCount.
                bool atExcludeFullThreshold = expItem.DisplayPercent >= excludeFullPct;
                if (!config.IsItemVisibleForAstro(summary.GalaxySeed, summary.TargetAstroId, expItem.ItemId, expItem.Category) || (exclude100 && atExcludeFullThreshold))
                {
                    summary.FilteredOutItemCount++;
                    continue;
                }

                summary.Exports.Add(expItem);
                var status = expItem.GetHealthStatus(critPct, warnPct);
                if (status == EHealthStatus.Critical) summary.CriticalExportCount++;
                else if (status == EHealthStatus.Warning) summary.WarningExportCount++;
            }

            foreach (var impItem in importsByItem.Values)
            {
                bool atExcludeFullThreshold = impItem.DisplayPercent >= excludeFullPct;
                if (!config.IsItemVisibleForAstro(summary.GalaxySeed, summary.TargetAstroId, impItem.ItemId, impItem.Category) || (exclude100 && atExcludeFullThreshold))
                {
                    summary.FilteredOutItemCount++;
                    continue;
                }

                summary.Imports.Add(impItem);
                var impStatus = impItem.GetHealthStatus(critPct, warnPct);
                if (impStatus == EHealthStatus.Critical) summary.CriticalImportCount++;
                else if (impStatus == EHealthStatus.Warning) summary.WarningImportCount++;

                // This repeats the unhealthy-and-below-0.85 test from EvaluateImportBottleneck, so
                // the galaxy scan runs only when an import could qualify.
                if (impStatus != EHealthStatus.Healthy && (impItem.FillRatio + impItem.InboundTransitRatio) < 0.85f)
                {
                    // The galaxy-wide supply scan is built lazily, at most once per summary, and
                    // only if some import needs it.
                    if (supplyByItem == null)
                    {
                        supplyByItem = new Dictionary<int, SupplyAvailability>();
                        CollectGalaxySupplyAvailability(config, summary.GalaxySeed, critPct, warnPct, supplyByItem);
                    }
                    EvaluateImportBottleneck(impItem, impStatus, supplyByItem, targetPlanetId, targetStarId);
                }
            }

            // ZeroFirst_FillRatio sorts ascending by percent, then by fill ratio, then by larger
            // capacity first. StoredAmountDesc sorts descending. Other modes fall straight through
            // to the item-id tie-break.
            Comparison<CombinedLogisticsItem> sorter = (a, b) =>
            {
                if (sortOrder == ESortOrder.ZeroFirst_FillRatio)
                {
                    int primary = a.DisplayPercent.CompareTo(b.DisplayPercent);
                    if (primary != 0) return primary;
                    int secondary = a.FillRatio.CompareTo(b.FillRatio);
                    if (secondary != 0) return secondary;
                    int tertiary = b.MaxCount.CompareTo(a.MaxCount);
                    if (tertiary != 0) return tertiary;
                }
                else if (sortOrder == ESortOrder.StoredAmountDesc)
                {
                    int primary = b.DisplayPercent.CompareTo(a.DisplayPercent);
                    if (primary != 0) return primary;
                    int secondary = b.FillRatio.CompareTo(a.FillRatio);
                    if (secondary != 0) return secondary;
                    int tertiary = b.StoredCount.CompareTo(a.StoredCount);
                    if (tertiary != 0) return tertiary;
                }
                // The final ItemId comparison gives a fixed order, since List.Sort is not stable.
                return a.ItemId.CompareTo(b.ItemId);
            };
            summary.Exports.Sort(sorter);
            summary.Imports.Sort(sorter);
        }
        /// <summary>
        /// Collects every distinct non-zero item id currently held in any station slot,
        /// dispenser filter, storage grid (item or filter), or tank across all factories.
        /// </summary>
        public static void CollectStoredItemIds(HashSet<int> result)
        {
            result.Clear();

            GameData data = GameMain.data;
            if (data == null || data.factories == null) return;

            // The factory count is clamped to the array length.
            int count = Math.Min(data.factoryCount, data.factories.Length);
            for (int i = 0; i < count; i++)
            {
                PlanetFactory pf = data.factories[i];
                if (pf == null) continue;

                // ILS / PLS slot items
                PlanetTransport pt = pf.transport;
                if (pt != null)
                {
                    StationComponent[] stations = pt.stationPool;
                    if (stations != null)
                    {
                        // The cursor is clamped to the pool length, and index 0 is skipped as in
                        // the station pools.
                        int cur = Math.Min(pt.stationCursor, stations.Length);
                        for (int s = 1; s < cur; s++)
                        {
                            StationComponent st = stations[s];
                            if (st == null || st.id != s || st.storage == null) continue;
                            for (int k = 0; k < st.storage.Length; k++)
                            {
                                int id = st.storage[k].itemId;
                                if (id > 0) result.Add(id);
                            }
                        }
                    }

                    // Dispenser filter items
                    DispenserComponent[] dispensers = pt.dispenserPool;
                    if (dispensers != null)
                    {
                        int curD = Math.Min(pt.dispenserCursor, dispensers.Length);
                        for (int d = 1; d < curD; d++)
                        {
                            DispenserComponent dc = dispensers[d];
                            if (dc == null || dc.id != d) continue;
                            if (dc.filter > 0) result.Add(dc.filter);
                        }
                    }
                }

                // Storage components + tanks
                FactoryStorage fs = pf.factoryStorage;
                if (fs != null)
                {
                    StorageComponent[] sps = fs.storagePool;
                    if (sps != null)
                    {
                        int cur = Math.Min(fs.storageCursor, sps.Length);
                        for (int s = 1; s < cur; s++)
                        {
                            StorageComponent sc = sps[s];
                            if (sc == null || sc.id != s || sc.grids == null) continue;
                            for (int k = 0; k < sc.grids.Length; k++)
                            {
                                int id = sc.grids[k].itemId;
                                if (id > 0) result.Add(id);
                                // Storage grid filters are collected as well as the items in the
                                // grids.
                                int filter = sc.grids[k].filter;
                                if (filter > 0) result.Add(filter);
                            }
                        }
                    }

                    TankComponent[] tps = fs.tankPool;
                    if (tps != null)
                    {
                        int cur = Math.Min(fs.tankCursor, tps.Length);
                        for (int t = 1; t < cur; t++)
                        {
                            TankComponent tk = tps[t];
                            if (tk.id != t) continue;
                            if (tk.fluidId > 0) result.Add(tk.fluidId);
                        }
                    }
                }
            }
        }

        public static GalaxyItemSearchSummary SearchGalaxyForItem(int itemId, StellogisticsConfig config)
        {
            // A name and icon are filled in even when the search returns early.
            ItemProto proto = LDB.items?.Select(itemId);
            GalaxyItemSearchSummary result = new GalaxyItemSearchSummary
            {
                ItemId = itemId,
                ItemName = (proto != null) ? proto.name : $"Item #{itemId}",
                Icon = (proto != null) ? proto.iconSprite : null
            };

            if (itemId <= 0 || GameMain.galaxy == null || GameMain.galaxy.stars == null || GameMain.data == null)
                return result;

            int galaxySeed = GameMain.galaxy.seed;
            bool includeCollectors = config.IncludeOrbitalCollectors.Value;

            int critPct = config.CriticalThresholdPercent.Value;
            int warnPct = config.WarningThresholdPercent.Value;
            int excludeFullPct = Mathf.Clamp(config.ExcludeFullThresholdPercent.Value, 40, 100);
            // Astro id 0 selects the galaxy-wide exclude setting, not one tied to a planet or
            // star.
            bool exclude100 = config.GetExclude100PercentForAstro(galaxySeed, 0);
            ESortOrder sortOrder = config.SortOrder.Value;

            foreach (var star in GameMain.galaxy.stars)
            {
                if (star == null || star.planets == null) continue;
                for (int p = 0; p < star.planets.Length; p++)
                {
                    PlanetData planet = star.planets[p];
                    StationComponent[] stations = planet?.factory?.transport?.stationPool;
                    int stCursor = planet?.factory?.transport != null ? planet.factory.transport.stationCursor : 0;
                    if (stations == null || stCursor <= 0) continue;

                    CombinedLogisticsItem expItem = null;
                    CombinedLogisticsItem impItem = null;

                    // Unlike AggregatePlanetStations, this loop does no pair or range filtering.
                    // Every remote slot for the item on interstellar stations counts.
                    for (int i = 1; i < stCursor; i++)
                    {
                        StationComponent st = stations[i];
                        if (st == null || st.id != i || !st.isStellar || st.storage == null) continue;
                        if (!includeCollectors && st.isCollector) continue;

                        foreach (var slot in st.storage)
                        {
                            if (slot.itemId != itemId || slot.remoteLogic == ELogisticStorage.None) continue;

                            if (slot.remoteLogic == ELogisticStorage.Supply)
                            {
                                // Each planet gets its own item objects, so PlanetCount is always
                                // 1 here.
                                if (expItem == null)
                                    expItem = new CombinedLogisticsItem { ItemId = itemId, ItemName = result.ItemName, Icon = result.Icon, Category = CombinedLogisticsItem.ClassifyItem(proto), Logic = ELogisticStorage.Supply, PlanetCount = 1 };
                                expItem.StoredCount += slot.count;
                                expItem.MaxCount += slot.max;
                                expItem.InTransitOrder += slot.remoteOrder;
                                expItem.SlotCount++;
                                if (st.isCollector) expItem.CollectorSlotCount++;
                            }
                            else if (slot.remoteLogic == ELogisticStorage.Demand)
                            {
                                if (impItem == null)
                                    impItem = new CombinedLogisticsItem { ItemId = itemId, ItemName = result.ItemName, Icon = result.Icon, Category = CombinedLogisticsItem.ClassifyItem(proto), Logic = ELogisticStorage.Demand, PlanetCount = 1 };
                                impItem.StoredCount += slot.count;
                                impItem.MaxCount += slot.max;
                                impItem.InTransitOrder += slot.remoteOrder;
                                impItem.SlotCount++;
                                if (st.isCollector) impItem.CollectorSlotCount++;
                            }
                        }
                    }

                    // Link bilateral hub flows on this planet
                    if (expItem != null && impItem != null)
                    {
                        expItem.IsHub = true;
                        expItem.HubCounterpartStored = impItem.StoredCount;
                        expItem.HubCounterpartMax = impItem.MaxCount;
                        expItem.HubCounterpartSlots = impItem.SlotCount;
                        impItem.IsHub = true;
                        impItem.HubCounterpartStored = expItem.StoredCount;
                        impItem.HubCounterpartMax = expItem.MaxCount;
                        impItem.HubCounterpartSlots = expItem.SlotCount;
                    }

                    // A side passes if it exists and either exclusion is off or its percent is
                    // below the threshold.
                    bool passExp = expItem != null && (!exclude100 || expItem.DisplayPercent < excludeFullPct);
                    bool passImp = impItem != null && (!exclude100 || impItem.DisplayPercent < excludeFullPct);

                    // An ignored planet is counted only when it would otherwise have been listed,
                    // and then it is left out of both lists.
                    if ((passExp || passImp) && config.IsPlanetOrStarIgnored(galaxySeed, planet))
                    {
                        result.IgnoredPlanetMatchCount++;
                        continue;
                    }

                    if (passExp)
                    {
                        result.ExportingPlanets.Add(new PlanetItemLocationEntry { Planet = planet, Star = star, PlanetId = planet.id, PlanetAstroId = planet.astroId, PlanetName = planet.displayName, StarName = star.displayName, Item = expItem });
                        var expStatus = expItem.GetHealthStatus(critPct, warnPct);
                        if (expStatus == EHealthStatus.Critical) result.CriticalExportPlanetCount++;
                        else if (expStatus == EHealthStatus.Warning) result.WarningExportPlanetCount++;
                    }

                    if (passImp)
                    {
                        result.ImportingPlanets.Add(new PlanetItemLocationEntry { Planet = planet, Star = star, PlanetId = planet.id, PlanetAstroId = planet.astroId, PlanetName = planet.displayName, StarName = star.displayName, Item = impItem });
                        var impStatus = impItem.GetHealthStatus(critPct, warnPct);
                        if (impStatus == EHealthStatus.Critical) result.CriticalImportPlanetCount++;
                        else if (impStatus == EHealthStatus.Warning) result.WarningImportPlanetCount++;
                    }
                }
            }

            Comparison<PlanetItemLocationEntry> entrySorter = (a, b) =>
            {
                if (sortOrder == ESortOrder.ZeroFirst_FillRatio)
                {
                    int primary = a.Item.DisplayPercent.CompareTo(b.Item.DisplayPercent);
                    if (primary != 0) return primary;
                    int secondary = a.Item.FillRatio.CompareTo(b.Item.FillRatio);
                    if (secondary != 0) return secondary;
                    int tertiary = b.Item.MaxCount.CompareTo(a.Item.MaxCount);
                    if (tertiary != 0) return tertiary;
                }
                else if (sortOrder == ESortOrder.StoredAmountDesc)
                {
                    int primary = b.Item.DisplayPercent.CompareTo(a.Item.DisplayPercent);
                    if (primary != 0) return primary;
                    int secondary = b.Item.FillRatio.CompareTo(a.Item.FillRatio);
                    if (secondary != 0) return secondary;
                    int tertiary = b.Item.StoredCount.CompareTo(a.Item.StoredCount);
                    if (tertiary != 0) return tertiary;
                }
                // Ties fall back to PlanetId for a fixed order.
                return a.PlanetId.CompareTo(b.PlanetId);
            };
            result.ExportingPlanets.Sort(entrySorter);
            result.ImportingPlanets.Sort(entrySorter);
            return result;
        }

        /// <summary>
        /// Galaxy-wide scanner: aggregates remote logistics (Supply + Demand) exactly like single-item search,
        /// but without requiring a selected item. Used to list stockpile and demand bottlenecks.
        /// </summary>
        public static GalaxyItemSearchSummary ScanGalaxyFinder(StellogisticsConfig config)
        {
            int galaxySeed = GameMain.galaxy != null ? GameMain.galaxy.seed : 0;

            var stored = new System.Collections.Generic.HashSet<int>();
            CollectStoredItemIds(stored);

            // Count the visible stored items; exactly one match selects that item.
            int checkedItems = 0;
            int matchedItemId = -1;
            ItemProto matchedProto = null;
            // Only item ids found in storage somewhere are candidates, so an item held nowhere
            // cannot be selected.
            foreach (int itemId in stored)
            {
                ItemProto proto = LDB.items?.Select(itemId);
                // Items without a prototype, or with GridIndex <= 0, are not counted.
                if (proto == null || proto.ID <= 0 || proto.GridIndex <= 0) continue;
                var cat = CombinedLogisticsItem.ClassifyItem(proto);
                if (!config.IsItemVisibleForAstro(galaxySeed, 0, itemId, cat)) continue;
                checkedItems++;
                // The first visible item is remembered and the second clears it. matchedItemId
                // ends above 0 only when exactly one item is visible.
                if (checkedItems == 1)
                {
                    matchedItemId = itemId;
                    matchedProto = proto;
                }
                else
                {
                    matchedItemId = -1;
                    matchedProto = null;
                }
            }

            bool includeCollectors = config.IncludeOrbitalCollectors.Value;
            int critPct = config.CriticalThresholdPercent.Value;
            int warnPct = config.WarningThresholdPercent.Value;
            int excludeFullPct = Mathf.Clamp(config.ExcludeFullThresholdPercent.Value, 40, 100);
            bool exclude100 = config.GetExclude100PercentForAstro(galaxySeed, 0);
            // When the full threshold is at or below the warning level, show only unhealthy entries.
            bool exclude100Bottlenecks = exclude100 && excludeFullPct <= warnPct + 1;
            ESortOrder sortOrder = config.SortOrder.Value;

            string ItemName;
            if (checkedItems == 0)
            {
                ItemName = "No Items Checked";
            }
            else if (matchedItemId > 0)
            {
                ItemName = matchedProto != null ? matchedProto.name : $"Item #{matchedItemId}";
            }
            else if (exclude100Bottlenecks)
            {
                // The count is shown only when some stored items were filtered out.
                ItemName = checkedItems < stored.Count ? $"Bottlenecks ({checkedItems} Items)" : "Bottlenecks";
            }
            else
            {
                ItemName = checkedItems < stored.Count ? $"{checkedItems} Items" : "All Items";
            }

            GalaxyItemSearchSummary result = new GalaxyItemSearchSummary
            {
                IsBottleneckScan = matchedItemId <= 0,
                CheckedItemCount = checkedItems,
                ItemId = matchedItemId,
                ItemName = ItemName,
                Icon = (matchedProto != null) ? matchedProto.iconSprite : null
            };

            // When nothing is checked, the name-only result is returned and no planets are
            // scanned.
            if (checkedItems == 0 || GameMain.galaxy == null || GameMain.galaxy.stars == null || GameMain.data == null)
                return result;

            var tmpExp = new Dictionary<int, CombinedLogisticsItem>();
            var tmpImp = new Dictionary<int, CombinedLogisticsItem>();
            var supplyByItem = new Dictionary<int, SupplyAvailability>();

            foreach (var star in GameMain.galaxy.stars)
            {
                if (star == null || star.planets == null) continue;
                for (int p = 0; p < star.planets.Length; p++)
                {
                    PlanetData planet = star.planets[p];
                    StationComponent[] stations = planet?.factory?.transport?.stationPool;
                    int stCursor = planet?.factory?.transport != null ? planet.factory.transport.stationCursor : 0;
                    if (stations == null || stCursor <= 0) continue;

                    tmpExp.Clear();
                    tmpImp.Clear();
                    int ils = 0, col = 0, warp = 0, idle = 0, work = 0;
                    AggregatePlanetStations(planet, star.id, includeCollectors, EStarFilterMode.AllRemoteSlots, null, tmpExp, tmpImp, null, null, ref ils, ref col, ref warp, ref idle, ref work);
                    // Hub counterparts are linked before filtering, so listed entries carry their
                    // partner's totals even if the partner is hidden.
                    LinkHubItems(tmpExp, tmpImp);

                    bool isIgnored = config.IsPlanetOrStarIgnored(galaxySeed, planet);
                    bool planetMatched = false;

                    foreach (var item in tmpExp.Values)
                    {
                        // Supply is recorded before the visibility and fullness filters, so hidden
                        // or full exports still count as supply elsewhere. Ignored planets never
                        // count.
                        if (!isIgnored) RecordPlanetSupplyAvailability(supplyByItem, planet.id, star.id, item, tmpImp.TryGetValue(item.ItemId, out var matchImp) ? matchImp : null, critPct, warnPct);
                        if (!config.IsItemVisibleForAstro(galaxySeed, 0, item.ItemId, item.Category)) continue;

                        var status = item.GetHealthStatus(critPct, warnPct);
                        // Bottleneck mode hides healthy entries whatever their percent. Otherwise
                        // the full-threshold rule applies.
                        if (exclude100Bottlenecks)
                        {
                            if (status == EHealthStatus.Healthy) continue;
                        }
                        else if (exclude100 && item.DisplayPercent >= excludeFullPct) continue;

                        // Matches on an ignored planet are not listed. The planet is counted once
                        // at the end, however many items matched.
                        if (isIgnored)
                        {
                            planetMatched = true;
                            continue;
                        }

                        result.ExportingPlanets.Add(new PlanetItemLocationEntry { Planet = planet, Star = star, PlanetId = planet.id, PlanetAstroId = planet.astroId, PlanetName = planet.displayName, StarName = star.displayName, Item = item });
                        if (status == EHealthStatus.Critical) result.CriticalExportPlanetCount++;
                        else if (status == EHealthStatus.Warning) result.WarningExportPlanetCount++;
                    }

                    foreach (var item in tmpImp.Values)
                    {
                        if (!config.IsItemVisibleForAstro(galaxySeed, 0, item.ItemId, item.Category)) continue;

                        var status = item.GetHealthStatus(critPct, warnPct);
                        if (exclude100Bottlenecks)
                        {
                            if (status == EHealthStatus.Healthy) continue;
                        }
                        else if (exclude100 && item.DisplayPercent >= excludeFullPct) continue;

                        if (isIgnored)
                        {
                            planetMatched = true;
                            continue;
                        }

                        result.ImportingPlanets.Add(new PlanetItemLocationEntry { Planet = planet, Star = star, PlanetId = planet.id, PlanetAstroId = planet.astroId, PlanetName = planet.displayName, StarName = star.displayName, Item = item });
                        if (status == EHealthStatus.Critical) result.CriticalImportPlanetCount++;
                        else if (status == EHealthStatus.Warning) result.WarningImportPlanetCount++;
                    }

                    if (planetMatched) result.IgnoredPlanetMatchCount++;
                }
            }

            // Bottlenecks are judged only after every planet has been scanned, so supply from
            // planets visited later still counts.
            for (int i = 0; i < result.ImportingPlanets.Count; i++)
            {
                var entry = result.ImportingPlanets[i];
                var status = entry.Item.GetHealthStatus(critPct, warnPct);
                // Falls back to PlanetId / 100 when the star reference is missing, as elsewhere.
                int starId = (entry.Star != null) ? entry.Star.id : (entry.PlanetId / 100);
                EvaluateImportBottleneck(entry.Item, status, supplyByItem, entry.PlanetId, starId);
            }

            Comparison<PlanetItemLocationEntry> entrySorter = (a, b) =>
            {
                if (sortOrder == ESortOrder.ZeroFirst_FillRatio)
                {
                    int primary = a.Item.DisplayPercent.CompareTo(b.Item.DisplayPercent);
                    if (primary != 0) return primary;
                    int secondary = a.Item.FillRatio.CompareTo(b.Item.FillRatio);
                    if (secondary != 0) return secondary;
                    int tertiary = b.Item.MaxCount.CompareTo(a.Item.MaxCount);
                    if (tertiary != 0) return tertiary;
                }
                else if (sortOrder == ESortOrder.StoredAmountDesc)
                {
                    int primary = b.Item.DisplayPercent.CompareTo(a.Item.DisplayPercent);
                    if (primary != 0) return primary;
                    int secondary = b.Item.FillRatio.CompareTo(a.Item.FillRatio);
                    if (secondary != 0) return secondary;
                    int tertiary = b.Item.StoredCount.CompareTo(a.Item.StoredCount);
                    if (tertiary != 0) return tertiary;
                }
                // Entries are grouped by item, then by planet, when the earlier keys tie.
                int qtySort = a.Item.ItemId.CompareTo(b.Item.ItemId);
                if (qtySort != 0) return qtySort;
                return a.PlanetId.CompareTo(b.PlanetId);
            };
            result.ExportingPlanets.Sort(entrySorter);
            result.ImportingPlanets.Sort(entrySorter);
            return result;
        }

        /// <summary>
        /// This is an alias; it returns the same result as ScanGalaxyFinder.
        /// </summary>
        public static GalaxyItemSearchSummary ScanGalaxyBottlenecks(StellogisticsConfig config)
        {
            return ScanGalaxyFinder(config);
        }

        /// <summary>
        /// Collects planets with logistics stations in the current galaxy, grouped by star system,
        /// for the planet filter UI.
        /// </summary>
        public static void CollectLogisticsPlanetsAndStars(StellogisticsConfig config, List<PlanetLogisticsFilterEntry> outEntries)
        {
            outEntries.Clear();
            if (GameMain.galaxy == null || GameMain.galaxy.stars == null) return;

            int galaxySeed = GameMain.galaxy.seed;
            bool includeCollectors = config.IncludeOrbitalCollectors.Value;
            var tmpPlanetEntries = new List<PlanetLogisticsFilterEntry>();
            foreach (var star in GameMain.galaxy.stars)
            {
                if (star == null || star.planets == null) continue;

                tmpPlanetEntries.Clear();
                int systemIls = 0;
                int systemOc = 0;
                for (int p = 0; p < star.planets.Length; p++)
                {
                    PlanetData planet = star.planets[p];
                    if (planet == null) continue;

                    int ils = 0;
                    int oc = 0;
                    StationComponent[] stations = planet.factory?.transport?.stationPool;
                    int stCursor = planet.factory?.transport != null ? planet.factory.transport.stationCursor : 0;
                    if (stations != null && stCursor > 0)
                    {
                        for (int i = 1; i < stCursor; i++)
                        {
                            StationComponent st = stations[i];
                            if (st == null || st.id != i || !st.isStellar) continue;
                            if (st.isCollector)
                            {
                                if (includeCollectors) oc++;
                            }
                            else
                            {
                                ils++;
                            }
                        }
                    }

                    // An ignored planet stays listed even with no stations, and its meta text
                    // marks it as ignored.
                    bool isIgnored = config.IsAstroIgnored(galaxySeed, planet.astroId);
                    // Planets with no counted stations that are not ignored are left out.
                    if (ils <= 0 && oc <= 0 && !isIgnored) continue;

                    systemIls += ils;
                    systemOc += oc;
                    string meta;
                    if (ils > 0 && oc > 0) meta = $"{ils} ILS +{oc} OC";
                    else if (oc > 0) meta = $"{oc} OC";
                    else if (ils > 0) meta = $"{ils} ILS";
                    else meta = $"0 ILS (Ignored)";

                    tmpPlanetEntries.Add(new PlanetLogisticsFilterEntry
                    {
                        IsStarSystem = false,
                        AstroId = planet.astroId,
                        ParentStarAstroId = star.astroId,
                        Star = star,
                        Planet = planet,
                        DisplayName = planet.displayName,
                        MetaInfo = meta,
                        IlsCount = ils,
                        CollectorCount = oc
                    });
                }

                bool starIgnored = config.IsAstroIgnored(galaxySeed, star.astroId);
                // A star is listed if any of its planets is listed, or if the star itself is
                // ignored.
                if (tmpPlanetEntries.Count <= 0 && !starIgnored) continue;

                string sysMeta = systemOc > 0 ?
                    $"System • {tmpPlanetEntries.Count} Planets • {systemIls} ILS +{systemOc} OC" :
                    $"System • {tmpPlanetEntries.Count} Planets • {systemIls} ILS";
                outEntries.Add(new PlanetLogisticsFilterEntry
                {
                    IsStarSystem = true,
                    AstroId = star.astroId,
                    ParentStarAstroId = star.astroId,
                    Star = star,
                    Planet = null,
                    DisplayName = $"★ {star.displayName}",
                    MetaInfo = sysMeta,
                    IlsCount = systemIls,
                    CollectorCount = systemOc
                });
                // Each star entry is added directly before its own planets, so planets always
                // follow their star.
                for (int i = 0; i < tmpPlanetEntries.Count; i++)
                    outEntries.Add(tmpPlanetEntries[i]);
            }
        }
    }
}
