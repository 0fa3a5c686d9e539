/*
 * Holds the plugin's BepInEx settings and one shared item-filter profile for the Starmap lists.
 * The constructor binds every setting and then rebuilds two in-memory caches from serialized
 * strings: a category mask, and a set of hidden item ids. The public filter methods read and
 * change these caches under GlobalFilterKey. After each change they write the cache back into its
 * string setting and save the file. Once a hidden-item set exists, it alone decides which items
 * are visible; before that, the category mask decides. The set is created lazily from the current
 * mask, so switching to per-item control keeps what was already visible.
 */
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.Text;

namespace Stellogistics
{
    /// <summary>
    /// Manages BepInEx configuration settings for Stellogistics.
    /// Loads and saves the plugin's .cfg file.
    /// </summary>
    public partial class StellogisticsConfig
    {
        /// <summary>
        /// Parsed form of SavedAstroFilters, mapping a key to a category mask that may also carry
        /// Exclude100Percent. The methods here read and write only the GlobalFilterKey entry, and
        /// every change is written back through FlushSavedAstroFilters.
        /// </summary>
        private readonly Dictionary<string, EItemCategoryFilter> _astroFilterCache = new Dictionary<string, EItemCategoryFilter>();
        /// <summary>
        /// Parsed form of SavedAstroItemOverrides: for each key, the ids of items hidden from the
        /// lists. Whether an entry exists matters as much as what it holds, because
        /// IsItemVisibleForAstro ignores the category mask whenever an entry exists, even an empty
        /// one.
        /// </summary>
        private readonly Dictionary<string, HashSet<int>> _astroItemOverridesCache = new Dictionary<string, HashSet<int>>();

