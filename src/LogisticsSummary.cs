using System;
using System.Collections.Generic;
using UnityEngine;

namespace Stellogistics
{
    /// <summary>
    /// Represents a merged item entry used by the Planet Detail panel.
    /// </summary>
    public class CombinedLogisticsItem
    {
        public int ItemId;
        public string ItemName;
        public Sprite Icon;
        public EItemCategoryFilter Category;
        public ELogisticStorage Logic;

        // Storage Metrics
        public long StoredCount;
        public long MaxCount;
        public long InTransitOrder;     // Sum of in-transit orders for this item
        public int SlotCount;
        public int CollectorSlotCount;    // Slots handled by Space Collectors
        public int PlanetCount;           // Number of planets hosting this item
        public bool HasExternalStarPair;  // True if a partner resides in a remote star system
        public bool HasWarpCapableStation;// True if any component station is warp-capable
        public bool IsHub;
        public long HubCounterpartStored; // Stored count of the paired component station
        public long HubCounterpartMax;    // Max count of the paired component station
        public int HubCounterpartSlots;   // Slot count of the paired component station
        public bool HasLogisticsBottleneck;
        public int EnergyStarvedSlotCount;
        public bool HasEnergyBottleneck;

        public float FillRatio
        {
            get
            {
                // With no capacity, any stock shows as full and none as empty, so the bar is never
                // divided by zero.
                if (MaxCount <= 0) return StoredCount > 0 ? 1.0f : 0f;
                return Mathf.Clamp01((float)StoredCount / MaxCount);
            }
        }

        public float InboundTransitRatio
        {
            get
            {
                if (MaxCount <= 0 || InTransitOrder <= 0) return 0f;
                // Can only fill remaining empty space
                float emptyRatio = Mathf.Clamp01(1.0f - FillRatio);
                // The in-transit bar is capped at the empty share, so stored plus inbound never
                // passes 1. Example: 80 of 100 stored with 50 inbound gives 0.2, not 0.5.
                return Mathf.Clamp((float)InTransitOrder / MaxCount, 0f, emptyRatio);
            }
        }

        /// <summary>Get integer percentage of storage.</summary>
        public int DisplayPercent
        {
            get
            {
                // This mirrors FillRatio for zero capacity, so the label and the bar agree.
                if (MaxCount <= 0) return StoredCount > 0 ? 100 : 0;
                if (StoredCount <= 0) return 0;
                if (StoredCount >= MaxCount) return 100;
                // Partial stock is held within 1 to 99, so rounding never shows 0% while items
                // remain or 100% while space remains. Example: 1 of 1000 would round to 0 and
                // shows 1; 999 of 1000 would round to 100 and shows 99.
                return Mathf.Clamp(Mathf.RoundToInt((float)StoredCount / MaxCount * 100f), 1, 99);
            }
        }

        public EHealthStatus GetHealthStatus(int criticalThresholdPct, int warningThresholdPct)
        {
            // Without capacity the percentage has no meaning, so only "any stock or none" decides.
            if (MaxCount <= 0) return StoredCount <= 0 ? EHealthStatus.Critical : EHealthStatus.Healthy;

            int pct = DisplayPercent;
            // StoredCount is checked on its own because a partial stock never reads 0%, so a
            // critical threshold of 0 would otherwise miss nothing in stock.
            if (StoredCount <= 0 || pct <= criticalThresholdPct) return EHealthStatus.Critical;
            if (pct <= warningThresholdPct) return EHealthStatus.Warning;
            return EHealthStatus.Healthy;
        }

        /// <summary>
        /// Classifies an item proto into a logistics category.
        /// </summary>
        public static EItemCategoryFilter ClassifyItem(ItemProto proto)
        {
            // A missing proto falls back to Materials, the same bucket as unknown types.
            if (proto == null) return EItemCategoryFilter.Materials;

            // Science matrices
            if (proto.Type == EItemType.Matrix)
                return EItemCategoryFilter.Matrices;

            // Buildable items: logistics, production, decoration, turrets, defense
            if (proto.CanBuild || proto.Type == EItemType.Logistics || proto.Type == EItemType.Production || proto.Type == EItemType.Decoration || proto.Type == EItemType.Turret || proto.Type == EItemType.Defense)
                return EItemCategoryFilter.Buildings;

            // This switch is reached only for types that are neither matrices nor buildable, so
            // buildable Components end up under Buildings.
            switch (proto.Type)
            {
                case EItemType.Resource:
                    return EItemCategoryFilter.RawResources;
                case EItemType.Material:
                    return EItemCategoryFilter.Materials;
                case EItemType.DarkFog:
                    return EItemCategoryFilter.Materials;
                case EItemType.Component:
                    return EItemCategoryFilter.Components;
                case EItemType.Product:
                    return EItemCategoryFilter.ConsumablesAndPods;
                default:
                    return EItemCategoryFilter.Materials;
            }
        }

