using BepInEx;
using HarmonyLib;

namespace Stellogistics
{
    /// <summary>
    /// Main BepInEx plugin entry point for Stellogistics.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInProcess("DSPGAME.exe")]
    public class StellogisticsPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.stellogistics.dsp";
        public const string PluginName = "Stellogistics";
        public const string PluginVersion = "2.1.2";

        private Harmony _harmony;

        public static BepInEx.Logging.ManualLogSource Log { get; private set; }
        public static StellogisticsConfig ModConfig { get; private set; }

        /// <summary>
        /// The config must exist before PatchAll, because the patches read ModConfig.
        /// </summary>
        private void Awake()
        {
            Log = Logger;

            // Initialize configuration first
            ModConfig = new StellogisticsConfig(Config);

            // Initialize and apply Harmony patches
            _harmony = new Harmony(PluginGuid);
            // Patches only the StarmapPatches class rather than the whole assembly.
            _harmony.PatchAll(typeof(StarmapPatches));

            Log.LogInfo($"{PluginName} v{PluginVersion} loaded.");
        }

        private void OnDestroy()
        {
            // The panel is destroyed before the patches are removed, while the patch code it
            // relies on is still in place.
            StarmapPatches.DestroyPanel();
            _harmony?.UnpatchSelf();
        }
    }
}
