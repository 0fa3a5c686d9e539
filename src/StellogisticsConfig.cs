/*
 * Holds the mod's BepInEx settings together with the Starmap item filter and a per-galaxy ignore
 * list that the UI reads and changes. The filter has two modes. In the first, a category bitmask
 * alone decides. In the second, once initialized, an explicit set of hidden item ids decides and
 * the mask no longer controls visibility. EnsureHiddenItemsSet converts the first mode into the
 * second before any per-item edit. Every filter change goes through FlushFilterAndSave, which
 * writes the mask and hidden ids to string settings and saves the file; ParseSavedFilterState
 * reads them back. Ignored planets and stars are kept per galaxy seed and written the same way by
 * FlushSavedIgnoredAstros.
 */
using System.Collections.Generic;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace Stellogistics
{
    /// <summary>
    /// Plain copy of the filter state. CreateFilterSnapshot gives HiddenItems its own set, so later
    /// filter edits do not change a snapshot already taken.
    /// </summary>
    public class FilterSnapshot
    {
        public EItemCategoryFilter CategoryMask;
        public bool HiddenItemsInitialized;
        public HashSet<int> HiddenItems;
    }

    /// <summary>
    /// Strongly typed configuration holder and synchronization layer bridging
    /// BepInEx ConfigEntries with game logic and UI events.
    /// </summary>
    public partial class StellogisticsConfig
    {
        private readonly ConfigFile _configFile;
        /// <summary>
        /// Ids hidden from the panel. They are consulted for visibility only while
        /// _hiddenItemsInitialized is true.
        /// </summary>
        private readonly HashSet<int> _hiddenItems = new HashSet<int>();
        /// <summary>
        /// Maps a galaxy seed to its ignored astro ids. Toggling can leave a seed with an empty
        /// set, which FlushSavedIgnoredAstros leaves out of the saved string.
        /// </summary>
        private readonly Dictionary<int, HashSet<int>> _ignoredAstrosBySeed = new Dictionary<int, HashSet<int>>();

        public const float DefaultPosX = 82f;
        public const float DefaultPosY = -470f;
        public const float DefaultWidth = 310f;
        public const float DefaultMaxHeight = 460f;

        /// <summary>
        /// Holds the category bits plus the Exclude100Percent bit. Category edits always carry the
        /// exclude bit over unchanged.
        /// </summary>
        private EItemCategoryFilter _categoryMask;
        /// <summary>
        /// When false, visibility comes from _categoryMask alone. When true, _hiddenItems alone
        /// decides whether an item is visible.
        /// </summary>
        private bool _hiddenItemsInitialized;
        /// <summary>
        /// Key of the single entry in the saved filter strings, e.g. "global:5".
        /// </summary>
        private const string GlobalFilterKey = "global";

        public ConfigEntry<bool> EnableMod { get; }
        public ConfigEntry<bool> IncludeOrbitalCollectors { get; }
        public ConfigEntry<EStarFilterMode> StarSystemFilterMode { get; }
        public ConfigEntry<ESortOrder> SortOrder { get; }
        public ConfigEntry<bool> ShowOnHover { get; }
        public ConfigEntry<bool> ShowInTransitBar { get; }
        public ConfigEntry<bool> ShowIdleVessels { get; }
        public ConfigEntry<ERefreshRate> RefreshRate { get; }
        public ConfigEntry<int> CriticalThresholdPercent { get; }
        public ConfigEntry<int> WarningThresholdPercent { get; }
        public ConfigEntry<int> ExcludeFullThresholdPercent { get; }
        public ConfigEntry<float> PanelWidth { get; }
        public ConfigEntry<float> PanelMaxHeight { get; }
        public ConfigEntry<bool> UseCustomPosition { get; }
        public ConfigEntry<float> CustomPanelPosX { get; }
        public ConfigEntry<float> CustomPanelPosY { get; }

        public ConfigEntry<EItemCategoryFilter> DefaultCategoryFilter { get; }
        public ConfigEntry<string> SavedAstroFilters { get; }
        public ConfigEntry<string> SavedAstroItemOverrides { get; }
        public ConfigEntry<string> SavedIgnoredAstros { get; }

        public void Save()
        {
            _configFile.Save();
        }

        /// <summary>
        /// Returns validated critical and warning thresholds (1 &lt;= Crit &lt; Warn &lt;= 85).
        /// </summary>
        public void GetValidatedThresholds(out int critPct, out int warnPct)
        {
            // Crit is clamped to 1..50 and warn to crit+1..85, so warn always exceeds crit. For
            // example, settings 60 and 40 become 50 and 51, and 0 and 95 become 1 and 85.
            critPct = Mathf.Clamp(CriticalThresholdPercent.Value, 1, 50);
            warnPct = Mathf.Clamp(WarningThresholdPercent.Value, critPct + 1, 85);
        }

        public EExcludeMode ExcludeMode
        {
            get
            {
                // Any stored value maps by range: 100 or more is Full100, 90 to 99 is Tapped90,
                // and anything lower is Healthy. The setter writes only 41, 90 or 100.
                int val = ExcludeFullThresholdPercent.Value;
                if (val >= 100) return EExcludeMode.Full100;
                if (val >= 90) return EExcludeMode.Tapped90;
                return EExcludeMode.Healthy;
            }
            set
            {
                ExcludeFullThresholdPercent.Value = value switch
                {
                    EExcludeMode.Tapped90 => 90,
                    EExcludeMode.Full100 => 100,
                    _ => 41
                };
            }
        }

        public bool IsItemExcludedByFill(CombinedLogisticsItem item, EHealthStatus status)
        {
            // Returns false while the exclude bit is off. Otherwise Full100 and Tapped90 compare
            // the item's displayed percent with 100 or 90, and Healthy excludes items whose status
            // is Healthy.
            if (!ExcludeEnabled) return false;
            return ExcludeMode switch
            {
                EExcludeMode.Full100 => item.DisplayPercent >= 100,
                EExcludeMode.Tapped90 => item.DisplayPercent >= 90,
                _ => status == EHealthStatus.Healthy,
            };
        }

        private void ParseSavedFilterState()
        {
            // Starts from the default filter setting and keeps only category and exclude bits, so
            // any other bits in stored values are dropped.
            _categoryMask = DefaultCategoryFilter.Value & (EItemCategoryFilter.All | EItemCategoryFilter.Exclude100Percent);

            string globalFiltersData = SavedAstroFilters.Value;
            if (!string.IsNullOrEmpty(globalFiltersData))
            {
                string[] entries = globalFiltersData.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (string entry in entries)
                {
                    string[] parts = entry.Split(new[] { ':' });
                    // The first global entry with an integer mask wins. A global entry with a
                    // non-numeric mask is skipped, and later entries are still tried.
                    if (parts.Length == 2 && parts[0].Trim() == GlobalFilterKey)
                    {
                        if (int.TryParse(parts[1], out int mask))
                        {
                            _categoryMask = (EItemCategoryFilter)mask & (EItemCategoryFilter.All | EItemCategoryFilter.Exclude100Percent);
                            break;
                        }
                    }
                }
            }

            // Hidden items count as initialized if the saved list holds at least one valid id or
            // is written empty ("global:", every item shown); otherwise the category mask alone
            // decides visibility.
            _hiddenItems.Clear();
            _hiddenItemsInitialized = false;

            string globalItemsData = SavedAstroItemOverrides.Value;
            if (!string.IsNullOrEmpty(globalItemsData))
            {
                string[] entries = globalItemsData.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (string entry in entries)
                {
                    string[] parts = entry.Split(new[] { ':' });
                    // Only the first global entry is read, whatever it holds. Ids that fail to
                    // parse or are not positive are skipped, e.g. "global:3|x|-2|7" hides 3 and 7.
                    if (parts.Length == 2 && parts[0].Trim() == GlobalFilterKey)
                    {
                        string[] itemIdStrings = parts[1].Split(new[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
                        foreach (string idStr in itemIdStrings)
                        {
                            if (int.TryParse(idStr, out int id) && id > 0)
                            {
                                _hiddenItems.Add(id);
                            }
                        }

                        // A list holding only invalid ids, e.g. "global:x", leaves the flag false.
                        if (_hiddenItems.Count > 0 || parts[1].Trim().Length == 0)
                        {
                            _hiddenItemsInitialized = true;
                        }
                        break;
                    }
                }
            }
        }

        private void FlushFilterAndSave()
        {
            // The default-filter setting and the saved-filters string get the same mask, so either
            // path in ParseSavedFilterState restores it.
            DefaultCategoryFilter.Value = _categoryMask;
            SavedAstroFilters.Value = $"{GlobalFilterKey}:{(int)_categoryMask}";

            if (!_hiddenItemsInitialized)
            {
                // Mask-only mode is written as an empty string; an initialized empty set is written
                // as "global:", so after a reload every item stays shown whatever the mask says.
                SavedAstroItemOverrides.Value = "";
            }
            else
            {
                var sb = new StringBuilder();
                // Written as "global:" followed by ids joined with '|', e.g. "global:12|40".
                sb.Append(GlobalFilterKey).Append(':');
                bool first = true;
                foreach (int itemId in _hiddenItems)
                {
                    if (!first) sb.Append('|');
                    sb.Append(itemId);
                    first = false;
                }
                SavedAstroItemOverrides.Value = sb.ToString();
            }

            // Every filter change saves the config file immediately.
            _configFile.Save();
        }

        public EItemCategoryFilter CategoryFilter => _categoryMask;

        public bool ExcludeEnabled
        {
            get => (_categoryMask & EItemCategoryFilter.Exclude100Percent) != 0;
        }

        public void ToggleExcludeEnabled()
        {
            // Flips only the exclude bit and leaves the category bits and hidden items untouched.
            _categoryMask = ExcludeEnabled
                ? _categoryMask & ~EItemCategoryFilter.Exclude100Percent
                : _categoryMask | EItemCategoryFilter.Exclude100Percent;
            FlushFilterAndSave();
        }

        /// <summary>
        /// Cycles the exclusion threshold Healthy &#8594; Tapped90 &#8594; Full100 &#8594; Healthy, and enables the filter.
        /// </summary>
        public void CycleExcludeMode()
        {
            // Each call moves one step. For example, a stored 95 reads as Tapped90 and is
            // rewritten as 100.
            ExcludeMode = ExcludeMode switch
            {
                EExcludeMode.Healthy => EExcludeMode.Tapped90,
                EExcludeMode.Tapped90 => EExcludeMode.Full100,
                _ => EExcludeMode.Healthy
            };
            // The setter above changes the threshold setting without saving. The flush below saves
            // the file with both the threshold and the exclude bit.
            _categoryMask |= EItemCategoryFilter.Exclude100Percent;
            FlushFilterAndSave();
        }

        public bool HasCustomFilter
        {
            // True when the mask differs from All in any bit, or when any item is hidden.
            get => _categoryMask != EItemCategoryFilter.All || _hiddenItems.Count > 0;
        }

        /// <summary>
        /// Returns a snapshot of the current Starmap logistics filter.
        /// </summary>
        public FilterSnapshot CreateFilterSnapshot()
        {
            // The hidden ids are copied into a new set, so the snapshot and the live filter never
            // share one.
            return new FilterSnapshot
            {
                CategoryMask = _categoryMask,
                HiddenItemsInitialized = _hiddenItemsInitialized,
                HiddenItems = new HashSet<int>(_hiddenItems)
            };
        }

        /// <summary>
        /// Restores the global Starmap logistics filter from a snapshot, saving and flushing ConfigEntries.
        /// </summary>
        public void ApplyFilterSnapshot(FilterSnapshot snapshot)
        {
            _categoryMask = snapshot.CategoryMask;
            _hiddenItemsInitialized = snapshot.HiddenItemsInitialized;
            _hiddenItems.Clear();
            // Every field is replaced, and a null hidden set is restored as empty.
            if (snapshot.HiddenItems != null)
            {
                _hiddenItems.UnionWith(snapshot.HiddenItems);
            }
            FlushFilterAndSave();
        }

        /// <summary>
        /// Converts mask mode to explicit mode once. Every item with a positive id whose category
        /// shares no bit with the enabled categories is hidden. If all categories are enabled, or
        /// the item table is not loaded, the set stays empty. Returns the live field, which callers
        /// edit in place.
        /// </summary>
        private HashSet<int> EnsureHiddenItemsSet()
        {
            if (!_hiddenItemsInitialized)
            {
                _hiddenItems.Clear();
                var enabledCats = _categoryMask & EItemCategoryFilter.All;
                if (enabledCats != EItemCategoryFilter.All)
                {
                    if (LDB.items?.dataArray != null)
                    {
                        foreach (var itemProto in LDB.items.dataArray)
                        {
                            if (itemProto == null || itemProto.ID <= 0) continue;
                            var cat = CombinedLogisticsItem.ClassifyItem(itemProto);
                            if ((enabledCats & cat) == 0)
                            {
                                _hiddenItems.Add(itemProto.ID);
                            }
                        }
                    }
                }
                _hiddenItemsInitialized = true;
            }
            return _hiddenItems;
        }

        public void SetCategoryFilter(EItemCategoryFilter mask, EItemCategoryFilter? toggledCategories = null)
        {
            // The hidden set is built from the old mask before the mask is replaced. Building it
            // afterwards would derive it from the new mask instead.
            var hidden = EnsureHiddenItemsSet();
            var preservedMask = _categoryMask & EItemCategoryFilter.Exclude100Percent;
            // Only category bits come from the argument, and the current exclude bit is kept.
            _categoryMask = (mask & EItemCategoryFilter.All) | preservedMask;

            // Without toggledCategories only the mask changes, and item visibility, now decided by
            // the hidden set, stays as it was.
            if (toggledCategories.HasValue)
            {
                if (LDB.items?.dataArray != null)
                {
                    var toggled = toggledCategories.Value;
                    foreach (var itemProto in LDB.items.dataArray)
                    {
                        if (itemProto == null || itemProto.ID <= 0) continue;
                        var cat = CombinedLogisticsItem.ClassifyItem(itemProto);
                        if ((toggled & cat) != 0)
                        {
                            // Items in a toggled category follow the new mask: shown if their
                            // category bit is now set, hidden otherwise. This overrides earlier
                            // per-item choices in that category.
                            if ((_categoryMask & cat) != 0)
                                hidden.Remove(itemProto.ID);
                            else
                                hidden.Add(itemProto.ID);
                        }
                    }
                }
            }
            FlushFilterAndSave();
        }

        public void SetCustomItemsAllVisible(bool visible)
        {
            var hidden = EnsureHiddenItemsSet();
            var preservedMask = _categoryMask & EItemCategoryFilter.Exclude100Percent;
            if (visible)
            {
                // Showing all clears every per-item hide. Hiding all reduces the mask to the
                // exclude bit and hides every item in the table.
                hidden.Clear();
                _categoryMask = EItemCategoryFilter.All | preservedMask;
            }
            else
            {
                _categoryMask = preservedMask;
                if (LDB.items?.dataArray != null)
                {
                    foreach (var itemProto in LDB.items.dataArray)
                    {
                        if (itemProto == null || itemProto.ID <= 0) continue;
                        hidden.Add(itemProto.ID);
                    }
                }
            }
            FlushFilterAndSave();
        }

        public void SetOnlyItemsVisible(IEnumerable<int> visibleItemIds)
        {
            var hidden = EnsureHiddenItemsSet();
            hidden.Clear();

            var visibleSet = new HashSet<int>();
            if (visibleItemIds != null)
            {
                foreach (int id in visibleItemIds)
                {
                    // Non-positive ids are dropped, and ids missing from the item table have no
                    // effect.
                    if (id > 0) visibleSet.Add(id);
                }
            }

            var newMask = EItemCategoryFilter.None;
            if (LDB.items?.dataArray != null)
            {
                foreach (var itemProto in LDB.items.dataArray)
                {
                    if (itemProto == null || itemProto.ID <= 0) continue;
                    if (visibleSet.Contains(itemProto.ID))
                    {
                        // The new mask becomes the union of the kept items' categories. For
                        // example, keeping two items of one category sets only that category's
                        // bit, and every other item is hidden.
                        newMask |= CombinedLogisticsItem.ClassifyItem(itemProto);
                    }
                    else
                    {
                        hidden.Add(itemProto.ID);
                    }
                }
            }

            var preservedMask = _categoryMask & EItemCategoryFilter.Exclude100Percent;
            _categoryMask = newMask | preservedMask;
            FlushFilterAndSave();
        }

        public ECategoryFilterState GetCategoryFilterState(EItemCategoryFilter category)
        {
            if (category == EItemCategoryFilter.Exclude100Percent)
            {
                return ExcludeEnabled ? ECategoryFilterState.Checked : ECategoryFilterState.Unchecked;
            }

            // In mask mode, or without the item table, the state comes from the mask bit alone.
            if (!_hiddenItemsInitialized || LDB.items?.dataArray == null)
            {
                return (_categoryMask & category) != 0 ? ECategoryFilterState.Checked : ECategoryFilterState.Unchecked;
            }

            int total = 0;
            int visibleCount = 0;
            foreach (var itemProto in LDB.items.dataArray)
            {
                if (itemProto == null || itemProto.ID <= 0) continue;
                var cat = CombinedLogisticsItem.ClassifyItem(itemProto);
                // Counts items whose category equals the argument exactly. For example, 10 items
                // with 3 hidden give Partial, while all hidden or none in the table give
                // Unchecked.
                if (cat == category)
                {
                    total++;
                    if (!_hiddenItems.Contains(itemProto.ID)) visibleCount++;
                }
            }

            if (total == 0 || visibleCount == 0) return ECategoryFilterState.Unchecked;
            if (visibleCount == total) return ECategoryFilterState.Checked;
            return ECategoryFilterState.Partial;
        }

        public void ResetFilter()
        {
            // Returns to mask mode with all categories shown, which also clears the exclude bit.
            _categoryMask = EItemCategoryFilter.All;
            _hiddenItems.Clear();
            _hiddenItemsInitialized = false;
            FlushFilterAndSave();
        }

        public bool IsItemVisible(int itemId, EItemCategoryFilter itemCategory)
        {
            // In explicit mode the hidden set alone decides, and itemCategory is ignored.
            if (_hiddenItemsInitialized)
            {
                return !_hiddenItems.Contains(itemId);
            }
            return (_categoryMask & itemCategory) != 0;
        }

        public void ToggleItemOverride(int itemId)
        {
            if (itemId <= 0) return;

            var hidden = EnsureHiddenItemsSet();
            // Remove returns false when the id was not hidden, and the id is then hidden instead.
            // The file is saved either way.
            if (!hidden.Remove(itemId))
            {
                hidden.Add(itemId);
            }
            FlushFilterAndSave();
        }

        public void SetItemVisible(int itemId, bool visible)
        {
            if (itemId <= 0) return;

            var hidden = EnsureHiddenItemsSet();
            // Saves only when the set actually changed.
            if (visible ? hidden.Remove(itemId) : hidden.Add(itemId))
            {
                FlushFilterAndSave();
            }
        }

        private void ParseSavedIgnoredAstros()
        {
            _ignoredAstrosBySeed.Clear();
            string data = SavedIgnoredAstros.Value;
            if (string.IsNullOrEmpty(data)) return;

            // The format is "seed:id|id,seed:id", e.g. "42:5|9,7:3" ignores astros 5 and 9 under
            // seed 42 and astro 3 under seed 7. Entries with an unparsable seed or no valid ids
            // are skipped, and a repeated seed replaces the earlier set.
            string[] galaxyEntries = data.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (string entry in galaxyEntries)
            {
                string[] parts = entry.Split(new[] { ':' });
                if (parts.Length == 2 && int.TryParse(parts[0].Trim(), out int seed))
                {
                    string[] astroIdStrings = parts[1].Split(new[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
                    var set = new HashSet<int>();
                    for (int i = 0; i < astroIdStrings.Length; i++)
                    {
                        if (int.TryParse(astroIdStrings[i], out int id) && id > 0)
                        {
                            set.Add(id);
                        }
                    }
                    if (set.Count > 0)
                    {
                        _ignoredAstrosBySeed[seed] = set;
                    }
                }
            }
        }

        private void FlushSavedIgnoredAstros()
        {
            var sb = new StringBuilder();
            foreach (var kvp in _ignoredAstrosBySeed)
            {
                // Seeds with empty sets are left out of the string, so they do not return as keys
                // after a reload.
                if (kvp.Value == null || kvp.Value.Count == 0) continue;
                if (sb.Length > 0) sb.Append(',');
                sb.Append(kvp.Key).Append(':');
                bool first = true;
                foreach (int astroId in kvp.Value)
                {
                    if (!first) sb.Append('|');
                    sb.Append(astroId);
                    first = false;
                }
            }
            SavedIgnoredAstros.Value = sb.ToString();
            _configFile.Save();
        }

        public bool IsAstroIgnored(int galaxySeed, int astroId)
        {
            if (astroId <= 0) return false;
            if (_ignoredAstrosBySeed.TryGetValue(galaxySeed, out var set))
            {
                return set.Contains(astroId);
            }
            return false;
        }

        public bool IsPlanetOrStarIgnored(int galaxySeed, PlanetData planet)
        {
            if (planet == null) return false;
            if (IsAstroIgnored(galaxySeed, planet.astroId)) return true;
            // A planet counts as ignored when its own astro id or its star's id is in the set, so
            // ignoring a star covers every planet of that star.
            if (planet.star != null && IsAstroIgnored(galaxySeed, planet.star.astroId)) return true;
            return false;
        }

        public void ToggleAstroIgnored(int galaxySeed, int astroId)
        {
            if (astroId <= 0) return;

            // Creates the seed's set on first use. If Remove returns false the id was not ignored,
            // so it is added. This method always saves.
            if (!_ignoredAstrosBySeed.TryGetValue(galaxySeed, out var set))
            {
                set = new HashSet<int>();
                _ignoredAstrosBySeed[galaxySeed] = set;
            }

            if (!set.Remove(astroId))
            {
                set.Add(astroId);
            }
            FlushSavedIgnoredAstros();
        }

        public void SetAstroIgnored(int galaxySeed, int astroId, bool ignored)
        {
            if (astroId <= 0) return;

            if (!_ignoredAstrosBySeed.TryGetValue(galaxySeed, out var set))
            {
                // Un-ignoring under a seed with no set does nothing and creates no entry.
                if (!ignored) return;
                set = new HashSet<int>();
                _ignoredAstrosBySeed[galaxySeed] = set;
            }

            // Saves only when the set changed.
            if (ignored ? set.Add(astroId) : set.Remove(astroId))
            {
                FlushSavedIgnoredAstros();
            }
        }

        public void ClearAllIgnoredAstros(int galaxySeed)
        {
            // Drops the whole seed and saves only if the seed had an entry.
            if (_ignoredAstrosBySeed.Remove(galaxySeed))
            {
                FlushSavedIgnoredAstros();
            }
        }

        public int GetIgnoredAstroCount(int galaxySeed)
        {
            return _ignoredAstrosBySeed.TryGetValue(galaxySeed, out var set) ? set.Count : 0;
        }

        public void SaveCustomPanelPosition(float x, float y)
        {
            // Saving a position also turns custom positioning on.
            UseCustomPosition.Value = true;
            CustomPanelPosX.Value = x;
            CustomPanelPosY.Value = y;
            _configFile.Save();
        }

        public void SavePanelSize(float width, float maxHeight)
        {
            PanelWidth.Value = width;
            PanelMaxHeight.Value = maxHeight;
            _configFile.Save();
        }

        public void ResetPanelLayout()
        {
            // Turns custom positioning off and restores the default constants declared above.
            UseCustomPosition.Value = false;
            CustomPanelPosX.Value = DefaultPosX;
            CustomPanelPosY.Value = DefaultPosY;
            PanelWidth.Value = DefaultWidth;
            PanelMaxHeight.Value = DefaultMaxHeight;
            _configFile.Save();
        }
    }
}
