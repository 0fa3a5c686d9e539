/*
 * Checks StellogisticsConfig's item-visibility, exclude, threshold and ignore rules by loading it
 * from a file in a fresh temporary directory, optionally seeded with a [Filters] section. Calling
 * Load twice on the same instance reads the same file, which is how a test checks what was saved.
 * Other tests read the file's text directly to see the saved strings.
 */
using System.IO;
using BepInEx.Configuration;
using Xunit;

namespace Stellogistics.Tests
{
    /// <summary>The config's filter, exclude, threshold and ignore rules, and the reading of its saved strings.</summary>
    public class ConfigRuleTests
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), "stellogistics-tests", Path.GetRandomFileName(), "rules.cfg");

        public ConfigRuleTests() => Host.BuildGalaxy();

        private StellogisticsConfig Load(string filters = "")
        {
            // The section is written only when given, and before the config is built, so the
            // config starts from those saved values.
            if (filters.Length > 0)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_file));
                File.WriteAllText(_file, "[Filters]\n" + filters);
            }
            return new StellogisticsConfig(new ConfigFile(_file));
        }

        /// <summary>
        /// Classifies the item from the game's item table first, so visibility is tested with the
        /// item's own category.
        /// </summary>
        private static bool Visible(StellogisticsConfig config, int itemId) =>
            config.IsItemVisible(itemId, CombinedLogisticsItem.ClassifyItem(LDB.items.Select(itemId)));

        [Fact]
        public void CategoryToggle_SetsThatCategoryOnly_KeepingSingleItemChoicesElsewhere()
        {
            StellogisticsConfig config = Load();
            // 1301 is toggled before RawResources is unchecked. The category change must leave
            // that choice, and Materials (1101), untouched.
            config.ToggleItemOverride(1301);
            config.SetCategoryFilter(EItemCategoryFilter.All & ~EItemCategoryFilter.RawResources, EItemCategoryFilter.RawResources);

            Assert.False(Visible(config, 1001));
            Assert.False(Visible(config, 1120));
            Assert.False(Visible(config, 1301));
            Assert.True(Visible(config, 1101));
            Assert.Equal(ECategoryFilterState.Unchecked, config.GetCategoryFilterState(EItemCategoryFilter.RawResources));

            // Toggling one raw item back makes the category Partial.
            config.ToggleItemOverride(1001);
            Assert.Equal(ECategoryFilterState.Partial, config.GetCategoryFilterState(EItemCategoryFilter.RawResources));
            Assert.Equal(ECategoryFilterState.Checked, config.GetCategoryFilterState(EItemCategoryFilter.Materials));
        }

        [Fact]
        public void OnlyItemsVisible_NarrowsTheMaskToTheirCategories_KeepingTheExcludeSwitch()
        {
            StellogisticsConfig config = Load();
            config.ToggleExcludeEnabled();
            // 99999 adds no category, and the Exclude100Percent switch turned on above stays in
            // the mask.
            config.SetOnlyItemsVisible(new[] { 1101, 99999 });

            Assert.Equal(EItemCategoryFilter.Materials | EItemCategoryFilter.Exclude100Percent, config.CategoryFilter);
            Assert.True(Visible(config, 1101));
            Assert.False(Visible(config, 1001));
            Assert.True(config.HasCustomFilter);
        }

        [Fact]
        public void Snapshot_RestoresMaskHiddenItemsAndMaskOnlyMode()
        {
            // A saved global mask of 4 loads as Components only.
            StellogisticsConfig config = Load("SavedAstroFilters = global:4\n");
            FilterSnapshot snapshot = config.CreateFilterSnapshot();

            config.SetOnlyItemsVisible(new[] { 1001 });
            config.ApplyFilterSnapshot(snapshot);

            Assert.Equal(EItemCategoryFilter.Components, config.CategoryFilter);
            Assert.True(Visible(config, 1301));
            Assert.False(Visible(config, 1001));
            // An unknown id is judged by the category passed in, which lies outside the restored
            // mask.
            Assert.False(config.IsItemVisible(4242, EItemCategoryFilter.Materials));
            // Applying the snapshot saves an empty hidden-item list.
            Assert.Contains("SavedAstroItemOverrides = \n", File.ReadAllText(_file));
        }

        [Fact]
        public void PerTargetFilter_AnEmptiedHiddenSetStillShowsEveryItemAfterAReload()
        {
            StellogisticsConfig config = Load();
            config.SetFilterForAstro(0, 0, EItemCategoryFilter.All & ~EItemCategoryFilter.RawResources, EItemCategoryFilter.RawResources);
            config.ToggleItemOverrideForAstro(0, 0, 1001);
            config.ToggleItemOverrideForAstro(0, 0, 1120);

            // A new config on the same file, so visibility comes from what was saved.
            Assert.True(Load().IsItemVisibleForAstro(0, 0, 1001, EItemCategoryFilter.RawResources));
        }

        /// <summary>
        /// StoredCount equals the percentage because MaxCount is 100. With the switch off nothing
        /// is excluded, and at threshold 100 only a full, healthy 100% is excluded. At 41 a healthy
        /// 60% is excluded but a Warning at 30% is not, and at 95 a Warning at 90% is excluded.
        /// </summary>
        [Theory]
        [InlineData(false, 90, 100, EHealthStatus.Healthy, false)]
        [InlineData(true, 100, 100, EHealthStatus.Healthy, true)]
        [InlineData(true, 100, 99, EHealthStatus.Healthy, false)]
        [InlineData(true, 95, 90, EHealthStatus.Warning, true)]
        [InlineData(true, 41, 60, EHealthStatus.Healthy, true)]
        [InlineData(true, 41, 30, EHealthStatus.Warning, false)]
        public void ExcludeByFill_FollowsTheSwitchAndTheThresholdsMode(bool enabled, int threshold, int percent, EHealthStatus status, bool excluded)
        {
            StellogisticsConfig config = Load();
            if (enabled) config.ToggleExcludeEnabled();
            config.ExcludeFullThresholdPercent.Value = threshold;

            var item = new CombinedLogisticsItem { StoredCount = percent, MaxCount = 100 };
            Assert.Equal(excluded, config.IsItemExcludedByFill(item, status));
        }

        /// <summary>
        /// A warning of 30 under a critical of 50 is raised to 51, one above critical; 15 and 40
        /// pass unchanged.
        /// </summary>
        [Theory]
        [InlineData(15, 40, 15, 40)]
        [InlineData(50, 30, 50, 51)]
        public void Thresholds_KeepWarningAboveCritical(int critical, int warning, int expectedCritical, int expectedWarning)
        {
            StellogisticsConfig config = Load();
            config.CriticalThresholdPercent.Value = critical;
            config.WarningThresholdPercent.Value = warning;

            config.GetValidatedThresholds(out int crit, out int warn);

            Assert.Equal((expectedCritical, expectedWarning), (crit, warn));
        }

        /// <summary>
        /// With nothing saved, the default filter name applies. x:3, global:abc and global:1:2 are
        /// skipped, global:21 is kept as is, and 255 loads as 127. In the hidden list, 0, -3 and zz
        /// are skipped and 1101 is hidden, while a hidden list with no valid id changes nothing.
        /// </summary>
        [Theory]
        [InlineData("Materials", "", "", EItemCategoryFilter.Materials, true, false)]
        [InlineData("All", "x:3,global:abc,global:21", "", (EItemCategoryFilter)21, false, true)]
        [InlineData("All", "global:1:2", "", EItemCategoryFilter.All, true, true)]
        [InlineData("All", "global:255", "", (EItemCategoryFilter)127, true, true)]
        [InlineData("All", "", "global:0|-3|zz|1101", EItemCategoryFilter.All, false, true)]
        [InlineData("Materials", "", "global:zz", EItemCategoryFilter.Materials, true, false)]
        public void SavedFilter_IsReadSkippingMalformedEntries(
            string defaultFilter, string savedMask, string savedHidden, EItemCategoryFilter mask, bool ingotVisible, bool oreVisible)
        {
            StellogisticsConfig config = Load(
                $"DefaultCategoryFilter = {defaultFilter}\nSavedAstroFilters = {savedMask}\nSavedAstroItemOverrides = {savedHidden}\n");

            Assert.Equal(mask, config.CategoryFilter);
            Assert.Equal(ingotVisible, Visible(config, 1101));
            Assert.Equal(oreVisible, Visible(config, 1001));
        }

        [Fact]
        public void IgnoredPlanets_AreReadPerGalaxy_CoverTheirStarsPlanets_AndEmptyGalaxiesAreDropped()
        {
            // Galaxy 1234 counts one ignored astro, 100. bad is skipped, 77: lists nothing so
            // galaxy 77 counts 0, and galaxy 5 keeps 9.
            StellogisticsConfig config = Load("SavedIgnoredAstros = 1234:100|x|0,bad,77:,5:9\n");
            // Ignoring astro 100 also covers the second planet of star 0, but not the planet of
            // star 1.
            Assert.True(config.IsPlanetOrStarIgnored(1234, GameMain.galaxy.stars[0].planets[1]));
            Assert.False(config.IsPlanetOrStarIgnored(1234, GameMain.galaxy.stars[1].planets[0]));
            Assert.Equal(1, config.GetIgnoredAstroCount(1234));
            Assert.Equal(0, config.GetIgnoredAstroCount(77));
            Assert.True(config.IsAstroIgnored(5, 9));

            // Clearing an entry that was never set adds nothing, and toggling 5:9 off empties
            // galaxy 5, which is then dropped from the saved line.
            config.SetAstroIgnored(99, 3, false);
            config.ToggleAstroIgnored(1234, 0);
            config.ToggleAstroIgnored(5, 9);
            Assert.Contains("SavedIgnoredAstros = 1234:100\n", File.ReadAllText(_file));
        }
    }
}
