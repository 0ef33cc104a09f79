/*
 * Pushes weather-dependent exposure, saturation, fog anisotropy and wetness to LightingManager
 * whenever the current level's weather or planet name changes. Update is polled but does real work
 * at most once every 0.35 seconds of unscaled time, and not at all while the weather-lighting
 * option is off. The last weather and level name are kept in static fields so that calls with
 * unchanged conditions return early instead of reapplying the same values.
 */
using LethalGraphics.Configuration;
using UnityEngine;

namespace LethalGraphics.Lighting
{
    /// <summary>
    /// Runtime controller for indoor/ship and per-level outdoor lighting responses.
    /// </summary>
    public static class EnvironmentLightingManager
    {
        /// <summary>
        /// The level name below is never null while _lastLevelName starts null, so the first check
        /// that reaches the comparison always applies settings.
        /// </summary>
        private static LevelWeatherType _lastWeather = (LevelWeatherType)(-999);
        private static float _nextUpdate;
        private static string _lastLevelName;

        public static void Update()
        {
            // Turning the option off leaves the remembered weather and level in place, so after it
            // is turned back on, settings are pushed again only when one of them changes.
            if (!ModConfig.EnableWeatherLighting.Value)
            {
                return;
            }

            if (Time.unscaledTime < _nextUpdate)
            {
                return;
            }
            // The next-check time advances before the level checks, so the 0.35 s wait applies
            // even when no level is loaded. For example, a check at 10.0 s blocks further work
            // until 10.35 s.
            _nextUpdate = Time.unscaledTime + 0.35f;

            if (RoundManager.Instance == null || RoundManager.Instance.currentLevel == null)
            {
                return;
            }

            LevelWeatherType weather = RoundManager.Instance.currentLevel.currentWeather;
            string levelName = RoundManager.Instance.currentLevel.PlanetName ?? string.Empty;

            if (weather == _lastWeather && string.Equals(levelName, _lastLevelName, System.StringComparison.Ordinal))
            {
                return;
            }

            _lastWeather = weather;
            _lastLevelName = levelName;

            // Weather values the switch does not handle keep these neutral values: no exposure or
            // saturation change, the configured fog anisotropy and no wetness.
            float exposure = 0.0f;
            float saturation = 0.0f;
            float fogAniso = ModConfig.VolumetricFogAnisotropy.Value;
            float wetness = 0.0f;

            switch (weather)
            {
                case LevelWeatherType.Rainy:
                    exposure = ModConfig.RainExposureOffset.Value;
                    saturation = -0.4f;
                    fogAniso = 0.55f;
                    wetness = 0.7f;
                    break;
                case LevelWeatherType.Stormy:
                    exposure = ModConfig.StormExposureOffset.Value;
                    saturation = -0.7f;
                    fogAniso = 0.45f;
                    wetness = 1.0f;
                    break;
                case LevelWeatherType.Foggy:
                    exposure = ModConfig.FoggyExposureOffset.Value;
                    saturation = -0.8f;
                    fogAniso = 0.35f;
                    break;
                case LevelWeatherType.DustClouds:
                    exposure = ModConfig.DustExposureOffset.Value;
                    saturation = -0.6f;
                    fogAniso = 0.4f;
                    break;
                case LevelWeatherType.Flooded:
                    exposure = ModConfig.FloodedExposureOffset.Value;
                    saturation = -0.25f;
                    fogAniso = 0.5f;
                    wetness = 1.0f;
                    break;
                case LevelWeatherType.Eclipsed:
                    exposure = ModConfig.EclipsedExposureOffset.Value;
                    saturation = -1.2f;
                    fogAniso = 0.45f;
                    break;
            }

            // If no LightingManager exists, both calls are skipped, but the weather and level are
            // already recorded.
            LightingManager.Instance?.ApplyEnvironmentSettings(exposure, saturation, fogAniso);
            LightingManager.Instance?.ApplyWetness(wetness);

            if (ModConfig.Debug.Value)
            {
                Plugin.Log.LogInfo($"Environment lighting updated for {levelName} with weather {weather}.");
            }
        }
    }
}