        /// <summary>
        /// The config file is kept so the flush methods can save after each filter change. All Bind
        /// calls come before the Parse calls because the parsers read the bound values.
        /// </summary>
        public StellogisticsConfig(ConfigFile config)
        {
            _configFile = config;

            // General
            EnableMod = config.Bind(
                "General",
                "EnableMod",
                true,
                "Enable the Stellogistics import/export panel on the Starmap.");

            // Logistics
            IncludeOrbitalCollectors = config.Bind(
                "Logistics",
                "IncludeOrbitalCollectors",
                true,
                "Include Gas Giant Orbital Collectors (Hydrogen, Deuterium, Fire Ice) in Exports.");

            StarSystemFilterMode = config.Bind(
                "Logistics",
                "StarSystemFilterMode",
                EStarFilterMode.InterstellarSmart,
                "How to filter intra-system trade when viewing an entire Star System:\n" +
                "InterstellarSmart: Excludes slots restricted to intra-system range (<1 LY) and internal supply+demand pairs that have no external star routes.\n" +
                "NetOutIntraSystem: Nets total Supply against total Demand within the same star system.\n" +
                "AllRemoteSlots: Shows all Remote Supply and Remote Demand slots in the star system.");

            // Display
            SortOrder = config.Bind(
                "Display",
                "SortOrder",
                ESortOrder.ShortageFirst,
                "How combined items are sorted in the Exports and Imports lists:\n" +
                "ShortageFirst: Items running empty (Exports) or starved (Imports) appear at the top.\n" +
                "ItemId: Sorted by DSP item ID.\n" +
                "StoredAmountDesc: Sorted by highest stored amount first.");

            ShowOnHover = config.Bind(
                "Display",
                "ShowOnHover",
                true,
                "Show logistics when hovering a planet or star in the Starmap even if not clicked/selected.");

            ShowInTransitBar = config.Bind(
                "Display",
                "ShowInTransitBar",
                true,
                "Show a hatched bar extension on item rows indicating inbound (+ in-transit) cargo on the way.");

            ShowIdleVessels = config.Bind(
                "Display",
                "ShowIdleVessels",
                false,
                "When false (Default), shows Vessels on route; when true, shows idle Vessels. Click the Vessels text in the header to toggle.");

            RefreshRate = config.Bind(
                "Display",
                "RefreshRate",
                ERefreshRate.Medium,
                "How frequently the Starmap logistics panel refreshes its data:\n" +
                "Fast: Every 0.10s (10 Hz)\n" +
                "Medium: Every 0.25s (4 Hz, Default)\n" +
                "Slow: Every 1.00s (1 Hz)\n" +
                "Paused: Pauses automatic periodic refreshes (still updates on target change or UI clicks).");

            // Thresholds
            CriticalThresholdPercent = config.Bind(
                "Thresholds",
                "CriticalThresholdPercent",
                15,
                new ConfigDescription(
                    "Storage fullness percentage at or below which an item is highlighted Red (Critical / Empty).",
                    new AcceptableValueRange<int>(1, 50)));

            WarningThresholdPercent = config.Bind(
                "Thresholds",
                "WarningThresholdPercent",
                40,
                new ConfigDescription(
                    "Storage fullness percentage at or below which an item is highlighted Orange (Low / Depleting).",
                    new AcceptableValueRange<int>(10, 85)));

            ExcludeFullThresholdPercent = config.Bind(
                "Thresholds",
                "ExcludeFullThresholdPercent",
                90,
                new ConfigDescription(
                    "Storage fullness percentage at or above which an item is excluded when the Exclude Full filter is enabled (90 = excludes 90%–100% including freshly tapped storages; 100 = only 100%; 41 = excludes all green >40% entries).",
                    new AcceptableValueRange<int>(40, 100)));

            // UI layout settings
            PanelWidth = config.Bind(
                "UI",
                "PanelWidth",
                DefaultWidth,
                new ConfigDescription(
                    "Width of the Stellogistics panel in pixels.",
                    new AcceptableValueRange<float>(240f, 700f)));

            PanelMaxHeight = config.Bind(
                "UI",
                "PanelMaxHeight",
                DefaultMaxHeight,
                new ConfigDescription(
                    "Maximum height of the scrollable list area in pixels.",
                    new AcceptableValueRange<float>(56f, 950f)));

            UseCustomPosition = config.Bind(
                "UI",
                "UseCustomPosition",
                false,
                "True when the user has dragged the Stellogistics panel to a custom screen position.");

            CustomPanelPosX = config.Bind(
                "UI",
                "CustomPanelPosX",
                DefaultPosX,
                "Saved X anchoredPosition (from top-left) of the Stellogistics panel.");

            CustomPanelPosY = config.Bind(
                "UI",
                "CustomPanelPosY",
                DefaultPosY,
                "Saved Y anchoredPosition (from top-left) of the Stellogistics panel.");

            // Filters
            DefaultCategoryFilter = config.Bind(
                "Filters",
                "DefaultCategoryFilter",
                EItemCategoryFilter.All,
                "Default item category filter for planets and star systems that do not have a custom per-body filter saved.");

            // Empty by default, so on first run the parser leaves the mask cache empty and
            // GetFilterForAstro returns DefaultCategoryFilter.
            SavedAstroFilters = config.Bind(
                "Filters",
                "SavedAstroFilters",
                "",
                "Serialized per-star and per-planet item category filters (format: seed_astroId:mask,...).");

            // Also empty by default, so no hidden set exists and visibility follows the category
            // mask until a per-item change creates one.
            SavedAstroItemOverrides = config.Bind(
                "Filters",
                "SavedAstroItemOverrides",
                "",
                "Serialized per-star and per-planet individual item filter overrides (format: seed_astroId:id1|id2,...).");

            SavedIgnoredAstros = config.Bind(
                "Filters",
                "SavedIgnoredAstros",
                "",
                "Serialized per-galaxy ignored planet and star system astroIds for the Finder (format: seed:astroId1|astroId2,...).");

            // Rebuilds the caches from the strings just bound. In the two parsers below, a
            // malformed pair or id is skipped instead of failing construction.
            ParseSavedAstroFilters();
            ParseSavedAstroItemOverrides();
            ParseSavedIgnoredAstros();
            ParseSavedFilterState();
        }

        // ---- Per-astro filter / exclusion state ----

        // Stellogistics uses a single shared profile so every filter toggle takes effect on
        // whatever target the player is currently viewing (planet or star system).
        private static string MakeAstroKey(int galaxySeed, int astroId) => GlobalFilterKey;

