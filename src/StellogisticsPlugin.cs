/*
 * BepInEx entry point that publishes a shared logger and config, applies the Starmap Harmony
 * patches on load, and removes the panel and the patches when destroyed.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace Stellogistics
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInProcess("DSPGAME.exe")]
    public class StellogisticsPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.stellogistics.dsp";
        public const string PluginName = "Stellogistics";
        public const string PluginVersion = "2.2.4";

        private Harmony _harmony;
        
        public static ManualLogSource Log { get; private set; }
        public static StellogisticsConfig ModConfig { get; private set; }

        private void Awake()
        {
            Log = Logger;
            // Log and ModConfig are set before patching, because the patches read both through
            // these static properties.
            ModConfig = new StellogisticsConfig(Config);
            
            _harmony = new Harmony(PluginGuid);
            // Applies the patch methods declared on StarmapPatches only.
            _harmony.PatchAll(typeof(StarmapPatches));
            
            Log.LogInfo($"{PluginName} v{PluginVersion} loaded.");
        }

        private void OnDestroy()
        {
            // Destroys the panel first, then removes every patch made under this Harmony id.
            StarmapPatches.DestroyPanel();
            _harmony?.UnpatchSelf();
        }
    }
}
