/*
 * Shared enumerations for item-category filters, refresh rates, health, sorting, star filtering,
 * exclusion, language and filter checkbox state, plus the plugin's identity strings.
 */
namespace Stellogistics
{
    /// <summary>
    /// Each category member is a distinct bit, so several can be combined with bitwise OR and
    /// tested with AND.
    /// </summary>
    [System.Flags]
    public enum EItemCategoryFilter
    {
        None = 0,
        RawResources = 1 << 0,
        Materials = 1 << 1,
        Components = 1 << 2,
        Buildings = 1 << 3,
        ConsumablesAndPods = 1 << 4,
        Matrices = 1 << 5,
        /// <summary>
        /// All is the six category bits together, which is 63.
        /// </summary>
        All = RawResources | Materials | Components | Buildings | ConsumablesAndPods | Matrices,
        /// <summary>
        /// Exclude100Percent is 64, which lies outside All, so choosing All never sets it.
        /// </summary>
        Exclude100Percent = 1 << 6
    }

    public enum ERefreshRate
    {
        Fast = 0,
        Medium = 1,
        Slow = 2,
        Paused = 3
    }

    public enum EHealthStatus
    {
        Critical,
        Warning,
        Healthy
    }

    public enum ESortOrder
    {
        ShortageFirst = 0,
        ItemId = 1,
        StoredAmountDesc = 2
    }

    public enum EStarFilterMode
    {
        InterstellarSmart,
        NetOutIntraSystem,
        AllRemoteSlots
    }

    public enum EExcludeMode
    {
        Healthy,
        Tapped90,
        Full100
    }

    public enum EModLanguage
    {
        English,
        Chinese,
        French,
        German,
        Japanese
    }

    public enum ECategoryFilterState
    {
        Unchecked,
        Partial,
        Checked
    }
    
    public static class MyPluginInfo
    {
        public const string PLUGIN_GUID = "Stellogistics";
        public const string PLUGIN_NAME = "Stellogistics";
        public const string PLUGIN_VERSION = "2.1.2";
    }
}