        /// <summary>
        /// Entries are comma-separated key:mask pairs. A pair must split into exactly two parts on
        /// ':', so a key containing ':' is skipped. A later duplicate key overwrites an earlier
        /// one: "k:7,bad,k:3" leaves k mapped to 3 after masking.
        /// </summary>
        private void ParseSavedAstroFilters()
        {
            _astroFilterCache.Clear();
            string raw = SavedAstroFilters.Value;
            if (string.IsNullOrEmpty(raw)) return;

            string[] pairs = raw.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string p in pairs)
            {
                string[] kv = p.Split(':');
                if (kv.Length == 2 && int.TryParse(kv[1], out int mask))
                {
                    // Masking keeps only the category bits and Exclude100Percent, so unknown bits
                    // in a hand-edited value are dropped. The key is trimmed, and int.TryParse
                    // already tolerates spaces around the number.
                    _astroFilterCache[kv[0].Trim()] = (EItemCategoryFilter)mask & (EItemCategoryFilter.All | EItemCategoryFilter.Exclude100Percent);
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole string from the cache in dictionary enumeration order, with no
        /// escaping. An empty cache writes an empty string.
        /// </summary>
        private void FlushSavedAstroFilters()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var kv in _astroFilterCache)
            {
                if (sb.Length > 0) sb.Append(',');
                sb.Append(kv.Key).Append(':').Append((int)kv.Value);
            }
            SavedAstroFilters.Value = sb.ToString();
            // Save writes every bound entry, so a DefaultCategoryFilter change made just before
            // this call is persisted too.
            _configFile.Save();
        }

        /// <summary>
        /// Ids that are zero, negative or non-numeric are dropped. A key whose list ends up empty
        /// gets no entry, which differs from an empty set (see IsItemVisibleForAstro), unless the
        /// list was written empty.
        /// </summary>
        private void ParseSavedAstroItemOverrides()
        {
            _astroItemOverridesCache.Clear();
            string raw = SavedAstroItemOverrides.Value;
            if (string.IsNullOrEmpty(raw)) return;

            string[] pairs = raw.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string p in pairs)
            {
                string[] kv = p.Split(':');
                if (kv.Length == 2)
                {
                    string key = kv[0].Trim();
                    // Ids are split on '|' and duplicates collapse in the HashSet. For example,
                    // "k:5|x|-2|5" yields the set {5}.
                    string[] ids = kv[1].Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    HashSet<int> set = new HashSet<int>();
                    for (int i = 0; i < ids.Length; i++)
                    {
                        if (int.TryParse(ids[i], out int id) && id > 0)
                        {
                            set.Add(id);
                        }
                    }
                    // A key with no valid ids creates no set here, so visibility falls back to the
                    // category mask and not to "nothing hidden"; an empty list ("global:") is an
                    // empty set.
                    if (set.Count > 0 || kv[1].Trim().Length == 0) _astroItemOverridesCache[key] = set;
                }
            }
        }

        /// <summary>
        /// Empty sets are written as "key:", so after a reload an emptied hidden set still shows
        /// every item; only a key with no set leaves visibility to the category mask.
        /// </summary>
        private void FlushSavedAstroItemOverrides()
        {
            // A set {3, 9} under key k is written as "k:3|9". The order of ids follows HashSet
            // enumeration, and the file is saved at once.
            StringBuilder sb = new StringBuilder();
            foreach (var kv in _astroItemOverridesCache)
            {
                // Null sets are left out of the string, so after a reload that key has no entry
                // and falls back to the category mask.
                if (kv.Value == null) continue;
                if (sb.Length > 0) sb.Append(',');
                sb.Append(kv.Key).Append(':');
                bool first = true;
                foreach (int id in kv.Value)
                {
                    if (!first) sb.Append('|');
                    sb.Append(id);
                    first = false;
                }
            }
            SavedAstroItemOverrides.Value = sb.ToString();
            _configFile.Save();
        }

        /// <summary>
        /// Returns the active global filter mask. The galaxySeed/astroId arguments are kept in
        /// the signature for source compatibility but are ignored — filters are now shared globally.
        /// </summary>
        public EItemCategoryFilter GetFilterForAstro(int galaxySeed, int astroId)
        {
            if (_astroFilterCache.TryGetValue(GlobalFilterKey, out EItemCategoryFilter val))
            {
                return val;
            }
            // Falls back to DefaultCategoryFilter without masking it. The setters below keep it
            // equal to the cached global mask.
            return DefaultCategoryFilter.Value;
        }

