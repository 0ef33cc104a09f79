/*
 * Upgrades flashlight lighting when an item starts, when it is switched, or when RefreshAll sweeps
 * all flashlights. UpdateFlashlightProperties shapes the bulb's cone and HDRP data from ModConfig.
 * It then creates or updates a child fill light and the volumetric and dust-mote helpers, or stops
 * those helpers when their option is off. The fill light is found by its fixed child name.
 */
using HarmonyLib;
using LethalGraphics.Configuration;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace LethalGraphics.Lighting.Patches
{
    [HarmonyPatch(typeof(FlashlightItem))]
    public static class FlashlightPatch
    {
        private const string FILL_LIGHT_NAME = "LethalLightning_FillLight";

        [HarmonyPostfix]
        [HarmonyPatch("Start")]
        public static void Postfix_Start(FlashlightItem __instance)
        {
            LightingManager.EnsureInitialized();
            UpdateFlashlightProperties(__instance);
        }

        public static void RefreshAll()
        {
            // The true argument includes inactive objects, so disabled flashlights still get the
            // current settings.
            FlashlightItem[] items = Object.FindObjectsOfType<FlashlightItem>(true);
            foreach (FlashlightItem item in items)
            {
                UpdateFlashlightProperties(item);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(FlashlightItem.SwitchFlashlight))]
        public static void Postfix_SwitchFlashlight(FlashlightItem __instance, bool on)
        {
            UpdateFlashlightProperties(__instance);

            Transform fillLight = __instance.transform.Find(FILL_LIGHT_NAME);
            if (fillLight != null)
            {
                // The switch's on flag alone is not enough: the fill light stays hidden unless the
                // item is also in use.
                fillLight.gameObject.SetActive(on && __instance.isBeingUsed);
            }

            // UpdateFlashlightProperties already refreshed the volume using bulb.enabled. This
            // later call overrides it with the switch's on value.
            FlashlightVolumetric volumetric = __instance.GetComponentInChildren<FlashlightVolumetric>(true);
            if (volumetric != null)
            {
                volumetric.Refresh(on && __instance.isBeingUsed);
            }
        }

        private static void UpdateFlashlightProperties(FlashlightItem item)
        {
            if (item.flashlightBulb == null)
            {
                return;
            }

            if (ModConfig.SoftFlashlight.Value)
            {
                // The inner cone becomes 45% of the outer angle. For example, a 60° spot gets a
                // 27° fully lit core with a soft falloff around it.
                item.flashlightBulb.innerSpotAngle = item.flashlightBulb.spotAngle * 0.45f;
            }

            HDAdditionalLightData hdLight = item.flashlightBulb.GetComponent<HDAdditionalLightData>();
            if (hdLight != null)
            {
                if (ModConfig.EnableContactShadows.Value)
                {
                    hdLight.useContactShadow.useOverride = true;
                    hdLight.useContactShadow.@override = true;
                }

                hdLight.volumetricDimmer = ModConfig.VolumetricFogDimmer.Value;
                // Fixed at 0.95 here, whereas facility lights get 1.0 only when dynamic shadow
                // tuning is on.
                hdLight.shadowDimmer = 0.95f;
            }

            if (ModConfig.FlashlightFillLight.Value)
            {
                AttachFillLight(item);
                RefreshFillLight(item);
            }

            // Emitting means the item is in use and its bulb component is enabled; this state
            // drives both helpers below.
            bool flashlightEmitting = item.isBeingUsed && item.flashlightBulb.enabled;

            if (ModConfig.EnableFlashlightVolumetric.Value)
            {
                FlashlightVolumetric.Attach(item)?.Refresh(flashlightEmitting);
            }
            else
            {
                // With the option off, an existing helper is told to stop rather than removed, and
                // nothing new is created.
                item.GetComponentInChildren<FlashlightVolumetric>(true)?.Refresh(false);
            }

            if (ModConfig.EnableFlashlightDustMotes.Value)
            {
                FlashlightDustMotes.Attach(item)?.Refresh(flashlightEmitting);
            }
            else
            {
                item.GetComponentInChildren<FlashlightDustMotes>(true)?.Refresh(false);
            }
        }

        private static void AttachFillLight(FlashlightItem item)
        {
            // The child name is the only marker of an existing fill light; without this check
            // every update would add another light.
            if (item.transform.Find(FILL_LIGHT_NAME) != null)
            {
                return;
            }

            GameObject fillGO = new GameObject(FILL_LIGHT_NAME);
            fillGO.transform.SetParent(item.transform, false);
            fillGO.transform.localPosition = new Vector3(0f, 0f, 0.2f);

            Light fillLight = fillGO.AddComponent<Light>();
            fillLight.type = LightType.Point;
            fillLight.range = 4.2f;
            fillLight.color = new Color(0.95f, 0.9f, 0.82f);
            fillLight.shadows = LightShadows.None;

            HDAdditionalLightData hdFill = fillGO.AddComponent<HDAdditionalLightData>();
            // Zeroing the volumetric contribution leaves fog scattering to the main beam.
            hdFill.volumetricDimmer = 0f;
            hdFill.lightDimmer = 0.3f;

            fillGO.SetActive(item.isBeingUsed);
        }

        private static void RefreshFillLight(FlashlightItem item)
        {
            Transform fillTransform = item.transform.Find(FILL_LIGHT_NAME);
            if (fillTransform == null)
            {
                return;
            }

            Light fillLight = fillTransform.GetComponent<Light>();
            if (fillLight != null)
            {
                // The intensity is the product of two settings, so 2.0 × 1.5 gives 3.0. It is
                // reapplied on every update, so config changes take effect without recreating the
                // light.
                fillLight.intensity = ModConfig.FlashlightFillIntensity.Value * ModConfig.FlashlightBounceMultiplier.Value;
            }
        }
    }
}
