/*
 * Walks every loaded light in one pass and selects directional lights and lights whose names
 * contain Sun, Moon or Window. Each selected light that has HDRP light data gets soft shadows if
 * it had none, and its volumetric dimmer is set from the god-rays intensity option.
 */
using LethalGraphics.Configuration;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace LethalGraphics.Lighting
{
    /// <summary>
    /// Enables shadows and sets the volumetric contribution of sun, moon and window lights to produce light shafts.
    /// </summary>
    public static class GodRaysManager
    {
        public static void Apply()
        {
            if (!ModConfig.EnableGodRays.Value)
            {
                return;
            }

            // FindObjectsOfType scans all loaded scenes, so the cost of each call grows with the
            // number of lights.
            Light[] lights = Object.FindObjectsOfType<Light>();
            int count = 0;

            for (int i = 0; i < lights.Length; i++)
            {
                Light light = lights[i];
                if (light == null)
                {
                    continue;
                }

                // Matching is a case-insensitive substring search, so a point light named
                // "window_fill" qualifies just as a directional light does.
                bool directish = light.type == LightType.Directional
                                  || light.name.IndexOf("Sun", System.StringComparison.OrdinalIgnoreCase) >= 0
                                  || light.name.IndexOf("Moon", System.StringComparison.OrdinalIgnoreCase) >= 0
                                  || light.name.IndexOf("Window", System.StringComparison.OrdinalIgnoreCase) >= 0;

                if (!directish)
                {
                    continue;
                }

                HDAdditionalLightData hd = light.GetComponent<HDAdditionalLightData>();
                if (hd == null)
                {
                    continue;
                }

                // Lights that already cast hard shadows keep them; only lights with shadows off
                // switch to soft.
                if (light.shadows == LightShadows.None)
                {
                    light.shadows = LightShadows.Soft;
                }

                hd.volumetricDimmer = ModConfig.GodRaysIntensity.Value;
                count++;
            }

            if (ModConfig.Debug.Value)
            {
                Plugin.Log.LogInfo($"God rays applied to {count} light(s).");
            }
        }
    }
}