        public bool GetExclude100PercentForAstro(int galaxySeed, int astroId)
        {
            // True only when the Exclude100Percent bit is in the current mask, whether that mask
            // came from the cache or the default.
            return (GetFilterForAstro(galaxySeed, astroId) & EItemCategoryFilter.Exclude100Percent) != 0;
        }

        public void ToggleExclude100PercentForAstro(int galaxySeed, int astroId)
        {
            // Reading through GetFilterForAstro means the first toggle starts from
            // DefaultCategoryFilter when no mask is cached. The result goes into both the cache
            // and DefaultCategoryFilter so the two stay equal.
            EItemCategoryFilter current = GetFilterForAstro(galaxySeed, astroId);
            EItemCategoryFilter updated = (current & EItemCategoryFilter.Exclude100Percent) != 0
                ? (current & ~EItemCategoryFilter.Exclude100Percent)
                : (current | EItemCategoryFilter.Exclude100Percent);
            _astroFilterCache[GlobalFilterKey] = updated;
            DefaultCategoryFilter.Value = updated;
            FlushSavedAstroFilters();
        }

        public bool HasCustomFilterForAstro(int galaxySeed, int astroId)
        {
            // The comparison uses the full mask, so All combined with Exclude100Percent still
            // counts as custom. An empty hidden set does not count.
            bool hasFilter = GetFilterForAstro(galaxySeed, astroId) != EItemCategoryFilter.All;
            bool hasOverrides = _astroItemOverridesCache.TryGetValue(GlobalFilterKey, out HashSet<int> set) && set.Count > 0;
            return hasFilter || hasOverrides;
        }

        /// <summary>
        /// Creates the hidden set on first need, seeded from the current category bits, so moving
        /// to set-based visibility keeps what the mask showed. If the mask lacks a category, every
        /// item classified into it starts hidden. With mask All, or before LDB.items is loaded, the
        /// set starts empty and every item is visible. A new set is only cached here; callers that
        /// change it flush it.
        /// </summary>
        private HashSet<int> GetOrInitHiddenItemsSet(int galaxySeed, int astroId)
        {
            if (!_astroItemOverridesCache.TryGetValue(GlobalFilterKey, out HashSet<int> set))
            {
                set = new HashSet<int>();
                EItemCategoryFilter mask = GetFilterForAstro(galaxySeed, astroId) & EItemCategoryFilter.All;
                if (mask != EItemCategoryFilter.All && LDB.items != null && LDB.items.dataArray != null)
                {
                    foreach (ItemProto item in LDB.items.dataArray)
                    {
                        if (item != null && item.ID > 0)
                        {
                            EItemCategoryFilter cat = CombinedLogisticsItem.ClassifyItem(item);
                            if ((mask & cat) == 0)
                            {
                                set.Add(item.ID);
                            }
                        }
                    }
                }
                _astroItemOverridesCache[GlobalFilterKey] = set;
            }
            return set;
        }

        public void SetFilterForAstro(int galaxySeed, int astroId, EItemCategoryFilter mask, EItemCategoryFilter? toggledCategories = null)
        {
            // The set is fetched before the new mask is stored. A freshly created set is therefore
            // seeded from the old mask, and the loop below applies only the change.
            HashSet<int> hiddenSet = GetOrInitHiddenItemsSet(galaxySeed, astroId);
            EItemCategoryFilter currentMask = GetFilterForAstro(galaxySeed, astroId);
            EItemCategoryFilter currentFlags = currentMask & EItemCategoryFilter.Exclude100Percent;
            // Category bits come from the argument and Exclude100Percent is carried over from the
            // stored mask, so changing categories never clears that flag.
            EItemCategoryFilter finalMask = (mask & EItemCategoryFilter.All) | currentFlags;
            _astroFilterCache[GlobalFilterKey] = finalMask;
            DefaultCategoryFilter.Value = finalMask;

            // Without toggledCategories only the stored mask changes, and IsItemVisibleForAstro
            // keeps using the existing hidden set. Only items in toggled categories are updated,
            // so per-item choices elsewhere survive. For example, toggling category X with X
            // absent from finalMask hides every X item; with X present, it shows them.
            if (toggledCategories.HasValue && LDB.items != null && LDB.items.dataArray != null)
            {
                EItemCategoryFilter toggled = toggledCategories.Value;
                foreach (ItemProto item in LDB.items.dataArray)
                {
                    if (item != null && item.ID > 0)
                    {
                        EItemCategoryFilter cat = CombinedLogisticsItem.ClassifyItem(item);
                        if ((toggled & cat) != 0)
                        {
                            if ((finalMask & cat) != 0)
                            {
                                hiddenSet.Remove(item.ID);
                            }
                            else
                            {
                                hiddenSet.Add(item.ID);
                            }
                        }
                    }
                }
            }

            // Both strings are written, and each flush saves the file.
            FlushSavedAstroItemOverrides();
            FlushSavedAstroFilters();
        }

