/*
 * Scans every star's planets for interstellar station slots, reading the GameMain globals and the
 * plug-in's config. CollectGalaxySupplyAvailability lets AggregatePlanetStations total each
 * planet's remote exports and imports. It then hands each exported item, with that planet's import
 * of the same item, to RecordPlanetSupplyAvailability, which fills a caller's dictionary keyed by
 * item id. SearchGalaxyForItem sums one item's supply and demand slots per planet itself and links
 * the two sides as a hub when both exist. It drops sides that are too full and planets that are
 * ignored, counts health states, and sorts both lists by the configured order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Stellogistics
{
    public static partial class LogisticsAggregator
    {
        /// <summary>
        /// critPct and warnPct are only passed through to RecordPlanetSupplyAvailability. An item
        /// that a planet imports but never exports is never recorded.
        /// </summary>
        private static void CollectGalaxySupplyAvailability(StellogisticsConfig config, int galaxySeed, int critPct, int warnPct, Dictionary<int, SupplyAvailability> outSupplyByItem)
        {
            // The output dictionary is cleared first, so it holds only this scan's results.
            outSupplyByItem.Clear();
            if (GameMain.galaxy?.stars == null || GameMain.data == null) return;
            bool includeCollectors = config.IncludeOrbitalCollectors.Value;

            var planetExports = new Dictionary<int, CombinedLogisticsItem>();
            var planetImports = new Dictionary<int, CombinedLogisticsItem>();

            foreach (var star in GameMain.galaxy.stars)
            {
                if (star == null || star.planets == null) continue;
                for (int p = 0; p < star.planets.Length; p++)
                {
                    PlanetData planet = star.planets[p];
                    StationComponent[] stations = planet?.factory?.transport?.stationPool;
                    // Station pools start at index 1, so a cursor of 0 or less, or a planet
                    // without a factory or transport, leaves nothing to scan.
                    int stCursor = planet?.factory?.transport != null ? planet.factory.transport.stationCursor : 0;
                    if (stations == null || stCursor <= 0) continue;
                    // Ignored planets and stars are never recorded as suppliers.
                    if (config.IsPlanetOrStarIgnored(galaxySeed, planet)) continue;

                    // Both dictionaries are reused for every planet and cleared here, so one
                    // planet's totals never carry over to the next.
                    planetExports.Clear();
                    planetImports.Clear();
                    StationTotals totals = new StationTotals();
                    // A null galactic pool skips pair filtering, so every remote slot on the
                    // planet is considered.
                    AggregatePlanetStations(planet, star.id, includeCollectors, EStarFilterMode.AllRemoteSlots, null, planetExports, planetImports, null, null, ref totals);

                    foreach (var expItem in planetExports.Values)
                    {
                        // impItem stays null when the planet exports the item without importing
                        // it.
                        planetImports.TryGetValue(expItem.ItemId, out var impItem);
                        RecordPlanetSupplyAvailability(outSupplyByItem, planet.id, star.id, expItem, impItem, critPct, warnPct);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the planets whose interstellar stations supply or demand itemId. It also counts
        /// Critical and Warning sides and the planets skipped as ignored.
        /// </summary>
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

            // An id of 0 or less returns before any planet is scanned.
            if (itemId <= 0 || GameMain.galaxy == null || GameMain.galaxy.stars == null || GameMain.data == null)
                return result;

            // The seed is passed to every ignore and exclude lookup below.
            int galaxySeed = GameMain.galaxy.seed;
            bool includeCollectors = config.IncludeOrbitalCollectors.Value;

            int critPct = config.CriticalThresholdPercent.Value;
            int warnPct = config.WarningThresholdPercent.Value;
            // Clamped to the range 40 to 100, so a configured 25 acts as 40 and 150 acts as 100.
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
                        // A pool entry counts only when its id equals its index, it is
                        // interstellar and it has storage. Collectors are also dropped when the
                        // config leaves them out.
                        if (st == null || st.id != i || !st.isStellar || st.storage == null) continue;
                        if (!includeCollectors && st.isCollector) continue;

                        foreach (var slot in st.storage)
                        {
                            // Slots for other items, or slots with no remote role, add nothing.
                            if (slot.itemId != itemId || slot.remoteLogic == ELogisticStorage.None) continue;

                            if (slot.remoteLogic == ELogisticStorage.Supply)
                            {
                                // Each planet gets its own item objects, so PlanetCount is always
                                // 1 here.
                                if (expItem == null)
                                    expItem = new CombinedLogisticsItem { ItemId = itemId, ItemName = result.ItemName, Icon = result.Icon, Category = CombinedLogisticsItem.ClassifyItem(proto), Logic = ELogisticStorage.Supply, PlanetCount = 1 };
                                // Several slots for the item on one planet add up. For example,
                                // supply slots at 4000/10000 and 8000/10000 give StoredCount
                                // 12000, MaxCount 20000 and SlotCount 2.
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
                        // Each side keeps the other side's totals. For example, circuit boards
                        // with supply 5000/5000 in one slot and demand 800/5000 in another give
                        // the export HubCounterpartStored 800, HubCounterpartMax 5000 and
                        // HubCounterpartSlots 1. The import gets 5000, 5000 and 1.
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
                        // Each entry keeps the planet and star objects with their ids and names,
                        // plus that side's item totals.
                        result.ExportingPlanets.Add(new PlanetItemLocationEntry { Planet = planet, Star = star, PlanetId = planet.id, PlanetAstroId = planet.astroId, PlanetName = planet.displayName, StarName = star.displayName, Item = expItem });
                        // Only listed sides are counted by health, and any status other than
                        // Critical or Warning adds to neither count.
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

            // ShortageFirst puts the lowest DisplayPercent first, then the lower FillRatio, then
            // the larger MaxCount. StoredAmountDesc reverses the first two keys and then puts the
            // larger StoredCount first. Any other order uses PlanetId alone. For example, under
            // ShortageFirst two entries at 20 percent with equal fill and MaxCount 10000 and 5000
            // list the 10000 one first.
            Comparison<PlanetItemLocationEntry> entrySorter = (a, b) =>
            {
                if (sortOrder == ESortOrder.ShortageFirst)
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
            // Each planet appears at most once per list, so the final PlanetId key breaks every
            // tie and the unstable List.Sort still gives one fixed order.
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
    }
}
