/*
 * Blocks starmap camera zoom while the pointer is over the sidebar panel. Around each
 * CameraControl call, the prefix flags the frame, sets VFInput.inScrollView and saves the wanted
 * distance and field of view. The postfix then writes those saved values back, undoing any zoom
 * change made during the call.
 */
using HarmonyLib;

namespace Stellogistics
{
    /// <summary>
    /// Harmony patches for Stellogistics to manage starmap sidebar panel lifecycle, refresh timing, and input masking.
    /// </summary>
    public static partial class StarmapPatches
    {
        private static bool _zoomBlockedThisFrame = false;
        private static double _savedDistWanted;
        private static float _savedFovWanted;

        [HarmonyPrefix]
        [HarmonyPatch(typeof(StarmapCamera), "CameraControl")]
        public static void StarmapCamera_CameraControl_Prefix(StarmapCamera __instance)
        {
            // Cleared on every call so an earlier frame's block never restores old values.
            _zoomBlockedThisFrame = false;

            if (_panelInstance != null && _panelInstance.IsPointerOverUI())
            {
                VFInput.inScrollView = true;
                _zoomBlockedThisFrame = true;
                
                _savedDistWanted = __instance.distWanted;
                _savedFovWanted = __instance.fovWanted;
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(StarmapCamera), "CameraControl")]
        public static void StarmapCamera_CameraControl_Postfix(StarmapCamera __instance)
        {
            // Restores only values saved by this call's prefix.
            if (_zoomBlockedThisFrame)
            {
                __instance.distWanted = _savedDistWanted;
                __instance.fovWanted = _savedFovWanted;
            }
        }
    }
}
