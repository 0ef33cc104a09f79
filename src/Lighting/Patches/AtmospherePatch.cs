/*
 * Harmony postfixes that tie the lighting stack and related visual tweaks to game events. Round
 * start creates or reactivates the persistent volume and applies god rays, while the menu's Awake
 * deactivates it. HUD start can isolate the UI camera from volumes and disable the game's
 * posterization pass. Night vision values are replaced after the game sets them, and the local
 * player's update hides the visor and applies resolution settings to the gameplay camera.
 */
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using LethalGraphics.Configuration;

namespace LethalGraphics.Lighting.Patches
{
    [HarmonyPatch]
    public static class AtmospherePatch
    {
        [HarmonyPostfix]
        [HarmonyPatch(typeof(StartOfRound), "Start")]
        private static void Postfix_StartOfRoundStart()
        {
            // The volume object persists across scenes and may have been deactivated in the menu,
            // so it is reactivated here as well as created.
            LightingManager.EnsureInitialized();
            if (LightingManager.Instance != null)
            {
                LightingManager.Instance.gameObject.SetActive(true);
            }
            GodRaysManager.Apply();
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(MenuManager), "Awake")]
        private static void Postfix_MenuManagerAwake()
        {
            if (LightingManager.Instance != null)
            {
                // Before the first round no instance exists, so nothing is deactivated.
                LightingManager.Instance.gameObject.SetActive(false);
                if (ModConfig.Debug.Value) Plugin.Log.LogInfo("Deactivated LethalLightning's Volume for the main menu scene.");
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(HUDManager), "Start")]
        private static void Postfix_HUDManagerStart(HUDManager __instance)
        {
            if (ModConfig.FixUiColors.Value && __instance.UICamera != null)
            {
                HDAdditionalCameraData data = __instance.UICamera.GetComponent<HDAdditionalCameraData>();
                if (data != null)
                {
                    // A mask of zero means this camera evaluates no volume layers, so it is cut
                    // off from every volume, not only this one.
                    data.volumeLayerMask = 0; // Isolate UI from custom lighting volume stack.
                    if (ModConfig.Debug.Value) Plugin.Log.LogInfo("UI Camera isolated from lighting volume stack.");
                }
            }
            
            // The pass is disabled only while it is enabled, so the log appears once.
            if (ModConfig.BypassVanillaPosterization.Value && __instance.mainCustomPass != null && __instance.mainCustomPass.enabled)
            {
                __instance.mainCustomPass.enabled = false;
                if (ModConfig.Debug.Value) Plugin.Log.LogInfo("Bypassed vanilla posterization pass.");
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(PlayerControllerB), "SetNightVisionEnabled")]
        private static void Postfix_SetNightVisionEnabled(PlayerControllerB __instance)
        {
            // Running after the game's own method, these values replace what it just set; a
            // disabled light is left alone.
            if (!ModConfig.TuneNightVision.Value) return;
            if (__instance.nightVision == null) return;
            if (!__instance.nightVision.enabled) return;

            __instance.nightVision.intensity = ModConfig.NightVisionIntensity.Value;
            __instance.nightVision.range = ModConfig.NightVisionRange.Value;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(PlayerControllerB), "Update")]
        private static void Postfix_PlayerUpdate(PlayerControllerB __instance)
        {
            // Every player object runs Update, so only the locally owned, player-controlled one
            // continues.
            if (!__instance.IsOwner || !__instance.isPlayerControlled) return;

            if (ModConfig.HideHelmetVisor.Value && __instance.localVisor != null)
            {
                // Checking first avoids writing the transform on every frame.
                if (__instance.localVisor.localScale != Vector3.zero)
                {
                    __instance.localVisor.localScale = Vector3.zero;
                }
            }

            Camera camera = __instance.gameplayCamera;
            if (camera == null) return;

            // Applied every frame to the local gameplay camera.
            Upscaling.ResolutionManager.Apply(camera);
        }
    }
}
