/*
 * Applies configured HDRP settings to the powered facility lights that RoundManager tracks, after
 * RefreshLightsList runs or through RefreshAll. Each pass walks allPoweredLights and skips null
 * entries and lights without HDAdditionalLightData. For the rest it sets contact shadows, the
 * volumetric dimmer and shadow tuning from ModConfig, and it adds a flicker controller when one is
 * missing.
 */
using HarmonyLib;
using LethalGraphics.Configuration;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace LethalGraphics.Lighting.Patches
{
    [HarmonyPatch(typeof(RoundManager))]
    public static class FacilityLightingPatch
    {
        // RefreshLightsList() repopulates allPoweredLights, so every light is
        // upgraded once the list is rebuilt. RefreshAll() is available for
        // external callers.
        [HarmonyPostfix]
        [HarmonyPatch(nameof(RoundManager.RefreshLightsList))]
        public static void Postfix_RefreshLightsList(RoundManager __instance)
        {
            ApplyToLights(__instance);
        }

        public static void RefreshAll()
        {
            // If RoundManager.Instance is null, ApplyToLights returns without doing anything.
            ApplyToLights(RoundManager.Instance);
        }

        private static void ApplyToLights(RoundManager roundManager)
        {
            if (roundManager == null || roundManager.allPoweredLights == null || roundManager.allPoweredLights.Count == 0)
            {
                return;
            }

            // Reached only once the list is known to be non-empty, so a missing or empty list
            // never triggers initialization.
            LightingManager.EnsureInitialized();

            int upgradedCount = 0;
            int attachedFlickers = 0;

            for (int i = 0; i < roundManager.allPoweredLights.Count; i++)
            {
                Light sourceLight = roundManager.allPoweredLights[i];
                if (sourceLight == null) continue;

                HDAdditionalLightData hdLight = sourceLight.GetComponent<HDAdditionalLightData>();
                if (hdLight == null) continue;

                // Contact shadows are only forced on, so a false setting leaves whatever the light
                // already had.
                if (ModConfig.EnableContactShadows.Value)
                {
                    hdLight.useContactShadow.useOverride = true;
                    hdLight.useContactShadow.@override = true;
                }

                hdLight.volumetricDimmer = ModConfig.VolumetricFogDimmer.Value;
                if (ModConfig.EnableDynamicShadowTuning.Value)
                {
                    hdLight.shadowDimmer = 1.0f;
                    hdLight.shadowFadeDistance = ModConfig.ShadowDistance.Value;
                }

                // The GetComponent check stops repeated passes from stacking a second controller
                // on the same light, and attachedFlickers counts only the new ones.
                if (ModConfig.EnableLightFlicker.Value && sourceLight.GetComponent<DynamicLightFlicker>() == null)
                {
                    DynamicLightFlicker flicker = sourceLight.gameObject.AddComponent<DynamicLightFlicker>();
                    flicker.Initialize(sourceLight);
                    attachedFlickers++;
                }

                // Counts every light that has HDAdditionalLightData, whether or not any option
                // changed it.
                upgradedCount++;
            }

            if (ModConfig.Debug.Value)
            {
                Plugin.Log.LogInfo($"Upgraded {upgradedCount} facility lights and attached {attachedFlickers} flicker controllers.");
            }
        }
    }
}