        /// <summary>
        /// Format a quantity into a compact string, preserving sign.
        /// </summary>
        public static string FormatAmount(long amount)
        {
            long absVal = Math.Abs(amount);
            string sign = amount < 0 ? "-" : "";

            // Example: 1234567 gives "1.2M", and -15000 gives "-15k".
            if (absVal >= 1000000) return string.Format("{0}{1:0.#}M", sign, absVal / 1000000.0);
            // From 10k up, a whole number of thousands drops its decimal ("0.#"), so 12000 shows
            // as "12k".
            if (absVal >= 10000) return string.Format("{0}{1:0.#}k", sign, absVal / 1000.0);
            // Below 10k one decimal is always kept, so 1000 shows as "1.0k" and 1234 as "1.2k".
            if (absVal >= 1000) return string.Format("{0}{1:0.0}k", sign, absVal / 1000.0);
            return string.Format("{0}{1}", sign, absVal);
        }
    }

    /// <summary>
    /// Container representing the calculated summary for the planet panel.
    /// </summary>
    public class LogisticsSummary
    {
        public string TargetName = "";
        public string TargetSubtitle = "";
        public EItemCategoryFilter ActiveCategoryFilter = EItemCategoryFilter.All;

        /// <summary>
        /// Collectors count on their own, so a target with only collectors still counts as having
        /// stations.
        /// </summary>
        public bool HasAnyStations => TotalIlsCount > 0 || TotalCollectorCount > 0;
        public bool HasAnySlots => Exports.Count > 0 || Imports.Count > 0;

        public List<CombinedLogisticsItem> Exports = new List<CombinedLogisticsItem>();
        public List<CombinedLogisticsItem> Imports = new List<CombinedLogisticsItem>();

        public bool IsStarSystem = false;
        public int TargetAstroId = 0;
        public int GalaxySeed = 0;

        public int FilteredOutItemCount = 0;

        public int TotalIlsCount = 0;
        public int TotalCollectorCount = 0;
        public int TotalWarperCount = 0;

        // Ship metrics
        public int TotalIdleShips = 0;
        public int TotalWorkShips = 0;

        public int ColonizedPlanetCount;
        public int CriticalExportCount;
        public int WarningExportCount;
        public int CriticalImportCount;
        public int WarningImportCount;
    }

    /// <summary>
    /// Represents a planet (and its parent star) that has an item slot matching a galaxy-wide search.
    /// </summary>
    public class PlanetItemLocationEntry
    {
        public string PlanetName = "";
        public string StarName = "";

        public PlanetData Planet;
        public StarData Star;

        public int PlanetId;
        public int PlanetAstroId;

        public CombinedLogisticsItem Item;
    }

    /// <summary>
    /// Result of a galaxy-wide item location search.
    /// </summary>
    public class GalaxyItemSearchSummary
    {
        public string ItemName = "";
        public int ItemId;
        public Sprite Icon;

        public bool IsBottleneckScan;
        public int CheckedItemCount;

        public List<PlanetItemLocationEntry> ExportingPlanets = new List<PlanetItemLocationEntry>();
        public List<PlanetItemLocationEntry> ImportingPlanets = new List<PlanetItemLocationEntry>();

        // Aggregated health metrics across the entire galaxy search
        public int CriticalExportPlanetCount;
        public int WarningExportPlanetCount;
        public int CriticalImportPlanetCount;
        public int WarningImportPlanetCount;

        public int IgnoredPlanetMatchCount;

        public bool HasAnyLocations => ExportingPlanets.Count > 0 || ImportingPlanets.Count > 0;

    }

    /// <summary>
    /// Item search match entry for planets with logistics stations.
    /// </summary>
    public class PlanetLogisticsFilterEntry
    {
        public bool IsStarSystem;
        public int AstroId;
        public int ParentStarAstroId;
        public string DisplayName = "";
        public string MetaInfo = "";

        public StarData Star;
        public PlanetData Planet;
        public int IlsCount;
        public int CollectorCount;
    }
}
