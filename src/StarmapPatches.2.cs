using HarmonyLib;
using System;
using UnityEngine;

namespace Stellogistics
{
    /// <summary>
    /// Harmony patches for Stellogistics to manage starmap sidebar panel lifecycle, refresh timing, and input masking.
    /// </summary>
    public static class StarmapPatches
    {
        /// <summary>
        /// There is a single shared panel for the whole starmap. It is made lazily and cleared on
        /// destroy so it can be rebuilt.
        /// </summary>
        private static UIStarmapLogisticsPanel _panelInstance;
        private static bool _zoomBlockedThisFrame = false;
        private static double _savedDistWanted;
        private static float _savedFovWanted;

        public static bool IsPointerOverPanel()
        {
            return _panelInstance != null && _panelInstance.IsPointerOverUI();
        }

        public static UIStarmapLogisticsPanel EnsurePanel(UIStarmap starmap)
        {
            // Open and each update call this, so it returns the existing panel rather than
            // building a second one.
            if (_panelInstance != null) return _panelInstance;

            UIGame uiGame = UIRoot.instance?.uiGame;
            // Before the game UI exists, null is returned and every caller skips its work for that
            // frame.
            if (uiGame == null || starmap == null) return null;

            Transform parent = starmap.transform;

            GameObject go = new GameObject("Stellogistics_StarmapPanel", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            // The panel is created inactive. Showing it is left to the panel's own update.
            go.SetActive(false);

            _panelInstance = go.AddComponent<UIStarmapLogisticsPanel>();
            _panelInstance.Initialize(uiGame, StellogisticsPlugin.ModConfig);

            StellogisticsPlugin.Log?.LogInfo("Initialized Stellogistics Starmap sidebar panel.");
            return _panelInstance;
        }

        public static void DestroyPanel()
        {
            if (_panelInstance != null)
            {
                if (_panelInstance.gameObject != null)
                {
                    UnityEngine.Object.Destroy(_panelInstance.gameObject);
                }
                // The reference is cleared even when the GameObject is already gone, so the next
                // EnsurePanel builds a fresh panel.
                _panelInstance = null;
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(UIStarmap), "_OnOpen")]
        public static void UIStarmap_OnOpen_Postfix(UIStarmap __instance)
        {
            var panel = EnsurePanel(__instance);
            if (panel != null)
            {
                // The refresh is requested before the first update so that opening the map shows
                // current data without waiting for the timer.
                panel.RequestImmediateRefresh();
                panel.OnStarmapUpdate(__instance);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(UIStarmap), "_OnUpdate")]
        public static void UIStarmap_OnUpdate_Postfix(UIStarmap __instance)
        {
            var panel = EnsurePanel(__instance);
            if (panel != null)
            {
                panel.OnStarmapUpdate(__instance);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(UIStarmap), "_OnClose")]
        public static void UIStarmap_OnClose_Postfix()
        {
            // Closing only hides the panel. It is kept so the next open reuses it.
            if (_panelInstance != null && _panelInstance.gameObject.activeSelf)
            {
                _panelInstance.gameObject.SetActive(false);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(UIStarmap), "_OnDestroy")]
        public static void UIStarmap_OnDestroy_Postfix()
        {
            DestroyPanel();
        }

        /// <summary>
        /// Refreshes logistics summary when opening a different planet's detail panel on the starmap.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(UIPlanetDetail), "OnPlanetDataSet")]
        public static void UIPlanetDetail_OnPlanetDataSet_Postfix()
        {
            if (_panelInstance != null)
            {
                _panelInstance.RequestImmediateRefresh();
            }
        }

        /// <summary>
        /// Refreshes logistics summary when opening a different star system's detail panel on the starmap.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(UIStarDetail), "OnStarDataSet")]
        public static void UIStarDetail_OnStarDataSet_Postfix()
        {
            if (_panelInstance != null)
            {
                _panelInstance.RequestImmediateRefresh();
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(VFInput), "UpdateGameStates")]
        public static void VFInput_UpdateGameStates_Postfix()
        {
            if (_panelInstance != null && _panelInstance.IsPointerOverUI())
            {
                // Marking input as inside a scroll view stops other game handlers from using the
                // wheel while the pointer is over the panel.
                VFInput.inScrollView = true;
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(VFInput), "_cameraZoomIn", MethodType.Getter)]
        public static void VFInput_CameraZoomIn_Postfix(ref float __result)
        {
            if (_panelInstance != null && _panelInstance.IsPointerOverUI())
            {
                // Zoom input is reported as zero while over the panel. This covers readers of the
                // zoom getters that are outside CameraControl.
                __result = 0f;
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(VFInput), "_cameraZoomOut", MethodType.Getter)]
        public static void VFInput_CameraZoomOut_Postfix(ref float __result)
        {
            if (_panelInstance != null && _panelInstance.IsPointerOverUI())
            {
                __result = 0f;
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(StarmapCamera), "CameraControl")]
        public static void StarmapCamera_CameraControl_Prefix(StarmapCamera __instance)
        {
            // The flag is reset every frame so a block from an earlier frame never restores stale
            // values.
            _zoomBlockedThisFrame = false;

            if (_panelInstance != null && _panelInstance.IsPointerOverUI())
            {
                VFInput.inScrollView = true;
                _zoomBlockedThisFrame = true;
                
                // The target distance and FOV are recorded before the camera applies any input, so
                // the postfix can undo zoom from paths these patches do not cover.
                _savedDistWanted = __instance.distWanted;
                _savedFovWanted = __instance.fovWanted;
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(StarmapCamera), "CameraControl")]
        public static void StarmapCamera_CameraControl_Postfix(StarmapCamera __instance)
        {
            if (_zoomBlockedThisFrame)
            {
                // The saved targets are put back, which cancels any zoom change CameraControl made
                // this frame. Other camera changes still take effect.
                __instance.distWanted = _savedDistWanted;
                __instance.fovWanted = _savedFovWanted;
            }
        }
    }
}
