/*
 * Hooks the game's Starmap window through Harmony postfixes to host one sidebar panel that lives
 * as a child of the Starmap. EnsurePanel builds the panel lazily on open or on any update, the
 * close patch hides it, and it is destroyed together with the Starmap. Detail-view data changes
 * only ask an existing panel to refresh. All patches share one static instance and the language
 * code it was built under, so a language change rebuilds the panel on the next open or update.
 * While the pointer is over the panel, camera zoom input is zeroed and the game's scroll-view flag
 * is set.
 */
using HarmonyLib;
using UnityEngine;

namespace Stellogistics
{
    /// <summary>
    /// Harmony patches to dynamically inject the Stellogistics panel into DSP's Starmap UI.
    /// </summary>
    public static partial class StarmapPatches
    {
        /// <summary>
        /// The one live panel. Null means none exists, and every patch checks it before use.
        /// </summary>
        private static UIStarmapLogisticsPanel _panelInstance;
        /// <summary>
        /// Language code the panel was built under. It is -1 while no panel exists, which turns off
        /// the language comparison in EnsurePanel.
        /// </summary>
        private static int _lastPanelLanguageLcid = -1;

        /// <summary>
        /// Returns true if the mouse cursor is hovering over our custom starmap panel overlay.
        /// </summary>
        public static bool IsPointerOverPanel()
        {
            return _panelInstance != null && _panelInstance.IsPointerOverUI();
        }

        /// <summary>
        /// Lazily instantiates and injects our custom sidebar panel into the Starmap hierarchy.
        /// </summary>
        public static UIStarmapLogisticsPanel EnsurePanel(UIStarmap starmap)
        {
            int currentLangLcid = Localization.CurrentLanguageLCID;
            // Once a panel exists, a changed language code drops the aggregator's cached data and
            // destroys the panel, so the code below builds a fresh one in the new language.
            if (_panelInstance != null && _lastPanelLanguageLcid != -1 && currentLangLcid != _lastPanelLanguageLcid)
            {
                LogisticsAggregator.InvalidateCaches();
                DestroyPanel();
            }

            if (_panelInstance != null)
            {
                return _panelInstance;
            }

            // Returns null without building when the game UI root or the Starmap is missing.
            // Callers then skip their work, and the next call tries again.
            UIGame uiGame = UIRoot.instance?.uiGame;
            if (uiGame == null || starmap == null)
            {
                return null;
            }

            // Inject as a child of the Starmap UI container so it toggles visibility together with the Starmap
            Transform starmapTransform = starmap.transform;
            GameObject panelGo = new GameObject("Stellogistics_StarmapPanel", typeof(RectTransform));
            // Passing false as worldPositionStays keeps the new RectTransform's local values
            // relative to the Starmap instead of preserving a world position.
            panelGo.transform.SetParent(starmapTransform, false);
            panelGo.SetActive(false);

            _panelInstance = panelGo.AddComponent<UIStarmapLogisticsPanel>();
            // The code is recorded together with the new instance, so the check at the top
            // compares against the language this panel was built for.
            _lastPanelLanguageLcid = currentLangLcid;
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
                    // Unity destroys the object at the end of the frame. The reference is cleared
                    // at once so the next EnsurePanel builds a new panel.
                    Object.Destroy(_panelInstance.gameObject);
                }
                _panelInstance = null;
            }
            // Reset even when no panel exists, so a later EnsurePanel starts with no language to
            // compare.
            _lastPanelLanguageLcid = -1;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(UIStarmap), "_OnOpen")]
        public static void UIStarmap_OnOpen_Postfix(UIStarmap __instance)
        {
            UIStarmapLogisticsPanel panel = EnsurePanel(__instance);
            if (panel != null)
            {
                // On open, an immediate refresh is requested and then one update runs straight
                // away, without waiting for the next _OnUpdate.
                panel.RequestImmediateRefresh();
                panel.OnStarmapUpdate(__instance);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(UIStarmap), "_OnUpdate")]
        public static void UIStarmap_OnUpdate_Postfix(UIStarmap __instance)
        {
            // Runs on every Starmap update, which is also where a language change is noticed and
            // the panel rebuilt.
            UIStarmapLogisticsPanel panel = EnsurePanel(__instance);
            if (panel != null)
            {
                panel.OnStarmapUpdate(__instance);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(UIStarmap), "_OnClose")]
        public static void UIStarmap_OnClose_Postfix()
        {
            // Hide panel when Starmap closes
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

        [HarmonyPostfix]
        [HarmonyPatch(typeof(UIPlanetDetail), "OnPlanetDataSet")]
        public static void UIPlanetDetail_OnPlanetDataSet_Postfix()
        {
            if (_panelInstance != null)
            {
                _panelInstance.RequestImmediateRefresh();
            }
        }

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
            // After the game computes its input state, this sets the scroll-view flag whenever the
            // pointer is over the panel.
            if (IsPointerOverPanel())
            {
                VFInput.inScrollView = true;
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(VFInput), "_cameraZoomIn", MethodType.Getter)]
        public static void VFInput_CameraZoomIn_Postfix(ref float __result)
        {
            // Zeroing both zoom getters keeps the Starmap camera from zooming while the pointer is
            // over the panel.
            if (IsPointerOverPanel())
            {
                __result = 0f;
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(VFInput), "_cameraZoomOut", MethodType.Getter)]
        public static void VFInput_CameraZoomOut_Postfix(ref float __result)
        {
            if (IsPointerOverPanel())
            {
                __result = 0f;
            }
        }
    }
}
