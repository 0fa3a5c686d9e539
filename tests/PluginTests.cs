using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using Stellogistics;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Stellogistics.Tests
{
    public class PluginTests
    {
        [Fact]
        public void Awake_WritesConfigAndAppliesEveryPatch()
        {
            Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "stellogistics-tests", Path.GetRandomFileName());
            var pluginGo = new GameObject("BepInEx_Manager");
            pluginGo.AddComponent<StellogisticsPlugin>();

            string cfg = File.ReadAllText(Path.Combine(Paths.ConfigPath, StellogisticsPlugin.PluginGuid + ".cfg"));
            Assert.Contains("ShowIdleVessels = false", cfg);
            var patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
            Assert.Contains("UIStarmap._OnOpen", patched);
            Assert.Contains("StarmapCamera.CameraControl", patched);
            Assert.Contains("VFInput.get__cameraZoomIn", patched);

            Object.Destroy(pluginGo);
            Assert.False(Harmony.HasAnyPatches(StellogisticsPlugin.PluginGuid));
        }
    }
}