        public void CopyHiddenItemsSnapshot(int galaxySeed, int astroId, HashSet<int> destination)
        {
            // The destination receives its own copy, so later changes to the cached set do not
            // reach it. This call can create the cached set in memory without saving it.
            if (destination == null) return;
            destination.Clear();
            HashSet<int> src = GetOrInitHiddenItemsSet(galaxySeed, astroId);
            destination.UnionWith(src);
        }

        public void RestoreHiddenItemsSnapshot(int galaxySeed, int astroId, HashSet<int> snapshot)
        {
            // Replaces the contents of the cached set in place and leaves the category mask
            // unchanged. An empty snapshot therefore shows every item.
            if (snapshot == null) return;
            HashSet<int> hiddenSet = GetOrInitHiddenItemsSet(galaxySeed, astroId);
            hiddenSet.Clear();
            hiddenSet.UnionWith(snapshot);
            FlushSavedAstroItemOverrides();
        }

        public void SetCustomSingleItemOnly(int galaxySeed, int astroId, int itemId)
        {
            // Ids of zero or below are ignored, matching the parser, which never stores them.
            if (itemId <= 0) return;
            HashSet<int> hiddenSet = GetOrInitHiddenItemsSet(galaxySeed, astroId);
            hiddenSet.Clear();
            // Every other item id in LDB.items is hidden. itemId is not checked against the table,
            // so an id with no matching item leaves all items hidden. If LDB.items is not loaded,
            // the set stays empty and every item shows.
            if (LDB.items != null && LDB.items.dataArray != null)
            {
                foreach (ItemProto item in LDB.items.dataArray)
                {
                    if (item != null && item.ID > 0 && item.ID != itemId)
                    {
                        hiddenSet.Add(item.ID);
                    }
                }
            }
            FlushSavedAstroItemOverrides();
        }

        public void ResetFilterForAstro(int galaxySeed, int astroId)
        {
            // Clearing both caches returns visibility to the mask path, and with
            // DefaultCategoryFilter at All, GetFilterForAstro returns All. Both strings are then
            // saved empty.
            DefaultCategoryFilter.Value = EItemCategoryFilter.All;
            _astroFilterCache.Clear();
            _astroItemOverridesCache.Clear();
            FlushSavedAstroFilters();
            FlushSavedAstroItemOverrides();
        }

        public bool IsItemVisibleForAstro(int galaxySeed, int astroId, int itemId, EItemCategoryFilter itemCategory)
        {
            // An existing set decides alone, even when empty; itemCategory and the mask are not
            // consulted.
            if (_astroItemOverridesCache.TryGetValue(GlobalFilterKey, out HashSet<int> hiddenSet))
            {
                return !hiddenSet.Contains(itemId);
            }

            EItemCategoryFilter mask = GetFilterForAstro(galaxySeed, astroId);
            // Without a set, an item is visible when its category shares at least one bit with the
            // mask.
            return (mask & itemCategory) != 0;
        }

        public void ToggleItemOverrideForAstro(int galaxySeed, int astroId, int itemId)
        {
            if (itemId <= 0) return;

            // Seeding the set on first use keeps items the mask already hid hidden while this one
            // item flips.
            HashSet<int> hiddenSet = GetOrInitHiddenItemsSet(galaxySeed, astroId);

            // Remove returns false when the id was not hidden, so the same call hides a visible
            // item and shows a hidden one.
            if (!hiddenSet.Remove(itemId))
            {
                hiddenSet.Add(itemId);
            }

            FlushSavedAstroItemOverrides();
        }
    }
}
