/*
 * Checks the pure rules of one combined row: fill and inbound ratios with the whole percent,
 * health against two thresholds, compact amount text, category choice, and the language picked
 * from the game's LCID. Each theory runs its inline cases on its own. Only the language test
 * touches shared static state, and it puts it back when it ends.
 */
using Xunit;

namespace Stellogistics.Tests
{
    /// <summary>The rules of one combined row (ratios, percent, health, category), amounts and language.</summary>
    public class ItemAndLanguageRuleTests
    {
        /// <summary>
        /// Sets only the stored, max and in-transit counts, so every rule below is judged on these
        /// three numbers alone.
        /// </summary>
        private static CombinedLogisticsItem Item(long stored, long max, long inTransit = 0) =>
            new CombinedLogisticsItem { StoredCount = stored, MaxCount = max, InTransitOrder = inTransit };

        /// <summary>
        /// With zero capacity, any stock counts as full (5/0 gives fill 1 and 100%), while 0/0
        /// gives 0 whatever is in transit. 999/1000 shows 99, so the percent is truncated, not
        /// rounded. 1200/1000 is clamped to fill 1 and 100%. In 20/100 with 30 in transit, the
        /// inbound ratio is 30/100 = 0.3.
        /// </summary>
        [Theory]
        [InlineData(5, 0, 0, 1f, 0f, 100)]
        [InlineData(0, 0, 10, 0f, 0f, 0)]
        [InlineData(80, 100, 50, 0.8f, 0.2f, 80)]
        [InlineData(20, 100, 30, 0.2f, 0.3f, 20)]
        [InlineData(1, 1000, 0, 0.001f, 0f, 1)]
        [InlineData(999, 1000, 0, 0.999f, 0f, 99)]
        [InlineData(1200, 1000, 0, 1f, 0f, 100)]
        public void FillInTransitAndPercent_AgreeAndStayInRange(long stored, long max, long inTransit, float fill, float inbound, int percent)
        {
            CombinedLogisticsItem item = Item(stored, max, inTransit);
            // The precision argument compares to four decimals, so small float errors in cases
            // such as 0.001 still pass.
            Assert.Equal(fill, item.FillRatio, 4);
            Assert.Equal(inbound, item.InboundTransitRatio, 4);
            Assert.Equal(percent, item.DisplayPercent);
        }

        /// <summary>
        /// With critical 15, 150/1000 is exactly 15% and is Critical, and 400/1000 is exactly 40%
        /// and is Warning, so each edge falls to the worse state; 410 is Healthy. With capacity 0,
        /// stock alone decides: 0 is Critical and 3 is Healthy. 1/1000 with critical 0 is Warning,
        /// while 0/1000 is Critical.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 15, EHealthStatus.Critical)]
        [InlineData(3, 0, 15, EHealthStatus.Healthy)]
        [InlineData(1, 1000, 0, EHealthStatus.Warning)]
        [InlineData(0, 1000, 0, EHealthStatus.Critical)]
        [InlineData(150, 1000, 15, EHealthStatus.Critical)]
        [InlineData(400, 1000, 15, EHealthStatus.Warning)]
        [InlineData(410, 1000, 15, EHealthStatus.Healthy)]
        public void Health_FollowsThresholds_AndStockAloneWithoutCapacity(long stored, long max, int critical, EHealthStatus expected)
        {
            // The second threshold is fixed at 40 for every case.
            Assert.Equal(expected, Item(stored, max).GetHealthStatus(critical, 40));
        }

        /// <summary>
        /// Millions keep one decimal, thousands keep one decimal only below ten (1.0k but 12k),
        /// amounts under 1000 print whole, and a negative amount keeps its minus sign.
        /// </summary>
        [Theory]
        [InlineData(1234567L, "1.2M")]
        [InlineData(12000L, "12k")]
        [InlineData(1000L, "1.0k")]
        [InlineData(999L, "999")]
        [InlineData(-15000L, "-15k")]
        public void FormatAmount_IsCompactAndKeepsTheSign(long amount, string expected)
        {
            Assert.Equal(expected, CombinedLogisticsItem.FormatAmount(amount));
        }

        /// <summary>
        /// Matrix comes before buildability, and a buildable Component goes to Buildings, not
        /// Components. DarkFog and a null proto both fall back to Materials.
        /// </summary>
        [Theory]
        [InlineData(EItemType.Matrix, false, EItemCategoryFilter.Matrices)]
        [InlineData(EItemType.Component, true, EItemCategoryFilter.Buildings)]
        [InlineData(EItemType.Resource, false, EItemCategoryFilter.RawResources)]
        [InlineData(EItemType.Component, false, EItemCategoryFilter.Components)]
        [InlineData(EItemType.Product, false, EItemCategoryFilter.ConsumablesAndPods)]
        [InlineData(EItemType.DarkFog, false, EItemCategoryFilter.Materials)]
        [InlineData(null, false, EItemCategoryFilter.Materials)]
        public void Classify_PutsMatricesFirstThenAnythingBuildable(EItemType? type, bool canBuild, EItemCategoryFilter expected)
        {
            // A null type case yields a null proto, so ClassifyItem is checked on null input.
            ItemProto proto = type == null ? null : new ItemProto { Type = type.Value, CanBuild = canBuild };
            Assert.Equal(expected, CombinedLogisticsItem.ClassifyItem(proto));
        }

        /// <summary>
        /// 1049 matches no supported language and falls back to English. The Chinese and Japanese
        /// titles have the same form.
        /// </summary>
        [Theory]
        [InlineData(2052, EModLanguage.Chinese, "Vega 星系")]
        [InlineData(1036, EModLanguage.French, "Système Vega")]
        [InlineData(1031, EModLanguage.German, "Vega-System")]
        [InlineData(1041, EModLanguage.Japanese, "Vega 星系")]
        [InlineData(1049, EModLanguage.English, "Vega System")]
        public void Language_FollowsTheGamesLcid_FallingBackToEnglish(int lcid, EModLanguage expected, string starTitle)
        {
            // The LCID is static and shared by all tests, so the finally resets it to 1033 even
            // when an assert fails.
            Localization.CurrentLanguageLCID = lcid;
            try
            {
                Assert.Equal(expected, ModLocalization.GetLanguage());
                Assert.Equal(starTitle, ModLocalization.StarSystemTitle("Vega"));
            }
            finally { Localization.CurrentLanguageLCID = 1033; }
        }
    }
}
